/*
 * Lays children in a row where the first child gets whatever width the others leave. The other
 * children are measured and placed at their desired widths after it. The first child is squeezed,
 * down to zero, when space runs short. The panel's height is the first child's desired height.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    class StackPanelTabs : Panel
    {
        #region Measure
        protected override Size MeasureOverride(Size availableSize)
        {
            Size desiredSize = new Size();

            if (Children.Count == 0)
                return new Size(0, 0);

            // Children after the first are measured against the full available size. Their widths
            // are summed; a collapsed child measures to zero width.
            for (int i = 1, n = Children.Count; i < n; i++)
            {
                UIElement uiElement = Children[i];
                if (uiElement == null)
                    continue;

                bool isVisible = !(uiElement.Visibility == Visibility.Collapsed);

                // The separator width is 0, so visibleMargin adds nothing whether or not a child
                // is visible.
                double separatorWidth = 0;
                double visibleMargin =   isVisible ? separatorWidth : 0;

                uiElement.Measure(availableSize);
                Size childDesiredSize = uiElement.DesiredSize;

                desiredSize.Width += visibleMargin + childDesiredSize.Width;
            }

            // The first child is measured last, against only the width still left.
            Children[0].Measure(new Size(Math.Max(0, availableSize.Width - desiredSize.Width), availableSize.Height));
            desiredSize.Width += Children[0].DesiredSize.Width;
            desiredSize.Height = Children[0].DesiredSize.Height;

            return desiredSize;
        }
        #endregion

        #region Arrange
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (finalSize.Width < 1)
                return finalSize;

            // With one child, it fills the whole rectangle.
            if (Children.Count < 2)
            {
                foreach (UIElement child in Children)
                {
                    child.Arrange(new Rect(finalSize));
                }
                return finalSize;
            }

            double sumOfNonFirstElementDesiredSize = 0;
            for (int i = 1; i < Children.Count; i++)
            {
                sumOfNonFirstElementDesiredSize += Children[i].DesiredSize.Width;
            }

            // The first child gets the remaining width, capped at its desired width and floored at
            // 0. Example: a width of 300, others at 50 and 70, and a first child wanting 250 give
            // min(180, 250) = 180. The others then start at 180 and 230.
            double actualWidth = Math.Max(0, Math.Min(finalSize.Width - sumOfNonFirstElementDesiredSize, Children[0].DesiredSize.Width));
            Children[0].Arrange(new Rect(0, 0, actualWidth, finalSize.Height));

            for (int i = 1; i < Children.Count; i++)
            {
                Children[i].Arrange(new Rect(actualWidth, 0, Children[i].DesiredSize.Width, finalSize.Height));
                actualWidth += Children[i].DesiredSize.Width;
            }

            return finalSize;
        }
        #endregion
    }
}
