using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
	/// <summary>
	/// Attached property that turns wheel scrolling into one line per wheel event.
	/// </summary>
	public sealed class ScrollOneMouseWheelBehavior
	{
    //Implementation of a new behavior to be used on any control in need for high resolution
    //scrolling (both listviews and treeviews in our case)

    //Since I can't attach my PreviewMouseWheel event directly to ScrollViewer I need new modifier property
    public static readonly DependencyProperty ScrollOneMouseWheelProperty =
       DependencyProperty.RegisterAttached("ScrollOneMouseWheel", typeof(bool), typeof(ScrollOneMouseWheelBehavior), new UIPropertyMetadata(false, OnScrollOneMouseWheelChanged));

		public static bool GetScrollOneMouseWheel(UIElement e)
		{
			return (bool)e.GetValue(ScrollOneMouseWheelProperty);
		}

		public static void SetScrollOneMouseWheel(UIElement e, bool value)
		{
			e.SetValue(ScrollOneMouseWheelProperty, value);
		}

		private static void OnScrollOneMouseWheelChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			UIElement element = depObj as UIElement;
			if (element == null)
			{
				return;
			}

			if (!(e.NewValue is bool))
			{
				return;
			}

			if ((bool)e.NewValue)
			{
				element.PreviewMouseWheel += OnPreviewMouseWheel;
			}
			else
			{
				element.PreviewMouseWheel -= OnPreviewMouseWheel;
			}
		}

		//And finally here is my implementation of MouseWheeling: scroll one line at the time
		private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{

			// Marked handled before the ScrollViewer lookup, so default wheel scrolling stays
			// suppressed even when no ScrollViewer is found.
			e.Handled = true;
			// Any UIElement host is supported (list boxes, tree views and others).
			var fileListbox = (UIElement)sender;
			var scv = cHelper.FindVisualChildren<ScrollViewer>(fileListbox).FirstOrDefault();
			if (scv == null)
			{
				return;
			}

			// One line per event whatever the delta size; a zero delta scrolls up.
			if (e.Delta < 0)
			{
				scv.LineDown();
			}
			else
			{
				scv.LineUp();
			}
		}
	}
}
