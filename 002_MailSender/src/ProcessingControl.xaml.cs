/*
 * Code-behind for a progress overlay. Callers set the progress bar's maximum and value, show or
 * hide the indicator with StartProcessing and StopProcessing, and may hide the abort button.
 * Clicking abort asks the application to stop the running add process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Common;

namespace MailSender
{
    public partial class ProcessingControl : UserControl
    {
        public ProcessingControl()
        {
            InitializeComponent();
            abortProcess.Click += abortProcess_Click;
        }

        public Visibility AbortProcessVisibility
        {
            set
            {
                this.abortProcess.Visibility = value;
            }
        }

        /// <summary>
        /// Delegates to App.AbortAddProcessing; the control itself keeps no abort state.
        /// </summary>
        void abortProcess_Click(object sender, EventArgs e)
        {
            App.AbortAddProcessing();
        }

        public int ProgressValue
        {
            set
            {
                this.progressProcess.Value = value;
            }
        }

        public int ProgressMaximum
        {
            set
            {
                this.progressProcess.Maximum = value;
            }
        }

        public void StopProcessing()
        {
            // Hidden keeps the indicator's layout space, and isProcessing then reports false.
            this.metroStyle.Visibility = Visibility.Hidden;
        }

        public Boolean isProcessing()
        {
            // Counts as processing only while the indicator is Visible, not while it is Hidden or
            // Collapsed.
            return this.metroStyle.Visibility == Visibility.Visible;
        }

        public void StartProcessing()
        {
            this.metroStyle.Visibility = Visibility.Visible;
        }
    }
}
