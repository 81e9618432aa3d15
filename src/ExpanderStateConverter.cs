/*
 * A multi-binding converter: WPF passes it several bound values at once, and Convert returns
 * default, which is null for object, while ConvertBack returns a null array.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;

namespace Melratra
{
    public class ExpanderStateConverter : IMultiValueConverter
    {
        #region Interfaces

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return default;
        }

        #endregion

    }
}
