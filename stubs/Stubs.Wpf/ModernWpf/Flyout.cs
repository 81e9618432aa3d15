// Stands in for ModernWpf's FlyoutBase (ModernWpf.Controls.Primitives) and Flyout
// (ModernWpf.Controls), as Window_NewWindow.xaml uses them: a flyout attached to an element
// through FlyoutBase.AttachedFlyout. The markup attaches an empty one and no code opens it.
using System.Windows;

namespace ModernWpf.Controls.Primitives
{
    public abstract class FlyoutBase : DependencyObject
    {
        public static readonly DependencyProperty AttachedFlyoutProperty =
            DependencyProperty.RegisterAttached("AttachedFlyout", typeof(FlyoutBase), typeof(FlyoutBase), new PropertyMetadata(null));

        public static void SetAttachedFlyout(FrameworkElement element, FlyoutBase value) => element.SetValue(AttachedFlyoutProperty, value);
    }
}

namespace ModernWpf.Controls
{
    public class Flyout : Primitives.FlyoutBase
    {
    }
}
