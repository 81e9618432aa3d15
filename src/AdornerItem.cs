using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Melratra
{
    /// <summary>
    /// Flashes the given elements to draw the eye to them: each is covered with the accent colour,
    /// which blinks three times and fades out. The adorner covers the adorned element, ignores the
    /// mouse, and stays in the layer until OCWinBase removes it.
    /// </summary>
    public class AdornerItem : Adorner
    {
        public IEnumerable<UIElement> FlashedElements { get; private set; }

        public AdornerItem(UIElement adornedElement, IEnumerable<UIElement> flashedElements)
            : base(adornedElement)
        {
            FlashedElements = flashedElements;
            IsHitTestVisible = false;

            var blink = new DoubleAnimation(0, 0.5, TimeSpan.FromMilliseconds(150))
            {
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(3),
                FillBehavior = FillBehavior.HoldEnd
            };
            Opacity = 0;
            BeginAnimation(OpacityProperty, blink);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Brush brush = TryFindResource("AccentBrush") as Brush ?? SystemColors.HighlightBrush;

            foreach (UIElement element in FlashedElements)
            {
                // Elements not shown, or not under the adorned element, are skipped.
                if (element == null || !element.IsVisible || !AdornedElement.IsAncestorOf(element))
                {
                    continue;
                }

                Point topLeft = element.TranslatePoint(new Point(0, 0), AdornedElement);
                drawingContext.DrawRectangle(brush, null, new Rect(topLeft, element.RenderSize));
            }
        }
    }
}
