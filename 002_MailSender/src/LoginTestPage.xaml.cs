/*
 * Runs a login test or a test-mail send for the account in AppInfo.Mail.EditAccount as one wizard
 * page, and shows the outcome. OnEnter resets the page when a test is needed. Loaded or the
 * password form then starts an AshBackgroundWorker whose DoWork calls a helper and reports success
 * by setting isSuccess on the UI thread. When the worker finishes without being cancelled, the
 * "startTest" storyboard gives way to a cloned "imageLeave", and when that completes,
 * resultOfLogin fills in the message, image and navigation buttons before "imageEnter" plays. On
 * forward navigation, OnLeave applies and saves the account.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Common;
using Ash_Inet;
using Ash_Lang2.Interop;
using System.ComponentModel;

namespace MailSender
{
    /// <summary>
    /// Interaction logic for LoginTestPage.xaml
    /// </summary>
    public partial class LoginTestPage : UserControl, IWizardPage
    {
        /// <summary>
        /// Holds whichever storyboard is current: "startTest" while the test runs, then a clone of
        /// "imageLeave". The completion handler stops it through this field.
        /// </summary>
        Storyboard storyboard;
        /// <summary>
        /// Holds the last worker started, which CloseClick cancels. Each run replaces it with a new
        /// instance.
        /// </summary>
        AshBackgroundWorker worker;
        /// <summary>
        /// isSuccess is written from the worker through the dispatcher and read in resultOfLogin.
        /// testMail chooses the success text and whether the test-mail button is offered again.
        /// </summary>
        bool isSuccess = false, testMail = false;

        public LoginTestPage()
        {
            InitializeComponent();

            applyPassword.Click += new EventHandler(applyPassword_Click);
            cancelPassword.Click += new EventHandler(cancelPassword_Click);
            savePassword.Click += new RoutedEventHandler(savePassword_Click);

            message.MouseEnter += new MouseEventHandler(message_MouseEnter);
            message.MouseLeave += new MouseEventHandler(message_MouseLeave);
            message.MouseUp += new MouseButtonEventHandler(message_MouseUp);

            // These hooks are skipped in the designer, so the design view never touches
            // AppInfo.SettingNavigation.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                AppInfo.SettingNavigation.TestMailClick +=new SettingNavigationControl.SendTestMailHandler(SettingNavigation_TestMailClick);
                AppInfo.SettingNavigation.CloseClick += new SettingNavigationControl.CloseClickHandler(SettingNavigation_CloseClick);
                AppInfo.SettingNavigation.HelpWindowShow += new SettingNavigationControl.HelpWindowShowHandler(SettingNavigation_HelpWindowShow);
            }

            this.Loaded +=new RoutedEventHandler(LoginTestPage_Loaded);
            loginTestAbort.Click += new RoutedEventHandler(loginTestAbort_Click);
        }

        /// <summary>
        /// An underlined message marks the failure state set in resultOfLogin, so only then do
        /// hover and click act like a link. A click opens the support target in the browser.
        /// </summary>
        void message_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (message.TextDecorations == TextDecorations.Underline)
            {
                AshInetManager.OpenWebTargetInBrowser2("support", "x-pos=support");
            }
        }

        /// <summary>
        /// Restores the light grey link colour when the pointer leaves a failure message.
        /// </summary>
        void message_MouseLeave(object sender, MouseEventArgs e)
        {
            if (message.TextDecorations == TextDecorations.Underline)
            {
                message.Foreground = new SolidColorBrush(Color.FromRgb(204, 204, 204));
            }
        }

        void message_MouseEnter(object sender, MouseEventArgs e)
        {
            if (message.TextDecorations == TextDecorations.Underline)
            {
                message.Foreground = Brushes.White;
            }
        }

        /// <summary>
        /// Shows or removes the password help only while this page is current and the password form
        /// is open. Other help windows are cleared first so that only this one appears.
        /// </summary>
        void SettingNavigation_HelpWindowShow(bool isShow)
        {
            if (AppInfo.AccountSetWizard.CurrentPage is LoginTestPage)
            {
                if (passwordGrid.Visibility == Visibility.Visible)
                {
                    if (isShow)
                    {
                        ShowHelpManager.CleanHelpWindow();
                        ShowHelpManager.ShowWindows.Add(new HelpWindow(passwordEnter, Common.HelpPlacements.HelpPlacement.Right,
                            Lang._("mailsender.help.accountSet.password", "Password from your web mail provider.\nThis password is needed for a login test and to send your mails."), 0, 0, 0));
                        ShowHelpManager.ShowHelp();
                    }
                    else
                    {
                        ShowHelpManager.AbortHelp();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the shared abort flag and asks the worker to cancel. DoWork only sees the request
        /// after its helper returns, and a cancelled run skips the result animation.
        /// </summary>
        void SettingNavigation_CloseClick()
        {
            if (worker != null)
            {
                AppInfo.Mail.LoginTestAbort = true;
                worker.CancelAsync();
            }
        }

        /// <summary>
        /// Raised by the navigation's test-mail button, which resultOfLogin shows after a
        /// successful login test. testMail stays true until OnEnter resets it.
        /// </summary>
        void SettingNavigation_TestMailClick()
        {
            testMail = true;
            testStartView();
            startTestMailWorker();
        }

        /// <summary>
        /// An existing password starts the test at once unless the account is already tested. An
        /// empty password shows the password form instead, and applyPassword_Click continues from
        /// there.
        /// </summary>
        void LoginTestPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (AppInfo.Mail.EditAccount.Password.Length > 0)
            {
                if (!AppInfo.Mail.EditAccount.IsTested)
                {
                    testStartView();
                    startLoginWorker();
                }
            }
            else
            {
                passwordGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate state counts as not saved.
        /// </summary>
        void savePassword_Click(object sender, RoutedEventArgs e)
        {
            if (savePassword.IsChecked == true)
            {
                AppInfo.Mail.EditAccount.IsPasswordSaved = true;
            }
            else
            {
                AppInfo.Mail.EditAccount.IsPasswordSaved = false;
            }
        }

        void cancelPassword_Click(object sender, EventArgs e)
        {
            AppInfo.AccountSetWizard.PreviousPage();
        }

        /// <summary>
        /// An empty entry is ignored. Any other entry shows the wait view, but the worker starts
        /// only for an untested account.
        /// </summary>
        void applyPassword_Click(object sender, EventArgs e)
        {
            if (passwordEnter.Password.Length > 0)
            {
                AppInfo.Mail.EditAccount.Password = passwordEnter.Password;
                passwordGrid.Visibility = Visibility.Collapsed;
                testStartView();
                if (!AppInfo.Mail.EditAccount.IsTested)
                {
                    startLoginWorker();
                }
            }
        }

        /// <summary>
        /// Reached on the UI thread from storyboard_Completed. On success the account is marked
        /// tested and Close gives way to Finish; the test-mail button is offered only after a login
        /// test, not after a test mail. On failure the message becomes a support link (underline,
        /// hand cursor) and Prev is shown so the settings can be corrected. The abort button is
        /// hidden in every case, including when EditAccount is null.
        /// </summary>
        void resultOfLogin()
        {
            if (AppInfo.Mail.EditAccount != null)
            {
                if (isSuccess)
                {
                    AppInfo.Mail.EditAccount.IsTested = true;
                    if (testMail)
                    {
                        message.Text = Lang._to("mailsender.accountSetting.loginTest.testMailSuccess", "The test mail was sent successful.", message, ContentControl.ContentProperty).ToString();
                    }
                    else
                    {
                        message.Text = Lang._to("mailsender.accountSetting.loginTest.success", "The login test was successful.", message, ContentControl.ContentProperty).ToString();
                    }
                    setResultImageStyle(Application.Current.Resources["MailSender.Result.Success"] as Style);
                    AppInfo.SettingNavigation.CloseVisibility = Visibility.Collapsed;
                    AppInfo.SettingNavigation.FinishVisibility = Visibility.Visible;
                    if (!testMail)
                    {
                        AppInfo.SettingNavigation.TestMailVisibility = Visibility.Visible;
                    }
                }
                else
                {
                    message.TextDecorations = TextDecorations.Underline;
                    message.Cursor = Cursors.Hand;
                    message.Text = Lang._to("mailsender.accountSetting.loginTest.faild", "Login to your account has failed!\nPlease return to the previous page and check your account settings.\nNote: Some email providers such as \"Hotmail\" require you to enable SMTP support through their web-based interfaces.", message, ContentControl.ContentProperty).ToString();
                    setResultImageStyle(Application.Current.Resources["MailSender.Result.Fail"] as Style);
                    AppInfo.SettingNavigation.PrevVisibility = Visibility.Visible;
                }
            }
            loginTestAbort.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only sets the shared abort flag. The worker is not cancelled here, so the run still
        /// completes and plays the result animation.
        /// </summary>
        void loginTestAbort_Click(object sender, RoutedEventArgs e)
        {
            AppInfo.Mail.LoginTestAbort = true;
        }

        /// <summary>
        /// A missing resource yields a null style, which hides the image instead of leaving the
        /// previous one showing.
        /// </summary>
        void setResultImageStyle(Style style)
        {
            if (style != null)
            {
                resultImage.Style = style;
                resultImage.Visibility = Visibility.Visible;
            }
            else
            {
                resultImage.Style = null;
                resultImage.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// isSuccess is cleared first so that an earlier successful login test is not reported as a
        /// successful send.
        /// </summary>
        void startTestMailWorker()
        {
            isSuccess = false;
            worker = new AshBackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(testMailWorker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backWorker_RunWorkerCompleted);
            worker.WorkerSupportsCancellation = true;
            storyboard = (Storyboard)this.Resources["startTest"];
            storyboard.Begin();
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. isSuccess is set through Dispatcher.Invoke so the write
        /// happens on the UI thread that later reads it. The local worker shadows the field, so
        /// cancellation is read from the worker that raised this event.
        /// </summary>
        void testMailWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            AshBackgroundWorker worker = sender as AshBackgroundWorker;

            if (AppInfo.Mail.EditAccount != null)
            {
                MailSender.Classes.TestMailHelper testMail = new MailSender.Classes.TestMailHelper();
                if (testMail.Execute(AppInfo.Mail.EditAccount))
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                                            new Action(() =>
                                                            {
                                                                isSuccess = true;
                                                            }));
                }
            }

            // Cancellation is checked only after Execute returns. A cancel during the send does
            // not cut it short; it only marks the run as cancelled.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Mirrors startTestMailWorker but runs loginWorker_DoWork. Both workers share
        /// backWorker_RunWorkerCompleted.
        /// </summary>
        void startLoginWorker()
        {
            worker = new AshBackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(loginWorker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backWorker_RunWorkerCompleted);
            worker.WorkerSupportsCancellation = true;
            storyboard = (Storyboard)this.Resources["startTest"];
            storyboard.Begin();
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// A cancelled run leaves the page as it is. Otherwise "imageLeave" is cloned so that the
        /// Completed handler goes onto a fresh instance each run instead of piling up on the shared
        /// resource. Invoke keeps the storyboard work on the UI thread.
        /// </summary>
        void backWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                                        new Action(() =>
                                                        {
                                                            storyboard.Stop();
                                                            storyboard = (Storyboard)Resources["imageLeave"];
                                                            storyboard = storyboard.Clone();
                                                            storyboard.Completed += new EventHandler(storyboard_Completed);
                                                            this.BeginStoryboard(storyboard);
                                                        }));
            }
        }

        /// <summary>
        /// Fills in the result only after the leave animation ends, then plays "imageEnter" to
        /// bring the new image in.
        /// </summary>
        void storyboard_Completed(object sender, EventArgs e)
        {
            if (AppInfo.Mail.EditAccount != null)
            {
                resultOfLogin();
                this.BeginStoryboard((Storyboard)Resources["imageEnter"]);
            }
        }

        /// <summary>
        /// Same pattern as testMailWorker_DoWork, with LoginTestHelper in place of TestMailHelper.
        /// </summary>
        void loginWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            AshBackgroundWorker worker = sender as AshBackgroundWorker;

            if (AppInfo.Mail.EditAccount != null)
            {
                MailSender.Classes.LoginTestHelper loginTest = new MailSender.Classes.LoginTestHelper();
                if (loginTest.Execute(AppInfo.Mail.EditAccount))
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, 
                                                            new Action(() => 
                                                                            { 
                                                                                isSuccess = true; 
                                                                            }));
                }
            }

            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Puts the page into its waiting state before a run: clears the abort flag, hides Prev and
        /// test mail, and removes the underline so the message stops acting as a support link.
        /// </summary>
        void testStartView()
        {
            loginTestGrid.Visibility = Visibility.Visible;
            AppInfo.Mail.LoginTestAbort = false;
            AppInfo.SettingNavigation.PrevVisibility = Visibility.Collapsed;
            AppInfo.SettingNavigation.TestMailVisibility = Visibility.Collapsed;
            message.TextDecorations = null;
            message.Cursor = Cursors.Arrow;
            message.Text = Lang._to("mailsender.accountSetting.loginTest.wait", "Please wait a moment...", message, ContentControl.ContentProperty).ToString();
            setResultImageStyle(Application.Current.Resources["MailSender.Result.Wait"] as Style);
        }

        /// <summary>
        /// Returns true only when the first or last name differs and nothing else does. The name
        /// checks can only set the flag and the later checks can only clear it, so their order
        /// matters. Example: first name and port both changed gives false; only the last name
        /// changed gives true. A null account gives false.
        /// </summary>
        bool onlyNameChanged(MailSender.Interfaces.IEditAccount edit, MailSender.Interfaces.IAccount account)
        {
            bool onlyName = false;
            if (account != null)
            {
                if (!edit.FirstName.Equals(account.FirstName))
                    onlyName = true;
                if (!edit.LastName.Equals(account.LastName))
                    onlyName = true;
                if (edit.IsPasswordSaved != account.IsPasswordSaved)
                    onlyName = false;
                if (!edit.Address.Equals(account.Address))
                    onlyName = false;
                if (!edit.Password.Equals(account.Password))
                    onlyName = false;
                if (!edit.Username.Equals(account.Username))
                    onlyName = false;
                if (!edit.Hostname.Equals(account.Hostname))
                    onlyName = false;
                if (!edit.Port.Equals(account.Port))
                    onlyName = false;
                if (edit.Server.IsSSL != account.Server.IsSSL)
                    onlyName = false;
            }
            return onlyName;
        }

        #region - IWizardPage Members -

        /// <summary>
        /// True when the page must be shown: the account is untested and either more than the name
        /// changed or there is no current account to compare with.
        /// </summary>
        public bool ShowLoginPage()
        {
            bool onlyNameChanged = this.onlyNameChanged(AppInfo.Mail.EditAccount, AppInfo.Mail.CurrentAccount);
            if (!onlyNameChanged && !AppInfo.Mail.EditAccount.IsTested)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Leaving is never blocked, in either direction.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            return true;
        }

        public string HelpTopic
        {
            get { return Constants.HelpTopic_AccountSet_LoginTest; }
        }

        public IWizardPage Next { get; set; }

        /// <summary>
        /// The reset runs under the same condition as ShowLoginPage; otherwise the earlier view
        /// stays. Next is hidden so that the wizard ends through the Finish button that
        /// resultOfLogin shows.
        /// </summary>
        public void OnEnter(bool nextPage)
        {
            bool onlyNameChanged = this.onlyNameChanged(AppInfo.Mail.EditAccount, AppInfo.Mail.CurrentAccount);
            if (!onlyNameChanged && !AppInfo.Mail.EditAccount.IsTested)
            {
                storyboard = null;
                isSuccess = false;
                testMail = false;
                passwordEnter.Password = "";
                passwordGrid.Visibility = Visibility.Collapsed;
                loginTestGrid.Visibility = Visibility.Collapsed;
                AppInfo.SettingNavigation.NextVisibility = Visibility.Collapsed;
                this.DataContext = AppInfo.Mail.EditAccount;
            }
        }

        public void OnEntered(bool nextPage)
        {
        }

        /// <summary>
        /// Acts only on forward navigation. A password the user chose not to save is blanked before
        /// Apply and SaveAccounts so it is not stored, and a new account becomes the current one.
        /// </summary>
        public void OnLeave(bool nextPage)
        {
            if (nextPage)
            {
                if (!AppInfo.Mail.EditAccount.IsPasswordSaved && AppInfo.Mail.EditAccount.Password.Length > 0)
                {
                    AppInfo.Mail.EditAccount.Password = "";
                }
                AppInfo.Mail.EditAccount.Apply();
                if (AppInfo.Mail.EditAccount is MailSender.Classes.EditNewAccount)
                {
                    AppInfo.Mail.CurrentAccount = AppInfo.Mail.EditAccount;
                }
                AppInfo.Mail.SaveAccounts();
            }
        }

        public IWizardPage Prev { get; set; }

        #endregion
    }
}
