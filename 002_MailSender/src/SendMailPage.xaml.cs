/*
 * Drives the wizard page that sends the mail and shows its progress. Entering the page resets the
 * counter and labels, asks for a password if the account has none, and then runs MailSendHelper on
 * a background worker. The helper's progress callbacks are marshalled to the UI thread to move two
 * progress bars, their percentage markers and the mail counter. The shared AppInfo.Mail.SendAbort
 * flag ties the parts together: the abort button, a cancelled password prompt or a failed send set
 * it, and the progress callback returns its inverse to the helper. When the helper finishes, a
 * result dialog is shown on the UI thread and the progress layout is hidden.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MailSender.Classes;
using Ash_Lang2.Interop;
using MailSender.Interfaces;

namespace MailSender
{
    /// <summary>
    /// Interaction logic for SendMailPage.xaml
    /// </summary>
    public partial class SendMailPage : UserControl, IWizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Set only while the minimized window is shown modally; cleared again when it closes.
        /// </summary>
        private MinimizedWindow mini;

        private ListBoxItemManager itemManager = new ListBoxItemManager();

        /// <summary>
        /// Created on the worker thread once sending begins; until then the minimize button does
        /// nothing.
        /// </summary>
        private MailSendHelper helper;
        
        /// <summary>
        /// Result of the last helper run; together with SendAbort it decides which result dialog is
        /// shown.
        /// </summary>
        private bool isSendSuccess;

        private AshBackgroundWorker mailWorker;

        /// <summary>
        /// Counts the mails begun in the current run; raised each time a report for the single mail
        /// starts at zero.
        /// </summary>
        private int mailNumber;

        /// <summary>
        /// Localized label template; %MAILNUMBER% is replaced each time the counter changes.
        /// </summary>
        private string singleContent;

        /// <summary>
        /// Holds %MAILCOMPLETE% already filled in by startDialog, so only %MAILNUMBER% is left to
        /// replace.
        /// </summary>
        private string completeContent;

        /// <summary>
        /// Opacity given to both progress labels and their images in the constructor.
        /// </summary>
        private double opacityValue = 0.5;

        #region -------------------- Constructor --------------------

        public SendMailPage()
        {
            InitializeComponent();

            // Progress is handled as fractions from 0 to 1, so the helper's values are assigned to
            // the bars directly.
            this.singleProgressBar.Maximum = 1.0;
            this.completeProgressBar.Maximum = 1.0;

            this.abortSendMail.Click += new EventHandler(abortSendMail_Click);
            this.minimizeSendMail.Click += new EventHandler(minimizedSendMail_Click);

            // Both events come from application-wide objects; the help handler ignores its event
            // unless this page is current.
            AppInfo.MainWindow.HelpWindowShow += new MainWindow.HelpWindowShowHandler(MainWindow_HelpWindowShow);
            AppInfo.WizardNavigationControl.BackToStartGui += new WizardNavigationControl.BackToStartGuiHandler(WizardNavigationControl_BackToStartGui);

            this.singleProgressLabel.Opacity = opacityValue;
            this.singleImage.Opacity = opacityValue;

            this.completeProgressLabel.Opacity = opacityValue;
            this.completeImage.Opacity = opacityValue;
        }
        
        #endregion

        #region -------------------- Functions --------------------

        /// <summary>
        /// Runs each time the page is entered, and must come before the worker starts, because it
        /// resets the counter and the label templates that helper_Progress reads.
        /// </summary>
        private void startDialog()
        {
            // start; a send aborted before (such as a cancelled password prompt) does not stop this one
            AppInfo.Mail.SendAbort = false;
            this.mailNumber = 0;
            this.singleContent = Lang._("mailsender.progress.singleProgress", "%MAILNUMBER%. mail is dispatched");
            this.completeContent = Lang._("mailsender.progress.completeProgress", "%MAILNUMBER% of %MAILCOMPLETE% mails");
            // With the default text and five mails, "%MAILNUMBER% of %MAILCOMPLETE% mails" becomes
            // "%MAILNUMBER% of 5 mails", and the label below then shows "0 of 5 mails".
            completeContent = this.completeContent.Replace("%MAILCOMPLETE%", AppInfo.Mail.NumberOfMails.ToString());

            this.singleProgressLabel.Content = this.singleContent.Replace("%MAILNUMBER%", mailNumber.ToString());
            this.completeProgressLabel.Content = this.completeContent.Replace("%MAILNUMBER%", mailNumber.ToString());

            isSendSuccess = false;
            this.singleProgressBar.Value = 0.0;
            this.completeProgressBar.Value = 0.0;

            AppInfo.MainWindow.AddPhotoVisibility(false);

            this.minimizeSendMail.Visibility = System.Windows.Visibility.Visible;
            this.abortSendMail.Visibility = System.Windows.Visibility.Visible;

            this.progressInfoSingle.ProcentValue = 0;
            this.progressInfoComplete.ProcentValue = 0;

            this.progressInfoSingle.Visibility = System.Windows.Visibility.Visible;
            this.progressInfoComplete.Visibility = System.Windows.Visibility.Visible;

            Storyboard sb = (Storyboard)this.Resources["StartPosition"];
            this.BeginStoryboard(sb);
            StartSendMail();
        }

        /// <summary>
        /// Resets only the progress display when the wizard returns to its start, leaving the send
        /// state alone; it uses the label templates that startDialog set.
        /// </summary>
        void WizardNavigationControl_BackToStartGui()
        {
            this.mailNumber = 0;
            this.singleProgressBar.Value = 0.0;
            this.completeProgressBar.Value = 0.0;

            this.singleProgressLabel.Content = this.singleContent.Replace("%MAILNUMBER%", mailNumber.ToString());
            this.completeProgressLabel.Content = this.completeContent.Replace("%MAILNUMBER%", mailNumber.ToString());

            this.progressInfoSingle.ProcentValue = 0;
            this.progressInfoComplete.ProcentValue = 0;

            Storyboard sb = (Storyboard)this.Resources["StartPosition"];
            this.BeginStoryboard(sb); 
        }

        // start the mailsending process
        private void StartSendMail()
        {
            // An account with no stored password needs one first. A confirmed prompt stores it on
            // the account through Utils.PasswordCheck and sending starts; a cancelled one marks
            // the send as aborted and moves the wizard one page back.
            if (AppInfo.Mail.CurrentAccount.Password.Length == 0)
            {
                string extraMessage = Lang._("mailsender.dialog.passwordmissing.extraMessage", "Password for a connection test");
                if (Utils.PasswordCheck(AppInfo.Mail.CurrentAccount, extraMessage))
                {
                    // allow picture list select
                    AppInfo.MainWindow.PictureListItemBW(true, 400);
                    startMailWorker();
                }
                else
                {
                    AppInfo.Mail.SendAbort = true;
                    AppInfo.Wizard.PreviousPage();
                }
            }
            else
            {
                // allow picture list select
                AppInfo.MainWindow.PictureListItemBW(true, 400);
                startMailWorker();
            }
        }

        // shows minimized window
        void minimizedSendMail_Click(object sender, EventArgs e)
        {
            // Before the worker has created the helper there is nothing to show, so the click is
            // ignored.
            if (helper != null)
            {
                mini = new MinimizedWindow(helper, mailNumber);
                AppInfo.MainWindow.WindowState = WindowState.Minimized;
                AppInfo.MainWindow.ShowInTaskbar = false;
                // ShowModal blocks here until the small window closes; only then is the main
                // window restored and put back in the taskbar. The current mail count is handed
                // over so the small window starts from it.
                mini.ShowModal(AppInfo.MainWindow);
                AppInfo.MainWindow.WindowState = WindowState.Normal;
                AppInfo.MainWindow.ShowInTaskbar = true;
                mini = null;
            }
        }

        // abort send process
        private void abortSendMail_Click(object sender, EventArgs e)
        {
            // Only raises the shared flag; the helper learns of it when the next helper_Progress
            // call returns false.
            AppInfo.Mail.SendAbort = true;
        }

        // starts the backgroundworker witch send the mails
        private void startMailWorker()
        {
            // A new worker is built for every run.
            mailWorker = new AshBackgroundWorker();
            mailWorker.DoWork += new DoWorkEventHandler(mailWorker_DoWork);
            mailWorker.WorkerSupportsCancellation = true;
            mailWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. Execute blocks until the helper is done, and all UI work goes
        /// through the dispatcher. A failed run requests cancellation of its own worker, so the run
        /// ends marked as cancelled. With no current account nothing is sent and no result dialog
        /// appears.
        /// </summary>
        private void mailWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as AshBackgroundWorker;
            if (AppInfo.Mail.CurrentAccount != null)
            {
                helper = new MailSendHelper();
                helper.Progress += new MailSendHelper.ProgressHandler(helper_Progress);
                isSendSuccess = helper.Execute();

                if (!isSendSuccess)
                {
                    mailWorker.CancelAsync();
                }

                // Dispatcher.Invoke is synchronous, so the worker waits here for as long as the
                // result dialog is open.
                Application.Current.Dispatcher.Invoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            backToStartDialog();
                        })
                     );

            }
            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        // back to start layer
        void backToStartDialog(bool isSend = true)
        {
            this.progressInfoSingle.Visibility = System.Windows.Visibility.Collapsed;
            this.progressInfoComplete.Visibility = System.Windows.Visibility.Collapsed;

            this.minimizeSendMail.Visibility = System.Windows.Visibility.Hidden;
            this.abortSendMail.Visibility = System.Windows.Visibility.Hidden;

            if (isSend)
            {
                string resultText = null;
                Style resultStyle = null;
                // Success needs both a true result from Execute and no abort. Otherwise the fail
                // style is used and SendAbort is set, so a run that merely failed is treated
                // afterwards like an aborted one.
                if (!AppInfo.Mail.SendAbort && isSendSuccess)
                {
                    resultStyle = (Style)Application.Current.Resources["MailSender.Result.Success"];
                    resultText = Lang._("mailsender.progressBar.resultSuccess", "Your photos was sent successful");
                }
                else
                {
                    resultStyle = (Style)Application.Current.Resources["MailSender.Result.Fail"];
                    resultText = Lang._("mailsender.progressBar.resultFail", "Your photos could not be sent");
                    AppInfo.Mail.SendAbort = true;
                }

                // A minimized main window is set back to normal before the modal result dialog is
                // shown over it.
                if (AppInfo.MainWindow.Minimized)
                {
                    AppInfo.MainWindow.WindowState = WindowState.Normal;
                }

                SendResultDialog result = new SendResultDialog(resultText, resultStyle, isSendSuccess);
                result.ShowModal(AppInfo.MainWindow);
            }
        }

        // update the progressbars
        private bool helper_Progress(double singleProgress, double completeProgress)
        {
            // Called by the helper from the worker thread with fractions from 0 to 1 for the
            // current mail and for the whole run. Invoke waits until the UI has been updated; the
            // value returned afterwards is false once SendAbort is set.
            Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() =>
                {
                    this.singleProgressBar.Value = singleProgress;
                    this.completeProgressBar.Value = completeProgress;

                    // The percentage is truncated to a whole number: 0.376 gives 37.6, which shows
                    // as 37.
                    double procentS = ((100.0 * singleProgress) / 1.0);
                    double procentC = ((100.0 * completeProgress) / 1.0);

                    this.progressInfoSingle.ProcentValue = ((int)procentS);
                    this.progressInfoComplete.ProcentValue = ((int)procentC);

                    // Each marker moves by the filled share of its bar's width: at 0.25 on a
                    // 400-pixel bar it goes to 100.
                    double tempS = this.singleProgressBar.ActualWidth * singleProgress;
                    double tempC = this.completeProgressBar.ActualWidth * completeProgress;

                    this.BeginStoryboard(moveProgressInfo("progressInfoSingle", tempS));
                    this.BeginStoryboard(moveProgressInfo("progressInfoComplete", tempC));

                    // A single-mail progress of exactly 0 marks the start of a new mail. The first
                    // report of a run therefore sets the counter to 1, and with five mails the
                    // labels read "1. mail is dispatched" and "1 of 5 mails".
                    if (singleProgress == 0.0)
                    {
                        mailNumber++;
                        this.singleProgressLabel.Content = this.singleContent.Replace("%MAILNUMBER%", mailNumber.ToString());
                        this.completeProgressLabel.Content = this.completeContent.Replace("%MAILNUMBER%", mailNumber.ToString());
                    }
                }));

            return !AppInfo.Mail.SendAbort;
        }

        // storyboard to move progressinfo 
        private Storyboard moveProgressInfo(string controlName, double value) 
        {
            // The path resolves to RenderTransform, then child index 3 of its TransformGroup, then
            // TranslateTransform.X, so the named element's fourth transform must be a
            // TranslateTransform. The single keyframe at 0.001 seconds makes the move almost
            // immediate.
            Storyboard sb = new Storyboard();
            var x = new DependencyProperty[] { UIElement.RenderTransformProperty, TransformGroup.ChildrenProperty, TranslateTransform.XProperty };
            var animX = new DoubleAnimationUsingKeyFrames();
            var path = new PropertyPath("(0).(1)[3].(2)", x);
            Storyboard.SetTargetProperty(animX, path);
            Storyboard.SetTargetName(animX, controlName);

            EasingDoubleKeyFrame keyFrame = new EasingDoubleKeyFrame(value, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.001)));
            animX.KeyFrames.Add(keyFrame);
            sb.Children.Add(animX);

            return sb;
        }

        #endregion

        #region -------------------- Interface Implementation --------------------
        
        /// <summary>
        /// The page never blocks navigation; the previous and next buttons are hidden in OnEnter
        /// instead.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            return true;
        }
        public string HelpTopic
        {
            get { return "HelpTopic.ProcessBar"; }
        }
        public IWizardPage Next
        {
            get;
            set;
        }
        /// <summary>
        /// Runs before OnEntered; collapses the previous and next buttons and turns off dropping
        /// pictures while this page is shown.
        /// </summary>
        public void OnEnter(bool nextPage)
        {
            AppInfo.MainWindow.PictureListBoxAllowedDrop(false);
            AppInfo.Wizard.HideNavigationControl(false);
            AppInfo.Wizard.HideTitle(false);

            AppInfo.WizardNavigationControl.PreviousVisibility = System.Windows.Visibility.Collapsed;
            AppInfo.WizardNavigationControl.NextVisibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Sending starts as soon as the page has been entered.
        /// </summary>
        public void OnEntered(bool nextPage)
        {
            startDialog();
        }
        /// <summary>
        /// The add-photo control is shown again in every case; dropping and the previous and next
        /// buttons are restored only when leaving backwards.
        /// </summary>
        public void OnLeave(bool nextPage)
        {
            AppInfo.MainWindow.AddPhotoVisibility(true);
            if (!nextPage)
            {               
                AppInfo.MainWindow.PictureListBoxAllowedDrop(true);
                AppInfo.WizardNavigationControl.PreviousVisibility = System.Windows.Visibility.Visible;
                AppInfo.WizardNavigationControl.NextVisibility = System.Windows.Visibility.Visible;
            }
        }
        public IWizardPage Prev
        {
            get;
            set;
        }

        #endregion
              
        #region -------------------- Eventhandler --------------------
        
        /// <summary>
        /// Showing clears earlier help windows and adds one each for the minimize and abort
        /// buttons; hiding aborts the help.
        /// </summary>
        private void MainWindow_HelpWindowShow(bool isShow)
        {
            if (AppInfo.Wizard.CurrentPage is SendMailPage)
            {
                if (isShow)
                {
                    ShowHelpManager.CleanHelpWindow();

                    ShowHelpManager.ShowWindows.Add(new HelpWindow(this.minimizeSendMail, HelpPlacements.HelpPlacement.Top,
                        Lang._("mailsender.help.progressBar.minimize", "Minimize the application window to a small window."),
                        0, 5.0, 10.0));

                    ShowHelpManager.ShowWindows.Add(new HelpWindow(this.abortSendMail, HelpPlacements.HelpPlacement.Left,
                        Lang._("mailsender.help.progressBar.abort", "Abort the mail transfer."),
                        0, 5.0, 5.0));

                    ShowHelpManager.ShowHelp();
                }
                else
                {
                    ShowHelpManager.AbortHelp();
                }
            }
        }

        #endregion        
    }
}
