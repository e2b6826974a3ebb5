/*
 * Shows a modal notice listing files that could not be read, taken from the shared
 * AppInfo.Mail.FailedFiles list; the main window is blurred while it is open.
 */
using System;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Ash_Inet;

namespace MailSender
{
    /// <summary>
    /// Interaction logic for FailedFilesDialog.xaml
    /// </summary>
    public partial class FailedFilesDialog : ChromelessWindow
    {
        public FailedFilesDialog()
        {
            InitializeComponent();
            Init();
            Moveable = false;
            Resizable = false;
            CenterOnParent(AppInfo.MainWindow);
            AppInfo.MainWindow.WindowsBlurEffect(true);
            fillTextbox();

            #region Button Events

            okButton.Click += new System.EventHandler(okButton_Click);

            #endregion
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            AppInfo.MainWindow.WindowsBlurEffect(false);
            // Clearing the shared list here means the next scan starts with no failures recorded.
            AppInfo.Mail.FailedFiles.Clear();
            DialogResult = false;
        }
        
        private void fillTextbox()
        {
            int count = 0;
            foreach (var file in AppInfo.Mail.FailedFiles)
            {
                // Shows the first five names; a sixth entry adds '(...)' and the remaining count,
                // so 8 failures give five names and a count of 3. With five or fewer entries no
                // count line is added.
                if (count < 5)
                {
                    failedFileTextbox.Text += file + "\n";
                    count++;
                }
                else
                {
                    String last = Lang._("mailsender.dialog.failedFiles.count", "and %COUNT% more files");
                    last = last.Replace("%COUNT%", (AppInfo.Mail.FailedFiles.Count - count).ToString());
                    failedFileTextbox.Text += "(...)\n" + last;
                    break;
                }
            }
        }
    }
}
