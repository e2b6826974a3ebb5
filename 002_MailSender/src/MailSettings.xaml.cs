/*
 * Wizard page where the user picks the sending account, enters recipients, subject and body, and
 * opens the address book or the account settings. The constructor wires mouse handlers on the two
 * icon images, listens to the main window for wizard visibility and help requests, and clears the
 * subject when the wizard returns to the start screen. CurrentAccount keeps the accounts combo box
 * and the page's DataContext in step with AppInfo.Mail.CurrentAccount; it runs after loading,
 * after the account dialog closes and when the wizard becomes visible. CanLeavePage validates the
 * shared AppInfo.Mail state before moving forward and copies the subject and rich-text body into
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Common;
using MailSender.Classes;
using Ash_Lang2.Interop;
using System.Windows.Controls.Primitives;
using MailSender.Interfaces;

namespace MailSender
{
    public partial class MailSettings : UserControl, IWizardPage
    {
        private static Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private ToggleButton comboBoxToggle;
        /// <summary>
        /// Guards the toggle Click subscription, because Loaded can fire more than once for the
        /// same control.
        /// </summary>
        private bool comboBoxHandler;
        /// <summary>
        /// Resting opacity of the two icon images; hovering raises it to 1.
        /// </summary>
        private double opacityValue = 0.5;
        /// <summary>
        /// True only between a mouse press and release on the account icon, so a release that began
        /// elsewhere does not open the dialog.
        /// </summary>
        private bool isAccountSet;

        public MailSettings()
        {
            InitializeComponent();

            accountsComboBox.SelectionChanged += new SelectionChangedEventHandler(senderComboBox_SelectionChanged);
            // The address book is opened on MouseDown.
            addressBook.MouseDown += new MouseButtonEventHandler(addressBook_MouseUp);
            addressBook.MouseEnter += new MouseEventHandler(opacity_MouseEnter);
            addressBook.MouseLeave += new MouseEventHandler(opacity_MouseLeave);


            accountOption.MouseUp += new MouseButtonEventHandler(accountOption_MouseUp);
            accountOption.MouseDown += new MouseButtonEventHandler(accountOption_MouseDown);

            accountOption.MouseEnter += new MouseEventHandler(opacity_MouseEnter);
            accountOption.MouseLeave += new MouseEventHandler(opacity_MouseLeave);


            AppInfo.MainWindow.IsWizardVisible += new MainWindow.WizardVisibilityHandler(MainWindow_IsWizardVisible);
            AppInfo.MainWindow.HelpWindowShow += new MainWindow.HelpWindowShowHandler(MainWindow_HelpWindowShow);

            AppInfo.WizardNavigationControl.BackToStartGui += new WizardNavigationControl.BackToStartGuiHandler(WizardNavigationControl_BackToStartGui);

            addressBook.ToolTip = Lang._to("mailsender.headline.addressbook", "Address book", addressBook, ContentControl.ContentProperty);
            accountOption.ToolTip = Lang._to("mailsender.headline.accountSetting", "Account settings", accountOption, ContentControl.ContentProperty);
            addressBook.Opacity = opacityValue;
            accountOption.Opacity = opacityValue;

            this.Loaded += new RoutedEventHandler(MailSettings_Loaded);

            textEditor.SetTextEditorPanelVisibility(Visibility.Collapsed);
        }

        private void MainWindow_HelpWindowShow(bool isShow)
        {
            // Reacts only when this page is the one shown and the wizard is visible, so help for
            // other pages is not replaced.
            if (AppInfo.Wizard.CurrentPage is MailSettings && AppInfo.IsWizardShown)
            {
                if (isShow)
                {
                    ShowHelpManager.CleanHelpWindow();
                    // Clears any earlier help, then queues four help windows for the account box,
                    // recipient list, subject and editor before showing them.
                    ShowHelpManager.ShowWindows.Add(new HelpWindow(accountsComboBox, HelpPlacements.HelpPlacement.Top, Lang.@_("mailsender.help.mailSet.sender", "Your current account. From this account you send your mails."), 0));

                    ShowHelpManager.ShowWindows.Add(new HelpWindow(recipientList, HelpPlacements.HelpPlacement.Right, Lang.@_("mailsender.help.mailSet.recipient", "The mail is sent to all registered contacts."), 100));
                    ShowHelpManager.ShowWindows.Add(new HelpWindow(subjectTitle, HelpPlacements.HelpPlacement.Top, Lang.@_("mailsender.help.mailSet.subject", "Subject of the mails."), 200));
                    ShowHelpManager.ShowWindows.Add(new HelpWindow(textEditor, HelpPlacements.HelpPlacement.Bottom, Lang.@_("mailsender.help.mailSet.body", "You can write a message to the recipients."), 300));

                    ShowHelpManager.ShowHelp();
                }
                else
                {
                    ShowHelpManager.AbortHelp();
                }
            }
        }

        private void accountOption_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isAccountSet = true;
        }

        private void MailSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // The toggle lives inside the combo box template, so it is looked up here rather than
            // in the constructor, where the template may not be applied yet.
            comboBoxToggle = accountsComboBox.Template.FindName("comboBoxToggle", accountsComboBox) as ToggleButton;
            if (!comboBoxHandler)
            {
                comboBoxToggle.Click += new RoutedEventHandler(comboBoxToggle_Click);
                comboBoxHandler = true;
            }
            // Binds the combo box to the shared account list each time the page loads, then
            // reselects the current account.
            accountsComboBox.ItemsSource = AppInfo.Mail.Accounts;
            this.CurrentAccount();
        }

        private void comboBoxToggle_Click(object sender, RoutedEventArgs e)
        {
            // Opening the empty drop-down sends the user straight to the account settings dialog.
            if (AppInfo.Mail.Accounts.Count == 0)
            {
                this.showAccountSettings();
            }
        }

        private void MainWindow_IsWizardVisible(bool isWizardVisible)
        {
            if (isWizardVisible)
            {
                // The storyboards come from the page's resources, and the wizard's back button is
                // shown only while the wizard is visible.
                this.BeginStoryboard((Storyboard)this.Resources["WizardEnter"]);
                AppInfo.WizardNavigationControl.PreviousVisibility = System.Windows.Visibility.Visible;

                this.CurrentAccount();
            }
            else
            {
                this.BeginStoryboard((Storyboard)this.Resources["WizardLeave"]);
                AppInfo.WizardNavigationControl.PreviousVisibility = System.Windows.Visibility.Hidden;
            }
        }

        void WizardNavigationControl_BackToStartGui()
        {
            subjectTitle.Text = null;
        }

        private void accountOption_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isAccountSet)
            {
                showAccountSettings();
            }

            isAccountSet = false;
        }

        private void showAccountSettings()
        {

            AccountSettings accountSettings = new AccountSettings();
            // Rereading the current account afterwards lets the page reflect accounts added or
            // changed in the dialog.
            accountSettings.ShowModal(AppInfo.MainWindow);

            this.CurrentAccount();

        }

        public void CurrentAccount()
        {
            // With no accounts, both the selection and the DataContext are cleared, so bindings
            // show nothing. Otherwise the combo box selects AppInfo.Mail.CurrentAccount and the
            // page binds to it.
            if (AppInfo.Mail.Accounts.Count == 0)
            {
                this.accountsComboBox.SelectedItem = null;
                this.DataContext = null;
            }
            else
            {
                this.viewCurrentAccount();
                this.DataContext = AppInfo.Mail.CurrentAccount;
            }
        }


        private void opacity_MouseLeave(object sender, MouseEventArgs e)
        {
            // sender is expected to be an Image; any other element would leave myImage null.
            Image myImage = sender as Image;
            myImage.Opacity = opacityValue;
        }

        private void opacity_MouseEnter(object sender, MouseEventArgs e)
        {
            Image myImage = sender as Image;
            myImage.Opacity = 1;
        }

        private void addressBook_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled keeps it from bubbling further up the tree.
            e.Handled = true;
            ViewAddressBook MyAddressBook = new ViewAddressBook(addressBook);
            MyAddressBook.Execute();
        }

        private void senderComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is copied only while a current account already exists, so clearing the
            // box to null in CurrentAccount does not wipe AppInfo.Mail.CurrentAccount.
            if (accountsComboBox.SelectedItem != null && AppInfo.Mail.CurrentAccount != null)
            {
                AppInfo.Mail.CurrentAccount = accountsComboBox.SelectedItem as IAccount;
                // The index is stored alongside the account so both stay in step.
                AppInfo.Mail.CurrentIndex = accountsComboBox.SelectedIndex;
                this.DataContext = AppInfo.Mail.CurrentAccount;
            }
        }

        private void viewCurrentAccount()
        {
            if (AppInfo.Mail.CurrentAccount != null)
            {
                accountsComboBox.SelectedItem = AppInfo.Mail.CurrentAccount;
            }
        }

        public bool CanLeavePage(bool nextPage)
        {
            // Going back is always allowed; only forward navigation is checked.
            if (nextPage)
            {
                // Checks run in this order and stop at the first failure. No account opens the
                // account dialog; no recipients, or an invalid address still being edited, shows a
                // dialog; and no attachments shows a dialog. Only when all checks pass are the
                // subject and body copied into AppInfo.Mail.
                if (AppInfo.Mail.Accounts.Count == 0)
                {
                    this.showAccountSettings();
                    return false;
                }
                else if (AppInfo.Mail.Recipients.Count == 0)
                {
                    string title = Lang.@_("mailsender.dialog.titleNoneRecipient", "None recipient");
                    string message = Lang.@_("mailsender.dialog.messageNoneRecipient", "Please add recipient");
                    Dialog Message = new Dialog(title, message, true);
                    Message.ShowModal(AppInfo.MainWindow);
                    return false;
                }
                else if (AppInfo.Mail.Recipients.Count > 0)
                {
                    // A recipient in edit mode whose non-empty text fails address validation
                    // blocks leaving, and that text is shown in the dialog.
                    string focusIsOnItem = this.hasRecipientItemFocus();
                    if (focusIsOnItem != null)
                    {
                        RecipientWrongDialog MyRecipientWrongDialog = new RecipientWrongDialog(focusIsOnItem);
                        MyRecipientWrongDialog.ShowModal(AppInfo.MainWindow);
                        return false;
                    }
                }

                if (AppInfo.Mail.Attachments.Count == 0)
                {
                    string title = Lang.@_("mailsender.dialog.titleNoneAttachment", "None attachment");
                    string message = Lang.@_("mailsender.dialog.messageNoneAttachment", "Please add photos");
                    Dialog Message = new Dialog(title, message, true);
                    Message.ShowModal(AppInfo.MainWindow);
                    return false;
                }

                AppInfo.Mail.Subject = subjectTitle.Text;
                AppInfo.Mail.Body = textEditor.GetRichText();
            }
            return true;
        }

        private bool isContactChecked()
        {
            // Returns on the first checked contact; when none is checked, it logs that and returns
            // false.
            foreach (MailSender.Classes.Contact contact in AppInfo.Mail.Contacts)
            {
                if (contact.IsChecked == true)
                {
                    return true;
                }
            }
            log.Info("None contact was selected.");
            return false;
        }

        private string hasRecipientItemFocus()
        {
            foreach (RecipientControl item in AppInfo.Mail.Recipients)
            {
                // Returns the first such word, or null when every recipient is either not being
                // edited, empty or valid.
                if (item.IsEditMode && item.EditWord.Length > 0 && !item.IsAddressValidationOk(item.EditWord, false))
                {
                    return item.EditWord;
                }
            }
            return null;
        }

        public string HelpTopic
        {
            get { return Constants.HelpTopic_MailSettings; }
        }

        public IWizardPage Next { get; set; }

        public void OnEnter(bool nextPage)
        {
            AppInfo.Wizard.HideNavigationControl(false);
            AppInfo.Wizard.HideTitle(false);
        }

        public void OnEntered(bool nextPage)
        {
        }

        public void OnLeave(bool nextPage)
        {
            AppInfo.Wizard.ShowNavigationControl(true);
        }

        public IWizardPage Prev { get; set; }
    }
}
