/*
 * Editable copy of an account: the constructor copies the original's fields, including server SSL
 * and attachment capacity, into a new Account and keeps the original; Apply writes the edited
 * values back onto it, and Reset does nothing.
 */
using MailSender.Interfaces;

namespace MailSender.Classes {
    public class ModifiedAccount : Account, IEditAccount {
        private IAccount originalAccount = null;

        public ModifiedAccount(IAccount account)
            : base(account.Address, account.FirstName, account.LastName, account.Password, account.Username, account.IsPasswordSaved, account.Hostname, account.Port, account.Server.IsSSL, account.Server.AttachmentCapacity, account.IsTested) {
                originalAccount = account;
        }

        public IAccount OriginalAccount {
            get {
                return originalAccount;
            }
        }

        public void Apply() {
            originalAccount.Address = Address;
            originalAccount.FirstName = FirstName;
            originalAccount.LastName = LastName;
            originalAccount.Password = Password;
            originalAccount.Username = Username;
            originalAccount.IsPasswordSaved = IsPasswordSaved;
            originalAccount.Hostname = Hostname;
            originalAccount.Port = Port;
            // SSL is set on the original's existing Server object rather than replacing that
            // object.
            originalAccount.Server.IsSSL = Server.IsSSL;

            // The original is marked tested whatever the copy's own IsTested value was.
            originalAccount.IsTested = true;
        }

        public void Reset() {
            
        }
    }
}
