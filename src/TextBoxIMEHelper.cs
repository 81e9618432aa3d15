/*
 * Provides an attached UpdateOnEnter flag for TextBox. Setting it true subscribes a static
 * PreviewKeyDown handler through WeakEventManager, and setting it false unsubscribes it, so the
 * static class holds no strong reference that keeps the box alive.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
	class TextBoxIMEHelper
	{
		public static readonly DependencyProperty UpdateOnEnterProperty =
			DependencyProperty.RegisterAttached("UpdateOnEnter", typeof(bool), typeof(TextBoxIMEHelper), new PropertyMetadata(false, UpdateOnEnterProperty_ValueChanged));

		#region dependency property setter/getter

		/// <summary>
		/// Returns false for a null box instead of throwing.
		/// </summary>
		public static bool GetUpdateOnEnter(TextBox textBox)
		{
			return textBox != null && (bool)textBox.GetValue(UpdateOnEnterProperty);
		}

		public static void SetUpdateOnEnter(TextBox textBox, bool value)
		{
			textBox?.SetValue(UpdateOnEnterProperty, value);
		}

		#endregion dependency property setter/getter

		#region callbacks

		private static void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				var textBox = sender as TextBox;
			}
		}

		private static void UpdateOnEnterProperty_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is TextBox textBox)
			{
				// The callback fires only on a real change: it removes the handler when the old
				// value was true and adds it when the new value is true, so each box has at most
				// one subscription.
				if ((bool)e.OldValue)
				{
					WeakEventManager<TextBox, KeyEventArgs>.RemoveHandler(textBox, nameof(TextBox.PreviewKeyDown), TextBox_PreviewKeyDown);
				}
				if ((bool)e.NewValue)
				{
					WeakEventManager<TextBox, KeyEventArgs>.AddHandler(textBox, nameof(TextBox.PreviewKeyDown), TextBox_PreviewKeyDown);
				}
			}
		}

		#endregion callbacks
	}
}
