/*
 * A contact's name parts and address, plus checked and modified flags; DisplayName has no setter.
 */
namespace MailSender.Interfaces
{
    public interface IContact
    {
        string Address { get; set; }
        string DisplayName { get; }
        string FirstName { get; set; }
        bool IsChecked { get; set; }
        bool IsModified { get; set; }
        string LastName { get; set; }
    }
}
