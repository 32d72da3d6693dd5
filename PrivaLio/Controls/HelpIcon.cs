using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio.Controls
{
    /// <summary>
    /// A small image that explains the controls beside it in a tooltip.
    /// </summary>
    public class HelpIcon : Control
    {
        private readonly ToolTip toolTip = new ToolTip();
        private Image image;

        public HelpIcon()
        {
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        public Image Image
        {
            get { return image; }
            set { image = value; Invalidate(); }
        }

        public string ToolTipText
        {
            get { return toolTip.GetToolTip(this); }
            set { toolTip.SetToolTip(this, value); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (image != null)
                e.Graphics.DrawImage(image, 0, 0, Width, Height);
        }
    }
}
