/*
 * A titled message window with an OK button, centered on the main window. When withEffect is true,
 * the main window is blurred during construction and unblurred on OK. The flag is stored so both
 * steps match.
 */
using System.Windows;
using System;

namespace MailSender
{
    public partial class Dialog : Common.ChromelessWindow
    {
        bool withEffect;

        public Dialog(string title, string message, bool withEffect = true)
        {
            Hide();

            this.withEffect = withEffect;
            if (withEffect)
            {
                AppInfo.MainWindow.WindowsBlurEffect(true);
            }

            InitializeComponent();
            Init();
            Resizable = false;
            Moveable = false;

            ok.Click += new EventHandler(ok_Click);

            titleLabel.Content = title;
            messageLabel.Content = message;

            // Kept above a maximized main window; OK clears this before closing.
            if (AppInfo.MainWindow.WindowState == WindowState.Maximized)
                Topmost = true;

            CenterOnParent(AppInfo.MainWindow);
        }

        void ok_Click(object sender, EventArgs e)
        {
            if (withEffect)
            {
                AppInfo.MainWindow.WindowsBlurEffect(false);
            }
            Topmost = false;
            Close();
        }
    }
}
