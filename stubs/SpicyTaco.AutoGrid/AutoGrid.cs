// Stands in for SpicyTaco.AutoGrid's AutoGrid (XAML: clr-namespace:AutoGrid;assembly=SpicyTaco.AutoGrid):
// a Grid whose columns and rows come from short lists such as "Auto,*", and which puts each child
// in the next cell by itself, left to right and then down, adding Auto rows while children need
// them. ChildMargin, where set, becomes the margin of every child.
using System;
using System.Windows;
using System.Windows.Controls;

namespace AutoGrid
{
    public class AutoGrid : Grid
    {
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register(nameof(Columns), typeof(string), typeof(AutoGrid), new PropertyMetadata(string.Empty, OnColumnsChanged));

        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register(nameof(Rows), typeof(string), typeof(AutoGrid), new PropertyMetadata(string.Empty, OnRowsChanged));

        public static readonly DependencyProperty ChildMarginProperty =
            DependencyProperty.Register(nameof(ChildMargin), typeof(Thickness?), typeof(AutoGrid), new PropertyMetadata(null, OnChildMarginChanged));

        /// <summary>Column widths, comma separated ("Auto,*,2*,100").</summary>
        public string Columns
        {
            get { return (string)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        /// <summary>Heights of the first rows, comma separated; rows past these are Auto.</summary>
        public string Rows
        {
            get { return (string)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        public Thickness? ChildMargin
        {
            get { return (Thickness?)GetValue(ChildMarginProperty); }
            set { SetValue(ChildMarginProperty, value); }
        }

        private int _givenRows;

        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (AutoGrid)d;
            grid.ColumnDefinitions.Clear();
            foreach (var length in ParseLengths((string)e.NewValue))
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = length });
            grid.PlaceChildren();
        }

        private static void OnRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (AutoGrid)d;
            grid.RowDefinitions.Clear();
            var lengths = ParseLengths((string)e.NewValue);
            foreach (var length in lengths)
                grid.RowDefinitions.Add(new RowDefinition { Height = length });
            grid._givenRows = lengths.Length;
            grid.PlaceChildren();
        }

        private static void OnChildMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((AutoGrid)d).PlaceChildren();

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            PlaceChildren();
        }

        /// <summary>
        /// Gives child i the cell (i / columns, i % columns), in the order of Children, hidden
        /// children too, and keeps as many rows as the given ones or the children need.
        /// </summary>
        private void PlaceChildren()
        {
            int columns = Math.Max(1, ColumnDefinitions.Count);
            int count = InternalChildren.Count;
            int needed = (count + columns - 1) / columns;

            while (RowDefinitions.Count < needed)
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            while (RowDefinitions.Count > Math.Max(needed, _givenRows))
                RowDefinitions.RemoveAt(RowDefinitions.Count - 1);

            for (int i = 0; i < count; i++)
            {
                UIElement child = InternalChildren[i];
                if (child == null)
                    continue;
                SetRow(child, i / columns);
                SetColumn(child, i % columns);
                if (ChildMargin.HasValue && child is FrameworkElement element)
                    element.Margin = ChildMargin.Value;
            }
        }

        private static GridLength[] ParseLengths(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new GridLength[0];
            var converter = new GridLengthConverter();
            var parts = text.Split(',');
            var lengths = new GridLength[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                lengths[i] = (GridLength)converter.ConvertFromInvariantString(parts[i].Trim());
            return lengths;
        }
    }
}
