/*
 * Auto-complete text box for typing recipients. It offers the shared AppInfo.Mail.Contacts list
 * and filters it with contactContains. When the text ends with ';' or ',', it raises NewRecipient.
 */
using System.Windows.Controls;
using Common;
using System;
using MailSender.Interfaces;

namespace MailSender.Classes
{
    public class RecipientTextBox : AutoCompleteBox
    {
        private static Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public delegate void NewRecipientHandler();
        public event NewRecipientHandler NewRecipient;

        public RecipientTextBox()
        {
            this.ItemsSource = AppInfo.Mail.Contacts;
            this.ItemFilter = contactContains;
        }

        protected override void OnPopulating(PopulatingEventArgs e)
        {
            if ((this.Text.EndsWith(";", StringComparison.OrdinalIgnoreCase) || (this.Text.EndsWith(",", StringComparison.OrdinalIgnoreCase))))
            {
                NewRecipient();
            }
        }

        /// <summary>
        /// Hides items that are not Contact objects, contacts already among the recipients, and
        /// every item while the input is empty. Otherwise it matches the input case-insensitively
        /// as a substring of the address, first name or last name, so "smi" matches the last name
        /// "Smith". Any exception, such as one from a null name field, is logged and the item is
        /// hidden.
        /// </summary>
        private bool contactContains(string userInput, object item)
        {
            IContact currentItem = item as Contact;
            if (currentItem == null)
            {
                return false;
            }

            try
            {
                if (!Utils.IsInRecipients(currentItem))
                {
                    if (userInput.Length == 0)
                    {
                        return false;
                    }
                    else
                    {
                        currentItem.Address.ToLower();
                        return (currentItem.Address.ToLower().Contains(userInput.ToLower())
                                || currentItem.FirstName.ToLower().Contains(userInput.ToLower())
                                || currentItem.LastName.ToLower().Contains(userInput.ToLower()));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Info("Userinput: " + userInput + "; item.Address: " + currentItem.Address + "; item.First: " + currentItem.FirstName + "; item.Last: " + currentItem.LastName);
                log.Exception(ex);
            }
            return false;
        }
    }
}
