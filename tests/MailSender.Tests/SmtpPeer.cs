/*
 * A test SMTP server that handles one connection at a time on a background thread. The constructor
 * starts listening on a free loopback port, which Port reads back, and then starts the thread.
 * Dispose stops the listener, which ends the thread's accept loop. Talk answers commands line by
 * line, remembers who authenticated, and adds each finished DATA to Mails as a Mail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MailSender.Tests
{
    /// <summary>
    /// A small SMTP server on 127.0.0.1 for the tests: AUTH PLAIN and LOGIN against one user, and it
    /// keeps every mail it receives with its envelope.
    /// </summary>
    public sealed class SmtpPeer : IDisposable
    {
        /// <summary>
        /// One SMTP transaction. It holds the envelope sender and recipients, the user
        /// authenticated when MAIL arrived (null if none), and the DATA text with dot-stuffing
        /// removed and CRLF line ends.
        /// </summary>
        public class Mail
        {
            public string From;
            public List<string> To = new List<string>();
            public string User;
            public string Data;
        }

        /// <summary>
        /// Port 0 lets the system choose a free port.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string user, password;

        public List<Mail> Mails { get; } = new List<Mail>();

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public SmtpPeer(string user, string password)
        {
            this.user = user;
            this.password = password;
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        /// <summary>
        /// Loops until the listener stops: Stop makes AcceptTcpClient throw SocketException or
        /// ObjectDisposedException, which ends the thread quietly.
        /// </summary>
        private void Serve()
        {
            try
            {
                while (true)
                {
                    // A client that drops mid-conversation raises IOException, which ends only
                    // that connection.
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        try { Talk(client.GetStream()); }
                        catch (IOException) { }
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Talk(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            // Writes a reply and reads the client's next line, for steps where the server prompts
            // for more input.
            Func<string, string> ask = text => { writer.WriteLine(text); return reader.ReadLine(); };
            // Credentials arrive as base64, and their bytes are read as UTF-8.
            Func<string, string> decode = text => Encoding.UTF8.GetString(Convert.FromBase64String(text));
            string authenticated = null;
            Mail mail = null;
            writer.WriteLine("220 peer ESMTP");
            // Reads until the client closes the stream, when ReadLine gives null, or until it
            // sends QUIT.
            for (string line; (line = reader.ReadLine()) != null;)
            {
                string[] words = line.Split(' ');
                string verb = words[0].ToUpperInvariant();
                if (verb == "EHLO")
                    writer.WriteLine("250-peer\r\n250 AUTH PLAIN LOGIN");
                else if (verb == "AUTH")
                {
                    string name, secret;
                    if (words[1].ToUpperInvariant() == "PLAIN")
                    {
                        // PLAIN carries authzid, user and password separated by NUL characters,
                        // either on the command line or after a 334 prompt. Parts 1 and 2 are the
                        // user and the password.
                        string[] parts = decode(words.Length > 2 ? words[2] : ask("334 ")).Split('\0');
                        name = parts[1];
                        secret = parts[2];
                    }
                    else
                    {
                        // LOGIN takes the user name on the command line or after a prompt, then
                        // the password after a second prompt.
                        name = decode(words.Length > 2 ? words[2] : ask("334 VXNlcm5hbWU6"));
                        secret = decode(ask("334 UGFzc3dvcmQ6"));
                    }
                    bool ok = name == user && secret == password;
                    // A failed AUTH also clears an earlier success.
                    authenticated = ok ? name : null;
                    writer.WriteLine(ok ? "235 2.7.0 Authentication successful" : "535 5.7.8 Authentication failed");
                }
                else if (verb == "MAIL")
                {
                    // Each MAIL starts a new Mail that records the user authenticated at that
                    // moment. Without one the reply is 530.
                    mail = new Mail { From = Address(line), User = authenticated };
                    writer.WriteLine(authenticated == null ? "530 5.7.0 Authentication required" : "250 OK");
                }
                else if (verb == "RCPT")
                {
                    mail.To.Add(Address(line));
                    writer.WriteLine("250 OK");
                }
                else if (verb == "DATA")
                {
                    var data = new StringBuilder();
                    // Reads body lines up to a line holding a single dot. A line starting with two
                    // dots loses one, and each line gets CRLF back.
                    for (string text = ask("354 End data with <CR><LF>.<CR><LF>"); text != "."; text = reader.ReadLine())
                        data.Append(text.StartsWith("..") ? text.Substring(1) : text).Append("\r\n");
                    mail.Data = data.ToString();
                    // The lock guards the list, because lines are added on the server thread.
                    lock (Mails)
                        Mails.Add(mail);
                    writer.WriteLine("250 OK");
                }
                else if (verb == "QUIT")
                {
                    writer.WriteLine("221 Bye");
                    return;
                }
                else
                    writer.WriteLine("250 OK");
            }
        }

        private static string Address(string line)
        {
            int start = line.IndexOf('<') + 1;
            return line.Substring(start, line.IndexOf('>') - start);
        }
    }
}
