using System.Drawing;
using System.Windows.Media.Imaging;

namespace Melratra
{
    internal static class IconExtensions
    {
        /// <summary>
        /// A WPF copy of the icon, alpha channel kept; the icon stays the caller's to dispose.
        /// </summary>
        public static BitmapSource ToBitmapSource(this Icon icon)
        {
            return ShellInterop.HIconToBitmapSource(icon.Handle);
        }
    }
}
