/*
 * A read-only view of an attachment: preview image, source and temp-file URIs, temp-file size, and
 * an editable description.
 */
using System;
using System.Windows.Media;

namespace MailSender.Interfaces
{
    public interface IAttachment
    {
        ImageSource Preview { get; }
        string NewFileName { get; }
        string NameWithoutExtension { get; }

        Peru.Uri SourceUri { get; }
        Peru.Uri TempFileUri { get; }

        long FileSizeOfTemp { get; }

        string DescriptionText { get; set; }
    }
}
