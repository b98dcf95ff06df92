using System;
using System.Net;
using System.Net.Mail;
using NLog;

namespace LanreTor.Useful.Sender
{
    /// <summary>
    /// Sends one mail through an SMTP server with System.Net.Mail.
    /// </summary>
    public class MailSender
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public string Email;
        public string User;
        public string Password;
        public string ServerAddress;
        public int Port;
        public bool Ssl;

        /// <summary>
        /// Sends body to receiver, with the file at attachmentPath attached when the path is given.
        /// enabled is the mail configuration's switch: when it is off nothing is sent. The server
        /// login uses User and Password when User is set. Returns whether the server took the mail.
        /// </summary>
        public bool Send(string receiver, string subject, string body, bool enabled, string attachmentPath)
        {
            if (!enabled)
                return false;

            try
            {
                using (var message = new MailMessage(Email, receiver, subject, body))
                using (var client = new SmtpClient(ServerAddress, Port))
                {
                    if (!string.IsNullOrEmpty(attachmentPath))
                        message.Attachments.Add(new Attachment(attachmentPath));

                    client.EnableSsl = Ssl;
                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                    if (!string.IsNullOrEmpty(User))
                    {
                        client.UseDefaultCredentials = false;
                        client.Credentials = new NetworkCredential(User, Password);
                    }

                    client.Send(message);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Unable to send mail to {receiver} through {ServerAddress}:{Port}. Reason: {e.Message}");
                return false;
            }
        }
    }
}
