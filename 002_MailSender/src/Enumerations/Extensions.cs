/*
 * Image file extensions as enum members, numbered from zero in order; some are alternate spellings
 * of one format.
 */
namespace MailSender.Enumerations
{
    public static class Extensions
    {
        public enum Extension : int
        {
            jpg,
            jif,
            jpeg,
            jpe,
            bmp,
            gif,
            png,
            tif,
            tiff,
            jng,
            mng
        }
    }
}
