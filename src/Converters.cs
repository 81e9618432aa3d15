/*
 * Holds one-way and two-way WPF binding converters. One maps a busy flag to a minimum width and
 * another flips a bool in both directions. The third shortens a path into a display title,
 * checking prefixed and UNC forms before ordinary paths.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;

namespace Melratra {
	[ValueConversion(typeof(bool), typeof(double))]
	public class IsBusyToMinWidthConverter : IValueConverter {
		/// <summary>
		/// A busy item gets a minimum width of 200, an idle one 60.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			var isBusy = (bool)value;
			return isBusy ? 200.0 : 60.0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			var isBusy = (bool)value;
			return isBusy ? 10 : 100;
		}
	}

	/// <summary>
	/// Shows a bool setting inverted, for example ShowSystemFiles as "Hide system files".
	/// </summary>
	[ValueConversion(typeof(bool), typeof(bool))]
	public class InvertBoolConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			return !(bool)value;
		}
	}

	[ValueConversion(typeof(string), typeof(string))]
	public class PathToTitleConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			var path = (string)value;
			// The display mode is read from settings on every conversion, so a change applies the
			// next time a binding updates.
			var proot = Properties.Settings.Default.pathDispMode == "ROOT";
			
			// A null or empty path is shown as the computer's root view.
			if (path.IsNullOrEmpty()) return "This PC";
			if (path == "::{MyComputer}") return "This PC";
			if (path.Contains("::")) return "ModernWpf.FontSymbols.ShopDesktop";
			// The UNC forms must be tested before the plain "\\?\" and "\\" prefixes, which they
			// also start with. For example, "\\?\UNC\srv\share\dir" splits into "", "", "?",
			// "UNC", "srv", …, and keeping five parts gives "\\?\UNC\srv".
			if (path.StartsWith("\\\\?\\UNC\\")) return path.Split('\\').Take(5).StringJoin("\\".ToString());
			if (path.StartsWith("\\\\?\\UNC")) return path.Split('\\').Take(4).StringJoin("\\".ToString());
			// For "\\?\C:\dir" the split gives "", "", "?", "C:", "dir", and four parts give
			// "\\?\C:".
			if (path.StartsWith("\\\\?\\")) return path.Split('\\').Take(4).StringJoin("\\".ToString());
			// A plain UNC path keeps four parts, e.g. "\\server\share\dir" becomes "\\server\share".
			if (path.StartsWith("\\\\")) return path.Split('\\').Take(4).StringJoin("\\".ToString());
			
			// Any other path is shown whole unless the mode is ROOT, in which case only its root
			// is shown.
			return proot ? new FileInfo(path).Root().FullName : path;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			// Throws, so this converter works only with one-way bindings.
			throw new NotSupportedException();
		}
	}
}
