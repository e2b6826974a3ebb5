/*
 * Asks the user whether to go on with sending, showing the given count inside a translated warning
 * text. Yes sets DialogResult to true and No sets it to false, each after removing the blur the
 * constructor put on the main window. A help image opens the support page.
 */
using System;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ash_Lang2.Interop;
using Ash_Inet;

namespace MailSender
{
    /// <summary>
    /// Interaction logic for SendMailWarningDialog.xaml
    /// </summary>
    public partial class SendMailWarningDialog : ChromelessWindow
    {
        private int warnValue;

        public SendMailWarningDialog(int warnValue)
        {
            InitializeComponent();
            Init();
            Resizable = false;
            Moveable = false;
            CenterOnParent(AppInfo.MainWindow);
            AppInfo.MainWindow.WindowsBlurEffect(true);
            // warnValue must be stored before init runs, because init puts it into the message.
            this.warnValue = warnValue;
            init();
        }

        private void init()
        {
            String message = Lang._("mailsender.dialog.sendMailWarning.message", "Some email providers do not allow sending more than %COUNT% emails simultaneously and may temporarily suspend the affected email account.\n\nDo you still want to proceed?");
            // The %COUNT% placeholder is replaced in the translated text, so a translation that
            // omits it shows no number.
            message = message.Replace("%COUNT%", warnValue.ToString());
            warnMessage.Text = message;

            #region Button Events

            noButton.Click += new System.EventHandler(noButton_Click);
            yesButton.Click += new System.EventHandler(yesButton_Click);

            // The hover handlers cast the sender to Image and are attached only here, so faqButton
            // is expected to be an Image; it goes to 0.5 opacity on leave and 1.0 on enter.
            faqButton.MouseEnter += new System.Windows.Input.MouseEventHandler(opacity_MouseEnter);
            faqButton.MouseLeave += new System.Windows.Input.MouseEventHandler(opacity_MouseLeave);
            faqButton.MouseUp += new MouseButtonEventHandler(faqButton_MouseUp);

            #endregion
        }
        private void faqButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AshInetManager.OpenWebTargetInBrowser2("support", "x-pos=support");
        }

        private void opacity_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image = sender as Image;
            image.Opacity = 0.5;
        }

        private void opacity_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image = sender as Image;
            image.Opacity = 1.0;
        }

        private void yesButton_Click(object sender, System.EventArgs e)
        {
            AppInfo.MainWindow.WindowsBlurEffect(false);
            DialogResult = true;
        }

        private void noButton_Click(object sender, System.EventArgs e)
        {
            AppInfo.MainWindow.WindowsBlurEffect(false);
            DialogResult = false;
        }
    }
}
