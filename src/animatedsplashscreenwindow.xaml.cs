/*
 * Startup splash window that shows loading messages, a version line and a background image. On
 * first start, it lets the user pick a window layout and theme before loading goes on. Its public
 * methods run their work on the window's own dispatcher through Invoke, so other threads can call
 * them. LoadComplete fades the window out and then shuts that dispatcher down. Start_Click saves
 * the choices to Settings and reports through the response event.
 */
using Microsoft.WindowsAPICodePack.Taskbar;
using Melratra.Properties;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Melratra
{
    public partial class AnimatedSplashScreenWindow : Window, ISplashScreen
    {
        /// <summary>
        /// Stays empty until a radio button is picked; SelectionMade tests both selections for
        /// emptiness before enabling Start.
        /// </summary>
        private string SelectionTheme = string.Empty;
        private string SelectionLayout = string.Empty;
        private bool bFirstStart = false;
        public delegate void SplashResponse(bool result);
        public event SplashResponse response;


        public AnimatedSplashScreenWindow()
        {
            this.ResizeMode = ResizeMode.CanResize;
            this.WindowStyle = WindowStyle.SingleBorderWindow;

            InitializeComponent();
            WindowModeChanged();
            try
            {
                // Loads the LastScreen image, scaled to a fifth, as the background; if the file is
                // missing or unreadable, the exception is ignored and the XAML background stays.
                string path = System.IO.Path.Combine(cHelperFiles.GetOldSettingsDir(), @"LastScreen");
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(path, UriKind.Absolute);
                // OnLoad reads the file fully at EndInit, so the file is not kept open; Freeze
                // makes the bitmap read-only and usable across threads.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.EndInit();
                bmp.Freeze();

                var transformedBmp = new TransformedBitmap(bmp, new ScaleTransform(0.2, 0.2));
                var brush = new ImageBrush(transformedBmp);
                brush.Freeze();
                this.bck.Background = brush;

            }
            catch (Exception ex)
            {
            }

            var version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            // The version comes from the entry assembly, with a suffix added when IsPro is set.
            if (Settings.Default.IsPro)
                version += " + PRO";
            this.versionText.Text += version;


        }

        /// <summary>
        /// Swaps the progress message for the layout and theme picker; Start_Click swaps them back.
        /// </summary>
        public void SetFirstStart()
        {
            this.bFirstStart = true;
            this.FirstStartPanel.Visibility = Visibility.Visible;
            this.UpdateMessageTextBox.Visibility = Visibility.Hidden;
            this.EllipsesTextBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Every message goes to the Alt log, but only messages longer than one character that do
        /// not start with - reach the window; for example, -db ready is logged but not shown.
        /// </summary>
        public void AddMessage(string message)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                WriteToFileIfAltIsHeld(message);

                if (message.Length <= 1)
                    return;

                // don't show service information in window
                if (message.Substring(0, 1) == "-")
                    return;

                this.UpdateMessageTextBox.Text = message;
            }));
        }

        /// <summary>
        /// Logs only while Alt is held alone, without Ctrl or Shift, appending a
        /// millisecond-stamped line to MelratraStartupLog.txt in the portable settings folder;
        /// write errors are ignored.
        /// </summary>
        public void WriteToFileIfAltIsHeld(string text)
        {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                return;

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                return;

            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
                return;

            try
            {
                var dir = cHelperFiles.GetPortableSettingsDir();
                var file = System.IO.Path.Combine(dir, "MelratraStartupLog.txt");
                string singleLine = DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss.fff") + " \t" + text;

                if (!cHelperFiles.FileExists(file))
                {
                    using (System.IO.StreamWriter sw = System.IO.File.CreateText(file))
                    {
                        sw.WriteLine(singleLine);
                    }
                }
                else
                {
                    using (System.IO.StreamWriter sw = System.IO.File.AppendText(file))
                    {
                        sw.WriteLine(singleLine);
                    }
                }
            }
            catch
            {
            }

        }

        public void LoadComplete()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Turning Topmost on and then off raises the window above others without leaving
                // it always on top.
                if (this.IsActive)
                {
                    this.Topmost = true;
                    this.Topmost = false;

                }

                // Animates opacity from its current value to 0 over 0.3 seconds; only when that
                // finishes does the dispatcher shut down, ending this window's message loop.
                var animation = new DoubleAnimation(0, TimeSpan.FromSeconds(.3));

                animation.Completed += (s, _) =>
                {
                    this.Dispatcher.InvokeShutdown();
                };

                this.BeginAnimation(UIElement.OpacityProperty, animation);
            }));
        }

        public void BringToFront()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Topmost = true;
                this.Topmost = false;
                this.Focus();
                this.Activate();
            }));
        }

        public void HideWindow()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Hide();

            }));
        }

        private void WindowModeChanged()
        {

        }

        /// <summary>
        /// Stretches the window to the full working-area height of the screen under the mouse
        /// cursor and aligns its top with that area.
        /// </summary>
        private void WindowDock()
        {
            System.Drawing.Point pt = System.Windows.Forms.Cursor.Position;
            System.Windows.Forms.Screen s = System.Windows.Forms.Screen.FromPoint(pt);
            this.Height = s.WorkingArea.Height;
            this.Top = s.WorkingArea.Top;
        }


        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // The Start button is enabled only after both a layout and a theme are chosen. Layout
            // "2" is the dual pane window, "0" the single window with columns.
            Settings.Default.DefaultWinType = SelectionLayout == "2" ? OCWinTypes.Dual : OCWinTypes.Single;
            Settings.Default.ThemeName = SelectionTheme;

            // The event is invoked directly, so a handler must be attached before Start can be
            // clicked.
            this.response(true);
            this.FirstStartPanel.Visibility = Visibility.Hidden;
            this.UpdateMessageTextBox.Visibility = Visibility.Visible;
            this.EllipsesTextBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs on each radio change. Once a theme is chosen, it previews the matching image, using
        /// layout 2 until a layout is picked: choosing Dark first loads dark-2.png, and then
        /// picking layout 0 loads dark-0.png. Once both choices exist, Start is enabled and stays
        /// enabled.
        /// </summary>
        private void SelectionMade(object sender, RoutedEventArgs e)
        {
            if (this.LayoutDualPane.IsChecked.Value)
            {
                this.SelectionLayout = "2";
            }
            else
                if (this.LayoutOCv1.IsChecked.Value)
            {
                this.SelectionLayout = "0";
            }

            if (this.ThemeWhite.IsChecked.Value)
            {
                this.SelectionTheme = "White";
            }
            else if (this.ThemeLight.IsChecked.Value)
            {
                this.SelectionTheme = "Light";
            }
            else if (this.ThemeDark.IsChecked.Value)
            {
                this.SelectionTheme = "Dark";
            }

            if (this.SelectionLayout != string.Empty && this.SelectionTheme != string.Empty)
            {
                this.BTNStart.IsEnabled = true;
            }

            var fLayout = "2";

            if (SelectionTheme == string.Empty)
            { return; }

            if (SelectionLayout != string.Empty)
            {
                fLayout = this.SelectionLayout;
            }

            LoadBck(this.SelectionTheme, fLayout);
        }

        /// <summary>
        /// Loads the preview from an embedded pack resource named theme-layout.png, with the theme
        /// in lower case; a missing resource throws and leaves the current background.
        /// </summary>
        private void LoadBck(string theme, string layout)
        {
            try
            {
                string path = System.IO.Path.Combine(cHelperFiles.GetOldSettingsDir(), @"LastScreen");
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri($"pack://application:,,,/Melratra;component/Images/{theme.ToLowerInvariant()}-{layout}.png", UriKind.Absolute);
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.EndInit();
                bmp.Freeze();
                var brush = new ImageBrush(bmp);
                brush.Freeze();

                this.bck.Background = brush;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the settings upgrade window modally, blocking until it closes; its dialog result
        /// is not used.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            UpgradeSettingsWindow upgradeSettingsWindow = new UpgradeSettingsWindow();
            var withow = upgradeSettingsWindow.ShowDialog();
        }
    }
}
