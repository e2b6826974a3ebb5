/*
 * Opens a modal account-settings window over the main window and runs a four-page wizard inside it
 * for managing mail accounts. The constructor fixes the window in place and blurs the main window.
 * It also publishes the new wizard and this window's navigation control through AppInfo, where
 * SettingNavigationControl reads them to page back and forth. Pages form a loop from management
 * through user, provider and login-test pages back to management. Closing the window by any route
 * resets the edited account, lifts the blur and clears AppInfo.AccountSetWizard.
 */
using System;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Common;

namespace MailSender
{
    /// <summary>
    /// Interaktionslogik für AccountSettings.xaml
    /// </summary>
    public partial class AccountSettings: ChromelessWindow
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public AccountSettings()
        {
            InitializeComponent();
            base.Init();
            base.Resizable = false;
            base.Moveable = false;

            // Centering needs AppInfo.MainWindow to be set. When the main window is maximized,
            // this dialog is made topmost so it stays above it.
            base.CenterOnParent(AppInfo.MainWindow);
            if (AppInfo.MainWindow.WindowState == WindowState.Maximized)
                this.Topmost = true;

            init();

            this.Closed += AccountSettings_Closed;
        }

        void AccountSettings_Closed(object sender, EventArgs e)
        {
            closeAccountSetting(false);
        }

        private void init()
        {
            AppInfo.MainWindow.WindowsBlurEffect(true);

            // The wizard must exist before pageSetting, which sets its CurrentPage. It must also
            // exist before setNavi's Previous or Next is clicked, since their handlers call
            // AppInfo.AccountSetWizard directly.
            AppInfo.AccountSetWizard = new global::Common.Wizard.DefaultWizard();

            AppInfo.SettingNavigation = setNavi;

            // With no accounts yet, the wizard opens straight on the user settings page; otherwise
            // it opens on the management page.
            if (AppInfo.Mail.Accounts.Count == 0)
                pageSetting(true);
            else
                pageSetting(false);

            AppInfo.SettingNavigation.FinishClick += SettingNavigation_FinishClick;
            AppInfo.SettingNavigation.CloseClick += SettingNavigation_CloseClick;

            AppInfo.AccountSetWizard.HideNavigationControl(false);
            AppInfo.AccountSetWizard.HideTitle(false);

            this.wizardControl.Content = AppInfo.AccountSetWizard;
        }

        private void pageSetting(bool newAccount)
        {
            ManagementPage mgmtPage = new ManagementPage();
            mgmtPage.AccountDataShow += accountDataShow;
            mgmtPage.DeleteAccountDialog += manage_DeleteAccountDialog;

            UserSettingsPage userSettPage = new UserSettingsPage();
            userSettPage.AccountDataShow += accountDataShow;

            ProviderSettingsPage providerSettPage = new ProviderSettingsPage();
            LoginTestPage loginTestPage = new LoginTestPage();

            // Management has no Prev, so the Previous button does nothing there. The login test
            // page's Next leads back to management, which closes the loop.
            mgmtPage.Prev = null;
            mgmtPage.Next = userSettPage;
            userSettPage.Prev = mgmtPage;
            userSettPage.Next = providerSettPage;
            providerSettPage.Prev = userSettPage;
            providerSettPage.Next = loginTestPage;
            providerSettPage.SetLoginTestMember(loginTestPage);
            providerSettPage.SetManagementMember(mgmtPage);
            loginTestPage.Prev = providerSettPage;
            loginTestPage.Next = mgmtPage;

            if (newAccount)
                AppInfo.AccountSetWizard.CurrentPage = userSettPage;
            else
                AppInfo.AccountSetWizard.CurrentPage = mgmtPage;
        }

        /// <summary>
        /// Blurs this window with radius 4 while the management page shows its delete dialog, and
        /// removes the effect when that dialog closes.
        /// </summary>
        void manage_DeleteAccountDialog(bool isDialogShow)
        {
            if (isDialogShow)
            {
                BlurEffect blurEff = new BlurEffect();
                blurEff.Radius = 4;
                this.Effect = blurEff;
            }
            else
                this.Effect = null;
        }

        /// <summary>
        /// Binds the account panel to AppInfo.Mail.EditAccount before the show storyboard runs.
        /// Hiding only runs the other storyboard and leaves the binding in place.
        /// </summary>
        void accountDataShow(bool isDataShow)
        {
            if (isDataShow)
            {
                accountData.DataContext = AppInfo.Mail.EditAccount;
                this.BeginStoryboard((Storyboard)Resources["showAccountData"]);
            }
            else
                this.BeginStoryboard((Storyboard)Resources["hideAccountData"]);
        }

        /// <summary>
        /// Finish just advances the wizard; on the login test page that returns to management.
        /// </summary>
        void SettingNavigation_FinishClick()
        {
            AppInfo.AccountSetWizard.NextPage();
        }

        /// <summary>
        /// Called with true from the close image and with false from the Closed event. Setting
        /// DialogResult closes the window, which raises Closed and runs this method again. On that
        /// second pass EditAccount is already null, so it only repeats the unblur and the wizard
        /// reset. Setting DialogResult requires the window to have been opened with ShowDialog.
        /// </summary>
        private void closeAccountSetting(bool isNaviClose)
        {
            if(AppInfo.Mail.EditAccount != null)
            {
                AppInfo.Mail.EditAccount.Reset();
                AppInfo.Mail.EditAccount = null;
            }

            AppInfo.MainWindow.WindowsBlurEffect(false);
            AppInfo.AccountSetWizard = null;

            if (isNaviClose)
                this.DialogResult = false;
        }

        void SettingNavigation_CloseClick()
        {
            closeAccountSetting(true);
        }
    }
}
