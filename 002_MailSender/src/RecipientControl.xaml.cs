/*
 * Shows one mail recipient, either as an editable entry or as a read-only label with a delete
 * button. The parameterless constructor makes a blank entry in edit mode, while the Contact
 * constructor shows an existing contact. On Loaded the template's "Text" box is found and, in edit
 * mode, given a binding that carries AddressValidationRule with explicit updates, so validation
 * runs only when IsAddressValidationOk pushes the text. Enter, the NewRecipient event and losing
 * focus all commit through that method. It resolves the contact from AppInfo.Mail.Contacts, marks
 * it checked and can append a fresh blank entry to AppInfo.Mail.Recipients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Common;
using System.Windows.Controls.Primitives;
using MailSender.Classes.ValidationRules;

namespace MailSender
{
    /// <summary>
    /// Interaction logic for RecipientControl.xaml
    /// </summary>
    public partial class RecipientControl : UserControl
    {
        #region - Member -

        /// <summary>
        /// Set by the parameterless constructor. It stays false for controls built from a Contact.
        /// </summary>
        private bool isEditMode = false;
        private TextBox textBox;
        private MailSender.Interfaces.IContact contact;
        private Popup popup;

        #endregion

        #region - Constructor -

        public RecipientControl()
        {
            InitializeComponent();
            this.isEditMode = true;
            init();
            this.contact = new MailSender.Classes.Contact("", "", "");
        }

        public RecipientControl(MailSender.Classes.Contact contact)
        {
            InitializeComponent();
            this.contact = contact;
            init();
        }

        void init()
        {
            // The delete button stays hidden until the entry holds a committed address.
            this.deleteAddress.Visibility = Visibility.Collapsed;

            this.editAddress.KeyUp += new KeyEventHandler(editAddress_KeyUp);

            this.deleteAddress.Click += new EventHandler(deleteAddress_Click);

            this.editAddress.NewRecipient +=new MailSender.Classes.RecipientTextBox.NewRecipientHandler(editAddress_NewRecipient);

            this.Loaded += new RoutedEventHandler(RecipientControl_Loaded);
        }

        void editAddress_NewRecipient()
        {
            string value = this.editAddress.Text;

            // Only the part before the first separator is kept. When both ',' and ';' occur, the
            // ';' cut is made on what the ',' cut left.
            if (value.Contains(","))
            {
                this.editAddress.Text = value = value.Substring(0, value.IndexOf(','));
            }
            if (value.Contains(";"))
            {
                this.editAddress.Text = value.Substring(0, value.IndexOf(';'));
            }

            IsAddressValidationOk(this.editAddress.Text, true);
        }

        void RecipientControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The inner TextBox comes from the control's template, so it exists only after Loaded.
            // EditWord and IsAddressValidationOk depend on it.
            this.textBox = this.editAddress.Template.FindName("Text", this.editAddress) as TextBox;
            if (this.isEditMode)
            {
                this.textBox.LostFocus += new RoutedEventHandler(textBox_LostFocus);

                this.textBox.Focus();

                // The explicit trigger keeps the rule from firing on each keystroke;
                // IsAddressValidationOk calls UpdateSource to run it.
                Binding binding = new Binding();
                binding.ValidationRules.Add(new AddressValidationRule());
                binding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
                binding.Mode = BindingMode.TwoWay;
                binding.Path = new PropertyPath(TextBox.TextProperty);
                this.textBox.SetBinding(TextBox.TextProperty, binding);
            }
            else
            {
                this.IsEditMode = false;
                this.textBox.Text = this.displayLabel();
                this.deleteAddress.Visibility = Visibility.Visible;
                this.textBox.IsReadOnly = true;
                this.textBox.IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// Skipped while the drop-down is open, so picking a suggestion neither commits nor removes
        /// the entry. Blank or space-only text removes this control from the recipient list. Any
        /// other text is committed without adding another entry.
        /// </summary>
        void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (isEditMode && !this.editAddress.IsDropDownOpen)
            {
                string text = this.editAddress.Text;
                if (text.Length > 0 && !isNoLetter(text))
                {
                    IsAddressValidationOk(text, false);
                }
                else
                {
                    AppInfo.Mail.Recipients.Remove(this);
                }
            }
        }

        /// <summary>
        /// Return commits and adds a new blank entry. Blank or space-only text is just cleared.
        /// </summary>
        void editAddress_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                string text = this.editAddress.Text;
                if (text.Length > 0 && !isNoLetter(text))
                {
                    IsAddressValidationOk(text, true);
                }
                else
                {
                    this.editAddress.Text = "";
                }
            }
        }

        /// <summary>
        /// True for an empty string or one made only of ' '; tabs and other whitespace count as
        /// letters. Example: "  " gives true, " a" gives false.
        /// </summary>
        bool isNoLetter(string value)
        {
            foreach (char c in value)
            {
                if (!c.Equals(' '))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region - Metohden -

        /// <summary>
        /// Validates the text box's current text through the binding, not the address argument,
        /// which is used only to look up the contact. Needs the edit-mode binding from Loaded. On
        /// success the entry turns read-only, shows the contact's label and checks the contact.
        /// Returns whether validation passed.
        /// </summary>
        public bool IsAddressValidationOk(string address, bool addNewRecipient)
        {
            BindingExpression bindingExpression = this.textBox.GetBindingExpression(TextBox.TextProperty);
            bindingExpression.UpdateSource();

            if (!bindingExpression.HasError)
            {
                this.IsEditMode = false;
                this.contact = getSelectedContact(address);
                this.editAddress.Text = this.displayLabel();
                this.deleteAddress.Visibility = Visibility.Visible;
                this.textBox.IsReadOnly = true;
                this.textBox.IsHitTestVisible = false;
                this.contactIsChecked(true);
                if (addNewRecipient)
                {
                    AppInfo.Mail.Recipients.Add(new RecipientControl());
                }
            }

            return !bindingExpression.HasError;
        }

        public void RefreshRecipient()
        {
            this.editAddress.Text = this.displayLabel();
        }

        /// <summary>
        /// A display name shorter than two characters falls back to the address: "A" shows the
        /// address, while "Ann" shows "Ann".
        /// </summary>
        string displayLabel()
        {
            if (this.Contact.DisplayName.Length > 1)
            {
                return this.Contact.DisplayName;
            }
            else
            {
                return this.Contact.Address;
            }
        }

        /// <summary>
        /// The first contact whose address is exactly equal, case included, wins. Otherwise a new
        /// Contact is made from the address and two empty strings.
        /// </summary>
        MailSender.Interfaces.IContact getSelectedContact(string address)
        {
            foreach (MailSender.Interfaces.IContact c in AppInfo.Mail.Contacts)
            {
                if (c.Address.Equals(address))
                {
                    return c;
                }
            }
            return new MailSender.Classes.Contact(address, "", "");
        }

        /// <summary>
        /// Updates only the first contact with this address, and writes IsChecked only when it
        /// differs from state.
        /// </summary>
        void contactIsChecked(bool state)
        {
            foreach (MailSender.Interfaces.IContact c in AppInfo.Mail.Contacts)
            {
                if (this.contact.Address.Equals(c.Address))
                {
                    if (c.IsChecked != state)
                    {
                        c.IsChecked = state;
                    }
                    break;
                }
            }
        }

        #endregion

        #region - Eventhandling -

        void deleteAddress_Click(object sender, EventArgs e)
        {
            AppInfo.Mail.Recipients.Remove(this);
        }

        /// <summary>
        /// Acts only when a popup exists. A confirmed delete unchecks the contact and removes this
        /// entry; either way the popup closes and the main window's blur is turned off.
        /// </summary>
        void deleteDialog_ContactDelete(bool isDeleted)
        {
            if (this.popup != null)
            {
                if (isDeleted)
                {
                    this.contactIsChecked(false);
                    AppInfo.Mail.Recipients.Remove(this);
                }
                popup.IsOpen = false;
                popup.StaysOpen = false;
                AppInfo.MainWindow.WindowsBlurEffect(false);
            }
        }

        #endregion

        #region - Properties -

        public bool IsEditMode
        {
            get { return this.isEditMode; }
            set { this.isEditMode = value; }
        }

        public MailSender.Interfaces.IContact Contact
        {
            get { return this.contact; }
            set { this.contact = value; }
        }

        /// <summary>
        /// Reads the inner template TextBox, so it can be used only after Loaded.
        /// </summary>
        public string EditWord
        {
            get { return this.textBox.Text; }
        }

        #endregion
    }
}
