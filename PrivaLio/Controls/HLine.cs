using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio
{
    /// <summary>
    /// A horizontal etched line that separates groups of controls.
    /// </summary>
    public class HLine : Control
    {
        public HLine()
        {
            SetStyle(ControlStyles.Selectable, false);
            Height = 2;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder3D(e.Graphics, 0, Height / 2 - 1, Width, 2, Border3DStyle.Etched, Border3DSide.Top);
        }
    }
}
