/*
 * One server's host, port and encryption; IsSSL holds an Encryption mode, which the settings page
 * sets from a list index.
 */
using MailSender.Enumerations;

namespace MailSender.Interfaces
{
    public interface IServer
    {
        string ServerType { get;}
        string Hostname { get; set;}
        int Port { get; set;}
        Encryptions.Encryption IsSSL { get; set;}
        long AttachmentCapacity { get;}
        bool IsAddressUsername { get; set; }
    }
}
