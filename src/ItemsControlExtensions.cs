using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melratra
{
    internal static class ItemsControlExtensions
    {
        /// <summary>
        /// The items whose containers the line from line.Item1 to line.Item2 (points in the
        /// control's own coordinates) passes through, each once, in the order the hit test meets
        /// them.
        /// </summary>
        public static List<object> GetItemsIn(this ItemsControl itemsControl, Tuple<Point, Point> line)
        {
            var items = new List<object>();
            var geometry = new LineGeometry(line.Item1, line.Item2).GetWidenedPathGeometry(new Pen(Brushes.Black, 1));
            VisualTreeHelper.HitTest(itemsControl, null, result =>
            {
                var container = ItemsControl.ContainerFromElement(itemsControl, result.VisualHit);
                if (container != null)
                {
                    var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                    if (item != DependencyProperty.UnsetValue && !items.Contains(item))
                        items.Add(item);
                }
                return HitTestResultBehavior.Continue;
            }, new GeometryHitTestParameters(geometry));
            return items;
        }
    }
}
