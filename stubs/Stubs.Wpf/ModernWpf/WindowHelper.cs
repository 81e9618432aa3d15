// Stands in for ModernWpf's WindowHelper (namespace ModernWpf.Controls.Primitives): the modern
// window style, here the system frame of the window drawn light or dark after ThemeManager's
// theme (the DWM immersive dark mode attribute), following it when the theme changes.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ModernWpf.Controls.Primitives
{
    public static class WindowHelper
    {
        public static readonly DependencyProperty UseModernWindowStyleProperty =
            DependencyProperty.RegisterAttached("UseModernWindowStyle", typeof(bool), typeof(WindowHelper), new PropertyMetadata(false, OnUseModernWindowStyleChanged));

        public static void SetUseModernWindowStyle(Window window, bool value) => window.SetValue(UseModernWindowStyleProperty, value);

        /// <summary>
        /// A false value returns here without undoing anything, whereas ModernWpf's WindowHelper
        /// clears the window style it set; in this stub a frame already drawn dark stays dark, and
        /// Apply then skips the window on each theme change.
        /// </summary>
        private static void OnUseModernWindowStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Window window || !(bool)e.NewValue)
                return;
            if (new WindowInteropHelper(window).Handle != IntPtr.Zero)
                Follow(window);
            else
                window.SourceInitialized += Window_SourceInitialized;
        }

        private static void Window_SourceInitialized(object sender, EventArgs e)
        {
            var window = (Window)sender;
            window.SourceInitialized -= Window_SourceInitialized;
            Follow(window);
        }

        private static void Follow(Window window)
        {
            EventHandler themeChanged = (s, e) => Apply(window);
            ThemeManager.ActualApplicationThemeChanged += themeChanged;
            window.Closed += (s, e) => ThemeManager.ActualApplicationThemeChanged -= themeChanged;
            Apply(window);
        }

        private static void Apply(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero || !(bool)window.GetValue(UseModernWindowStyleProperty))
                return;
            int dark = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Dark ? 1 : 0;
            DwmSetWindowAttribute(handle, DWMWA_USE_IMMERSIVE_DARK_MODE, ref dark, sizeof(int));
        }

        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);
    }
}
