/*
 * Represents one image picked for mailing. It remembers the source file, reserves a temp file with
 * a .jpg extension, and builds a colour and a grey thumbnail for display. Thumbnails are built
 * lazily: the first read of Preview calls LoadPreview, which decodes the source with FreeImage,
 * encodes the colour thumbnail, then greys the same bitmap in place through imageGrey. The random
 * tilt and tesa values are drawn once in the constructor and stay fixed for the object's life.
 * Width, ScaleDelete and CanDelete raise change notifications, and each Width change also
 * recomputes Height.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using FreeImageAPI;
using Ash_Inet;
using MailSender;
using MailSender.Interfaces;
using Peru;
using Microsoft.Win32;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MailSender.Classes
{
    public class ImageAttachment : IAttachment, INotifyPropertyChanged
    {
        string newFileName;
        string nameWithoutExt;
        System.Windows.Media.ImageSource bitmapImage;
        System.Windows.Media.Imaging.BitmapImage bitmapImageColor;
        System.Windows.Media.Imaging.BitmapImage bitmapImageGrey;

        ModifyImageAttachment modifyImage = new ModifyImageAttachment();

        Peru.Uri sourceUri;
        Peru.Uri tempFileUri;

        int rotationItemAngle;
        int rotationTesaLeftAngle = -45;
        int rotationTesaRightAngle = -45;
        int angleTesa = 50;
        int tesaCount = 50;
        double height = AppInfo.NormalItemHeight;
        double width = AppInfo.NormalItemWidth;
        double controlAspect = AppInfo.NormalItemHeight / AppInfo.NormalItemWidth; // sets the expected aspect initially
        double scaleDelete = 1.0;
        bool canDelete = true;

        public ImageAttachment(Peru.Uri sourceUri)
        {
            this.sourceUri = sourceUri;
            this.nameWithoutExt = Utils.GenerateDisplayName(sourceUri, false); 
            string extension = Pathes.GetFileExtension(sourceUri).ToLower();
            // After lower-casing, any extension other than .jpg is replaced. So "a.JPG" keeps
            // .jpg, while "a.png" or "a.jpeg" become .jpg, both for the temp file and for
            // NewFileName.
            if (!(extension.Equals(".jpg")))
            {
                extension = ".jpg";
            }
            this.tempFileUri = Peru.System.CreateTempFile("PhotoMailer", extension);


            this.newFileName = nameWithoutExt + extension;
            // Random.Next excludes its upper bound, so the item tilt is -10..9 degrees and
            // TesaCount is 0, 1 or 2. Each tesa angle is -45 plus a value in -50..49, giving
            // -95..4.
            rotationItemAngle = AppInfo.RotateItemRandom.Next(-10, 10);
            tesaCount = AppInfo.TesaRandom.Next(0, 3);
            rotationTesaLeftAngle = rotationTesaLeftAngle + AppInfo.RotateItemRandom.Next(angleTesa * (-1), angleTesa);
            rotationTesaRightAngle = rotationTesaRightAngle + AppInfo.RotateItemRandom.Next(angleTesa * (-1), angleTesa);            
        }

        /// <summary>
        /// Reads the length from disk on every call, so it reflects whatever was last written to
        /// the temp file. FileInfo.Length throws if that file does not exist.
        /// </summary>
        public long FileSizeOfTemp
        {
            get
            {
                FileInfo info = new System.IO.FileInfo(Pathes.UriToNativePath(this.TempFileUri));
                return info.Length;
            }
        }

        public int RotationItemAngle
        {
            get { return rotationItemAngle; }
        }

        public int RotationTesaLeftAngle
        {
            get { return rotationTesaLeftAngle; }
        }

        public int RotationTesaRightAngle
        {
            get { return rotationTesaRightAngle; }
        }

        public int TesaCount
        {
            get { return tesaCount; }
        }

        public double ScaleDelete
        {
            get { return scaleDelete; }
            set
            {
                scaleDelete = value;
                this.OnPropertyChanged("ScaleDelete");
            }
        }

        public bool CanDelete
        {
            get { return canDelete; }
            set
            {
                canDelete = value;
                this.OnPropertyChanged("CanDelete");
            }
        }

        public System.Windows.Media.Imaging.BitmapImage BitmapImageColor
        {
            get
            {
                return bitmapImageColor;
            }
        }

        public System.Windows.Media.Imaging.BitmapImage BitmapImageGrey
        {
            get { return bitmapImageGrey; }
        }

        /// <summary>
        /// Lazy accessor: a cached bitmap is returned as is. Otherwise LoadPreview is tried; on
        /// failure it returns false, bitmapImage stays null and null is returned, so the next read
        /// tries again.
        /// </summary>
        public System.Windows.Media.ImageSource Preview
        {
            get
            {
                if (this.bitmapImage != null)
                {
                    return this.bitmapImage;
                }

                try
                {
                    LoadPreview();
                    return this.bitmapImage;
                }
                catch (Exception e)
                {
                    log.Exception(e);

                    Console.WriteLine("\n" + e.Message.ToString());
                }
                return null;
            }
            set
            {
                // Only a BitmapImage is kept. Any other ImageSource becomes null through the
                // as-cast, which makes the next get reload from the source file.
                this.bitmapImage = value as System.Windows.Media.Imaging.BitmapImage;
                this.OnPropertyChanged("Preview");
            }
        }

        /// <summary>
        /// Reports failure by returning false instead of throwing. On success it sets
        /// bitmapImageColor, points the cached preview at it, and fills bitmapImageGrey.
        /// </summary>
        public bool LoadPreview()
        {
            FreeImageBitmap img = null;
            try
            {
                
                string path = Pathes.UriToNativePath(this.sourceUri);
                img = new FreeImageBitmap(path);
                Size size = this.modifyImage.CalculateNewSize(img, 200, 0.0, System.Windows.Controls.Orientation.Horizontal);
                img.Rescale(size, FREE_IMAGE_FILTER.FILTER_BICUBIC);

                // The FreeImage bitmap goes through an in-memory PNG because a WPF BitmapImage is
                // built from an encoded stream.
                Bitmap imgTest = img.ToBitmap();
                this.bitmapImageColor = new System.Windows.Media.Imaging.BitmapImage();
                MemoryStream stream = new MemoryStream();
                imgTest.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                imgTest.Dispose();

                this.bitmapImageColor.BeginInit();
                stream.Seek(0, SeekOrigin.Begin);
                // OnLoad makes EndInit decode the whole stream at once, which is what allows
                // disposing the stream right after. Freeze makes the image read-only and usable
                // from other threads.
                this.bitmapImageColor.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                this.bitmapImageColor.StreamSource = stream;
                this.bitmapImageColor.EndInit();
                this.bitmapImageColor.StreamSource.Dispose();
                this.bitmapImageColor.Freeze();
                this.bitmapImage = this.bitmapImageColor;
                // imageGrey rewrites img in place, so it must run after the colour thumbnail has
                // been encoded from it, and img is disposed only after both.
                this.imageGrey(img);
                img.Dispose();
                return true;
            }
            catch (Exception exp)
            {

                log.Info("Exception_isn't ImageAttachment_" + this.newFileName);
                log.Exception(exp);
                if (img != null) img.Dispose();
                Console.WriteLine("\n" + exp.Message.ToString());
                return false;
            }
        }

        /// <summary>
        /// Errors are logged and not rethrown, so LoadPreview still returns true even when no grey
        /// image was produced.
        /// </summary>
        void imageGrey(FreeImageBitmap imageBitmap)
        {
            try
            {
                FreeImageBitmap img = imageBitmap;
                // If conversion to 32 bits per pixel fails, the pixel loop is skipped and the
                // image is encoded into bitmapImageGrey without greying.
                if (img.ConvertColorDepth(FREE_IMAGE_COLOR_DEPTH.FICD_32_BPP))
                {

                    IntPtr scan0 = img.Scan0;
                    int stride = img.Stride;
                    // Each row start advances by Stride, since rows can be padded beyond Width*4
                    // bytes. Within a row, each pixel takes 4 bytes.
                    for (int y = 0; y < img.Height; y++)
                    {

                        IntPtr ptr = scan0;
                        for (int x = 0; x < img.Width; x++)
                        {
                            int color;

                            color = Marshal.ReadInt32(ptr); //Get a pixel
                            int a = (color >> 24) & 0xFF;
                            int r = (color >> 16) & 0xFF;
                            int g = (color >> 8) & 0xFF;
                            int b = color & 0xFF;

                            // The weights sum to 254 and >>8 divides by 256. Pure white gives
                            // 254*255 = 64770, and 64770>>8 = 253; pure red gives 76*255>>8 = 75.
                            // Alpha is kept, and the result goes into all three colour channels.
                            int luminance = (76 * r + 149 * g + 29 * b); //This will give a different luminance depending on the rgb color and it's brightness
                            luminance >>= 8;
                            luminance &= 0x000000FF;
                            color = ((a << 24) | (luminance << 16) | (luminance << 8) | luminance); //Combining them back

                            Marshal.WriteInt32(ptr, color);            //Write back the pixel
                            ptr = new IntPtr(ptr.ToInt64() + 4);          //Next pointer
                        }
                        scan0 = new IntPtr(scan0.ToInt64() + stride); //Go to the next row
                    }

                }


                Bitmap imgTest2 = img.ToBitmap();
                this.bitmapImageGrey = new System.Windows.Media.Imaging.BitmapImage();
                MemoryStream stream2 = new MemoryStream();

                

                imgTest2.Save(stream2, System.Drawing.Imaging.ImageFormat.Png);
                imgTest2.Dispose();


                this.bitmapImageGrey.BeginInit();
                stream2.Seek(0, SeekOrigin.Begin);
                this.bitmapImageGrey.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                this.bitmapImageGrey.StreamSource = stream2;
                this.bitmapImageGrey.EndInit();
                this.bitmapImageGrey.StreamSource.Dispose();
                this.bitmapImageGrey.Freeze();

            }
            catch (Exception e)
            {
                log.Exception(e);
            }

        }

        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public string NewFileName
        {
            get { return newFileName; }
        }

        public string NameWithoutExtension
        {
            get { return nameWithoutExt; }
        }

        public Peru.Uri SourceUri
        {
            get { return sourceUri; }
        }

        public Peru.Uri TempFileUri
        {
            get { return tempFileUri; }
        }

        public string DescriptionText { get; set; }
        public double Height { get { return height; } }

        /// <summary>
        /// Height has no setter of its own. Each Width assignment recomputes it from controlAspect
        /// and raises notifications for both.
        /// </summary>
        public double Width
        {
            get { return width; }
            set
            {
                width = value;
                height = (width * controlAspect);
                this.OnPropertyChanged("Width");
                this.OnPropertyChanged("Height");
            }
        }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot invoke null.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
