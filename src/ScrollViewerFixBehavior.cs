/*
 * Attaches to a ScrollViewer and, once the viewer has loaded, replaces its mouse-wheel scrolling.
 * Each wheel event becomes one LineUp or LineDown call, and the event is marked handled so the
 * default wheel scroll does not also run.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public class ScrollViewerFixBehavior : Behavior<ScrollViewer>
    {
        protected override void OnAttached()
        {
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }
        private static void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;

            if(scrollViewer != null)
            {
                // Removing before adding keeps a single subscription even if Loaded fires more
                // than once for the same viewer.
                scrollViewer.PreviewMouseWheel -= ScrollViewer_PreviewMouseWheel;
                scrollViewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;
            }
        }
        private static void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;

            if (scrollViewer != null)
            {
                // Only the sign of Delta counts: any negative value scrolls one line down, and
                // zero or any positive value scrolls one line up.
                if (e.Delta < 0)
                {
                    scrollViewer.LineDown();
                }
                else
                {
                    scrollViewer.LineUp();
                }
            }
            // This is set even when sender is not a ScrollViewer, so the default wheel handling
            // never runs for this element.
            e.Handled = true;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Unloaded;
        }
        private static void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;

            if (scrollViewer != null)
            {
                scrollViewer.PreviewMouseWheel -= ScrollViewer_PreviewMouseWheel;
            }
        }
    }
}
