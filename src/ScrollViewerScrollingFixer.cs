using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
	//https://blogs.msdn.microsoft.com/llobo/2009/07/24/wpf-scrollviewer-scrolling-by-mouse-wheel-scroll-by-4-pixels/
	// Summary:
	//     Enables rounding the mouse wheel scrolling
	public static class ScrollViewerScrollingFixer
	{
		// Using a DependencyProperty as the backing store for UseHighResolutionScrolling.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty UseHighResolutionScrollingProperty =
			DependencyProperty.RegisterAttached(
				"UseHighResolutionScrollingValue",
				typeof(bool),
				typeof(ScrollViewerScrollingFixer),
				new PropertyMetadata(OnHighResolutionScrollingValueChanged));

		// Summary:
		//     Accessor for UseHighResolutionScrolling
		//
		//
		// Returns:
		//     true if wanting to use high resolution, otherwise false
		public static bool GetUseHighResolutionScrollingValue(DependencyObject d)
		{
			return (bool)d.GetValue(UseHighResolutionScrollingProperty);
		}
		//
		// Summary:
		//     Accessor for UserHighResolutionScrolling
		//
		// Parameters:
		//   value:
		//     true if wants to user high resolution scrolling, otherwise false
		public static void SetUseHighResolutionScrollingValue(DependencyObject d, bool value)
		{
			d.SetValue(UseHighResolutionScrollingProperty, value);
		}

		//
		// Summary:
		//     Hook/Unhook the mouse wheel event and attempts to round the values if the Value
		//     property has been attached.
		//
		// Parameters:
		//   sender:
		//     Sender (ScrollViewer)
		//
		//   e:
		//     Event Args for the event, true if wants to use high resolution scrolling,
		//     otherwise false
		public static void OnHighResolutionScrollingValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			// The handler is always unhooked first, so repeated true values never stack handlers
			// and false leaves it removed.
			var targetElement = sender as UIElement;
			if (targetElement != null)
			{
				targetElement.PreviewMouseWheel -= OnPreviewMouseWheel;

				if ((bool)e.NewValue)
				{
					targetElement.PreviewMouseWheel += OnPreviewMouseWheel;
				}
			}
		}
		//
		// Summary:
		//     Method that does the rounding. This method will most likely need to be tweaked
		//     and played around with to get the "correct" scrolling. The default logic Round
		//     method is the default logic that tries to round
		//
		// Parameters:
		//   sender:
		//     Sender (ScrollViewer)
		//
		//   e:
		//     Mouse Wheel Event Args which contains the delta that we can round against
		private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Only ScrollViewer senders are handled; for other elements the event passes on
			// unhandled.
			var scrollViewer = sender as ScrollViewer;

			if (scrollViewer != null)
			{
				// Cache the Current Vertical Offset and Delta. The Delta is the amount that the
				// mouse wheel has changed.
				var verticalOffset = scrollViewer.VerticalOffset;
				var delta = e.Delta;

				// Init our new Vertical Offset to calculate.
				double newVerticalOffset = 0;

				// Calculate the new value
				newVerticalOffset = verticalOffset - (delta);

				// Clamped to 0..ScrollableHeight. For example, offset 50 with delta +120 gives
				// -70, which scrolls to the top.
				if (newVerticalOffset < 0)
				{
					// Scroll to Top
					scrollViewer.ScrollToVerticalOffset(0);
				}
				else if (newVerticalOffset > scrollViewer.ScrollableHeight)
				{
					// Scroll to Bottom
					scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight);
				}
				else
				{
					// Scroll to the new value
					scrollViewer.ScrollToVerticalOffset(newVerticalOffset);
				}

				// This is a really important part of the logic. We handled the event by rounding
				// our scrolling.We need to set this here so that the Scroll Viewer does not double
				// scroll all over the place
				e.Handled = true;
			}
		}
	}
}
