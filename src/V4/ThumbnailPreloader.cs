using System;
using System.Windows.Media.Imaging;

namespace Melratra.V4
{
    /// <summary>
    /// Thumbnails for the program's own thumbnail database, taken from Windows without being
    /// added to the Windows thumbnail cache.
    /// </summary>
    internal static class ThumbnailPreloader
    {
        /// <summary>
        /// A thumbnail only (no icon) of the file, at most size pixels on its longer side and never
        /// added to the Windows thumbnail cache. A thumbnail that Windows has only in a smaller
        /// size is scaled up to size, and gotUpscaled tells so. Returns null when the file has no
        /// thumbnail.
        /// </summary>
        public static BitmapSource GetThumbnailWithoutCaching2(string path, uint size, out bool gotUpscaled)
        {
            gotUpscaled = false;
            BitmapSource thumb = ShellInterop.GetThumbnailFromThumbnailCache(path, size,
                ShellInterop.WTS_FLAGS.ExtractDoNotCache | ShellInterop.WTS_FLAGS.ScaleToRequestedSize, out _);
            if (thumb == null)
                return null;

            if (Math.Max(thumb.PixelWidth, thumb.PixelHeight) < size)
            {
                gotUpscaled = true;
                return ImageHelper.ResizeBitmap(thumb, (int)size);
            }
            return thumb;
        }
    }
}
