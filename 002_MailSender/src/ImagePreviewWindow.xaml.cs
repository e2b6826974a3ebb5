/*
 * Modal preview window that shows one image attachment at a time from the caller's attachment
 * collection and steps back and forward through it. The constructor blurs the main window, wires
 * the handlers and loads the image at the starting index. Each load picks the temp file on the
 * MailPreview page and the source file elsewhere. It converts the image through FreeImage and PNG
 * into a frozen BitmapImage, then adjusts stretching and the visibility of the navigation arrows.
 * Both close buttons remove the blur and end the dialog with a false result.
 */
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System;
using FreeImageAPI;
using MailSender.Classes;
using MailSender.Interfaces;
using System.Windows.Resources;
using Peru;

namespace MailSender
{
    /// <summary>
    /// Interaction logic for ImagePreviewWindow.xaml
    /// </summary>
    public partial class ImagePreviewWindow
    {
        /// <summary>
        /// The caller's collection; every entry reached through index is cast to ImageAttachment.
        /// </summary>
        private ObservableCollection<IAttachment> attachments;
        private int index;

        public ImagePreviewWindow(ObservableCollection<IAttachment> attachments, int index)
        {
            InitializeComponent();
            this.Init();
            this.Moveable = true;
            this.Resizable = true;
            this.attachments = attachments;
            this.index = index;
            // The blur switched on here is switched off again in closeWindow.
            AppInfo.MainWindow.WindowsBlurEffect(true);
            this.init();
        }

        private void init()
        {
            this.okButton.Click += new EventHandler(this.closeWindow);
            this.previewNext.MouseEnter += new MouseEventHandler(this.opacity_MouseEnter);
            this.previewNext.MouseLeave += new MouseEventHandler(this.opacity_MouseLeave);
            this.previewNext.MouseUp += new MouseButtonEventHandler(this.previewNext_MouseUp);
            this.previewBack.MouseEnter += new MouseEventHandler(this.opacity_MouseEnter);
            this.previewBack.MouseLeave += new MouseEventHandler(this.opacity_MouseLeave);
            this.previewBack.MouseUp += new MouseButtonEventHandler(this.previewBack_MouseUp);
            this.closeButton.Click += new EventHandler(this.closeWindow);
            // This first load runs before the window is loaded, so previewImageStretch does
            // nothing yet; ImagePreviewWindow_Loaded sizes the window for it instead.
            this.loadPreviewImage((ImageAttachment)this.attachments[this.index]);
            this.Loaded += new RoutedEventHandler(this.ImagePreviewWindow_Loaded);
        }

        private void previewBack_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Decrements index only when an earlier entry exists, so the first item is a hard
            // stop.
            if (this.index - 1 >= 0)
            {
                this.loadPreviewImage((ImageAttachment)this.attachments[--this.index]);
            }
        }

        private void previewNext_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Increments index only when a later entry exists, so the last item is a hard stop.
            if (this.attachments.Count > this.index + 1)
            {
                this.loadPreviewImage((ImageAttachment)this.attachments[++index]);
            }
        }

        private void opacity_MouseLeave(object sender, MouseEventArgs e)
        {
            // Shared by both arrow images; the sender is assumed to be an Image and is dimmed to
            // half opacity when the pointer leaves.
            Image navigationImage = sender as Image;
            navigationImage.Opacity = 0.5;
        }

        private void opacity_MouseEnter(object sender, MouseEventArgs e)
        {
            Image navigationImage = sender as Image;
            navigationImage.Opacity = 1;
        }

        private void ImagePreviewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Only when the image fits the image area at its natural size is the window resized to
            // wrap it, with 100 added to the height and 80 to the width. For example, a 300x200
            // image gives a window 400 high and 280 wide. WPF keeps Height and Width from going
            // below MinHeight and MinWidth.
            if (this.previewImage.Source.Height <= this.previewImage.ActualHeight &&
                this.previewImage.Source.Width <= this.previewImage.ActualWidth)
            {
                double windowHeight = this.previewImage.Source.Height + 100;
                double windowWidth = this.previewImage.Source.Width + 80;
                if (windowHeight < this.MinHeight && windowWidth < this.MinWidth)
                {
                    // When both wrapped sizes are under the minimums, Stretch.None shows the image
                    // at its natural size instead of enlarging it to the larger window.
                    this.previewImage.Stretch = Stretch.None;
                }
                this.Height = windowHeight;
                this.Width = windowWidth;
            }
        }

        /// <summary>
        /// Used on navigation after loading: the window size is not changed. With the same 100 and
        /// 80 margins, an image that fits is shown at its natural size, otherwise Uniform scales it
        /// down while keeping its aspect ratio.
        /// </summary>
        private void previewImageStretch()
        {
            if (this.IsLoaded)
            {
                double windowHeight = this.previewImage.Source.Height + 100;
                double windowWidth = this.previewImage.Source.Width + 80;
                if (windowHeight < this.Height && windowWidth < this.Width)
                {
                    if (this.previewImage.Stretch != Stretch.None)
                    {
                        this.previewImage.Stretch = Stretch.None;
                    }
                }
                else if (this.previewImage.Stretch != Stretch.Uniform)
                {
                    this.previewImage.Stretch = Stretch.Uniform;
                }
            }
        }

        /// <summary>
        /// Back is hidden at index 0 and Next at the last index, so with a single attachment both
        /// are hidden. Hidden keeps their layout space.
        /// </summary>
        private void navigationVisibility()
        {
            if (this.index == 0)
            {
                if (this.previewBack.Visibility != Visibility.Hidden)
                {
                    this.previewBack.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (this.previewBack.Visibility != Visibility.Visible)
                {
                    this.previewBack.Visibility = Visibility.Visible;
                }
            }
            if (this.index == (this.attachments.Count) - 1)
            {
                if (this.previewNext.Visibility != Visibility.Hidden)
                {
                    this.previewNext.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (this.previewNext.Visibility != Visibility.Visible)
                {
                    this.previewNext.Visibility = Visibility.Visible;
                }
            }
        }

        private void closeWindow(object sender, EventArgs e)
        {
            AppInfo.MainWindow.WindowsBlurEffect(false);
            // Setting DialogResult closes the modal window; both buttons report false.
            this.DialogResult = false;
        }

        private void loadPreviewImage(ImageAttachment attachment)
        {
            string path = null;
            // On the MailPreview page the resized temp file is shown, elsewhere the original
            // source.
            if (AppInfo.Wizard.CurrentPage is MailPreview)
            {
                path = Pathes.UriToNativePath(attachment.TempFileUri);
            }
            else
            {
                path = Pathes.UriToNativePath(attachment.SourceUri);
            }
            // FreeImage decodes the file, which is then converted to a GDI bitmap and re-encoded
            // as PNG in memory so WPF's BitmapImage can read it.
            using (FreeImageBitmap temp = new FreeImageBitmap(path))
            using (System.Drawing.Bitmap bm = temp.ToBitmap())
            using (MemoryStream memStream = new MemoryStream())
            {
                BitmapImage bmimg = new BitmapImage();
                bm.Save(memStream, ImageFormat.Png);
                bmimg.BeginInit();
                // Rewinds after the PNG write, otherwise the BitmapImage would start reading at
                // the end of the stream.
                memStream.Seek(0, SeekOrigin.Begin);
                // OnLoad reads the whole stream during EndInit, which is why the stream can be
                // disposed right after.
                bmimg.CacheOption = BitmapCacheOption.OnLoad;
                bmimg.StreamSource = memStream;
                bmimg.EndInit();
                bmimg.StreamSource.Dispose();
                // Freezing makes the image read-only and usable from any thread.
                bmimg.Freeze();
                this.previewImage.Source = bmimg;
            }
            this.previewImageStretch();
            this.navigationVisibility();
        }
    }
}
