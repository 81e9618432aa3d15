/*
 * Runs a first-run window where radio buttons choose a theme and a browser layout. SelectionMade
 * records both choices and reveals StartPanel once each has a value. Closing saves the matching
 * settings, or ends the whole process if no theme was chosen.
 */
using Serilog;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for FirstRunWindow.xaml
    /// </summary>
    public partial class FirstRunWindow : Window
    {
        /// <summary>
        /// An empty string means no choice yet; both SelectionMade and Window_Closing test for it.
        /// </summary>
        private string SelectionTheme = string.Empty;
        private string SelectionLayout = string.Empty;

        public FirstRunWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing without a theme exits the process with code 0. "columns" maps to a
            // Horizontal split, and any other layout, empty included, maps to Vertical.
            if (string.IsNullOrEmpty(SelectionTheme)) { Log.Information("Choice not made, closing"); System.Environment.Exit(0); }
            else if (SelectionLayout=="columns")
                Melratra.Properties.Settings.Default.DefaultBrowserLayout = BrowsersLayoutSplits.Horizontal;
            else
                Melratra.Properties.Settings.Default.DefaultBrowserLayout = BrowsersLayoutSplits.Vertical;
            // The dark themes listed get "Light" folder icons; every other theme gets "Dark".
            if (SelectionTheme == "DarkAcrylic" || SelectionTheme == "Nord" || SelectionTheme == "Dark")
                Melratra.Properties.Settings.Default.FolderIconsTheme = "Light";
            else
                Melratra.Properties.Settings.Default.FolderIconsTheme = "Dark";
            Melratra.Properties.Settings.Default.ThemeName = SelectionTheme;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds a pack URI from the lowercased theme and the layout, so ("Nord", "columns") gives
        /// Images/nord-columns.jpg. OnLoad and Freeze load the image fully before use. Any failure
        /// leaves the background as it was.
        /// </summary>
        private void LoadBck(string theme, string layout)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(@"pack://application:,,,/Melratra;component/Images/" + theme.ToLowerInvariant() + "-" + layout +".jpg", UriKind.Absolute);
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                var brush = new ImageBrush(image);
                brush.Freeze();
                bck.Background = brush;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// If no radio in a group is checked, the earlier value for that group is kept.
        /// </summary>
        private void SelectionMade(object sender, RoutedEventArgs e)
        {
            if (LayoutStandard.IsChecked.Value) SelectionLayout = "standard";
            else if (LayoutColumns.IsChecked.Value) SelectionLayout = "columns";

            if (ThemeLight.IsChecked.Value) SelectionTheme = "Light";
            else if (ThemeDark.IsChecked.Value) SelectionTheme = "Dark";
            else if (ThemeMinimalWhite.IsChecked.Value) SelectionTheme = "MinimalWhite";
            else if (ThemeNord.IsChecked.Value) SelectionTheme = "Nord";

            if (SelectionLayout!=string.Empty && SelectionTheme != string.Empty) StartPanel.Visibility = Visibility.Visible;
        }

        private void License_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens license.txt from the folder of the executing assembly with its default
            // handler, ignoring any error.
            var path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string fullName = System.IO.Path.Combine(path, "license.txt");
            try {
                if (cHelperFiles.FileExists(fullName))
                    System.Diagnostics.Process.Start(fullName);
            }
            catch
            {

            }
        }
    }
}
