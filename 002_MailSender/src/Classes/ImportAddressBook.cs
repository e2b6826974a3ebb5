/*
 * Collects contacts from Outlook's default contacts folder over COM interop, or from an LDIF file
 * the user picks, and checks whether Outlook or Thunderbird is present. Both import paths build
 * Contact objects only for addresses that pass AddressValidationRule and return them in a new
 * list; nothing here stores them in the application's contacts. The Outlook path logs the entries
 * it skips and catches any exception. The LDIF path reads line by line and closes a record at each
 * blank line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Text;
using System.Windows.Controls;
using System.Windows.Forms;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Microsoft.Win32;
using MailSender.Classes.ValidationRules;
using MailSender.Interfaces;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MailSender.Classes
{
    public static class ImportAddressBook
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The list is created outside the try, so an exception from Outlook ends the loop but
        /// still returns the contacts read so far; the error is only logged.
        /// </summary>
        public static List<IContact> ImportOutlookContacts()
        {
            log.Info("Part - Start");
            List<IContact> contact_list = new List<IContact>();
            try
            {
                // Get Outlook as an instance of the Outlook Application
                Outlook.Application oApp = new Outlook.ApplicationClass();

                // get default mapi and contact folder
                Outlook.MAPIFolder oMAPIFolder =
                   oApp.Session.GetDefaultFolder(
                   Outlook.OlDefaultFolders.olFolderContacts)
                   as Outlook.MAPIFolder;

                //enumerate the items collection to retrieve properties
                // from items in the collection
                foreach (object item in oMAPIFolder.Items)
                {
                    // Folder items of any other kind are skipped.
                    Outlook.ContactItem contact = item as Outlook.ContactItem;
                    if (contact == null)
                    {
                        continue;
                    }
                    string email = contact.Email1Address;
                    // Only the first e-mail address is read; a contact without one is passed over
                    // with no log entry.
                    if (email != null)
                    {
                        string type = contact.Email1AddressType;
                        string firstname = contact.FirstName != null ? contact.FirstName : "";
                        string lastname = contact.LastName != null ? contact.LastName : "";

                        // Only SMTP-type addresses are validated and kept; any other type, such as
                        // an Exchange "EX" entry, is logged by last name and dropped.
                        if (type.ToLower().Equals("smtp"))
                        {
                            AddressValidationRule avr = new AddressValidationRule();
                            System.Windows.Controls.ValidationResult vr = avr.Validate(email, System.Globalization.CultureInfo.CurrentCulture);
                            if (vr.IsValid)
                            {
                                contact_list.Add(new Contact(email, firstname, lastname));     
                            }
                            else
                            {
                                log.Info("Invalid email address: " + email);
                            }
                        }
                        else
                        {
                            log.Info("\"EX\" Type email address(Lastname): " + contact.LastName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {                
                log.Exception(ex);
            }
            log.Info("Part - End");
            return contact_list;
        }

        /// <summary>
        /// Values found in a record stay in these three locals until a blank line closes the
        /// record.
        /// </summary>
        public static List<IContact> ImportLdifContacts()
        {
            string firstname = "";
            string lastname = "";
            string email = "";

            var fn = openExplorerFile();

            List<IContact> contact_list = new List<IContact>();
            // A cancelled dialog gives an empty FileNames array, so the method then returns an
            // empty list.
            if (fn.Length > 0)
            {
                // Open the file to read from. A blank line is added at the end, so a last record
                // with no blank line after it is still taken.
                foreach (string line in File.ReadLines(fn[0]).Concat(new[] { "" }))
                {
                    if (line.StartsWith("givenName"))
                    {
                        firstname = getContent(line);
                    }
                    if (line.StartsWith("sn"))
                    {
                        lastname = getContent(line);
                    }
                    if (line.StartsWith("mail"))
                    {
                        email = getContent(line);
                    }
                    // A record is taken at a blank line only when given name, surname and mail are
                    // all non-empty. The three values are then cleared whether or not the address
                    // passed validation, so an invalid address is dropped with no log entry.
                    if (line.Length == 0 && firstname.Length > 0 && lastname.Length > 0 && email.Length > 0)
                    {
                        AddressValidationRule avr = new AddressValidationRule();
                        System.Windows.Controls.ValidationResult vr = avr.Validate(email, System.Globalization.CultureInfo.CurrentCulture);
                        if (vr.IsValid)
                        {
                            contact_list.Add(new Contact(email, firstname, lastname));
                        }
                        firstname = "";
                        lastname = "";
                        email = "";
                    }
                }
            }

            return contact_list;
        }

        private static string getContent(string line)
        {
            // Splits on the first space only: the value is all after it, spaces included, and a
            // line with no space has an empty value. A "::" after the attribute name marks a
            // Base64 value, which is decoded as UTF-8.
            string[] x = line.Split(new char[] { ' ' }, 2);
            string value = x.Length > 1 ? x[1] : "";
            if (x[0].Contains("::"))
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            return value;
        }

        /// <summary>
        /// Shows the dialog modally and returns the chosen paths; a cancel is recognised only by
        /// the empty array.
        /// </summary>
        private static string[] openExplorerFile()
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "LDIF|*.ldif";
            ofd.Multiselect = true;
            ofd.ShowDialog();
            return ofd.FileNames;
        }

        /// <summary>
        /// Probes for Outlook by creating an application object over COM; any exception counts as
        /// not installed and is logged. The created object is not kept.
        /// </summary>
        public static bool IsOutlookInstalled()
        {
            try
            {
                Outlook.Application oApp = new Outlook.ApplicationClass();
            }
            catch (Exception)
	        {
                log.Info("Outlook is not installed!");
                return false;
	        }
            return true;
        }

        /// <summary>
        /// Checks only that the Thunderbird mail-client key exists under HKEY_LOCAL_MACHINE;
        /// nothing in the key is read.
        /// </summary>
        public static bool IsThunderbirdInstalled()
        {           
            RegistryKey regkey = Registry.LocalMachine.OpenSubKey("Software\\Clients\\Mail\\Mozilla Thunderbird");
            if (regkey == null)
            {
                return false;
            }
            return true;
        }
    }
}
