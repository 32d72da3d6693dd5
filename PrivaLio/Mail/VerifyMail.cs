using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Windows.Forms;
using Utilities;

namespace PrivaLio
{
    /// <summary>
    /// Checks the mail settings an administrator entered by sending a test message with them, and
    /// tells the administrator whether it went out.
    /// </summary>
    public static class VerifyMail
    {
        /// <summary>
        /// Sends a test message from "from" to "to" through server:port and shows the result in a
        /// message box titled with the product. Returns whether the message went out.
        /// </summary>
        public static bool SmartMailVerify(string to, string server, string port, string from, string product,
            string authUser, string password, bool useAuth, bool useSsl, bool useSslImplicit)
        {
            try
            {
                SMTPSettings settings = new SMTPSettings
                {
                    SmtpServer = server,
                    SmtpPort = int.Parse(port),
                    SmtpUserFrom = from,
                    SmtpUserName = authUser,
                    SmtpAuth = useAuth,
                    SmtpPass = password,
                    SmtpUseSSL = useSsl,
                    UseSSLImplicit = useSslImplicit
                };
                using (MailMessage mail = new MailMessage(from, to))
                {
                    mail.Subject = product + ": test message";
                    mail.Body = "This test message was sent by " + product + " to check its mail settings.";
                    new MailSender(settings, mail, 100000).SmartSendMail(mail);
                }
                Trace.TraceInformation("Test message sent to " + to + " through " + server + ":" + port);
                MessageBox.Show("The test message was sent to " + to + ".", product, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceError("Test message to " + to + " through " + server + ":" + port + " failed: " + e);
                MessageBox.Show("The test message could not be sent:" + Environment.NewLine + e.Message, product, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
    }
}
