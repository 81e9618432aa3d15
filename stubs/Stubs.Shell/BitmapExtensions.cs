// Stands in for the HBITMAP-to-WPF-image extension of the Vanara library, which no registry here
// serves. The conversion is WPF's own, from the GDI bitmap handle.
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Vanara.PInvoke
{
    public static class BitmapExtensions
    {
        /// <summary>A WPF image of a GDI bitmap (such as a menu item's); the handle stays the caller's.</summary>
        public static BitmapSource ToBitmapSource(this HBITMAP hbmp)
        {
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap((IntPtr)hbmp, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
