/*
 * Copies an existing contact's address and names into a new Contact and adds an IsImported flag,
 * false until a caller sets it.
 */
using MailSender.Interfaces;

namespace MailSender.Classes {
    public class ImportContact : Contact {
        private bool isImported = false;
        public bool IsImported {
            get { return isImported; }
            set { isImported = value; }
        }

        public ImportContact(IContact contact)
            : base(contact.Address, contact.FirstName, contact.LastName) { 
        }
    }
}
