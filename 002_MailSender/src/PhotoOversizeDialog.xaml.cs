/*
 * Lists the attachments in LargeAttachments in a modal dialog over the blurred main window. It
 * closes with DialogResult true once that list becomes empty while the dialog is active, and with
 * false when OK is pressed. A help icon, dimmed to opacityValue until hovered, shows an
 * explanatory bubble when clicked. The title wording depends on whether exactly one photo is
 * listed.
 */
using System;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Specialized;

using Common;
using Common.Classes;
using Ash_Lang2.Interop;

namespace MailSender
{
    /// <summary>
    /// Interaction logic for PhotoOversizeDialog.xaml
    /// </summary>
    public partial class PhotoOversizeDialog : ChromelessWindow
    {
        /// <summary>
        /// Resting opacity of the help icon; hovering raises it to 1.0 and leaving restores this
        /// value.
        /// </summary>
        private double opacityValue = 0.5;

        public PhotoOversizeDialog()
        {
            InitializeComponent();
            
            base.Init();
            
            base.CenterOnParent(AppInfo.MainWindow);
            
            init();
        }

        private void init()
        {
            help.MouseUp += new MouseButtonEventHandler(help_MouseUp);
            help.MouseLeave += new System.Windows.Input.MouseEventHandler(opacity_MouseLeave);
            help.MouseEnter += new System.Windows.Input.MouseEventHandler(opacity_MouseEnter);
            
            // Turned off again in both closing paths, okButton_Click and the list-emptied handler.
            AppInfo.MainWindow.WindowsBlurEffect(true);
            
            okButton.Click += new EventHandler(okButton_Click);
            titleContent();
            
            // The list box binds the shared collection directly, so entries removed elsewhere
            // disappear from the dialog as well.
            oversizePicListBox.ItemsSource = AppInfo.Mail.LargeAttachments;
            // Detached again when the dialog closes, so a closed dialog is let go; the IsActive
            // check keeps an inactive dialog from setting DialogResult.
            AppInfo.Mail.LargeAttachments.CollectionChanged += new NotifyCollectionChangedEventHandler(LargeAttachments_CollectionChanged);
            this.Closed += (sender, e) => AppInfo.Mail.LargeAttachments.CollectionChanged -= new NotifyCollectionChangedEventHandler(LargeAttachments_CollectionChanged);

            this.help.Opacity = opacityValue;
        }

        private void opacity_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Image i = sender as Image;
            i.Opacity = opacityValue;
            // Leaving the icon also closes any help bubble it opened.
            ShowHelpManager.AbortHelp();
        }

        private void opacity_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Image i = sender as Image;
            i.Opacity = 1.0;
        }

        /// <summary>
        /// Clears earlier bubbles, then anchors one below the photo list.
        /// </summary>
        private void help_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowHelpManager.CleanHelpWindow();
            ShowHelpManager.ShowWindows.Add(new HelpWindow(this.oversizePicListBox, HelpPlacements.HelpPlacement.Bottom,
                Lang._("mailsender.help.oversizePicList", "All oversized photos cannot be sent via mail.\nYou can delete all oversized photos."),
            0, 0, 0));

            ShowHelpManager.ShowHelp();           
        }

        /// <summary>
        /// Exactly one photo gets the singular title; any other count, zero included, gets the
        /// plural.
        /// </summary>
        private void titleContent()
        {
            if (AppInfo.Mail.LargeAttachments.Count == 1)
            {
                titleLabel.Content = Lang._to("mailsender.dialog.photoOversized.isOversized", "The photo is oversized", titleLabel, Label.ContentProperty);
                underTitleLabel.Content = Lang._to("mailsender.dialog.photoOversized.modifiedOrDeleteSingle", 
                    "Please readjust the quality or remove any oversized images.", underTitleLabel, Label.ContentProperty);
            }
            else
            {
                titleLabel.Content = Lang._to("mailsender.dialog.photoOversized.areOversized", "The photos are oversized", titleLabel, Label.ContentProperty);
                underTitleLabel.Content = Lang._to("mailsender.dialog.photoOversized.modifiedOrDeleteMulti", 
                    "Please readjust the quality or remove any oversized images.", underTitleLabel, Label.ContentProperty);
            }
        }

        /// <summary>
        /// OK returns false, which CanLeavePage treats as refusing to leave the page.
        /// </summary>
        void okButton_Click(object sender, EventArgs e)
        {
            AppInfo.MainWindow.WindowsBlurEffect(false);
            DialogResult = false;
        }

        /// <summary>
        /// Any change to the collection is checked, but only the one that empties the list closes
        /// the dialog, with a true result.
        /// </summary>
        void LargeAttachments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.IsActive)
            {
                if (AppInfo.Mail.LargeAttachments.Count == 0)
                {
                    AppInfo.MainWindow.WindowsBlurEffect(false);
                    DialogResult = true;
                }
            }   
        }
    }
}
