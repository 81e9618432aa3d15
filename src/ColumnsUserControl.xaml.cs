/*
 * Shows a filesystem path as a row of side-by-side FilesListBox panels: a drives panel at index 0,
 * then one panel per path segment, each a folder deeper than the one before. OpenPath splits
 * CurrentPath, adds or removes panels until there is one more panel than there are segments, and
 * gives each panel its SharedPath. It then calls ResizeAll, which sets TargetWidth and
 * TargetPosition on every panel. ResizeAll either applies these at once through SetFinalSizes or
 * animates them with the shared storyboard, whose Completed handler calls SetFinalSizes. Hovering
 * or keyboard focus can widen one panel for a while through ExpandSingleColumn, and clicks, keys
 * and selection changes in the panels set CurrentPath to navigate. In ColumnPathMode the panels
 * shrink to the width of their titles, and path-edit popups open from a button.
 */
using System.Windows.Interop;
using Alphaleonis.Win32.Filesystem;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Reactive.Linq;
using System.Windows.Data;
using Melratra;
using System.Windows.Documents;
using System.Threading.Tasks;
using Serilog;
using Melratra.Properties;
using System.Threading;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for ColumnsUserControl.xaml
    /// </summary>
    public partial class ColumnsUserControl : ColumnsUserControlBase
    {
        /// <summary>
        /// Records whether the last single-panel expansion came from mouse hover or keyboard focus.
        /// ExpandSingleColumn then ignores requests from the other source until ResizeAll resets
        /// this to none.
        /// </summary>
        private enum ResizeReasons
        {
            mouse, keyboard, none
        }

        /// <summary>
        /// When true, the control sits in the navigation pane. AddPanel hides the summary, nav and
        /// sort buttons, no panel is marked current, and CalculateAllPanelWidths uses
        /// ColumnsMainPanelWidthVertical for the last panel. BindPanelToThis pushes the value into
        /// each panel's IsInNavPane.
        /// </summary>
        public bool isVerticalLayout
        {
            get { return (bool)GetValue(isVerticalLayoutProperty); }
            set { SetValue(isVerticalLayoutProperty, value); }
        }
        public static readonly DependencyProperty isVerticalLayoutProperty =
            DependencyProperty.Register("isVerticalLayout", typeof(bool), typeof(ColumnsUserControl), new PropertyMetadata(false));

        /// <summary>
        /// Ordered panels. Index 0 holds drives, and index i+1 shows the path built from the first
        /// i+1 segments. Each panel's Tag is its index at creation. CleanAll sets the list to null,
        /// after which most methods here return early.
        /// </summary>
        private List<FilesListBox> folderPanels = new List<FilesListBox>();
        /// <summary>
        /// One storyboard shared by every layout animation. ResetStoryboard stops it and empties it
        /// before each new layout, and its Completed event ends in SetFinalSizes.
        /// </summary>
        private Storyboard storyboard = new Storyboard();
        /// <summary>
        /// Horizontal margin kept on each side of PanelHolder in ColumnPathMode. The constructor
        /// overwrites this default with the ButtonMinSize application resource.
        /// </summary>
        private double MARGIN_FOR_BUTTONS = 32;
        /// <summary>
        /// Set to Resizing while ResizeAll's storyboard runs, to ExpandingOne while an expansion
        /// animates, and back to Fit by SetFinalSizes and by a resize-border release. Clicks and
        /// expansions are ignored while it is Resizing.
        /// </summary>
        private ResizingState resizingState = ResizingState.Fit;
        private ResizeReasons lastResizeReason = ResizeReasons.none;

        /// <summary>
        /// Set to true when ExpandSingleColumn starts widening a panel and back to false by
        /// ResizeAll. While it is true, leaving the control or entering the current panel restores
        /// the fitted layout.
        /// </summary>
        public bool IsSinglePanelExpanded
        {
            get { return (bool)GetValue(IsSinglePanelExpandedProperty); }
            set { SetValue(IsSinglePanelExpandedProperty, value); }
        }
        public static readonly DependencyProperty IsSinglePanelExpandedProperty =
            DependencyProperty.Register("IsSinglePanelExpanded", typeof(bool), typeof(ColumnsUserControl), new PropertyMetadata(false));
        /// <summary>
        /// Counts failures in SetFinalSizes across all instances, so telemetry is sent only for the
        /// first failure, while the on-screen error is shown every time.
        /// </summary>
        private static int _columnResizeCrashedTimes = 0;

        public ColumnsUserControl()
        {
            InitializeComponent();
            // HoldEnd keeps animated values on screen after the storyboard ends, until
            // SetFinalSizes clears the animations and writes the same values as local values.
            storyboard.FillBehavior = FillBehavior.HoldEnd;
            // FitColumns defaults to false, so this assignment fires OnFitColumnsChanged. The
            // ResizeAll it calls returns at once while CurrentPath is still null.
            FitColumns = true;
            MARGIN_FOR_BUTTONS = (double)Application.Current.Resources["ButtonMinSize"];
        }

        /// <summary>
        /// Watcher control goes to every panel. Nothing happens in ColumnPathMode or after CleanAll
        /// has nulled the list. StartAllWatchers and UpdatePanelsForFileChanges below follow the
        /// same rule.
        /// </summary>
        public void SuspendAllWatchers()
        {
            if (folderPanels != null && !ColumnPathMode)
            {
                foreach (var panel in folderPanels)
                {
                    panel.StopWatcher();
                }
            }
        }
        public void StartAllWatchers()
        {
            if (folderPanels != null && !ColumnPathMode)
            {
                foreach (var panel in folderPanels)
                {
                    panel.RestartWatcher();
                }
            }
        }
        public void UpdatePanelsForFileChanges()
        {
            if (folderPanels != null && !ColumnPathMode)
            {
                foreach (var panel in folderPanels)
                {
                    panel.FSWBufferFlush();
                }
            }
        }

        /// <summary>
        /// Stopping the storyboard alone would leave the HoldEnd values in force. Passing null to
        /// BeginAnimation removes the animation from each panel's Width and from PanelHolder's
        /// Width and Margin, so that local values set afterwards take effect. Clearing the children
        /// lets the next layout build its animation list from empty.
        /// </summary>
        private void ResetStoryboard()
        {
            if (storyboard != null)
            {
                storyboard.Stop(this);
                if (folderPanels != null)
                {
                    foreach (var f in folderPanels)
                        f?.BeginAnimation(WidthProperty, null);
                }
                PanelHolder?.BeginAnimation(WidthProperty, null);
                PanelHolder?.BeginAnimation(MarginProperty, null);
                storyboard.Children.Clear();
            }
        }

        /// <summary>
        /// ThemeChanged is a static event, so it is detached here or the static event would keep
        /// referencing this control. The storyboard is reset before its Completed handler is
        /// removed.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Themer.ThemeChanged -= Themer_ThemeChanged;
            ResetStoryboard();
            storyboard.Completed -= Storyboard_Completed;
        }

        /// <summary>
        /// Full teardown before the control is discarded. It clears the drives panel's ItemsSource
        /// binding, removes and cleans up every panel including index 0, swallows any error from
        /// that removal, and sets folderPanels to null. Afterwards OpenPath, ResizeAll and the
        /// watcher methods return early.
        /// </summary>
        internal void CleanAll()
        {
            DetachBrowserFromDrive();
            if (folderPanels != null && folderPanels.Count >= 1)
            {
                BindingOperations.ClearBinding(folderPanels[0], ListBox.ItemsSourceProperty);
            }
            try
            {
                // Passing -1 starts removal at index 0, so the drives panel is cleaned up as well.
                RemovePanelsAfter(-1);
            }
            catch { }
            ClearDriveInfo();
            folderPanels?.Clear();
            folderPanels = null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            Themer.ThemeChanged += Themer_ThemeChanged;
            storyboard.Completed += Storyboard_Completed;
        }
        private void Themer_ThemeChanged(object sender, EventArgs e)
        {
            UpdateTheme();
        }

        /// <summary>
        /// Brings the panels in line with CurrentPath. Special custom folders and missing paths are
        /// handled first. Then panels are added or removed to match the segment count, each panel
        /// gets a cumulative SharedPath, the drive is highlighted, the preview file is set, and
        /// ResizeAll lays the panels out. Being async void, the caller does not wait for it, and
        /// exceptions that are not caught here are not returned to the caller.
        /// </summary>
        public override async void OpenPath(bool resizeFast)
        {
            if (CurrentPath == null)
            {
                return;
            }

            string pPath = CurrentPath.path; //can be partial path
            if (string.IsNullOrWhiteSpace(pPath))
            {
                return;
            }

            if (folderPanels == null) return;

            // The first call creates the drives panel with the root path "\" and binds it to the
            // drives collection; every later panel is appended after it.
            if (folderPanels.Count == 0)
            {
                AddPanel(PanelContentTypes.Drives);
                folderPanels[0].pPath = new SharedPath("\\", false);
                folderPanels[0].BindToDrivesCollection();
            }


            List<string> pathList = cHelper.SplitPathIntoArray(pPath);
            // A special custom folder is not split into segments. Only the drives panel and a
            // single panel for the whole path remain. In vertical layout only the drives panel is
            // kept.
            if (CurrentPath.PathCheckedState == PathCheckedStates.Special && cHelperFiles.IsPathToOcCustomFolder(CurrentPath.path))
            {
                RemovePanelsAfter(0);

                if (!isVerticalLayout)
                {
                    AddPanel();
                    folderPanels[1].IsCurrent = true;
                    folderPanels[1].pPath = CurrentPath;
                    folderPanels[0].SelectedItem = null;
                    ResizeAll(true);
                    CurrentFilesListBox = folderPanels[folderPanels.Count - 1];
                    SelectedFile = new FileFolderData(new DirectoryInfo("%RecycleBin%"));
                }
                return;
            }
            else if (pathList == null || CurrentPath.PathCheckedState == PathCheckedStates.Notexist && !cHelperFiles.IsComputerName(CurrentPath.path))
            {
                var dd = DrivesManager.Instance.GetDriveDataBaseFromPath(CurrentPath.path);
                if (dd is DriveData dd2 && dd2.isBitLocker)
                {
                    //skip
                }
                else if (cHelperFiles.IsWSL(CurrentPath.path))
                {
                    folderPanels[0].SelectedItem = null;
                }
                else if (!cHelperFiles.IsNetworkShare(CurrentPath.path))
                {
                    // The argument is the resizeFast flag, so a missing non-root path collapses
                    // instantly, while going to the root "\" is animated.
                    RemoveAllPanels(CurrentPath.path != "\\");
                    if (!isVerticalLayout)
                    {
                        folderPanels[0].IsCurrent = true;
                    }
                    else
                    {
                        folderPanels[0].SelectedItem = null;
                    }
                    CurrentFilesListBox = folderPanels[0];
                    // An error is reported only for a real missing folder, not for the root or a
                    // custom folder.
                    if (CurrentPath.path != "\\" && !cHelperFiles.IsPathToOcCustomFolder(CurrentPath.path))
                    {
                        MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_FolderDoesNotExist, CurrentPath.path);
                    }

                    return;
                }
            }

            if (cHelperFiles.IsWSL(CurrentPath.path))
            {
                folderPanels[0].SelectedItem = null;
            }

            //add panels
            int addP = pathList.Count() - folderPanels.Count() + 1;
            if (addP > 0)
            {
                for (var i = 0; i < addP; i++)
                {
                    AddPanel();
                }
            }
            else if (addP < 0)
            {
                //remove panels
                int goToIndex = pathList.Count() - 1;

                // For example, with 5 panels and 2 segments, goToIndex is 1, and
                // RemovePanelsAfter(2) keeps indices 0 to 2. That leaves 3 panels, which is
                // segments plus one.
                RemovePanelsAfter(goToIndex + 1);
            }
            else
            {
                // When the panel count already matches, no panel slides in or out, so the layout
                // is applied without animation.
                resizeFast = true;
            }

            //set current
            if (folderPanels.Count() > 1)
            {
                // Only the last panel becomes current, and only in horizontal layout. With a
                // single panel, the IsCurrent flags are left as they were.
                for (int i = 0; i < folderPanels.Count(); i++)
                {
                    folderPanels[i].IsCurrent = i == folderPanels.Count() - 1 && !isVerticalLayout;
                }
            }

            string eventualPath = "";
            // eventualPath grows one segment per pass and feeds panel i+1. Each intermediate panel
            // gets the next deeper path as its SelectedFile, so the folder leading onward is
            // highlighted. Only the last panel takes the scroll position, the selection and the
            // post-bind action from CurrentPath.
            for (int i = 0; i < pathList.Count(); i++)
            {
                try
                {
                    eventualPath = Path.Combine(eventualPath, pathList[i]);
                }
                catch (ArgumentException ae)
                {
                    MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_InvalidCharactersInPath, "");
                    // A segment with invalid characters stops the whole update. Panels added above
                    // keep their old paths, and no resize follows.
                    Telemetry.TrackException(new Exception("Path Combine failed in CUC with " + ae.Message + " at " + pPath));
                    return;
                }
                var sp = new SharedPath(eventualPath, false);
                sp.PathCheckedState = CurrentPath.PathCheckedState;
                if (i + 1 < pathList.Count())
                {
                    sp.SelectedFile = Path.Combine(eventualPath, pathList[i + 1]);
                }
                else
                {
                    sp.ScrollPercentage = CurrentPath.ScrollPercentage;
                    if (CurrentPath.SelectedFile != null)
                    {
                        if (!isVerticalLayout)
                        {
                            sp.SelectedFile = CurrentPath.SelectedFile;
                            // The requested file is moved rather than copied. Once it reaches the
                            // last panel, CurrentPath no longer names it, so a later OpenPath does
                            // not force it again, and the preview check below then depends on the
                            // panel's own selection.
                            CurrentPath.SelectedFile = null;
                            
                        }
                    }
                    else if (!isVerticalLayout)
                    {
                        sp.SelectedFiles = CurrentPath.SelectedFiles;
                    }
                    sp.postBindAction = CurrentPath.postBindAction;
                    if (isVerticalLayout)
                    {
                        // In the navigation pane, selection is always cleared after binding,
                        // whatever action CurrentPath asked for.
                        sp.postBindAction = PostBindActions.ClearSelection;
                    }
                }
                try
                {
                    // A panel whose path already equals the new one keeps its loaded content.
                    // Errors from the assignment are swallowed, and the loop goes on to the next
                    // segment.
                    if (folderPanels[i + 1].pPath == null || !folderPanels[i + 1].pPath.Equals(sp))
                        folderPanels[i + 1].pPath = sp;
                }
                catch (Exception )
                {
                }
                
            }

            // FindDriveAndSelect is async void, so the drive highlight can appear after this
            // method has finished and after ResizeAll has started.
            if (folderPanels[0].PanelContains == PanelContentTypes.Drives)
            {
                FindDriveAndSelect(folderPanels[1].pPath?.path);
            }

            CurrentFilesListBox = folderPanels[folderPanels.Count - 1];
            try
            {
                // When no file is being selected, the preview shows the folder itself. A failure
                // here is only logged, so the resize still runs.
                if (CurrentPath.SelectedFile == null && CurrentFilesListBox.SelectedItem == null)
                {
                    DirectoryInfo di = new DirectoryInfo(CurrentPath.path);
                    SelectedFile = new FileFolderData(di);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Columns Open Path tries to set preview file");
            }

            // resizeFast may have been forced to true above when the panel count did not change.
            ResizeAll(resizeFast);
        }

        /// <summary>
        /// Looks up the drive item matching the path in the drives panel, then selects it and
        /// scrolls it into view. If no drive matches, the selection is left alone. A scroll failure
        /// goes to telemetry and the selection stays.
        /// </summary>
        private async void FindDriveAndSelect(string path)
        {
            var drive = await folderPanels[0].FindDriveItem(path);
            if (drive != null)
            {
                folderPanels[0].SelectedItem = drive;
                try
                {
                    folderPanels[0].ScrollIntoView(drive);
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                }
            }
        }

        /// <summary>
        /// Appends a panel, hooks its events and puts it on PanelHolder with a new
        /// TranslateTransform. The panel starts one control-width to the right, so ResizeAll's
        /// animation slides it in. With ColumnsCreateNewWithoutAnimating, X is the sentinel -1
        /// instead; ResizeAll and ExpandSingleColumn then set From equal to To, so the panel
        /// appears in place. The handlers hooked here must match the ones FolderPanelCleanup
        /// removes.
        /// </summary>
        private void AddPanel(PanelContentTypes panelContentType = PanelContentTypes.FilesAndFolders)
        {
            var w = ActualWidth + 1;
            if (w < 1) w = 2000;

            var id = folderPanels.Count;


            folderPanels.Add(new FilesListBox { PanelContains = panelContentType, IsInNavPane = isVerticalLayout});
            folderPanels[id].SetResourceReference(StyleProperty, "FLBStyle2");
            if (isVerticalLayout)
            {
                folderPanels[id].SummaryVisibility = Visibility.Collapsed;
                folderPanels[id].NavButtonsVisibility = Visibility.Collapsed;
                folderPanels[id].SortButtonsVisibility = Visibility.Collapsed;
            }
            else
            {
                folderPanels[id].SummaryVisibility = Visibility.Collapsed;
                folderPanels[id].TitleVisibility = Visibility.Visible;
                folderPanels[id].NavButtonsVisibility = Settings.Default.FLBNavButtonsVisibility;
                folderPanels[id].SortButtonsVisibility = Settings.Default.FLBSortButtonsVisibility;
            }

            // Folders_KeyDown reads this Tag back as the panel's index.
            folderPanels[id].Tag = id;
            folderPanels[id].Height = PanelHolder.ActualHeight;
            folderPanels[id].Width = w;
            Style itemContainerStyle = this.FindResource("FFItemStyle") as Style;
            folderPanels[id].ItemContainerStyle = itemContainerStyle;

            // Each panel needs its own unfrozen TranslateTransform so the storyboard can animate
            // its X. SetFinalSizes later replaces it with a fresh transform, which drops the -1
            // sentinel.
            TranslateTransform noFreeze = new TranslateTransform();
            folderPanels[id].RenderTransform = noFreeze;

            if (Settings.Default.ColumnsCreateNewWithoutAnimating)
            {
                noFreeze.X = -1;
            }
            else
            {
                noFreeze.X = w;
            }

            PanelHolder.Children.Add(folderPanels[id]);
            folderPanels[id].SelectionChanged += Folders_SelectionChanged;
            folderPanels[id].KeyDown += Folders_KeyDown;
            folderPanels[id].MouseLeftButtonUp += Folders_MouseLeftButtonUp;
            folderPanels[id].PreviewMouseDoubleClick += ColumnsUserControl_PreviewMouseDoubleClick;
            folderPanels[id].MouseEnter += Folders_MouseEnter;
            folderPanels[id].GotKeyboardFocus += Folders_GotKeyboardFocus;
            folderPanels[id].IsKeyboardFocusWithinChanged += Folders_IsKeyboardFocusWithinChanged;
            // Applying the template first makes PanelResizingThumb, a template part, available
            // before its handler is attached.
            folderPanels[id].ApplyTemplate();
            folderPanels[id].PanelResizingThumb.MouseLeftButtonDown += PanelResizingThumb_MouseLeftButtonDown;
            BindPanelToThis(folderPanels[id]);
        }

        /// <summary>
        /// Expands the panel that gained keyboard focus, but only when Tab, Left or Right is held,
        /// so focus arriving by mouse click does not count. A pending delayed expansion is
        /// cancelled first, and nothing expands while the left mouse button is down.
        /// </summary>
        private void Folders_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Settings.Default.ColumnExpandOnFocus && (bool)e.NewValue)
            {
                if (Keyboard.IsKeyDown(Key.Tab) ||Keyboard.IsKeyDown(Key.Left) ||Keyboard.IsKeyDown(Key.Right))
                {
                    resizeSingleTokenSource?.Cancel();
                    if (Mouse.LeftButton != MouseButtonState.Pressed)
                    {
                        lastResizeReason = ResizeReasons.keyboard;
                        ExpandSingleColumn(sender, true);
                    }
                }
            }
        }

        private void Folders_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Capturing the mouse on ResizerBorder keeps ResizeBorder_MouseMove receiving moves while
        /// the pointer drags outside it.
        /// </summary>
        private void PanelResizingThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResizerBorder.CaptureMouse();
        }

        /// <summary>
        /// An X of 0 means no drag is in progress. ResizerBorder_MouseUp resets it to the default
        /// Point.
        /// </summary>
        private Point lastMousePos;
        /// <summary>
        /// Turns horizontal drag distance into a new main-panel width setting. The first move only
        /// records the position. Later moves add the delta, with the sign flipped for left
        /// alignment, and clamp the width to 220 to 2000 in horizontal layout or 220 to 500 in the
        /// navigation pane. For example, with right alignment, moving from X 500 to 480 gives diff
        /// 20: the width grows by 20 and lastMousePos.X becomes 480.
        /// </summary>
        private void ResizeBorder_MouseMove(object sender, MouseEventArgs e)
        {
            var ResizerBorderPos = Mouse.GetPosition(this);
            if (lastMousePos.X != 0)
            {
                var diff = lastMousePos.X - ResizerBorderPos.X;

                if (!isVerticalLayout)
                {
                    if (Settings.Default.ColumnsAlignment == HorizontalAlignment.Left)
                    {
                        diff = -diff;
                    }

                    Settings.Default.ColumnsMainPanelWidth = Settings.Default.ColumnsMainPanelWidth + diff;
                    // On clamping, the method returns without moving lastMousePos or calling
                    // ResizeAll, so the anchor stays put and the layout is not redrawn for that
                    // move.
                    if (Settings.Default.ColumnsMainPanelWidth < 220)
                    {
                        Settings.Default.ColumnsMainPanelWidth = 220;
                        return;
                    }
                    else if (Settings.Default.ColumnsMainPanelWidth > 2000)
                    {
                        Settings.Default.ColumnsMainPanelWidth = 2000;
                        return;
                    }
                    else
                    {
                        if (Settings.Default.ColumnsAlignment == HorizontalAlignment.Right)
                        {
                            lastMousePos.X -= diff;
                        }
                        else
                        {
                            lastMousePos.X += diff;
                        }

                    }
                }
                else
                {
                    if (Settings.Default.ColumnsAlignmentNavPane == HorizontalAlignment.Left)
                    {
                        diff = -diff;
                    }

                    Settings.Default.ColumnsMainPanelWidthVertical = Settings.Default.ColumnsMainPanelWidthVertical + diff;
                    if (Settings.Default.ColumnsMainPanelWidthVertical < 220)
                    {
                        Settings.Default.ColumnsMainPanelWidthVertical = 220;
                        return;
                    }
                    else if (Settings.Default.ColumnsMainPanelWidthVertical > 500)
                    {
                        Settings.Default.ColumnsMainPanelWidthVertical = 500;
                        return;
                    }
                    else
                    {
                        if (Settings.Default.ColumnsAlignmentNavPane == HorizontalAlignment.Right)
                        {
                            lastMousePos.X -= diff;
                        }
                        else
                        {
                            lastMousePos.X += diff;
                        }

                    }
                }


                ResizeAll(true);
            }
            else
            {
                lastMousePos = ResizerBorderPos;
            }

        }
        /// <summary>
        /// Ends the drag. Resetting lastMousePos to zero makes the next drag record a fresh
        /// starting point.
        /// </summary>
        private void ResizerBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ResizerBorder.ReleaseMouseCapture();
            lastMousePos = new Point();
            resizingState = ResizingState.Fit;
        }

        /// <summary>
        /// Entering the current panel while another one is widened collapses back to the fitted
        /// layout. Entering any other panel requests a hover expansion.
        /// </summary>
        private async void Folders_MouseEnter(object sender, MouseEventArgs e)
        {
            if (IsSinglePanelExpanded)
            {
                var f = sender as FilesListBox;
                if (f != null && f.IsCurrent)
                {
                    ResizeAll(false);
                    return;
                }
            }
            ExpandSingleColumn(sender, false);
        }

        /// <summary>
        /// Cancels a pending hover delay. It is triggered by a newer expansion request, by keyboard
        /// focus, by ResizeAll and by SetFinalSizes.
        /// </summary>
        private CancellationTokenSource resizeSingleTokenSource;
        /// <summary>
        /// Widens one panel to the main width for a while and shrinks the last panel to make room.
        /// Settings gates and the hover delay apply unless forceExpand is set. After the delay, the
        /// method checks again that the mouse or focus is still on the panel, then builds width and
        /// X animations for every panel from CalculateAnimationsForExpand. The last panel is never
        /// expanded.
        /// </summary>
        private async void ExpandSingleColumn(object sender, bool reactOnKeyboard, bool forceExpand = false)
        {
            if (!forceExpand)
            {
                if (!Settings.Default.ColumnsPanelExpand && isVerticalLayout) return;
                if (!Settings.Default.ColumnsPanelExpandHorizontal && !isVerticalLayout && !reactOnKeyboard) return;
                if (!FitColumns) return;
                // A mouse-started expansion ignores keyboard requests, and a keyboard-started one
                // ignores mouse requests, until ResizeAll resets lastResizeReason to none.
                if ((lastResizeReason == ResizeReasons.mouse & reactOnKeyboard) || (lastResizeReason == ResizeReasons.keyboard && !reactOnKeyboard)) return;
            }
            if(ColumnPathMode) return;
            if (resizingState == ResizingState.Resizing) return;

            if (resizeSingleTokenSource != null)
            {
                resizeSingleTokenSource.Cancel();
            }

            var hoverIndex = folderPanels.IndexOf(sender as FilesListBox);
            if (hoverIndex == -1) return;
            // The last panel already has the main width. Hovering it only undoes any other
            // expansion.
            if (hoverIndex >= folderPanels.Count - 1)
            {
                if (IsSinglePanelExpanded)
                    ResizeAll(false);
                return;
            }
            // A panel already wider than ColumnsPanelExpandMaxWidth is not widened further.
            if (folderPanels[hoverIndex].ActualWidth > Settings.Default.ColumnsPanelExpandMaxWidth)
            {
                return;
            }
            resizeSingleTokenSource?.Dispose();
            resizeSingleTokenSource = new CancellationTokenSource();
            try
            {
                var delay = Settings.Default.ColumnsPanelExpandDelay;
                // Moving between panels while one is already expanded, or expanding by keyboard,
                // skips the delay.
                if (IsSinglePanelExpanded | reactOnKeyboard) delay = 0;
                if(!forceExpand)
                    await Task.Delay(delay, resizeSingleTokenSource.Token).ConfigureAwait(true);
                // CleanAll may have run while the delay was awaited.
                if (folderPanels == null)
                    return;
                // && binds tighter than ||. The condition reads: the mouse is still over the panel
                // for a hover request, or focus is still inside it for a keyboard request, or the
                // expansion is forced; and in every case the control is not in the middle of a
                // resize.
                if ((((FilesListBox)sender).IsMouseOver && !reactOnKeyboard || ((FilesListBox)sender).IsKeyboardFocusWithin && reactOnKeyboard
                    || forceExpand) && resizingState != ResizingState.Resizing
                    )
                {
                    // The margin is set directly, not animated, before the storyboard is reset for
                    // the expansion.
                    PanelHolder.Margin = new Thickness(0, 0, 0, 0);
                    ResetStoryboard();
                    TimeSpan t = TimeSpan.FromMilliseconds(Settings.Default.ColumnsPanelExpandDuration);
                    if (!Settings.Default.EnableAnimations)
                    {
                        t = TimeSpan.FromMilliseconds(0);
                    }
                    var easing = new PowerEase() { EasingMode = EasingMode.EaseInOut };
                    var panelCount = folderPanels.Count();
                    DoubleAnimation[] width = new DoubleAnimation[panelCount];
                    DoubleAnimation[] xTranform = new DoubleAnimation[panelCount];


                    var w = ActualWidth;
                    var startingColWidths = new double[panelCount];
                    var startingColPositions = new double[panelCount];

                    // Fills the arrays so that the hovered panel gets the main width and the last
                    // panel gets what the hovered one had.
                    CalculateAnimationsForExpand(w, ref startingColWidths, ref startingColPositions, hoverIndex);
                    // If the hovered drives panel already has its computed width, there is nothing
                    // to animate.
                    if (hoverIndex == 0 && startingColWidths[0] == folderPanels[0].RenderSize.Width) return;

                    for (int i = 0; i < panelCount; i++)
                    {
                        width[i] = new DoubleAnimation()
                        {
                            From = folderPanels[i].RenderSize.Width,
                            To = startingColWidths[i],
                            Duration = t,
                            EasingFunction = easing
                        };
                        var listboxScroll = folderPanels[i].FilesScrollViewer;
                        if (listboxScroll == null)
                        {
                            folderPanels[i].ApplyTemplate();
                            listboxScroll = folderPanels[i].FilesScrollViewer;
                        }
                        // The inner ScrollViewer is only ever widened here: when the target is
                        // larger, or when its Width is still unset (NaN). It is never narrower
                        // than the target while the animation runs.
                        if (listboxScroll != null)
                            if (width[i].To > listboxScroll.Width || double.IsNaN(listboxScroll.Width))
                                listboxScroll.Width = (double)width[i].To;

                        Storyboard.SetTarget(width[i], folderPanels[i]);
                        Storyboard.SetTargetProperty(width[i], new PropertyPath("(FrameworkElement.Width)"));

                        xTranform[i] = new DoubleAnimation
                        {
                            To = startingColPositions[i],
                            Duration = t,
                            EasingFunction = easing
                        };

                        Storyboard.SetTarget(xTranform[i], folderPanels[i]);
                        Storyboard.SetTargetProperty(xTranform[i],
                            new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)"));

                        var lastTr = (TranslateTransform)folderPanels[i].RenderTransform;
                        // -1 is AddPanel's marker for a panel that should not slide in. Making
                        // From equal To places it at its target at once.
                        if (lastTr.X == -1)
                        {
                            folderPanels[i].TargetWidth = startingColWidths[i];
                            folderPanels[i].TargetPosition = startingColPositions[i];
                            xTranform[i].From = xTranform[i].To;
                            width[i].From = width[i].To;
                        }

                        storyboard.Children.Add(width[i]);
                        storyboard.Children.Add(xTranform[i]);

                        folderPanels[i].TargetPosition = startingColPositions[i];
                        folderPanels[i].TargetWidth = startingColWidths[i];
                    }

                    if(xTranform.Length>0 && xTranform[0].To != null)
                    { 
                    // The drive info area next to the panels animates only when the first panel
                    // will start at least 128 px from the left; otherwise it is disabled.
                    // SetFinalMinWidth stores the value for SetFinalSizes.
                    if (xTranform[0].To >= 128)
                    {
                            AddDriveInfoToStoryboard(ActualWidth, (double)xTranform[0].To, t, easing);
                        }
                        else
                        {
                            DriveInfoHolder.IsEnabled = false;
                        }
                        DriveInfoHolder.SetFinalMinWidth((double)xTranform[0].To);
                    }
                    IsSinglePanelExpanded = true;
                    if (reactOnKeyboard) lastResizeReason = ResizeReasons.keyboard; else lastResizeReason = ResizeReasons.mouse;
                    var MIN_WIDTH = 220;
                    var MAX_WIDTH = Math.Max(this.ActualWidth, MIN_WIDTH);
                    // PanelHolder takes the control's width, at least 220, directly and without
                    // animation.
                    PanelHolder.Width = MAX_WIDTH;

                    resizingState = ResizingState.ExpandingOne;
                    // The controllable Begin lets ResetStoryboard stop it later. Completion runs
                    // SetFinalSizes, which returns resizingState to Fit.
                    storyboard.Begin(this, true);
                }
            }
            catch(TaskCanceledException) { }
            catch(Exception ex) 
            {
                Telemetry.TrackException(ex);
                ResizeAll(true);
            }
        }

        /// <summary>
        /// Builds the expanded layout from the fitted widths. For a non-drives panel, the hovered
        /// panel and the last panel swap widths. For the drives panel, it grows to
        /// ColumnsPanelWidth and the last panel loses that gain plus 1. For example, with 250, a
        /// fitted width of 150 and a main width of 600, the last panel becomes 499. If that would
        /// fall below ColumnsPanelWidthMinimum, the last panel gets the minimum and the drives
        /// panel gets the main width. Positions are running sums, shifted right by the unused width
        /// under right alignment.
        /// </summary>
        private void CalculateAnimationsForExpand(double w, ref double[] widths, ref double[] positions, int hoverIndex)
        {
            int count = widths.Length;
            var widthsTmp = CalculateAllPanelWidths(count, w, (hoverIndex == 0));
            double tw = 0; //total width of all panels
            double spaceAtLeft = 0; //leftover space at the left of all panels

            double broadenedWidth = 0;
            for (int i = 0; i < count; i++)
            {
                widths[i] = widthsTmp[i];
                if (i == hoverIndex)
                {
                    //broaden this one
                    if (hoverIndex == 0)
                    {
                        double remainderW = Settings.Default.ColumnsPanelWidth - widths[0]; //Remaining width to broaden
                        broadenedWidth = widthsTmp[count - 1] - remainderW - 1;
                        if (broadenedWidth < Settings.Default.ColumnsPanelWidthMinimum)
                        {
                            broadenedWidth = Settings.Default.ColumnsPanelWidthMinimum;
                            widths[i] = widthsTmp[count - 1];
                        }
                        else
                        {
                            widths[i] = Settings.Default.ColumnsPanelWidth;
                        }
                    }
                    else
                    {
                        // hoverIndex is always below count - 1, so broadenedWidth is set here
                        // before the loop reaches the last panel.
                        broadenedWidth = widths[i];
                        widths[i] = widthsTmp[count - 1];
                    }
                }
                else if (i == count - 1)
                {
                    widths[i] = broadenedWidth;
                }

                positions[i] = spaceAtLeft;
                spaceAtLeft = spaceAtLeft + widths[i];
                tw = tw + widths[i];
            }

            double leftOver = 0;
            if (GetColumnsAlignment() == HorizontalAlignment.Right)
            {
                leftOver = w - tw;
                for (int i = 0; i < count; i++)
                {
                    positions[i] = positions[i] + leftOver;
                }
            }
        }

        /// <summary>
        /// One-way bindings make each panel follow the control's ColumnPathMode and
        /// isVerticalLayout. FolderPanelCleanup clears the ColumnPathMode one.
        /// </summary>
        private void BindPanelToThis(FilesListBox flb)
        {
            Binding b = new Binding { Source = this, Path = new PropertyPath("ColumnPathMode"), Mode = BindingMode.OneWay };
            flb.SetBinding(FilesListBox.ColumnPathModeProperty, b);

            Binding b2 = new Binding { Source = this, Path = new PropertyPath("isVerticalLayout"), Mode = BindingMode.OneWay };
            flb.SetBinding(FilesListBox.IsInNavPaneProperty, b2);
        }
        /// <summary>
        /// A double-click that arrives within the system double-click time after a recorded panel
        /// click is ignored, because its first click already navigated. Only the current panel, or
        /// the last panel in the navigation pane, forwards to Flb_PreviewMouseDoubleClick.
        /// </summary>
        private void ColumnsUserControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var flb = (FilesListBox)sender;
            if (flb == null) return;

            if ((DateTime.Now - LastFolderClickTime).TotalMilliseconds < System.Windows.Forms.SystemInformation.DoubleClickTime) return;

            if (!flb.IsCurrent)
            {
                if (isVerticalLayout && folderPanels[folderPanels.Count - 1] == flb)
                {
                    Flb_PreviewMouseDoubleClick(sender, e);
                }
                return;
            }
            Flb_PreviewMouseDoubleClick(sender, e);
        }

        /// <summary>
        /// Arrow keys move between panels, except in grid views, whose arrows are not handled here.
        /// Right in the last panel opens the focused folder and selects its first item. Right in an
        /// earlier panel focuses the first item of the next panel, and in the navigation pane also
        /// opens it when it is a folder. Left focuses the selected item of the previous panel.
        /// Return opens the selection, and the event is marked handled.
        /// </summary>
        private void Folders_KeyDown(object sender, KeyEventArgs e)
        {
            var flb = (FilesListBox)sender;
            // Tag is the panel's index, set by AddPanel.
            int id = Convert.ToInt32(flb.Tag.ToString());

            if (e.Key == Key.Right )
            {
                if (flb?.ListBoxFileViewDesignSource?.FileViewType != FileViewTypes.Grid)
                {
                    if (folderPanels.Count() == id + 1)
                    {
                        var lbi = cHelper.GetLBIFocused(flb);
                        if (lbi == null)
                            return;


                        var fffocused = FileOperationsHelper.GetPathFromItemContentIfNotFile(lbi.Content);
                        if (fffocused == null)
                            return;
                        if (fffocused != null)
                        {
                            fffocused.postBindAction = PostBindActions.SelectFirst;
                            CurrentPath = fffocused;
                        }
                    }
                    else if (folderPanels.Count() > id + 1)
                    {
                        var focusFirst = folderPanels[id + 1].KeyboardFocusFirstItem(true);

                        if (isVerticalLayout && focusFirst != null && focusFirst.IsFolder)
                        {
                            OpenFolderOrShare(focusFirst);
                        }
                    }
                }
            }
            else if (e.Key == Key.Left)
            {
                if (flb?.ListBoxFileViewDesignSource?.FileViewType != FileViewTypes.Grid)
                {
                    if (id > 0)
                    {
                        // If the previous panel has no selection, the index is -1.
                        // ContainerFromIndex then returns no container, so nothing is focused, and
                        // any failure is swallowed.
                        int i = folderPanels[id - 1].SelectedIndex;
                        try
                        {
                            ListBoxItem item = folderPanels[id - 1].ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                            if (item != null)
                            {
                                item.Focus();
                            }
                        }
                        catch { }
                    }
                }
            }
            else if (e.Key == Key.Down || e.Key == Key.Up)
            {
            }
            else if (e.Key == Key.Return)
            {
                OpenFilesOrNavigateToFolder(flb);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Waits 500 ms, then focuses the selected item in the second-to-last panel, the folder
        /// whose contents the last panel shows. It returns with fewer than two panels, with no
        /// selection, or after CleanAll has run during the wait.
        /// </summary>
        public async void FocusActiveFolder()
        {
            await Task.Delay(500);
            if (folderPanels == null) return;
            int id = folderPanels.Count() - 2;
            if (id < 0) return;
            int i = folderPanels[id].SelectedIndex;

            if (i == -1)
                return;

            ListBoxItem item = folderPanels[id].ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
            if (item != null)
            {
                item.Focus();
            }
        }

        /// <summary>
        /// Selection in the current panel goes to Flb_SelectionChanged. In other panels, a change
        /// navigates only when made with Up or Down while focus is inside that panel. A folder
        /// opens; a file navigates to its parent, with the same path in both layouts; a drive or
        /// computer entry navigates to its path. Mouse selections there are handled in
        /// Folders_MouseLeftButtonUp instead.
        /// </summary>
        private void Folders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var flb = (FilesListBox)sender;

            if (flb.IsCurrent)
            {
                Flb_SelectionChanged(sender, e);
            }
            else
            {
                if (Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Down))
                {
                    if (!flb.IsKeyboardFocusWithin) return;
                    if (e.AddedItems.Count == 0) return;
                    var ffd = e.AddedItems[0];
                    if (ffd == null) return;
                    if (ffd is FileFolderData fff)
                    {
                        if (fff.IsFolder)
                        {
                            OpenFolderOrShare(fff);
                        }
                        else
                        {
                            if (!isVerticalLayout)
                            {
                                CurrentPath = new SharedPath(fff.ParentPath, false);
                            }
                            else
                            {
                                CurrentPath = new SharedPath(fff.ParentPath, false);
                            }
                        }

                    }
                    else if (ffd.GetType() == typeof(DriveData))
                    {
                        DriveData dd = (DriveData)ffd;
                        CurrentPath = new SharedPath(dd.DrivePath, false);

                    }
                    else if (ffd.GetType() == typeof(ComputerData))
                    {
                        ComputerData cd = (ComputerData)ffd;
                        CurrentPath = new SharedPath(cd.ComputerName, false);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes AddPanel for one panel: it clears the path and the ColumnPathMode binding,
        /// removes every handler AddPanel attached, then unloads the panel's contents. The caller
        /// removes it from PanelHolder and from the list.
        /// </summary>
        private void FolderPanelCleanup(int n)
        {
            folderPanels[n].pPath = null;
            BindingOperations.ClearBinding(folderPanels[n], FilesListBox.ColumnPathModeProperty);
            folderPanels[n].SelectionChanged -= Folders_SelectionChanged;
            folderPanels[n].KeyDown -= Folders_KeyDown;
            folderPanels[n].MouseLeftButtonUp -= Folders_MouseLeftButtonUp;
            folderPanels[n].PreviewMouseDoubleClick -= ColumnsUserControl_PreviewMouseDoubleClick;
            folderPanels[n].MouseEnter -= Folders_MouseEnter;
            folderPanels[n].GotKeyboardFocus -= Folders_GotKeyboardFocus;
            folderPanels[n].IsKeyboardFocusWithinChanged -= Folders_IsKeyboardFocusWithinChanged;
            folderPanels[n].PanelResizingThumb.MouseLeftButtonDown -= PanelResizingThumb_MouseLeftButtonDown;
            folderPanels[n].UnloadEverything();
        }

        private void RemoveAllPanels(bool quick)
        {
            RemovePanelsAfter(0);
            ResizeAll(quick);
        }

        /// <summary>
        /// Keeps indices 0 to afterPanel and cleans up the rest. The storyboard is reset first so
        /// no running animation targets a removed panel. After RemoveAt, i-- is needed because the
        /// next panel shifts into index i. For example, afterPanel 1 with 4 panels removes index 2
        /// twice and leaves 2 panels.
        /// </summary>
        private void RemovePanelsAfter(int afterPanel)
        {
            ResetStoryboard();

            for (int i = afterPanel + 1; i < folderPanels?.Count; i++)
            {
                FolderPanelCleanup(i);
                PanelHolder?.Children.Remove(folderPanels[i]);
                folderPanels.RemoveAt(i);
                i--;
            }
        }

        /// <summary>
        /// Lays out every panel and the holder. It picks zero or the configured duration, computes
        /// widths and positions for the fitted, Finder or ColumnPathMode layout, and stores them as
        /// TargetWidth and TargetPosition. It then either calls SetFinalSizes at once or starts the
        /// storyboard, which calls SetFinalSizes when done. It also resets IsSinglePanelExpanded,
        /// lastResizeReason and the drive info state.
        /// </summary>
        internal override void ResizeAll(bool resizeFast = false)
        {
            if (CurrentPath == null) return;
            if (folderPanels == null) return;

            if (resizeSingleTokenSource != null)
            {
                resizeSingleTokenSource.Cancel();
            }

            var MARGIN_FOR_ARROWS = 26;
            var MIN_WIDTH = 220;

            var MAX_WIDTH = Math.Max(this.ActualWidth, MIN_WIDTH);
            TimeSpan t = TimeSpan.FromMilliseconds(Settings.Default.AnimationDuration);
            var easing = new QuarticEase { EasingMode = EasingMode.EaseOut };

            if (resizeFast)
            {
                t = TimeSpan.FromMilliseconds(0);
            }
            // With animations turned off, every resize takes the instant path, including the
            // SetFinalSizes call at the end.
            if (!Settings.Default.EnableAnimations || Settings.Default.AnimationDuration == 0)
            {
                t = TimeSpan.FromMilliseconds(0);
                resizeFast = true;
            }

            var panelCount = folderPanels.Count();
            if (panelCount == 0) return;
            // g holds the panels as FrameworkElement storyboard targets, in the same order as
            // folderPanels.
            FrameworkElement[] g = new FrameworkElement[folderPanels.Count()];
            for (int i = 0; i < folderPanels.Count(); i++)
            {
                g[i] = folderPanels[i];
            }

            ResetStoryboard();

            double[] widths = new double[panelCount];

            var startingColPositions = new double[panelCount];
            // Total content width. It stays equal to the visible width in the fitted layout, so
            // the scroll offset ends at 0. Finder mode returns the sum of all panel widths. For
            // example, 4 panels at 200 with a main width of 500 give 1100, which in a 900-wide
            // control scrolls by 200 to show the last panel.
            var startingTransformVal = MAX_WIDTH;

            if (!ColumnPathMode)
            {
                // Finder mode, with fixed widths and horizontal scrolling, is used only when
                // FitColumns is off in horizontal layout.
                if(!FitColumns && !isVerticalLayout)
                {
                    startingTransformVal = CalculateAllPanelWidthsAndStartingPointsForFinderMode(MAX_WIDTH, ref widths, ref startingColPositions);
                }
                else
                {
                    CalculateAllPanelWidthsAndStartingPoints(MAX_WIDTH, ref widths, ref startingColPositions);
                }

                var m = new Thickness(0, 0, 0, 0);
                // A non-zero left margin is left over from ColumnPathMode and is animated back to
                // zero unless the resize is instant.
                if (!PanelHolder.Margin.Left.Equals(0))
                {
                    if (resizeFast)
                    {
                        PanelHolder.Margin = m;
                    }
                    else
                    {
                        ThicknessAnimation ta = new ThicknessAnimation()
                        {
                            Duration = t,
                            EasingFunction = easing
                        };
                        ta.From = PanelHolder.Margin;
                        ta.To = m;
                        ta.FillBehavior = FillBehavior.HoldEnd;
                        Storyboard.SetTarget(ta, PanelHolder);
                        Storyboard.SetTargetProperty(ta, new PropertyPath("(FrameworkElement.Margin)"));
                        storyboard.Children.Add(ta);
                    }
                }
                else
                {
                    PanelHolder.Margin = m;
                }
                PanelHolder.SetFinalMargin(m);

                for (int i = 0; i < panelCount; i++)
                {
                    folderPanels[i].TargetPosition = startingColPositions[i];
                    folderPanels[i].TargetWidth = widths[i];
                }
                // Animations are built only for a non-instant resize. In the instant case,
                // SetFinalSizes applies TargetWidth and TargetPosition directly.
                if (!resizeFast)
                {
                    for (int i = folderPanels.Count() - 1; i >= 0; i--)
                    {
                        DoubleAnimation ax = new DoubleAnimation
                        {
                            Duration = t,
                            EasingFunction = easing,
                            To = startingColPositions[i]
                        };

                        var t2 = (TranslateTransform)folderPanels[i].RenderTransform;
                        // A panel with the -1 sentinel from AddPanel is placed at its target
                        // instead of sliding in.
                        if (t2.X == -1)
                        {
                            ax.From = ax.To;
                        }

                        Storyboard.SetTarget(ax, g[i]);
                        Storyboard.SetTargetProperty(ax, new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)"));
                        storyboard.Children.Add(ax);
                    }

                    for (int i = 0; i < folderPanels.Count(); i++)
                    {
                        // The animated width never goes below 2 px, while the TargetWidth applied
                        // at the end is the raw computed width.
                        DoubleAnimation ax = new DoubleAnimation
                        {
                            Duration = t,
                            EasingFunction = easing,
                            To = Math.Max(widths[i], 2)
                        };
                        // In Finder mode widths do not change over time; only the positions slide.
                        if (!FitColumns && !isVerticalLayout)
                        {

                            ax.From = ax.To;
                        }
                        // For the last panel, From matches To in both alignments, apart from the 2
                        // px floor, so its width is held rather than animated.
                        if (GetColumnsAlignment() == HorizontalAlignment.Left)
                        {
                            if (i == folderPanels.Count() - 1)
                            {
                                ax.From = widths[i];
                            }
                        }
                        else
                        {
                            if (i == folderPanels.Count() - 1)
                            {
                                ax.From = ax.To;
                            }
                        }

                        var listboxScroll = ((FilesListBox)g[i]).FilesScrollViewer;
                        if (listboxScroll == null)
                        {
                            g[i].ApplyTemplate();
                            listboxScroll = ((FilesListBox)g[i]).FilesScrollViewer;
                        }

                        if (listboxScroll != null)
                        {
                            // Math.Max returns NaN while the ScrollViewer's Width is unset, which
                            // the following check replaces with the target width.
                            listboxScroll.Width = Math.Max(listboxScroll.Width, widths[i]);
                            if (double.IsNaN(listboxScroll.Width))
                            {
                                listboxScroll.Width = widths[i];
                            }
                        }
                        Storyboard.SetTarget(ax, g[i]);
                        Storyboard.SetTargetProperty(ax, new PropertyPath("(FrameworkElement.Width)"));
                        storyboard.Children.Add(ax);
                    }
                }
                // The drive info area fills the space to the left of the first panel. For example,
                // with right alignment, panels totalling 700 px in a 1000 px control leave 300 px.
                double minWidth = Math.Max(0, startingColPositions[0]);
                if (resizeFast)
                {
                    DriveInfoHolder.MinWidth = minWidth;
                }
                else
                {
                    AddDriveInfoToStoryboard(MAX_WIDTH, minWidth, t, easing);
                }



                // With only the drives panel shown, the drive info area is disabled.
                if (folderPanels.Count == 1)
                {
                    DriveInfoHolder.IsEnabled = false;
                }
                DriveInfoHolder.SetFinalMinWidth(minWidth);
            }
            else
            {
                // ColumnPathMode keeps MARGIN_FOR_BUTTONS free on both sides of the holder and
                // sizes panels to their titles.
                Thickness m = new Thickness(MARGIN_FOR_BUTTONS, 0, MARGIN_FOR_BUTTONS, 0);
                if (!PanelHolder.Margin.Left.Equals(MARGIN_FOR_BUTTONS))
                {
                    if (resizeFast)
                    {
                        PanelHolder.Margin = m;
                    }
                    else
                    {
                        ThicknessAnimation ta = new ThicknessAnimation()
                        {
                            Duration = t,
                            EasingFunction = easing
                        };
                        ta.FillBehavior = FillBehavior.HoldEnd;
                        ta.From = PanelHolder.Margin;
                        ta.To = m;
                        Storyboard.SetTarget(ta, PanelHolder);
                        Storyboard.SetTargetProperty(ta, new PropertyPath("(FrameworkElement.Margin)"));
                        storyboard.Children.Add(ta);
                    }
                }
                else
                {
                    PanelHolder.Margin = new Thickness(MARGIN_FOR_BUTTONS, 0, MARGIN_FOR_BUTTONS, 0);
                }
                PanelHolder.SetFinalMargin(m);

                // Usable width after both margins. Each panel gets its measured title width plus
                // 12, plus 21 more with a warning sign. The width is capped at the usable width
                // minus 64 but kept at least 8, and the total gets 4 extra.
                MAX_WIDTH = MAX_WIDTH - (MARGIN_FOR_BUTTONS * 2);
                double totalW = 0;
                var widthsMin = new double[panelCount];
                double widthEachWhenSmallWin = 64;
                for (int i = 0; i < folderPanels.Count(); i++)
                {
                    widthsMin[i] = FileRendererHelper.MeasureStringWidthSlow(folderPanels[i].PanelTitle, MainSettings.Instance.FontSizePanelTitle, VisualTreeHelper.GetDpi(this).PixelsPerDip) + 8 + 4;
                    if (folderPanels[i].ShowWarningSign)
                    {
                        widthsMin[i] = widthsMin[i] + 21;
                    }
                    if (widthsMin[i] > MAX_WIDTH - widthEachWhenSmallWin)
                    {
                        widthsMin[i] = Math.Max(8, MAX_WIDTH - widthEachWhenSmallWin);
                    }
                    totalW = totalW + widthsMin[i];
                }
                totalW += 4; //some margin
                startingTransformVal = totalW;
                // Titles that overflow shift the whole row left so the last panels stay visible;
                // titles that fit leave the row unshifted. For example, a usable width of 600 and
                // a total of 704 give -104.
                double translationTotal = MAX_WIDTH - totalW;

                if (translationTotal > 0)
                {
                    translationTotal = 0;
                }

                double currentWidth = 0;
                for (int i = 0; i < panelCount; i++)
                {
                    if (i == 0)
                    {
                        // The first panel is shifted left a further 26 px. Its TargetWidth below
                        // adds MARGIN_FOR_BUTTONS for the left side.
                        folderPanels[i].TargetPosition = 0 + translationTotal - MARGIN_FOR_ARROWS;
                    }
                    else
                    {
                        currentWidth = currentWidth + widthsMin[i - 1];
                        folderPanels[i].TargetPosition = currentWidth + translationTotal;
                    }
                }

                for (int i = 0; i < folderPanels.Count(); i++)
                {
                    DoubleAnimation ax = new DoubleAnimation
                    {
                        Duration = t,
                        EasingFunction = easing,
                        To = folderPanels[i].TargetPosition
                    };
                    var lasttrans = (TranslateTransform)folderPanels[i].RenderTransform;
                    if (lasttrans.X == -1)
                    {
                        ax.From = ax.To;
                    }

                    Storyboard.SetTarget(ax, g[i]);
                    Storyboard.SetTargetProperty(ax, new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)"));
                    storyboard.Children.Add(ax);
                }
                for (int i = 0; i < folderPanels.Count(); i++)
                {
                    if (i == 0)
                    {
                        //This extra width adds the button margin counterpart for the left side
                        folderPanels[i].TargetWidth = widthsMin[i] + MARGIN_FOR_BUTTONS;
                    }
                    else if (i == folderPanels.Count() - 1)
                    {
                        // The last panel keeps its title width, unless translationTotal equals
                        // MARGIN_FOR_BUTTONS; in that case it stretches from its position to the
                        // usable width.
                        if (!translationTotal.Equals(MARGIN_FOR_BUTTONS))
                        {
                            folderPanels[i].TargetWidth = widthsMin[i];
                        }
                        else
                        {
                            folderPanels[i].TargetWidth = MAX_WIDTH - folderPanels[i].TargetPosition;
                        }
                    }
                    else
                    {
                        folderPanels[i].TargetWidth = widthsMin[i] + 1; //1 is to offset the right-side border
                    }
                }
                if (!resizeFast)
                {
                    for (int i = 0; i < folderPanels.Count(); i++)
                    {
                        DoubleAnimation ax = new DoubleAnimation
                        {
                            Duration = t,
                            EasingFunction = easing,
                            To = folderPanels[i].TargetWidth
                        };
                        Storyboard.SetTarget(ax, g[i]);
                        Storyboard.SetTargetProperty(ax, new PropertyPath("(FrameworkElement.Width)"));
                        storyboard.Children.Add(ax);
                    }
                }
                else
                {
                    // An instant resize sets widths here. Positions are applied by SetFinalSizes
                    // from TargetPosition.
                    for (int i = 0; i < folderPanels.Count(); i++)
                    {
                        folderPanels[i].Width = folderPanels[i].TargetWidth;
                    }
                }
            }

            // In ColumnPathMode the holder spans the usable width minus 2. Otherwise it spans the
            // total content width. It is never below 1.
            double currentPanelHolderWidth = 0;
            if (ColumnPathMode)
            {
                currentPanelHolderWidth = Math.Max(1, MAX_WIDTH - 2);
            }
            else
            {
                //the none path mode does not have an extra at the end
                currentPanelHolderWidth = Math.Max(1, startingTransformVal);
            }
            PanelHolder.SetFinalWidth(currentPanelHolderWidth);

            // The holder is scrolled so its right end meets the visible edge. This is 0 in the
            // fitted layout and positive in Finder mode.
            var newScroll = (startingTransformVal - MAX_WIDTH);
            
            PanelHolderScrollviewer.SetFinalScrollOffsetH(newScroll);
            if (resizeFast)
            {
                if (ColumnPathMode)
                {
                    PanelHolder.Width = currentPanelHolderWidth;
                    ScrollOffset = newScroll;
                }
                else
                {
                    PanelHolder.Width = currentPanelHolderWidth;
                    ScrollOffset = newScroll;
                }
            }
            else
            {
                DoubleAnimation width = new DoubleAnimation()
                {
                    From = PanelHolder.ActualWidth,
                    To = currentPanelHolderWidth,
                    EasingFunction = easing,
                    Duration = t
                };
                Storyboard.SetTarget(width, PanelHolder);
                Storyboard.SetTargetProperty(width, new PropertyPath(Canvas.WidthProperty));
                storyboard.Children.Add(width);

                // The ScrollViewer's HorizontalOffset cannot be animated, so the ScrollOffset
                // dependency property on this control is animated instead and forwards each value
                // to the ScrollViewer.
                DoubleAnimation xscroll = new DoubleAnimation()
                {
                    From = PanelHolderScrollviewer.HorizontalOffset,
                    To = newScroll,
                    EasingFunction = easing,
                    Duration = t
                };

                Storyboard.SetTarget(xscroll, this);
                Storyboard.SetTargetProperty(xscroll, new PropertyPath(ScrollOffsetProperty));
                storyboard.Children.Add(xscroll);
            }

            IsSinglePanelExpanded = false;

            if (resizeFast)
            {
                SetFinalSizes();
            }
            else
            {
                resizingState = ResizingState.Resizing;
                // SnapshotAndReplace starts from the values currently on screen. Setting Resizing
                // first blocks clicks and expansions until Completed runs SetFinalSizes.
                storyboard.Begin(this, HandoffBehavior.SnapshotAndReplace, true);
            }
            lastResizeReason = ResizeReasons.none;

            if (isVerticalLayout)
            {
                DriveInfoHolder.IsEnabled = false;
            }
            // A first panel that starts less than 128 px from the left leaves no usable room for
            // drive info.
            if (folderPanels.Count > 0 && folderPanels[0].TargetPosition < 128)
            {
                DriveInfoHolder.IsEnabled = false;
            }

        }
        /// <summary>
        /// Turns the target values into plain local values after an instant resize or at the end of
        /// an animation. ResetStoryboard must run first, or the held animation values would hide
        /// these assignments. Each panel gets a fresh TranslateTransform at its TargetPosition and
        /// its TargetWidth, and the pending hover delay is cancelled so it cannot expand a panel
        /// after the layout settles.
        /// </summary>
        private void SetFinalSizes()
        {
            ResetStoryboard();

            PanelHolder.Margin = PanelHolder.GetFinalMargin();
            PanelHolder.Width = PanelHolder.GetFinalWidth();
            ScrollOffset = PanelHolderScrollviewer.GetFinalScrollOffsetH(); //new scroll

            DriveInfoHolder.MinWidth = Math.Max(0, DriveInfoHolder.GetFinalMinWidth());

            //if the panel width is lower than threshold or breadcrumbs, disable clicking on it
            try
            {
                // Drive info is clickable only in horizontal layout, with at least 128 px of room,
                // and for a path that starts with neither "\" nor "%". Any exception here,
                // including from a null CurrentPath, leaves IsEnabled as it was.
                if (isVerticalLayout || DriveInfoHolder.MinWidth < 128)
                {
                    DriveInfoHolder.IsEnabled = false;
                }
                else if (CurrentPath.path.StartsWith(@"\") || CurrentPath.path.StartsWith("%"))
                {
                    DriveInfoHolder.IsEnabled = false;
                }
                else
                {
                    DriveInfoHolder.IsEnabled = true;
                }
            }
            catch { }

            if (folderPanels != null)
            {
                try
                {
                    foreach (var f in folderPanels)
                    {
                        TranslateTransform trans = new TranslateTransform();
                        trans.X = f.TargetPosition;
                        f.RenderTransform = trans;
                        f.Width = f.TargetWidth;
                        if (f.FilesScrollViewer != null)
                        {
                            var sv = f.FilesScrollViewer;
                            if (!f.TargetWidth.Equals(sv.Width))
                                sv.Width = f.TargetWidth;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Collects the mode, the widths and the column settings into one string for
                    // telemetry. It is sent only on the first failure; the user message is shown
                    // on every failure.
                    string info = "ColumnPathMode: " + ColumnPathMode.ToString() + Environment.NewLine;
                    info = info + "ActualWidth: " + ActualWidth.ToString() + Environment.NewLine;
                    foreach (var f in folderPanels)
                    {
                        info = info + "Target w: " + f.TargetWidth.ToString() + ", Actual w: " + f.ActualWidth.ToString() + Environment.NewLine;
                    }
                    info += $"ColumnsMainPanelWidthVertical {Settings.Default.ColumnsMainPanelWidthVertical}{Environment.NewLine}";
                    info += $"ColumnsMainPanelWidth {Settings.Default.ColumnsMainPanelWidth}{Environment.NewLine}";
                    info += $"ColumnsPanelWidth {Settings.Default.ColumnsPanelWidth}{Environment.NewLine}";
                    info += $"ColumnsPanelWidthSmall {Settings.Default.ColumnsPanelWidthSmall}{Environment.NewLine}";
                    info += $"ColumnsPanelWidthMinimum {Settings.Default.ColumnsPanelWidthMinimum}{Environment.NewLine}";

                    _columnResizeCrashedTimes++;
                    if (_columnResizeCrashedTimes == 1)
                    {
                        Telemetry.TrackException(ex);
                        Telemetry.TrackException(new Exception(info));
                    }
                    MyEventAggregator.LogError2("Columns measurement error. Please reset column sizes in Settings-Columns", "");
                }
            }

            if (resizeSingleTokenSource != null)
            {
                resizeSingleTokenSource.Cancel();
            }
            resizingState = ResizingState.Fit;
        }


        private void Storyboard_Completed(object sender, EventArgs e)
        {
            SetFinalSizes();
        }

        /// <summary>
        /// Leaving the whole control undoes a single-panel expansion with animation.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (IsSinglePanelExpanded)
            {
                ResizeAll(false);
            }
        }

        /// <summary>
        /// Adds an animation of DriveInfoHolder's MinWidth to the shared storyboard. A negative
        /// target is replaced by TotalWidth.
        /// </summary>
        private void AddDriveInfoToStoryboard(double TotalWidth, double width, Duration dur, EasingFunctionBase easing)
        {
            DoubleAnimation xWidth = new DoubleAnimation
            {
                To = width
            };
            if (xWidth.To < 0)
            {
                xWidth.To = TotalWidth;
            }
            xWidth.Duration = dur;
            xWidth.EasingFunction = easing;
            Storyboard.SetTarget(xWidth, DriveInfoHolder);
            Storyboard.SetTargetProperty(xWidth, new PropertyPath("(FrameworkElement.MinWidth)"));
            storyboard.Children.Add(xWidth);
        }

        /// <summary>
        /// A single click on a panel title navigates to that panel's folder. Later clicks of a
        /// multi-click are ignored.
        /// </summary>
        private void FolderPanelTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1) return;
            var tb = (TextBlock)sender;
            if (tb == null) return;
            var panelFrom = cHelper.FindAncestor<FilesListBox>(tb);
            if (panelFrom == null) return;
            string directory = panelFrom.pPath?.path;
            CurrentPath = new SharedPath(directory, false);
        }
        /// <summary>
        /// Handles clicks in a panel. Clicks are ignored during a resize and for the second click
        /// of a double-click that lands in another panel. A title click in the current panel opens
        /// the path editor. Ctrl and Shift clicks in other panels change the selection. A plain
        /// click in another panel opens the item or navigates to that panel's folder, and a click
        /// in the current panel opens items according to the single-click settings.
        /// </summary>
        public void Folders_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (resizingState == ResizingState.Resizing) return;

            var lbi = cHelper.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);

            var flb = sender as FilesListBox;
            if (flb == null) return;
            var f = folderPanels.IndexOf(flb);

            // The first click of the pair already navigated and may have replaced the panel under
            // the pointer, so the second click is swallowed.
            if ((DateTime.Now - LastFolderClickTime).TotalMilliseconds < System.Windows.Forms.SystemInformation.DoubleClickTime && f != LastFolderClickPane)
            {
                //double click error, second panel after single-click
                e.Handled = true;
                return;
            }

            if (!isVerticalLayout && flb.IsCurrent || isVerticalLayout && flb == folderPanels[folderPanels.Count - 1])
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    var tb = e.OriginalSource as TextBlock;
                    if (tb != null)
                    {
                        if (tb.Tag != null)
                        {
                            if (tb.Tag.ToString().Equals("Title"))
                            {
                                // Only a TextBlock tagged "Title" in the current panel, or in the
                                // last panel in the navigation pane, opens the path editor.
                                OCWinBase wm = (OCWinBase)Window.GetWindow(this);
                                WindowCommands.OpenEditPathPanelCommand.Execute(sender, wm);
                            }
                        }
                    }
                }
            }

            // Ctrl in the current panel is left to the panel itself. In an earlier files panel,
            // the click navigates to that panel's folder and asks it, after binding, to add the
            // clicked item to the selection.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                if (flb.IsCurrent)
                {
                    e.Handled = true;
                    return;
                }
                else if (flb.PanelContains == PanelContentTypes.FilesAndFolders)
                {
                    if (flb.pPath == null || string.IsNullOrWhiteSpace(flb.pPath.path))
                    {
                        try { Serilog.Log.Error("Could not set selection on " + flb.pPath?.path); } catch { }
                        return;
                    }
                    try
                    {
                        if (flb.pPath?.path != null)
                        {
                            var toggletarget = lbi?.Content as FileFolderData;
                            if(toggletarget != null)
                            {
                                var sp = new SharedPath(flb.pPath?.path, false);
                                sp.SelectedFile = toggletarget.FullPath;
                                sp.postBindAction = PostBindActions.AddToSelection;
                                CurrentPath = sp;
                            }
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        Telemetry.TrackException(ex);
                        MessageBox.Show("The path for this pane doesn't exist. Please report what did you just do so I can fix the issue: support@filemanager.example");
                    }
                }
            }
            // Shift in an earlier files panel navigates to that panel's folder with the range from
            // its current selection to the clicked item.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                if (flb.IsCurrent)
                {
                    return;
                }
                else if (flb.PanelContains == PanelContentTypes.FilesAndFolders)
                {
                    if (flb.pPath == null || string.IsNullOrWhiteSpace(flb.pPath.path))
                    {
                        return;
                    }

                    try
                    {
                        if (flb.pPath?.path != null)
                        {
                            var toggletarget = lbi?.Content as FileFolderData;
                            if (toggletarget != null)
                            {
                                var sp = new SharedPath(flb.pPath?.path, false);
                                sp.SelectedFiles = flb.GetSelectionRangeFromSelectionToItem(toggletarget);
                                CurrentPath = sp;
                            }
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        Telemetry.TrackException(ex);
                        MessageBox.Show("The path for this pane doesn't exist. Please report what did you just do so I can fix the issue: support@filemanager.example");
                    }
                }
            }

            // Click in a panel that is not current. A file is opened first when both single-click
            // settings are on, then its parent becomes CurrentPath with the file passed along. A
            // folder is opened, focusing its first item except in the navigation pane.
            if (!flb.IsCurrent)
            {
                if (lbi != null)
                {
                    FileFolderData lbid = lbi.Content as FileFolderData;
                    if (lbid != null && !lbid.IsFolder)
                    {
                        if (Settings.Default.SingleClickOpensFolder
                            && Settings.Default.SingleClickOpensFile)
                        {
                            OpenItem(lbi, e, PostBindActions.None);
                        }
                        CurrentPath = new SharedPath(lbid.ParentPath, lbid.FullPath, PostBindActions.FocusFirst);
                        return;
                    }
                    else
                    {
                        flb.ResetDrag();
                        if (isVerticalLayout)
                        {
                            OpenItem(lbi, e, PostBindActions.None);
                        }
                        else
                        {
                            OpenItem(lbi, e, PostBindActions.FocusFirst);
                        }
                    }
                }
                else
                {
                    // Clicks on empty areas, titles or borders, but not on the scrollbar, navigate
                    // back to this panel's folder when ColumnClickToOpen is on. In the drives
                    // panel they go to the root.
                    bool isClickOnScrollbar = cHelper.FindAncestor<ScrollBar>(e.OriginalSource as DependencyObject) != null;

                    if (e.OriginalSource is ScrollViewer || e.OriginalSource is Border || e.OriginalSource is TextBlock || e.OriginalSource is Run)
                    {
                        if (Settings.Default.ColumnClickToOpen && !isClickOnScrollbar)
                        {
                            if (flb.PanelContains == PanelContentTypes.FilesAndFolders || flb.PanelContains == PanelContentTypes.Shares)
                            {
                                if (flb.pPath == null || string.IsNullOrEmpty(flb.pPath.path))
                                {
                                    try { Serilog.Log.Error("Could not set selection on " + flb.pPath?.path); } catch { }
                                    return;
                                }
                                try
                                {
                                    // If building the path with the child from GetNextChild
                                    // throws, only the panel's own folder is used.
                                    var searchPath = cHelperFiles.GetNextChild(flb.pPath.path, CurrentPath.path);
                                    CurrentPath = new SharedPath(flb.pPath.path, searchPath, PostBindActions.FocusFirstInVertical);

                                }
                                catch
                                {
                                     //if final path is wrong, try parent path
                                    try
                                    {
                                        CurrentPath = new SharedPath(flb.pPath.path, false);
                                    }
                                    catch(Exception fex)
                                    {
                                        Telemetry.TrackException(new Exception("Current path "+ flb?.pPath?.path+" can't be set; " + fex.Message));
                                    } 
                                }
                            }
                            else if (flb.PanelContains == PanelContentTypes.Drives)
                            {
                                CurrentPath = new SharedPath(@"\", false);
                            }
                        }
                    }
                    e.Handled = true;

                }
                // Click time and panel index are recorded so the double-click filters above can
                // recognise the second click.
                LastFolderClickTime = DateTime.Now;
                LastFolderClickPane = f;
                return;
            }
            else
            {
                
                // In the current panel, single clicks follow the settings. Folders open when
                // SingleClickOpensFolder is on, files also need SingleClickOpensFile, and any
                // content that is not a FileFolderData, such as a drive, opens as well.
                if (Settings.Default.SingleClickOpensFolder 
                    && lbi?.Content != null)
                {
                    if (lbi.Content is FileFolderData ffd)
                    {
                        if (ffd.IsFolder)
                        {
                            OpenItem(lbi, e, PostBindActions.FocusFirst);
                            return;
                        }
                        else if (Settings.Default.SingleClickOpensFile)
                        {
                            OpenItem(lbi, e, PostBindActions.None);
                            return;
                        }
                    } else
                    {
                        OpenItem(lbi, e, PostBindActions.FocusFirst);
                    }
                    
                }
            }
        }

        private bool OpenFolderOrShare(FileFolderDataBase folderOrShare)
        {
            string tempPath = folderOrShare.FullPath; //use FullPath here for switching networking drives that may be set by drive letter but are on the same target

            CurrentPath = new SharedPath(tempPath, false);

            return true;
        }

        /// <summary>
        /// Fitted layout. Widths come from CalculateAllPanelWidths, and positions are running sums
        /// that start at the unused width under right alignment. For example, widths 150, 200 and
        /// 500 in a 1000-wide control give positions 150, 300 and 500 with right alignment, or 0,
        /// 150 and 350 with left alignment.
        /// </summary>
        private void CalculateAllPanelWidthsAndStartingPoints(double w, ref double[] widths, ref double[] positions)
        {
            int panelCount = widths.Count();
            widths = CalculateAllPanelWidths(panelCount, w);
            double totalPanelsWidth = 0; //total width of all panels
            for (int i = 0; i < panelCount; i++)
            {
                totalPanelsWidth = totalPanelsWidth + widths[i];
            }
            var leftOver = 0d;
            if (GetColumnsAlignment() == HorizontalAlignment.Right)
            {
                leftOver = w - totalPanelsWidth;
            }

            for (int i = 0; i < panelCount; i++)
            {
                positions[i] = leftOver;
                if (i < positions.Count())
                    leftOver = leftOver + widths[i];
            }
        }

        /// <summary>
        /// Finder mode
        /// </summary>
        private double CalculateAllPanelWidthsAndStartingPointsForFinderMode(double w, ref double[] widths, ref double[] positions)
        {
            // Every panel gets ColumnsPanelWidth and the last gets ColumnsMainPanelWidth, placed
            // left to right from 0 whatever the alignment. The returned total is used by ResizeAll
            // as the holder width and to compute the scroll offset.
            int panelCount = widths.Count();
            double totalPanelsWidth = 0; //total width of all panels
            for (int i = 0; i < panelCount; i++)
            {
                positions[i] = totalPanelsWidth;
                widths[i] = Settings.Default.ColumnsPanelWidth;
                totalPanelsWidth += widths[i];
            }

            widths[panelCount - 1] = Settings.Default.ColumnsMainPanelWidth;
            totalPanelsWidth += Settings.Default.ColumnsMainPanelWidth - Settings.Default.ColumnsPanelWidth;

            return totalPanelsWidth;
        }
        /// <summary>
        /// The navigation pane and the main view each have their own alignment setting.
        /// </summary>
        private HorizontalAlignment GetColumnsAlignment()
        {
            if (isVerticalLayout)
            {
                return Settings.Default.ColumnsAlignmentNavPane;
            }
            return Settings.Default.ColumnsAlignment;
        }

        private double[] CalculateAllPanelStartingPointsOLD(int count, double totalWidth)
        {
            var startingColPositions = new double[count];
            var colWidths = CalculateAllPanelWidths(count, totalWidth);
            double totalPanelsWidth = 0; //total width of all panels
            for (int i = 0; i < count; i++)
            {
                totalPanelsWidth = totalPanelsWidth + colWidths[i];
            }
            var leftOver = 0d;

            if (Settings.Default.ColumnsAlignment == HorizontalAlignment.Right)
            {
                leftOver = totalWidth - totalPanelsWidth;
            }

            for (int i = 0; i < count; i++)
            {

                startingColPositions[i] = leftOver;
                if (i < startingColPositions.Count())
                    leftOver = leftOver + colWidths[i];
            }
            return startingColPositions;
        }

        /// <summary>
        /// The last panel gets the main width, and the others share what remains in one of three
        /// regimes. If even minimum widths do not fit, the shrinking cases below apply. If small
        /// widths do not fit, panels from the left drop to minimum until the deficit is repaid.
        /// Otherwise all start at small and widen from the second-to-last backwards to
        /// ColumnsPanelWidth while extra space remains. For example, 4 panels in 1000 with main
        /// 500, small 100 and standard 200 give 100, 200, 200 and 500.
        /// </summary>
        private double[] CalculateAllPanelWidths(int count, double totalWidth, bool expandModeDrivesHovered = false)
        {
            var colWidths = new double[count];

            var pwId = Settings.Default.ColumnsPanelWidth;
            double pwMain;
            if (isVerticalLayout)
            {
                pwMain = Settings.Default.ColumnsMainPanelWidthVertical;
            }
            else
            {
                pwMain = Settings.Default.ColumnsMainPanelWidth;
            }
            var pwSmall = Settings.Default.ColumnsPanelWidthSmall;
            var pwTiny = Settings.Default.ColumnsPanelWidthMinimum;

            // When the main and standard widths together exceed the total, the main width shrinks
            // so that at least 160 is left. For example, a total of 600 with main 500 and standard
            // 200 gives main 440.
            if ((pwMain + pwId) > totalWidth)
            {
                pwMain = Math.Min(totalWidth - 160, pwMain);
            }

            if (count == 1)
            {
                // With only one panel, it takes the main width, capped at the total.
                colWidths[0] = Math.Min(totalWidth, pwMain);
                return colWidths;
            }

            colWidths[count - 1] = pwMain;
            //For all the others

            double remainW = totalWidth - pwMain - ((count - 1) * pwTiny);
            double remainW2 = totalWidth - pwMain - ((count - 1) * pwSmall);

            if (remainW < 0)
            {
                // With two panels, the first simply takes whatever the main panel leaves, even if
                // that is below the minimum width.
                if(count == 2)
                {
                    //skip the code below bc it will produce a brand new column. this happens when the window is small
                    colWidths[0] = totalWidth- pwMain;
                    return colWidths;
                }
                remainW = totalWidth - pwMain - pwTiny;
                double w;
                // The second-to-last panel keeps the minimum width, and the panels before it split
                // the rest evenly. If no more than 24 is left, they split 24 instead, and the
                // second-to-last takes the total minus main minus 24; for example, with 5 panels
                // each of the first three gets 8.
                if (remainW > 24)
                {
                    w = remainW / (count - 2);
                }
                else
                {
                    w = 24 / (count - 2);
                    pwTiny = totalWidth - pwMain - 24;
                }

                for (int i = 0; i < count - 2; i++)
                {
                    colWidths[i] = w;
                }
                colWidths[count - 2] = pwTiny;
            }
            else if (remainW2 < 0)
            {
                // Example: a total of 760, main 500, small 100 and minimum 40 for 4 panels gives
                // wL of -40. Panel 0 drops to 40, which repays 60 and leaves 20. Panel 1 gets 100,
                // and panel 2, the second-to-last, gets 100 + 20 = 120, which adds up to 760.
                double wL = totalWidth - pwMain - ((count - 1) * pwSmall);
                for (int i = 0; i < count - 1; i++)
                {
                    if (i == count - 2)
                    {
                        //set leftover
                        colWidths[i] = pwSmall + wL;
                        wL = 0;
                    }
                    else
                    {
                        if (wL < 0)
                        {
                            colWidths[i] = pwTiny;
                            wL = wL + (pwSmall - pwTiny);
                        }
                        else
                        {
                            colWidths[i] = pwSmall;
                        }
                    }
                }
            }
            else
            {

                for (int i = 0; i < count - 1; i++)
                {
                    colWidths[i] = pwSmall;
                }
                double wdiff = pwId - pwSmall;
                for (int i = count - 2; i >= 0 && remainW2 > 0; i--)
                {
                    if (remainW2 - wdiff >= 0)
                    {
                        remainW2 = remainW2 - wdiff;
                        colWidths[i] = pwId;
                    }
                    else
                    {
                        colWidths[i] = colWidths[i] + remainW2;
                        remainW2 = 0;
                        break;
                    }


                }


            }

            return colWidths;
        }

        /// <summary>
        /// The vertical scrollbar shows while a stylus is over the list and is hidden again when it
        /// leaves.
        /// </summary>
        private void FolderListBoxScrollViewer_StylusEnter(object sender, MouseEventArgs e)
        {
            ScrollViewer sv = (ScrollViewer)sender;
            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        private void FolderListBoxScrollViewer_StylusLeave(object sender, MouseEventArgs e)
        {
            ScrollViewer sv = (ScrollViewer)sender;
            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        /// <summary>
        /// The button's Tag string is handed to the window's EjectCommand; buttons without a string
        /// Tag do nothing.
        /// </summary>
        private void EjectDrive_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var tag = btn.Tag as string;
                if (tag != null)
                {
                    OCWinBase wm = (OCWinBase)Window.GetWindow(this);
                    WindowCommands.EjectCommand.Execute(tag, wm);
                }
            }
        }

        /// <summary>
        /// Any width change, such as the window being resized, ends an active state and lays the
        /// panels out again at once.
        /// </summary>
        private void PanelHolderScrollviewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.PreviousSize.Width != e.NewSize.Width)
            {
                resizingState = ResizingState.Fit;
                ResizeAll(true);
            }
        }

        private enum ResizingState
        {
            Resizing, Fit, OneExpanded, ExpandingOne
        }

        /// <summary>
        /// Panels have explicit heights, so they are refreshed whenever PanelHolder's height
        /// changes.
        /// </summary>
        internal void UpdateHeightOfPanels()
        {
            if (folderPanels != null)
            {
                for (int i = 0; i < folderPanels.Count(); i++)
                {
                    folderPanels[i].Height = PanelHolder.ActualHeight;
                }
            }
        }
        /// <summary>
        /// Shifts the popup left and up by the shadow thickness, converted to device pixels with
        /// the DPI scale, so the popup's visible edge rather than its shadow lines up with the
        /// target's top-left corner.
        /// </summary>
        private CustomPopupPlacement[] PopupFixLeftTopAligned(Size popupSize, Size targetSize, Point p)
        {
            Thickness pThickness = (Thickness)Application.Current.Resources["ShadowThickness"];
            var dpi = VisualTreeHelper.GetDpi(this);
            p.X = p.X - pThickness.Left * dpi.DpiScaleX;
            p.Y = p.Y - pThickness.Top * dpi.DpiScaleY;

            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }
        private void PathDropDownOpenBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Settings.Default.DiscoverTipPathEdit = Visibility.Collapsed;
            OpenEditPathPanel();
        }

        /// <summary>
        /// Opens the older path editor in a popup, or the newer one when UseNewPathEdit is set. The
        /// width is the control's width plus both shadows, at least 400. The height runs from the
        /// button down to the bottom of the window, at most 420. A missing CurrentPath is replaced
        /// by the root "\" before the editor is filled.
        /// </summary>
        public void OpenEditPathPanel()
        {
            if (Settings.Default.UseNewPathEdit)
            {
                OpenEditPathPanel2();
                return;
            }

            var popup = new Popup();
            popup.StaysOpen = false;
            popup.AllowsTransparency = true;
            popup.CustomPopupPlacementCallback += PopupFixLeftTopAligned;
            popup.Closed += PopupBlank_Closed;

            var w = Window.GetWindow(this);



            var relativeTarget = PathDropDownOpenBtn.TransformToAncestor(w).Transform(new Point(0, 0));

            Thickness pThickness = (Thickness)Application.Current.Resources["ShadowThickness"];
            double wd = this.ActualWidth + pThickness.Left * 2;
            if (wd < 400)
                wd = 400;

            double ht = w.ActualHeight - relativeTarget.Y - pThickness.Top;
            if (ht > 420)
                ht = 420;

            var p = new PathEditUserControl(popup);
            p.Width = wd;
            p.Height = ht;
            p.response += PathEditResponse;
            if (CurrentPath == null)
                CurrentPath = new SharedPath(@"\", false);
            p.SetPath(CurrentPath.path);

            popup.Child = p;

            popup.PlacementTarget = PathDropDownOpenBtn;
            popup.Placement = PlacementMode.Custom;
            try
            {
                popup.IsOpen = true;
                openCountOk++;
            }
            catch (Exception ex)
            {
                // The static counters track open failures. If the popup never opened, hardware
                // rendering is on or this is the second failure, the exception goes to
                // ShowMessageIfHardwareRenderingAndClose and focus is skipped. After more than 3
                // failures, resetting to -10 means 14 more failures are needed before the next
                // notice.
                openCountError++;
                if (!Settings.Default.UseHardwareRendering)
                {
                    Telemetry.TrackException(new Exception("Error opening path edit with error " + ex.Message + Environment.NewLine + "Hardware rendering is "+ Settings.Default.UseHardwareRendering+ Environment.NewLine + "Times opened before " + openCountOk));
                }
                if (openCountOk == 0)
                {
                    if (Settings.Default.UseHardwareRendering || openCountError > 1)
                    {
                        cHelper.ShowMessageIfHardwareRenderingAndClose(ex);
                        return;
                    }

                }
                if ( openCountError > 3)
                {
                    if (openCountOk > 0)
                    {
                        MessageBox.Show("Program fails to render this dropdown menu but it looks like it was able to open it before. Please report if you notice any pattern when this happens to support@filemanager.example so it can be fixed. Close program with Ctrl+Close and reopen.");
                    }
                    openCountError = -10;
                }
            }
            HelperUI.SetFocusToPopup(popup);
            p.SetFocusOnTextBox();
        }

        /// <summary>
        /// New path edit control using popups work in the background
        /// </summary>
        public void OpenEditPathPanel2()
        {
            // Same flow as OpenEditPathPanel, but it hosts PathEdit2, which also receives the
            // window. It shares the same static open counters.
            var popup = new Popup();
            popup.StaysOpen = false;
            popup.AllowsTransparency = true;
            popup.CustomPopupPlacementCallback += PopupFixLeftTopAligned;
            popup.Closed += PopupBlank_Closed;

            var w = Window.GetWindow(this);

            var relativeTarget = PathDropDownOpenBtn.TransformToAncestor(w).Transform(new Point(0, 0));

            Thickness pThickness = (Thickness)Application.Current.Resources["ShadowThickness"];
            double wd = this.ActualWidth + pThickness.Left * 2;
            if (wd < 400)
                wd = 400;

            double ht = w.ActualHeight - relativeTarget.Y - pThickness.Top;
            if (ht > 420)
                ht = 420;

            var p = new PathEdit2(popup, w);
            p.Width = wd;
            p.Height = ht;
            p.response += PathEditResponse;
            if (CurrentPath == null)
                CurrentPath = new SharedPath(@"\", false);
            p.SetPath(CurrentPath.path);

            popup.Child = p;

            popup.PlacementTarget = PathDropDownOpenBtn;
            popup.Placement = PlacementMode.Custom;
            try
            {
                popup.IsOpen = true;
                openCountOk++;
            }
            catch (Exception ex)
            {
                openCountError++;
                if (!Settings.Default.UseHardwareRendering)
                {
                    Telemetry.TrackException(new Exception("Error opening path edit with error " + ex.Message + Environment.NewLine + "Hardware rendering is " + Settings.Default.UseHardwareRendering + Environment.NewLine + "Times opened before " + openCountOk));
                }
                if (openCountOk == 0)
                {
                    if (Settings.Default.UseHardwareRendering || openCountError > 1)
                    {
                        cHelper.ShowMessageIfHardwareRenderingAndClose(ex);
                        return;
                    }

                }
                if (openCountError > 3)
                {
                    if (openCountOk > 0)
                    {
                        MessageBox.Show("Program fails to render this dropdown menu but it looks like it was able to open it before. Please report if you notice any pattern when this happens to support@filemanager.example so it can be fixed. Close program with Ctrl+Close and reopen.");
                    }
                    openCountError = -10;
                }
            }
            HelperUI.SetFocusToPopup(popup);
            p.SetFocusOnTextBox();
        }

        /// <summary>
        /// When the popup closes, the editor's response handler, the child and the popup's own
        /// handlers are detached, so neither the popup nor the editor keeps references to this
        /// control.
        /// </summary>
        private void PopupBlank_Closed(object sender, EventArgs e)
        {
            var p = (Popup)sender;
            var content = p.Child;
            if (content is PathEditUserControl p3)
            {
                p3.response -= PathEditResponse;
            }
            else if (content is PathEdit2 p2)
            {
                p2.response -= PathEditResponse;
            }
            p.Child = null;
            p.Closed -= PopupBlank_Closed;
            p.CustomPopupPlacementCallback -= PopupFixLeftTopAligned;
        }


        /// <summary>
        /// Any path returned by either editor becomes CurrentPath, with its first item focused
        /// after binding.
        /// </summary>
        private void PathEditResponse(bool result, SharedPath sharedPath)
        {
            sharedPath.postBindAction = PostBindActions.FocusFirst;
            CurrentPath = sharedPath;
        }

        public void UpdateTheme()
        {
            if (folderPanels == null) return;
            foreach (var f in folderPanels)
            {
                f.UpdateTheme();
            }
        }

        public void ReloadFileViews()
        {
            foreach (var flb in folderPanels)
            {
                flb.ReloadFileView();
            }
        }

        /// <summary>
        /// If the last panel does not show CurrentPath, the whole path is rebuilt instantly through
        /// OpenPath. Otherwise each panel's PathCheckedState is reset to Unknown before it reloads,
        /// so the path is checked again, and then the layout is applied instantly. In
        /// ColumnPathMode only the resize happens.
        /// </summary>
        public void RefreshPanels()
        {
            try
            {
                if (folderPanels != null && folderPanels.Count >0)
                {
                    if (CurrentPath?.path != folderPanels[folderPanels.Count - 1].pPath?.path)
                    {
                        OpenPath(true);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }

            if (folderPanels != null)
            {
                if (!ColumnPathMode)
                {
                    try
                    {
                        for (int i = 0; i < folderPanels.Count; i++)
                        {
                            if (folderPanels[i].pPath != null)
                            {
                                folderPanels[i].pPath.PathCheckedState = PathCheckedStates.Unknown;
                            }
                            folderPanels[i].OpenPath();
                        }
                    }
                    catch { }
                }
                ResizeAll(true);
            }
        }
        public double ScrollOffset
        {
            get { return (double)GetValue(ScrollOffsetProperty); }
            set
            { SetValue(ScrollOffsetProperty, value); }
        }

        public static readonly DependencyProperty ScrollOffsetProperty =
            DependencyProperty.Register("ScrollOffset",
                typeof(double),
                typeof(ColumnsUserControl),
                new PropertyMetadata(OnScrollOffsetChanged));

        private static void OnScrollOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ucolumns = d as ColumnsUserControl;
            if (ucolumns != null)
            {
                ucolumns.PanelHolderScrollviewer.ScrollToHorizontalOffset(ucolumns.ScrollOffset);
            }
        }

        private void PanelHolderScrollviewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            //Fixes the issue with the text box getting focus and scrolling to the text box  
            e.Handled = true;
        }

        /// <summary>
        /// True gives the fitted layout. False switches the horizontal layout to Finder mode, with
        /// fixed widths and scrolling. Every change calls ResizeAll with animation, and F8 toggles
        /// it unless custom shortcuts are enabled.
        /// </summary>
        public bool FitColumns
        {
            get { return (bool)GetValue(FitColumnsProperty); }
            set { SetValue(FitColumnsProperty, value); }
        }

        public static readonly DependencyProperty FitColumnsProperty =
            DependencyProperty.Register("FitColumns",
                typeof(bool),
                typeof(ColumnsUserControl),
                new PropertyMetadata(OnFitColumnsChanged));

        private static void OnFitColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (ColumnsUserControl)d;
            column.ResizeAll();
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.F8)
            {
                if (!Settings.Default.UseCustomShortcuts)
                {
                    FitColumns = !FitColumns;
                }
            }
        }


        /// <summary>
        /// Static, so they are shared by all instances and by both path editors.
        /// </summary>
        private static int openCountError = 0;
        private static int openCountOk = 0;

        private void PanelHolder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.PreviousSize.Height != e.NewSize.Height)
            {
                UpdateHeightOfPanels();
            }
        }

        #region DeleteFilesCommand
        private RelayCommand deleteFilesCommand;
        /// <summary>
        /// Created on first access and always executable; it forwards to the current panel, if
        /// there is one.
        /// </summary>
        public ICommand DeleteFilesCommand
        {
            get
            {
                if (deleteFilesCommand == null)
                {
                    deleteFilesCommand = new RelayCommand(param => DeleteFilesCommand_Execute(param), param => DeleteFilesCommand_CanExecute);
                }
                return deleteFilesCommand;
            }
        }

        public bool DeleteFilesCommand_CanExecute
        {
            get
            {
                return true;
            }
        }

        private void DeleteFilesCommand_Execute(object param)
        {
            CurrentFilesListBox?.DeleteFilesCommand.Execute(param);
        }
        #endregion DeleteFilesCommand

        #region ExpandSingleColumnCommand
        private RelayCommand expandSingleColumnCommand;
        /// <summary>
        /// The parameter is the panel to widen. forceExpand bypasses the settings gates and the
        /// delay. A parameter that is not a panel in folderPanels makes ExpandSingleColumn return
        /// without change.
        /// </summary>
        public ICommand ExpandSingleColumnCommand
        {
            get
            {
                if (expandSingleColumnCommand == null)
                {
                    expandSingleColumnCommand = new RelayCommand(param => ExpandSingleColumnCommand_Execute(param), param => ExpandSingleColumnCommand_CanExecute);
                }
                return expandSingleColumnCommand;
            }
        }

        public bool ExpandSingleColumnCommand_CanExecute
        {
            get
            {
                return true;
            }
        }

        private void ExpandSingleColumnCommand_Execute(object param)
        {
            ExpandSingleColumn(param, false, true);
        }

        #endregion ExpandSingleColumnCommand

        /// <summary>
        /// In ColumnPathMode, a click anywhere on the control opens the path editor through the
        /// window command.
        /// </summary>
        private void CUC_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ColumnPathMode)
            {
                OCWinBase wm = (OCWinBase)Window.GetWindow(this);
                WindowCommands.OpenEditPathPanelCommand.Execute(sender, wm);
            }
        }
    }
}
