using System.Collections.Generic;
using System.Collections.ObjectModel;
using MailSender.Classes;
using static MailSender.Enumerations.Encryptions;
using MailSender.Interfaces;

namespace MailSender.Classes
{
    /// <summary>
    /// Class to handle EditAccount data
    /// </summary>
    public class EditNewAccount : Account, IEditAccount
    {
        private ObservableCollection<IAccount> accounts;

        public EditNewAccount(ObservableCollection<IAccount> accounts, string address, string firstName, string lastName, string password, string username, bool isPasswordSaved, bool current, string hostname, int port, Encryption isSSL, long capacity, bool isTested)
            : base(address, firstName, lastName, password, username, isPasswordSaved, hostname, port, isSSL, capacity, isTested)
        {
            // The shared collection is kept so that Reset can take this newly added account back
            // out of it.
            this.accounts = accounts;
        }

        /// <summary>
        /// Apply
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Reset the data
        /// </summary>
        public void Reset()
        {
            // Remove the account that is in the list (newly added account)
            accounts.Remove(this);
        }
    }
}
