/*
 * Adds Apply and Reset to IContact, like IEditAccount does for accounts.
 */
namespace MailSender.Interfaces
{
    public interface IEditContact : IContact
    {
        void Apply();
        void Reset();
    }
}
