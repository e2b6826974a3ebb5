/*
 * Extends a contact with login credentials, host, port and server, plus flags the settings pages
 * read and set.
 */
namespace MailSender.Interfaces
{
    public interface IAccount : IContact
    {
        string Hostname { get; set; }
        /// <summary>
        /// When false, the provider settings page clears Password before applying the account.
        /// </summary>
        bool IsPasswordSaved { get; set; }
        bool IsTested { get; set; }
        string Password { get; set; }
        int Port { get; set; }
        IServer Server { get; set; }
        string Username { get; set; }
        bool IsCopyToMyself { get; set; }
    }
}
