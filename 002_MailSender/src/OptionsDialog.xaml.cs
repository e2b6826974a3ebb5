/*
 * Dialog for editing the mail signature. A working copy is taken from AppInfo.Mail.Signature when
 * the dialog is created and kept in step with the text box. Apply writes it to AppInfo and the
 * registry, while Cancel discards it. Both buttons remove the main window's blur and close the
 * dialog through DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common;
using MailSender.Classes;

namespace MailSender
{
    /// <summary>
    /// Interaction logic for OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog : ChromelessWindow
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this snapshots the signature at
        /// the moment the dialog is created.
        /// </summary>
        private string signature = AppInfo.Mail.Signature;

        public OptionsDialog()
        {
            InitializeComponent();
            this.Init(); // Required for chromeless window styles etc.
            this.Resizable = false;
            this.Moveable = false;
            this.CenterOnParent(AppInfo.MainWindow); // Override the default start-up location to be CenterOnParent
            AppInfo.MainWindow.WindowsBlurEffect(true);
            this.init();
        }

        private void init()
        {
            this.signatureText.TextChanged += new TextChangedEventHandler(this.signatureText_TextChanged);
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            this.applyButton.Click += new EventHandler(this.applyButton_Click);
            // Set after the handler is wired, so the resulting TextChanged writes the same value
            // back into the working copy.
            this.signatureText.Text = this.signature;
        }

        private void signatureText_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.signature = this.signatureText.Text;
        }

        private void help_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clears any earlier help window before showing a new one.
            ShowHelpManager.CleanHelpWindow();
            ShowHelpManager.ShowHelp();
        }

        private void opacity_MouseLeave(object sender, MouseEventArgs e)
        {
            Image editImage = sender as Image;
            editImage.Opacity = 0.5;
            // Leaving the help icon also aborts any pending help display.
            ShowHelpManager.AbortHelp();
        }

        private void opacity_MouseEnter(object sender, MouseEventArgs e)
        {
            Image editImage = sender as Image;
            editImage.Opacity = 1;
        }

        private void applyButton_Click(object sender, EventArgs e)
        {
            // Updates the in-memory signature first, then persists it, then removes the blur;
            // setting DialogResult to true closes the dialog.
            AppInfo.Mail.Signature = this.signature;
            RegistryManager.SetSignature(this.signature);
            AppInfo.MainWindow.WindowsBlurEffect(false);
            this.DialogResult = true;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            AppInfo.MainWindow.WindowsBlurEffect(false);
            // Cancelling leaves AppInfo.Mail.Signature and the registry unchanged.
            this.DialogResult = false;
        }
    }
}
