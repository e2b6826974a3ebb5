/*
 * Builds and runs three popup menus (program items, settings and help), each opened by an image
 * button in this control. After construction, Init must be called: it creates the window interop
 * helper, wires the button handlers and fills the three stack panels. The Loaded handler then
 * links each button to its popup through DataContext. Local entries use their own click handlers.
 * Entries supplied by the Ash_Inet native library carry their AinetMenuID in MenuItem.Tag, and
 * item_Click passes that ID back to ainet_ProcessMenuItem. Changing the language rebuilds every
 * menu and re-registers file extensions.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Common;
using Common.Classes;
using MailSender.Classes;

namespace MailSender
{
    public partial class ContextMenus : UserControl
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Created in Init; its handle is passed to native menu processing in item_Click, so native
        /// items only work after Init has run.
        /// </summary>
        private WindowInteropHelper m_ashInetWindowInteropHelper;
        private MailSender.Classes.Update update = new MailSender.Classes.Update();

        #region Constructor

        public ContextMenus()
        {
            InitializeComponent();
        }
        #endregion

        #region Initialize

        /// <summary>
        /// Each call attaches the handlers again and appends another copy of every menu entry,
        /// because menuBar adds to the stacks without clearing them.
        /// </summary>
        public void Init()
        {
            log.Info("ContextMenus");
            // EnsureHandle, called later in item_Click, creates the main window's handle if it
            // does not exist yet.
            m_ashInetWindowInteropHelper = new WindowInteropHelper(AppInfo.MainWindow);
            this.myAshImage.Click += new EventHandler(menuClick);
            this.myAshImage.MouseLeave += new MouseEventHandler(menuMouseLeave);
            this.settingsImage.Click += new EventHandler(menuClick);
            this.settingsImage.MouseLeave += new MouseEventHandler(menuMouseLeave);
            this.helpImage.Click += new EventHandler(menuClick);
            this.helpImage.MouseLeave += new MouseEventHandler(menuMouseLeave);
            menuBar();

            // Until Loaded fires, the buttons have no Popup as DataContext, so clicks and
            // mouse-leave events do nothing.
            Loaded += ContextMenus_Loaded;
        }

        void ContextMenus_Loaded(object sender, RoutedEventArgs e)
        {
            this.myAshImage.DataContext = this.myAshPopup;
            this.settingsImage.DataContext = this.settingsPopup;
            this.helpImage.DataContext = this.helpPopup;
        }


        /// <summary>
        /// Setting StaysOpen to false lets WPF close the popup on the next click outside it,
        /// undoing the pinning done in menuClick.
        /// </summary>
        private void menuMouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is ImageButton)
            {
                ImageButton b = sender as ImageButton;
                if (b.DataContext is System.Windows.Controls.Primitives.Popup)
                {    
                    System.Windows.Controls.Primitives.Popup popupHelper = b.DataContext as System.Windows.Controls.Primitives.Popup;
                    popupHelper.StaysOpen = false;
                }
            }
        }

        /// <summary>
        /// Opens the popup and pins it with StaysOpen. The pin lasts until the pointer leaves the
        /// button and menuMouseLeave releases it.
        /// </summary>
        private void menuClick(object sender, EventArgs e)
        {
            if (sender is ImageButton)
            {
                ImageButton b = sender as ImageButton;

                if (b.DataContext is System.Windows.Controls.Primitives.Popup)
                {
                    System.Windows.Controls.Primitives.Popup popupHelper = b.DataContext as System.Windows.Controls.Primitives.Popup;
                    popupHelper.IsOpen = true;
                    popupHelper.StaysOpen = true;
                }
            }
        }

        #endregion

        #region Context Menus

        /// <summary>
        /// The stacks are cleared first because menuBar only appends; without clearing, a rebuild
        /// would duplicate every entry. It is used after a language change so the captions are
        /// fetched again.
        /// </summary>
        private void UpdateMenuBar()
        {
            this.myashStack.Children.Clear();
            this.settingsStack.Children.Clear();
            this.helpStack.Children.Clear();
            this.menuBar();
        }

        private void menuBar()
        {
            //
            // Settings
            //

            string myPathLanguage        = ((AshApplication)Application.Current).ApplicationPath + @"Skins\Default\" + (string)Application.Current.Resources["MailSender.Channel.Language"];
            string myPathAccountSettings = ((AshApplication)Application.Current).ApplicationPath + @"Skins\Default\" + (string)Application.Current.Resources["MailSender.Channel.AccountSet"];
            string myPathAddressBook     = ((AshApplication)Application.Current).ApplicationPath + @"Skins\Default\" + (string)Application.Current.Resources["MailSender.Channel.AddressBook"];

            // Each icon path joins the application path, the default skin folder and a file name
            // taken from the application resources. If loading the icon fails, addMenuItem logs
            // the error and still adds the item.
            this.addMenuItem(this.settingsStack, Ash_Lang2.Interop.Lang._("mailsender.contextMenu.language", "Language"), null, myPathLanguage, itemLanguage_Click);
            this.addMenuItem(this.settingsStack, Ash_Lang2.Interop.Lang._("mailsender.headline.accountSetting", "Account settings"), null, myPathAccountSettings, itemAccountSetting_Click);
            this.addMenuItem(this.settingsStack, Ash_Lang2.Interop.Lang._("mailsender.headline.addressbook", "Address book"), null, myPathAddressBook, itemAddressBook_Click);


            // In the designer the native library is not called, so only the three local settings
            // entries appear.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                //
                // Shared Menu Items ( program specific menu items )
                //
                if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AM_PROGRAM) > 0)
                {
                    // The loop condition calls ainet_GetMenuItemsCount on every iteration rather
                    // than caching the count.
                    for (int i = 0; i < Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AM_PROGRAM); i++)
                    {
                        this.addAshInetMenuItem(
                           this.myashStack,
                           Ash_Inet.Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet.Ash_Inet2.AinetMenuType.AM_PROGRAM, i),
                           Ash_Inet.Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet.Ash_Inet2.AinetMenuType.AM_PROGRAM, i),
                           Ash_Inet.Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet.Ash_Inet2.AinetMenuType.AM_PROGRAM, i));
                    }


                }
                //
                // Settings
                //
                if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AM_SETTINGS) > 0)
                {
                    // This separator divides the local settings entries from the native ones and
                    // is only added when the native library supplies settings items.
                    this.addSeparator(this.settingsStack);
                    for (int i = 0; i < Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AM_SETTINGS); i++)
                    {
                        this.addAshInetMenuItem(
                           this.settingsStack,
                           Ash_Inet.Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet.Ash_Inet2.AinetMenuType.AM_SETTINGS, i),
                           Ash_Inet.Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet.Ash_Inet2.AinetMenuType.AM_SETTINGS, i),
                           Ash_Inet.Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet.Ash_Inet2.AinetMenuType.AM_SETTINGS, i));
                    }

                    // Options is added only when the registration check returns nonzero. Because
                    // this check sits inside the settings-count block, Options is also absent
                    // whenever the native library supplies no settings items.
                    int isFullVersion = Ash_Inet.Ash_Inet2.ainet_RegistrationManagerIsFullVersion();
                    if (isFullVersion != 0)
                    {
                        this.addSeparator(this.settingsStack);
                        this.addMenuItem(this.settingsStack, Ash_Lang2.Interop.Lang._("mailsender.contextMenu.options", "Options..."), null, null, options_Click);
                    }

                }
                //
                // Help
                //
                if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AM_HELP) > 0)
                {
                    for (int i = 0; i < Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AM_HELP); i++)
                    {
                        this.addAshInetMenuItem(
                           this.helpStack,
                           Ash_Inet.Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet.Ash_Inet2.AinetMenuType.AM_HELP, i),
                           Ash_Inet.Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet.Ash_Inet2.AinetMenuType.AM_HELP, i),
                           Ash_Inet.Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet.Ash_Inet2.AinetMenuType.AM_HELP, i));
                    }

                    // FAQ and About are only added when the native library supplies at least one
                    // help item; otherwise the help popup stays empty.
                    this.addSeparator(this.helpStack);
                    this.addMenuItem(this.helpStack, Ash_Lang2.Interop.Lang._("mailsender.contextMenu.faq", "FAQ"), null, null, faq_Click);
                    this.addMenuItem(this.helpStack, Ash_Lang2.Interop.Lang._("mailsender.contextMenu.about", "About..."), null, null, about_Click);
                }
            }
        }

        /// <summary>
        /// Converts one native menu entry: separator IDs become a Separator, and other entries
        /// become a MenuItem routed to item_Click.
        /// </summary>
        private void addAshInetMenuItem(StackPanel menu, Ash_Inet.Ash_Inet2.AinetMenuID nId, IntPtr pCaption, IntPtr IconPath)
        {
            if (nId == Ash_Inet.Ash_Inet2.AinetMenuID.AM_ITEM_SEPARATOR)
            {
                addSeparator(menu);
                return;
            }

            string itemTitle = Marshal.PtrToStringUni(pCaption);
            // Each native string is copied into a managed string before it is released with
            // ainet_FreeWideString, so nothing reads freed memory.
            Ash_Inet.Ash_Inet2.ainet_FreeWideString(pCaption);

            string pathString = null;
            // PtrToStringUni returns null for a zero pointer, so a native item without an icon
            // gets a null path and addMenuItem skips the image.
            pathString = Marshal.PtrToStringUni(IconPath);
            Ash_Inet.Ash_Inet2.ainet_FreeWideString(IconPath); 

            // The enum ID is boxed into Tag, and item_Click casts it back to AinetMenuID.
            addMenuItem(menu, itemTitle, nId, pathString, item_Click);
        }

        private void addMenuItem(StackPanel menu, string caption, object TagId, string pathString, RoutedEventHandler clickHandler)
        {
            MenuItem mi = new MenuItem();
            mi.Style = (Style)this.Resources["MenuItemStyle"];
            mi.Foreground = new SolidColorBrush(Color.FromRgb(51, 51, 51));
            mi.Header = caption;

            // Local entries pass null here, so their Tag stays unset; their dedicated handlers
            // never read it.
            if (TagId != null)
            {
                mi.Tag = TagId;
            }

            mi.Click += clickHandler;

            if (pathString != null)
            {
                try
                {
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    // UriKind.Absolute rejects relative paths with UriFormatException, which the
                    // catch below handles.
                    bi.UriSource = new Uri(pathString, UriKind.Absolute);
                    bi.EndInit();

                    System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                    image.Source = bi;
                    image.SnapsToDevicePixels = true;
                    mi.Icon = image;
                }
                catch (Exception ex)
                {
                    // Only the icon is lost; the item is still added below without an image.
                    log.Exception(ex);
                }
            }

            menu.Children.Add(mi);
        }

        /// <summary>
        /// Only wired to native entries. The unboxing cast requires Tag to hold an AinetMenuID, and
        /// any other Tag would throw.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // For the problem report item, the current log and all crash logs are attached before
            // the item is processed, so the native report includes them.
            if ((Ash_Inet.Ash_Inet2.AinetMenuID)item.Tag == Ash_Inet.Ash_Inet2.AinetMenuID.AM_ITEM_SEND_PROBLEM_REPORT)
            {
                string[] logFiles = ((AshApplication)Application.Current).GetLogFileList_ActualLogAndAllCrashes();
                foreach (string file in logFiles)
                {
                    Ash_Inet.Ash_Inet2.ainet_ProblemReportAddFile(file);
                }
            }
            
            // When the native side asks for a relaunch, this application shuts itself down.
            Ash_Inet.Ash_Inet2.AinetResult result = Ash_Inet.Ash_Inet2.ainet_ProcessMenuItem(m_ashInetWindowInteropHelper.EnsureHandle(), (int)(Ash_Inet.Ash_Inet2.AinetMenuID)item.Tag);
            if (result == Ash_Inet.Ash_Inet2.AinetResult.AR_RELAUNCH_REQUESTED)
            {
                Application.Current.Shutdown();
            }
        }

        #region Event Handler for Settings

        /// <summary>
        /// After the modal language dialog closes, the steps run in order: store the language, pass
        /// it to the native library, rebuild the menus, re-register file extensions and, if needed,
        /// reset the signature. SetProductLang runs before UpdateMenuBar, so the native entries are
        /// fetched again only after the new language has been set.
        /// </summary>
        private void itemLanguage_Click(object sender, RoutedEventArgs e)
        {
            LanguageDialog langDialog = new LanguageDialog(Codeman.ObjectName, "", "");
            
            langDialog.CenterOnParent(AppInfo.MainWindow);

            langDialog.BackgroundBrush  = new SolidColorBrush(Color.FromRgb(31, 31, 31));
            langDialog.Foreground       = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            langDialog.HandleShowModal();

            MailSender.Classes.RegistryManager.SetLanguageID();
            Ash_Inet.AshInetManager.SetProductLang(Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
            
            UpdateMenuBar();

            changeRegistrationLanguage();
            
            // 1.0.7.3 Change Signature
            string validSignature = MailSender.Classes.RegistryManager.GetSignature();

            // Only when no signature is stored is the localized default text applied, with
            // %PROGRAMNAME% replaced by the application name. A stored signature is left alone.
            if (validSignature == null)
            {
                string signatureMsg = Ash_Lang2.Interop.Lang._("mailsender.send.sendMail", "%PROGRAMNAME%:\nEmail photo sharing made easy.\nGet your 40 day trial free of charge:\nClick here: https://www.vendor.example/photomailer");
                AppInfo.Mail.Signature = signatureMsg.Replace("%PROGRAMNAME%", Codeman.ApplicationName);
            }
        }

        private void about_Click(object sender, RoutedEventArgs e)
        {
            // Any version state other than Stable passes true to the dialog.
            AboutDialog about = new AboutDialog(Codeman.VersionState == Codeman.VersionStates.Stable ? false : true);
            about.CenterOnParent(AppInfo.MainWindow);

            about.BackgroundBrush = new SolidColorBrush(Color.FromRgb(31, 31, 31));
            about.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));    
            about.Title = Ash_Lang2.Interop.Lang._("mailsender.contextMenu.about", "About...");
            about.ProductText = Codeman.ApplicationName + " (" + Codeman.VersionLong + ")";

            about.ProductCopyright = Codeman.ApplicationCopyright;    

            about.ShowModal(AppInfo.MainWindow);
        }

        private void options_Click(object sender, RoutedEventArgs e)
        {
            OptionsDialog options = new OptionsDialog();
            options.ShowModal(AppInfo.MainWindow);

        }

        private void faq_Click(object sender, RoutedEventArgs e)
        {
            Ash_Inet.AshInetManager.OpenWebTargetInBrowser2("support", "x-pos=support");
        }

        private void itemAccountSetting_Click(object sender, RoutedEventArgs e)
        {
            AccountSettings accountSettings = new AccountSettings();
            accountSettings.ShowModal(AppInfo.MainWindow);

            // The MailSettings page is only refreshed if it is the current wizard page, so it
            // shows the account chosen in the dialog.
            if (AppInfo.Wizard.CurrentPage is MailSettings)
            {
                MailSettings mailSettings = AppInfo.Wizard.CurrentPage as MailSettings;
                mailSettings.CurrentAccount();
            }
        }

        private void itemAddressBook_Click(object sender, RoutedEventArgs e)
        {
            EditAddressBook editAdressBook = new EditAddressBook();
            editAdressBook.ShowModal(AppInfo.MainWindow);
        }

        /// <summary>
        /// Unregisters and then re-registers the file extensions with the caption AppInfo currently
        /// returns, so the registration uses the value present after the language change.
        /// </summary>
        private void changeRegistrationLanguage()
        {
            #region Unregister the Program and Update Language Parameter

            string registrationCaption = AppInfo.RegistrationCaption;
            RegistrationManager.unRegisterFileExtensions();
            RegistrationManager.registerFileExtensions(registrationCaption);

            #endregion
        }

        #endregion

        #endregion

        #region Helper
        private void addSeparator(StackPanel menu)
        {
            Separator s = new Separator();
            menu.Children.Add(s);
        }

        #endregion

    }
}
