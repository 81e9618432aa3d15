/*
 * Lays tab items side by side at equal widths of at most 200. When the items would be narrower
 * than 80, the selected item keeps 80 and the others share what is left. Only the first child is
 * measured, and the panel's height comes from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public class StackPanelTab : Panel
    {
        private static double SELECTED_BUTTON_WIDTH = 80;

        protected override Size MeasureOverride(Size availableSize)
        {
            // The desired width assumes 200 per child and is capped at the available width, e.g. 3
            // children with 500 available gives 500.
            int maxItemsWidth = Children.Count * 200;
            double maxItemHeight = 0;

            if (Children.Count > 0)
            {
                UIElement item1 = Children[0];

                item1.Measure(availableSize);
                maxItemHeight = item1.DesiredSize.Height;

                return new Size(Math.Min(maxItemsWidth, availableSize.Width), maxItemHeight);
            }
            else
                return new Size(0, 0);
        }


        protected override Size ArrangeOverride(Size finalSize)
        {
            // At 80 or less, no child is arranged at all.
            if (finalSize.Width <= SELECTED_BUTTON_WIDTH)
                return finalSize;

            if (Children.Count > 0)
            {
                double normalItemWidth = Math.Min(finalSize.Width / Children.Count, 200);
                double actualWidth = finalSize.Width;

                // Example: 500 wide with 10 children gives 50, below 80, so 420 is split over the
                // other 9 (about 46.7 each). A single child can't reach the division by zero,
                // because a width above 80 already gives it more than 80.
                if (normalItemWidth < SELECTED_BUTTON_WIDTH)
                {
                    actualWidth -= SELECTED_BUTTON_WIDTH;
                    normalItemWidth = actualWidth / (Children.Count -1);
                }

                Rect rc = new Rect(0, 0, normalItemWidth, finalSize.Height);

                // Every child must be a ListBoxItem, or the cast in this loop throws.
                foreach (ListBoxItem item in Children)
                {
                    if (item.IsSelected && normalItemWidth < SELECTED_BUTTON_WIDTH)
                    {
                        Rect rcItem = new Rect(rc.X, rc.Y, SELECTED_BUTTON_WIDTH, finalSize.Height);
                        item.Arrange(rcItem);
                        rc.X += SELECTED_BUTTON_WIDTH;
                    }
                    else
                    {
                        item.Arrange(rc);
                        rc.X += normalItemWidth;
                    }
                }
            }

            return finalSize;
        }
    }
}
