using System.Windows.Controls;
using System.Windows.Input;
using Melratra.Properties;

namespace Melratra;

/// <summary>
/// Combo box that moves the caret on the Up and Down keys when rename suggestions are off
/// </summary>
internal class ComboBoxCustomKeyHandler : ComboBox
{
	/// <summary>
	/// Only with suggestions off and the drop-down closed: Up moves the caret to the start and Down
	/// to the end. Both keys are consumed so the selected item does not change.
	/// </summary>
	protected override void OnPreviewKeyDown(KeyEventArgs e)
	{
		if (!Settings.Default.ShowRenameSuggestions && !IsDropDownOpen)
		{
			if (e.Key == Key.Up)
			{
				var tb = GetTemplateChild("PART_EditableTextBox") as TextBox;
				if (tb is not null)
					tb.CaretIndex = 0;
				e.Handled = true;
				return;
			}
			else if (e.Key == Key.Down)
			{
				var tb = GetTemplateChild("PART_EditableTextBox") as TextBox;
				if (tb is not null && tb.Text.Length > 0)
					tb.CaretIndex = tb.Text.Length;
				e.Handled = true;
				return;
			}
		}
		base.OnPreviewKeyDown(e);
	}
}
