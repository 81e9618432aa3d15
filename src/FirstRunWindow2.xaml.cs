/*
 * Runs a three-step first-run wizard and turns the choices into application settings when the
 * window closes. Button_Click moves through the steps and times each one with a shared Stopwatch.
 * The last step shows the license text and finishes only after the page has been scrolled. A theme
 * carousel driven by Next_Click and Previous_Click calls LoadImage, which wraps the index, records
 * SelectionTheme and previews it through LoadBck. Window_Closing then writes the theme, layout,
 * language and icon-pack choices into Properties.Settings.Default, or ends the process if no theme
 * was ever selected.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using Alphaleonis.Win32.Filesystem;
using System;
using Serilog;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.ComponentModel;

namespace Melratra
{
    public partial class FirstRunWindow2 : Window
    {
        public FirstRunWindow2()
        {
            InitializeComponent();
            populateLanguages();

            // Only the section is hidden for StoreFree. Window_Closing still reads FilePackCustom
            // as usual.
            if (MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree)
            {
                FileIconsSection.Visibility = Visibility.Collapsed;
            }

            wizardstep1.IsSelected = true;
            // Starts timing step 1. Each step's time is read in whole seconds and the watch is
            // restarted at every step change.
            sw.Start();
        }

        Stopwatch sw = new Stopwatch();
        private int wizardStep = 1;
        /// <summary>
        /// Seconds per step via integer division, e.g. 2999 ms becomes 2. A step that is skipped
        /// keeps 0.
        /// </summary>
        private long step1time;
        private long step2time;
        private long step3time;
        private long stepEULAtime;

        /// <summary>
        /// Filled by LoadImage. Window_Closing treats an empty value as "no choice made" and exits
        /// the process.
        /// </summary>
        private string SelectionTheme = string.Empty;

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The first LoadImage runs here, with currentThemeNum at 0, so the first theme is
            // selected and previewed once the window has its native source.
            LoadImage();
            LoadAppropriateFolderIconPackImage();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            this.InvalidateVisual();
        }

        /// <summary>
        /// Chooses the Windows 11 folder-icon preview image when cHelper.IsWin11 says so, otherwise
        /// the older one.
        /// </summary>
        private void LoadAppropriateFolderIconPackImage()
        {
            BitmapSource bitMapSource = null;
            if (cHelper.IsWin11())
            {
                bitMapSource = ImageHelper.GetThumbnailFromPath("pack://application:,,,/Melratra;component/Images/FolderIconsDefaultWin11.png");
            }
            else
            {
                bitMapSource = ImageHelper.GetThumbnailFromPath("pack://application:,,,/Melratra;component/Images/FolderIconsDefault.png");
            }
            FolderPackStandardImage.Source = bitMapSource;
        }

        private void LoadImage()
        {
            // Wraps the carousel index across its four themes. Previous from 0 gives -1, shown as
            // 3; Next from 3 gives 4, shown as 0.
            if (currentThemeNum < 0)
            {
                currentThemeNum = 3;
            }

            if (currentThemeNum > 3)
            {
                currentThemeNum = 0;
            }

            string theme = string.Empty;

            // theme names the preview image; SelectionTheme is the name stored as ThemeName on
            // close. Positions 0 and 2 switch to their Mica variants on Windows 11.
            switch (currentThemeNum)
            {
                case 0:
                    if (cHelper.IsWin11())
                    {
                        theme = "ThemeDarkMica";
                        SelectionTheme = "DarkMica";

                    }
                    else
                    { 
                        theme = "ThemeDark";
                        SelectionTheme = "Dark";
                    }
                    break;
                case 1:
                    theme = "ThemeNord";
                    SelectionTheme = "Nord";
                    break;
                case 2:
                    if (cHelper.IsWin11())
                    {
                        theme = "ThemeLightMica";
                        SelectionTheme = "LightMica";
                    }
                    else
                    { 
                        theme = "ThemeLight";
                        SelectionTheme = "Light";
                    }
                    break;
                case 3:
                    theme = "ThemeMinimalWhite";
                    SelectionTheme = "MinimalWhite";
                    break;
            }

            LoadBck(theme);
        }

        /// <summary>
        /// Loads Images/&lt;theme&gt;.png from the application resources and shows it as the
        /// preview. Any failure is swallowed, leaving the previous preview in place.
        /// </summary>
        void LoadBck(string theme)
        {
            try
            {

                double scale = HelperUI.GetScreenScaleFromElementPosition(Window.GetWindow(this), this);

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("pack://application:,,,/Melratra;component/Images/" + theme + ".png", UriKind.Absolute);
                // OnLoad reads the whole image during EndInit. Freeze then makes the bitmap
                // immutable.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                bitmap.Freeze();

                var b = new ImageBrush(bitmap);
                b.Freeze();
                CurrentThemeImage.Source = b.ImageSource;
                // Shrinks the preview as display scale grows, capped at 1.5: scale 1.0 gives 660,
                // 1.25 gives 528, and 2.0 or more gives 440.
                CurrentThemeImage.Width = 660 / Math.Min(scale, 1.5);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs on every close, including the one started by Button_Click. It only assigns settings
        /// values; nothing here saves them.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            CurrentThemeImage.Source = null;

            if (string.IsNullOrEmpty(SelectionTheme))
            {
                Log.Information("Choice not made, closing");
                // Terminates the process at once, so none of the settings below are written.
                Environment.Exit(0);
            }


            // The Standard choice maps to a dual window split vertically; anything else maps to a
            // single window split horizontally.
            if (LayoutStandard.IsChecked == true)
            {
                Properties.Settings.Default.DefaultWinType = OCWinTypes.Dual;
                Properties.Settings.Default.DefaultBrowserLayout = BrowsersLayoutSplits.Vertical;
            }
            else
            {
                Properties.Settings.Default.DefaultWinType = OCWinTypes.Single;
                Properties.Settings.Default.DefaultBrowserLayout = BrowsersLayoutSplits.Horizontal;
            }

            Properties.Settings.Default.ThemeName = SelectionTheme;

            var selectedLang = languagesCombo.SelectedItem;
            // The "(Windows)" entry is a string, not a CultureInfo, so it takes the else branch.
            // That branch stores an empty Language and uses the installed UI culture; a culture
            // stores its Name, such as "de".
            if (selectedLang is CultureInfo ci)
            {
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;

                Properties.Settings.Default.Language = ci.Name;
            }
            else
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InstalledUICulture;
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InstalledUICulture;
                Properties.Settings.Default.Language = "";
            };

            Log.Information("Theme " + SelectionTheme + " with " + Properties.Settings.Default.DefaultBrowserLayout.ToString() + " layout");

            // A custom folder pack picks icons that contrast with the theme: Nord, Dark and
            // DarkMica get "Light", the others "Dark". The standard pack stores an empty name.
            if (FolderPackCustom.IsChecked == true)
            {
                if (SelectionTheme == "Nord" || SelectionTheme.StartsWith("Dark"))
                {
                    Properties.Settings.Default.FolderIconsTheme = "Light";
                }
                else
                {
                    Properties.Settings.Default.FolderIconsTheme = "Dark";
                }
            }
            else
            {
                Properties.Settings.Default.FolderIconsTheme = "";
            }

            if (FilePackCustom.IsChecked == true)
            {
                Properties.Settings.Default.FileIconsTheme = "FileIcons.org";
            }
            else
            {
                Properties.Settings.Default.FileIconsTheme = "";
            }

            if (Properties.Settings.Default.SetPathVariable)
            {
                try
                {
                     // Fire-and-forget: the task is not awaited, and failures inside it are sent
                     // to telemetry from within the task.
                     Task.Run(() =>
                    {
                        try
                        {
                            cHelper.EnsurePathEnvVariable(null);
                        }
                        catch (Exception ex2)
                        {
                            Telemetry.TrackException(ex2);
                        }
                    }).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                }
            }
        }

        /// <summary>
        /// Index into the four-theme carousel. It may briefly be -1 or 4 until LoadImage wraps it.
        /// </summary>
        private int currentThemeNum = 0;
        /// <summary>
        /// Set once the third step has scrolled the page to the bottom, so the next click finishes
        /// the wizard.
        /// </summary>
        private bool userscrolled = false;

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            currentThemeNum++;
            LoadImage();
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            currentThemeNum--;
            LoadImage();
        }

        /// <summary>
        /// Each exe subfolder holding melratra.resources.dll counts as a language, named by the
        /// folder. The qps-ploc pseudo-locale is left out. Folders whose names are not cultures
        /// throw and are skipped. "(Windows)" is always first and selected by default.
        /// </summary>
        void populateLanguages()
        {
            CultureInfo cuInfo = new CultureInfo("");

            var CultList = new List<object>
            { 
                 "(Windows)"
            };
           
            foreach (var dir in System.IO.Directory.GetDirectories(Path.GetDirectoryName(SettingsManager.ExePath())))
            {
                try
                {
                    var di = new System.IO.DirectoryInfo(dir);

                    if (di.GetFiles("melratra.resources.dll").Length != 0)
                    {
                        cuInfo = CultureInfo.GetCultureInfo(di.Name);
                        if (cuInfo.Name != "qps-ploc")
                        {
                            CultList.Add(cuInfo);
                        }
                    }
                }
                catch
                {
                }
            }

            languagesCombo.ItemsSource = CultList;
            languagesCombo.SelectedItem = CultList[0];
        }

        /// <summary>
        /// Hands license.txt from the executing assembly's folder to Process.Start if it exists. A
        /// missing file or failed launch is ignored, but the log line is written either way.
        /// </summary>
        private void License_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string path = System.IO.Path.Combine(dir, "license.txt");

            try
            {
                if (cHelperFiles.FileExists(path))
                    Process.Start(path);
            }
            catch
            {
            }

            Log.Information("Opening license");
        }

        /// <summary>
        /// Steps the wizard forward. Step 1 goes to 2, step 2 loads the license text and goes to 3,
        /// and step 3 either scrolls to the bottom or, once scrolled, closes the window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (wizardStep == 1)
            {
                // From here on the window keeps its current size instead of resizing to each
                // step's content.
                SizeToContent = SizeToContent.Manual;
                wizardstep2.IsSelected = true;
                wizardStep = 2;
                step1time = sw.ElapsedMilliseconds / 1000;
                sw.Restart();
                return;
            }
            else if (wizardStep == 2)
            {
                string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string path = System.IO.Path.Combine(dir, "license.txt");

                try
                {
                    if (cHelperFiles.FileExists(path))
                    {
                        string licenseContent = System.IO.File.ReadAllText(path);
                        licenseTB.Text = licenseContent;
                    }
                }
                catch
                {
                }

                wizardstep3.IsSelected = true;
                wizardStep = 3;
                step2time = sw.ElapsedMilliseconds / 1000;
                sw.Restart();
                return;
            }
            else if (wizardStep == 3)
            {
                // If the user already scrolled the page, one click finishes. Otherwise the first
                // click scrolls down and the second finishes, so step3time stays 0 when the user
                // scrolled unaided.
                if (MainScrollViewer.VerticalOffset > 0 || userscrolled == true)
                {
                    Log.Information("Selection made. Starting...");

                    if (MainSettings.Instance.ProgramRelease != ProgramReleases.StoreFree)
                    {

                        // Measured from the scroll click, or from the step-3 start if the user
                        // scrolled unaided, until the finishing click.
                        stepEULAtime = sw.ElapsedMilliseconds / 1000;
                        Telemetry.TrackEvent("FirstRun", new Dictionary<string, string>()
                        { { "Step1time", step1time.ToString() },
                            { "Step2time", step2time.ToString() },
                            { "Step3time", step3time.ToString() },
                            { "StepEULAtime", stepEULAtime.ToString() },
                            { "SelectionTheme", SelectionTheme},
                            { "FolderIconsTheme", Properties.Settings.Default.FolderIconsTheme},
                            { "FileIconsTheme", Properties.Settings.Default.FileIconsTheme},
                            { "ShowFolderSize", Properties.Settings.Default.ShowFolderSize.ToString()},
                        });
                    }


                    // Close raises Window_Closing, which writes the chosen settings.
                    Close();
                    return;
                }
                else
                {
                    MainScrollViewer.ScrollToBottom();
                    userscrolled = true;
                    BTNStart.Content = "Start";
                    step3time = sw.ElapsedMilliseconds / 1000;
                    sw.Restart();
                }
            }

        }
    }
}
