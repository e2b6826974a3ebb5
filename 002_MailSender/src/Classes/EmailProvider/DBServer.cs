/*
 * Builds a mail server description from one XML server element. The constructor reads the required
 * type attribute and, when present, the hostname, port, socketType and capacity child elements,
 * keeping defaults for any element that is missing. The properties then expose these values.
 * AttachmentCapacity is reduced by a reserve each time it is read, so callers never see the raw
 * stored capacity.
 */
using System;
using System.Xml;

using MailSender.Interfaces;

namespace MailSender.Classes.EmailProvider
{
    public class DBServer : IServer
    {
        private string serverType;
        private string hostname;
        private int port;
        private long attachmentCapacity;
        /// <summary>
        /// Default used when the element has no socketType child.
        /// </summary>
        private MailSender.Enumerations.Encryptions.Encryption mailEncryption = MailSender.Enumerations.Encryptions.Encryption.SslTls;
        private bool isAddressUsername;

        public DBServer(XmlNode node, bool isAddressUsername)
        {
            // Unlike the child elements, the type attribute is not null-checked, so a node without
            // it throws NullReferenceException here.
            this.serverType = node.Attributes["type"].InnerText;
            this.isAddressUsername = isAddressUsername;
            
                if (node["hostname"] != null) { this.hostname = node["hostname"].InnerText; }
                // Non-numeric port text throws FormatException from Convert.ToInt32. A missing
                // port element leaves the port at 0.
                if (node["port"] != null) { this.port = Convert.ToInt32(node["port"].InnerText); }
                if (node["socketType"] != null)
                {
                    string encryption = node["socketType"].InnerText;

                    // Matching is exact and case-sensitive: "ssl", "TLS" or any other text falls
                    // through to None.
                    if (encryption.Equals("SSL"))
                    {
                        this.mailEncryption = MailSender.Enumerations.Encryptions.Encryption.SslTls;
                    }
                    else if (encryption.Equals("STARTTLS"))
                    {
                        this.mailEncryption = MailSender.Enumerations.Encryptions.Encryption.STARTTLS;
                    }
                    else
                    {
                        this.mailEncryption = MailSender.Enumerations.Encryptions.Encryption.None;
                    }
                }
                // Without a capacity element the stored value stays 0, so AttachmentCapacity also
                // returns 0.
                if (node["capacity"] != null) { this.attachmentCapacity = Convert.ToInt64(node["capacity"].InnerText); }
        }

        #region Getters/Setters
        public string ServerType { 
            get { return this.serverType; } 
        }
        public string Hostname { 
            get { return this.hostname; } 
            set { this.hostname = value; } 
        }
        public int Port { 
            get { return this.port; } 
            set { this.port = value; } 
        }
        /// <summary>
        /// Holds the full encryption mode (SslTls, STARTTLS or None) rather than a true/false flag.
        /// </summary>
        public MailSender.Enumerations.Encryptions.Encryption IsSSL { 
            get { return this.mailEncryption; }
            set { this.mailEncryption = value; } 
        }
        public long AttachmentCapacity { 
            get { 
                
                // Reserving 2,5 percent capacity for sending mails in base64
                double cap         = this.attachmentCapacity * 0.025;
                // The cast truncates the reserve toward zero. A capacity of 10,000,000 reserves
                // 250,000 and returns 9,750,000. A capacity of 39 reserves 0.975, which becomes 0,
                // so 39 is returned unchanged.
                long capacityLong  = (long)cap; 
                long userCapacity  = this.attachmentCapacity - capacityLong;
                return userCapacity;
            } 
        }
        public bool IsAddressUsername { 
            get { return this.isAddressUsername;} 
            set { this.isAddressUsername = value; } 
        }
        #endregion

    }
}
