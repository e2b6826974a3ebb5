// Stand-in for FreeImage.NET's FreeImageBitmap, on System.Drawing. The pixels are 32 bpp in
// memory that this class owns, so writes through Scan0 show in ToBitmap and Save.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace FreeImageAPI
{
    public enum FREE_IMAGE_FILTER
    {
        FILTER_BICUBIC = 1,
    }

    public enum FREE_IMAGE_COLOR_DEPTH
    {
        FICD_32_BPP = 32,
    }

    public enum FREE_IMAGE_FORMAT
    {
        FIF_JPEG = 2,
    }

    /// <summary>For JPEG, a value from 1 to 100 is the quality.</summary>
    [Flags]
    public enum FREE_IMAGE_SAVE_FLAGS
    {
        DEFAULT = 0,
    }

    public class FreeImageBitmap : IDisposable
    {
        private IntPtr pixels;
        private Bitmap bitmap;

        public FreeImageBitmap(string filename)
        {
            using (Image image = Image.FromFile(filename))
                Take(image, image.Width, image.Height, InterpolationMode.Default);
        }

        public int Width { get { return bitmap.Width; } }

        public int Height { get { return bitmap.Height; } }

        public IntPtr Scan0 { get { return pixels; } }

        public int Stride { get { return Width * 4; } }

        /// <summary>Draws the image at the given size into new 32-bpp pixels of this bitmap.</summary>
        private void Take(Image image, int width, int height, InterpolationMode mode)
        {
            IntPtr newPixels = Marshal.AllocHGlobal(width * height * 4);
            var newBitmap = new Bitmap(width, height, width * 4, PixelFormat.Format32bppArgb, newPixels);
            using (Graphics graphics = Graphics.FromImage(newBitmap))
            {
                graphics.InterpolationMode = mode;
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.DrawImage(image, new Rectangle(0, 0, width, height));
            }
            Free();
            pixels = newPixels;
            bitmap = newBitmap;
        }

        /// <summary>False, with the image left as it is, when a side of the new size is under 1.</summary>
        public bool Rescale(Size newSize, FREE_IMAGE_FILTER filter)
        {
            if (newSize.Width < 1 || newSize.Height < 1)
                return false;
            Take(bitmap, newSize.Width, newSize.Height, InterpolationMode.HighQualityBicubic);
            return true;
        }

        /// <summary>The pixels are always 32 bpp.</summary>
        public bool ConvertColorDepth(FREE_IMAGE_COLOR_DEPTH depth)
        {
            return depth == FREE_IMAGE_COLOR_DEPTH.FICD_32_BPP;
        }

        public Bitmap ToBitmap()
        {
            return new Bitmap(bitmap);
        }

        public void Save(string filename, FREE_IMAGE_FORMAT format, FREE_IMAGE_SAVE_FLAGS flags)
        {
            ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            using (Bitmap copy = ToBitmap())
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)flags);
                copy.Save(filename, jpeg, parameters);
            }
        }

        private void Free()
        {
            if (bitmap != null)
                bitmap.Dispose();
            if (pixels != IntPtr.Zero)
                Marshal.FreeHGlobal(pixels);
        }

        public void Dispose()
        {
            Free();
            bitmap = null;
            pixels = IntPtr.Zero;
        }
    }
}
