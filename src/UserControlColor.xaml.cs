/*
 * A color-picking user control: the combo lists every color property of Colors, and the Red and
 * Green buttons raise response with that color and the item list last given to Init. table_Loaded
 * lays a grid's children out five per row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static Melratra.UserControlColor;

namespace Melratra
{
    /// <summary>
    /// Lógica de interacción para UserControlColor.xaml
    /// </summary>
    public partial class UserControlColor : UserControl
    {
        public List<object> Shellitems = new List<object>();
        public UserControlColor()
        {
            InitializeComponent();
            // Items are PropertyInfo objects for each Colors property, not Color values.
            comboColors.ItemsSource = typeof(Colors).GetProperties();
        }

        public void Init(List<object> items)
        {
            // Keeps the caller's list so it is handed back unchanged with every response.
            Shellitems = items;
        }
        public event PopupResponse response;
        public delegate void PopupResponse(System.Windows.Media.Color color, List<object> objects);

        private static readonly int COLUMS = 5;

        private void btnRed_Click(object sender, RoutedEventArgs e)
        {
            response(System.Windows.Media.Colors.Red, Shellitems);
        }

        private void btnGreen_Click(object sender, RoutedEventArgs e)
        {
            response(System.Windows.Media.Colors.Green, Shellitems);
        }

        private void table_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as Grid;
            if (grid != null)
            {
                // Definitions are only added when none exist, so a repeated Loaded event does not
                // add more.
                if (grid.RowDefinitions.Count == 0)
                {
                    // Rows are count / 5 + 1, e.g. 12 items give 2 + 1 = 3 rows.
                    for (int i = 0; i <= (comboColors.Items.Count / COLUMS); ++i)
                        grid.RowDefinitions.Add(new RowDefinition());
                }

                if (grid.ColumnDefinitions.Count == 0)
                {
                    for (int i = 0; i < Math.Min(comboColors.Items.Count, COLUMS); ++i)
                        grid.ColumnDefinitions.Add(new ColumnDefinition());
                }

                for (int i = 0; i < grid.Children.Count; i++)
                {
                    // Child i goes to column i % 5 and row i / 5, e.g. child 7 lands in column 2,
                    // row 1.
                    Grid.SetColumn(grid.Children[i], i % COLUMS);
                    Grid.SetRow(grid.Children[i], i / COLUMS);
                }
            }
        }
    }
}
