/*
 * Code-behind for the main window: it wires the chrome buttons, the photo list controls and a
 * three-page wizard (settings, preview, send) into the shared AppInfo state, then applies the
 * saved size, the language, the mail signature and the tooltips. After the first render it offers
 * to send crash logs and calls the interop OnWindowShown, closing the window if that returns
 * false. Navigation clicks switch between the list view and the wizard, running storyboards and an
 * ImageAttachmentThread that resizes the items. VisibilityUpdate derives the panel states from
 * decisionVisible and the attachment count. A background worker swaps each preview between grey
 * and colour on the UI dispatcher, and each new pass cancels the previous one.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using System.Threading;
using Common;
using MailSender.Classes;
using Ash_Inet;
using System.Windows.Input;
using MailSender.Interop;
using MailSender.Interfaces;
using Ash_Lang2;
using Ash_Lang2.Interop;
using System.Runtime.InteropServices;
using LangID2.Interop;
using Ash_Inet2 = Ash_Inet.Ash_Inet2;

namespace MailSender {
    public partial class MainWindow :  ChromelessWindow {
        /// <summary>
        /// One logger for the class, shared by every instance.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Raised from naviControl_OnClickNavigation with true when the wizard is entered and false
        /// when the list view returns.
        /// </summary>
        public delegate void WizardVisibilityHandler(bool isWizardVisible);
        public event WizardVisibilityHandler IsWizardVisible;

        /// <summary>
        /// Raised with true when the pointer enters the help icon and false when it leaves.
        /// </summary>
        public delegate void HelpWindowShowHandler(bool isShow);
        public event HelpWindowShowHandler HelpWindowShow;

        /// <summary>
        /// Created on the first content render; its handle is the owner passed to the native
        /// problem-report sender.
        /// </summary>
        private WindowInteropHelper m_ashInetWindowInteropHelper;
        /// <summary>
        /// Handles the add-photo and add-folder button clicks that fill the picture list.
        /// </summary>
        private ListBoxItemManager listManager = new ListBoxItemManager();
        /// <summary>
        /// The grey-shade pass now running, or null once a pass finished normally or was cancelled
        /// while it was still held here.
        /// </summary>
        private AshBackgroundWorker listItemsGreyShadesWorker;
        /// <summary>
        /// True while the picture list view is shown and false while the wizard is shown; it is
        /// always the inverse of the last navigation flag.
        /// </summary>
        private bool decisionVisible = true;
        /// <summary>
        /// Last processing state reported through App.AddNewAttachment; only a change of this value
        /// triggers UI updates.
        /// </summary>
        private bool inProcessing = false;
        /// <summary>
        /// Read by the worker thread for every image, so it has to be set before the worker starts.
        /// </summary>
        private bool toBlackWhite = false;
        /// <summary>
        /// Current blur state, kept so that repeated calls with the same value do nothing.
        /// </summary>
        private bool windowsBlur = false;
        /// <summary>
        /// Guards OnWindowShown so it runs only once, even if ContentRendered fires again.
        /// </summary>
        private bool m_bShownHandled = false;
        /// <summary>
        /// Resting opacity of the hover images; hovering raises it to 1 and leaving restores this
        /// value.
        /// </summary>
        private double opacityValue = 0.5;
        private int sleepDuration;

        #region Initialize/Constructor

        /// <summary>
        /// Registers itself as AppInfo.MainWindow, builds the XAML, calls Init and then init (two
        /// separate methods), and hooks ContentRendered for the work that needs a rendered window.
        /// </summary>
        public MainWindow() {
            log.Info("Start - MainWindow");
            AppInfo.MainWindow = this;
            this.InitializeComponent();

            this.Init();
            this.Moveable = true;
            this.Resizable = true;

            ContentRendered += new EventHandler(MainWindow_ContentRendered);

            #region windows-size
            // The saved size is applied first and the minimums after it; WPF still enforces the
            // minimum, so a saved height of 500 is displayed as 600.
            this.Height = RegistryManager.GetApplicationHeight();
            this.Width = RegistryManager.GetApplicationWidth();

            this.MinHeight = 600;
            this.MinWidth = 973;
            #endregion

            init();
        }

        /// <summary>
        /// The work is queued with BeginInvoke so it runs after rendering finishes, when a window
        /// handle can be obtained for the native report dialog.
        /// </summary>
        private void MainWindow_ContentRendered(object sender, EventArgs e) {
            log.Info("ContentRendered");
            this.Title = Codeman.ApplicationName;
            this.Dispatcher.BeginInvoke(new Action(() => {
                m_ashInetWindowInteropHelper = new System.Windows.Interop.WindowInteropHelper(this);
                AshApplication ashApp = (AshApplication)App.Current;
                if (ashApp.HasCrashLogs()) {
                    string body = Ash_Lang2.Interop.Lang._("mailsender.crash.text", "=%APPNAME% crashed during the last session.\n\nPlease send a crash report to help us diagnose and fix this issue.\n\nSend the problem report now?");
                    // A leading "=" is stripped from the text. For example, the default
                    // "=%APPNAME% crashed…" becomes "%APPNAME% crashed…", and the placeholder is
                    // then replaced with the application name.
                    if (body.StartsWith("=")) body = body.Substring(1);
                    body = body.Replace("%APPNAME%", Codeman.ApplicationName);
                    if(System.Windows.MessageBox.Show(body, Lang._("mailsender.crash.caption", "Crash detected"), MessageBoxButton.YesNo, MessageBoxImage.Stop) == MessageBoxResult.Yes) {
                        // Files from any earlier report are cleared first, then every log and
                        // crash file is added, and the report is sent with this window's handle;
                        // EnsureHandle creates the handle if it does not exist yet.
                        Ash_Inet.Ash_Inet2.ainet_ProblemReportClearFiles();
                        string[] cats = ashApp.GetLogFileList_AllLogsAndAllCrashes();
                        foreach(string cat in cats) {
                            Ash_Inet.Ash_Inet2.ainet_ProblemReportAddFile(cat);
                        }
                        Ash_Inet.Ash_Inet2.ainet_ProblemReportSend(m_ashInetWindowInteropHelper.EnsureHandle());
                    }
                    // The old crash data is removed whether the user chose Yes or No, so
                    // HasCrashLogs will not raise the same prompt again.
                    ashApp.CleanupLastCrashes();
                }
                if (!m_bShownHandled) {
                    m_bShownHandled = true;
                    // A false result from the interop layer closes the main window straight away.
                    bool bOK = MailSender.Interop.MailSender.OnWindowShown(this);
                    if (!bOK)
                        this.Close();
                }
            }), null);
        }

        /// <summary>
        /// Subscribes the control events, builds and links the wizard pages, loads the mail
        /// providers, sets the language, starts the native GUI layer, and handles first-start
        /// registration, the signature and the tooltips.
        /// </summary>
        public void init() {
            log.Info("init()");
            // events
            mainClose.Click += new EventHandler(mainClose_Click);
            mainMax.Click += new EventHandler(MinMaxClick);
            mainMin.Click += new EventHandler(MinMaxClick);
            mainMinto.Click += new EventHandler(mainMinto_Click);
            addPhotoButton.Click += new EventHandler(addPhotoButton_Click);
            addFolderButton.Click += new EventHandler(addFolderButton_Click);
            deleteAllButton.Click += new EventHandler(deleteAllButton_Click);
            helpPopup.MouseEnter += new System.Windows.Input.MouseEventHandler(helpPopup_MouseEnter);
            helpPopup.MouseLeave += new System.Windows.Input.MouseEventHandler(helpPopup_MouseLeave);
            marketPlaceImage.MouseUp += new System.Windows.Input.MouseButtonEventHandler(marketPlaceImage_MouseUp);
            marketPlaceImage.MouseEnter += new MouseEventHandler(opacity_MouseEnter);
            marketPlaceImage.MouseLeave += new MouseEventHandler(opacity_MouseLeave);

            downloadImage.MouseUp += new MouseButtonEventHandler(downloadImage_MouseUp);
            downloadImage.MouseEnter += new MouseEventHandler(opacity_MouseEnter);
            downloadImage.MouseLeave += new MouseEventHandler(opacity_MouseLeave);

            naviControl.OnClickNavigation += new WizardNavigationControl.OnClickNavigationHandler(naviControl_OnClickNavigation);
            App.AddNewAttachment += new App.AddNewAttachmentHandler(App_AddNewAttachment);

            AppInfo.WizardNavigationControl = naviControl;
            // Both navigation arrows start hidden; VisibilityUpdate shows Next once attachments
            // exist, and entering the wizard shows Previous.
            AppInfo.WizardNavigationControl.PreviousVisibility = Visibility.Hidden;
            AppInfo.WizardNavigationControl.NextVisibility = Visibility.Hidden;

            // SendAbort is reset here; the grey-shade worker also treats it as a stop signal, and
            // closing the window sets it to true.
            AppInfo.Mail.SendAbort = false;
            IWizardPage settings = new MailSettings() as IWizardPage;
            IWizardPage preview = new MailPreview() as IWizardPage;
            IWizardPage send = new SendMailPage() as IWizardPage;

            AppInfo.Wizard = new Common.Wizard.DefaultWizard();

            // The pages form a ring: settings → preview → send → settings. Settings has no Prev,
            // so it is the only page without a way back.
            settings.Prev = null;
            settings.Next = preview;
            preview.Prev = settings;
            preview.Next = send;
            send.Prev = preview;
            send.Next = settings;
            // Only the preview page is placed in AppInfo.UpdateList.
            AppInfo.UpdateList.Add(preview);

            AppInfo.Wizard.CurrentPage = settings;
            AppInfo.Wizard.HideNavigationControl(false);
            AppInfo.Wizard.HideTitle(false);

            wizardControl.Content = AppInfo.Wizard;

            updateButtonEnable(true);

            AppInfo.Mail.LoadProviders();

            // Must run before Init_GUI, because Init_GUI reads the language that setLanguage
            // places in AshLangManager.CurrentLanguage.
            setLanguage();

            MailSender.Interop.MailSender.Init_GUI(Codeman.ApplicationName, Codeman.ProductNumber, Codeman.UpdateVersionShort, (int)Codeman.VersionState < 6, Codeman.WindowsRegistryKey, Ash_Lang2.AshLangManager.CurrentLanguage.FullID);

            myMenu.Init();

            VisibilityUpdate();

            // Extensions are registered unless the caption is already set and IsFirstStart returns
            // true; FirstStart(true) is then stored.
            if (!RegistryManager.IsRegistrationCaptionSet() || !RegistryManager.IsFirstStart()) {
                string caption = AppInfo.RegistrationCaption;
                MailSender.Classes.RegistrationManager.registerFileExtensions(caption);
                RegistryManager.FirstStart(true);
            }

            string signature = RegistryManager.GetSignature();
            // A null return means no signature is stored, so the localized default text is used
            // with %PROGRAMNAME% replaced by the application name.
            if (signature == null) {
                signature = Lang._("mailsender.send.sendMail", "%PROGRAMNAME%:\nEmail photo sharing made easy.\nGet your 40 day trial free of charge:\nClick here: https://www.vendor.example/photomailer").Replace("%PROGRAMNAME%", Codeman.ApplicationName);
            }
            AppInfo.Mail.Signature = signature;

            // The native call returns a wide-string pointer. It is copied into a managed string
            // first and only then freed with ainet_FreeWideString, so the copy never reads
            // released memory.
            IntPtr pMarketplaceTooltip = Ash_Inet2.ainet_GetMenuItemsTextByMenuID(22);      // kMenu_Main_Help_Marketplace 
            this.marketPlaceImage.ToolTip = Marshal.PtrToStringUni(pMarketplaceTooltip);
            Ash_Inet2.ainet_FreeWideString(pMarketplaceTooltip);

            IntPtr pDownloadTooltip = Ash_Inet2.ainet_GetMenuItemsTextByMenuID(21);         // kMenu_Main_Help_MoreDownloads 
            this.downloadImage.ToolTip = Marshal.PtrToStringUni(pDownloadTooltip);
            Ash_Inet2.ainet_FreeWideString(pDownloadTooltip);

            // The beta logo stays visible for every version state except Stable.
            if (Codeman.VersionState == Codeman.VersionStates.Stable) {
                this.BetaLogoImage.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Marketplace and Download

        /// <summary>
        /// Both images open a web target, each tagged with the same position parameter.
        /// </summary>
        private void downloadImage_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Ash_Inet.AshInetManager.OpenWebTargetInBrowser2("moredownloads", "x-pos=mainpage");
        }

        private void marketPlaceImage_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Ash_Inet.AshInetManager.OpenWebTargetInBrowser2("marketplace", "x-pos=mainpage");
        }

        /// <summary>
        /// VisibilityUpdate calls this with true when attachments exist, so these images show only
        /// while the list is empty.
        /// </summary>
        public void MarketingImages(bool isCollapsed) {
            if (isCollapsed) {
                this.marketPlaceImage.Visibility = Visibility.Collapsed;
                this.downloadImage.Visibility = Visibility.Collapsed;
            } else {
                this.marketPlaceImage.Visibility = Visibility.Visible;
                this.downloadImage.Visibility = Visibility.Visible;
            }
        }


        #endregion

        #region Helppopup Functions

        /// <summary>
        /// The sender is cast to Image, so only Image elements should be attached to these
        /// handlers.
        /// </summary>
        private void helpPopup_MouseLeave(object sender, MouseEventArgs e) {
            Image image = sender as Image;
            image.Opacity = this.opacityValue;

            this.HelpWindowShow(false);
        }

        private void helpPopup_MouseEnter(object sender, MouseEventArgs e) {
            Image image = sender as Image;
            image.Opacity = 1;

            this.HelpWindowShow(true);
        }

        private void opacity_MouseLeave(object sender, MouseEventArgs e) {
            Image image = sender as Image;
            image.Opacity = this.opacityValue;
        }

        private void opacity_MouseEnter(object sender, MouseEventArgs e) {
            Image image = sender as Image;
            image.Opacity = 1;
        }

        #endregion

        #region Navigation focus switching

        /// <summary>
        /// Passes the flag through to the picture list control.
        /// </summary>
        public void PictureListBoxAllowedDrop(bool isAllowed) {
            this.listContent.ListBoxAllowedDrop(isAllowed);
        }

        /// <summary>
        /// isWizardPage is true when the wizard is entered. Entering shrinks the items from
        /// NormalItemWidth to SmallItemWidth, passing 500 and ScaleDelete, and sets the scrollbar
        /// top margin to 25. Leaving grows them back, passing 500 and 1, turns dropping back on and
        /// sets the top margin to 65. The handler always returns true.
        /// </summary>
        private bool naviControl_OnClickNavigation(bool isWizardPage) {
            decisionVisible = !isWizardPage;
            AppInfo.IsWizardShown = isWizardPage;

            this.IsWizardVisible(isWizardPage);
            this.VisibilityUpdate();

            if (isWizardPage) {
                this.BeginStoryboard((Storyboard)this.Resources["WizardEnter"]);
                ImageAttachmentThread imageAttachmentThread = new ImageAttachmentThread(AppInfo.Mail.Attachments, AppInfo.NormalItemWidth, AppInfo.SmallItemWidth, 500, AppInfo.ScaleDelete);
                imageAttachmentThread.StartThread();

                listContent.ScrollBarMargin(new Thickness(0, 25, 28, 25));
                AppInfo.WizardNavigationControl.PreviousVisibility = Visibility.Visible;
            } else {
                this.BeginStoryboard((Storyboard)this.Resources["WizardLeave"]);
                ImageAttachmentThread imageAttachmentThread = new ImageAttachmentThread(AppInfo.Mail.Attachments, AppInfo.SmallItemWidth, AppInfo.NormalItemWidth, 500, 1);
                imageAttachmentThread.StartThread();

                if (AppInfo.WizardNavigationControl.PreviousVisibility != Visibility.Hidden) {
                    AppInfo.WizardNavigationControl.PreviousVisibility = Visibility.Hidden;
                }

                listContent.ListBoxAllowedDrop(true);
                listContent.ScrollBarMargin(new Thickness(0, 65, 28, 25));
            }

            return true;
        }

        /// <summary>
        /// Acts only when the processing flag changes. While processing, the add and delete buttons
        /// and the wizard navigation are disabled; when idle they are enabled again.
        /// </summary>
        private void App_AddNewAttachment(bool inProcessing, Visibility visibility) {
            if (this.inProcessing != inProcessing) {
                this.inProcessing = inProcessing;

                updateButtonEnable(!inProcessing);

                this.naviControl.NavigationIsEnabled = !inProcessing;

                // The delete-all panel is shown only in the list view and only when at least one
                // attachment exists.
                if (AppInfo.Mail.Attachments.Count > 0 && decisionVisible && this.deleteAllPanel.Visibility != Visibility.Visible) {
                    this.deleteAllPanel.Visibility = Visibility.Visible;
                }

                this.VisibilityUpdate();
            }
        }

        /// <summary>
        /// Unlike App_AddNewAttachment, this applies the state every time, and it forwards the
        /// visibility to the list control.
        /// </summary>
        public void UpdatePicViewList(bool state, Visibility visibility) {
            this.listContent.UpdateProcessing(state, visibility);

            updateButtonEnable(!state);

            this.naviControl.NavigationIsEnabled = !state;
        }

        private void updateButtonEnable(bool state) {
            this.addPhotoButton.IsEnabled = state;
            this.addFolderButton.IsEnabled = state;
            this.deleteAllButton.IsEnabled = state;
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the panel's layout space when it is not shown.
        /// </summary>
        public void AddPhotoVisibility(bool isVisible) {
            if (isVisible) {
                this.addPhotoPanel.Visibility = Visibility.Visible;
            } else {
                this.addPhotoPanel.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region Change PictureListBox Item Images to BW or Color

        /// <summary>
        /// Locks deletion while the previews are grey and unlocks it for colour, then replaces any
        /// running pass with a new one that uses these settings.
        /// </summary>
        public void PictureListItemBW(bool toBlackWhite, int sleepDuration) {
            this.toBlackWhite = toBlackWhite;
            this.sleepDuration = sleepDuration;

            foreach (ImageAttachment mailAttachment in AppInfo.Mail.Attachments) {
                if (toBlackWhite) {
                    mailAttachment.CanDelete = false;
                } else {
                    mailAttachment.CanDelete = true;
                }
            }

            // A pass still running is stopped, so only the newest one swaps the previews.
            this.AbortListItemsGreyShadesWorker();
            this.listItemsGreyShadesWorker = new AshBackgroundWorker();
            listItemsGreyShadesWorker.DoWork += new DoWorkEventHandler(listItemsGreyShadesWorker_DoWork);
            listItemsGreyShadesWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(listItemsGreyShadesWorker_RunWorkerCompleted);
            listItemsGreyShadesWorker.WorkerSupportsCancellation = true;
            listItemsGreyShadesWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Clears the field only for the run it still holds, so a newer pass started in the
        /// meantime is not lost.
        /// </summary>
        void listItemsGreyShadesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (!e.Cancelled && listItemsGreyShadesWorker == sender) {
                // On cancellation the field is cleared inside DoWork, so here it is cleared only
                // for a run that completed normally, and only while it still holds that run.
                listItemsGreyShadesWorker = null;
            }
        }

        /// <summary>
        /// Works on a snapshot array, so changes to the attachment list during the pass cannot
        /// break the loop. A set SendAbort ends the pass without flagging cancellation, so the
        /// completed handler clears the field.
        /// </summary>
        void listItemsGreyShadesWorker_DoWork(object sender, DoWorkEventArgs e) {
            AshBackgroundWorker worker = sender as AshBackgroundWorker;

            var attachments = AppInfo.Mail.Attachments.ToArray();
            foreach (ImageAttachment image in attachments) {
                if (AppInfo.Mail.SendAbort) {
                    return;
                }

                // Invoke is synchronous, so the preview has been swapped before cancellation is
                // checked; after CancelAsync at most one more image changes.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate {
                    if (toBlackWhite) {
                        image.Preview = image.BitmapImageGrey;
                    } else {
                        image.Preview = image.BitmapImageColor;
                    }
                }));

                if (worker.CancellationPending) {
                    // A newer pass may already be in the field; it is left there.
                    if (listItemsGreyShadesWorker == worker) {
                        listItemsGreyShadesWorker = null;
                    }

                    e.Cancel = true;
                    return;
                } else {
                    // Pauses after each image. For example, 10 images with a sleepDuration of 50
                    // take at least about 450 ms, since the last image also waits.
                    Thread.Sleep(sleepDuration);
                }
            }
        }

        #endregion

        #region WindowsBlurEffect

        /// <summary>
        /// Blurring disables moving, resizing and input and shows the overlay rectangle; unblurring
        /// restores all of these.
        /// </summary>
        public void WindowsBlurEffect(bool isBlur) {
            if (this.windowsBlur != isBlur) {
                this.windowsBlur = isBlur;
                if (isBlur) {
                    this.Moveable = false;
                    this.Resizable = false;
                    this.IsEnabled = false;
                    this.rectBlurEffect.Visibility = Visibility.Visible;
                    BlurEffect blurEffect = new BlurEffect();
                    blurEffect.Radius = 5;
                    this.Effect = blurEffect;
                } else {
                    this.Moveable = true;
                    this.Resizable = true;
                    this.IsEnabled = true;
                    this.rectBlurEffect.Visibility = Visibility.Hidden;
                    this.Effect = null;
                }
            }
        }

        /// <summary>
        /// Only requests cancellation. The worker stops after its current image and clears the
        /// field itself.
        /// </summary>
        public void AbortListItemsGreyShadesWorker() {
            if (listItemsGreyShadesWorker != null) {
                listItemsGreyShadesWorker.CancelAsync();
            }
        }

        #endregion

        #region Button - Delete All, Add photos, Add folder

        #region DeleteAll
        /// <summary>
        /// The running pass is cancelled before the lists are cleared. Because the worker works
        /// from its own snapshot, it would otherwise keep swapping previews of items that were
        /// removed.
        /// </summary>
        private void deleteAllButton_Click(object sender, EventArgs e) {
            this.AbortListItemsGreyShadesWorker();
            AppInfo.Mail.Attachments.Clear();
            AppInfo.Mail.FailedFiles.Clear();


            this.naviControl.NextVisibility = Visibility.Hidden;

            this.VisibilityUpdate();
        }
        #endregion



        #endregion

        #region Visibility Update Function

        /// <summary>
        /// In the list view, attachments show the delete-all panel and the Next arrow and collapse
        /// the marketing images; an empty list reverses these. In the wizard view, only the folder
        /// and delete-all panels are hidden, and Next and the marketing images are left unchanged.
        /// </summary>
        public void VisibilityUpdate() {
            bool exists_images = AppInfo.Mail.Attachments.Count > 0 ? true : false;

            if (decisionVisible) {
                this.folderPanel.Visibility = Visibility.Visible;
                if (exists_images) {
                    this.deleteAllPanel.Visibility = Visibility.Visible;
                    AppInfo.WizardNavigationControl.NextVisibility = Visibility.Visible;
                    AppInfo.MainWindow.MarketingImages(true);
                } else {
                    this.deleteAllPanel.Visibility = Visibility.Hidden;
                    AppInfo.WizardNavigationControl.NextVisibility = Visibility.Hidden;
                    AppInfo.MainWindow.MarketingImages(false);
                }

                this.listContent.VisibilityUpdateFirstAdd();
            } else {
                this.folderPanel.Visibility = Visibility.Hidden;
                this.deleteAllPanel.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region Open Help, Register or Share

        private void addFolderButton_Click(object sender, EventArgs e) {
            this.listManager.AddFolderToListBox();
        }

        private void addPhotoButton_Click(object sender, EventArgs e) {
            this.listManager.AddFileToListBox();
        }

        private void mainMinto_Click(object sender, EventArgs e) {
            this.Minimized = true;
        }

        /// <summary>
        /// Maximizing removes the 15-pixel margin around the main grid and swaps the maximize and
        /// restore buttons.
        /// </summary>
        private void MinMaxClick(object sender, EventArgs e) {
            this.Maximized = !this.Maximized;
            if (this.Maximized) {
                this.mainViewGrid.Margin = new Thickness(0);
                this.mainMax.Visibility = Visibility.Hidden;
                this.mainMin.Visibility = Visibility.Visible;
            } else {
                this.mainViewGrid.Margin = new Thickness(15);
                this.mainMax.Visibility = Visibility.Visible;
                this.mainMin.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// SendAbort is set before closing, which also makes any running grey-shade pass return at
        /// its next image.
        /// </summary>
        private void mainClose_Click(object sender, EventArgs e) {
            AppInfo.Mail.SendAbort = true;
            this.Close();
        }

        #endregion

        #region Set Language

        /// <summary>
        /// The system language is used, or "en-us" when its ID is empty, and is passed to the
        /// registry as the default for the stored choice. The result is set in the managed language
        /// manager and the native layer. Any exception is logged and leaves the language unchanged.
        /// </summary>
        private void setLanguage() {
            try {
                string actualLanguage = LanguageID.SystemLanguageID.FullID;
                if (actualLanguage.Length == 0)
                    actualLanguage = "en-us";

                actualLanguage = RegistryManager.GetLanguageID(actualLanguage);

                LanguageID newLang = new LanguageID(actualLanguage);
                AshLangManager.CurrentLanguage = newLang;
                Ash_Inet2.ainet_SetProductLang(newLang.FullID);
                log.Info("setLanguage");
            } catch (Exception ex) {
                log.Exception(ex);
            }
        }

        #endregion
    }
}
