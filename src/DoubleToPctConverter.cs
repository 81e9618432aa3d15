/*
 * Turns a double binding value into a percent string for display; it cannot convert back.
 */
using System;
using System.Windows.Data;

namespace Melratra
{
    public class DoubleToPctConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string pct = "";
            double d = (double) value;
            // Formats using the current culture, not the culture argument; 42.5 becomes "42.5%".
            pct = string.Format("{0}%", d);
            return pct;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
