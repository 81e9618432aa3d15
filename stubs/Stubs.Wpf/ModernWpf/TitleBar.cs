// Stands in for ModernWpf's TitleBar (namespace ModernWpf.Controls): lets a window's content reach
// up into its title bar, and holds the handlers of its BackRequested event (no window of the
// program shows the back button that would raise it).
using System;
using System.Windows;
using System.Windows.Shell;

namespace ModernWpf.Controls
{
    public static class TitleBar
    {
        public static readonly DependencyProperty ExtendViewIntoTitleBarProperty =
            DependencyProperty.RegisterAttached("ExtendViewIntoTitleBar", typeof(bool), typeof(TitleBar), new PropertyMetadata(false, OnExtendViewIntoTitleBarChanged));

        public static readonly RoutedEvent BackRequestedEvent =
            EventManager.RegisterRoutedEvent("BackRequested", RoutingStrategy.Bubble, typeof(EventHandler<BackRequestedEventArgs>), typeof(TitleBar));

        /// <summary>
        /// The content starts at the window's top edge and the system draws only the caption
        /// buttons over it. A WindowChrome that the window's style sets takes precedence.
        /// </summary>
        public static void SetExtendViewIntoTitleBar(Window window, bool value) => window.SetValue(ExtendViewIntoTitleBarProperty, value);

        public static void AddBackRequestedHandler(Window window, EventHandler<BackRequestedEventArgs> handler) => window.AddHandler(BackRequestedEvent, handler);

        public static void RemoveBackRequestedHandler(Window window, EventHandler<BackRequestedEventArgs> handler) => window.RemoveHandler(BackRequestedEvent, handler);

        private static void OnExtendViewIntoTitleBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowChrome chrome = null;
            if ((bool)e.NewValue)
            {
                chrome = new WindowChrome
                {
                    CaptionHeight = SystemParameters.WindowCaptionHeight,
                    GlassFrameThickness = new Thickness(-1),
                    ResizeBorderThickness = SystemParameters.WindowResizeBorderThickness,
                    UseAeroCaptionButtons = true
                };
            }
            d.SetCurrentValue(WindowChrome.WindowChromeProperty, chrome);
        }
    }

    public class BackRequestedEventArgs : RoutedEventArgs
    {
    }
}
