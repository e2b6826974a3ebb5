using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MailSender.Interfaces;
using System.Windows.Controls;
using MailSender.Enumerations;
using MailSender.Interfaces;
using System.Windows.Controls.Primitives;


namespace MailSender
{
    /// <summary>
    /// Interaktionslogik für ProviderSettingsPage.xaml
    /// </summary>
    public partial class ProviderSettingsPage : UserControl, Common.IWizardPage
    {
        ToggleButton comboBoxToggle;
        List<string> serverList;
        IProvider provider;
        LoginTestPage loginPage;
        ManagementPage managementPage;
        string searchMessage = "";

        public ProviderSettingsPage()
        {
            InitializeComponent();
            init();
        }

        private void init()
        {
            // The list holds the usual submission, implicit TLS and plain SMTP ports; the box is
            // editable, so another value can be typed and is checked by the Port binding instead.
            portBox.ItemsSource = new int[] { 587, 465, 25 };
            // The box lists the enum names in declaration order, so SelectedIndex equals the
            // numeric Encryption value used in encryptionBox_SelectionChanged and curEditAccount.
            encryptionBox.ItemsSource = Enum.GetNames(typeof(Encryptions.Encryption));
            portBox.SelectionChanged += new SelectionChangedEventHandler(portBox_SelectionChanged);
            encryptionBox.SelectionChanged += new SelectionChangedEventHandler(encryptionBox_SelectionChanged);
            manEdit.Click += new RoutedEventHandler(manEdit_Click);
            this.Loaded += new RoutedEventHandler(ProviderSettingsPage_Loaded);
        }

        private void ProviderSettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Existing accounts keep their server, so the drop-down arrow of the server box is
            // hidden; for a new account, and by OnLeave when going back, it is shown again.
            if (AppInfo.Mail.EditAccount is MailSender.Classes.ModifiedAccount)
            {
                // The template part only exists once the control is loaded, which is why this
                // lookup happens here and not in init.
                comboBoxToggle = serverBox.Template.FindName("comboBoxToggle", serverBox) as ToggleButton;
                comboBoxToggle.Visibility = Visibility.Hidden;
            }
            else if (comboBoxToggle != null)
            {
                comboBoxToggle.Visibility = Visibility.Visible;
            }

            // Loaded comes each time the page is shown, so the handler is taken off before it is
            // added and stays subscribed once.
            AppInfo.SettingNavigation.HelpWindowShow -= new SettingNavigationControl.HelpWindowShowHandler(SettingNavigation_HelpWindowShow);
            AppInfo.SettingNavigation.HelpWindowShow += new SettingNavigationControl.HelpWindowShowHandler(SettingNavigation_HelpWindowShow);
        }

        private void SettingNavigation_HelpWindowShow(bool isShow)
        {
            // All pages hear the same navigation event, so only the page currently shown may build
            // the help windows.
            if (AppInfo.AccountSetWizard.CurrentPage is ProviderSettingsPage)
            {
                if (isShow)
                {
                    Common.ShowHelpManager.CleanHelpWindow();
                    Common.ShowHelpManager.ShowWindows.Add(new Common.HelpWindow(username, Common.HelpPlacements.HelpPlacement.Top,
                        Ash_Lang2.Interop.Lang._("mailsender.help.accountSet.username",
                        "Username for the login to your web mail provider(for example: the mail address)."),
                        0, 0, 0));
                    Common.ShowHelpManager.ShowWindows.Add(new Common.HelpWindow(encryptionBox, Common.HelpPlacements.HelpPlacement.BottomLeft,
                        Ash_Lang2.Interop.Lang._("mailsender.help.accountSet.encryptionBox",
                        "Settings for the server to send the mails."),
                        100, 0, 0));

                    Common.ShowHelpManager.ShowHelp();
                }
                else
                {
                    Common.ShowHelpManager.AbortHelp();
                }
            }
        }

        #region Events from UI


        private void manEdit_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; only an explicit true enables the fields, and null or
            // false disables them.
            if (manEdit.IsChecked == true && manEdit.IsChecked != null)
                providerGrid.IsEnabled = true;
            else
                providerGrid.IsEnabled = false;
        }

        private void portBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while the user types a port that is not in the list; the typed
            // value then reaches the account through the Text binding.
            if (portBox.SelectedItem != null && AppInfo.Mail.EditAccount.Port != (int)portBox.SelectedItem)
            {
                AppInfo.Mail.EditAccount.Port = (int)portBox.SelectedItem;
            }
        }

        private void encryptionBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Comparing first skips writing back the value that curEditAccount just put into the
            // box.
            if ((int)AppInfo.Mail.EditAccount.Server.IsSSL != encryptionBox.SelectedIndex)
            {
                AppInfo.Mail.EditAccount.Server.IsSSL = (Encryptions.Encryption)encryptionBox.SelectedIndex;
            }
        }
        #endregion Events from UI

        #region helper methods 
        /// <summary>
        /// Fills the edit account with the provider's first outgoing server and a username, and
        /// adds every outgoing host name to the server list without duplicates.
        /// </summary>
        private void findProvider(string address)
        {
            provider = MailSender.Classes.EmailProvider.ServerFactory.FindProvider(address);

            // With no outgoing servers the account keeps its current server.
            if (provider.OutgoingServers.Count > 0)
            {
                AppInfo.Mail.EditAccount.Server = provider.OutgoingServers[0];
            }

            // An empty UsernameType leaves the username as it is.
            if (provider.UsernameType.Length > 0)
            {
                Uri uri = new Uri("mailto:" + address);

                if (provider.UsernameType.Equals("address"))
                {
                    AppInfo.Mail.EditAccount.Username = address;
                }
                else
                {
                    AppInfo.Mail.EditAccount.Username = uri.UserInfo;
                }
            }

            foreach (IServer server in provider.OutgoingServers)
            {
                if (!serverList.Contains(server.Hostname))
                {
                    serverList.Add(server.Hostname);
                }
            }


            // With no match the manual fields are opened at once, so the user can type the
            // settings.
            if (provider is MailSender.Classes.EmailProvider.FallbackProvider)
            {
                searchMessage = Ash_Lang2.Interop.Lang._("mailsender.accountSetting.setting.fallbackProvider",
                    "No suitable settings were found");

                manEdit.IsChecked = true;
                providerGrid.IsEnabled = true;
            }
            else
            {
                searchMessage = Ash_Lang2.Interop.Lang._("mailsender.accountSetting.setting.foundProvider",
                    "Following settings were found");
            }
        }

        /// <summary>
        /// Shows the account's encryption in the box; this relies on the enum values running 0, 1,
        /// 2 in the same order as the names.
        /// </summary>
        private void curEditAccount(IEditAccount account)
        {
            encryptionBox.SelectedIndex = (int)account.Server.IsSSL;
        }

        #endregion helper methods

        #region interface IWizardPageControl members

        /// <summary>
        /// Tests if a user can leave the current page.
        /// </summary>
        /// <param name="nextPage">True, if the user wants to go to the next page of the wizard.
        /// False, if the user wants to go to the previous page.</param>
        /// <returns>True, if the user could go to the next or previous page. False, if the user can't leave.</returns>
        public bool CanLeavePage(bool nextPage)
        {
            // A port that failed validation keeps the user on this page in both directions.
            if (Validation.GetHasError(portBox))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The online help topic to display if the user requests help with this page.
        /// </summary>
        public string HelpTopic
        {
            get
            {
                return Constants.HelpTopic_AccountSet_ProviderSet;
            }
        }

        /// <summary>
        /// The page to show after this page.
        /// </summary>
        public Common.IWizardPage Next
        {
            get;
            set;
        }

        /// <summary>
        /// This method is called directly _before_ the user can see the new page.
        /// If this is the next page, the backend should initialize the page so that the 
        /// user can see it.
        /// </summary>
        /// <param name="nextPage">True, if the user wants to go to the next page of the wizard.
        /// False, if the user wants to go to the previous page.</param>
        public void OnEnter(bool nextPage)
        {
            // Going forward resets the page for a new account; coming back from a later page keeps
            // what the user entered.
            if (nextPage)
            {
                manEdit.IsChecked = false;
                providerGrid.IsEnabled = false;
                provider = null;
                this.DataContext = null;
                serverBox.ItemsSource = null;
                serverList = new List<string>();

                // When an existing account still has its saved address, its own host is the only
                // suggestion and no search runs in OnEntered.
                if (AppInfo.Mail.EditAccount is MailSender.Classes.ModifiedAccount)
                {
                    if (AppInfo.Mail.EditAccount.Address.Equals(AppInfo.Mail.CurrentAccount.Address))
                    {
                        if (!serverList.Contains(AppInfo.Mail.EditAccount.Hostname))
                        {
                            serverList.Add(AppInfo.Mail.EditAccount.Hostname);
                            searchMessage = Ash_Lang2.Interop.Lang._("mailsender.accountSetting.setting.accountData",
                                "Provider settings");
                        }
                    }
                }

            }
        }

        /// <summary>
        /// This method is called directly _after_ the user can see the new page.
        /// If this is the next page the backend should do some work that is only needed
        /// if the user can see the page.
        /// </summary>
        /// <param name="nextPage">True, if the user wants to go to the next page of the wizard.
        /// False, if the user wants to go to the previous page.</param>
        public void OnEntered(bool nextPage)
        {
            AppInfo.SettingNavigation.NextVisibility = Visibility.Visible;
            AppInfo.SettingNavigation.CloseVisibility = Visibility.Visible;


            // A new account is searched only once, while no provider is known yet; coming back
            // keeps the earlier result.
            if (AppInfo.Mail.EditAccount is MailSender.Classes.EditNewAccount && provider == null)
            {
                findProvider(AppInfo.Mail.EditAccount.Address);
            }
            else
            {
                // An existing account is searched again only when its address has changed, or when
                // the server uses the address as login but the username no longer matches it.
                if ((AppInfo.Mail.CurrentAccount != null &&
                    AppInfo.Mail.EditAccount.Address.Equals(AppInfo.Mail.CurrentAccount.Address) == false) ||
                    (AppInfo.Mail.EditAccount.Server.IsAddressUsername &&
                    !AppInfo.Mail.EditAccount.Username.Equals(AppInfo.Mail.EditAccount.Address)))
                {
                    findProvider(AppInfo.Mail.EditAccount.Address);
                }
            }

            // The DataContext is set after the search, so the bindings show the server and
            // username that findProvider filled in.
            this.DataContext = AppInfo.Mail.EditAccount;

            curEditAccount(AppInfo.Mail.EditAccount);

            // The list is handed over after it is filled, because List<string> gives the box no
            // change notifications.
            serverBox.ItemsSource = serverList;

            searchResult.Content = searchMessage;
        }

        public void SetLoginTestMember(LoginTestPage page)
        {
            this.loginPage = page;
        }

        public void SetManagementMember(ManagementPage page)
        {
            this.managementPage = page;
        }

        /// <summary>
        /// This method is called directly before the user leaves the page.
        /// This method should do the required cleanup for this page.
        /// </summary>
        /// <param name="nextPage">True, if the user wants to go to the next page of the wizard.
        /// False, if the user wants to go to the previous page.</param>
        public void OnLeave(bool nextPage)
        {
            // Going back discards the search and unbinds the fields, and the next forward entry
            // starts fresh.
            if (nextPage == false)
            {
                provider = null;
                this.DataContext = null;
                serverBox.ItemsSource = null;
                manEdit.IsChecked = false;
                providerGrid.IsEnabled = false;

                if (comboBoxToggle != null)
                {
                    comboBoxToggle.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // If a login test is needed, saving is left to the login page; otherwise the
                // account is saved here and the wizard returns to the account list.
                if (loginPage.ShowLoginPage() == true)
                {
                    Next = loginPage;
                }
                else
                {
                    // A password that is not meant to be stored is cleared before Apply and
                    // SaveAccounts.
                    if (AppInfo.Mail.EditAccount.IsPasswordSaved == false
                        && AppInfo.Mail.EditAccount.Password.Length > 0)
                    {
                        AppInfo.Mail.EditAccount.Password = "";
                    }

                    AppInfo.Mail.EditAccount.Apply();

                    // A new account becomes the current one, so the list selects it after saving.
                    if (AppInfo.Mail.EditAccount is MailSender.Classes.EditNewAccount)
                    {
                        AppInfo.Mail.CurrentAccount = AppInfo.Mail.EditAccount;
                    }

                    AppInfo.Mail.SaveAccounts();

                    Next = managementPage;
                }
            }
        }

        /// <summary>
        /// The page to show before this page.
        /// </summary>
        public Common.IWizardPage Prev
        {
            get;
            set;
        }
        #endregion interface IWizardPageControl members
    }
}
