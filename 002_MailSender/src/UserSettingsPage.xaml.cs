/*
 * Wizard page where the account's email address and password are entered. OnEnter creates an empty
 * account when the list is empty, binds the page to AppInfo.Mail.EditAccount and copies its
 * password into the password box. Edits then flow back to that account through the binding and the
 * change handlers. Going forward is allowed only when the email box's binding has no error, and
 * going back calls Reset on the edited account.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MailSender.Classes;

namespace MailSender
{
    public partial class UserSettingsPage : UserControl, IWizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public delegate void AccountDataShowHandler(Boolean isDataShow);
        /// <summary>
        /// Raised with true in OnEnter without a null check, so a handler must be attached before
        /// the page is entered or a NullReferenceException follows.
        /// </summary>
        public event AccountDataShowHandler AccountDataShow;

        /// <summary>
        /// Set by any edit of the email box after loading and cleared again in OnEnter.
        /// </summary>
        private Boolean emailChanged;

        public UserSettingsPage()
        {
            InitializeComponent();
            init();
        }

        private void init()
        {
            #region Event Handler

            password.PasswordChanged += new RoutedEventHandler(password_PasswordChanged);
            providerBox.TextChanged += new RoutedEventHandler(providerBox_TextChanged);
            providerBox.LostFocus += new RoutedEventHandler(providerBox_LostFocus);

            // This navigation event is shared by the whole wizard, so the handler checks that this
            // page is the current one before acting.
            AppInfo.SettingNavigation.HelpWindowShow += new SettingNavigationControl.HelpWindowShowHandler(SettingNavigation_HelpWindowShow);

            this.Loaded += new RoutedEventHandler(UserSettingsPage_Loaded);

            #endregion
        }

        private void SettingNavigation_HelpWindowShow(bool isShow)
        {
            if (AppInfo.AccountSetWizard.CurrentPage is UserSettingsPage)
            {
                if (isShow)
                {
                    // Old help bubbles are cleared first, so only this page's two bubbles are
                    // shown: one above the email box and one to the right of the password box.
                    ShowHelpManager.CleanHelpWindow();

                    ShowHelpManager.ShowWindows.Add(new HelpWindow(providerBox, HelpPlacements.HelpPlacement.Above, Ash_Lang2.Interop.Lang._("mailsender.help.accountSet.email", "Account email address (Hotmail, Gmail, Yahoo etc.)."), 0, 0, 0));
                    ShowHelpManager.ShowWindows.Add(new HelpWindow(password, HelpPlacements.HelpPlacement.Right, Ash_Lang2.Interop.Lang._("mailsender.help.accountSet.password", "Password from your web mail provider.\nThis password is needed for a login test and to send your mails."), 100, 0, 0));

                    ShowHelpManager.ShowHelp();
                }
                else
                {
                    ShowHelpManager.AbortHelp();
                }
            }
        }

        private void providerBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (providerBox.Text.Length > 0)
            {
                // Pushes the typed address into the bound account so its validation runs on
                // leaving the box; an empty box pushes nothing.
                System.Windows.Data.BindingExpression be = providerBox.GetBindingExpression(AutoCompleteBox.TextProperty);
                be.UpdateSource();
            }
        }

        private void UserSettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            firstName.Focus();
        }

        private void providerBox_TextChanged(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                // Any change to the address after loading invalidates a previous login test.
                AppInfo.Mail.EditAccount.IsTested = false;
                emailChanged = true;
            }
        }

        private void startDialogShow()
        {
            if (AppInfo.IsBeginSetting)
            {
                // The back button is hidden while AppInfo.IsBeginSetting is set; Next stays
                // visible and Finish and the test-mail button are hidden.
                AppInfo.SettingNavigation.PrevVisibility = Visibility.Collapsed;
            }
            else
            {
                AppInfo.SettingNavigation.PrevVisibility = Visibility.Visible;
            }
            AppInfo.SettingNavigation.NextVisibility = Visibility.Visible;
            AppInfo.SettingNavigation.FinishVisibility = Visibility.Collapsed;
            AppInfo.SettingNavigation.TestMailVisibility = Visibility.Collapsed;
        }

        private void addNewAccount()
        {
            // The new account starts with empty strings, zero numbers, SslTls and false flags, and
            // it becomes both part of AppInfo.Mail.Accounts and the account being edited.
            MailSender.Interfaces.IEditAccount newAccount = new EditNewAccount(AppInfo.Mail.Accounts, 
                "", "", 
                "", "",
                "",
                false, false, 
                "", 0, MailSender.Enumerations.Encryptions.Encryption.SslTls, 0, false);

            AppInfo.Mail.Accounts.Add(newAccount);
            AppInfo.Mail.EditAccount = newAccount;
        }

        #region EventHandling

        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (AppInfo.Mail.EditAccount != null && IsLoaded)
            {
                if (password.Password.Length > 0)
                {
                    AppInfo.Mail.EditAccount.Password = password.Password;
                }
                else
                {
                    // An emptied box clears the stored password, and if the password was marked as
                    // saved, the save checkbox is unticked as well.
                    if (AppInfo.Mail.EditAccount.Password.Length > 0)
                    {
                        AppInfo.Mail.EditAccount.Password = "";
                    }
                    if (AppInfo.Mail.EditAccount.IsPasswordSaved)
                    {
                        savePassword.IsChecked = false;
                    }
                }
            }
        }

        #endregion
        #region Methods

        private void setCurrentAccount(MailSender.Interfaces.IAccount account)
        {
            // Setting the box raises PasswordChanged, whose handler writes the same value back to
            // the account once the page is loaded.
            password.Password = account.Password;
        }

        #endregion

        #region IWizardPage

        public bool CanLeavePage(bool nextPage)
        {
            if (!nextPage)
            {
                return true;
            }

            if (nextPage)
            {
                //Check Email Address
                if (emailChanged || AppInfo.Mail.EditAccount.Address.Length >= 0)
                {
                    // The address is pushed to the account before the check, so a value typed but
                    // not yet committed is validated too; a binding error keeps the wizard on this
                    // page.
                    System.Windows.Data.BindingExpression be = providerBox.GetBindingExpression(AutoCompleteBox.TextProperty);
                    be.UpdateSource();
                    if (be.HasError)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public string HelpTopic
        {
            get { return Constants.HelpTopic_AccountSet_UserSet; }
        }

        public IWizardPage Next { get; set; }

        public void OnEnter(bool nextPage)
        {
            this.emailChanged = false;
            this.startDialogShow();
            if (AppInfo.Mail.Accounts.Count == 0)
            {
                addNewAccount();
            }
            // Binding happens after the possible new account is created, so an empty account list
            // still gives the page an account to bind to.
            this.DataContext = AppInfo.Mail.EditAccount;

            setCurrentAccount(AppInfo.Mail.EditAccount);

            AccountDataShow(true);
        }

        public void OnEntered(bool nextPage)
        {
        }

        public void OnLeave(bool nextPage)
        {
            if (!nextPage)
            {
                // Only backward navigation calls Reset; moving forward keeps the edits.
                AppInfo.Mail.EditAccount.Reset();
            }
        }

        public IWizardPage Prev { get; set; }

        #endregion

    }
}
