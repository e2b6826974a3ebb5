/*
 * Small fixed dialog that shows the rejected recipient text it is given, blurs the main window and
 * centres over it; OK removes the blur, clears Topmost and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Common;

namespace MailSender
{
    public partial class RecipientWrongDialog : Common.ChromelessWindow
    {
        public RecipientWrongDialog(string editWord)
        {

            InitializeComponent();
            Init();
            this.Resizable = false;
            this.Moveable = false;
            ok.Click += ok_Click;
            wrongEmail.Content = editWord;
            AppInfo.MainWindow.WindowsBlurEffect(true);
            // Necessary if mainWindow is maximized
            if (AppInfo.MainWindow.WindowState == System.Windows.WindowState.Maximized)
            {
                this.Topmost = true;
            }
            this.CenterOnParent(AppInfo.MainWindow);
        }

        /// <summary>
        /// The blur is undone before closing so the main window looks normal again once this dialog
        /// is gone.
        /// </summary>
        private void ok_Click(object sender, EventArgs e)
        {
            AppInfo.MainWindow.WindowsBlurEffect(false);
            this.Topmost = false;
            this.Close();
        }
    }
}
