/*
 * Refreshes every MailPreview registered in AppInfo.UpdateList with the current modified image
 * size. It writes the size as a unit string into the preview's label, passes the raw size to
 * ChangedNumberOfMails and refreshes the original-size content; entries of other types are
 * skipped.
 */
namespace MailSender.Classes
{
    using Forms = System.Windows.Forms;

    public class Update
    {
        public void UpdateMessageSizeLabel()
        {
            for(int i = 0; i < AppInfo.UpdateList.Count; i++)
            {
                if(AppInfo.UpdateList[i] is MailPreview)
                {
                    MailPreview mailpreview = (MailPreview)AppInfo.UpdateList[i];
                    long size = AppInfo.Mail.ModifiedImageSizes();
                    mailpreview.modifiedSize.Content = Utils.GenerateSizeUnitString(size);
                    mailpreview.ChangedNumberOfMails(size);
                    mailpreview.SetOriginalSizeContent();
                }
            }
        }
    }
}
