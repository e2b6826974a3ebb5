/*
 * Defines the encryption choices whose int values are sent to the native mail library.
 */
namespace MailSender.Interop
{
    public class Types
    {
        public enum EncryptionType : int
        {
            None = 0,
            StartTSL = 1,
            SSLTSL = 2,
        }
    }
}
