/*
 * Reads one provider element from an XML configuration into a provider description: its id
 * attribute, its domains, its username type, and its lists of incoming and outgoing servers. Load
 * walks the child elements in document order and hands each server element, with the current
 * address-username flag, to a DBServer; the properties return the lists themselves, not copies.
 */
using System.Collections.Generic;
using System.Xml;
using MailSender.Interfaces;

namespace MailSender.Classes.EmailProvider
{
    public class DBProvider : IProvider
    {
        private string providerType;
        private string usernameType;

        /// <summary>
        /// Set only after a username element whose text is exactly "address" has been read; it
        /// starts out false.
        /// </summary>
        private bool isAddressUsername;
        public DBProvider()
        { }

        public void Load(XmlNode node)
        {
            if (node.Attributes["id"] != null)
            {
                this.providerType = node.Attributes["id"].InnerText;
            }
            XmlNodeList nodes = node.ChildNodes;

            foreach (XmlNode item in nodes)
            {
                if (item.Name.Equals("domain"))
                {
                    // Domains are stored lower-cased, so "Example.COM" is kept as "example.com".
                    domains.Add(item.InnerText.ToLower());
                }
                if (item.Name.Equals("username"))
                {
                    this.usernameType = item.InnerText;
                    if (usernameType.Equals("address"))
                    {
                        this.isAddressUsername = true;
                    }
                }
                if (item.Name.Equals("incomingServer"))
                {
                    // The flag is passed when the server is built, so a server element that comes
                    // before the username element gets false.
                    IServer incomingServer = new DBServer(item, isAddressUsername);
                    this.incomingServers.Add(incomingServer);
                }
                if (item.Name.Equals("outgoingServer"))
                {
                    IServer outgoingServer = new DBServer(item, isAddressUsername);
                    this.outgoingServers.Add(outgoingServer);
                }
            }
        }

        public string UsernameType { get { return usernameType; } }
        private List<string> domains = new List<string>();
        public List<string> Domains
        {
            get { return domains; }
        }

        private List<IServer> incomingServers = new List<IServer>();
        public List<IServer> IncomingServers
        {
            get { return incomingServers; }
        }

        private List<IServer> outgoingServers = new List<IServer>();
        public List<IServer> OutgoingServers
        {
            get { return outgoingServers; }
        }

    }
}
