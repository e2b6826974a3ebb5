/*
 * Encryption modes a server can use, numbered 0 to 2 in order.
 */
namespace MailSender.Enumerations
{
    public static class Encryptions
    {
        public enum Encryption : int
        {
            None = 0,
            STARTTLS,
            SslTls
        }
    }
}
