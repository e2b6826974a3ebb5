/*
 * Wraps an existing contact in an editable copy. The constructor copies the address, both names
 * and the checked state into the base Contact, so edits change only the copy. Apply writes all
 * four values back to the wrapped contact.
 */
using MailSender.Classes;
using MailSender.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Common;

namespace MailSender.Classes
{
    public class ModifiedContact : Contact, IEditContact
    {
        private IContact originalContact;

        public ModifiedContact(IContact contact)
            : base(contact.Address, contact.FirstName, contact.LastName, contact.IsChecked)
        {
            originalContact = contact;
        }

        public IContact OriginalContact
        {
            get { return originalContact; }
        }

        public void Apply()
        {
            // The copied fields go back in the same set the constructor read, so a round trip with
            // no edits leaves the original unchanged.
            originalContact.Address = Address;
            originalContact.FirstName = FirstName;
            originalContact.LastName = LastName;
            originalContact.IsChecked = IsChecked;
        }

        public void Reset()
        {
        }
    }
}
