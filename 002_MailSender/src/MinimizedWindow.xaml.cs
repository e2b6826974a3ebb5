/*
 * Shows a small always-on-top progress window in the lower right corner of the work area while
 * mails are sent, with one bar for the current mail and one for the whole run. Once loaded, it
 * subscribes to the helper's Progress event. Each call is marshalled to the UI thread, moves both
 * bars and their percent markers, advances the mail counter when a new mail starts, and closes the
 * window through DialogResult when everything is sent or an abort was requested. The abort button
 * only sets AppInfo.Mail.SendAbort, which the next progress call acts on and reports back to the
 * helper as false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MailSender.Classes;

namespace MailSender
{
    /// <summary>
    /// Small window that shows the progress while mails are sent.
    /// </summary>
    public partial class MinimizedWindow
    {
        public MinimizedWindow(MailSendHelper helper, int curMailNumber)
        {
            // Show is called again at the end of the Loaded handler, after the window has been
            // moved to its corner.
            Hide();

            InitializeComponent();

            Init();
            Resizable = false;

            this.helper = helper;
            help.MouseLeave += help_MouseLeave;
            help.MouseEnter += help_MouseEnter;

            // The label texts from the markup are kept as templates so that %MAILNUMBER% can be
            // replaced again for each new mail. %MAILCOMPLETE% is filled in once with the total
            // number of mails, for example 12.
            singleContent = singleProgressLabel.Content.ToString();
            completeContent = completeProgressLabel.Content.ToString();

            completeContent = completeContent.Replace("%MAILCOMPLETE%", AppInfo.Mail.NumberOfMails.ToString());

            mailNumber = curMailNumber;

            singleProgressLabel.Content = singleContent.Replace("%MAILNUMBER%", mailNumber.ToString());
            completeProgressLabel.Content = completeContent.Replace("%MAILNUMBER%", mailNumber.ToString());

            // With a maximum of 1.0, progress values are fractions from 0 to 1, for example 0.4
            // for forty percent.
            singleProgressBar.Maximum = 1.0;
            completeProgressBar.Maximum = 1.0;

            abortSendMail.Visibility = Visibility.Visible;
            Loaded += MinimizedWindow_Loaded;

            abortSendMail.Click += abortSendMail_Click;
            maximizeSendMail.Click += maximizeSendMail_Click;

            progressInfoSingle.MinimizedStyle();
            progressInfoComplete.MinimizedStyle();

            // Labels, images and the help icon start half transparent; the help icon goes to full
            // opacity only while the mouse is over it.
            singleProgressLabel.Opacity = opacityValue;
            singleImage.Opacity = opacityValue;
            completeProgressLabel.Opacity = opacityValue;
            completeImage.Opacity = opacityValue;
            help.Opacity = opacityValue;
        }

        private MailSendHelper helper;
        private double opacityValue = 0.5;
        private int mailNumber;
        private string singleContent;
        private string completeContent;

        private void helpWindowShow(bool isShow)
        {
            // Showing help clears earlier help windows through CleanHelpWindow before adding the
            // tips for the maximize and abort buttons. Hiding it calls AbortHelp.
            if (isShow)
            {
                // Clean windows
                Common.ShowHelpManager.CleanHelpWindow();

                // Add windows
                Common.ShowHelpManager.ShowWindows.Add(
                    new Common.HelpWindow(
                        maximizeSendMail,
                        Common.HelpPlacements.HelpPlacement.Top,
                        Lang._("mailsender.help.progressBar.maximize", "Maximize the small window to normal size."),
                        0,
                        5,
                        10));
            
                Common.ShowHelpManager.ShowWindows.Add(
                    new Common.HelpWindow(
                        abortSendMail,
                        Common.HelpPlacements.HelpPlacement.TopRight,
                        Lang._("mailsender.help.progressBar.abort", "Abort the mail transfer."),
                        50,
                        -5,
                        5));
                
                Common.ShowHelpManager.ShowHelp();
            }
            else
            {
                Common.ShowHelpManager.AbortHelp();
            }
        }


        /// <summary>
        /// Put the application back to normal.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void maximizeSendMail_Click(object sender, System.EventArgs e)
        {
            // Setting DialogResult to true closes the dialog with a true result.
            DialogResult = true;
        }

        private void help_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Controls.Image image = (System.Windows.Controls.Image)sender;
            image.Opacity = opacityValue;

            helpWindowShow(false);
        }

        private void help_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Controls.Image image = (System.Windows.Controls.Image)sender;
            image.Opacity = 1;
            
            helpWindowShow(true);
        }

        private void MinimizedWindow_Loaded(object sender, RoutedEventArgs e)
        {
            double maxWidth = SystemParameters.WorkArea.Width;
            double maxHeight = SystemParameters.WorkArea.Height;

            double width = minimizedWindow.ActualWidth;
            double height = minimizedWindow.ActualHeight;

            // Subtracting the window's size from the work area places it flush against the bottom
            // right corner. For example, a 300 by 100 window on a 1920 by 1040 area sits at 1620,
            // 940.
            Left = maxWidth - width;
            Top = maxHeight - height;

            Topmost = true;

            // Subscribing here means progress calls only reach the window after it has its final
            // size and position.
            helper.Progress += helper_Progress;

            Show();
        }

        private void abortSendMail_Click(object sender, System.EventArgs e)
        {
            // Sending does not stop at once; the flag is read on the next progress call, which
            // closes the window and returns false to the helper.
            AppInfo.Mail.SendAbort = true;
        }

        private bool helper_Progress(double singleProgress, double completeProgress)
        {
            // Invoke runs synchronously on the UI thread, so the handler waits until the controls
            // are updated before it returns.
            Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                        delegate()
                        {
                            singleProgressBar.Value = singleProgress;
                            completeProgressBar.Value = completeProgress;

                            // The percent is 100 times the fraction over the maximum, truncated by
                            // the int cast; 0.376 gives 37.
                            double progressInfoSingleValue = 100.0 * singleProgress / singleProgressBar.Maximum;
                            double progressInfoCompleteValue = 100.0 * completeProgress / completeProgressBar.Maximum;

                            progressInfoSingle.ProcentValue = (int)progressInfoSingleValue;
                            progressInfoComplete.ProcentValue = (int)progressInfoCompleteValue;

                            // The marker moves to the same fraction of the bar's drawn width; 0.25
                            // on a 200 pixel wide bar gives x = 50.
                            double progressInfoSingleToValue = singleProgressBar.ActualWidth * singleProgress;
                            double progressInfoCompleteToValue = completeProgressBar.ActualWidth * completeProgress;

                            // Move the ellipses to the middle of the progress
                            BeginStoryboard(moveProgressInfo("progressInfoSingle", progressInfoSingleToValue));
                            BeginStoryboard(moveProgressInfo("progressInfoComplete", progressInfoCompleteToValue));

                            // End?
                            if (completeProgress == 1
                                || AppInfo.Mail.SendAbort)
                            {
                                backToStartDialog();
                            }

                            // A single progress of 0 marks the start of another mail, so the
                            // counter goes up and both labels are rebuilt from their templates.
                            if (singleProgress == 0)
                            {
                                // Increase
                                mailNumber++;
                                singleProgressLabel.Content = singleContent.Replace("%MAILNUMBER%", mailNumber.ToString());
                                completeProgressLabel.Content = completeContent.Replace("%MAILNUMBER%", mailNumber.ToString());
                            }
                        }));

            // Once an abort has been requested, the handler returns false to the helper on every
            // call.
            return !AppInfo.Mail.SendAbort;
        }

        /// <summary>
        /// Transfer back to the start dialog.
        /// </summary>
        private void backToStartDialog()
        {
            // DialogResult is set only while the window is loaded and only if it is still unset,
            // so later progress calls do not set it again. The result is false after an abort and
            // true otherwise.
            if (IsLoaded)
            {
                // Transfer back to the start dialog...
                if (DialogResult == null)
                {
                    DialogResult = !AppInfo.Mail.SendAbort;
                }
            }
        }

        private void setSendResultImageStyle(Style style)
        {
            // A null style leaves the image unchanged and starts no resultImage animation.
            if (style != null)
            {
                sendResultImage.Style = style;
                BeginStoryboard((Storyboard)Resources["resultImage"]);
            }
        }

        private Storyboard moveProgressInfo(string controlName, double value)
        {
            Storyboard storyboard = new Storyboard();

            DependencyProperty[] propertyChain = new DependencyProperty[]{
                        UIElement.RenderTransformProperty,
                        TransformGroup.ChildrenProperty,
                        TranslateTransform.XProperty};

            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
            
            // The path reads RenderTransform, then the fourth child (index 3) of its
            // TransformGroup, then that TranslateTransform's X. The named control therefore needs
            // such a transform group.
            PropertyPath propertyPath = new PropertyPath("(0).(1)[3].(2)", propertyChain);
            Storyboard.SetTargetProperty(animation, propertyPath);

            Storyboard.SetTargetName(animation, controlName);

            // A single key frame at one millisecond makes the marker jump almost instantly instead
            // of sliding visibly.
            EasingDoubleKeyFrame keyFrame = new EasingDoubleKeyFrame(value, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.001)));
            

            animation.KeyFrames.Add(keyFrame);
            storyboard.Children.Add(animation);

            return storyboard;
        }
    }
}
