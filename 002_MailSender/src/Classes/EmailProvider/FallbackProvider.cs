using System;
using System.Collections.Generic;
using MailSender.Classes;
using MailSender.Enumerations;
using static MailSender.Enumerations.Encryptions;
using MailSender.Interfaces;

namespace MailSender.Classes.EmailProvider
{
    /// <summary>
    /// The fallback provider handles the providers which are not defined in our librarys.
    /// </summary>
    public class FallbackProvider : IProvider
    {
        private string usernameType;
        private List<string> domains = new List<string>();
        private List<IServer> incomingServers = new List<IServer>();
        private List<IServer> outgoingServers = new List<IServer>();

        /// <summary>
        /// Creates a fallback provider for the given address.
        /// It will return the host defined in the address and set the username as the full address.
        /// </summary>
        /// <param name="address"></param>
        public FallbackProvider(Uri address)
        {
            // The only domain is the host part of the given Uri, and that same host is the basis
            // for every guessed server name.
            domains.Add(address.Host);
            usernameType = "address";

            // Add techinical data
            outgoingServers.Add(new Server("smtp", "smtp." + address.Host, 465, Encryption.SslTls, 0, true));       // SSL
            outgoingServers.Add(new Server("smtp", "smtp." + address.Host, 465, Encryption.STARTTLS, 0, true));   // TLS
            outgoingServers.Add(new Server("smtp", "smtp." + address.Host, 465, Encryption.None, 0, true));        // No security
            outgoingServers.Add(new Server("smtp", "smtp." + address.Host, 587, Encryption.SslTls, 0, true));       // SSL
            outgoingServers.Add(new Server("smtp", "smtp." + address.Host, 587, Encryption.STARTTLS, 0, true));     // TLS
            outgoingServers.Add(new Server("smtp", "smtp." + address.Host, 587, Encryption.None, 0, true));         // No security
            outgoingServers.Add(new Server("smtp", "smtp." + address.Host, 25, Encryption.None, 0, true));          // No security
            outgoingServers.Add(new Server("smtp", "mail." + address.Host, 465, Encryption.SslTls, 0, true));       // SSL
            outgoingServers.Add(new Server("smtp", "mail." + address.Host, 465, Encryption.STARTTLS, 0, true));     // TLS
            outgoingServers.Add(new Server("smtp", "mail." + address.Host, 465, Encryption.None, 0, true));         // No security
            outgoingServers.Add(new Server("smtp", "mail." + address.Host, 587, Encryption.SslTls, 0, true));       // SSL
            outgoingServers.Add(new Server("smtp", "mail." + address.Host, 587, Encryption.STARTTLS, 0, true));     // TLS
            outgoingServers.Add(new Server("smtp", "mail." + address.Host, 587, Encryption.None, 0, true));         // No security
            outgoingServers.Add(new Server("smtp", "mail." + address.Host, 25, Encryption.None, 0, true));          // No security
        }

        /// <summary>
        /// Returns the fallback provider's domains
        /// </summary>
        public List<string> Domains
        {
            get
            {
                return domains;
            }
        }

        /// <summary>
        /// Returns the full address as username.
        /// </summary>
        public string UsernameType
        {
            get
            {
                return usernameType;
            }
        }

        /// <summary>
        /// Returns an empty list as incoming servers.
        /// </summary>
        public List<IServer> IncomingServers
        {
            // No incoming servers are guessed, so this list is always empty.
            get
            {
                return incomingServers;
            }
        }

        /// <summary>
        /// Returns a guessed outgoing server with most commonly used options.
        /// </summary>
        public List<IServer> OutgoingServers
        {
            get
            {
                return outgoingServers;
            }
        }
    }
}
