using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELVEVIK.Forms
{
    /// <summary>
    /// SMTP login and SSL of the report mail: OK writes them into the task settings it was
    /// given (useSMTPAuth, m_strSmtpAuthUser, m_strSmtpPass, useSSL, useSSLImplicit).
    /// </summary>
    public class ConfigureSSL : PrivaLio.FixedDialog
    {
        private readonly TaskInfo ti;
        private readonly CheckBox cbAuth = new CheckBox();
        private readonly TextBox tbUser = new TextBox();
        private readonly TextBox tbPassword = new TextBox();
        private readonly CheckBox cbSSL = new CheckBox();
        private readonly CheckBox cbSSLImplicit = new CheckBox();

        public ConfigureSSL(TaskInfo ti)
            : base("Настройка SMTP", 340, 190)
        {
            this.ti = ti;

            cbAuth.Text = "Аутентификация на SMTP сервере";
            cbAuth.SetBounds(12, 12, 316, 20);
            cbAuth.Checked = ti.useSMTPAuth;
            Label lbUser = new Label { Text = "Пользователь", Location = new Point(30, 42), AutoSize = true };
            Label lbPassword = new Label { Text = "Пароль", Location = new Point(30, 70), AutoSize = true };
            tbUser.SetBounds(130, 38, 198, 20);
            tbUser.Text = ti.m_strSmtpAuthUser;
            tbPassword.SetBounds(130, 66, 198, 20);
            tbPassword.UseSystemPasswordChar = true;
            tbPassword.Text = ti.m_strSmtpPass;
            cbSSL.Text = "Использовать SSL";
            cbSSL.SetBounds(12, 100, 316, 20);
            cbSSL.Checked = ti.useSSL;
            cbSSLImplicit.Text = "Неявный SSL (SMTPS)";
            cbSSLImplicit.SetBounds(30, 124, 298, 20);
            cbSSLImplicit.Checked = ti.useSSLImplicit;

            cbAuth.CheckedChanged += delegate { BindControls(); };
            cbSSL.CheckedChanged += delegate { BindControls(); };
            Controls.AddRange(new Control[] { cbAuth, lbUser, lbPassword, tbUser, tbPassword, cbSSL, cbSSLImplicit });
            AddOkCancel("OK", "Отмена", OnOk);
            BindControls();
        }

        private void BindControls()
        {
            tbUser.Enabled = tbPassword.Enabled = cbAuth.Checked;
            cbSSLImplicit.Enabled = cbSSL.Checked;
        }

        private void OnOk(object sender, EventArgs e)
        {
            ti.useSMTPAuth = cbAuth.Checked;
            ti.m_strSmtpAuthUser = tbUser.Text.Trim();
            ti.m_strSmtpPass = tbPassword.Text;
            ti.useSSL = cbSSL.Checked;
            ti.useSSLImplicit = cbSSL.Checked && cbSSLImplicit.Checked;
            DialogResult = DialogResult.OK;
        }
    }
}
