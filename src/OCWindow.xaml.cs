/*
 * Code-behind for the main browser window. Startup runs in two stages. OnSourceInitialized sizes
 * the sidebar before anything is drawn, and OnContentRendered then places the browsers control,
 * sets focus, shows the tips, the history, the update check and the one-time stats. The sidebar
 * column is either a stored expanded width or a 10-pixel strip, and one threshold,
 * SIDEBAR_WIDTH_MIN_EXPANDED, decides which state a width counts as when saving, after drags and
 * arrow clicks, and when switching the toolbar layout. A flyout control is created lazily and
 * either pinned into the right panel or laid over the main grid. CleanupChild releases the sidebar
 * lists and unregisters their XAML names.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Serilog;
using System.Collections.Generic;
using ModernWpf;
using System.Windows.Interop;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Reactive.Disposables;
using System.Windows.Markup;
using System.Windows.Shell;
using System.Threading.Tasks;
using Path = Alphaleonis.Win32.Filesystem.Path;
using File = Alphaleonis.Win32.Filesystem.File;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using Alphaleonis.Win32.Filesystem;
using Melratra.Helpers;

namespace Melratra {
    public partial class OCWindow : OCWinBase, IComponentConnector, IStyleConnector {

        /// <summary>
        /// Pixel threshold between an expanded sidebar and the collapsed strip. The save, drag,
        /// arrow and size-change code all compare against it, so a 129-pixel column counts as
        /// collapsed and gets the compact vertical toolbar, while 130 counts as expanded.
        /// </summary>
        double SIDEBAR_WIDTH_MIN_EXPANDED = 130;

        /// <summary>
        /// Created on first use by FlyoutSetPin or FlyoutShow and then reused, so repeated show and
        /// hide calls act on one instance.
        /// </summary>
        private FlyoutUC flyout;

        Throttler db = new Throttler(4000); // throttles to 4 seconds

        /// <summary>
        /// Stores the saved properties first, because the sidebar, tip, flyout and stats code all
        /// read _ocWindowProperties and treat null as "no saved layout".
        /// </summary>
        public OCWindow(OCWindowProperties ocwp) {
            _ocWindowProperties = ocwp;
            InitBaseWindowStyle(ocwp.Name);
            InitializeComponent();
            ThemeBtn.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Leaves _ocWindowProperties null. The sidebar then starts collapsed, the pane tip returns
        /// without showing, and the stats block in OnContentRendered is skipped.
        /// </summary>
        public OCWindow(string windowname) {
            InitBaseWindowStyle(windowname);
            InitializeComponent();
            ThemeBtn.Visibility = Visibility.Collapsed;
        }
        #region Startup       

        /// <summary>
        /// Runs once the native window exists but before the first render, so the sidebar width is
        /// set before the user sees the window. The logged figure is the number of milliseconds
        /// since MainSettings.programStartTime.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            SidebarSetFromSettings();
            UpdateLayoutButton();
            if(Melratra.Properties.Settings.Default.LogDetailedMessages) {
                Log.Information("Window initialized in " + ((int)(DateTime.Now - MainSettings.programStartTime).TotalMilliseconds).ToString() + " ms");
            }

            SetCustomIconPath();
        }
        /// <summary>
        /// Runs after the first render. The browsers control is attached to the centre panel only
        /// here, its current path is bound, and its list gets focus.
        /// </summary>
        protected override void OnContentRendered(EventArgs e) {
            base.OnContentRendered(e);
            PanelCenter.Content = _browsers;
            BindToCurrentPath(_browsers);
            try {
                _browsers?.CurrentFLB?.Focus();
            } catch { }
            //if we don't do this, context menu e.g. in sidebar won't close when clicked outside until click again
            //https://stackoverflow.com/questions/34053390/why-does-a-context-menu-have-to-be-focused-for-the-command-bindings-to-work

            if(Properties.Settings.Default.IsPro == false) {
                // Only non-Pro builds give the name and version border a 32-pixel minimum height.
                ProgramNameAndVersionBorder.MinHeight = 32;
            }
            // ShowSecondPaneTipBalloon clears this setting once it opens the popup, so the tip
            // appears in one session only.
            if(Melratra.Properties.Settings.Default.TipBrowserPaneButtons) {
                ShowSecondPaneTipBalloon();
            }
            if(Melratra.Properties.Settings.Default.ShowHistoryInSidebar) {
                // The history control is created only when enabled, which is why CleanupChild
                // checks HistoryHolder.Content before cleaning it.
                this.HistoryHolder.Content = new HistoryUserControl();
            }
            // Keeps the XAML-named message control in _messageControl. CleanupChild later nulls
            // the named field and unregisters its name, but it does not touch this copy.
            _messageControl = messageControl;
            CheckForNewerVersion();
            if(Properties.Settings.Default.LogDetailedMessages) {
                var x = (int)(DateTime.Now - MainSettings.programStartTime).TotalMilliseconds;
                Log.Information("Window finished rendering at " + x.ToString() + " ms");
            }

            // Fires at most once per install: the window must have saved properties, HasStats4
            // must still be false, and there must be more than 8 runs, so the ninth run is the
            // first that qualifies. The flag is set before the stats are gathered and sent.
            if(_ocWindowProperties != null && !Properties.Settings.Default.HasStats4 && Properties.Settings.Default.NumberOfRuns > 8) {
                //for first install this would otherwise fire twice
                Properties.Settings.Default.HasStats4 = true;
                var data = cLog.GetStats(this);
                Telemetry.TrackEvent("Stats4", data);
                Telemetry.TrackMetric("TagsCount", DatabaseSingleton.Instance.Tags.Count());
            }
            // The tooltip shows the version of the entry assembly, not of this window's own
            // assembly.
            this.ProgramNameAndVersion.ToolTip = Assembly.GetEntryAssembly().GetName().Version.ToString();

            // The anchor must be created before it can be added to MainGrid, so these two calls
            // keep this order.
            CreatePopupAnchor();
            MainGrid.Children.Add(PopupAnchor);
        }
        /// <summary>
        /// Async void, so the call in OnContentRendered does not wait for it. The continuation
        /// after await resumes on the WPF dispatcher thread, which lets it set UpdateBtn.Visibility
        /// directly; nothing changes when no newer version is found.
        /// </summary>
        async void CheckForNewerVersion() {
            if(Melratra.Properties.Settings.Default.CheckForUpdates) {
                bool found = await Updater.CheckForNewerVersion();
                if(found) {
                    UpdateBtn.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Waits one second after rendering before building the popup. When the window has no saved
        /// properties it returns without showing anything and without clearing
        /// TipBrowserPaneButtons, so the tip stays pending for a later window.
        /// </summary>
        async void ShowSecondPaneTipBalloon() {
            await Task.Delay(1000);
            var p = new System.Windows.Controls.Primitives.Popup();
            var tb = new TipBalloon();
            if(_ocWindowProperties == null) {
                return;
            }
            FrameworkElement ATipTarget;
            // Horizontal split centres the tip on the columns-layout anchor and lifts it 30
            // pixels. Any other split centres it on the standard-layout anchor with no offset.
            // Both anchors are looked up by element name.
            if(_ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Horizontal) {
                tb.TipText = Properties.Resources.DividerButtonsHorizontalLayout_TT;
                ATipTarget = this.FindDescendantByName("LocationOfToolTipForSecondPaneColumnsLayout");
                p.VerticalOffset = -30;
            } else {
                tb.TipText = Properties.Resources.DividerButtonsVerticalLayout_TT;
                ATipTarget = this.FindDescendantByName("LocationOfToolTipForSecondPaneStandardLayout");
            }
            p.Child = tb;
            p.PlacementTarget = ATipTarget;
            p.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            p.AllowsTransparency = true;
            p.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Slide;
            // With StaysOpen false, WPF closes the popup on the first click outside it, so the tip
            // needs no close button.
            p.StaysOpen = false;
            p.IsOpen = true;
            AdornDialog(p);
            // Cleared only after the popup is open, so the early return above leaves the tip
            // pending.
            Properties.Settings.Default.TipBrowserPaneButtons = false;
        }
        /// <summary>
        /// Swaps the outer grid margin between the maximized and normal padding resources.
        /// Minimizing matches neither branch, so the last margin stays as it was.
        /// </summary>
        private void OCWin_StateChanged(object sender, EventArgs e) {
            if(this.WindowState == WindowState.Maximized) {
                MainGrid.Margin = (Thickness)Application.Current.Resources["WindowPaddingMaximized"];
            } else if(this.WindowState == WindowState.Normal) {
                MainGrid.Margin = (Thickness)Application.Current.Resources["WindowPadding"];
            }
        }
        /// <summary>
        /// Called from the base save path. It records whether the sidebar is expanded from its
        /// measured width rather than from the stored flag.
        /// </summary>
        protected override void SaveStateChild() {
            SidebarSaveToWindowSettings();
        }
        #endregion         
        #region flyout
        /// <summary>
        /// Pinned: the flyout goes into PanelRight at 200 pixels wide and the right column becomes
        /// Auto-sized (a default GridLength is Auto), so the column follows the panel. Unpinned:
        /// the flyout is laid over MainGrid and the right column shrinks to 0.
        /// </summary>
        private void FlyoutSetPin(bool shouldPin) {
            if(flyout == null) {
                flyout = new FlyoutUC();
            }
            if(shouldPin) {
                this.PanelRight.Child = flyout;
                this.PanelRight.Width = 200;
                flyout.IsPinned = true;
                this.SidebarColumnRight.Width = new GridLength();
            } else {
                this.MainGrid.Children.Add(flyout);
                this.SidebarColumnRight.Width = new GridLength(0);
            }
        }
        /// <summary>
        /// Does nothing while there are no destinations, so the flyout is never created in that
        /// case. True expands the flyout and false collapses it.
        /// </summary>
        internal void FlyoutShow(bool b) {
            if(PathsSingleton.Instance.DestinationsCollection.Count == 0) {
                return;
            }
            if(flyout == null) {
                flyout = new FlyoutUC();
                this.MainGrid.Children.Add(flyout);
            }
            if(b) {
                // Horizontal split uses a fixed 64-pixel top margin.
                if(_ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Horizontal) {
                    flyout.Margin = new Thickness(0, 64, 0, 0);
                } else {
                    // Other splits add the column-header height of the layout in use, unless that
                    // layout is in path mode. Layout 2 is used when dual pane is shown or browser
                    // 1 is active, otherwise layout 1. Example: single pane, browser 0 active,
                    // layout 1 not in path mode with DesiredColumnsHeight 30, gives 64 + 30 = 94.
                    double topMargin = 64;
                    if(_ocWindowProperties.ShowDualPane || _ocWindowProperties.ActiveBrowserNumber == 1) {
                        if(!_ocWindowProperties.layout2Properties.IsPathMode) {
                            topMargin += _ocWindowProperties.layout2Properties.DesiredColumnsHeight;
                        }
                    } else {
                        if(!_ocWindowProperties.layout1Properties.IsPathMode) {
                            topMargin += _ocWindowProperties.layout1Properties.DesiredColumnsHeight;
                        }
                    }
                    flyout.Margin = new Thickness(0, topMargin, 0, 0);
                }
                flyout.TryExpand();
            } else {
                flyout.TryCollapse();
            }
        }

        /// <summary>
        /// Cleans the sidebar lists first, then unregisters each XAML name. Each field is nulled
        /// right after its name is unregistered, so the null checks skip those steps on a later
        /// call. Any failure while unregistering is sent to telemetry and not rethrown.
        /// </summary>
        internal override void CleanupChild() {

            pathlistbox.CleanAll();
            driveslistbox?.CleanAll();
            if(HistoryHolder.Content != null)
            {
                // The as-cast yields null for any other content type, which skips the history list
                // cleanup.
                HistoryUserControl hhh = HistoryHolder.Content as HistoryUserControl;
                if(hhh != null) {
                    hhh.historylistbox.CleanAll();
                }
            }
            try {
                if(messageControl != null) {
                    this.UnregisterName("messageControl");
                }
                messageControl = null;
                if(pathlistbox != null) {
                    this.UnregisterName("pathlistbox");
                }
                pathlistbox = null;
                if(driveslistbox != null) {
                    this.UnregisterName("driveslistbox");
                }
                driveslistbox = null;

            } catch(Exception ex) {
                Telemetry.TrackException(ex);
            }
        }
        #endregion
        #region mess

        /// <summary>
        /// Opens settings modally with no owner and refreshes nothing afterwards, unlike
        /// SettingsButton2_Click.
        /// </summary>
        private void SettingsButton_Click(object sender, RoutedEventArgs e) {
            var sw = new SettingsWindow();
            sw.ShowDialog();
        }
        /// <summary>
        /// Opens settings owned by this window. After it closes, the browser views and sidebar
        /// icons are refreshed unless the application is shutting down.
        /// </summary>
        private void SettingsButton2_Click(object sender, RoutedEventArgs e) {
            try {
                //previously had a bug with settings window opening when custom theme i set
                SettingsWindow sw = new SettingsWindow();
                sw.Owner = this;
                sw.ShowDialog();
                if(WindowManager.isTerminating == false) {
                    _browsers?.RefreshAllViews();
                    pathlistbox?.RefreshIcons();
                }
            } catch(ArithmeticException ex) {
                cHelper.ShowMessageIfHardwareRenderingAndClose(ex);
                Telemetry.TrackException(ex);
                Telemetry.TrackException(new Exception("UseLayoutRounding is: " + Properties.Settings.Default.UseLayoutRounding.ToString()));
            } catch {
                //acces denied? hw rendering?
            }
        }

        /// <summary>
        /// Each time the window is activated, the clipboard is checked for pasteable content
        /// against the current path. A null CurrentPath passes null.
        /// </summary>
        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            ClipboardHelper.ShowClipboardNotificationIfPasteableContentFound(CurrentPath?.path);
        }
        protected override void OnDeactivated(EventArgs e) {
            base.OnDeactivated(e);
            // The name part is empty when the window has no saved properties.
            Log.Information("Window deactivated:" + _ocWindowProperties?.Name);
        }
        /// <summary>
        /// The window-level refresh only reloads the sidebar path icons. Browser views are
        /// refreshed elsewhere.
        /// </summary>
        internal override void RefreshEverythingChild() {
            pathlistbox?.RefreshIcons();
        }
       
        private void ThemeBtn_Click(object sender, RoutedEventArgs e) {
            ToggleTheme();
        }
        private void OnUpdateThemeExecuted(object sender, ExecutedRoutedEventArgs e) {
            Themer.ThemeChange("");
        }
        /// <summary>
        /// Click counter for ToggleTheme: an even count picks Light and an odd count picks Dark, so
        /// clicks go Light, Dark, Light, and so on.
        /// </summary>
        int themetemp = 0;
        void ToggleTheme() {
            if(themetemp % 2 == 0) {
                Themer.ThemeChange("Light");
            } else {
                Themer.ThemeChange("Dark");

            }
            themetemp++;
            // Views are redrawn after the theme change so they pick up the new resources.
            _browsers.RefreshAllViews();
        }

        private async Task tt() {
            await Task.Delay(300);
        }
        private void CreateDummyFiles2() {
            for(int i = 0; i < 90000; i++) {
                string RandomFileName = System.IO.Path.GetRandomFileName();
                string a = Alphaleonis.Win32.Filesystem.Path.Combine(CurrentPath.path, RandomFileName + ".bin");
                if(Alphaleonis.Win32.Filesystem.File.Exists(a)) {
                    continue;
                }
                Alphaleonis.Win32.Filesystem.File.Create(a);
            }
        }
        private void CreateDummyFiles() {
            //create sample files for troubleshooting
            var list = new List<Tuple<string, int>>();
            list.Add(new Tuple<string, int>("File from 2 days ago", 2));
            list.Add(new Tuple<string, int>("File from 3 days ago", 3));
            list.Add(new Tuple<string, int>("File from 4 days ago", 4));
            list.Add(new Tuple<string, int>("File from 5 days ago", 5));
            list.Add(new Tuple<string, int>("File from 6 days ago", 6));
            list.Add(new Tuple<string, int>("File from 7 days ago", 7));
            list.Add(new Tuple<string, int>("File from 9 days ago", 9));
            list.Add(new Tuple<string, int>("File from 11 days ago", 11));
            list.Add(new Tuple<string, int>("File from 13 days ago", 13));
            list.Add(new Tuple<string, int>("File from 14 days ago", 14));
            list.Add(new Tuple<string, int>("File from 20 days ago", 20));
            list.Add(new Tuple<string, int>("File from 25 days ago", 25));
            list.Add(new Tuple<string, int>("File from a month ago", 31));
            list.Add(new Tuple<string, int>("File from 2 months ago", 62));
            list.Add(new Tuple<string, int>("File from 3 months ago", 93));
            list.Add(new Tuple<string, int>("File from 4 months ago", 124));
            list.Add(new Tuple<string, int>("File from 5 months ago", 155));
            list.Add(new Tuple<string, int>("File from 6 months ago", 186));
            list.Add(new Tuple<string, int>("File from 7 months ago", 217));
            list.Add(new Tuple<string, int>("File from 8 months ago", 248));
            list.Add(new Tuple<string, int>("File from 9 months ago", 279));
            list.Add(new Tuple<string, int>("File from 10 months ago", 310));
            list.Add(new Tuple<string, int>("File from 11 months ago", 341));
            list.Add(new Tuple<string, int>("File from 12 months ago", 372));
            list.Add(new Tuple<string, int>("File from 2 years ago", 744));
            list.Add(new Tuple<string, int>("File from 3 years ago", 1116));
            list.Add(new Tuple<string, int>("File from 4 years ago", 1488));
            list.Add(new Tuple<string, int>("File from 5 years ago", 1860));
            list.Add(new Tuple<string, int>("File from 8 years ago", 2976));
            DateTime x = DateTime.Now;
            foreach(var T in list) {
                string p = Alphaleonis.Win32.Filesystem.Path.Combine(CurrentPath.path, T.Item1 + ".txt");
                if(!Alphaleonis.Win32.Filesystem.File.Exists(p)) {
                    Alphaleonis.Win32.Filesystem.File.Create(p);
                }
                TimeSpan ts3 = TimeSpan.FromDays(T.Item2);
                Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(p, x.AddHours(-T.Item2 * 24).AddHours(-1));
            }
            string pa;
            pa = Path.Combine(CurrentPath.path, "File from 8 00.txt");
            Alphaleonis.Win32.Filesystem.File.Create(pa);
            Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(pa, new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0));

            pa = Alphaleonis.Win32.Filesystem.Path.Combine(CurrentPath.path, "File from 4 00.txt");
            Alphaleonis.Win32.Filesystem.File.Create(pa);
            Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(pa, new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 4, 0, 0));

            pa = Alphaleonis.Win32.Filesystem.Path.Combine(CurrentPath.path, "File from 1 00.txt");
            Alphaleonis.Win32.Filesystem.File.Create(pa);
            Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(pa, new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 1, 0, 0));

            pa = Alphaleonis.Win32.Filesystem.Path.Combine(CurrentPath.path, "File from 12 00.txt");
            Alphaleonis.Win32.Filesystem.File.Create(pa);
            Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(pa, new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 12, 0, 0));

            pa = Alphaleonis.Win32.Filesystem.Path.Combine(CurrentPath.path, "File from 18 00.txt");
            Alphaleonis.Win32.Filesystem.File.Create(pa);
            Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(pa, new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 18, 0, 0));

            pa = Alphaleonis.Win32.Filesystem.Path.Combine(CurrentPath.path, "File from 22 00.txt");
            Alphaleonis.Win32.Filesystem.File.Create(pa);
            Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(pa, new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 22, 0, 0));

            pa = Alphaleonis.Win32.Filesystem.Path.Combine(CurrentPath.path, "File from NOW.txt");
            Alphaleonis.Win32.Filesystem.File.Create(pa);
            Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(pa, DateTime.Now);

            pa = Alphaleonis.Win32.Filesystem.Path.Combine(CurrentPath.path, "File from Yesterday 6 00.txt");
            Alphaleonis.Win32.Filesystem.File.Create(pa);
            Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(pa, DateTime.Today.AddDays(-1).AddHours(6));

            pa = Alphaleonis.Win32.Filesystem.Path.Combine(CurrentPath.path, "File from Yesterday 12 00.txt");
            Alphaleonis.Win32.Filesystem.File.Create(pa);
            Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(pa, DateTime.Today.AddDays(-1).AddHours(12));

            pa = Alphaleonis.Win32.Filesystem.Path.Combine(CurrentPath.path, "File from Yesterday 18 00.txt");
            Alphaleonis.Win32.Filesystem.File.Create(pa);
            Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(pa, DateTime.Today.AddDays(-1).AddHours(18));

            pa = Alphaleonis.Win32.Filesystem.Path.Combine(CurrentPath.path, "File from Yesterday 23 00.txt");
            Alphaleonis.Win32.Filesystem.File.Create(pa);
            Alphaleonis.Win32.Filesystem.File.SetLastWriteTime(pa, DateTime.Today.AddDays(-1).AddHours(23));
        }

        private async void testbutton2_Click(object sender, RoutedEventArgs e) {
            string zipExecutable = HelperRegistry.GetDefaultExecutableForExtension("zip");
        }
        /// <summary>
        /// Double-clicking the splitter flips the stored expanded flag and re-applies the width
        /// from it.
        /// </summary>
        private void SidebarGridSplitter_DoubleClick(object sender, MouseButtonEventArgs e) {
            _ocWindowProperties.IsSidebarExpanded = !_ocWindowProperties.IsSidebarExpanded;
            SidebarSetFromSettings();
        }
        /// <summary>
        /// An expanded sidebar uses the stored width. Otherwise, including when there are no saved
        /// properties, it becomes the 10-pixel strip.
        /// </summary>
        private void SidebarSetFromSettings() {
            if(_ocWindowProperties != null && _ocWindowProperties.IsSidebarExpanded ) {
                SidebarColumn.Width = new GridLength(_ocWindowProperties.SidebarExpandedWidth, GridUnitType.Pixel);
            } else {
                SidebarColumn.Width = new GridLength(10, GridUnitType.Pixel);
            }
        }
        /// <summary>
        /// Derives the flag from ActualWidth so that manual drags count. A sidebar dragged to 200
        /// pixels saves as expanded, and the 10-pixel strip saves as collapsed.
        /// </summary>
        private void SidebarSaveToWindowSettings() {
            if(_ocWindowProperties != null) {
                _ocWindowProperties.IsSidebarExpanded = SidebarColumn.ActualWidth >= SIDEBAR_WIDTH_MIN_EXPANDED;
            }
        }
        /// <summary>
        /// A drag ending at 130 pixels or more becomes the new expanded width, in both the global
        /// setting and this window's properties. A narrower drag snaps to 10 pixels, so in-between
        /// widths such as 60 are never kept.
        /// </summary>
        private void SidebarGridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            if(SidebarColumn.ActualWidth >= SIDEBAR_WIDTH_MIN_EXPANDED) {
                Properties.Settings.Default.SidebarExpandedWidth = SidebarColumn.ActualWidth;
                _ocWindowProperties.SidebarExpandedWidth = SidebarColumn.ActualWidth;
            } else {
                SidebarColumn.Width = new GridLength(10, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// Reacts only to buttons whose Tag is ArrowRight or ArrowLeft. Right expands only when the
        /// requested width is under the threshold, and left collapses only when it is at or above
        /// it. It compares Width.Value, the requested width, not ActualWidth.
        /// </summary>
        private void SidebarGridSplitter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {

            var pathRightArrow = e.OriginalSource as Button;
            if(pathRightArrow != null) {// prevent e.g. error if dropdownbutton of splitbutton is clicked
                if(pathRightArrow.Tag != null) {

                    if(pathRightArrow.Tag.ToString() == "ArrowRight") {
                        if(SidebarColumn.Width.Value < SIDEBAR_WIDTH_MIN_EXPANDED) {
                            SidebarColumn.Width = new GridLength(_ocWindowProperties.SidebarExpandedWidth, GridUnitType.Pixel);
                            
                        }
                    } else if(pathRightArrow.Tag.ToString() == "ArrowLeft") {
                        if(SidebarColumn.Width.Value >= SIDEBAR_WIDTH_MIN_EXPANDED) {
                            SidebarColumn.Width = new GridLength(10, GridUnitType.Pixel);

                        }
                    } else {
                        // Any other tag returns here before the layout pass. Untagged buttons and
                        // non-button sources do nothing at all.
                        return;
                    }
                    try {
                        // Forces measure and arrange to run at once, so the new sidebar width is
                        // applied now rather than at the next layout pass. Any exception from it
                        // is ignored.
                        this.UpdateLayout();
                    } catch { }
               
                }
            }
        }

        /// <summary>
        /// Under the threshold, the toolbar buttons dock to the bottom and stack vertically, the
        /// favorites button replaces the hidden sidebar list, and the vertical program name is
        /// shown. At or above it, they dock left in a row along the bottom and the full list
        /// returns. Example: a 10-pixel strip gets the vertical layout.
        /// </summary>
        private void Sidebar_SizeChanged(object sender, SizeChangedEventArgs e) {
            if(e.NewSize.Width < SIDEBAR_WIDTH_MIN_EXPANDED) { //small icons in sidebar

                this.SidebarToolbar.HorizontalAlignment = HorizontalAlignment.Stretch;
                this.SidebarToolbar.VerticalAlignment = VerticalAlignment.Stretch;
                DockPanel.SetDock(SettingsButton2, Dock.Bottom);
                DockPanel.SetDock(LayoutButtonHolder, Dock.Bottom);
                DockPanel.SetDock(AboutButton, Dock.Bottom);
                DockPanel.SetDock(SearchButton, Dock.Bottom);
                DockPanel.SetDock(ThemeBtn, Dock.Bottom);
                DockPanel.SetDock(FileProcessorBtn, Dock.Bottom);
                DockPanel.SetDock(NewWindowBtn, Dock.Bottom);
                DockPanel.SetDock(TaskmasterBtn, Dock.Bottom);
                DockPanel.SetDock(FavoritesBtn, Dock.Bottom);
                DockPanel.SetDock(testbutton2, Dock.Bottom);
                this.FavoritesBtn.Visibility = Visibility.Visible;
                sidebarScrollViewer.Visibility = Visibility.Collapsed;
                this.ProgramNameAndVersionVerticalHolder.Visibility = Visibility.Visible;
                this.ProgramNameAndVersionBorder.Visibility = Visibility.Collapsed;
            } else { //large icons in sidebar
                this.SidebarToolbar.HorizontalAlignment = HorizontalAlignment.Stretch;
                this.SidebarToolbar.VerticalAlignment = VerticalAlignment.Bottom;
                DockPanel.SetDock(SettingsButton2, Dock.Left);
                DockPanel.SetDock(LayoutButtonHolder, Dock.Left);
                DockPanel.SetDock(AboutButton, Dock.Left);
                DockPanel.SetDock(SearchButton, Dock.Left);
                DockPanel.SetDock(ThemeBtn, Dock.Left);
                DockPanel.SetDock(FileProcessorBtn, Dock.Left);
                DockPanel.SetDock(NewWindowBtn, Dock.Left);
                DockPanel.SetDock(TaskmasterBtn, Dock.Left);
                DockPanel.SetDock(FavoritesBtn, Dock.Left);
                DockPanel.SetDock(testbutton2, Dock.Left);
                this.FavoritesBtn.Visibility = Visibility.Collapsed;
                sidebarScrollViewer.Visibility = Visibility.Visible;
                this.ProgramNameAndVersionVerticalHolder.Visibility = Visibility.Collapsed;
                this.ProgramNameAndVersionBorder.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Expands the sidebar to the global width setting, not the window's own stored width, so
        /// the compact favorites button opens the full list.
        /// </summary>
        private void FavoritesBtn_Click(object sender, RoutedEventArgs e) {
            SidebarColumn.Width = new GridLength(Melratra.Properties.Settings.Default.SidebarExpandedWidth, GridUnitType.Pixel);
        }

        private void UpdateLayoutButton() {

        }

        /// <summary>
        /// Lets the user drag the window by the program-name area. DragMove throws when the left
        /// button is no longer pressed, so the exception is swallowed.
        /// </summary>
        private void ProgramNameAndVersionHolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                DragMove();
            } catch { }
        }

        protected override void OnStateChanged(EventArgs e) {
            base.OnStateChanged(e);
            Log.Information("Window State changed to" + this.WindowState.ToString());
        }

        protected override void OnGotFocus(RoutedEventArgs e) {
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Same toggle as the splitter double-click, exposed as a command. Exceptions are
        /// swallowed; with null properties, the toggle throws before the width is touched.
        /// </summary>
        public void ToggleSidebarCommand_executed(Object sender, ExecutedRoutedEventArgs e) {
            try {
                _ocWindowProperties.IsSidebarExpanded = !_ocWindowProperties.IsSidebarExpanded;
                SidebarSetFromSettings();
            } catch { }
        }






        #endregion

    }

}
