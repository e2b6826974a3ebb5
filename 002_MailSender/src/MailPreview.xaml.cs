/*
 * Drives the wizard page that previews how the attached photos will be mailed. On forward entry,
 * OnEnter resets the display and sets AllowedAttachmentSize to the smallest provider limit among
 * the sending account and the recipients not in edit mode. It then starts a background worker that
 * runs each image attachment through ModifyImageAttachment at the current quality step.
 * ChangedNumberOfMails packs the attachment sizes into a mail count, shows it, and hides the Next
 * button when there is nothing to send. CanLeavePage then holds forward navigation until oversized
 * photos, a missing attachment or a high mail count have been dealt with in dialogs.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Win32;
using MailSender.Classes;
using MailSender.Interfaces;
using System.Media;

using System.Collections.ObjectModel;

using MailSender.Classes.EmailProvider;

using Common;
using Common.Classes;
using Common.Logging.Classes;
using Common.Logging.Interfaces;


using Ash_Lang2.Interop;
using System.Windows.Threading;


namespace MailSender
{
    /// <summary>
    /// Interaction logic for MailPreview.xaml
    /// </summary>
    public partial class MailPreview : UserControl, IWizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// One instance serves every image in a run, and it is called from the worker thread, not
        /// the UI thread.
        /// </summary>
        private ModifyImageAttachment modifyImage = new ModifyImageAttachment();
        /// <summary>
        /// Used after a successful modification run to refresh the message size label.
        /// </summary>
        private Update update = new Update();

        /// <summary>
        /// The warning dialog appears only above this count, so 10 mails pass without it and 11
        /// mails raise it.
        /// </summary>
        private int warnValue = 10;

        /// <summary>
        /// Holds the current modification run. It is replaced on each ImagesModify call and set to
        /// null once a run completes without cancellation.
        /// </summary>
        private AshBackgroundWorker modifyWorker;

        /// <summary>
        /// The subscriptions are to application-wide events, which fire whichever wizard page is
        /// showing, so both handlers first check that this page is current.
        /// </summary>
        public MailPreview()
        {
            InitializeComponent();
            AppInfo.MainWindow.HelpWindowShow += new MainWindow.HelpWindowShowHandler(MainWindow_HelpWindowShow);
            App.AddNewAttachment += new App.AddNewAttachmentHandler(App_AddNewAttachment);
        }

        /// <summary>
        /// While an attachment is still being processed, the quality control is locked so the
        /// quality step cannot change mid-run. It is unlocked when processing ends.
        /// </summary>
        void App_AddNewAttachment(bool inProcessing, Visibility visibility)
        {
            if (AppInfo.Wizard.CurrentPage is MailPreview)
            {
                if (inProcessing)
                {
                    qualityDimLevel.IsEnabled = false;
                }
                else
                {
                    qualityDimLevel.IsEnabled = true;
                }
            }
        }
        
        /// <summary>
        /// Shows two help bubbles anchored on the quality control, or closes help when it is
        /// hidden. CleanHelpWindow runs first so bubbles from an earlier request do not pile up.
        /// </summary>
        void MainWindow_HelpWindowShow(bool isShow)
        {
            // if current Page mailPreview
            if (AppInfo.Wizard.CurrentPage is MailPreview)
            {
                if (isShow)
                {
                    ShowHelpManager.CleanHelpWindow();
                    ShowHelpManager.ShowWindows.Add(new HelpWindow(qualityDimLevel, HelpPlacements.HelpPlacement.Top,
                            Lang._("mailsender.help.mailPreview.lowQuality", "The photos are reduced and highly compressed."), 0, 5, 0));

                    ShowHelpManager.ShowWindows.Add(new HelpWindow(qualityDimLevel, HelpPlacements.HelpPlacement.Right,
                            Lang._("mailsender.help.mailPreview.highQuality", "The photos are uncompressed."), 100, -5, 0));


                    ShowHelpManager.ShowHelp();
                }
                else
                {
                    ShowHelpManager.AbortHelp();
                }
            }
        }
        

        /// <summary>
        /// Recomputes the mail count from the temporary file sizes and redraws the count label and
        /// image only when the count changed or is zero.
        /// </summary>
        public void ChangedNumberOfMails(long imageSize)
        {
            // Berechne mailAnzahl
            int mailCount = 0;
            if (AppInfo.Mail.Attachments.Count > 0)
            {
                // Counted as MailSendHelper fills the mails: in list order, a photo that would take
                // the current mail past the allowed size starts the next one. With 10 MB allowed,
                // photos of 6, 6 and 6 MB give 3 mails, and 5, 5, 5 and 5 MB give 2.
                long mailSize = 0;
                mailCount = 1;
                foreach (IAttachment attachment in AppInfo.Mail.Attachments)
                {
                    long size = attachment.FileSizeOfTemp;
                    if (mailSize > 0 && mailSize + size > AppInfo.Mail.AllowedAttachmentSize)
                    {
                        mailCount++;
                        mailSize = 0;
                    }
                    mailSize += size;
                }
            }

            // only if neue mailCount different to oldMailCount
            if ((mailCount != AppInfo.Mail.NumberOfMails) || (mailCount == 0))
            {
                // Zero always gets past the check above, so the empty state is redrawn every time.
                // Because mailPreviewDefault sets NumberOfMails to 0 on entry, the first nonzero
                // count after entering always differs and is drawn.
                AppInfo.Mail.NumberOfMails = mailCount;

                Style s;
                // Counts 1 to 5 each get their own text, and any count from 6 up shows "More
                // mails". Count 1 uses the OneMail style, every higher count shares MultiMail, and
                // a style missing from the resources leaves the image's current style in place.
                switch (mailCount)
                {
                    case 0:
                        numberOfMails.Content = Lang._to("mailsender.mailPreview.noneAttachment", "None Attachment", numberOfMails, Label.ContentProperty);
                        s = (Style)Application.Current.Resources["MailSender.Warning"];
                        if (s != null) numberImage.Style = s;
                        break;
               
                    case 1:
                        numberOfMails.Content = Lang._to("mailsender.mailPreview.oneMail", "One mail", numberOfMails, Label.ContentProperty);
                        s = (Style)Application.Current.Resources["MailSender.MailPreview.OneMail"];
                        if (s != null) numberImage.Style = s;
                        break;
               
                    case 2:
                        numberOfMails.Content = Lang._to("mailsender.mailPreview.twoMail", "Two mails", numberOfMails, Label.ContentProperty);
                        s = (Style)Application.Current.Resources["MailSender.MailPreview.MultiMail"];
                        if (s != null) numberImage.Style = s;
                        break;
               
                    case 3:
                        numberOfMails.Content = Lang._to("mailsender.mailPreview.threeMail", "Three mails", numberOfMails, Label.ContentProperty);
                        s = (Style)Application.Current.Resources["MailSender.MailPreview.MultiMail"];
                        if (s != null) numberImage.Style = s;
                        break;
                     
                    case 4:
                        numberOfMails.Content = Lang._to("mailsender.mailPreview.fourMail", "Four mails", numberOfMails, Label.ContentProperty);
                        s = (Style)Application.Current.Resources["MailSender.MailPreview.MultiMail"];
                        if (s != null) numberImage.Style = s;
                        break;
                        

                    case 5:
                        numberOfMails.Content = Lang._to("mailsender.mailPreview.fiveMail", "Five mails", numberOfMails, Label.ContentProperty);
                        s = (Style)Application.Current.Resources["MailSender.MailPreview.MultiMail"];
                        if (s != null) numberImage.Style = s;
                        break;
                        
                    default:
                        numberOfMails.Content = Lang._to("mailsender.mailPreview.moreMails", "More mails", numberOfMails, Label.ContentProperty);
                        s = (Style)Application.Current.Resources["MailSender.MailPreview.MultiMail"];
                        if (s != null) numberImage.Style = s;
                        break;
                }

                // if mailCount zero, button for next disable
                canModified(mailCount);
            }  
        }

        /// <summary>
        /// Ties the page's controls to whether anything can be sent: zero mails disable the quality
        /// control and hide Next, any other count enables and shows them. Each property is written
        /// only when it differs from the target value.
        /// </summary>
        private void canModified(int mailCount)
        {
            if (mailCount == 0)
            {
                // disable quality control
                if (qualityDimLevel.IsEnabled)
                    qualityDimLevel.IsEnabled = false;

                // disable Button for next
                if (AppInfo.MainWindow.naviControl.NextVisibility != Visibility.Hidden)
                  AppInfo.MainWindow.naviControl.NextVisibility = Visibility.Hidden;
 
            }
            else
            {
                // enabled quality control
                if (!qualityDimLevel.IsEnabled)
                    qualityDimLevel.IsEnabled = true;

                // enable Button for next
                if (AppInfo.MainWindow.naviControl.NextVisibility != Visibility.Visible)
                    AppInfo.MainWindow.naviControl.NextVisibility = Visibility.Visible;
            }
            
        }

        /// <summary>
        /// Starts a fresh background run over all attachments. A run already in progress is asked
        /// to cancel; it stops at its next check, its completion reports Cancelled, and its handler
        /// then does nothing.
        /// </summary>
        public void ImagesModify()
        {
            if (modifyWorker != null)
                modifyWorker.CancelAsync();

            // Cleared before the new run, so the oversize check on completion does not count
            // entries left from an earlier run.
            AppInfo.Mail.LargeAttachments.Clear();

            modifyWorker = new AshBackgroundWorker();
            modifyWorker.DoWork += new DoWorkEventHandler(modifyWorker_DoWork);
            modifyWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(modifyWorker_RunWorkerCompleted);
            modifyWorker.WorkerSupportsCancellation = true;

            // Called with true before the run starts and with false from the completion handler of
            // a run that was not cancelled.
            AppInfo.MainWindow.UpdatePicViewList(true, Visibility.Hidden);

            // The live Attachments collection is passed as the argument and walked on the worker
            // thread.
            modifyWorker.RunWorkerAsync(AppInfo.Mail.Attachments);
        }

        /// <summary>
        /// Runs on completion. Only an uncancelled run refreshes the list and size label, shows the
        /// oversize dialog when LargeAttachments is not empty, and releases the worker reference.
        /// </summary>
        void modifyWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                AppInfo.MainWindow.UpdatePicViewList(false, Visibility.Hidden);
                update.UpdateMessageSizeLabel();

                // if large Images exist
                if (AppInfo.Mail.LargeAttachments.Count > 0)
                {
                    PhotoOversizeDialog oversizeDialog = new PhotoOversizeDialog();
                    oversizeDialog.ShowModal(AppInfo.MainWindow);
                }

                modifyWorker = null;
            }
        }

        /// <summary>
        /// Cancellation is checked before the loop, before each image is modified, and after each
        /// attachment, so a cancel takes effect within one attachment.
        /// </summary>
        void modifyWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            e.Result = true;

            e.Cancel = worker.CancellationPending;
            if (e.Cancel) return;

            int index = 0;
            foreach (IAttachment attach in (ObservableCollection<IAttachment>)e.Argument)
            {
                // Progress is sent through a synchronous Invoke at Send priority, and index is
                // incremented inside the lambda. Each call waits for the UI thread, so three
                // attachments report (0,3), (1,3) and (2,3) in that order.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new System.Action(() =>
                    {
                        App.SendProgress(index++, AppInfo.Mail.Attachments.Count);
                    }));

                // Non-image attachments still advance the progress count but are not modified.
                if (attach is ImageAttachment)
                {
                    e.Cancel = worker.CancellationPending;
                    if (e.Cancel) break;
                    modifyImage.ImagesModify((ImageAttachment)attach, AppInfo.Mail.QualityStep);
                }

                e.Cancel = worker.CancellationPending;
                if (e.Cancel) break;
            }
        }

        /// <summary>
        /// Returns the smallest attachment size limit among the recipients not in edit mode and the
        /// current account. For example, recipients with 25 MB and 10 MB limits and an account with
        /// 20 MB give 10 MB.
        /// </summary>
        private long leastCommonDenominator()
        {
            long minSize = 0;
            bool isFirst = true;
            long size;
            
            foreach (RecipientControl item in AppInfo.Mail.Recipients)
            {
                // Recipients still being edited are left out of the minimum.
                if (!item.IsEditMode)
                {
                    try
                    {
                        size = 0;
                        // A recipient whose mailto URI or provider lookup throws is logged and
                        // skipped, so it neither sets nor lowers the minimum.
                        size = ServerFactory.AttachmentSizeOfProvider(new Uri("mailto:" + item.Contact.Address));

                        // The first recipient that yields a size seeds the minimum; every later
                        // one can only lower it.
                        if (isFirst)
                        {
                            minSize = size;
                            isFirst = false;
                        }

                        if (minSize > size)
                        {
                            minSize = size;
                        }
                    }
                    catch (UriFormatException ex)
                    {
                        log.Info("Exception in contact uri: " + item.Contact.Address);
                        log.Exception(ex);
                    }
                    catch (Exception ex)
                    {
                        log.Exception(ex);
                    }
                }
            }

            long accountSize = 0;

            try
            {
                accountSize = ServerFactory.AttachmentSizeOfProvider(new Uri("mailto:" + AppInfo.Mail.CurrentAccount.Address));

                // The account size lowers the minimum, and is the minimum when no recipient gave a
                // size.
                if (isFirst || minSize > accountSize) minSize = accountSize;

            }
            catch (UriFormatException ex)
            {
                log.Info("Exception in current account uri: " + AppInfo.Mail.CurrentAccount.Address);
                log.Exception(ex);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

            // A 0 result, whether from a provider reporting 0 or an account address that throws,
            // becomes DefaultSize.
            if (minSize == 0) minSize = AppInfo.Mail.DefaultSize;
                      
            return minSize;
        }

        /// <summary>
        /// Resets the preview labels and the stored mail count before a new entry recomputes them.
        /// </summary>
        private void mailPreviewDefault()
        {
            numberOfMails.Content = "...";
            
            modifiedSize.Content = Utils.GenerateSizeUnitString(0);

            AppInfo.Mail.NumberOfMails = 0;

            numberImage.Style = null;
        }

        #region IWizardPage members

        /// <summary>
        /// Going back is always allowed. Going forward needs a current account and then passes
        /// three checks in order: oversized photos, at least one attachment, and a mail count
        /// within warnValue.
        /// </summary>
        public bool CanLeavePage(bool nextPage)   
        {
            if (nextPage)
            {
                if (AppInfo.Mail.CurrentAccount != null)
                {
                    if (AppInfo.Mail.LargeAttachments.Count > 0)
                    {
                        PhotoOversizeDialog oversizeDialog = new PhotoOversizeDialog();
                        // PhotoOversizeDialog sets DialogResult true only when its list of
                        // oversized photos becomes empty while it is active; its OK button sets
                        // false, which keeps the user on this page.
                        if (!oversizeDialog.ShowModal(AppInfo.MainWindow)) return false;
                    }
                    
                    if (AppInfo.Mail.Attachments.Count == 0)
                    {
                        string title = Lang._("mailsender.dialog.titleNoneAttachment", "None attachment");
                        string message = Lang._("mailsender.dialog.messageNoneAttachment", "Please add photos");
                        Dialog d = new Dialog(title, message, true);
                        d.ShowModal(AppInfo.MainWindow);
                        return false;                        
                    }


                    // For example, with warnValue 10, a count of 11 opens the warning, and
                    // declining it keeps the user on this page.
                    if (AppInfo.Mail.NumberOfMails > warnValue)
                    {
                        SendMailWarningDialog sendMailWarningDialog =
                            new SendMailWarningDialog(warnValue);
                        if (!sendMailWarningDialog.ShowModal(AppInfo.MainWindow)) return false;
                    }
                }
                else
                {
                    return false;
                }             
            }
            return true;
        }

        public string HelpTopic
        {
            get { return Constants.HelpTopic_MailPreview; }
        }

        public IWizardPage Next { get; set; }

        /// <summary>
        /// Only forward entry rebuilds the preview; returning from a later page leaves the current
        /// state as it is.
        /// </summary>
        public void OnEnter(bool nextPage)
        {
            if (nextPage)
            {
                log.Info("Recipient count: " + AppInfo.Mail.Recipients.Count);

                AppInfo.Wizard.HideNavigationControl(false);
                AppInfo.Wizard.HideTitle(false);

                // Create MessagePreview
                mailPreviewDefault();

                // Must be set before ImagesModify and ChangedNumberOfMails, which both use it;
                // ChangedNumberOfMails fills the mails up to it.
                AppInfo.Mail.AllowedAttachmentSize = leastCommonDenominator();
                // When there are no attachments, the worker is not started and the mail count is
                // set directly below, which shows the empty state and hides Next.
                bool attachmentExist = (AppInfo.Mail.Attachments.Count > 0) ? true : false;
                if (attachmentExist)
                {
                    ImagesModify();
                }

                long imageSize = AppInfo.Mail.ModifiedImageSizes();
                modifiedSize.Content = Utils.GenerateSizeUnitString(imageSize);

                // One formatted size string is split into the number label and the unit label by
                // sizeContent and sizeUnit.
                string sizeString = Utils.GenerateSizeUnitString(AppInfo.Mail.AllowedAttachmentSize);
                allowedSize.Content = sizeContent(sizeString);
                allowedSizeUnit.Content = sizeUnit(sizeString);
                
                SetOriginalSizeContent();

                if (!attachmentExist) // attachmentExist i.e. ImagesModify was executed
                    ChangedNumberOfMails(imageSize);

            }
        }

        /// <summary>
        /// Refreshes the original-size labels from the unmodified image sizes, using the same
        /// number and unit split as the allowed size.
        /// </summary>
        public void SetOriginalSizeContent()
        {
            string sizeString = Utils.GenerateSizeUnitString(AppInfo.Mail.OrignialImageSizes());
            originalSize.Content = sizeContent(sizeString);
            originalSizeUnit.Content = sizeUnit(sizeString);
        }

        private string sizeContent(string sizeUnitString)
        {
            // Expects GenerateSizeUnitString's two spaces before the unit. Substring(0, pos - 1)
            // also cuts the first of them, so "1.5  MB" gives "1.5"; a string with no space would
            // throw.
            int pos = sizeUnitString.LastIndexOf(" ");
            string ret = sizeUnitString.Substring(0, pos - 1);
            
            return ret;
        }

        /// <summary>
        /// Keeps everything from the last space onward, leading space included, so "1.5  MB" gives
        /// " MB".
        /// </summary>
        private string sizeUnit(string sizeUnitString)
        {
            int pos = sizeUnitString.LastIndexOf(" ");
            string ret = sizeUnitString.Substring(pos);

            return ret;
        }

        public void OnEntered(bool nextPage) { }

        public void OnLeave(bool nextPage) { }

        public IWizardPage Prev { get; set; }

       #endregion IWizardPage members
    }
}
