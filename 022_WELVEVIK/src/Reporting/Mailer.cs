/*
 * Emails the location of a finished report over SMTP, using settings held in a TaskInfo. The
 * constructor stores the TaskInfo in a static field, so the most recently constructed Mailer
 * supplies the settings that every instance uses. SendMail fills a body template and copies the
 * SMTP fields into an SMTPSettings object. It then builds the message through
 * GetLocalizedMailMessage and hands it to MailSender.SmartSendMail.
 */
using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Text;
using Utilities;
using WELVEVIK.Reporting;
using System.Linq;
using PrivaLio;


namespace WELVEVIK.Reporting
{
    class Mailer
    {
        private static TaskInfo m_ti;
        /// <summary>
        /// Format template read once per instance; SendMail fills its placeholders with subject,
        /// reportLoc and fromTo, in that order.
        /// </summary>
        private readonly string _messageBodtTemplate = ResourceStrings.GetString(537424210);

        internal Mailer(TaskInfo ti)
        {
            m_ti = ti;
        }

        internal void SendMail(string reportLoc)
        {
            // Without task info there are no addresses or server settings, so nothing is sent and
            // only an error trace is written.
            if(m_ti!=null)
            {
                string subject = Properties.Resources.GetString58() + " F";
                string fromTo = "F";
                string body = string.Format(_messageBodtTemplate, subject, reportLoc, fromTo);
                var st = new SMTPSettings
                             {
                                 SmtpAuth = m_ti.useSMTPAuth,
                                 SmtpPass = m_ti.m_strSmtpPass,
                                 SmtpPort = m_ti.m_nSmtpPort,
                                 SmtpServer = m_ti.m_strSmtpServer,
                                 SmtpUserFrom = m_ti.m_strSmtpUserFrom,
                                 SmtpUserName = m_ti.m_strSmtpUser,
                                 SmtpUseSSL = m_ti.useSSL,
                                 UseSSLImplicit=m_ti.useSSLImplicit
                             };


                var mail = GetLocalizedMailMessage(body);
                var ms = new MailSender(st, mail, 100000);
                ms.SmartSendMail(mail);
                Trace.TraceInformation("Report was sent to {0} \nSmtp server {1}, port {2}", m_ti.m_strSmtpUser, st.SmtpServer, st.SmtpPort);
            }
            else
            {
                Trace.TraceError("Run as silent. taskinfo is null");
            }
        }

        private MailMessage GetLocalizedMailMessage(string body)
        {
            var mail = new MailMessage();
            if(m_ti.m_strSmtpUser.Contains("@"))
                mail.To.Add(new MailAddress(m_ti.m_strSmtpUser));
            else
            {
                mail.To.Add(new MailAddress(m_ti.m_strSmtpUser + "@" + m_ti.strDomainName));
            }
            if (m_ti.m_strSmtpUserFrom.Contains("@"))
                mail.From = new MailAddress(m_ti.m_strSmtpUserFrom);
            else
            {
                mail.From = new MailAddress(m_ti.m_strSmtpUserFrom+"@"+m_ti.strDomainName);
            }

            // The subject header comes from its own resource, not from the subject string composed
            // in SendMail, which appears only inside the body.
            mail.Subject = Properties.Resources.GetString50();
            mail.SubjectEncoding = Encoding.UTF8;
            mail.Body = body;
            mail.BodyEncoding = Encoding.UTF8;
            mail.IsBodyHtml = true;

            return mail;
        }
    }
} 
