// Stands in for FluentWPF's AcrylicWindow (XAML: clr-namespace:SourceChord.FluentWPF;assembly=FluentWPF):
// a Window whose background lets the blurred desktop behind it show through (the acrylic accent
// that Windows 10 and later give through SetWindowCompositionAttribute), the attached property
// Enabled that gives the same to any Window, and ExtendViewIntoTitleBar, which is ModernWpf's
// (the Stubs.Wpf stand-in's TitleBar).
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using ModernWpf.Controls;

namespace SourceChord.FluentWPF
{
    public class AcrylicWindow : Window
    {
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(AcrylicWindow), new PropertyMetadata(false, OnEnabledChanged));

        public AcrylicWindow()
        {
            SetEnabled(this, true);
        }

        /// <summary>Turns the acrylic background on for a window (the program never turns it off); it takes effect once the window has its handle.</summary>
        public static void SetEnabled(DependencyObject element, bool value) => element.SetValue(EnabledProperty, value);

        /// <summary>Lets the window's content reach up into the title bar (see TitleBar).</summary>
        public static void SetExtendViewIntoTitleBar(Window window, bool value) => TitleBar.SetExtendViewIntoTitleBar(window, value);

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Window window || !(bool)e.NewValue)
                return;
            if (new WindowInteropHelper(window).Handle == IntPtr.Zero)
                window.SourceInitialized += Window_SourceInitialized;
            else
                ApplyAccent(window);
        }

        private static void Window_SourceInitialized(object sender, EventArgs e)
        {
            var window = (Window)sender;
            window.SourceInitialized -= Window_SourceInitialized;
            ApplyAccent(window);
        }

        /// <summary>
        /// The whole client area becomes DWM glass with a transparent WPF background, and the
        /// acrylic accent blurs what lies behind it; the window's own Background paints over it.
        /// </summary>
        private static void ApplyAccent(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            var source = HwndSource.FromHwnd(handle);
            if (source?.CompositionTarget != null)
                source.CompositionTarget.BackgroundColor = Colors.Transparent;
            var margins = new MARGINS { cxLeftWidth = -1, cxRightWidth = -1, cyTopHeight = -1, cyBottomHeight = -1 };
            DwmExtendFrameIntoClientArea(handle, ref margins);

            var accent = new ACCENT_POLICY { AccentState = ACCENT_ENABLE_ACRYLICBLURBEHIND, GradientColor = AcrylicTint };
            int size = Marshal.SizeOf(accent);
            IntPtr data = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(accent, data, false);
                var attribute = new WINDOWCOMPOSITIONATTRIBDATA { Attrib = WCA_ACCENT_POLICY, pvData = data, cbData = size };
                SetWindowCompositionAttribute(handle, ref attribute);
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        #region Windows API

        private const int WCA_ACCENT_POLICY = 19;
        private const int ACCENT_ENABLE_ACRYLICBLURBEHIND = 4;
        // AABBGGRR: white at the lowest alpha, so the blur shows nearly untinted (an alpha of 0
        // turns the blur off on some builds); the window's Background gives the tint.
        private const uint AcrylicTint = 0x01FFFFFF;

        [StructLayout(LayoutKind.Sequential)]
        private struct ACCENT_POLICY
        {
            public int AccentState;
            public int AccentFlags;
            public uint GradientColor;
            public int AnimationId;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWCOMPOSITIONATTRIBDATA
        {
            public int Attrib;
            public IntPtr pvData;
            public int cbData;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MARGINS
        {
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;
        }

        [DllImport("user32.dll")]
        private static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WINDOWCOMPOSITIONATTRIBDATA data);

        [DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);

        #endregion
    }
}
