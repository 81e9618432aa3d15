using Alphaleonis.Win32.Filesystem;
using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace Melratra
{
    /// <summary>
    /// Shell icons of files, file types and folders (SHGetFileInfo), with or without the
    /// overlays Windows draws on them (shortcut arrow, sync state, sharing).
    /// </summary>
    internal static class cIcon2
    {
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The icon of a file, or of a file type when path is an extension such as ".txt" (then
        /// nothing is read from disk). attributes gives the size (SmallIcon, LargeIcon). With
        /// addOverlays the overlays are drawn on it; returnWithoutOverlay false then returns only
        /// icons that do have an overlay, and null for the rest, so that a caller keeps the icon it
        /// already shows. The result is frozen unless freeze is false.
        /// </summary>
        public static BitmapSource GetShellIconAsBitmapSource(string path, Shell32.FileAttributes attributes, bool addOverlays = false, bool returnWithoutOverlay = true, bool freeze = true)
        {
            return GetIcon(path, ShellInterop.FILE_ATTRIBUTE_NORMAL, attributes, addOverlays, !returnWithoutOverlay, freeze);
        }

        /// <summary>
        /// The icon of a folder (a custom folder icon too). With addOverlays the overlays are drawn
        /// on it; onlyWithOverlay returns only icons that do have an overlay, and null for the
        /// rest, so that such folders keep the shared default folder icon.
        /// </summary>
        public static BitmapSource GetShellFolderIconAsBitmapSource(string path, Shell32.FileAttributes attributes, bool addOverlays, bool onlyWithOverlay)
        {
            return GetIcon(path, ShellInterop.FILE_ATTRIBUTE_DIRECTORY, attributes, addOverlays, onlyWithOverlay, true);
        }

        /// <summary>
        /// The plain folder icon of this Windows, in the size attributes gives.
        /// </summary>
        public static BitmapImage GetGenericFolderIconAsBitmapSource(Shell32.FileAttributes attributes)
        {
            var info = new ShellInterop.SHFILEINFO();
            ShellInterop.SHGetFileInfo("folder", ShellInterop.FILE_ATTRIBUTE_DIRECTORY, ref info, (uint)Marshal.SizeOf(info),
                (uint)attributes | ShellInterop.SHGFI_ICON | ShellInterop.SHGFI_USEFILEATTRIBUTES);
            if (info.hIcon == IntPtr.Zero)
                return null;

            try
            {
                return ShellInterop.ToBitmapImage(ShellInterop.HIconToBitmapSource(info.hIcon));
            }
            finally
            {
                DestroyIcon(info.hIcon);
            }
        }

        private static BitmapSource GetIcon(string path, uint fileAttributes, Shell32.FileAttributes attributes, bool addOverlays, bool onlyWithOverlay, bool freeze)
        {
            uint flags = (uint)attributes | ShellInterop.SHGFI_ICON;

            // An extension (or any name without a folder) is looked up by type only.
            if (path.IndexOf('\\') == -1 && path.IndexOf('/') == -1)
            {
                flags |= ShellInterop.SHGFI_USEFILEATTRIBUTES;
                if (path.Length == 0 || path[0] == '.')
                    path = "file" + path;
            }

            if (addOverlays)
                flags |= ShellInterop.SHGFI_ADDOVERLAYS | ShellInterop.SHGFI_OVERLAYINDEX;

            var info = new ShellInterop.SHFILEINFO();
            ShellInterop.SHGetFileInfo(path, fileAttributes, ref info, (uint)Marshal.SizeOf(info), flags);
            if (info.hIcon == IntPtr.Zero)
                return null;

            try
            {
                // The overlay index is in the high byte of iIcon; 0 means no overlay.
                if (onlyWithOverlay && (!addOverlays || ((info.iIcon >> 24) & 0xFF) == 0))
                    return null;

                var image = ShellInterop.HIconToBitmapSource(info.hIcon);
                if (freeze)
                    image.Freeze();
                return image;
            }
            finally
            {
                DestroyIcon(info.hIcon);
            }
        }
    }
}
