using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Melratra
{
    /// <summary>
    /// Copies of bitmaps as new WPF bitmaps: with another DPI, or from a GDI+ image.
    /// </summary>
    internal static class BitmapHelper
    {
        /// <summary>
        /// The same pixels with dpi as the resolution, so that WPF shows the bitmap one image pixel
        /// to one screen pixel on a screen of that DPI. Works for interop bitmaps too.
        /// </summary>
        public static BitmapSource ChangeImageDPI(BitmapSource source, double dpi)
        {
            int stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * source.PixelHeight];
            source.CopyPixels(pixels, stride, 0);
            return BitmapSource.Create(source.PixelWidth, source.PixelHeight, dpi, dpi, source.Format, source.Palette, pixels, stride);
        }

        /// <summary>
        /// A frozen WPF copy of a GDI+ image (such as a rendered PDF page), at 96 DPI so that one
        /// image pixel is one WPF unit. The image stays the caller's to dispose.
        /// </summary>
        public static BitmapSource ToBitmapSource2(Image image)
        {
            Bitmap bitmap = image as Bitmap ?? new Bitmap(image);
            try
            {
                var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                try
                {
                    var result = BitmapSource.Create(bitmap.Width, bitmap.Height, 96, 96, PixelFormats.Pbgra32, null,
                        data.Scan0, data.Stride * bitmap.Height, data.Stride);
                    result.Freeze();
                    return result;
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
            }
            finally
            {
                if (!ReferenceEquals(bitmap, image))
                    bitmap.Dispose();
            }
        }
    }
}
