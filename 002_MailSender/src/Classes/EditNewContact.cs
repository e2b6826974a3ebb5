/*
 * Contact that keeps a reference to the collection it belongs to; Reset removes this instance from
 * that collection, and Apply changes nothing.
 */
using System.Collections.ObjectModel;
using MailSender.Interfaces;

namespace MailSender.Classes {
    public class EditNewContact : Contact, IEditContact {
        private ObservableCollection<IContact> contacts;

        public EditNewContact(ObservableCollection<IContact> contacts, string address, string firstName, string lastName)
            : base(address, firstName, lastName) { 
                this.contacts = contacts;
        }

        public void Apply() {
           
        }

        public void Reset() {
            contacts.Remove(this);
        }
    }
}
