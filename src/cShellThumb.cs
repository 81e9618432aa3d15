using System;
using System.Windows.Media.Imaging;

namespace Melratra
{
    /// <summary>
    /// Shell thumbnails of files and folders, as Windows makes them (IShellItemImageFactory, or
    /// the thumbnail cache object where nothing should be cached). Each method returns a frozen
    /// bitmap, or null when Windows has no image of the kind asked for.
    /// </summary>
    internal static class cShellThumb
    {
        /// <summary>
        /// The item the thumbnail and preview workers were last about to extract; the debug
        /// window shows it, so that a thumbnail handler that hangs or crashes can be named.
        /// </summary>
        public static string _lastQueuedFileThumb = string.Empty;

        /// <summary>
        /// A size x size image of the item. ThumbOrIcon gives the thumbnail, or the icon where
        /// there is none; ThumbOnly and IconOnly only that kind; BiggerSizeOnly the thumbnail or
        /// icon at whatever larger size the shell has it (not scaled down); ExistingThumbnailOnly
        /// only a thumbnail already in the Windows cache. timedOut tells that the extraction ran
        /// out of time, so that a later try may still get one.
        /// </summary>
        public static BitmapSource GetThumbnail(string path, out bool timedOut, int size, ThumbTypes type)
        {
            var image = ShellInterop.GetShellItemImage(path, ShellInterop.IID_IShellItemImageFactory, size, GetFlags(type), out int hr);
            timedOut = ShellInterop.IsTimeout(hr);
            return image;
        }

        /// <summary>
        /// A thumbnail only (no icon), extracted without adding it to the Windows thumbnail cache,
        /// for callers that keep their own thumbnail database. foldersTimedOut is set when the
        /// item is a folder whose thumbnail ran out of time (its contents are on a slow or cloud
        /// drive), so that the caller tries the folder again.
        /// </summary>
        public static BitmapSource GetThumbnailNoCache(string path, out bool foldersTimedOut, int size, bool isFolder)
        {
            var image = ShellInterop.GetThumbnailFromThumbnailCache(path, (uint)size,
                ShellInterop.WTS_FLAGS.ExtractDoNotCache | ShellInterop.WTS_FLAGS.ScaleToRequestedSize, out int hr);
            foldersTimedOut = isFolder && ShellInterop.IsTimeout(hr);
            return image;
        }

        /// <summary>
        /// The item's own (embedded) thumbnail only, cropped to a size x size square.
        /// </summary>
        public static BitmapSource GetThumbnailCropped(string path, int size)
        {
            return ShellInterop.GetShellItemImage(path, ShellInterop.IID_IShellItemImageFactory, size,
                ShellInterop.SIIGBF.ThumbnailOnly | ShellInterop.SIIGBF.CropToSquare, out _);
        }

        /// <summary>
        /// The image Windows shows for the folder: its thumbnail of the contents, or its (custom)
        /// folder icon.
        /// </summary>
        public static BitmapSource GetFolderIconThumbnail(string path, int size)
        {
            return ShellInterop.GetShellItemImage(path, ShellInterop.IID_IShellItemImageFactory, size, ShellInterop.SIIGBF.ResizeToFit, out _);
        }

        /// <summary>
        /// For trying the ways to reach the image factory: the shell item is created through the
        /// interface whose IID is given, then asked for a 256 px thumbnail or icon.
        /// </summary>
        public static BitmapSource GetThumbnailDEBUG(string path, string iid)
        {
            return ShellInterop.GetShellItemImage(path, new Guid(iid), 256, ShellInterop.SIIGBF.ResizeToFit, out _);
        }

        private static ShellInterop.SIIGBF GetFlags(ThumbTypes type)
        {
            switch (type)
            {
                case ThumbTypes.ThumbOnly:
                    return ShellInterop.SIIGBF.ThumbnailOnly;
                case ThumbTypes.IconOnly:
                    return ShellInterop.SIIGBF.IconOnly;
                case ThumbTypes.BiggerSizeOnly:
                    return ShellInterop.SIIGBF.BiggerSizeOk;
                case ThumbTypes.ExistingThumbnailOnly:
                    return ShellInterop.SIIGBF.ThumbnailOnly | ShellInterop.SIIGBF.InCacheOnly;
                default:
                    return ShellInterop.SIIGBF.ResizeToFit;
            }
        }
    }
}
