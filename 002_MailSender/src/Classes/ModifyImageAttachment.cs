/*
 * Shrinks an image attachment and re-encodes it as JPEG into the attachment's temp file. If the
 * result is still larger than the allowed mail attachment size, the attachment is recorded as
 * large. ImagesModify loads the source with FreeImage and asks CalculateNewSize for target
 * dimensions from the quality step. An empty size means the original size is kept. It then
 * rescales with a bicubic filter, saves, disposes the bitmap and checks the temp file's size.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using FreeImageAPI;
using MailSender.Interfaces;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using System.IO;
using System;

namespace MailSender.Classes
{
    public class ModifyImageAttachment
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        private Update update = new Update();

        /// <summary>
        /// Synchronized locks on the instance, so calls on the same ModifyImageAttachment run one
        /// at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ImagesModify(ImageAttachment attachment, QualityStep step)
        {
            FileInfo sourceImage = new FileInfo(Pathes.UriToNativePath(attachment.SourceUri));
            // Passed by value, so CalculateNewSize can switch its own copy to Vertical for
            // portrait images without affecting this variable.
            Orientation orientation = Orientation.Horizontal;
            FreeImageBitmap fBitmap = new FreeImageBitmap(Pathes.UriToNativePath(attachment.SourceUri));
            Size neWSize = CalculateNewSize(fBitmap, step.DimValue, step.FactorValue, orientation);
            // CalculateNewSize returns an empty size when no downscaling applies; rescaling to the
            // bitmap's own size keeps a single save path for both cases.
            if (neWSize.IsEmpty)
            {
                neWSize = new Size(fBitmap.Width, fBitmap.Height);
            }
            fBitmap.Rescale(neWSize, FREE_IMAGE_FILTER.FILTER_BICUBIC);
            try
            {
                // The step's quality number is cast directly into the JPEG save flags handed to
                // FreeImage.
                fBitmap.Save(Pathes.UriToNativePath(attachment.TempFileUri),
                             FREE_IMAGE_FORMAT.FIF_JPEG, (FREE_IMAGE_SAVE_FLAGS)step.QualityValue);
            }
            catch (Exception ex)
            {
                // Save failures are logged with the source URI and not rethrown, so the size check
                // below still runs against whatever the temp file holds.
                log.Info("Image: " + attachment.SourceUri.ToString());
                log.Exception(ex);
            }
            fBitmap.Dispose();

            if (attachment.FileSizeOfTemp > AppInfo.Mail.AllowedAttachmentSize)
            {
                // Invoke runs the add on the application dispatcher's thread and blocks until it
                // finishes, so LargeAttachments is only changed there.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Action(() => 
                    {
                        AppInfo.Mail.LargeAttachments.Add(attachment);
                    }));
            }
        }
        #region CalculateNewSize

        /// <summary>
        /// Works from the longer side: if scaling by factorValue keeps it above dimValue, both
        /// sides are scaled by the factor; otherwise the longer side is set to dimValue and the
        /// shorter side keeps the aspect ratio. For example, 4000x3000 with dimValue 1024 and
        /// factor 0.5 gives 2000x1500, while factor 0.2 gives 800 ≤ 1024, so the ratio 1.333 yields
        /// 1024x768.
        /// </summary>
        public Size CalculateNewSize(FreeImageBitmap freeBitmap, int dimValue, double factorValue,
                                     Orientation orientation)
        {
            double bitmapvalue;
            double bitmapvalue2;

            if (freeBitmap.Height > freeBitmap.Width)
            {
                bitmapvalue = freeBitmap.Height;
                bitmapvalue2 = freeBitmap.Width;
                orientation = Orientation.Vertical;
            }
            else
            {
                bitmapvalue = freeBitmap.Width;
                bitmapvalue2 = freeBitmap.Height;
            }
            // A dimValue of zero or less, or an image whose longer side is already below dimValue,
            // falls through to the empty size, which the caller reads as "keep original size".
            if (dimValue > 0 && bitmapvalue >= dimValue)
            {
                if (((bitmapvalue)*factorValue) > dimValue)
                {
                    return new Size(Convert.ToInt32(freeBitmap.Width*factorValue), Convert.ToInt32(freeBitmap.Height*factorValue));
                }
                else
                {
                    double valueFactor = bitmapvalue/bitmapvalue2;

                    if (orientation == Orientation.Horizontal)
                    {
                        return new Size(dimValue,
                                        Convert.ToInt32(dimValue/(valueFactor)));
                    }
                    return new Size(Convert.ToInt32(dimValue/(valueFactor)),
                                    dimValue);
                }
            }
            return new Size(0, 0);
        }
        #endregion
    }
}
