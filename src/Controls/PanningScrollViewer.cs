/*
 * Derives a ScrollViewer that overrides the left-button down and up hooks, the preview wheel hook
 * and mouse move, and adds methods to stop automatic scrolling and to update an indicator Grid
 * from a ScrollChangedEventArgs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Controls
{
    internal class PanningScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Public and nullable, so any caller can read, set or clear these positions.
        /// </summary>
        public Point? MouseDownPoint;
        public Point? LastPoint;
        public Point? StartPoint;

        public void StopAutoScroll()
        {
        }

        public void UpdateIndicator(ScrollChangedEventArgs e, Grid indicator)
        {
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }
    }
}
