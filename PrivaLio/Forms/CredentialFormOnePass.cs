using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio
{
    /// <summary>
    /// Asks for one account (user name and password, entered once). Unless AcceptWrongCreds is
    /// set, OK is only taken once the directory of the computer's domain accepts them (a bind
    /// with the account); otherwise the user is told and may try again.
    /// </summary>
    public class CredentialFormOnePass : FixedDialog
    {
        public TextBox ctrlUserName = new TextBox();
        public TextBox ctrlPasswd = new TextBox();
        public bool AcceptWrongCreds = true;

        public CredentialFormOnePass(string title, string text)
            : base(title, 360, 150)
        {
            Controls.Add(new Label { Text = text, Location = new Point(12, 9), Size = new Size(336, 40) });
            Controls.Add(new Label { Text = "User name:", Location = new Point(12, 56), AutoSize = true });
            Controls.Add(new Label { Text = "Password:", Location = new Point(12, 84), AutoSize = true });
            ctrlUserName.SetBounds(100, 52, 248, 20);
            ctrlPasswd.SetBounds(100, 80, 248, 20);
            ctrlPasswd.UseSystemPasswordChar = true;
            Controls.Add(ctrlUserName);
            Controls.Add(ctrlPasswd);
            AddOkCancel("OK", "Cancel", OnOk);
        }

        private void OnOk(object sender, EventArgs e)
        {
            if (!AcceptWrongCreds)
            {
                try
                {
                    using (DirectoryEntry entry = new DirectoryEntry(string.Empty, ctrlUserName.Text, ctrlPasswd.Text, AuthenticationTypes.Secure))
                    {
                        object bound = entry.NativeObject;
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Credentials of " + ctrlUserName.Text + " refused: " + ex.Message);
                    MessageBox.Show(this, "The user name or password is incorrect:" + Environment.NewLine + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            DialogResult = DialogResult.OK;
        }
    }
}
