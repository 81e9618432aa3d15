/*
 * A ScrollViewer with a TopScrollIndicatorVisibility property, Collapsed by default, that turns
 * Visible whenever the content is scrolled away from the top.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public class ScrollViewerExt : ScrollViewer
    {
		public static readonly DependencyProperty TopScrollIndicatorVisibilityProperty =
		DependencyProperty.Register(
		"TopScrollIndicatorVisibility",
		typeof(Visibility),
		typeof(ScrollViewerExt),
		new PropertyMetadata(Visibility.Collapsed)); // Set default value here

		// Property wrapper for easy access
		public Visibility TopScrollIndicatorVisibility
		{
			get { return (Visibility)GetValue(TopScrollIndicatorVisibilityProperty); }
			set { SetValue(TopScrollIndicatorVisibilityProperty, value); }
		}

		protected override void OnScrollChanged(ScrollChangedEventArgs e)
		{
			base.OnScrollChanged(e);
			// Runs after the base handling on every scroll change. Example: offset 0 gives
			// Collapsed and offset 12.5 gives Visible.
			TopScrollIndicatorVisibility = VerticalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
