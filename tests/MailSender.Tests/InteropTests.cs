/*
 * Runs the interop send and login calls end to end against an in-process SmtpPeer on a loopback
 * port. The first test sends to two recipients with two attachments. The second checks the byte
 * counts the progress callback reports and that the callback can abort a send. The third checks
 * the login test. The send tests build their parameters in NewMail, send, and then parse the text
 * the peer received with MimeKit to check headers, body and attachment bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MailSender.Interop;
using MailSender.Interop.Classes;
using MimeKit;
using Xunit;

namespace MailSender.Tests
{
    public class InteropTests
    {
        private const string User = "anna@example.org";
        /// <summary>
        /// The non-ASCII password only matches if the client sends credentials as UTF-8, because
        /// SmtpPeer decodes them that way before comparing.
        /// </summary>
        private const string Password = "pässwort";

        /// <summary>
        /// Builds an unencrypted mail from User to one recipient on the peer's port. The umlauts in
        /// the subject and body check that non-ASCII text survives the MIME encoding.
        /// </summary>
        private static SendMailParameters NewMail(SmtpPeer peer, string body = "Grüße aus Zürich\nAnna")
        {
            var parameters = new SendMailParameters
            {
                Username = User,
                Password = Password,
                Hostname = "127.0.0.1",
                Port = peer.Port,
                EncryptionType = Types.EncryptionType.None,
                Subject = "Fotos vom Üetliberg",
                Body = body,
            };
            parameters.SetFrom(User, "Anna Muster");
            parameters.AddRecipient("ben@example.org", "Ben Beispiel");
            return parameters;
        }

        /// <summary>
        /// Each file goes into its own new GUID-named temp folder, so the chosen name can be used
        /// as is without clashing with other files.
        /// </summary>
        private static string WriteFile(string name, byte[] content)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public void SendMailDeliversRecipientsSubjectBodyAndAttachments()
        {
            using (var peer = new SmtpPeer(User, Password))
            {
                // The 5000 bytes cycle through 0 to 255, so every byte value appears and the
                // decoded attachment must match byte for byte.
                byte[] photo = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
                byte[] notes = Encoding.UTF8.GetBytes("Liste");
                SendMailParameters parameters = NewMail(peer);
                parameters.AddRecipient("clara@example.org", "Clara Test");
                // Attachments are passed as a file URI plus a display name. The message must carry
                // the display names in the order they were added, not the temp files' names.
                parameters.AddAttachment(new Uri(WriteFile("temp1.jpg", photo)).AbsoluteUri, "Urlaub 1.jpg");
                parameters.AddAttachment(new Uri(WriteFile("temp2.txt", notes)).AbsoluteUri, "notes.txt");

                Assert.True(parameters.SendMail());

                // Two recipients must still give exactly one SMTP transaction, with one RCPT per
                // recipient.
                SmtpPeer.Mail mail = peer.Mails.Single();
                Assert.Equal(User, mail.User);
                Assert.Equal(User, mail.From);
                Assert.Equal(new[] { "ben@example.org", "clara@example.org" }, mail.To);
                // The peer read DATA as ASCII, so the expected subject and names only come back if
                // the client encoded all non-ASCII text itself.
                MimeMessage message = MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(mail.Data)));
                Assert.Equal("Fotos vom Üetliberg", message.Subject);
                Assert.Equal("Anna Muster", message.From.Mailboxes.Single().Name);
                Assert.Equal(new[] { "Ben Beispiel", "Clara Test" }, message.To.Mailboxes.Select(m => m.Name));
                // CRLF is turned back into \n because the body's line break may be sent as CRLF.
                Assert.Equal("Grüße aus Zürich\nAnna", message.TextBody.Replace("\r\n", "\n"));
                MimePart[] attachments = message.Attachments.OfType<MimePart>().ToArray();
                Assert.Equal(new[] { "Urlaub 1.jpg", "notes.txt" }, attachments.Select(a => a.FileName));
                var content = new MemoryStream();
                attachments[0].Content.DecodeTo(content);
                Assert.Equal(photo, content.ToArray());
            }
        }

        [Fact]
        public void ProgressCallbackSeesTheBytesAndCanAbortTheSend()
        {
            using (var peer = new SmtpPeer(User, Password))
            {
                // A 200000-character body makes the upload long enough for several progress
                // reports.
                SendMailParameters parameters = NewMail(peer, new string('x', 200000));
                var seen = new List<long[]>();
                SendMailParameters.ProgressCallback record = (total, current) => { seen.Add(new[] { total, current }); return true; };
                parameters.SetProgressCallback(record);

                Assert.True(parameters.SendMail());
                Assert.True(seen.Count > 1);
                // The total in the first report must equal the current count in the last one, so
                // progress runs up to the full size.
                Assert.Equal(seen[0][0], seen.Last()[1]);
                // Each report must have a strictly larger current count than the one before.
                Assert.True(seen.Zip(seen.Skip(1), (a, b) => a[1] < b[1]).All(grows => grows));

                SendMailParameters aborted = NewMail(peer, new string('x', 200000));
                SendMailParameters.ProgressCallback abort = (total, current) => false;
                aborted.SetProgressCallback(abort);
                // A callback that returns false stops the send, so SendMail returns false and the
                // peer still holds only the first mail.
                Assert.False(aborted.SendMail());
                Assert.Single(peer.Mails);

                // A callback that only the parameters hold still answers after a collection.
                SendMailParameters kept = NewMail(peer);
                var reports = new List<long>();
                kept.SetProgressCallback((total, current) => { reports.Add(current); return true; });
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.True(kept.SendMail());
                Assert.NotEmpty(reports);
            }
        }

        [Fact]
        public void LoginTestNeedsTheRightPasswordAndAServer()
        {
            // Binding to port 0 and stopping again gives a port with no listener, for the case
            // where no server answers.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            using (var peer = new SmtpPeer(User, Password))
            {
                // Builds fresh LoginTestParameters on each call, so each attempt carries its own
                // password and port.
                Func<string, int, bool> login = (password, port) => new LoginTestParameters
                {
                    Username = User,
                    Password = password,
                    Email = User,
                    Hostname = "127.0.0.1",
                    Port = port,
                    EncryptionType = Types.EncryptionType.None,
                }.LoginTest();

                Assert.True(login(Password, peer.Port));
                // A wrong password makes SmtpPeer answer 535, which must turn into false.
                Assert.False(login("wrong", peer.Port));
                Assert.False(login(Password, closedPort));
            }
        }
    }
}
