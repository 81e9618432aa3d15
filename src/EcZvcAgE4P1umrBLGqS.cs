/*
 * Declares a plain holder that pairs a glyph typeface, a glyph run and a brush, and a WPF value
 * converter declared for double-to-Visibility bindings.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Melratra
{
    public class TextData
    {
        public GlyphTypeface cachedTypeface;
        public GlyphRun run;
        public Brush brush;
    }

    /// <summary>
    /// The ValueConversion attribute records double as source and Visibility as target for tools;
    /// both methods return default, which for object is null.
    /// </summary>
    [ValueConversion(typeof(double), typeof(Visibility))]
    public class WidthToVisibilityConverter : IValueConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return default;
        }
    }
}
