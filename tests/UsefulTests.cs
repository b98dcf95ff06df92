/*
 * Checks MailSender against a small SMTP server on the loopback, reading enum StringValue
 * attributes, and EmailAndIpValidator. ServeSmtp answers one session and returns the client's
 * lines, which the mail test searches for the recipient, subject, body and attachment name.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LanreTor.Useful.Enum;
using LanreTor.Useful.Helpers;
using LanreTor.Useful.Sender;
using Xunit;

namespace LanreTor.Tests
{
    public class UsefulTests
    {
        /// <summary>
        /// Named carries a StringValue attribute and Plain carries none.
        /// </summary>
        private enum Sample
        {
            [StringValue("fault")] Named,
            Plain
        }

        /// <summary>
        /// Answers one SMTP session on listener (220, 250 to EHLO/HELO/MAIL/RCPT, 354 to DATA,
        /// 250 after the closing dot, 221 to QUIT) and returns everything the client sent.
        /// </summary>
        internal static async Task<string> ServeSmtp(TcpListener listener)
        {
            // Accepts a single client, so each call serves one session.
            using (var client = await listener.AcceptTcpClientAsync())
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                // SMTP lines end in CRLF. AutoFlush sends each reply at once, so the client never
                // waits on a buffered answer.
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                var transcript = new StringBuilder();
                writer.WriteLine("220 test");
                bool inData = false;
                string line;
                // Ends when the client sends QUIT or closes the connection.
                while ((line = reader.ReadLine()) != null)
                {
                    transcript.AppendLine(line);
                    // Inside DATA every line is message content, and only a line holding a single
                    // dot ends it.
                    if (inData)
                    {
                        if (line == ".") { inData = false; writer.WriteLine("250 queued"); }
                        continue;
                    }
                    // The verb is the text before the first space, compared in upper case.
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "DATA") { inData = true; writer.WriteLine("354 go on"); }
                    else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 OK");
                }
                return transcript.ToString();
            }
        }

        [Fact]
        public async Task MailSenderDeliversSubjectBodyAndAttachmentOnlyWhenEnabled()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                string attachment = Path.Combine(Path.GetTempPath(), "useful-" + Guid.NewGuid().ToString("N") + ".zic");
                File.WriteAllText(attachment, "record");
                var sender = new MailSender
                {
                    Email = "lanretor@example.com",
                    ServerAddress = "127.0.0.1",
                    Port = ((IPEndPoint)listener.LocalEndpoint).Port
                };

                // When sending is disabled, Send returns false and never connects, so no
                // connection is pending.
                Assert.False(sender.Send("ops@example.com", "Fault found", "RPV: feeder", false, attachment));
                Assert.False(listener.Pending());

                // The session is started before Send so that the client's connection is answered.
                var session = ServeSmtp(listener);
                Assert.True(sender.Send("ops@example.com", "Fault found", "RPV: feeder", true, attachment));
                // The session must finish within ten seconds; a hang fails the test instead of
                // blocking it.
                Assert.Same(session, await Task.WhenAny(session, Task.Delay(10000)));
                string mail = await session;
                File.Delete(attachment);

                Assert.Contains("RCPT TO:<ops@example.com>", mail);
                Assert.Contains("Subject: Fault found", mail);
                Assert.Contains("RPV: feeder", mail);
                Assert.Contains(Path.GetFileName(attachment), mail);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void MailSenderReportsFailureWhenNoServerAnswers()
        {
            // The port is taken and then released, so nothing listens on it and Send must return
            // false.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var sender = new MailSender { Email = "lanretor@example.com", ServerAddress = "127.0.0.1", Port = port };
            Assert.False(sender.Send("ops@example.com", "Alarms", "body", true, null));
        }

        [Fact]
        public void StringValueIsReadAsExtensionAndStaticCallAndNullWithoutAttribute()
        {
            Assert.Equal("fault", Sample.Named.GetStringValue());
            Assert.Equal("fault", StringEnum.GetStringValue(Sample.Named));
            // Without the attribute the value is null.
            Assert.Null(Sample.Plain.GetStringValue());
        }

        [Fact]
        public void ValidatorAcceptsOnlyDottedIpv4AndSingleMailAddresses()
        {
            // Valid only with four dotted octets of 0 to 255 and no leading zero. A fifth octet, a
            // missing octet or a host name is refused.
            Assert.True(EmailAndIpValidator.IsIpAllowed("192.168.0.255"));
            Assert.False(EmailAndIpValidator.IsIpAllowed("192.168.0.256"));
            Assert.False(EmailAndIpValidator.IsIpAllowed("192.168.0"));
            Assert.False(EmailAndIpValidator.IsIpAllowed("rpv.local"));
            Assert.False(EmailAndIpValidator.IsIpAllowed("010.0.0.1"));

            Assert.True(EmailAndIpValidator.IsEmailAllowed("first.last@mail.example.com"));
            // The domain needs a dot. Spaces and two addresses joined by a semicolon are refused.
            Assert.False(EmailAndIpValidator.IsEmailAllowed("first@localhost"));
            Assert.False(EmailAndIpValidator.IsEmailAllowed("first last@example.com"));
            Assert.False(EmailAndIpValidator.IsEmailAllowed("a@example.com;b@example.com"));
        }
    }
}
