/*
 * Measures its child with the full constraint yet reports zero height, and zero width when the
 * width is unbounded, so the child cannot grow its parent; arrange gives the child the final width
 * and its own desired height.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public class NoSizeDecorator : Decorator
    {
        protected override Size MeasureOverride(Size constraint)
        {
            Child.Measure(constraint);
            if (constraint.Width == double.PositiveInfinity)
            {
                return new Size(0, 0);
            }
            return new Size(constraint.Width, 0);
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            Child.Arrange(new Rect(0, 0, finalSize.Width, Child.DesiredSize.Height));
            return finalSize;
        }

    }
}
