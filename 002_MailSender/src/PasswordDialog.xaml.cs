/*
 * Shows a modal password prompt for the current account over the main window, which is blurred
 * while it is open. The constructor turns the blur on, and each of the two buttons turns it off
 * and sets DialogResult. The caller then reads Password, which stays empty after an abort, and
 * PasswordSaved, which mirrors the save checkbox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

using Ash_Lang2.Interop;

namespace MailSender
{
    public partial class PasswordDialog : ChromelessWindow
    {
        private string password = "";
        private bool passwordSaved = false;

        public PasswordDialog()
        {
            InitializeComponent();

            base.Init();

            base.Moveable = false;
            base.Resizable = false;
            
            // The blur is removed again in both button handlers.
            AppInfo.MainWindow.WindowsBlurEffect(true);

            // if mainWindow maximized, movt this window on top
            if (AppInfo.MainWindow.WindowState == WindowState.Maximized) this.Topmost = true;
                        
            init();            
            this.Loaded += new RoutedEventHandler(PasswordDialog_Loaded);
        }

        public void SetExtraMessage(string message)
        {
            extraMessage.Content = message;
            extraMessage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Focus, centering and the address binding run on Loaded, once the window exists.
        /// </summary>
        void PasswordDialog_Loaded(object sender, RoutedEventArgs e)
        {
            passwordEnter.Focus();

            base.CenterOnParent(AppInfo.MainWindow);    

            // Address for account
            address.DataContext = AppInfo.Mail.CurrentAccount;
        }

        private void init() 
        {
            abortWindow.Click += new EventHandler(abortWindow_Click);
            applyPassword.Click += new EventHandler(applyPassword_Click);
            savePassword.Click += new RoutedEventHandler(savePassword_Click);
        }

        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate state counts as not saved.
        /// </summary>
        void savePassword_Click(object sender, RoutedEventArgs e)
        {
            if (savePassword.IsChecked == true)
            {
                passwordSaved = true;
            }
            else
            {
                passwordSaved = false;
            }
        }
        
        void applyPassword_Click(object sender, EventArgs e) 
        {
            // The entered text is copied only here, so an aborted dialog leaves Password as the
            // empty string.
            password = passwordEnter.Password;
            AppInfo.MainWindow.WindowsBlurEffect(false);            
            this.Topmost = false;
            DialogResult = true;
        }
        
        void abortWindow_Click(object sender, EventArgs e)
        {
            AppInfo.MainWindow.WindowsBlurEffect(false);

            this.Topmost = false;
            DialogResult = false;
        }

        public string Password
        {
            get { return password; }
        }

        public bool PasswordSaved
        {
            get { return passwordSaved; }
        }       
    }
}
