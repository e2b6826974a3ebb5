/*
 * Help-topic identifiers for the mail sender's screens: picture view, mail settings, mail preview,
 * the account setup steps and the address book pages. Wizard pages return one of these from their
 * HelpTopic property, as the contact management page does with the address book management topic.
 */
namespace MailSender
{
    internal static class Constants
    {
        public static readonly string HelpTopic_PictureViewControl = "mailsender_pictureviewcontrol";
        public static readonly string HelpTopic_MailSettings = "mailsender_mailsettings";
        public static readonly string HelpTopic_MailPreview = "mailsender_mailpreview";
        public static readonly string HelpTopic_AccountSet_Managment = "mailsender_accountSet_managment";
        public static readonly string HelpTopic_AccountSet_UserSet = "mailsender_accountSet_user";
        public static readonly string HelpTopic_AccountSet_ProviderSet = "mailsender_accountSet_provider";
        public static readonly string HelpTopic_AccountSet_LoginTest = "mailsender_accountSet_loginTest";
        public static readonly string HelpTopic_AddressBook_Managment = "mailsender_addressBook_managment";
        public static readonly string HelpTopic_AddressBook_ContactSet = "mailsender_addressBook_contactSet";
    }
}
