/*
 * Builds a diagnostics window that styles itself, runs a few checks when first shown, and offers
 * handlers for other one-off checks. Every constructor calls Prepare first; it picks acrylic or
 * modern chrome, then calls InitializeComponent, so the named elements that later members write to
 * exist only after it runs. When the content first renders, the window fills newstack with one
 * text-rendering sample per option combination, reads hardware IDs on a background task, and shows
 * the DPI scale and accent colour. Handlers time folder listings and send them to telemetry, copy
 * context-menu verbs to the clipboard, validate localisation strings, log network folders and load
 * shell thumbnails in two ways.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melratra.Properties;
using Melratra.V4;
using SourceChord.FluentWPF;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for DebugWindow.xaml
    /// </summary>
    public partial class DebugWindow : Window
    {
        /// <summary>
        /// Plain diagnostics window: only Prepare runs, so no folder listing is shown.
        /// </summary>
        public DebugWindow()
        {
            Prepare();
        }

        /// <summary>
        /// Also runs the folder-listing timings on path; a null or empty path leaves the window as
        /// the parameterless constructor would.
        /// </summary>
        public DebugWindow(string path)
        {
            // Must come before TestLoadingFilesList, because Prepare calls InitializeComponent,
            // which creates the cc element that the listing result is placed into.
            Prepare();
            TestLoadingFilesList(path);
        }

        #region dependency properties: Icon, Icon2

        /// <summary>
        /// Registered with DebugWindow as its owner, so it is a separate property from the
        /// inherited Window.Icon, and the Icon member below hides the inherited one; the default
        /// value is null until Prepare sets it.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(DebugWindow),
                new PropertyMetadata(null));

        /// <summary>
        /// Reads and writes go through the dependency property system, so bindings see changes made
        /// by Prepare.
        /// </summary>
        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Second image slot with a null default; Prepare fills it with the image IconsManager
        /// returns for the name "Pictures".
        /// </summary>
        public static readonly DependencyProperty Icon2Property =
            DependencyProperty.Register("Icon2", typeof(ImageSource), typeof(DebugWindow),
                new PropertyMetadata(null));

        public ImageSource Icon2
        {
            get { return (ImageSource)GetValue(Icon2Property); }
            set { SetValue(Icon2Property, value); }
        }

        #endregion

        /// <summary>
        /// Sets the window chrome, loads the XAML, and fills the initial values; the styling calls
        /// come before InitializeComponent, and the lines that touch named elements or bound
        /// properties come after it.
        /// </summary>
        private void Prepare()
        {
            // When the UseAcrylic setting is on, the acrylic attached properties and the
            // AcrylicWindowStyle2 resource style are applied; otherwise the ModernWpf title bar
            // and window style are used.
            if (Settings.Default.UseAcrylic)
            {
                AcrylicWindow.SetEnabled(this, true);
                AcrylicWindow.SetExtendViewIntoTitleBar(this, true);
                Style = (Style)Application.Current.Resources["AcrylicWindowStyle2"];
            }
            else
            {
                // In this branch the background is set explicitly to the application's
                // MainBackgroundBrush resource, which the existing note ties to transparency.
                ModernWpf.Controls.TitleBar.SetExtendViewIntoTitleBar(this, true);
                ModernWpf.Controls.Primitives.WindowHelper.SetUseModernWindowStyle(this, true);

                // fixing transparency issue
                var backG = (Brush)Application.Current.Resources["MainBackgroundBrush"];
                Background = backG;
            }

            // Named elements such as LastExtractedThumb exist only after this call, so the lines
            // below must stay after it.
            InitializeComponent();
            // Bindings with no explicit source resolve against the window itself, which is how
            // Icon and Icon2 reach the XAML.
            DataContext = this;
            // The small shell icon for the license.txt file in the program directory is used as
            // the first image.
            Icon = cIcon2.GetShellIconAsBitmapSource(Path.Combine(ResourcesHelper.ProgramDir, "license.txt"), Alphaleonis.Win32.Filesystem.Shell32.FileAttributes.SmallIcon);
            Icon2 = IconsManager.GetImageForFolderName("Pictures");
            // Appends to the text that the XAML already gave LastExtractedThumb, on a new line,
            // rather than replacing it.
            LastExtractedThumb.Text += Environment.NewLine + cShellThumb._lastQueuedFileThumb;
        }

        /// <summary>
        /// Asks FolderThumbSearcher for the thumbnail of a fixed folder path and shows it in cc as
        /// a 256 by 256 image.
        /// </summary>
        private void CreateTempFolderThumb()
        {
            var thumbs1 = FolderThumbSearcher.GetThumbsForFolder(@"D:\MelratraV3\Melratra\Melratra\Licenses");

            Image p = new Image();
            p.Width = 256;
            p.Height = 256;
            p.Source = thumbs1;
            cc.Content = p;
        }
        /// <summary>
        /// Runs once, after the window's content has rendered for the first time, so layout and DPI
        /// information are available here.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // testing PerformanceBenchmarks
            MakeABunckOfTextBoxes(newstack);

            // reading hardware info
            try
            {
                // GetAllIDs runs off the UI thread so the window stays responsive; exceptions
                // thrown inside the task stay in the task, and the surrounding catch only covers
                // creating and starting it.
                System.Threading.Tasks.Task tt = new System.Threading.Tasks.Task(() =>
                {
                    var info = HWDInfo.GetAllIDs();

                    // Hardwareinfo is a UI element, so the text is written back through
                    // DispatcherHelper.RunOnMainThread rather than from the task's thread.
                    DispatcherHelper.RunOnMainThread(() => Hardwareinfo.Text = info);
                });
                tt.Start();
            }
            catch { }

            // DpiScaleX is the device DPI divided by 96, so a 144 DPI display shows 1.5 and a
            // standard display shows 1.
            var dpi = VisualTreeHelper.GetDpi(this);
            PixelScaleTB.Text = dpi.DpiScaleX.ToString();

            try
            {
                // FindResource throws when a key is missing, and the casts throw when a resource
                // has another type; either failure shows the exception message in AccentBrushTxt
                // instead of the colour.
                var accentBrush = (SolidColorBrush)Application.Current.FindResource("AccentBrush");
                var accentColor = (System.Windows.Media.Color)Application.Current.FindResource("SystemAccentColor");
                AccentBrushTxt.Text = accentBrush.Color.ToString() + " | " + accentBrush.ToString();
            }
            catch (Exception ee)
            {
                AccentBrushTxt.Text = ee.Message;
            }
        }

        // test a method vs another
        private void TestLoadingFilesList(string myfolder)
        {
            // A null or empty path returns before any listing, so cc keeps its XAML content.
            if (string.IsNullOrEmpty(myfolder)) return;

            var sb = new StringBuilder();
            // Both passes write into the same builder, so the report holds the plain-path results
            // first and then the results for the path from EnsureLongPath.
            GetFilesList(myfolder, sb);
            try
            {
                // The second pass lists the path returned by cHelperFiles.EnsureLongPath; if that
                // call or the listing throws, the report keeps only the first pass.
                GetFilesList(cHelperFiles.EnsureLongPath(myfolder, false), sb);
            }
            catch { }

            // The whole report goes to telemetry as the message of a new Exception, so the timings
            // appear wherever exceptions are collected.
            Telemetry.TrackException(new Exception(sb.ToString()));

            // show debug whatever is in folder
            var tb = new TextBlock();
            // Shows the requested path on the first line, followed by the report from both passes.
            tb.Text = myfolder + Environment.NewLine + sb.ToString();
            cc.Content = tb;
        }

        /// <summary>
        /// Times about a dozen ways of listing the entries directly under myfolder and appends one
        /// line per way to sb, then returns the same builder. Each way has its own try block, so a
        /// failure writes an error line and the next way still runs. Example output line: "Method 3
        /// returned 42 items in 7 ms".
        /// </summary>
        private static StringBuilder GetFilesList(string myfolder, StringBuilder sb)
        {
            sb.AppendLine("Listing files test");
            try
            {
                sb.AppendLine("Directory Exists = " + cHelperFiles.DirectoryExists(myfolder));
            }
            catch (Exception)
            {
            }

            // The stopwatch starts after the existence check, so the first timing excludes it;
            // each later way calls Restart so its time covers only that listing.
            var sw = new Stopwatch();
            sw.Start();

            // Method 1
            try
            {
                IEnumerable<string> dirsb1 = Alphaleonis.Win32.Filesystem.Directory.EnumerateFileSystemEntries(myfolder, Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.AsLongPath, Alphaleonis.Win32.Filesystem.PathFormat.LongFullPath);
                // EnumerateFileSystemEntries is lazy, so Count() forces the full enumeration and
                // the elapsed time covers it; errors during enumeration also surface here, inside
                // the try.
                var count1 = dirsb1.Count();
                sb.AppendLine($"Method 1 returned {count1} items in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 1 returned error: " + ex.Message);
            }

            // Method 2
            sw.Restart();

            try
            {
                // Same as the first way, except that the enumeration option is ContinueOnException
                // instead of AsLongPath.
                IEnumerable<string> dirsb1 = Alphaleonis.Win32.Filesystem.Directory.EnumerateFileSystemEntries(myfolder, Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.ContinueOnException, Alphaleonis.Win32.Filesystem.PathFormat.LongFullPath);
                var count1 = dirsb1.Count();
                sb.AppendLine($"Method 2 returned {count1} items in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 2 returned error: " + ex.Message);
            }

            // Method 3
            sw.Restart();

            try
            {
                // Like the second way, but with PathFormat.FullPath instead of LongFullPath.
                IEnumerable<string> dirsb1 = Alphaleonis.Win32.Filesystem.Directory.EnumerateFileSystemEntries(myfolder, Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.ContinueOnException, Alphaleonis.Win32.Filesystem.PathFormat.FullPath);
                var count1 = dirsb1.Count();
                sb.AppendLine($"Method 3 returned {count1} items in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 3 returned error: " + ex.Message);
            }

            // Method 4
            sw.Restart();

            try
            {
                // BasicSearch with FullPath, to compare with the third way, which uses the same
                // path format.
                IEnumerable<string> dirsb1 = Alphaleonis.Win32.Filesystem.Directory.EnumerateFileSystemEntries(myfolder, Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.BasicSearch, Alphaleonis.Win32.Filesystem.PathFormat.FullPath);
                var count1 = dirsb1.Count();
                sb.AppendLine($"Method 4 returned {count1} items in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 4 returned error: " + ex.Message);
            }

            // Method 5
            sw.Restart();

            try
            {
                // LargeCache alone with LongFullPath; the next way combines it with BasicSearch.
                IEnumerable<string> dirsb1 = Alphaleonis.Win32.Filesystem.Directory.EnumerateFileSystemEntries(myfolder, Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.LargeCache, Alphaleonis.Win32.Filesystem.PathFormat.LongFullPath);
                var count1 = dirsb1.Count();
                sb.AppendLine($"Method 5 returned {count1} items in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 5 returned error: " + ex.Message);
            }

            // Method 5a
            sw.Restart();

            try
            {
                // The flags are combined with a bitwise OR, so both BasicSearch and LargeCache
                // apply in one enumeration.
                IEnumerable<string> dirsb1 = Alphaleonis.Win32.Filesystem.Directory.EnumerateFileSystemEntries(myfolder, Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.BasicSearch | Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.LargeCache, Alphaleonis.Win32.Filesystem.PathFormat.LongFullPath);
                var count1 = dirsb1.Count();
                sb.AppendLine($"Method 5a returned {count1} items in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 5a returned error: " + ex.Message);
            }

            // Method 6
            sw.Restart();

            try
            {
                // Counts files only, using the default overloads with no options or path format.
                IEnumerable<string> dirsb1 = Alphaleonis.Win32.Filesystem.Directory.EnumerateFiles(myfolder);
                var count1 = dirsb1.Count();
                sb.AppendLine($"Method 6 returned {count1} Files in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 6 Files returned error: " + ex.Message);
            }
            sw.Restart();

            //Method 6b
            try
            {
                // Counts folders only; its report lines reuse the label "Method 6", with "Folders"
                // telling them apart from the file count.
                IEnumerable<string> dirsb1 = Alphaleonis.Win32.Filesystem.Directory.EnumerateDirectories(myfolder);
                var count1 = dirsb1.Count();
                sb.AppendLine($"Method 6 returned {count1} Folders in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 6 Folders returned error: " + ex.Message);
            }

            // Method 7
            sw.Restart();
            try
            {
                // GetFileSystemEntries builds the full array before returning, so the time
                // includes building it, and Count() only reads its length.
                var dirsb1 = Alphaleonis.Win32.Filesystem.Directory.GetFileSystemEntries(myfolder);
                var count1 = dirsb1.Count();
                sb.AppendLine($"Method 7 returned {count1} items in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 7 returned error: " + ex.Message);
            }

            // Method 8
            sw.Restart();
            try
            {
                // Lists through an AlphaFS DirectoryInfo object instead of the static Directory
                // methods; Count() again drives the lazy enumeration.
                var di = new Alphaleonis.Win32.Filesystem.DirectoryInfo(myfolder);
                var fis = di.EnumerateFileSystemInfos();
                var count1 = fis.Count();
                sb.AppendLine($"Method 8 returned {count1} items in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 8 returned error: " + ex.Message);
            }

            // Method 9
            sw.Restart();
            try
            {
                var di = new Alphaleonis.Win32.Filesystem.DirectoryInfo(myfolder);
                // Same DirectoryInfo route with a "*" pattern and BasicSearch; the next way adds
                // LargeCache to this.
                var fis = di.EnumerateFileSystemInfos("*", Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.BasicSearch);
                var count1 = fis.Count();
                sb.AppendLine($"Method 9 returned {count1} items in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 9 returned error: " + ex.Message);
            }

            // Method 9a
            sw.Restart();
            try
            {
                var di = new Alphaleonis.Win32.Filesystem.DirectoryInfo(myfolder);
                var fis = di.EnumerateFileSystemInfos("*", Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.BasicSearch | Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.LargeCache);
                var count1 = fis.Count();
                sb.AppendLine($"Method 9a returned {count1} items in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 9a returned error: " + ex.Message);
            }

            // MEthod 10
            sw.Restart();
            try
            {
                // Uses System.IO.DirectoryInfo from the framework instead of AlphaFS, as the
                // baseline for the other timings.
                var di = new DirectoryInfo(myfolder);
                var fis = di.EnumerateFileSystemInfos("*");
                var count1 = fis.Count();
                sb.AppendLine($"Method 10 returned {count1} items in {sw.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                sb.AppendLine("Method 10 returned error: " + ex.Message);
            }

            sw.Restart();


            // The caller already holds this builder, so the returned reference is the same object
            // that was passed in.
            return sb;
        }

        /// <summary>
        /// searhc top create choices of thumbs for a folder
        /// </summary>
        private void CreateDummyFolderThumbChoices()
        {
            // folder thumb
            BitmapImage ddd = new BitmapImage();
            ddd.BeginInit();
            ddd.UriSource = new Uri("pack://application:,,,/Melratra;component/Images/FolderThumbDefault.png", UriKind.Absolute);
            // OnLoad decodes the image during EndInit instead of on first use.
            ddd.CacheOption = BitmapCacheOption.OnLoad;
            ddd.EndInit();
            // Freezing makes the bitmap read-only, so it can be shared by the images below and
            // across threads.
            ddd.Freeze();

            BitmapImage ddd2 = new BitmapImage();
            ddd2.BeginInit();
            ddd2.UriSource = new Uri("pack://application:,,,/Melratra;component/Images/thumb.png", UriKind.Absolute);
            ddd2.CacheOption = BitmapCacheOption.OnLoad;
            ddd2.EndInit();
            ddd2.Freeze();
            double s = 96;

            Image img = new Image();
            img.Source = ddd;
            img.Width = s;
            img.Height = s;
            sp.Children.Add(img);

            // The same bitmap fills all four slots, so each rendered style shows only the layout
            // difference between Single, TwoHorizontal, TwoVertical and FourFill.
            BitmapSource[] bitmaps = new BitmapSource[] { ddd2, ddd2, ddd2, ddd2 };
            var xyz = FolderThumbRender.Render(bitmaps, FolderThumbStyles.Single);
            var xyz2 = FolderThumbRender.Render(bitmaps, FolderThumbStyles.TwoHorizontal);
            var xyz3 = FolderThumbRender.Render(bitmaps, FolderThumbStyles.TwoVertical);
            var xyz4 = FolderThumbRender.Render(bitmaps, FolderThumbStyles.FourFill);

            // The rendered results are added after the plain default image, in the order Single,
            // TwoHorizontal, TwoVertical, FourFill, each 96 by 96.
            Image img2 = new Image();
            img2.Source = xyz;
            img2.Width = s;
            img2.Height = s;
            sp.Children.Add(img2);

            Image img3 = new Image();
            img3.Source = xyz2;
            img3.Width = s;
            img3.Height = s;
            sp.Children.Add(img3);

            Image img4 = new Image();
            img4.Source = xyz3;
            img4.Width = s;
            img4.Height = s;
            sp.Children.Add(img4);

            Image img5 = new Image();
            img5.Source = xyz4;
            img5.Width = s;
            img5.Height = s;
            sp.Children.Add(img5);
        }

        /// <summary>
        /// populate with a folder with files
        /// </summary>
        private void PopulateFakeFileList()
        {
            // Uses the Program Files (x86) path only if that folder exists; otherwise nothing is
            // assigned.
            var myfoldr = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if (Alphaleonis.Win32.Filesystem.Directory.Exists(myfoldr))
            {
                // A FileInfo is built over a folder path, and one FileFolderData wraps it.
                var fileisfolder = new FileFolderData(new Alphaleonis.Win32.Filesystem.FileInfo(myfoldr));

                // All seventeen of f1 through f17 get the same FileFolderData instance and the
                // same default design from MainSettings, so they share one object.
                f1.FileReference = fileisfolder;
                f1.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f2.FileReference = fileisfolder;
                f2.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f3.FileReference = fileisfolder;
                f3.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f4.FileReference = fileisfolder;
                f4.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f5.FileReference = fileisfolder;
                f5.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f6.FileReference = fileisfolder;
                f6.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f7.FileReference = fileisfolder;
                f7.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f8.FileReference = fileisfolder;
                f8.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f9.FileReference = fileisfolder;
                f9.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f10.FileReference = fileisfolder;
                f10.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f11.FileReference = fileisfolder;
                f11.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f12.FileReference = fileisfolder;
                f12.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f13.FileReference = fileisfolder;
                f13.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f14.FileReference = fileisfolder;
                f14.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f15.FileReference = fileisfolder;
                f15.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f16.FileReference = fileisfolder;
                f16.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
                f17.FileReference = fileisfolder;
                f17.FileViewDesignSource = MainSettings.Instance.FileViewDesignDefault;
            }
        }

        /// <summary>
        /// Times each combination of text formatting, rendering, hinting, pixel snapping, ClearType
        /// hint and render test number. That gives 2 × 3 × 3 × 2 × 2 × 6 = 432 combinations. As
        /// async void, it returns to the caller at the first await, and callers cannot wait for it
        /// to finish. Each combination waits at least 10 + 5 × 10 + 20 = 80 ms, so a full run takes
        /// at least about 35 seconds.
        /// </summary>
        internal static async void MakeABunckOfTextBoxesBench(StackPanel spTarget)
        {
            List<object> mychilditems = new List<object>();

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // bbench is set to true here, so each combination takes the timed branch below.
            bool bbench = true;
            List<string> result = new List<string>();

            // A detached element used only to hold the current option values; each sample copies
            // them from here.
            var test = new FrameworkElement();
            // Test 1
            for (int TextFormattingMode2 = 0; TextFormattingMode2 <= 1; TextFormattingMode2++)
            {
                if (TextFormattingMode2 == 0)
                {
                    test.SetValue(TextOptions.TextFormattingModeProperty, TextFormattingMode.Display);
                }
                else
                {
                    test.SetValue(TextOptions.TextFormattingModeProperty, TextFormattingMode.Ideal);
                }
                // Test 2
                for (int TextRendering = 0; TextRendering <= 2; TextRendering += 1)
                {
                    switch (TextRendering)
                    {
                        case 0:
                            test.SetValue(TextOptions.TextRenderingModeProperty, TextRenderingMode.Auto);
                            break;
                        case 1:
                            test.SetValue(TextOptions.TextRenderingModeProperty, TextRenderingMode.ClearType);
                            break;
                        case 2:
                            test.SetValue(TextOptions.TextRenderingModeProperty, TextRenderingMode.Grayscale);
                            break;
                    }
                    // Test 3
                    for (int Hinting = 0; Hinting <= 2; Hinting += 1)
                    {
                        switch (Hinting)
                        {
                            case 0:
                                test.SetValue(TextOptions.TextHintingModeProperty, TextHintingMode.Auto);
                                break;
                            case 1:
                                test.SetValue(TextOptions.TextHintingModeProperty, TextHintingMode.Fixed);
                                break;
                            case 2:
                                test.SetValue(TextOptions.TextHintingModeProperty, TextHintingMode.Animated);
                                break;
                        }
                        // Test 4
                        for (int dev = 0; dev <= 1; dev++)
                        {
                            if (dev == 0)
                            {
                                test.SnapsToDevicePixels = false;
                            }
                            else
                            {
                                test.SnapsToDevicePixels = true;
                            }
                            // Test 5
                            for (int hint = 0; hint <= 1; hint++)
                            {
                                if (hint == 0)
                                {
                                    test.SetValue(RenderOptions.ClearTypeHintProperty, ClearTypeHint.Auto);
                                }
                                else
                                {
                                    test.SetValue(RenderOptions.ClearTypeHintProperty, ClearTypeHint.Enabled);
                                }

                                // Test for Rendering tests index=
                                for (int myconfig = 0; myconfig <= 5; myconfig++)
                                {
                                    // Timed branch: clears the panel, then adds 5 rounds of 10
                                    // samples and records an average.
                                    if (bbench)
                                    {

                                        // Clearing before each combination means samples pile up
                                        // only within one combination, up to 50 elements.
                                        spTarget.Children.Clear();
                                        await Task.Delay(10);

                                        // Restarted once per combination and not per round, so
                                        // each reading below is cumulative from this point.
                                        sw.Restart();

                                        // test performance of rendering 10 items(loop 2)
                                        var addedtext = TextFormattingMode2.ToString() + "," + TextRendering.ToString() + "," + Hinting.ToString() + "," + dev.ToString() + "," + hint.ToString() + "," + myconfig.ToString();
                                        // score adds up the five cumulative readings; for example,
                                        // rounds ending at 15, 30, 45, 60 and 75 ms give 225, and
                                        // 225 / 5 = 45.
                                        double score = 0;
                                        for (int j = 0; j < 5; j++)
                                        {
                                            // creating 10 items
                                            for (int i = 0; i < 10; i++)
                                            {
                                                var rr = new FileRendererTest();

                                                // The sample copies the five options from the holder
                                                // element; the test number and the label
                                                // "f,r,h,d,c,n" are set after them.
                                                rr.SetValue(TextOptions.TextFormattingModeProperty, test.GetValue(TextOptions.TextFormattingModeProperty));
                                                rr.SetValue(TextOptions.TextRenderingModeProperty, test.GetValue(TextOptions.TextRenderingModeProperty));
                                                rr.SetValue(TextOptions.TextHintingModeProperty, test.GetValue(TextOptions.TextHintingModeProperty));
                                                rr.SetValue(RenderOptions.ClearTypeHintProperty, test.GetValue(RenderOptions.ClearTypeHintProperty));
                                                rr.SnapsToDevicePixels = test.SnapsToDevicePixels;
                                                rr.RenderTestNumber = myconfig;
                                                rr.AddedText = addedtext;

                                                // added to content control
                                                spTarget.Dispatcher.Invoke(() =>
                                                {
                                                    if (spTarget != null)
                                                    {
                                                        spTarget.Children.Add(rr);
                                                    }
                                                }, System.Windows.Threading.DispatcherPriority.Render);
                                            }

                                            // let it render
                                            await Task.Delay(10);
                                            // The 10 ms delay lets the dispatcher process layout
                                            // and rendering for the round before the elapsed time
                                            // is read.
                                            score += sw.ElapsedMilliseconds;
                                        }

                                        // Each result line is the average, then the
                                        // comma-separated combination, for example
                                        // "45,1,2,0,1,0,5".
                                        result.Add((score / 5).ToString() + "," + addedtext);
                                        await Task.Delay(20);
                                        // A full collection between combinations, with finalizers
                                        // drained, keeps garbage from one combination from being
                                        // collected during the next one's timing.
                                        GC.Collect();
                                        GC.WaitForPendingFinalizers();
                                        GC.Collect();
                                        GC.WaitForFullGCComplete();
                                    }
                                    else
                                    {
                                        // Untimed branch: adds one sample per combination, with a
                                        // label made of the six digits and no separators, and
                                        // keeps it in mychilditems.
                                        var rr = new FileRendererTest();

                                        // add rendering options
                                        rr.SetValue(TextOptions.TextFormattingModeProperty, test.GetValue(TextOptions.TextFormattingModeProperty));
                                        rr.SetValue(TextOptions.TextRenderingModeProperty, test.GetValue(TextOptions.TextRenderingModeProperty));
                                        rr.SetValue(TextOptions.TextHintingModeProperty, test.GetValue(TextOptions.TextHintingModeProperty));
                                        rr.SetValue(RenderOptions.ClearTypeHintProperty, test.GetValue(RenderOptions.ClearTypeHintProperty));
                                        rr.SnapsToDevicePixels = test.SnapsToDevicePixels;
                                        rr.RenderTestNumber = myconfig;
                                        rr.AddedText = TextFormattingMode2.ToString() + TextRendering.ToString() + Hinting.ToString() + dev.ToString() + hint.ToString() + myconfig.ToString();

                                        // added to content control
                                        if (spTarget != null)
                                        {
                                            spTarget.Children.Add(rr);
                                        }

                                        mychilditems.Add(rr);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one FileRendererTest to spTarget for each of the 2 × 3 × 3 × 2 × 2 × 6 = 432 option
        /// combinations, synchronously, and returns the same elements in creation order. If
        /// spTarget is null the list is still built. The test number is the outermost loop and
        /// formatting mode is the innermost, so consecutive samples alternate between Display and
        /// Ideal.
        /// </summary>
        internal static List<object> MakeABunckOfTextBoxes(StackPanel spTarget)
        {
            List<object> mychilditems = new List<object>();

            List<string> result = new List<string>();
            // Holder element for the current option values; each sample copies them, so changing
            // the holder later does not change samples already created.
            var test = new FrameworkElement();
            // Test for Rendering tests index=
            for (int myconfig = 0; myconfig <= 5; myconfig++)
            {
                // TextRendering
                // Test 1
                for (int TextRendering = 0; TextRendering <= 2; TextRendering++)
                {
                    switch (TextRendering)
                    {
                        case 0:
                            test.SetValue(TextOptions.TextRenderingModeProperty, TextRenderingMode.Auto);
                            break;
                        case 1:
                            test.SetValue(TextOptions.TextRenderingModeProperty, TextRenderingMode.ClearType);
                            break;
                        case 2:
                            test.SetValue(TextOptions.TextRenderingModeProperty, TextRenderingMode.Grayscale);
                            break;
                    }
                    // Test 2
                    for (int Hinting = 0; Hinting <= 2; Hinting++)
                    {
                        switch (Hinting)
                        {
                            case 0:
                                test.SetValue(TextOptions.TextHintingModeProperty, TextHintingMode.Auto);
                                break;
                            case 1:
                                test.SetValue(TextOptions.TextHintingModeProperty, TextHintingMode.Fixed);
                                break;
                            case 2:
                                test.SetValue(TextOptions.TextHintingModeProperty, TextHintingMode.Animated);
                                break;
                        }
                        // Test 3
                        for (int dev = 0; dev <= 1; dev++)
                        {
                            if (dev == 0)
                            {
                                test.SnapsToDevicePixels = false;
                            }
                            else
                            {
                                test.SnapsToDevicePixels = true;
                            }
                            // Test 4
                            for (int hint = 0; hint <= 1; hint++)
                            {
                                if (hint == 0)
                                {
                                    test.SetValue(RenderOptions.ClearTypeHintProperty, ClearTypeHint.Auto);
                                }
                                else
                                {
                                    test.SetValue(RenderOptions.ClearTypeHintProperty, ClearTypeHint.Enabled);
                                }
                                // Test 5
                                for (int Formatting = 0; Formatting <= 1; Formatting++)
                                {
                                    if (Formatting == 0)
                                    {
                                        test.SetValue(TextOptions.TextFormattingModeProperty, TextFormattingMode.Display);
                                    }
                                    else
                                    {
                                        test.SetValue(TextOptions.TextFormattingModeProperty, TextFormattingMode.Ideal);
                                    }

                                    // One new sample per innermost iteration, so the list grows by
                                    // one each time, whatever spTarget is.
                                    var rr = new FileRendererTest();

                                    // add rendering options
                                    rr.SetValue(TextOptions.TextFormattingModeProperty, test.GetValue(TextOptions.TextFormattingModeProperty));
                                    rr.SetValue(TextOptions.TextRenderingModeProperty, test.GetValue(TextOptions.TextRenderingModeProperty));
                                    rr.SetValue(TextOptions.TextHintingModeProperty, test.GetValue(TextOptions.TextHintingModeProperty));
                                    rr.SetValue(RenderOptions.ClearTypeHintProperty, test.GetValue(RenderOptions.ClearTypeHintProperty));
                                    rr.SnapsToDevicePixels = test.SnapsToDevicePixels;
                                    rr.RenderTestNumber = myconfig;
                                    // The label has six digits in the order formatting, rendering,
                                    // hinting, snapping, ClearType hint, test number; for example,
                                    // Ideal, Grayscale, Auto hinting, snapping on, hint Auto and
                                    // test 5 give "120105".
                                    rr.AddedText = Formatting.ToString() + TextRendering.ToString() + Hinting.ToString() + dev.ToString() + hint.ToString() + myconfig.ToString();

                                    // added to content control
                                    if (spTarget != null)
                                    {
                                        spTarget.Children.Add(rr);
                                    }

                                    mychilditems.Add(rr);

                                }
                            }
                        }
                    }
                }
            }

            // Returns every created sample, including when spTarget was null and nothing was added
            // to a panel.
            return mychilditems;
        }

        /// <summary>
        /// Copies the context-menu command entries collected so far to the clipboard, one per line,
        /// and explains how to use them for exclusions.
        /// </summary>
        private void GetVerbsButton_Click(object sender, RoutedEventArgs e)
        {
            var txt = "";
            try
            {
                var listOfAllMenuItems = Helpers.ShellContextMenu.tempListOfAllMenuItems;
                var verbsArray = new string[listOfAllMenuItems.Count];
                listOfAllMenuItems.CopyTo(verbsArray, 0);
                // Each entry is converted to text and the entries are joined with newlines; if
                // reading the list throws, txt stays empty and is still passed to the clipboard
                // helper below.
                txt = string.Join(Environment.NewLine, listOfAllMenuItems);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            try
            {
                // The explanation box appears only when SetTextSafeReportLock returns true; any
                // exception from it is ignored.
                if (ClipboardHelper.SetTextSafeReportLock(txt))
                {
                    MessageBox.Show("All previous context menu command entries are on clipboard. Paste in a text editor and use verbs to hide any context menu items by adding the verbs in exlusion list in Settings>Advanced.");
                }
            }
            catch { }
        }

        /// <summary>
        /// Moves the clicked sample from newstack into newstackselected.
        /// </summary>
        private void newstack_mouseup(object sender, MouseButtonEventArgs e)
        {
            var myelement = (UIElement)e.OriginalSource;
            // Removing first is required because a WPF element can have only one parent panel, and
            // adding it while it is still in newstack would throw.
            newstack.Children.Remove(myelement);
            newstackselected.Children.Add(myelement);
        }

        // Debug methods to run at startup to try a few things
        private void AddThumbsVariousWays(string mypath)
        {
            // Runs only for a path where cHelperFiles.FileExists returns true, so partial text
            // typed into the box does nothing.
            if (cHelperFiles.FileExists(mypath))
            {
                try
                {
                    // Tooltips "1" and "2" show which of the two calls produced each image; a null
                    // result adds nothing.
                    var thumb = cShellThumb.GetThumbnailDEBUG(mypath, "43826d1e-e718-42ee-bc55-a1e261c37bfe");
                    if (thumb != null)
                    {
                        var img3 = new Image();
                        img3.ToolTip = "1";
                        img3.Source = thumb;
                        TempImageOutput.Children.Add(img3);
                    }
                }
                catch { }

                    try
                {
                    // Its own try block, so a failure in the first call does not stop the second
                    // call.
                    var thumb = cShellThumb.GetThumbnailDEBUG(mypath, "DC6EFB56-9CFA-464D-8880-44885D7DC193");
                    if (thumb != null)
                    {
                        var img3 = new Image();
                        img3.ToolTip = "2";
                        img3.Source = thumb;
                        TempImageOutput.Children.Add(img3);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs on every text change, so the thumbnails are rebuilt for the whole current text each
        /// time.
        /// </summary>
        private void tempimage_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null-conditional skips clearing when TempImageOutput has not been created yet.
            TempImageOutput?.Children.Clear();
            // Images are added only once the text names an existing file.
            AddThumbsVariousWays(tempimage.Text);
        }

        #region check localization

        /// <summary>
        /// Validates every string in six resource managers for the current UI culture and writes a
        /// report to TranslationKeysCheckTxt.
        /// </summary>
        private void CheckAllResourceStrings()
        {
            var faultykeys = new StringBuilder();

            // With both flags true, GetResourceSet loads the set if needed and falls back through
            // parent cultures; for de-DE with only de resources, the de set is checked.
            CheckResourceSet(Melratra.Properties.Resources.ResourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true), faultykeys);
            CheckResourceSet(Melratra.Properties.ResourcesFileAutomator.ResourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true), faultykeys);
            CheckResourceSet(Melratra.Properties.ResourcesAbout.ResourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true), faultykeys);
            CheckResourceSet(Melratra.Properties.ResourcesLicensing.ResourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true), faultykeys);
            CheckResourceSet(Melratra.Properties.ResourcesSettings.ResourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true), faultykeys);
            CheckResourceSet(Melratra.Properties.ResourcesFVD.ResourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true), faultykeys);

            var report = "No issues with localization file was found";
            // An empty builder means no key failed, so the success message stays; otherwise a
            // header line is followed by one failing key per line.
            if (faultykeys.Length > 0)
            {
                report = "Faulty keys:" + Environment.NewLine + faultykeys.ToString();
            }

            TranslationKeysCheckTxt.Text = report;
        }

        /// <summary>
        /// Appends to faultykeys the key of each string resource whose text fails
        /// RichTextBlock.CheckIfValid; a null set adds nothing.
        /// </summary>
        private static void CheckResourceSet(ResourceSet resourceSet, StringBuilder faultykeys)
        {
            // collect the keys of string resources that are not valid
            if (resourceSet != null)
            {
                foreach (System.Collections.DictionaryEntry resource in resourceSet)
                {
                    // Only string values are checked, and the two named keys are always skipped;
                    // object.Equals compares the key strings by value.
                    if (resource.Value is string s &&
                        !Equals(resource.Key, "DragDropBehaviorQuestion") && !Equals(resource.Key, "UseOldDragAndDropSystem"))
                    {
                        // Keys are appended in the order the resource set enumerates them, one per
                        // line.
                        if (!RichTextBlock.CheckIfValid(s))
                        {
                            faultykeys.AppendLine(resource.Key.ToString());
                        }
                    }
                }
            }
        }

        #endregion

        private void TranslationKeysCheckBtn_Click(object sender, RoutedEventArgs e)
        {
            CheckAllResourceStrings();
        }

        /// <summary>
        /// Runs the NetworkHelper2 scan on the UI thread, so the window waits until Get returns;
        /// any exception is sent to telemetry and logged.
        /// </summary>
        private void ScanNetworkBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NetworkHelper2 nn = new NetworkHelper2();
                nn.Get();

            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                Serilog.Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Starts the scan with Task.Run and returns at once; the task is not awaited, so the scan
        /// runs in the background after the click.
        /// </summary>
        private void ScanNetworkHoodBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    MyEventAggregator.LogMessage2($"Network scan2 started...");
                    // The using block disposes the shell folder for the Network known folder when
                    // enumeration ends, including when it throws.
                    using (var networkVsf = new Vanara.Windows.Shell.ShellFolder(Vanara.PInvoke.Shell32.KNOWNFOLDERID.FOLDERID_NetworkFolder))
                    {
                        foreach (var child in networkVsf)
                        {
                            if (child.IsFolder)
                            {
                                // Only folder children are logged; a per-child try block keeps one
                                // failing entry from ending the loop.
                                try
                                {
                                    Serilog.Log.Information(child.FileInfo.FullName);
                                }
                                catch (Exception ex)
                                {
                                    Serilog.Log.Error(ex.Message);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex.Message);
                }
                // Outside the try, so the finish message is logged after both success and failure.
                MyEventAggregator.LogMessage2($"Network scan Finished. Check OC in System Tray - Open log");
            });

        }

        /// <summary>
        /// Marks the window for re-rendering so that a changed option takes effect on screen.
        /// </summary>
        private void UseXChecked_Click(object sender, RoutedEventArgs e)
        {
            this.InvalidateVisual();
        }
    }
}
