/*
 * An account under edit; the provider settings page calls Apply when it is left forward.
 */
namespace MailSender.Interfaces
{
    public interface IEditAccount: IAccount
    {
        void Apply();
        void Reset();
    }
}
