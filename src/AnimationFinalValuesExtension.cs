/*
 * Registers four attached dependency properties that hold a margin, a width, a horizontal scroll
 * offset and a minimum width on any UIElement. Each property gets a pair of extension methods that
 * read and write it through the element's own dependency-property store. The getters cast the
 * stored object back to its registered type. An element that never had a value set gets the
 * registered default: a zero Thickness, 0.0, 0.0 and 8.0 respectively.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Melratra
{
    internal static class AnimationFinalValuesExtension
    {
        /// <summary>
        /// The owner type passed to RegisterAttached is Canvas, but the extension accessors accept
        /// any UIElement, so any element can carry the value.
        /// </summary>
        public static readonly DependencyProperty FinalMarginProperty = DependencyProperty.RegisterAttached("FinalMargin", typeof(Thickness), typeof(Canvas), new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0)));
        public static void SetFinalMargin(this UIElement element, Thickness value)
        {
            element.SetValue(FinalMarginProperty, value);
        }
        public static Thickness GetFinalMargin(this UIElement element)
        {
            return (Thickness)element.GetValue(FinalMarginProperty);
        }



        /// <summary>
        /// The default is written as the double literal 0.0 because WPF requires the metadata
        /// default to match the registered type exactly; an int 0 would make registration throw.
        /// </summary>
        public static readonly DependencyProperty FinalWidthProperty = DependencyProperty.RegisterAttached("FinalWidth", typeof(double), typeof(Canvas), new FrameworkPropertyMetadata(0.0));

        public static void SetFinalWidth(this UIElement element, double value)
        {
            element.SetValue(FinalWidthProperty, value);
        }

        public static double GetFinalWidth(this UIElement element)
        {
            return (double)element.GetValue(FinalWidthProperty);
        }

        /// <summary>
        /// This one is registered with ScrollViewer as its owner, but like the others it can be
        /// stored on any UIElement.
        /// </summary>
        public static readonly DependencyProperty FinalScrollOffsetHProperty = DependencyProperty.RegisterAttached("FinalScrollOffsetH", typeof(double), typeof(ScrollViewer), new FrameworkPropertyMetadata(0.0));
        public static void SetFinalScrollOffsetH(this UIElement element, double value)
        {
            element.SetValue(FinalScrollOffsetHProperty, value);
        }
        public static double GetFinalScrollOffsetH(this UIElement element)
        {
            return (double)element.GetValue(FinalScrollOffsetHProperty);
        }

        /// <summary>
        /// Unlike the other three, an unset element reports 8.0 here, not zero.
        /// </summary>
        public static readonly DependencyProperty FinalMinWidthProperty = DependencyProperty.RegisterAttached("FinalMinWidth", typeof(double), typeof(FrameworkElement), new FrameworkPropertyMetadata(8.0));
        public static void SetFinalMinWidth(this UIElement element, double value)
        {
            element.SetValue(FinalMinWidthProperty, value);
        }
        public static double GetFinalMinWidth(this UIElement element)
        {
            return (double)element.GetValue(FinalMinWidthProperty);
        }

    }
}
