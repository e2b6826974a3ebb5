/*
 * A provider's domains, username style and servers; the settings page takes the first outgoing
 * server and checks UsernameType for "address".
 */
using System.Collections.Generic;

namespace MailSender.Interfaces
{
    public interface IProvider
    {
        List<string> Domains { get;}
        string UsernameType { get;}
        List<IServer> IncomingServers { get;}
        List<IServer> OutgoingServers { get;}
    }
}
