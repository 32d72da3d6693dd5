using System;
using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio
{
    /// <summary>
    /// A dialog of fixed size, centred on its owner, with OK and Cancel at the bottom right.
    /// </summary>
    public class FixedDialog : Form
    {
        public FixedDialog(string title, int width, int height)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(width, height);
        }

        /// <summary>
        /// OK closes the dialog with OK, or, when onOk is given, runs it (which closes the dialog
        /// by setting DialogResult). Cancel closes it with Cancel.
        /// </summary>
        public Button AddOkCancel(string okText, string cancelText, EventHandler onOk)
        {
            Button ok = new Button { Text = okText, Location = new Point(ClientSize.Width - 168, ClientSize.Height - 32) };
            Button cancel = new Button { Text = cancelText, DialogResult = DialogResult.Cancel, Location = new Point(ClientSize.Width - 87, ClientSize.Height - 32) };
            if (onOk == null)
                ok.DialogResult = DialogResult.OK;
            else
                ok.Click += onOk;
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            return ok;
        }
    }
}
