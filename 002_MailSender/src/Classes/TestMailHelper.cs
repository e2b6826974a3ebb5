/*
 * Checks an account by sending a mail from its address to that same address and reporting whether
 * sending succeeded. Execute fills one SendMailParameters object, first with the message and then
 * with the server settings taken from the account. It then calls SendMail, disposes the parameters
 * and returns SendMail's result.
 */
using System;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using static MailSender.Enumerations.Encryptions;
using MailSender.Interfaces;
using MailSender.Interop.Classes;
using static MailSender.Interop.Types;

namespace MailSender.Classes
{
    /// <summary>
    /// Class to test an account by sending a test mail to itself.
    /// </summary>
    public class TestMailHelper
    {
        public bool Execute(IEditAccount account)
        {
            // Init
            bool returnValue = false;

            SendMailParameters sendMail = new SendMailParameters();

            // Set the mail-message
            setMailMessage(sendMail, account);
            setSmtpClient(sendMail, account);

            // Send mail
            returnValue = sendMail.SendMail();

            sendMail.Dispose();
            sendMail = null;

            return returnValue;
        }

        private void setSmtpClient(SendMailParameters sendMail, IEditAccount account)
        {
            sendMail.Username = account.Username;
            sendMail.Password = account.Password;
            sendMail.Hostname = account.Server.Hostname;
            sendMail.Port = account.Server.Port;

            // SslTls maps to EncryptionType.SSLTSL and STARTTLS maps to StartTSL. Any other value sends
            // without encryption.
            if (account.Server.IsSSL == Encryption.SslTls)
            {
                sendMail.EncryptionType = EncryptionType.SSLTSL;
            }
            else if (account.Server.IsSSL == Encryption.STARTTLS)
            {
                sendMail.EncryptionType = EncryptionType.StartTSL;
            }
            else
            {
                sendMail.EncryptionType = EncryptionType.None;
            }
        }

        private void setMailMessage(SendMailParameters sendMail, IEditAccount account)
        {
            // Set the from address
            sendMail.SetFrom(account.Address, account.DisplayName);
            // The sender and the only recipient are the same address and display name, so the test
            // mail is addressed to the account itself.
            sendMail.AddRecipient(account.Address, account.DisplayName);

            // Creation of subject and body
            string subject = Lang._("mailsender.send.testSubject", "Test mail");
            string body = Lang._("mailsender.send.testBody", "This is a test mail.");
            string sendTest = Lang._("mailsender.send.sendTest", "Send with %PROGRAMNAME%");
            // The placeholder %PROGRAMNAME% in the translated text is replaced by
            // Codeman.ApplicationName. If the name is X, this gives "Send with X".
            sendTest = sendTest.Replace("%PROGRAMNAME%", Codeman.ApplicationName);

            // Three newline characters separate the body from the program line. With the default
            // texts this gives "This is a test mail.", two empty lines, then "Send with X".
            sendMail.Body = body + "\n\n\n" + sendTest;
            sendMail.Subject = subject;
        }
    }
}
