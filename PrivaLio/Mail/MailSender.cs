using System.Net;
using System.Net.Mail;

namespace Utilities
{
    /// <summary>
    /// How mail leaves: the SMTP server and port, the sender, and the optional login and SSL.
    /// </summary>
    public class SMTPSettings
    {
        public string SmtpServer;
        public int SmtpPort = 25;
        public string SmtpUserFrom;
        public string SmtpUserName;
        public bool SmtpAuth;
        public string SmtpPass;
        public bool SmtpUseSSL;
        public bool UseSSLImplicit;
    }

    /// <summary>
    /// Sends a message through the SMTP server of the settings (System.Net.Mail). With SmtpAuth the
    /// server is logged in to as SmtpUserName; either SSL flag asks for an encrypted connection
    /// (System.Net.Mail encrypts with STARTTLS). timeout is in milliseconds.
    /// </summary>
    public class MailSender
    {
        private readonly SMTPSettings settings;
        private readonly MailMessage message;
        private readonly int timeout;

        public MailSender(SMTPSettings settings, MailMessage message, int timeout)
        {
            this.settings = settings;
            this.message = message;
            this.timeout = timeout;
        }

        /// <summary>
        /// Sends mail, or the message given to the constructor when mail is null; a failure throws
        /// (SmtpException).
        /// </summary>
        public void SmartSendMail(MailMessage mail)
        {
            using (SmtpClient client = new SmtpClient(settings.SmtpServer, settings.SmtpPort))
            {
                client.Timeout = timeout;
                client.EnableSsl = settings.SmtpUseSSL || settings.UseSSLImplicit;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                if (settings.SmtpAuth)
                    client.Credentials = new NetworkCredential(settings.SmtpUserName, settings.SmtpPass);
                client.Send(mail ?? message);
            }
        }
    }
}
