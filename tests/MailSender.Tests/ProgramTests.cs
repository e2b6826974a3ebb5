/*
 * Tests the program's rules without loading any WPF type. It covers parsing provider XML, both the
 * shipped provider.xml and inline XML; the servers guessed for an address's host; password
 * encryption round trips; size texts; and a test mail sent through SmtpPeer. RegistryTests changes
 * the current user's registry and the classes root. It deletes the program's key first, so the
 * getters are seen with their defaults before the setters run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using MailSender.Classes;
using MailSender.Classes.EmailProvider;
using MailSender.Interfaces;
using Microsoft.Win32;
using MimeKit;
using Xunit;
using static MailSender.Enumerations.Encryptions;

namespace MailSender.Tests
{
    /// <summary>The program's rules that load no WPF type.</summary>
    public class ProgramTests
    {
        /// <summary>
        /// Fills a fresh DBProvider from each child node by its Load, keeping document order.
        /// </summary>
        private static DBProvider[] Load(XmlDocument document)
        {
            // As MailInfo.LoadProviders does: every child of /Providers is a provider.
            return document.SelectSingleNode("/Providers").ChildNodes.Cast<XmlNode>().Select(node =>
            {
                var provider = new DBProvider();
                provider.Load(node);
                return provider;
            }).ToArray();
        }

        [Fact]
        public void ShippedProviderDataGivesDomainsUsernamesAndServersInOrder()
        {
            var document = new XmlDocument();
            // provider.xml is read from a Data folder beside the test assembly, so the build has
            // to copy it there.
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "provider.xml"));
            DBProvider[] providers = Load(document);

            DBProvider gmail = providers.Single(provider => provider.Domains.Contains("googlemail.com"));
            Assert.Equal("address", gmail.UsernameType);
            // OutgoingServers keeps the file's order: SSL/TLS on port 465 first, then STARTTLS on
            // 587.
            Assert.Equal(new[] { 465, 587 }, gmail.OutgoingServers.Select(server => server.Port));
            Assert.Equal(Encryption.SslTls, gmail.OutgoingServers[0].IsSSL);
            Assert.Equal(Encryption.STARTTLS, gmail.OutgoingServers[1].IsSSL);
            Assert.All(gmail.OutgoingServers, server => Assert.True(server.IsAddressUsername));
            // The expected capacity is 25 MiB (26214400) less 640 KiB (655360), which is 25559040
            // bytes.
            Assert.Equal(26214400 - 655360, gmail.OutgoingServers[0].AttachmentCapacity);

            DBProvider icloud = providers.Single(provider => provider.Domains.Contains("me.com"));
            Assert.Equal("smtp.mail.me.com", icloud.OutgoingServers[0].Hostname);
            // The iCloud server logs in with a plain user name, not the whole address.
            Assert.False(icloud.OutgoingServers[0].IsAddressUsername);
        }

        [Fact]
        public void ProviderElementsFallBackToTheirDefaults()
        {
            var document = new XmlDocument();
            // The first outgoingServer has no children, so it shows every default. The mixed-case
            // domain shows that domains are lowered.
            document.LoadXml("<Providers><emailProvider><domain>Example.ORG</domain><username>name</username>" +
                "<outgoingServer type='smtp' /><outgoingServer type='smtp'><socketType>plain</socketType><capacity>39</capacity></outgoingServer>" +
                "</emailProvider></Providers>");
            DBProvider provider = Load(document).Single();

            // Example.ORG is stored as example.org.
            Assert.Equal(new[] { "example.org" }, provider.Domains);
            IServer bare = provider.OutgoingServers[0];
            Assert.Null(bare.Hostname);
            Assert.Equal(0, bare.Port);
            // With no socketType the encryption falls back to SslTls, while a socketType of plain
            // gives None.
            Assert.Equal(Encryption.SslTls, bare.IsSSL);
            Assert.Equal(0, bare.AttachmentCapacity);
            Assert.False(bare.IsAddressUsername);
            Assert.Equal(Encryption.None, provider.OutgoingServers[1].IsSSL);
            Assert.Equal(39, provider.OutgoingServers[1].AttachmentCapacity);
        }

        [Fact]
        public void FallbackProviderGuessesServersOfTheAddressHost()
        {
            // Only the host of the mailto URI is used, here example.org.
            var provider = new FallbackProvider(new Uri("mailto:anna@example.org"));

            Assert.Equal(new[] { "example.org" }, provider.Domains);
            Assert.Equal("address", provider.UsernameType);
            // The 14 guesses start with smtp.example.org on 465 with SSL/TLS and end with
            // mail.example.org on 25 without encryption. Half of them use mail.example.org.
            Assert.Equal(14, provider.OutgoingServers.Count);
            Assert.Equal("smtp.example.org:465:SslTls", Describe(provider.OutgoingServers.First()));
            Assert.Equal("mail.example.org:25:None", Describe(provider.OutgoingServers.Last()));
            Assert.Equal(7, provider.OutgoingServers.Count(server => server.Hostname == "mail.example.org"));
        }

        /// <summary>
        /// Joins host, port and encryption into one string, such as smtp.example.org:465:SslTls, so
        /// that a server compares as a single value.
        /// </summary>
        private static string Describe(IServer server)
        {
            return server.Hostname + ":" + server.Port + ":" + server.IsSSL;
        }

        [Fact]
        public void PasswordEncryptionRoundTripsOnlyWithTheProgramsKey()
        {
            // Uses the program's object name as the key. Decrypting with another key must return
            // some other string, not throw.
            string cipher = Classes.Security.Encryption.EncryptString("geheim 123 ä", Codeman.ObjectName);

            Assert.NotEqual("geheim 123 ä", cipher);
            Assert.Equal("geheim 123 ä", Classes.Security.Encryption.DecryptString(cipher, Codeman.ObjectName));
            Assert.NotEqual("geheim 123 ä", Classes.Security.Encryption.DecryptString(cipher, "another key"));
        }

        [Fact]
        public void SizeTextsChangeUnitAbove1024()
        {
            // The invariant culture fixes the decimal point. The finally block restores the old
            // culture so that other tests keep theirs.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // The unit changes only above 1024: exactly 1024 stays in bytes, and 1536 bytes is
                // 1536/1024 = 1.5 kB. Texts have two spaces before the unit.
                Assert.Equal("1024.0  bytes", Utils.GenerateSizeUnitString(1024));
                Assert.Equal("1.5  kB", Utils.GenerateSizeUnitString(1536));
                Assert.Equal("1024.0  kB", Utils.GenerateSizeUnitString(1024 * 1024));
                // 1049600 bytes is 1025 kB, which is above 1024, so it is shown as
                // 1049600/1048576, about 1.0 MB.
                Assert.Equal("1.0  MB", Utils.GenerateSizeUnitString(1024 * 1024 + 1024));
                Assert.Equal("2.0  GB", Utils.GenerateSizeUnitString(2L * 1024 * 1024 * 1024));
                // Zero gives the placeholder "- kB" instead of a number.
                Assert.Equal("- kB", Utils.GenerateSizeUnitString(0));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TestMailGoesFromTheAccountToItself()
        {
            using (var peer = new SmtpPeer("anna", "secret"))
            {
                var account = new EditNewAccount(null, "anna@example.org", "Anna", "Muster", "secret", "anna", true, true,
                    "127.0.0.1", peer.Port, Encryption.None, 0, false);

                Assert.True(new TestMailHelper().Execute(account));

                SmtpPeer.Mail mail = peer.Mails.Single();
                Assert.Equal("anna", mail.User);
                Assert.Equal("anna@example.org", mail.From);
                Assert.Equal(new[] { "anna@example.org" }, mail.To);
                MimeMessage message = MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(mail.Data)));
                Assert.Equal("Test mail", message.Subject);
                // The mail goes to the account itself, so the recipient's name is the account's
                // DisplayName.
                Assert.Equal(account.DisplayName, message.To.Mailboxes.Single().Name);
                Assert.Contains("Send with " + Codeman.ApplicationName, message.TextBody);
            }
        }
    }

    /// <summary>Settings in the registry; one class, so that no two of these run at once.</summary>
    public class RegistryTests
    {
        [Fact]
        public void SettingsRoundTripAndFallBackToTheirDefaults()
        {
            // The false argument means no error if the key is missing. Deleting it first makes
            // every getter start from the state with no key.
            Registry.CurrentUser.DeleteSubKeyTree(Codeman.WindowsRegistryKey, false);
            Assert.Equal(0, RegistryManager.GetQualityDimValue());
            Assert.False(RegistryManager.IsFirstStart());
            Assert.Null(RegistryManager.GetRegistrationCaption());
            Assert.Equal("de-de", RegistryManager.GetLanguageID("de-de"));

            // Writing any setting creates the key. After that the quality value reads 4 and the
            // caption reads a text, where they read 0 and null while the key was missing.
            RegistryManager.SetSignature("Grüße");
            Assert.Equal(4, RegistryManager.GetQualityDimValue());
            Assert.Equal("Open with MailSender", RegistryManager.GetRegistrationCaption());
            Assert.Equal("", RegistryManager.GetSelectedFolder());
            Assert.Equal(0, RegistryManager.GetApplicationHeight());

            RegistryManager.SetQualityDimValue(2);
            RegistryManager.FirstStart(true);
            RegistryManager.SetSelectedFolder("/photos/2015");
            RegistryManager.SetApplicationWidth(800);
            Assert.Equal(2, RegistryManager.GetQualityDimValue());
            Assert.True(RegistryManager.IsFirstStart());
            Assert.Equal("Grüße", RegistryManager.GetSignature());
            Assert.Equal("/photos/2015", RegistryManager.GetSelectedFolder());
            Assert.Equal(800, RegistryManager.GetApplicationWidth());
        }

        [Fact]
        public void OpenWithEntryIsWrittenForEachProgIdAndRemovedAgain()
        {
            // Registers a test ProgId for .jpg under the classes root, so registerFileExtensions
            // has an entry to add its verb to.
            using (RegistryKey progIds = Registry.ClassesRoot.CreateSubKey(@".jpg\OpenWithProgids"))
                progIds.SetValue("MailSenderTest.Photo", "");
            // Mono keeps the names of registry keys in lower case, so the caption is written so.
            string command = @"Software\Classes\MailSenderTest.Photo\shell\send by mail\command";

            // The command quotes both the program's path and %1, which the shell replaces with the
            // file's path.
            RegistrationManager.registerFileExtensions("send by mail");
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(command))
                Assert.Equal("\"" + typeof(RegistrationManager).Assembly.Location + "\" \"%1\"", key.GetValue(""));

            // A new caption replaces the entry under the old one.
            RegistrationManager.registerFileExtensions("mail it");
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\MailSenderTest.Photo\shell\send by mail"));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\Classes\MailSenderTest.Photo\shell\mail it\command"));

            // Unregistering removes the verb under the current caption.
            RegistrationManager.unRegisterFileExtensions();
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\MailSenderTest.Photo\shell\mail it"));
        }
    }
}
