/*
 * Shows the mail's photo attachments in a list box and reacts to app-wide events about adding
 * them. Dropped files are narrowed by FileListManager and passed to App.setNewArgs, while the big
 * add button goes through ListBoxItemManager. App.AddNewAttachment and App.ProgressProcessing then
 * drive a progress control and the storyboards that show or hide the first-add placeholder. Main
 * window events shrink or enlarge the list as the wizard appears or hides, and show help for the
 * list. The scroll bar found on Loaded is stored for ScrollBarMargin, so that method needs Loaded
 * to have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using MailSender.Classes;
using System.Security.Authentication;
using System.ComponentModel;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Ash_Lang2.Interop;

namespace MailSender
{
    public partial class PictureViewControl : System.Windows.Controls.UserControl
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private MailSender.Classes.ListBoxItemManager listManager = new Classes.ListBoxItemManager();
        /// <summary>
        /// The last processing state received from App.AddNewAttachment; repeated events with the
        /// same state are ignored.
        /// </summary>
        private bool inProcessing = false;

        System.Windows.Controls.Primitives.ScrollBar bar = null;
        ScrollViewer scrollView = null;

        public PictureViewControl()
        {
            InitializeComponent();
            addPhotoBigButton.Click += new EventHandler(addPhotoBigButton_Click);

            init();
        }

        private void init() {
            // Binds to the shared attachment collection whose Count the placeholder and navigation
            // logic check.
            pictureViewListBox.ItemsSource = AppInfo.Mail.Attachments;
            pictureViewListBox.AllowDrop = true;

            Drop += new DragEventHandler(PictureViewControl_Drop);

            firstAdd.AllowDrop = true;
            App.AddNewAttachment += new App.AddNewAttachmentHandler(App_AddNewAttachment);
            App.ProgressProcessing += new App.ProgressProcessingHandler(App_ProgressProcessing);

            // The main window events are wired only at run time, not while the control is shown in
            // the XAML designer.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                AppInfo.MainWindow.IsWizardVisible += new MainWindow.WizardVisibilityHandler(MainWindow_IsWizardVisible);
                AppInfo.MainWindow.HelpWindowShow += new MainWindow.HelpWindowShowHandler(MainWindow_HelpWindowShow);
            }

            Loaded += new RoutedEventHandler(PictureViewControl_Loaded);
        }

        /// <summary>
        /// Mirrors the reported progress into the processing control and returns true in every
        /// case.
        /// </summary>
        public bool App_ProgressProcessing(int current, int max)
        {
            processingControl.ProgressValue = current;
            processingControl.ProgressMaximum = max;
            return true;
        }

        void MainWindow_HelpWindowShow(bool isShow)
        {
            // Help is shown only while the mail settings page is current and the wizard is not
            // shown.
            if (AppInfo.Wizard.CurrentPage is MailSettings && !AppInfo.IsWizardShown)
            {
                if (isShow)
                {
                    Common.ShowHelpManager.CleanHelpWindow();
                    Common.ShowHelpManager.ShowWindows.Add(new Common.HelpWindow(pictureViewListBox, Common.HelpPlacements.HelpPlacement.Top, Lang._("mailsender.help.pictureViewControl", "Here all added Photos are displayed.\nYou can delete each photo separately.")));
                    Common.ShowHelpManager.ShowHelp();
                }
                else
                {
                    Common.ShowHelpManager.AbortHelp();
                }
            }
        }

        public void ListBoxAllowedDrop(bool isAllowed)
        {
            if (pictureViewListBox.AllowDrop != isAllowed)
            {
                pictureViewListBox.AllowDrop = isAllowed;
            }
        }

        void PictureViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Relies on the list box template naming its ScrollViewer "scrollView" and on that
            // viewer's template naming its vertical bar PART_VerticalScrollBar; a missing part
            // gives null from the as cast.
            scrollView = pictureViewListBox.Template.FindName("scrollView", pictureViewListBox) as ScrollViewer;
            bar = scrollView.Template.FindName("PART_VerticalScrollBar", scrollView) as System.Windows.Controls.Primitives.ScrollBar;
        }

        public void ScrollBarMargin(Thickness margin)
        {
            bar.Margin = margin;
        }

        public void VisibilityUpdateFirstAdd()
        {
            // For example, with 0 attachments the placeholder fades in; with 3 it collapses.
            if (AppInfo.Mail.Attachments.Count == 0)
            {
                BeginStoryboard(Resources["firstAddVisible"] as Storyboard);
            }
            else
            {
                BeginStoryboard(Resources["firstAddCollapsed"] as Storyboard);
            }
        }

        void MainWindow_IsWizardVisible(bool isWizardVisible)
        {
            if (!isWizardVisible)
            {
                // When the wizard hides and no photos are attached, the big add button is shown
                // again before the list grows back. The list's whole area takes drops again.
                pictureViewListBox.Background = System.Windows.Media.Brushes.Transparent;
                if (AppInfo.Mail.Attachments.Count == 0)
                {
                    BeginStoryboard(Resources["firstAddVisible"] as Storyboard);
                }
                Panel panel = Common.Util.GetItemsControlPanel(pictureViewListBox);
                panel.BeginStoryboard(Resources["ListBig"] as Storyboard);

            }
            else
            {
                // Without a background only the tiles take hits, so the wizard page beside them
                // stays clickable.
                pictureViewListBox.Background = null;
                Panel panel2 = Common.Util.GetItemsControlPanel(pictureViewListBox);
                panel2.BeginStoryboard(Resources["ListSmall"] as Storyboard);
            }
        }

        private void PictureViewControl_Drop(object sender, DragEventArgs e)
        {
            // FileListManager narrows the dropped paths. Only a non-empty result is logged and
            // passed to App.setNewArgs, with true as the second argument.
            string[] FileList = (string[])(e.Data.GetData(DataFormats.FileDrop));
            FileListManager fM = new FileListManager(FileList);
            List<string> list = fM.Filelist();

            if (list.Count > 0)
            {
                log.Info("Add pictures via 'Drag&Drop'");
                App.setNewArgs(list.ToArray(), true);
            }
        }

        private void addPhotoBigButton_Click(object sender, EventArgs e)
        {
            listManager.AddFileToListBox();
        }

        private void App_AddNewAttachment(bool inProcessing, Visibility visibility)
        {
            // Reacts only to a change of state. For example, two true events in a row start
            // processing once, and the next false event stops it.
            if (this.inProcessing != inProcessing)
            {
                this.inProcessing = inProcessing;
                UpdateProcessing(inProcessing, visibility);
            }
        }

        public void UpdateProcessing(bool state, Visibility visibility)
        {
            // A placeholder that is not collapsed is hidden as soon as any update arrives.
            // Otherwise it comes back only when processing has ended and no attachments remain.
            if (firstAdd.Visibility != Visibility.Collapsed)
            {
                BeginStoryboard(Resources["firstAddCollapsed"] as Storyboard);
            }
            else if (AppInfo.Mail.Attachments.Count == 0 && !state)
            {
                BeginStoryboard(Resources["firstAddVisible"] as Storyboard);
            }


            if (!state)
            {
                processingControl.StopProcessing();
                BeginStoryboard(Resources["stopProcessing"] as Storyboard);

                // The Next button of the main navigation is shown after processing only if at
                // least one attachment was added.
                if (AppInfo.Mail.Attachments.Count > 0)
                {
                    AppInfo.MainWindow.naviControl.NextVisibility = Visibility.Visible;
                }
            }
            else
            {
                // Skips the start storyboard and the restart when the control is already
                // processing.
                if (!processingControl.isProcessing())
                {
                    BeginStoryboard(Resources["startProcessing"] as Storyboard);
                    processingControl.AbortProcessVisibility = visibility;
                    processingControl.StartProcessing();
                }
            }
        }
    }
}
