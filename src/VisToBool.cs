using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melratra
{
    /// <summary>
    /// Binds a check box to a Visibility setting: Visible reads as checked, anything else as
    /// unchecked; checking writes Visible back and unchecking writes Collapsed.
    /// </summary>
    [ValueConversion(typeof(Visibility), typeof(bool))]
    public class VisToBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isChecked && isChecked ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
