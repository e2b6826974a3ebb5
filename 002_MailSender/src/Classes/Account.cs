/*
 * Models a sending mail account: the contact data inherited from Contact, plus SMTP credentials
 * and one outgoing IServer. The constructor builds that server from the host, port, encryption and
 * capacity arguments, always with the protocol string "smtp". Changing the username, password,
 * server, host or port clears isTested, and so does switching IsPasswordSaved on, so a login check
 * must run again before the account counts as tested. None of these setters raise PropertyChanged.
 */
using MailSender.Classes.EmailProvider;
using static MailSender.Enumerations.Encryptions;
using MailSender.Interfaces;
using System.Linq;

namespace MailSender.Classes
{
    public class Account : Contact, IAccount
    {
        private static Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public Account(string address, string firstName, string lastName, string password, string username, bool isPasswordSaved, string hostname, int port, Encryption isSSL, long capacity, bool isTested)
            : base(address, firstName, lastName)
        {

            this.password = password;
            this.isPasswordSaved = isPasswordSaved;
            this.username = username;
            this.isTested = isTested;

            bool emailUsername = false;
            if (username.Contains('@'))
            {
                emailUsername = true;
            }
            this.server = new Server("smtp", hostname, port, isSSL, capacity, emailUsername);
        }

        #region Properties
        private string username;
        public string Username
        {
            get { return username; }
            set { this.username = value; this.isTested = false; }
        }

        private string password;
        public string Password
        {
            get { return password; }
            set { this.password = value; this.isTested = false; }
        }

        private bool isPasswordSaved;
        public bool IsPasswordSaved
        {
            get { return this.isPasswordSaved; }
            // Only switching it on resets the test flag; switching it off keeps the tested state.
            set { this.isPasswordSaved = value; if (value) { this.isTested = false; } }
        }

        private IServer server;
        private bool isTested;

        private bool isCopyToMyself;
        public bool IsCopyToMyself
        {
            get { return isCopyToMyself; }
            set { isCopyToMyself = value; }
        }

        public bool IsTested
        {
            get { return isTested; }
            set { isTested = value; }
        }
        #endregion

        #region IServer Members
        public string Hostname
        {
            get { return this.Server.Hostname; }
            // The host and port live on the IServer object itself, so these writes change whatever
            // instance Server currently holds.
            set
            {
                this.Server.Hostname = value;
                this.isTested = false;
            }
        }

        public int Port
        {
            get { return this.Server.Port; }
            set
            {
                this.Server.Port = value;
                this.isTested = false;
            }
        }

        public IServer Server
        {

            get { return server; }
            set { server = value; this.isTested = false; }
        }
        #endregion
    }
}
