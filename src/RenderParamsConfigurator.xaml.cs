/*
 * A UserControl that lists RenderParams rules in LBRules and lets the user reorder them by
 * dragging. A left press within the first 80 pixels of an item, and not on a button, starts a Move
 * drag that carries the item. Dropping it on another item moves it to that item's index.
 * GetObjectDataFromPoint maps a point to its item by walking up the visual tree.
 */
using Melratra;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Melratra {
    /// <summary>
    /// Interaction logic for RenderParamsConfigurator.xaml
    /// </summary>
    public partial class RenderParamsConfigurator : UserControl
    {
        public RangeObservableCollection<RenderParams> RenderParamsCollection { get; set; }

        public RenderParamsConfigurator() {
            InitializeComponent();
            RenderParamsCollection = new RangeObservableCollection<RenderParams>();
            // The binding source is this collection instance, so assigning a new collection to
            // RenderParamsCollection later does not rebind the list.
            LBRules.SetBinding(ListBox.ItemsSourceProperty, new Binding() { Source = RenderParamsCollection });
        }

        private void LBRules_Drop(object sender, DragEventArgs e) {
            if (!e.Data.GetDataPresent(typeof(RenderParams))) {
                return;
            }
            ListBox target = sender as ListBox;
            RenderParams data = e.Data.GetData(typeof(RenderParams)) as RenderParams;
            RenderParams gg = GetObjectDataFromPoint(target, e.GetPosition(target)) as RenderParams;
            if (data != null && gg != null) {
                // The index is taken before Remove. Dragging item 0 onto item 2 gives index 2; the
                // target then shifts to 1, so the dragged item lands after it. Dragging item 3
                // onto item 1 puts it before the target. Dropping an item on itself leaves the
                // order unchanged.
                int lbindex = this.RenderParamsCollection.IndexOf(gg);
                this.RenderParamsCollection.Remove(data);
                this.RenderParamsCollection.Insert(lbindex, data);
                LBRules.SelectedItem = data;
            }
        }

        private void LBRules_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var item = ItemsControl.ContainerFromElement(sender as ListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null) {
                return;
            }
            var point = Mouse.GetPosition(item);
            if (point.X > 80) { //allow deletion of rules
                return;
            }
            // A press on a Button inside the item goes to that button instead of starting a drag.
            var close_button = cHelper.FindAncestor<Button>((DependencyObject)e.OriginalSource);
            if (close_button != null) {
                return;
            }
            ListBox lb = sender as ListBox;
            RenderParams data = GetObjectDataFromPoint(lb, e.GetPosition(lb)) as RenderParams;
            if (data != null) {
                // DoDragDrop blocks until the drop ends, so LBRules_Drop performs the reorder
                // during this call.
                DragDrop.DoDragDrop(lb, data, DragDropEffects.Move);
            }
        }
        /// <summary>
        /// Returns null when nothing is hit or when the walk reaches the ListBox before any item
        /// container.
        /// </summary>
        private static object GetObjectDataFromPoint(ListBox source, Point point) {
            UIElement element = source.InputHitTest(point) as UIElement;
            if (element != null) {
                object data = DependencyProperty.UnsetValue;
                while (data == DependencyProperty.UnsetValue) {
                    data = source.ItemContainerGenerator.ItemFromContainer(element);
                    if (data == DependencyProperty.UnsetValue) {
                        element = VisualTreeHelper.GetParent(element) as UIElement;
                    }
                    // This check runs after each step, so a press on the ListBox's own padding or
                    // background yields null.
                    if (element == source) {
                        return null;
                    }
                }
                if (data != DependencyProperty.UnsetValue) {
                    return data;
                }
            }
            return null;
        }
    }
}
