/*
 * A confirmation panel for deleting a contact or an account. ShowDeleteContact fills in the
 * contact's name and address, or shows a general message when the address is empty. The apply and
 * abort buttons raise ContactDelete with true or false, and HasHandler lets a caller check for a
 * subscriber first.
 */
using System.Windows;
using System.Windows.Controls;
using MailSender.Interfaces;
using MailSender.Classes;
using System;

namespace MailSender
{
    public partial class DeleteContentDialog : UserControl
    {
        /// <summary>
        /// isDeleted is true from the apply button and false from the abort button.
        /// </summary>
        public delegate void ContactDeleteHandler(bool isDeleted);
        public event ContactDeleteHandler ContactDelete;

        public DeleteContentDialog()
        {
            InitializeComponent();

            applyDelete.Click += new EventHandler(applyDelete_Click);
            abortWindow.Click += new EventHandler(abortWindow_Click);
        }

        /// <summary>
        /// Sow Contact that leads to delete 
        /// </summary>
        /// <param name="contact">Contact to delete</param>
        public void ShowDeleteContact(IContact contact)
        {
            // An empty address is treated as a new, unsaved entry, so the name and address fields
            // are hidden and a message is chosen by whether the contact is an Account.
            if (contact.Address.Length > 0)
            {
                setCurrentAccount(contact);
            }
            else
            {
                string message = "";
                if (contact is Account)
                    message = Ash_Lang2.Interop.Lang._("mailsender.dialog.deleteDialog.account", "Delete the new Account");
                else
                    message = Ash_Lang2.Interop.Lang._("mailsender.dialog.deleteDialog.contact", "Delete the new Contact");
                generalMessage(message);
            }
        }

        /// <summary>
        /// The two arrows are mutually exclusive: true shows the bottom arrow and false shows the
        /// top one.
        /// </summary>
        public void ShowArrowTop(bool isBottomArrow)
        {
            if (!isBottomArrow)
            {
                arrowBottom.Visibility = Visibility.Hidden;
                arrowTop.Visibility = Visibility.Visible;
            }
            else
            {
                arrowBottom.Visibility = Visibility.Visible;
                arrowTop.Visibility = Visibility.Hidden;
            }
        }

        public bool HasHandler()
        {
            return (ContactDelete != null);
        }

        private void generalMessage(string message)
        {
            generalInfo.Content = message;
            generalInfo.Visibility = Visibility.Visible;
            firstName.Visibility = Visibility.Hidden;
            lastName.Visibility = Visibility.Hidden;
            address.Visibility = Visibility.Hidden;
        }

        void abortWindow_Click(object sender, EventArgs e)
        {
            // Raised without a null check, so a handler must be attached (see HasHandler) before
            // either button can be clicked.
            ContactDelete(false);
        }

        void applyDelete_Click(object sender, EventArgs e)
        {
            ContactDelete(true);
        }

        private void setCurrentAccount(IContact contact)
        {
            firstName.Content = contact.FirstName;
            lastName.Text = contact.LastName;
            address.Text = contact.Address;
        }
    }
}
