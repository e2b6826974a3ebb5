using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MailSender.Interfaces;
using MailSender.Enumerations;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace MailSender
{
    /// <summary>
    /// Interaktionslogik für ManagementPage.xaml
    /// </summary>
    public partial class ManagementPage : UserControl, Common.IWizardPage
    {
        /// <summary>
        /// Raised with true while account details are shown; OnEnter raises it with false.
        /// </summary>
        public delegate void AccountDataShowHandler(bool isDataShow);
        /// <summary>
        /// Raised with true while the delete dialog is open and with false once it closes.
        /// </summary>
        public delegate void DeleteAccountDialogHandler(bool isDialogShow);
        public event AccountDataShowHandler AccountDataShow;
        public event DeleteAccountDialogHandler DeleteAccountDialog;

        DeleteContentDialog deleteDialog;
        Popup popup;
        /// <summary>
        /// Opacity of the icons while the mouse is not over them.
        /// </summary>
        double opacityValue = 0.5;

        public ManagementPage()
        {
            InitializeComponent();
            init();
        }

        private void init()
        {
            // The list is bound to the shared account collection, so adding or removing accounts
            // there updates it.
            accountListBox.ItemsSource = AppInfo.Mail.Accounts;
            accountListBox.SelectionChanged += new SelectionChangedEventHandler(accountListBox_SelectionChanged);
            addAccount.MouseUp += new MouseButtonEventHandler(addAccount_MouseUp);
            addAccount.MouseEnter += new MouseEventHandler(opacity_MouseEnter);
            addAccount.MouseLeave += new MouseEventHandler(opacity_MouseLeave);
            addAccount.Opacity = opacityValue;
            this.Loaded += new RoutedEventHandler(ManagmentPage_Loaded);
            AppInfo.SettingNavigation.HelpWindowShow += new SettingNavigationControl.HelpWindowShowHandler(SettingNavigation_HelpWindowShow);
        }

        private void SettingNavigation_HelpWindowShow(bool isShow)
        {
            if (AppInfo.AccountSetWizard.CurrentPage is ManagementPage)
            {
                if (isShow)
                {
                    Common.ShowHelpManager.CleanHelpWindow();
                    Common.ShowHelpManager.ShowWindows.Add(new Common.HelpWindow(accountListBox, Common.HelpPlacements.HelpPlacement.Left,
                        Ash_Lang2.Interop.Lang._("mailsender.help.accountSet.accountList",
                        "All added accounts from you. You can edit or delete these accounts."),
                        0, 0, 0));
                    Common.ShowHelpManager.ShowWindows.Add(new Common.HelpWindow(addAccount, Common.HelpPlacements.HelpPlacement.Top,
                        Ash_Lang2.Interop.Lang._("mailsender.help.accountSet.addAccount",
                        "Add a new account."),
                        100, 0, 0));

                    Common.ShowHelpManager.ShowHelp();
                }
                else
                {
                    Common.ShowHelpManager.AbortHelp();
                }
            }
        }

        private void ManagmentPage_Loaded(object sender, RoutedEventArgs e)
        {
            startDialogShow();

            // With no accounts there is nothing to select.
            if (AppInfo.Mail.Accounts.Count > 0)
            {
                viewCurrentAccount();
            }
        }

        private void startDialogShow()
        {
            AppInfo.SettingNavigation.NextVisibility = Visibility.Collapsed;
            AppInfo.SettingNavigation.PrevVisibility = Visibility.Collapsed;
            AppInfo.SettingNavigation.FinishVisibility = Visibility.Collapsed;
            AppInfo.SettingNavigation.CloseVisibility = Visibility.Visible;
            AppInfo.SettingNavigation.TestMailVisibility = Visibility.Collapsed;
        }

        #region Events from UI
        private void accountListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (accountListBox.SelectedItem != null)
            {
                AppInfo.Mail.CurrentAccount = accountListBox.SelectedItem as IAccount;
                AppInfo.Mail.CurrentIndex = accountListBox.SelectedIndex;
            }
            else
            {
                // When the selection is lost, e.g. after a delete, the first account is selected,
                // so a current account remains while the list is not empty.
                if (AppInfo.Mail.Accounts.Count > 0)
                {
                    accountListBox.SelectedIndex = 0;
                }
            }
        }
        #endregion Events from UI

        #region helper methods
        private void viewCurrentAccount()
        {
            if (AppInfo.Mail.CurrentAccount != null)
            {
                accountListBox.SelectedItem = AppInfo.Mail.CurrentAccount;
                accountListBox.ScrollIntoView(accountListBox.SelectedItem);
            }
        }

        #endregion

        #region Events from helpers
        private void opacity_MouseLeave(object sender, MouseEventArgs e)
        {
            Image img = sender as Image;
            img.Opacity = opacityValue;
        }

        private void opacity_MouseEnter(object sender, MouseEventArgs e)
        {
            Image img = sender as Image;
            img.Opacity = 1;
        }

        /// <summary>
        /// The new account is added to the list before any settings exist; the next pages fill it
        /// in.
        /// </summary>
        private void addNewAccount()
        {
            IEditAccount _newAccount = new MailSender.Classes.EditNewAccount(AppInfo.Mail.Accounts,
                                                        "", "", "", "", "", false, false, "", 0,
                                                        Encryptions.Encryption.SslTls,
                                                        0, false);

            AppInfo.Mail.Accounts.Add(_newAccount);
            accountListBox.SelectedItem = _newAccount;
            accountListBox.ScrollIntoView(accountListBox.SelectedItem);
            // EditAccount must be set before NextPage, so ManagementPage.OnLeave does not wrap the
            // selection in a ModifiedAccount.
            AppInfo.Mail.EditAccount = _newAccount;

            AppInfo.AccountSetWizard.NextPage();
        }

        private void addAccount_MouseUp(object sender, MouseButtonEventArgs e)
        {
            addNewAccount();
        }

        private void deleteAccount_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (AppInfo.Mail.Accounts.Count > 0)
            {
                IAccount selAccount = accountListBox.SelectedItem as IAccount;

                if (sender is Image)
                {
                    Image icon = sender as Image;

                    // The delete icon's DataContext is bound to the popup in the same list row,
                    // and the dialog is the first child of that popup's grid.
                    if (icon.DataContext is Popup)
                    {
                        // Everything else stays disabled while the dialog is open, so the
                        // selection cannot change before the answer comes back.
                        WindowEnabled(false);

                        popup = icon.DataContext as Popup;
                        Grid g = popup.Child as Grid;
                        deleteDialog = g.Children[0] as DeleteContentDialog;

                        // Each row has its own dialog, and the check stops the handler from being
                        // added twice to the same one.
                        if (deleteDialog.HasHandler() == false)
                        {
                            deleteDialog.ContactDelete += new DeleteContentDialog.ContactDeleteHandler(deleteDialog_ContactDelete);
                        }

                        deleteDialog.ShowDeleteContact(selAccount);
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
                    // The selection is still the account shown in the dialog, because the list
                    // stayed disabled while it was open.
                    int index = accountListBox.SelectedIndex;
                    AppInfo.Mail.Accounts.RemoveAt(index);
                    AppInfo.Mail.SaveAccounts();
                }

                popup.IsOpen = false;
                popup.StaysOpen = false;
                WindowEnabled(true);
            }
        }

        private void WindowEnabled(bool isEnabeld)
        {
            // Raising the event when nothing subscribes to it throws NullReferenceException.
            DeleteAccountDialog(!isEnabeld);
            addAccount.IsEnabled = isEnabeld;
            accountListBox.IsEnabled = isEnabeld;
            AppInfo.SettingNavigation.NavigationEnabled = isEnabeld;
        }


        /// <summary>
        /// The click also selects the row, so OnLeave edits that row's account.
        /// </summary>
        private void editAccount_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AppInfo.AccountSetWizard.NextPage();
        }

        #endregion Events from helpers

        #region IWizardPageControl interface

        /// <summary>
        /// Tests if a user can leave the current page.
        /// </summary>
        /// <param name="nextPage">True, if the user wants to go to the next page of the wizard.
        /// False, if the user wants to go to the previous page.</param>
        /// <returns>True, if the user could go to the next or previous page. False, if the user can't leave.</returns>
        public bool CanLeavePage(bool nextPage)
        {
            // Moving forward needs an account to edit.
            if (nextPage && AppInfo.Mail.CurrentAccount == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The online help topic to display if the user requests help with this page.
        /// </summary>
        public string HelpTopic
        {
            get
            {
                return Constants.HelpTopic_AccountSet_Managment;
            }
        }

        /// <summary>
        /// The page to show after this page.
        /// </summary>
        public Common.IWizardPage Next
        {
            get;
            set;
        }

        /// <summary>
        /// This method is called directly _before_ the user can see the new page.
        /// If this is the next page, the backend should initialize the page so that the 
        /// user can see it.
        /// </summary>
        /// <param name="nextPage">True, if the user wants to go to the next page of the wizard.
        /// False, if the user wants to go to the previous page.</param>
        public void OnEnter(bool nextPage)
        {
            // Returning here ends any editing; the next edit gets a new EditAccount.
            AccountDataShow(false);
            AppInfo.Mail.EditAccount = null;
        }

        /// <summary>
        /// This method is called directly _after_ the user can see the new page.
        /// If this is the next page the backend should do some work that is only needed
        /// if the user can see the page.
        /// </summary>
        /// <param name="nextPage">True, if the user wants to go to the next page of the wizard.
        /// False, if the user wants to go to the previous page.</param>
        public void OnEntered(bool nextPage)
        {
            
        }

        /// <summary>
        /// This method is called directly before the user leaves the page.
        /// This method should do the required cleanup for this page.
        /// </summary>
        /// <param name="nextPage">True, if the user wants to go to the next page of the wizard.
        /// False, if the user wants to go to the previous page.</param>
        public void OnLeave(bool nextPage)
        {
            if (nextPage == true)
            {
                IAccount currentAccount = accountListBox.SelectedItem as IAccount;

                if (currentAccount != null)
                {
                    // An account set up by addNewAccount is kept; only a selected existing account
                    // is wrapped in a ModifiedAccount.
                    if (AppInfo.Mail.EditAccount == null)
                    {
                        IEditAccount _editAccount = 
                            new MailSender.Classes.ModifiedAccount(currentAccount);

                        AppInfo.Mail.EditAccount = _editAccount;
                    }
                }
            }
        }

        /// <summary>
        /// The page to show before this page.
        /// </summary>
        public Common.IWizardPage Prev
        {
            get;
            set;
        }
        #endregion IWizardPageControl interface
    }
}
