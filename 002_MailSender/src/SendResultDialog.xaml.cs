/*
 * Result dialog shown after a send. It blurs the main window and shows the given message and image
 * style. After a successful send without a full registration, it swaps the image for a purchase
 * prompt that opens a web target when clicked. However the dialog closes, the wizard returns to
 * its start and the blur is removed once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Common;
using Ash_Inet;

namespace MailSender
{
    public partial class SendResultDialog : Common.ChromelessWindow
    {
        /// <summary>
        /// Opacity of the purchase image while the pointer is off it and its text; hovering either
        /// raises it to 1.
        /// </summary>
        double opacityValue = 0.5;
        bool isOkClick = false;
       
        public SendResultDialog(string resultMessage, Style style, bool isSuccess)
        {
            InitializeComponent();
            Init();
            this.Moveable = false;
            this.Resizable = false;
            this.CenterOnParent(AppInfo.MainWindow);
            AppInfo.MainWindow.WindowsBlurEffect(true);
            
            this.okButton.Click += new EventHandler(okButton_Click);
            this.Closed += new EventHandler(SendResultDialog_Closed);
            sendResultImage.Style = style;
            resultLabel.Text = resultMessage;
            if (isSuccess)
            {
                // A return of 0 from the registration check is the only case that shows the
                // purchase grid, and an unsuccessful send never shows it.
                int isFullReg = Ash_Inet.Ash_Inet2.ainet_RegistrationManagerIsFullVersion();
                if (isFullReg == 0)
                {
                    sendResultImage.Visibility = Visibility.Hidden;
                    // Hide send result image due to the ribbon ad.
                    this.buyProductGrid.Visibility = Visibility.Visible;
                    // The %APPNAME% placeholder in the translated text is replaced with
                    // Codeman.ApplicationName.
                    string multilangText = Ash_Lang2.Interop.Lang.@_("mailsender.marketing.buyProduct", "Continue to use %APPNAME% indefinitely.\nBuy now and save");
                    buyProductText.Text = multilangText.Replace("%APPNAME%", Codeman.ApplicationName);
                    buyProductText.MouseEnter += new MouseEventHandler(buyProductText_MouseEnter);
                    buyProductText.MouseLeave += new MouseEventHandler(buyProductText_MouseLeave);
                    buyProductText.MouseUp += new MouseButtonEventHandler(buyProduct_MouseUp);
                    buyProductImage.MouseUp += new MouseButtonEventHandler(buyProduct_MouseUp);
                    buyProductImage.MouseEnter += new MouseEventHandler(opacity_MouseEnter);
                    buyProductImage.MouseLeave += new MouseEventHandler(opacity_MouseLeave);
                }
            }
        }
        #region marketing-ad
        private void buyProductText_MouseLeave(object sender, MouseEventArgs e)
        {
            buyProductImage.Opacity = opacityValue;
        }

        private void buyProductText_MouseEnter(object sender, MouseEventArgs e)
        {
            buyProductImage.Opacity = 1;
        }

        private void buyProduct_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AshInetManager.OpenWebTargetInBrowser2("buynow", "x-pos=sendsuccess");
        }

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

        #endregion marketing-ad

        #region Eventhandler
        /// <summary>
        /// Closed also fires after an OK click, because setting DialogResult closes the window.
        /// isOkClick is set before closeDialog runs, so this handler skips a second reset.
        /// </summary>
        private void SendResultDialog_Closed(object sender, EventArgs e)
        {
            if (!isOkClick)
            {
                closeDialog(false);
            }
        }

        void closeDialog(bool isClosByOk)
        {
            AppInfo.WizardNavigationControl.BackToStart();
            AppInfo.MainWindow.WindowsBlurEffect(false);
            // DialogResult is assigned only on OK, so ShowDialog returns true only in that case.
            if (isClosByOk) { this.DialogResult = true; }
        }
        
        void okButton_Click(object sender, EventArgs e)
        {
            isOkClick = true;
            closeDialog(true);
        }
        #endregion Eventhandler
    }
}
