/*
 * Holds the shared state of a mail-sending session: accounts and the current one, contacts,
 * recipients, attachments, providers, message text, size limits and abort flags, mostly as plain
 * get/set properties. Accounts and contacts persist under HKEY_CURRENT_USER. Each list is stored
 * as a parent key with a Count value plus numbered subkeys (Account0, Account1 and Address0,
 * Address1), and the load and save methods must agree on that layout and on the value kinds.
 * Providers come from an XML file under the application path. The single registryKey field is
 * reused as a scratch handle by all four registry methods rather than held open.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Xml;
using Microsoft.Win32;
using MailSender.Interfaces;
using MailSender.Enumerations;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MailSender.Classes;
using MailSender.Classes.EmailProvider;
using MailSender.Classes.Security;
using Common;
using Peru;

namespace MailSender
{
    public class MailInfo
    {
        IAccount currentAccount;
        int currentIndex;
        IEditAccount editAccount;
        IEditContact editContact;
        ObservableCollection<IContact> contacts = new ObservableCollection<IContact>();
        ObservableCollection<IAccount> accounts = new ObservableCollection<IAccount>();
        ObservableCollection<RecipientControl> recipients = new ObservableCollection<RecipientControl>();
        ObservableCollection<IAttachment> attachments = new ObservableCollection<IAttachment>();
        ObservableCollection<IAttachment> lagreAttachments = new ObservableCollection<IAttachment>();
        ObservableCollection<string> failedFiles = new ObservableCollection<string>();
        ObservableCollection<IProvider> providers = new ObservableCollection<IProvider>();
        RegistryKey registryKey;
        string accountAddress;
        /// <summary>
        /// Both paths hang off Codeman.WindowsRegistryKey and are opened relative to
        /// Registry.CurrentUser.
        /// </summary>
        string registryPathAccounts = Codeman.WindowsRegistryKey + "\\Accounts";
        string registryPathAddressBook = Codeman.WindowsRegistryKey + "\\AddressBook";
        string subject = "";
        string body = "";
        string signature = "";
        long defaultSize = 4194304;
        int numberOfMails;
        long allowedAttachmentSize;
        QualityStep qualityStep;
        bool sendAbort;
        bool loginTestAbort;

        /// <summary>
        /// Reads the stored quality index from the registry, publishes it on
        /// AppInfo.QualityDimValue, and takes the matching entry of AppInfo.QualitySteps as the
        /// starting QualityStep.
        /// </summary>
        public MailInfo()
        {
            var qualitySteps = AppInfo.QualitySteps;
            AppInfo.QualityDimValue = RegistryManager.GetQualityDimValue();
            qualityStep = qualitySteps[AppInfo.QualityDimValue];
        }

        public void LoadProviders()
        {
            // ApplicationPath is joined by plain concatenation, so it must already end with a path
            // separator for Data\provider.xml to resolve beneath it.
            string fileName = ((AshApplication)System.Windows.Application.Current).ApplicationPath + "Data\\provider.xml";
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // Nothing here catches errors. A missing or malformed file makes Load throw, and a
            // document without a /Providers root leaves the node null, so the loop throws.
            doc.Load(fileName);
            XmlNode providers = doc.SelectSingleNode("/Providers");
            // Each child node becomes one DBProvider. The collection is not cleared first, so a
            // second call appends another copy of every provider.
            foreach (XmlNode node in providers.ChildNodes)
            {
                DBProvider Provider = new DBProvider();
                Provider.Load(node);
                this.providers.Add(Provider);
            }
        }

        public IAccount CurrentAccount
        {
            get { return currentAccount; }
            set { currentAccount = value; }
        }

        public IEditAccount EditAccount
        {
            get { return editAccount; }
            set { editAccount = value; }
        }

        public IEditContact EditContact
        {
            get { return editContact; }
            set { editContact = value; }
        }

        public ObservableCollection<IContact> Contacts
        {
            get { return contacts; }
            set { contacts = value; }
        }

        public ObservableCollection<RecipientControl> Recipients
        {
            get { return recipients; }
            set { recipients = value; }
        }

        public ObservableCollection<IAccount> Accounts
        {
            get { return accounts; }
            set { accounts = value; }
        }

        public ObservableCollection<IAttachment> Attachments
        {
            get { return attachments; }
            set { attachments = value; }
        }

        public ObservableCollection<IAttachment> LargeAttachments
        {
            get { return lagreAttachments; }
            set { lagreAttachments = value; }
        }

        public ObservableCollection<string> FailedFiles
        {
            get { return failedFiles; }
            set { failedFiles = value; }
        }

        

        public ObservableCollection<IProvider> Providers
        {
            get { return providers; }
        }



        public string AccountAddress
        {
            get { return accountAddress; }
            set { accountAddress = value; }
        }

        
        public string Subject
        {
            get { return this.subject; }
            set { this.subject = value; }
        }
        public string Body
        {
            get { return this.body; }
            set { this.body = value; }
        }
        public string Signature
        {
            get { return this.signature; }
            set { this.signature = value; }
        }
        public int NumberOfMails
        {
            get { return numberOfMails; }
            set { numberOfMails = value; }
        }
        /// <summary>
        /// Returns defaultSize minus 2.5 percent, truncated: 4194304 * 0.025 = 104857.6, cast to
        /// 104857, which gives 4089447.
        /// </summary>
        public long DefaultSize
        {
            get {
                double percentage = defaultSize * 0.025;
                return defaultSize - (long)percentage; 
            }
        }
        public long AllowedAttachmentSize
        {
            get { return allowedAttachmentSize; }
            set { allowedAttachmentSize = value; }
        }
        public QualityStep QualityStep
        {
            get { return qualityStep; }
            set { qualityStep = value; }
        }
        public int CurrentIndex
        {
            get { return currentIndex; }
            set { currentIndex = value; }
        }
        public bool SendAbort
        {
            get { return sendAbort; }
            set { sendAbort = value; }
        }
        public bool LoginTestAbort
        {
            get { return loginTestAbort; }
            set { loginTestAbort = value; }
        }

        /// <summary>
        /// Sums the bytes of each ImageAttachment's temp file and ignores other attachment kinds. A
        /// file that cannot be opened is logged and counts as 0, so the method returns a smaller
        /// total instead of failing.
        /// </summary>
        public long ModifiedImageSizes()
        {
            long sum = 0;

            foreach (IAttachment item in this.Attachments)
            {
                if (item is ImageAttachment)
                {
                    try
                    {
                        string filename = Pathes.UriToNativePath(item.TempFileUri);
                        // Opened read-only with FileShare.Read, so it can be measured while other
                        // readers hold it.
                        System.IO.FileStream stream = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                        long length = stream.Length;
                        stream.Close();
                        sum += length;
                    }
                    catch (Exception e)
                    {
                        log.Exception(e);
                    }
                }
            }

            return sum;

        }

        /// <summary>
        /// Same walk as ModifiedImageSizes but over the original source files, so the two totals
        /// can be compared.
        /// </summary>
        public long OrignialImageSizes()
        {
            long sum = 0;

            foreach (IAttachment item in this.Attachments)
            {
                if (item is ImageAttachment)
                {
                    try
                    {
                        string filename = Pathes.UriToNativePath(item.SourceUri);
                        System.IO.FileStream stream = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                        long length = stream.Length;
                        stream.Close();
                        sum += length;
                    }
                    catch (Exception e)
                    {
                        log.Exception(e);
                    }
                }
            }

            return sum;

        }

        /// <summary>
        /// Clears Accounts, then reads the layout SaveAccounts writes. The (int) and (long) casts
        /// expect Count, Current and Port as DWORD and AttachmentSize as QWORD. A value of another
        /// kind throws InvalidCastException, which is not caught here. If the parent key is
        /// missing, only the clear happens.
        /// </summary>
        public void LoadAccounts()
        {
            this.Accounts.Clear();
            registryKey = Registry.CurrentUser.OpenSubKey(registryPathAccounts);
            if (registryKey != null)
            {
                // Count and Current default to 0 when absent, so a parent key without Count loads
                // no accounts.
                int count = (int)registryKey.GetValue("Count", 0);
                currentIndex = (int)registryKey.GetValue("Current", 0);
                registryKey.Close();
                if (count > 0)
                {
                    int loop = 0;
                    while (loop < count)
                    {
                        // The counter advances even when a subkey is missing, so a gap is skipped
                        // and the loaded accounts are packed without it. Current is then used as
                        // an index into this packed list.
                        string subName = "Account" + (loop++);
                        registryKey = Registry.CurrentUser.OpenSubKey(registryPathAccounts + "\\" + subName);
                        if (registryKey != null)
                        {
                            string address = (string)registryKey.GetValue("Address", "");
                            string encryptedPassword = (string)registryKey.GetValue("Password", "");
                            string password;
                            bool passwordSaved;
                            // An empty or absent Password value means no password was stored: the
                            // account gets an empty password and passwordSaved false.
                            if (encryptedPassword != "")
                            {
                                password = Encryption.DecryptString(encryptedPassword, AppInfo.EncryptionKey);
                                passwordSaved = true;
                            }
                            else
                            {
                                password = "";
                                passwordSaved = false; 
                            }
                            
                            string firstName = (string)registryKey.GetValue("FirstName", "");
                            string lastName = (string)registryKey.GetValue("LastName", "");
                            string username = (string)registryKey.GetValue("Username", "");
                            string hostname = (string)registryKey.GetValue("Hostname", "");
                            int port = (int)registryKey.GetValue("Port", 0);
                            Encryptions.Encryption socketType = Encryptions.Encryption.None;
                            // Only the exact strings SSL and STARTTLS select encryption. Anything
                            // else, including the "plain" that SaveAccounts writes, maps to None.
                            string type = (string)registryKey.GetValue("SocketType", "");
                            if (type.Equals("SSL")) { socketType = Encryptions.Encryption.SslTls; }
                            if (type.Equals("STARTTLS")) { socketType = Encryptions.Encryption.STARTTLS; }
                            long attachmentSize = (long)registryKey.GetValue("AttachmentSize", (long)0);
                            this.Accounts.Add(new Account(address, firstName, lastName, password, username, passwordSaved, hostname, port, socketType, attachmentSize, true));
                            registryKey.Close();
                        }
                    }
                }
                // A stored Current at or past the loaded accounts falls back to the first one. With
                // no accounts loaded, CurrentAccount keeps its previous value.
                if (this.Accounts.Count > 0 && currentIndex < this.Accounts.Count)
                {
                    this.CurrentAccount = this.Accounts[currentIndex];
                }
                else if (this.Accounts.Count > 0)
                {
                    this.CurrentAccount = this.Accounts[0];
                }
            }
            log.Info("load Accounts");
        }

        /// <summary>
        /// Writes one AccountN subkey per account in list order, then Count and Current on the
        /// parent key. Subkeys left over from a longer earlier list stay in place but lie beyond
        /// Count, so LoadAccounts ignores them. Count is written only after the loop, so a failure
        /// partway is logged and the previous Count remains.
        /// </summary>
        public void SaveAccounts()
        {
            int count = 0;
            try
            {
                // Each item is cast to Account, and an IAccount of another type throws
                // InvalidCastException, which the catch below logs.
                foreach (Account account in this.Accounts)
                {
                    string subKey = this.registryPathAccounts + "\\Account" + (count++);
                    registryKey = Registry.CurrentUser.CreateSubKey(subKey);
                    registryKey.SetValue("Address", account.Address);
                    if (account.IsPasswordSaved)
                    {
                        // Save current password with encrypted now. Before was pure text.
                        registryKey.SetValue("Password", Encryption.EncryptString(account.Password, AppInfo.EncryptionKey.ToString()));
                    }
                    else
                    {
                        // When the password is not kept, any stored Password value is removed. A
                        // separate read handle checks that the value exists first, since
                        // DeleteValue(string) throws for a missing value.
                        RegistryKey myKey = Registry.CurrentUser.OpenSubKey(subKey);
                        if (myKey != null)
                        {
                            if (myKey.GetValue("Password") != null)
                            {
                                registryKey.DeleteValue("Password");
                            }
                            myKey.Close();
                        }
                    }
                    registryKey.SetValue("FirstName", account.FirstName);
                    registryKey.SetValue("Username", account.Username);
                    registryKey.SetValue("LastName", account.LastName);
                    registryKey.SetValue("Hostname", account.Server.Hostname);
                    // DWord for Port and QWord for AttachmentSize match the int and long casts in
                    // LoadAccounts.
                    registryKey.SetValue("Port", account.Server.Port, RegistryValueKind.DWord);
                    if (account.Server.IsSSL == Encryptions.Encryption.SslTls)
                    {
                        registryKey.SetValue("SocketType", "SSL");
                    }
                    else if (account.Server.IsSSL == Encryptions.Encryption.STARTTLS)
                    {
                        registryKey.SetValue("SocketType", "STARTTLS");
                    }
                    else
                    {
                        registryKey.SetValue("SocketType", "plain");
                    }
                    registryKey.SetValue("AttachmentSize", account.Server.AttachmentCapacity, RegistryValueKind.QWord);
                    registryKey.Close();
                }
                registryKey = Registry.CurrentUser.CreateSubKey(this.registryPathAccounts);
                registryKey.SetValue("Count", count, RegistryValueKind.DWord);

                // A currentIndex past the saved accounts is stored as 0. For example, with 2
                // accounts and currentIndex 3, Current becomes 0.
                if (currentIndex < count)
                {
                    registryKey.SetValue("Current", currentIndex, RegistryValueKind.DWord);
                }
                else
                {
                    registryKey.SetValue("Current", 0, RegistryValueKind.DWord);
                }
                registryKey.Close();
                log.Info("save Accounts");
            }
            catch (Exception exp)
            {
                log.Info("Accounts not saved");
                log.Exception(exp);
            }
        }

        /// <summary>
        /// Mirrors SaveAccounts for the address book: AddressN subkeys, then Count. As there, stale
        /// subkeys past Count stay but are never read back, and a failure before Count leaves the
        /// old Count.
        /// </summary>
        public void SaveContacts()
        {
            int count = 0;
            try
            {
                foreach (Contact contact in this.Contacts)
                {
                    // Null fields are stored as empty strings because RegistryKey.SetValue rejects
                    // a null value.
                    string address = contact.Address != null ? contact.Address : "";
                    string firstName = contact.FirstName != null ? contact.FirstName : "";
                    string lastName = contact.LastName != null ? contact.LastName : "";
                    string subKey = this.registryPathAddressBook + "\\Address" + (count++);
                    registryKey = Registry.CurrentUser.CreateSubKey(subKey);
                    registryKey.SetValue("Address", address);
                    registryKey.SetValue("FirstName", firstName);
                    registryKey.SetValue("LastName", lastName);
                    registryKey.Close();
                }
                registryKey = Registry.CurrentUser.CreateSubKey(this.registryPathAddressBook);
                registryKey.SetValue("Count", count, RegistryValueKind.DWord);
                registryKey.Close();

                log.Info("save Contacts");
            }
            catch (Exception exp)
            {
                log.Info("Contacts not saved");
                log.Exception(exp);
            }
        }

        /// <summary>
        /// Clears Contacts, then reads Count and each AddressN subkey written by SaveContacts,
        /// skipping any missing subkey. If the AddressBook key is absent, the list stays empty.
        /// </summary>
        public void LoadContacts()
        {
            this.Contacts.Clear();
            registryKey = Registry.CurrentUser.OpenSubKey(registryPathAddressBook);

            if (registryKey != null)
            {
                int count = (int)registryKey.GetValue("Count", 0);
                registryKey.Close();
                if (count > 0)
                {
                    int loop = 0;
                    while (loop < count)
                    {
                        string subName = "Address" + (loop++);
                        registryKey = Registry.CurrentUser.OpenSubKey(registryPathAddressBook + "\\" + subName);
                        if (registryKey != null)
                        {
                            string address = (string)registryKey.GetValue("Address", "");
                            string firstName = (string)registryKey.GetValue("FirstName", "");
                            string lastName = (string)registryKey.GetValue("LastName", "");
                            this.Contacts.Add(new Contact(address, firstName, lastName));
                            registryKey.Close();
                        }
                    }
                }
            }
            log.Info("load Contacts");
        }

        
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    }
}
