/*
 * Finds the mail provider for an email address by comparing the address's host with the domains of
 * each provider in AppInfo.Mail.Providers, in list order, so the first match wins. When no domain
 * matches, a FallbackProvider built from the address is returned. The string overload turns a
 * plain address into a mailto URI and then runs the same lookup. A separate lookup reads the
 * attachment capacity of the matching provider's first outgoing server.
 */
using System;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MailSender.Classes.EmailProvider
{
    public static class ServerFactory
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public static Interfaces.IProvider FindProvider(Uri address)
        {
            Interfaces.IProvider result;

            foreach(Interfaces.IProvider provider in AppInfo.Mail.Providers)
            {
                foreach (string host in provider.Domains)
                {
                    if (host.Equals(address.Host))
                    {
                        result = provider;
                        return result;
                    }
                }
            }

            // No provider lists this host, so the address itself seeds a fallback provider.
            return new FallbackProvider(address);
        }

        public static Interfaces.IProvider FindProvider(string address)
        {
            string temp = address;
            if(!temp.StartsWith("mailto:"))
            {
                temp="mailto:"+temp;
            }

            return ServerFactory.FindProvider(new Uri(temp));
        }

        public static long AttachmentSizeOfProvider(Uri address)
        {
            try
            {
                log.Info("ServerFactory.AttachmentSizeOfProvider: " + address.ToString());

                foreach (DBProvider provider in AppInfo.Mail.Providers)
                {
                    foreach (string host in provider.Domains)
                    {
                        if (host.Equals(address.Host))
                        {
                            // Only the first outgoing server's capacity counts. A provider with no
                            // outgoing servers, or a list entry that is not a DBProvider, throws
                            // here and ends in the catch, which returns 0.
                            return provider.OutgoingServers[0].AttachmentCapacity;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                log.Exception(ex);
                return 0;
            }

            return 0;
        }
    }
}
