/*
 * Static helpers around the shared AppInfo.Mail state: they name attachments so that a repeated
 * file name gets a "(n)" suffix, format byte counts, check host names, find a contact among the
 * recipients or contacts by address, and ask for an account password. GenerateDisplayName works
 * with getPhotoCount, which reads the number out of an existing suffix.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using MailSender.Classes.Security;
using MailSender.Classes.ValidationRules;
using MailSender.Interfaces;
using Peru;

namespace MailSender
{
    public static class Utils
    {
        /// <summary>
        /// The count starts at 1 and ends one above the highest copy found. With attachments
        /// "photo" and then "photo(2)", adding "photo.JPG" gives count 3 and the name "photo(3)"
        /// followed by the lower-cased extension. When no name matches, the file name is returned
        /// unchanged, including the case of its extension.
        /// </summary>
        public static string GenerateDisplayName(Peru.Uri uri, bool extension = true)
        {
            string filename = Pathes.GetFileNameWithoutExtension(uri);
            string extension_ = Pathes.GetFileExtension(uri).ToLower();

            int count = 1;
            for (int i = 0; i < AppInfo.Mail.Attachments.Count; i++)
            {
                string temp_file = AppInfo.Mail.Attachments[i].NameWithoutExtension;
                // Names ending in ")" are compared by the part before their last "("; a name with
                // no "(" at all is cut to an empty string.
                if (temp_file.EndsWith(")"))
                {
                    // The name is cut at the last "(", so "(2)" and "(10)" are both suffixes.
                    string cutFilename = temp_file.Substring(0, Math.Max(temp_file.LastIndexOf('('), 0));

                    if (cutFilename.Equals(filename))
                    {
                        int number = getPhotoCount(temp_file);
                        if (number >= count)
                        {
                            count = number + 1;
                        }
                    }
                }
                else if (temp_file.Equals(filename))
                {
                    // An unnumbered name equal to the new one counts as one more copy.
                    count++;
                }
            }

            if (count == 1)
            {
                if (extension)
                    return Pathes.GetFilename(uri);
                else
                    return filename;
            }
            else
            {
                if (extension)
                    return filename + "(" + count + ")" + extension_;
                else
                    return filename + "(" + count + ")";
            }
        }

        /// <summary>
        /// For "photo(12)", open is 6 and the length is 9, so the substring starting at 6 with
        /// length 2 is "12".
        /// </summary>
        private static int getPhotoCount(string imageName)
        {
            // Reads the digits between the last "(" and the closing ")"; anything else there
            // counts as 0, so a name such as "a(best)" is no numbered copy.
            int open = imageName.LastIndexOf('(') + 1;
            string number = imageName.Substring(open, imageName.Length - 1 - open);
            int a;
            int.TryParse(number, out a);
            return a;
        }

        /// <summary>
        /// Divides by 1024 while the value stays above one unit, up to GB: 1536 bytes give 1.5 kB,
        /// while exactly 1024 is not above 1 and stays in bytes. Zero or negative input gives "-
        /// kB".
        /// </summary>
        public static string GenerateSizeUnitString(long byteValue)
        {
            double str = 0;
            if ((byteValue / 1024.0) > 1)
            {
                str = byteValue / 1024.0;
                if ((str / 1024.0) > 1)
                {
                    str = str / 1024.0;
                    if ((str / 1024.0) > 1)
                    {
                        str = str / 1024.0;
                        return string.Format("{0:0.0} ", str) + " GB";
                    }
                    else
                    {
                        return string.Format("{0:0.0} ", str) + " MB";
                    }
                }
                else
                {
                    return string.Format("{0:0.0} ", str) + " kB";
                }
            }
            else
            {
                if (byteValue > 0)
                {
                    return string.Format("{0:0.0} ", byteValue) + " bytes";
                }
                else
                {
                    return "- kB";
                }
            }
        }

        /// <summary>
        /// Accepts dot-separated labels of 1 to 63 letters, digits or hyphens that neither start
        /// nor end with a hyphen, followed by a final part of 2 to 6 letters. At least one dot is
        /// needed, so a single name such as "localhost" fails.
        /// </summary>
        public static bool CheckHostname(string hostname)
        {
            // Regex used from http://en.wikipedia.org/wiki/Hostname#Internet_hostnames
            string regex = @"^([a-zA-Z0-9]([a-zA-Z0-9\-]{0,61}[a-zA-Z0-9])?\.)+[a-zA-Z]{2,6}$";
            if (Regex.IsMatch(hostname, regex))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Recipients in edit mode are skipped, so a contact that is being edited is not reported
        /// as present.
        /// </summary>
        public static bool IsInRecipients(IContact contact)
        {
            foreach (var item in AppInfo.Mail.Recipients)
            {
                if (!item.IsEditMode && item.Contact.Address.Equals(contact.Address))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool ExistContact(IContact newContact)
        {
            foreach (var item in AppInfo.Mail.Contacts)
            {
                if (item.Address.Equals(newContact.Address))
                {
                    return true;
                }
            }
            return false;
        }
 
        /// <summary>
        /// Refreshes every matching recipient that is not in edit mode, not just the first.
        /// </summary>
        public static void ChangeDisplayName(IContact contact)
        {
            foreach (var item in AppInfo.Mail.Recipients)
            {
                if (!item.IsEditMode && item.Contact.Address.Equals(contact.Address))
                {
                    item.RefreshRecipient();
                }
            }        
        }

        /// <summary>
        /// Returns true only when the dialog is confirmed with a non-empty password, which is then
        /// set on the account. Accounts are saved only if the save-password choice changed. An
        /// empty message leaves the dialog's extra text unset.
        /// </summary>
        public static bool PasswordCheck(IAccount account, string message = "")
        {
            PasswordDialog pwDialog = new PasswordDialog();
            if (message.Length > 0)
            {
                pwDialog.SetExtraMessage(message);
            }

            if (pwDialog.ShowModal(AppInfo.MainWindow) && pwDialog.Password != "")
            {
                account.Password = pwDialog.Password;
                if (pwDialog.PasswordSaved != account.IsPasswordSaved)
                {
                    account.IsPasswordSaved = pwDialog.PasswordSaved;
                    AppInfo.Mail.SaveAccounts();
                }
                return true;
            }
            return false;
        }
    }
}
