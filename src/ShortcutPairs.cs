/*
 * Holds one row of the help window's shortcut list: a label and its key combination.
 */
using System.Windows;

namespace Melratra
{
	internal class ShortcutPairs
	{
		public ShortcutPairs(string d, string s)
		{
			this.Description = d;
			this.Shortcut = s;
		}

		public string Description { get; set; }
		public string Shortcut { get; set; }
	}
}
