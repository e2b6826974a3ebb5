/*
 * Holds one mail server's connection settings: a type fixed at construction, plus host name, port,
 * encryption mode, an address-as-username flag and an attachment capacity that is read back with a
 * margin. Every value comes from the single constructor. All of them except the type and the
 * capacity can be changed later through their properties.
 */
using System;
using System.Windows;
using Common;

namespace MailSender.Classes.EmailProvider
{
    public class Server : MailSender.Interfaces.IServer
    {
        #region Varibales

        private String serverType;
        private String hostname;
        private int port;
        /// <summary>
        /// The only constructor assigns this field and isAddressUsername, so these initial values
        /// are always replaced.
        /// </summary>
        private MailSender.Enumerations.Encryptions.Encryption mailEncryption = MailSender.Enumerations.Encryptions.Encryption.SslTls;
        private long attachmentCapacity;
        private bool isAddressUsername = true;

        #endregion

        #region Methods

        public Server(String serverType, String hostname, int port, MailSender.Enumerations.Encryptions.Encryption isSSL, long attachmentCapacity, bool isAddressUsername)
        {
            this.serverType = serverType;
            this.hostname = hostname;
            this.port = port;
            this.mailEncryption = isSSL;
            this.attachmentCapacity = attachmentCapacity;
            this.isAddressUsername = isAddressUsername;
        }
        #endregion

        #region Properties

        public String ServerType
        {
            get { return serverType; }
        }

        public String Hostname
        {
            get { return hostname; }
            set { hostname = value; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public MailSender.Enumerations.Encryptions.Encryption IsSSL
        {
            get { return mailEncryption; }
            set { mailEncryption = value; }
        }

        public long AttachmentCapacity
        {
            get 
            {
                // Reports 2.5% less than the stored capacity, with the cut truncated to a whole
                // number: 1,000,000 gives 1,000,000 - 25,000 = 975,000, and 1,001 gives 1,001 - 25
                // = 976.
                double dec = attachmentCapacity * 0.025;
                return attachmentCapacity - (long)dec;
            }
        }

        public bool IsAddressUsername
        {
            get { return isAddressUsername; }
            set { isAddressUsername = value; }
        }

        #endregion
    }
}
