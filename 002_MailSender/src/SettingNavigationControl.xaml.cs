/*
 * Provides the settings wizard's navigation bar: Previous and Next buttons plus finish, help,
 * close and test-mail images. The images rest at half opacity and go to full opacity while
 * hovered. Releasing a mouse button over finish, close or test mail raises the matching event for
 * the host window. Hovering help raises HelpWindowShow with true on enter and false on leave.
 * Previous and Next raise no events and instead move AppInfo.AccountSetWizard themselves, so that
 * wizard must be set, as AccountSettings does, before they are clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MailSender
{
    /// <summary>
    /// Interaktionslogik für SettingNavigationControl.xaml
    /// </summary>
    public partial class SettingNavigationControl: UserControl
    {
        public delegate void CloseClickHandler();
        public delegate void FinishClickHandler();
        public delegate void HelpWindowShowHandler(bool isShow);
        public delegate void SendTestMailHandler();

        public event HelpWindowShowHandler HelpWindowShow;
        public event SendTestMailHandler TestMailClick;
        public event CloseClickHandler CloseClick;
        public event FinishClickHandler FinishClick;

        /// <summary>
        /// Resting opacity shared by all four images; hovering raises an image to 1, and leaving
        /// restores this value.
        /// </summary>
        private double opacityValue = 0.5;

        public SettingNavigationControl()
        {
            InitializeComponent();

            previousButton.Click += previousButton_Click;
            nextButton.Click += nextButton_Click;

            // MouseUp fires for any mouse button, so a right-button release on finish, close or
            // test mail also raises its event.
            finish.MouseUp += finished_MouseUp;
            finish.MouseLeave += opacity_MouseLeave;
            finish.MouseEnter += opacity_MouseEnter;

            // Help gets its own hover handlers, which set opacity like the shared ones and also
            // raise HelpWindowShow.
            help.MouseLeave += help_MouseLeave;
            help.MouseEnter += help_MouseEnter;

            close.MouseUp += close_MouseUp;
            close.MouseLeave += opacity_MouseLeave;
            close.MouseEnter += opacity_MouseEnter;

            sendTestMail.MouseUp += sendTestMail_MouseUp;
            sendTestMail.MouseLeave += opacity_MouseLeave;
            sendTestMail.MouseEnter += opacity_MouseEnter;

            finish.Opacity = opacityValue;
            close.Opacity = opacityValue;
            help.Opacity = opacityValue;
            sendTestMail.Opacity = opacityValue;
        }

        void help_MouseLeave(object sender, MouseEventArgs e)
        {
            // Only attached to Image elements, so the cast relies on the sender being an Image.
            Image img = sender as Image;
            img.Opacity = opacityValue;
            HelpWindowShow(false);
        }

        void help_MouseEnter(object sender, MouseEventArgs e)
        {
            Image img = sender as Image;
            img.Opacity = 1;
            HelpWindowShow(true);
        }

        /// <summary>
        /// Write-only. It switches close, Next and help together and leaves Previous, finish and
        /// test mail as they are.
        /// </summary>
        public bool NavigationEnabled
        {
            set
            {
                close.IsEnabled = value;
                nextButton.IsEnabled = value;
                help.IsEnabled = value;
            }
        }

        void opacity_MouseLeave(object sender, MouseEventArgs e)
        {
            Image img = sender as Image;
            img.Opacity = opacityValue;
        }

        void opacity_MouseEnter(object sender, MouseEventArgs e)
        {
            Image img = sender as Image;
            img.Opacity = 1;
        }

        public bool FinishButtonEnabled
        {
            get { return finish.IsEnabled; }
            set { finish.IsEnabled = value; }
        }

        public bool HelpButtonEnabled
        {
            get { return help.IsEnabled; }
            set { help.IsEnabled = value; }
        }

        public bool NextButtonEnabled
        {
            get { return nextButton.IsEnabled; }
            set { nextButton.IsEnabled = value; }
        }

        public string NextButtonText
        {
            get { return string.Empty; }
            set { }
        }

        public bool PreviousButtonEnabled
        {
            get { return previousButton.IsEnabled; }
            set { previousButton.IsEnabled = value; }
        }

        public string PreviousButtonText
        {
            get { return string.Empty; }
            set { }
        }

        void finished_MouseUp(object sender, MouseButtonEventArgs e)
        {
            FinishClick();
        }

        void close_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CloseClick();
        }

        void sendTestMail_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TestMailClick();
        }

        /// <summary>
        /// Guarded on the current page's link, so the click does nothing on a page with no Next,
        /// and Previous likewise does nothing on a page with no Prev. In AccountSettings' loop,
        /// only the management page lacks a Prev.
        /// </summary>
        void nextButton_Click(object sender, EventArgs e)
        {
            if (AppInfo.AccountSetWizard.CurrentPage.Next != null)
                AppInfo.AccountSetWizard.NextPage();
        }

        void previousButton_Click(object sender, EventArgs e)
        {
            if (AppInfo.AccountSetWizard.CurrentPage.Prev != null)
                AppInfo.AccountSetWizard.PreviousPage();
        }

        /// <summary>
        /// These setters show or hide single controls without touching their enabled state.
        /// </summary>
        public Visibility PrevVisibility
        {
            get { return previousButton.Visibility; }
            set { previousButton.Visibility = value; }
        }

        public Visibility NextVisibility
        {
            get { return nextButton.Visibility; }
            set { nextButton.Visibility = value; }
        }

        public Visibility CloseVisibility
        {
            get { return close.Visibility; }
            set { close.Visibility = value; }
        }

        public Visibility FinishVisibility
        {
            get { return finish.Visibility; }
            set { finish.Visibility = value; }
        }

        public Visibility TestMailVisibility
        {
            get { return sendTestMail.Visibility; }
            set { sendTestMail.Visibility = value; }
        }
    }
}
