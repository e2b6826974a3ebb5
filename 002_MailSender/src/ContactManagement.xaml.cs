/*
 * Address-book page of the contact wizard. It lists AppInfo.Mail.Contacts, lets the user add,
 * delete and import contacts, and hands the chosen contact to the next page through
 * AppInfo.Mail.EditContact. Adding a contact creates an empty editable entry, sets it as
 * EditContact and advances the wizard; otherwise OnLeave wraps the selected contact in a
 * ModifiedContact, and OnEnter clears EditContact on each visit. Imports pass through an
 * ImportContactList dialog whose callback adds new marked contacts and saves them. Deleting goes
 * through a popup, and while dialogs are open the page raises EditAddressBookBlurEffect and
 * disables its controls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Ash_Lang2.Interop;

using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Common;
using MailSender.Classes;
using MailSender.Interfaces;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MailSender
{
    public partial class ContactManagement : UserControl, IWizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Opacity of the add icon while the mouse is not over it; hovering raises it to 1.
        /// </summary>
        private double opacityValue = 0.5;

        /// <summary>
        /// Raised with true while a dialog or popup covers the page and with false when it closes.
        /// It is invoked without a null check, so a handler must be attached before any import or
        /// delete.
        /// </summary>
        public delegate void EditAddressBookBlurEffectHandler(bool isBlurEffect);
        public event EditAddressBookBlurEffectHandler EditAddressBookBlurEffect;

        public delegate void OkClickHandler();
        public event OkClickHandler OkClick;

        public ContactManagement()
        {
            InitializeComponent();
            init();
        }

        private void init()
        {
            addContact.MouseUp += addContact_Click;
            addContact.MouseEnter += opacity_MouseEnter;
            addContact.MouseLeave += opacity_MouseLeave;

            okButton.Click += okButton_Click;

            // Binds the list box to the shared AppInfo.Mail.Contacts collection, which the add,
            // import and delete paths below change.
            selectionAddressListBox.ItemsSource = AppInfo.Mail.Contacts;
            addContact.Opacity = opacityValue;

            // The contact import button is hidden and gets no click handler unless the helper
            // reports that the mail client is installed.
            if(!ImportAddressBook.IsOutlookInstalled())
            {
                if(importContacts.Visibility != Visibility.Collapsed)
                {
                    importContacts.Visibility = Visibility.Collapsed;
                    log.Info("Import Contacts is collapsed");
                }
            }
            else
            {
                importContacts.Click += importContacts_Click;
            }

            // The LDIF import button is collapsed unconditionally, so the check below only decides
            // whether its click handler is attached.
            importLdif.Visibility = Visibility.Collapsed;

            if(!ImportAddressBook.IsThunderbirdInstalled())
            {
                if(importLdif.Visibility != Visibility.Collapsed)
                {
                    importLdif.Visibility = Visibility.Collapsed;
                    log.Info("Import Thnderbird Contacts is collapsed");
                }
            }
            else
            {
                importLdif.Click += importLdif_Click;
            }
        }

        private void importLdif_Click(object sender, RoutedEventArgs e)
        {
            // The blur is switched on before the import runs and off after the result has been
            // shown.
            EditAddressBookBlurEffect(true);
            List<IContact> contacts = ImportAddressBook.ImportLdifContacts();

            showImportContactList(contacts);

            EditAddressBookBlurEffect(false);
        }

        private void importContacts_Click(object sender, RoutedEventArgs e)
        {
            EditAddressBookBlurEffect(true);
            List<IContact> contacts = ImportAddressBook.ImportOutlookContacts();

            showImportContactList(contacts);

            EditAddressBookBlurEffect(false);
        }

        /// <summary>
        /// An empty result shows a "no contacts" message instead of the selection dialog.
        /// </summary>
        private void showImportContactList(List<IContact> imports)
        {
            if (imports.Count > 0)
            {
                ImportContactList dialog = new ImportContactList(imports);
                dialog.ImportContacts += importList_ImportContacts;
                dialog.ShowModal(AppInfo.MainWindow);
            }
            else
            {
                String message = Lang._("mailsender.dialog.importContact.noneImportContacts", "No contacts were found");
                Dialog dialog = new Dialog(message, null, false);
                dialog.ShowModal(AppInfo.MainWindow);
            }
        }

        /// <summary>
        /// Adds only contacts marked for import that are not already present, and saves once at the
        /// end when anything was added. Returns false after an exception.
        /// </summary>
        private bool importList_ImportContacts(List<ImportContact> contacts)
        {
            bool addContacts = false;
            try
            {
                foreach (ImportContact contact in contacts)
                {
                    // Null entries, entries not marked for import and contacts that
                    // Utils.ExistContact already finds are skipped.
                    if (contact != null && contact.IsImported && !Utils.ExistContact(contact))
                    {
                        log.Info("Import #3 - " + contact.Address);
                        // Dispatcher.Invoke runs the add on the application's UI thread and waits
                        // for it, so the bound collection is only changed there.
                        System.Windows.Application.Current.Dispatcher.Invoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new Action(() => AppInfo.Mail.Contacts.Add(contact))
                        );
                        addContacts = true;
                    }
                }

                // Save addjusted Contacts
                if (addContacts)
                {
                    AppInfo.Mail.SaveContacts();
                }
            }
            catch (Exception ex)
            {
                log.Info("importOutlook_Error");
                log.Exception(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// OkClick is raised without a null check, so the owner must subscribe before the button
        /// can be clicked.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            OkClick();
        }

        /// <summary>
        /// The owning address book must call this so its help requests reach this page.
        /// </summary>
        public void SetHelpWindow(EditAddressBook addressBook)
        {
            addressBook.HelpWindowShow += addressBook_HelpWindowShow;
        }

        void addressBook_HelpWindowShow(bool isShow)
        {
            // Reacts only while this page is the wizard's current page.
            if(AppInfo.ContactSetWizard.CurrentPage is ContactManagement)
            {
                if(isShow)
                {
                    // Existing help windows are cleared first; then one for the list and one for
                    // the add icon are queued and shown together.
                    ShowHelpManager.CleanHelpWindow();
                    ShowHelpManager.ShowWindows.Add(new Common.HelpWindow(selectionAddressListBox, HelpPlacements.HelpPlacement.Right, Ash_Lang2.Interop.Lang._("mailsender.help.addressBook.contactList", "All added contacts from you. You can edit or delete these contacts.")));
                    ShowHelpManager.ShowWindows.Add(new Common.HelpWindow(addContact, HelpPlacements.HelpPlacement.Bottom, Ash_Lang2.Interop.Lang._("mailsender.help.addressBook.addContact", "Add a new contact."), 100));
                    ShowHelpManager.ShowHelp();
                }
                else
                {
                    ShowHelpManager.AbortHelp();
                }
            }
        }

        #region Click and Mouse Events

        private void opacity_MouseLeave(object sender, MouseEventArgs e)
        {
            // Shared hover handler for the add icon; the sender is expected to be an Image.
            Image image = sender as Image;
            image.Opacity = opacityValue;
        }

        private void opacity_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image = sender as Image;
            image.Opacity = 1;
        }

        #region addNewContact

        /// <summary>
        /// Adds an empty editable contact to the shared list, selects it, scrolls to it and makes
        /// it the EditContact before moving on. Because EditContact is then set, OnLeave does not
        /// replace it with a wrapped copy.
        /// </summary>
        private void addNewContact()
        {
            IEditContact editContact = new EditNewContact(AppInfo.Mail.Contacts, "", "", "");
            AppInfo.Mail.Contacts.Add(editContact);
            selectionAddressListBox.SelectedItem = editContact;
            selectionAddressListBox.ScrollIntoView(selectionAddressListBox.SelectedItem);
            AppInfo.Mail.EditContact = editContact;
            AppInfo.ContactSetWizard.NextPage();
        }
        #endregion addNewContact

        private void addContact_Click(object sender, MouseButtonEventArgs e)
        {
            addNewContact();
        }

        /// <summary>
        /// Moves on to the next page; OnLeave then wraps the selected contact for editing.
        /// </summary>
        private void editAccount_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AppInfo.ContactSetWizard.NextPage();
        }

        /// <summary>
        /// Shared between the delete click and the dialog's result handler, which closes this popup
        /// again.
        /// </summary>
        private Popup popup;
        private DeleteContentDialog deleteDialog;

        /// <summary>
        /// Does nothing when the list is empty. Otherwise the clicked image's DataContext must be a
        /// Popup whose Grid child holds the delete dialog as its first element.
        /// </summary>
        private void deleteContact_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (AppInfo.Mail.Contacts.Count > 0)
            {
                IContact temp = selectionAddressListBox.SelectedItem as IContact;
                if (sender is Image)
                {
                    Image image = sender as Image;
                    if (image.DataContext is Popup)
                    {
                        WindowEnabled(false);
                        popup = image.DataContext as Popup;
                        Grid grid = popup.Child as Grid;
                        deleteDialog = grid.Children[0] as DeleteContentDialog;
                        // The dialog is reused, so its ContactDelete handler is attached only once
                        // rather than once per delete.
                        if (!deleteDialog.HasHandler())
                        {
                            deleteDialog.ContactDelete += deleteDialog_ContactDelete;
                        }
                        deleteDialog.ShowDeleteContact(temp);
                        popup.IsOpen = true;
                        popup.StaysOpen = true;
                    }
                }
            }
        }

        void deleteDialog_ContactDelete(bool isDeleted)
        {
            if (popup != null)
            {
                if (isDeleted)
                {
                    // The contact removed is whichever one is selected in the list box at
                    // confirmation time, found by its index, and the change is saved immediately.
                    int tmpIndex = selectionAddressListBox.SelectedIndex;
                    AppInfo.Mail.Contacts.RemoveAt(tmpIndex);
                    AppInfo.Mail.SaveContacts();
                }

                popup.IsOpen = false;
                popup.StaysOpen = false;
                WindowEnabled(true);
            }
        }

        /// <summary>
        /// Enabling controls and blurring go together: false disables the add icon and list and
        /// turns the blur on; true re-enables them and turns the blur off.
        /// </summary>
        private void WindowEnabled(bool isEnabeld)
        {
            EditAddressBookBlurEffect(!isEnabeld);
            addContact.IsEnabled = isEnabeld;
            selectionAddressListBox.IsEnabled = isEnabeld;
        }
        
        #endregion Click and Mouse Events

        #region getter Methods
        /// <summary>
        /// Returns null when nothing is selected or when the selection is not an IContact.
        /// </summary>
        public IContact SelectedContact()
        {
            if(selectionAddressListBox.SelectedItem != null)
            {
                IContact temp = selectionAddressListBox.SelectedItem as IContact;
                return temp;
            }

            return null;
        }
        #endregion getter Methods

        #region IWizardPage Members

        /// <summary>
        /// The page never blocks navigation in either direction.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            return true;
        }

        public string HelpTopic
        {
            get { return Constants.HelpTopic_AddressBook_Managment; }
        }

        public IWizardPage Next { get; set; }

        public void OnEnter(bool nextPage)
        {
            // Clears the contact under edit, so that addNewContact or OnLeave decides anew which
            // contact the next page edits.
            AppInfo.Mail.EditContact = null;
        }

        public void OnEntered(bool nextPage)
        {
            
        }

        /// <summary>
        /// Only when moving forward with a selection and no EditContact already set, as there is
        /// after adding a new contact, is the selected contact wrapped in a ModifiedContact for the
        /// next page.
        /// </summary>
        public void OnLeave(bool nextPage)
        {
            if (nextPage)
            {
                IContact temp = selectionAddressListBox.SelectedItem as IContact;
                if (temp != null)
                {
                    if (AppInfo.Mail.EditContact == null)
                    {
                        IEditContact editContact = new ModifiedContact(temp);
                        AppInfo.Mail.EditContact = editContact;

                    }
                }
            }
        }

        public IWizardPage Prev { get; set; }

        #endregion IWizardPage Members
    }
}
