/*
 * A wizard page for editing the email address of the contact currently being edited in the address
 * book. On entry it binds to AppInfo.Mail.EditContact. Leaving forward first validates the address
 * binding, then applies the edit to the original contact, saves the contact list and refreshes its
 * display name; leaving backward resets the edit. Its buttons move the shared contact wizard, and
 * the address book's help event shows a help bubble beside the address box while this page is
 * current.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Common;
using MailSender.Interfaces;
using System.Windows.Threading;
using MailSender.Classes;
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MailSender
{
    public partial class ContactSetting : System.Windows.Controls.UserControl, Common.IWizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public ContactSetting()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ContactSetting_Loaded);
            cancelButton.Click += new EventHandler(cancelButton_Click);
            applyButton.Click += new EventHandler(applyButton_Click);
            // Pushes the typed address into the bound contact as soon as the box loses focus, so
            // its validation runs at that moment too.
            address.LostFocus += new RoutedEventHandler(address_LostFocus); 
        }

        public void SetHelpWindow(EditAddressBook addressBook)
        {
            // Called once by the owning address book; each further call would add another handler.
            addressBook.HelpWindowShow += new EditAddressBook.HelpWindowShowHandler(addressBook_HelpWindowShow);
        }

        void addressBook_HelpWindowShow(bool isShow)
        {
            // The address book raises this event for both of its wizard pages, so only the page
            // that is currently shown reacts.
            if (AppInfo.ContactSetWizard.CurrentPage is ContactSetting)
            {
                if (isShow)
                {
                    Common.ShowHelpManager.CleanHelpWindow();
                    Common.ShowHelpManager.ShowWindows.Add(new Common.HelpWindow(address, Common.HelpPlacements.HelpPlacement.Right, Lang._("mailsender.help.addressBook.email", "Contact email address.")));
                    Common.ShowHelpManager.ShowHelp();
                }
                else
                {
                    Common.ShowHelpManager.AbortHelp();
                }
            }
        }

        private void address_LostFocus(object sender, RoutedEventArgs e)
        {
            System.Windows.Data.BindingExpression binding = address.GetBindingExpression(TextBox.TextProperty);
            binding.UpdateSource();
        }

        private void applyButton_Click(object sender, EventArgs e)
        {
            // In EditAddressBook both Next and Prev of this page point to the contact management
            // page, so apply and cancel both return there, differing only in what OnLeave does.
            AppInfo.ContactSetWizard.NextPage();
        }

        void cancelButton_Click(object sender, EventArgs e)
        {
            AppInfo.ContactSetWizard.PreviousPage();
        }

        void ContactSetting_Loaded(object sender, RoutedEventArgs e)
        {
            address.Focus();
        }

        #region IWizardPage Members

        public bool CanLeavePage(bool nextPage)
        {
            // Only forward navigation is checked; going back discards the edit in OnLeave, so an
            // invalid address never reaches the original contact.
            if (nextPage)
            {
                System.Windows.Data.BindingExpression binding = address.GetBindingExpression(TextBox.TextProperty);
                // Forcing the update makes HasError reflect the text as it is now, even when the
                // box never lost focus.
                binding.UpdateSource();

                if (binding.HasError)
                {
                    return false;
                }
            }

            return true;
        }

        public string HelpTopic
        {
            get { return Constants.HelpTopic_AddressBook_ContactSet; }
        }

        public Common.IWizardPage Next
        {
            get;
            set;
        }

        public void OnEnter(bool nextPage)
        {
            // Set on every entry so the page binds to whichever contact is being edited at the
            // time.
            DataContext = AppInfo.Mail.EditContact;
        }

        public void OnEntered(bool nextPage)
        {
            
        }

        public void OnLeave(bool nextPage)
        {
            if (!nextPage)
            {
                AppInfo.Mail.EditContact.Reset();
            }
            else
            {
                // Apply must come before SaveContacts so that the saved list holds the new values.
                AppInfo.Mail.EditContact.Apply();
                AppInfo.Mail.SaveContacts();
                Utils.ChangeDisplayName(AppInfo.Mail.EditContact);
            }
        }

        public Common.IWizardPage Prev
        {
            get;
            set;
        }

        #endregion
    }
}
