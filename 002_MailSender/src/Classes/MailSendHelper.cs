/*
 * Sends the composed mail split over AppInfo.Mail.NumberOfMails messages, creating a fresh interop
 * SendMailParameters for each message and disposing it after sending. For each message, Execute
 * fills in the sender, recipients, body, a numbered subject and the next run of attachments, sets
 * the SMTP account and then sends. Attachments are handed out across the messages through
 * attachmentCount, which carries over from one message to the next, so each attachment goes into
 * at most one message. Byte progress from the send is turned into per-message and overall
 * fractions for the Progress event, and a handler can stop the run by returning false.
 */
using System;
using System.Linq;
using MailSender.Interop;
using MailSender.Interop.Classes;
using Common.Logging.Classes;
using static MailSender.Interop.Types;

namespace MailSender.Classes
{
    public class MailSendHelper
    {
        private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Receives the progress of the current message and of the whole run, each as a fraction
        /// from 0 to 1. Returning false requests an abort.
        /// </summary>
        public delegate bool ProgressHandler(double singleProgress, double completeProgress);

        public event ProgressHandler Progress;

        /// <summary>
        /// Index of the next attachment to send. It is never reset, neither between messages nor
        /// between Execute calls on the same instance.
        /// </summary>
        private int attachmentCount = 0;
        private int mailIndex = 0;
        /// <summary>
        /// Set once a Progress handler returns false. It is checked before each message and passed
        /// back, negated, from the progress callback.
        /// </summary>
        private bool abort = false;
        /// <summary>
        /// Kept in a field so the delegate handed to SetProgressCallback stays referenced for as
        /// long as this helper exists.
        /// </summary>
        private SendMailParameters.ProgressCallback callback;

        public bool Execute()
        {
            log.Info("Count of attachments: " + AppInfo.Mail.Attachments.Count);
            bool result = false;

            for (int i = 0; i < AppInfo.Mail.NumberOfMails; i++)
            {
                if(abort)
                {
                    break;
                }

                mailIndex = i;

                SendMailParameters sendMail = new SendMailParameters();
                setMailMessage(sendMail, i + 1, AppInfo.Mail.NumberOfMails);
                setSmtpClient(sendMail);

                callback = new SendMailParameters.ProgressCallback(progressCallback);
                sendMail.SetProgressCallback(callback);

                // Only the result of the last message sent is kept, so the return value does not
                // show a failure in an earlier message.
                result = sendMail.SendMail();
                sendMail.Dispose();
                sendMail = null;

                log.Info("Send Mail " + (i + 1) + " of " + AppInfo.Mail.NumberOfMails);
            }

            return result;
        }

        private bool progressCallback(long totalBytes, long currentBytes)
        {
            if(!abort)
            {
                double singleProgress = (double)currentBytes / (double)totalBytes;
                // Example: with 3 mails, mailIndex 1 and half of the second mail sent, complete is
                // (1 + 0.5) / 3 = 0.5.
                double complete = ((double)((mailIndex * 1d) + singleProgress) / AppInfo.Mail.NumberOfMails);

                if(Progress != null)
                {
                    abort = !Progress(singleProgress, complete);
                }
            }

            return !abort;
        }

        private void setSmtpClient(SendMailParameters sendMail)
        {
            sendMail.Username = AppInfo.Mail.CurrentAccount.Username;
            sendMail.Password = AppInfo.Mail.CurrentAccount.Password;
            sendMail.Hostname = AppInfo.Mail.CurrentAccount.Server.Hostname;
            sendMail.Port = AppInfo.Mail.CurrentAccount.Server.Port;

            // SslTls and STARTTLS map to the matching interop encryption types; any other setting
            // sends unencrypted.
            if(AppInfo.Mail.CurrentAccount.Server.IsSSL == MailSender.Enumerations.Encryptions.Encryption.SslTls)
            {
                sendMail.EncryptionType = EncryptionType.SSLTSL;
            }
            else if(AppInfo.Mail.CurrentAccount.Server.IsSSL == MailSender.Enumerations.Encryptions.Encryption.STARTTLS)
            {
                sendMail.EncryptionType = EncryptionType.StartTSL;
            }
            else
            {
                sendMail.EncryptionType = EncryptionType.None;
            }
        }

        private void setMailMessage(SendMailParameters sendMail, int mailCount, int mailAll)
        {
            sendMail.SetFrom(AppInfo.Mail.CurrentAccount.Address, AppInfo.Mail.CurrentAccount.DisplayName);

            // Recipients still in edit mode are left out; only finished entries are added.
            foreach (Interfaces.IContact contact in from recipient in AppInfo.Mail.Recipients where !recipient.IsEditMode select recipient.Contact)
            {
                sendMail.AddRecipient(contact.Address, contact.DisplayName);
            }

            // With copy-to-myself set, the sender's own address is added as a recipient of every
            // message.
            if(AppInfo.Mail.CurrentAccount.IsCopyToMyself)
            {
                sendMail.AddRecipient(AppInfo.Mail.CurrentAccount.Address, AppInfo.Mail.CurrentAccount.DisplayName);
            }

            // Body and signature are joined by blank lines and a "-- " signature separator line.
            sendMail.Body = AppInfo.Mail.Body + "\n\n\n-- \n" + AppInfo.Mail.Signature;

            // Split runs number their subjects: for example, the second of three messages gets
            // "Subject 2/3". A single message keeps the subject unchanged.
            if(mailAll > 1)
            {
                sendMail.Subject = AppInfo.Mail.Subject + " " + mailCount + "/" + mailAll;
            }
            else
            {
                sendMail.Subject = AppInfo.Mail.Subject;
            }

            // Adds attachments in order until the next one would take the total past the allowed
            // size; a total equal to the limit still fits.
            bool limit = true;
            // Example: with a 10 MB limit and attachments of 4, 5 and 3 MB, the first message
            // takes 4 and 5 (9 MB) and stops because 12 MB would exceed the limit; the next
            // message starts with the 3 MB file.
            long total = 0;
            while(limit)
            {
                if(attachmentCount < AppInfo.Mail.Attachments.Count)
                {
                    long size = AppInfo.Mail.Attachments[attachmentCount].FileSizeOfTemp;
                    // A single attachment above the limit is never added, and every later
                    // attachment stays unsent too.
                    if((total + size) <= AppInfo.Mail.AllowedAttachmentSize)
                    {
                        total += size;
                        sendMail.AddAttachment(AppInfo.Mail.Attachments[attachmentCount].TempFileUri.ToString(), AppInfo.Mail.Attachments[attachmentCount].NewFileName);
                        attachmentCount++;
                    }
                    else
                    {
                        limit = false;
                    }
                }
                else
                {
                    limit = false;
                }
            }
        }

    }

}
