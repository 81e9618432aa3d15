using System;
using System.Windows.Media.Imaging;

namespace Melratra
{
    /// <summary>
    /// Icons taken out of program files and libraries (ExtractIconEx).
    /// </summary>
    internal static class IconUtilities
    {
        /// <summary>
        /// The icon at index (counted from 0) in file, such as "shell32.dll", in the large
        /// (32 px at 100 %) or the small size. Returns null when the file has no icon there.
        /// </summary>
        public static BitmapImage ExtractIconByIndex(int index, string file, bool large)
        {
            IntPtr[] largeIcons = new IntPtr[1];
            IntPtr[] smallIcons = new IntPtr[1];
            ShellInterop.ExtractIconEx(file, index, largeIcons, smallIcons, 1);
            try
            {
                IntPtr icon = large ? largeIcons[0] : smallIcons[0];
                if (icon == IntPtr.Zero)
                    return null;
                return ShellInterop.ToBitmapImage(ShellInterop.HIconToBitmapSource(icon));
            }
            finally
            {
                if (largeIcons[0] != IntPtr.Zero)
                    cIcon2.DestroyIcon(largeIcons[0]);
                if (smallIcons[0] != IntPtr.Zero)
                    cIcon2.DestroyIcon(smallIcons[0]);
            }
        }
    }
}
