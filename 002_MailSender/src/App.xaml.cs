/*
 * Makes the photo mailer run as a single instance and loads the files passed on its command line
 * as attachments. Before startup, a named mutex decides whether this process is the first one. The
 * first instance opens an IPC remoting server for ArgumentReceiver, loads its own arguments, and
 * loads accounts and contacts. A later instance sends its arguments to the first one over IPC and
 * stops without deleting temp files. File loading runs on a background worker that builds previews
 * and hands each result to the UI thread, stopping at 500 attachments or when the user aborts, and
 * the static events let the UI show processing state and progress.
 */
using System;
using System.Linq;
using System.Windows;
using MailSender.Interop;
using MailSender.Classes;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.ComponentModel;
using System.Collections;
using System.Security.Principal;
using Common;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Ash_Lang2.Interop;
using Peru;

namespace MailSender
{
	public partial class App : AshApplication
    {
        #region Attributs

        /// <summary>
        /// Raised with true when a batch of files sent from another instance starts and with false
        /// when it ends; setNewArgs and the completion handler call it without a null check, so a
        /// subscriber must be attached before such a batch arrives.
        /// </summary>
        public delegate void AddNewAttachmentHandler(bool inProcessing, Visibility visibility);
        public static event AddNewAttachmentHandler AddNewAttachment;

        #region Singleton

        /// <summary>
        /// The handler returns false to ask the loading worker to stop after the current file.
        /// </summary>
        public delegate bool ProgressProcessingHandler(int current, int max);

        public static event ProgressProcessingHandler ProgressProcessing;
        #endregion

        /// <summary>
        /// Used both in the server's portName ("localhost:9090") and in the client URL, so the two
        /// sides meet on the same channel.
        /// </summary>
        private const int iUniquePort = 9090;

        /// <summary>
        /// The server publishes the receiver under this URI and the client URL ends with it, so
        /// these two must stay equal for a second instance to reach the first.
        /// </summary>
        private const String sUniqueName = "D0281BA2-F6D2-4D9E-92BF-283BA4C6FEA0";
        private const String sURLService = "D0281BA2-F6D2-4D9E-92BF-283BA4C6FEA0";

        private readonly String sURLClient = "ipc://" + "localhost" + ":" + iUniquePort + "/" + sUniqueName;

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Set to false in a forwarding instance so that its exit skips temp-file deletion.
        /// </summary>
        private bool canClean = true;

        /// <summary>
        /// Held in a static field so the mutex object stays referenced, and so stays owned, for the
        /// whole life of the first instance.
        /// </summary>
        private static System.Threading.Mutex globalMutex;

        private static MailSender.Classes.ModifyImageAttachment modifyImage = new MailSender.Classes.ModifyImageAttachment();

        private static MailSender.Classes.Update update = new MailSender.Classes.Update();

        /// <summary>
        /// True while files sent from another instance are loading; it suppresses the per-file
        /// MainWindow.VisibilityUpdate call.
        /// </summary>
        private static bool inProcessing = false;
        /// <summary>
        /// Set only by AbortAddProcessing; lets the completion handler tell a user abort apart from
        /// hitting the 500 limit.
        /// </summary>
        private static bool isAddProcessingAbort = false;

        #endregion

        #region Ctor

        public App()
            : base()
        {
            // App_BeforeStartup returns false for the "-u" switch and in a second instance, and
            // true otherwise.
            this.BeforeStartup += new AshStartupEventHandler(App_BeforeStartup);
            this.Exit += new ExitEventHandler(App_Exit);
            
        }

        #endregion

        #region Messages
                
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The native library receives the global log manager before its crash handler and
            // startup run, so those steps can log through it.
            MailSender.Interop.MailSender.AddProxyLogManager(Peru.LogManager.GetGlobalLogmanagerInstancePtr());
            this.SkinPath = @"Skins/Default/Skin.xaml";

            // initDllMainApp throws if native startup fails, which ends OnStartup at that point.
            initCrashhandler();
            initLangs();
            initDllMainApp();
        }

        private void initCrashhandler()
        {
            log.Info("initializing mailsender crashhandler");
            string crashfile = this.CreateCrashlogFilenameForLibrary("mailsender.dll");
            MailSender.Interop.MailSender.InitCrashhandler(crashfile, "MailSender", "");
        }

        /// <summary>
        /// Initialzie language manager
        /// </summary>
        private void initLangs()
        {
            log.Info("initializing languages");
            Ash_Lang2.AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "peru");
            Ash_Lang2.AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "CommonCS");
            Ash_Lang2.AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "PhotoMailer");
        }

        private void initDllMainApp()
        {
            log.Info("InitStartup");
            // Any non-zero result from the native InitStartup counts as failure.
            if(MailSender.Interop.MailSender.InitStartup()!=0)
            {
                    throw new Exception("error during InitStarttup");
            }
        }

        /// <summary>
        /// when application Exit is called we saved the current Height and Width of the MainWindow and the current Account.
        /// </summary>
        /// <param name="sender">unused object</param>
        /// <param name="e">Exit event args</param>
        void App_Exit(object sender, ExitEventArgs e)
        {
            // Size is stored only in the Normal state, so a maximized or minimized window does not
            // overwrite the saved size.
            if (AppInfo.MainWindow.WindowState == WindowState.Normal)
            {
                RegistryManager.SetApplicationHeight((int)AppInfo.MainWindow.ActualHeight);
                RegistryManager.SetApplicationWidth((int)AppInfo.MainWindow.ActualWidth);
            }

            RegistryManager.SetCurrentAccount(AppInfo.Mail.CurrentIndex);
            if (this.canClean)
            {
                Peru.System.DeleteAllCreatedTempFiles();
            }
            // The native library is shut down last, after the registry values are written and the
            // temp files are removed.
            MailSender.Interop.MailSender.ShutDown();
        }

        bool App_BeforeStartup(object sender, StartupEventArgs e)
        {            
            if (e.Args.Length > 0)
            {
                // The switch is compared after ToLower, so "-U" works too; this path returns
                // before the mutex or any IPC channel is created.
                if (e.Args[0].ToLower().Equals("-u"))
                {
                    RegistrationManager.unRegisterFileExtensions();
                    return false;
                }
            }
            
            bool isFirstInstance;
            // Created with initial ownership; isFirstInstance comes back false when a mutex with
            // this name already exists, which marks this process as a second instance.
            globalMutex = new System.Threading.Mutex(true, Codeman.ObjectName, out isFirstInstance);

            if (isFirstInstance)
            {
                log.Info("BeforeStart_Firstinstance");
                Hashtable serverProperties = new Hashtable();
                serverProperties["portName"] = "localhost:" + iUniquePort;
                // Limits connections to the pipe to the current Windows user, so only instances
                // started by that account can send arguments.
                serverProperties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
                IpcChannel serverChannel = new IpcChannel(serverProperties, null, null);
                ChannelServices.RegisterChannel(serverChannel, false);
                RemotingConfiguration.ApplicationName = sURLService;
                // SingleCall makes the server create a new ArgumentReceiver for each remote call.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(ArgumentReceiver), sURLService, WellKnownObjectMode.SingleCall);

                // inProcess false: the first launch's files load without the processing indicator
                // and without the completion handler, so the limit, oversize and failed-file
                // dialogs are not shown for them.
                setNewArgs(e.Args, false);
                AppInfo.Mail.LoadAccounts();
                AppInfo.Mail.LoadContacts();
            }
            else
            {
                log.Info("BeforeStart_IsNotFirstinstance");
                IpcChannel clientChannel = new IpcChannel();
                ChannelServices.RegisterChannel(clientChannel, false);
                WellKnownClientTypeEntry remoteType = new WellKnownClientTypeEntry(typeof(MailSender.Classes.ArgumentReceiver), sURLClient);
                RemotingConfiguration.RegisterWellKnownClientType(remoteType);

                // Because of the registered client type, this new returns a proxy and setNewArgs
                // runs in the first instance, where the files are added as a running process.
                ArgumentReceiver receiver = new ArgumentReceiver();
                receiver.setNewArgs(e.Args, true);
                // Also keeps this short-lived instance from deleting temp files on exit.
                this.canClean = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing for an empty array. With inProcess true, it turns on the processing
        /// indicator, clears any earlier abort and attaches the completion dialogs before the
        /// worker starts.
        /// </summary>
        public static void setNewArgs(string[] args, bool inProcess = true)
        {
            if (args.Length > 0)
            {
                inProcessing = inProcess;
                AshBackgroundWorker listFillWorker = new Common.AshBackgroundWorker();
                listFillWorker.DoWork += new DoWorkEventHandler(listFillWorker_DoWork);
                listFillWorker.WorkerSupportsCancellation = true;
                if(inProcess)
                {
                    AddNewAttachment(true, Visibility.Visible);
                    isAddProcessingAbort = false;
                    listFillWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(listFillWorker_RunWorkerCompleted);
                }
                listFillWorker.RunWorkerAsync(args);
            }
        }

        private void setContextMenuItem()
        {
            string appName = AppInfo.RegistrationCaption;
            RegistrationManager.registerFileExtensions(appName);
        }
        
        /// <summary>
        /// Runs on the UI thread after the worker ends. It turns the indicator off and shows
        /// dialogs in a fixed order: oversize photos on the preview page, then the limit message,
        /// then failed files.
        /// </summary>
        private static void listFillWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AddNewAttachment(false, Visibility.Visible);

            if (AppInfo.Wizard.CurrentPage is MailPreview)
            {
                if (AppInfo.Mail.LargeAttachments.Count > 0)
                {
                    PhotoOversizeDialog messageBoxDialog = new PhotoOversizeDialog();
                    messageBoxDialog.ShowModal(AppInfo.MainWindow);
                }
            }

            // e.Cancelled is true whenever DoWork set e.Cancel; a cancel that did not come from
            // AbortAddProcessing is shown as the 500-photo limit.
            if (e.Cancelled && !isAddProcessingAbort)
            {
                Dialog messageBoxDialog = new Dialog(Lang._("mailsender.appinfo.reachedLimit", "Reached Limit"), Lang._("mailsender.appinfo.reachedLimitMessage", "The Limit of 500 photos is reached."), true);
                messageBoxDialog.ShowModal(AppInfo.MainWindow);
            }
            if (AppInfo.Mail.FailedFiles.Count > 0)
            {
                FailedFilesDialog dialog = new FailedFilesDialog();
                dialog.ShowModal(AppInfo.MainWindow);
            }
        }

        public static bool SendProgress(int current, int max)
        {
            // Returns the subscriber's answer; the worker cancels itself when it gets false.
            return ProgressProcessing(current, max);
        }

        public static void AbortAddProcessing()
        {
            // The worker checks this flag before each file, so the file currently loading still
            // completes.
            isAddProcessingAbort = true;
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so loading stops at the failing file and
        /// RunWorkerCompleted reports no error.
        /// </summary>
        private static void listFillWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var worker = sender as AshBackgroundWorker;
            try
            {
                string[] arg = (string[])e.Argument;
                for(int i = 0; i < arg.Length; i++)
                {
                    // Checked before each file. Because the UI callbacks run synchronously, a
                    // CancelAsync from the previous file is already visible here, and a full list
                    // takes no file.
                    if (worker.CancellationPending || isAddProcessingAbort || worker.CancellationPending || AppInfo.Mail.Attachments.Count >= 500)
                    {
                        e.Cancel = true;
                        break;
                    }
                    // Each argument is taken as a native file path and turned into a URI.
                    ImageAttachment item = new ImageAttachment(Peru.Pathes.NativePathToUri(arg[i]));

                    if (item.LoadPreview())
                    {
                        // Invoke at Send priority blocks the worker until the UI callback
                        // finishes, so the captured loop index i is still current inside the
                        // lambda.
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(() =>
                        {
                            AppInfo.Mail.Attachments.Add(item);
                            // i counts every argument examined, failed files included, and max is
                            // capped at 500; with 600 arguments the first call is (0, 500).
                            if(!SendProgress(i, Math.Min(arg.Length, 500)))
                            {
                                worker.CancelAsync();
                            }
                            if (AppInfo.MainWindow != null && !inProcessing)
                            {
                                AppInfo.MainWindow.VisibilityUpdate();
                            }
                            //update preview image size and message size
                            if (AppInfo.Wizard.CurrentPage is MailPreview)
                            {
                                modifyImage.ImagesModify(item, AppInfo.Mail.QualityStep);
                                update.UpdateMessageSizeLabel();
                            }
                            // For example, if 498 attachments already exist and 10 files are
                            // passed, the second successful add reaches 500 and cancels, and the
                            // next check stops the loop.
                            if (AppInfo.Mail.Attachments.Count >= 500)
                            {
                                worker.CancelAsync();
                            }
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(() =>
                        {
                            // The display name of a file whose preview could not load is collected
                            // for the FailedFilesDialog shown after loading.
                            Peru.Uri uri = new Peru.Uri(arg[i]);
                            AppInfo.Mail.FailedFiles.Add(Utils.GenerateDisplayName(uri, true));
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }
        #endregion

        /// <summary>
        /// Logs through the class logger and through LogfileManager when it exists, and records a
        /// placeholder text when the exception is missing; it does not set Handled.
        /// </summary>
        private void AshApplication_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (LogfileManager.Instance != null)
            {
                if (e.Exception != null)
                {
                    log.Exception(e.Exception);
                    LogfileManager.Instance.LogException(e.Exception);
                }
                else
                {
                    LogfileManager.Instance.LogException("unknown exception");
                }
            }
        }

    }
}
