/*
 * Holds one address-book entry (address, first name and last name) and reports changes to WPF
 * bindings through INotifyPropertyChanged. Each setter that raises a notification also marks the
 * contact as modified, because OnPropertyChanged sets isModified after firing the event. The
 * constructors assign fields directly, so a new contact starts unmodified and raises nothing.
 * DisplayName has no field of its own, so the name and address setters announce it as well.
 */
using System;
using MailSender.Interfaces;
using System.ComponentModel;

namespace MailSender.Classes
{
    public class Contact : INotifyPropertyChanged, IContact
    {
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Propertys

        private string firstName;
        /// <summary>
        /// Public property of just the first name.
        /// </summary>
        public string FirstName
        {
            get { return firstName; }
            set
            {
                firstName = value;
                OnPropertyChanged("FirstName");
                OnPropertyChanged("DisplayName");
            }
        }

        private string lastName;
        /// <summary>
        /// Public property for the contact's last name
        /// </summary>
        public string LastName
        {
            get { return lastName; }
            set
            {
                lastName = value;
                OnPropertyChanged("LastName");
                OnPropertyChanged("DisplayName");
            }
        }

        private string address;
        /// <summary>
        /// Public property for the contact's address
        /// </summary>
        public string Address
        {
            get { return address; }
            set
            {
                address = value;
                OnPropertyChanged("Address");
                OnPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Set to true by every notifying setter; only the IsModified setter can turn it back to
        /// false.
        /// </summary>
        private bool isModified;
        public bool IsModified
        {
            get { return isModified; }
            set { isModified = value; }
        }

        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; OnPropertyChanged("IsChecked"); }
        }

        public string DisplayName
        {
            // Joined with one space, so a missing last name still leaves a trailing blank: "Anna"
            // and "" give "Anna ".
            get { return this.firstName + " " + this.lastName; }
        }

        #endregion

        #region Constructor


        public Contact(string address, string firstName, string lastName)
        {
            this.firstName = firstName;
            this.lastName = lastName;
            this.address = address;
        }

        public Contact(string address, string firstName, string lastName, bool isChecked)
        {
            this.firstName = firstName;
            this.lastName = lastName;
            this.address = address;
            this.isChecked = isChecked;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns only the address, so lists and controls that fall back to ToString show the bare
        /// address.
        /// </summary>
        public override String ToString()
        {
            return this.Address;
        }
        /// <summary>
        /// Call a property has changed.
        /// </summary>

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate into a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
            isModified = true;
        }

        #endregion

    }
}
