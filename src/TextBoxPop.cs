/*
 * A TextBox that swallows a Return key-up whose key-down it did not see as Return, and selects all
 * text on a triple click.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
	internal class TextBoxPop : TextBox
	{
		private bool _lastKeyWasEnter;
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			// Updated on every key-down, so any other key pressed in between clears the flag.
			_lastKeyWasEnter = e.Key == Key.Return;
		}

		protected override void OnPreviewKeyUp(KeyEventArgs e)
		{
			base.OnPreviewKeyUp(e);

			if (e.Key == Key.Return && !_lastKeyWasEnter)
			{
				e.Handled = true;
			}
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);

			if (e.ClickCount == 3)
			{
				SelectAll();
				e.Handled = true;
			}
		}
	}
}
