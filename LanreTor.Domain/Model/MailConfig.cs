/*
 * The mail settings: the sender, the SMTP server and how to log in to it, and whether mails are sent
 * at all (Enabled).
 */
namespace LanreTor.Domain.Model
{
    public class MailConfig
    {
        public int Id { get; set; }
        public string Sender { get; set; }
        public string Receiver { get; set; }
        public bool Auth { get; set; }
        public string AuthUser { get; set; }
        public string AuthPass { get; set; }
        public bool Ssl { get; set; }
        public bool Enabled { get; set; }
        public string SmtpServer { get; set; }
        public int SmtpPort { get; set; }
        public bool AttachFile { get; set; }
    }
}
