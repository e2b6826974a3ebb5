/*
 * Drives the wizard's Previous and Next buttons and the return to the start screen. firstSite
 * records whether the start screen is still shown. Crossing between the start screen and the
 * wizard goes through OnClickNavigation, and firstSite changes only when the host's handler
 * returns true. Other clicks move AppInfo.Wizard one page. BackToStart clears recipients, and
 * attachments unless sending was aborted, then returns to the start screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common;

namespace MailSender
{
    public partial class WizardNavigationControl : UserControl
    {

        /// <summary>
        /// Starts true and is reset to true whenever the host accepts a switch back to the start
        /// screen.
        /// </summary>
        private bool firstSite = true;

        public WizardNavigationControl()
        {
            InitializeComponent();

            this.nextButton.Click += new EventHandler(nextButton_Click);
            this.previousButton.Click += new EventHandler(previousButton_Click);
        }

        public Visibility NextVisibility
        {
            get
            {
                return this.nextButton.Visibility;
            }
            set
            {
                this.nextButton.Visibility = value;
            }
        }

        public Visibility PreviousVisibility
        {
            get
            {
                return this.previousButton.Visibility;
            }
            set
            {
                this.previousButton.Visibility = value;
            }
        }

        /// <summary>
        /// Write-only; enables or disables both buttons together.
        /// </summary>
        public bool NavigationIsEnabled
        {
            set
            {
                this.previousButton.IsEnabled = value;
                this.nextButton.IsEnabled = value;
            }
        }

        /// <summary>
        /// isWizardPage is true when moving from the start screen into the wizard and false when
        /// moving back; the return value says whether the host accepted the switch.
        /// </summary>
        public delegate bool OnClickNavigationHandler(bool isWizardPage);
        public event OnClickNavigationHandler OnClickNavigation;

        public delegate void BackToStartGuiHandler();
        public event BackToStartGuiHandler BackToStartGui;

        /// <summary>
        /// Calls the Event Back to Start Gui
        /// </summary>
        public void BackToStart()
        {
            // After an aborted send, the attachments are kept; otherwise the list and its
            // grey-shading worker are reset.
            if (!AppInfo.Mail.SendAbort)
            {
                AppInfo.MainWindow.AbortListItemsGreyShadesWorker();
                AppInfo.Mail.Attachments.Clear();
                AppInfo.MainWindow.AddPhotoVisibility(true);
            }
            AppInfo.Mail.Recipients.Clear();
            // BackToStartGui and OnClickNavigation are invoked directly, so both need subscribers
            // before BackToStart is called.
            BackToStartGui();
            this.NextVisibility = Visibility.Visible;
            if (OnClickNavigation(false))
            {
                firstSite = true;
            }

            // A password the user chose not to save is cleared when the mail flow is left.
            if (!AppInfo.Mail.CurrentAccount.IsPasswordSaved)
            {
                AppInfo.Mail.CurrentAccount.Password = "";
            }
            AppInfo.Mail.SendAbort = false;
            AppInfo.MainWindow.PictureListItemBW(false, 0);
            AppInfo.Wizard.NextPage();
        }

        private void previousButton_Click(object sender, EventArgs e)
        {
            // On a page with no Prev, Previous leaves the wizard for the start screen instead of
            // moving back a page.
            if (AppInfo.Wizard.CurrentPage.Prev == null)
            {
                if (OnClickNavigation(false))
                {
                    firstSite = true;
                }
            }
            else
            {
                AppInfo.Wizard.PreviousPage();
            }
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            // The first Next click only asks the host to enter the wizard; later clicks advance
            // the wizard pages.
            if (firstSite)
            {
                if (OnClickNavigation(true))
                {
                    firstSite = false;
                }
            }
            else
            {
                AppInfo.Wizard.NextPage();
            }
        }

    }
}
