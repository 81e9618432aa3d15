using Alphaleonis.Win32.Filesystem;
using Melratra.Helpers;
using Melratra.V4;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Melratra.Views
{
    public partial class LayoutVertical : UserControl, IBrowserView
    {
        LayoutProperties layoutProperties = null;
        internal BrowserVM browserVM = null;

        /// <summary>
        /// Builds the pane from saved layout state. The path mode setter and UpdatePreviewRow write
        /// changes back to layoutProperties.
        /// </summary>
        public LayoutVertical(string _windowName, LayoutProperties _layoutProperties)
        {
            // This must run first, because every later step reads or writes named elements created
            // by it.
            InitializeComponent();

            // layout properties
            this.layoutProperties = _layoutProperties;

            // update heights of elements depending on the actual menus used until this point in this app session
            COLUMNS_HEIGHT_COLLAPSED = (double)System.Windows.Application.Current.Resources["FilesPanelTitleHeight"];
            // The collapsed heights are read before any row is sized, because both path mode and a
            // collapsed preview size their rows to them. Until then they hold -1.
            this.BrowserGrid.RowDefinitions[1].MinHeight = COLUMNS_HEIGHT_COLLAPSED;
            PREVIEW_HEIGHT_COLLAPSED = (double)System.Windows.Application.Current.Resources["PreviewPanelMinHeight"];
            this.BrowserGrid.RowDefinitions[3].MinHeight = PREVIEW_HEIGHT_COLLAPSED;


            // set column path mode and update it's view
            ColumnPathMode = layoutProperties.IsPathMode;
            // ColumnPathMode defaults to false, so restoring false raises no change callback. This
            // call sizes the columns row in either case.
            UpdateColumnPathMode(false);

            // set the state
            IsPreviewExpanded = layoutProperties.IsPreviewExpandedInVerticalLayout;
            // A restored false leaves the property at its default and fires no callback, so the
            // collapsed row is applied here. A restored true has already resized the row through
            // the change callback.
            if (!IsPreviewExpanded)
            {
                UpdatePreviewRow(true);
            }

           
            // set window name for things are special for each tab
            this.tabs.windowName = _windowName;

            // set our VM
            this.browserVM = new BrowserVM();
            this.DataContext = this.browserVM;

            columns.isVerticalLayout = true;
        }

        public BrowserVM GetBrowserVM()
        {
            return this.browserVM;
        }

        /// <summary>
        /// this is needed when closing dual tabs, so current pane's tabs remain still
        /// </summary>
        public void SetIsSecondaryPanelWithIdentedTabs(bool b)
        {
            // A 168 px right padding keeps this pane's tabs in place. Passing false restores zero
            // padding.
            if (b)
            {
                this.tabs.Padding = new Thickness(0, 0, 168, 0);
            }
            else
            {
                this.tabs.Padding = new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Opens shell context menu with different context for files, folders and general click
        /// </summary>
        private void Main_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource rather than sender, so the element actually clicked inside the pane
            // selects the menu, not this control.
            JamShellContextMenu.Static_OpenContextMenu(e.OriginalSource);
        }

        /// <summary>
        /// Top and bottom panel row size
        /// </summary>

        private void BrowserUC_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the preview row is set here. It gets what tabs, columns and a non-negative
            // folders row leave over. Example: 800 total, 30 tabs, 200 columns and 150 preview
            // desired give folders 420 and preview 150. At 300 total, folders drop to 0 and
            // preview gets 70, or its minimum if that is larger.
            double totalGrid = this.ActualHeight;
            BrowserGrid.Height = this.ActualHeight;


            double tabsHolder = BrowserGrid.RowDefinitions[0].ActualHeight;
            double columnsHolderDesired = layoutProperties.DesiredColumnsHeight;

            double previewHolderDesired = (IsPreviewExpanded) ? layoutProperties.DesiredPreviewHeight : PREVIEW_HEIGHT_COLLAPSED;

            double columnsHolderMin = BrowserGrid.RowDefinitions[1].MinHeight;
            // In path mode the columns row counts only as its collapsed minimum, whatever the
            // saved desired height.
            if (ColumnPathMode)
            {
                columnsHolderDesired = columnsHolderMin;
            }
            double foldersHolderMin = BrowserGrid.RowDefinitions[2].MinHeight; //0
            double previewHolderMin = BrowserGrid.RowDefinitions[3].MinHeight;

            double currentFolders = totalGrid - tabsHolder - columnsHolderDesired - previewHolderDesired;
            currentFolders = Math.Max(currentFolders, foldersHolderMin); // we try to at least have a minimum folders height

            // everything that remains after tabs, columns and folders is preview's, but not below its minimum
            double currentPreview = totalGrid - tabsHolder - columnsHolderDesired - currentFolders;
            currentPreview = Math.Max(currentPreview, previewHolderMin);

            BrowserGrid.RowDefinitions[3].Height = new GridLength(currentPreview, GridUnitType.Pixel);
        }

        public bool ColumnPathMode // set by LayoutProperties on tab settings restore and also changed by user
        {
            get { return (bool)GetValue(ColumnPathModeProperty); }
            // Only this CLR setter writes back to layoutProperties. Setting the dependency
            // property through a binding or SetValue skips the write.
            set
            {
                this.SetValue(ColumnPathModeProperty, value);
                layoutProperties.IsPathMode = value;
            }
        }
        public static readonly DependencyProperty ColumnPathModeProperty =
            DependencyProperty.Register("ColumnPathMode", typeof(bool), typeof(LayoutVertical),
                new PropertyMetadata(new PropertyChangedCallback(OnColumnPathModeChanged)));
        private static void OnColumnPathModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            LayoutVertical ctl = (LayoutVertical)o;
            // Resizes instantly before the control is loaded and animates afterwards.
            ctl.UpdateColumnPathMode(ctl.IsLoaded);
        }
        public void UpdateColumnPathMode(bool animate)
        {
            if (ColumnPathMode)
            {
                // Re-read every time, since the title height resource may differ from the one read
                // at construction. MinHeight keeps the row from being dragged below the title.
                COLUMNS_HEIGHT_COLLAPSED = (double)System.Windows.Application.Current.Resources["FilesPanelTitleHeight"];
                this.BrowserGrid.RowDefinitions[1].MinHeight = COLUMNS_HEIGHT_COLLAPSED;
                SetRowSize(this.BrowserGrid.RowDefinitions[1], COLUMNS_HEIGHT_COLLAPSED, animate);
            }
            else
            {
                // MinHeight keeps the collapsed value when expanding, so the row can still be
                // shrunk down to the title height.
                SetRowSize(this.BrowserGrid.RowDefinitions[1], layoutProperties.DesiredColumnsHeight, animate);
            }
            columns.ColumnPathMode = ColumnPathMode;
        }
      
        private void ColumnsToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // once used!
            Melratra.Properties.Settings.Default.DiscoverTipColumns = System.Windows.Visibility.Collapsed;

            ToggleColumnsMode();
        }

        public void ToggleColumnsMode()
        {
            // Goes through the setter, so the new mode is saved to layoutProperties and also
            // applied by the change callback.
            ColumnPathMode = !ColumnPathMode;
        }

        internal void SetRowSize(RowDefinition row, double h, bool animate)
        {
            // Without animation the height is applied at once, and IsAnimationInProgress is left
            // untouched.
            if (!animate)
            {
                row.Height = new GridLength(h, GridUnitType.Pixel);
                return;
            }

            Storyboard storyboard = new Storyboard();
            SineEase ease = new SineEase();
            ease.EasingMode = EasingMode.EaseInOut;

            GridLengthAnimation animation = new GridLengthAnimation();

            var heightFrom = row.ActualHeight;
            // Starts from at least 24 px, so expanding a collapsed row is visible from the first
            // frame.
            if (row.ActualHeight < 24) // because columns can't suddenly be very small Path mode heigght and expand - needs a smooth way!
            {
                heightFrom = 24;
            }

            animation.From = new GridLength(heightFrom, GridUnitType.Pixel);
            animation.To = new GridLength(h, GridUnitType.Pixel);
            // 300ms actually feels too slow, it's choppy; 200ms is a sweet spot
            var ts = TimeSpan.FromMilliseconds(Melratra.Properties.Settings.Default.AnimationDuration * 2);
            // The duration is twice the AnimationDuration setting in ms, so 100 gives 200 ms. With
            // animations off it is zero, but Completed still runs, so the final height and layout
            // pass are applied the same way.
            if (!Melratra.Properties.Settings.Default.EnableAnimations) 
            {
                ts = TimeSpan.FromMilliseconds(0);
            }
            animation.Duration = ts;

            Storyboard.SetTarget(animation, row);
            Storyboard.SetTargetProperty(animation, new PropertyPath(RowDefinition.HeightProperty));
            storyboard.Children.Add(animation);
            storyboard.FillBehavior = FillBehavior.HoldEnd;

            storyboard.Completed += (sender, e) =>
            {
                // setting actual value
                row.BeginAnimation(RowDefinition.HeightProperty, null);
                row.Height = new GridLength(h, GridUnitType.Pixel);
                // Recomputes the preview row now that the animated row has its final height. The
                // handler never reads its arguments, so nulls are fine.
                BrowserUC_SizeChanged(null, null);

                // we are done with animation
                IsAnimationInProgress = false; // observer is alerted to hide thumbs holder while animating in
            };

            // start

            IsAnimationInProgress = true; // observer is alerted to hide thumbs holder so they don't try to load
            // Raised before Begin so observers hide thumbnail holders for the whole animation. It
            // is cleared only in Completed.
            storyboard.Begin();
        }

        /// <summary>
        /// Drag thresholds: a columns row left at 160 px or less falls back to path mode, and a
        /// preview row at 64 px or less collapses.
        /// </summary>
        private readonly double COLUMNS_HEIGHT_MIN_EXPANDED = 160;
        private double COLUMNS_HEIGHT_COLLAPSED = -1; // set in constructor
        private readonly double PREVIEW_HEIGHT_MIN_EXPANDED = 64;
        private double PREVIEW_HEIGHT_COLLAPSED = -1; // set in constructor

        private void GridSplitterColumns_DragCompleted(object sender, DragCompletedEventArgs e)
        {


            // saving
            if (columns.ActualHeight > COLUMNS_HEIGHT_MIN_EXPANDED)
            {
                // Saved as the app-wide default and in this tab's layout, then pinned as a pixel
                // height.
                Melratra.Properties.Settings.Default.ColumnsHeight = columns.ActualHeight;

                layoutProperties.DesiredColumnsHeight = columns.ActualHeight;
                this.ColumnsHolder.Height = new GridLength(layoutProperties.DesiredColumnsHeight, GridUnitType.Pixel);
                ColumnPathMode = false;
            }
            else
            {
                // switch mode, if is already in switched mode, it forces it to stay!
                if (ColumnPathMode)
                {
                    // Already in path mode, so assigning true would raise no callback. The row is
                    // resized directly so it snaps back from the drag.
                    UpdateColumnPathMode(true);
                }
                else
                {
                    ColumnPathMode = true;
                }
            }
        }
        private void GridSplitterColumns_DragDelta(object sender, DragDeltaEventArgs e)
        {

            if (columns.ActualHeight > COLUMNS_HEIGHT_MIN_EXPANDED)
            {
                // During the drag only the inner control leaves path mode. The pane's own mode
                // changes when the drag completes.
                columns.ColumnPathMode = false;
            }
        }

        private void GridSplitterPreview_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // If user drags up a little, it can be confused for the Down Arrow, also if draging fast, can go under event
            if (PreviewHolder.ActualHeight > PREVIEW_HEIGHT_MIN_EXPANDED)
            {
                Melratra.Properties.Settings.Default.PreviewHeight = PreviewHolder.ActualHeight;

                layoutProperties.DesiredPreviewHeight = PreviewHolder.ActualHeight;
                this.PreviewHolder.Height = new GridLength(layoutProperties.DesiredPreviewHeight, GridUnitType.Pixel);
                IsPreviewExpanded = true;
            }
            else
            {
                // switch mode, if is already in switched mode, it forces it to stay!
                if(!IsPreviewExpanded)
                {
                    // Already collapsed, so assigning false would change nothing. The row is
                    // animated back to the collapsed height directly.
                    UpdatePreviewRow(true);
                } else
                {
                    IsPreviewExpanded = false;
                }
            }
        }

        public void UpdateMainPanelForFileChanges()
        {
            columnsSingle.CurrentFilesListBox.FSWBufferFlush();
        }
        public bool IsPreviewExpanded
        {
            get { return (bool)GetValue(IsPreviewExpandedProperty); }
            set { this.SetValue(IsPreviewExpandedProperty, value); }
        }
        public static readonly DependencyProperty IsPreviewExpandedProperty =
            DependencyProperty.Register("IsPreviewExpanded", typeof(bool), typeof(LayoutVertical),
                new PropertyMetadata(new PropertyChangedCallback(OnIsPreviewExpandedChanged)));
        private static void OnIsPreviewExpandedChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            LayoutVertical ctl = (LayoutVertical)o;
            ctl.UpdatePreviewRow(ctl.IsLoaded);
        }
        internal void UpdatePreviewRow(bool animate)
        {
            if (!IsPreviewExpanded)
            {
                PREVIEW_HEIGHT_COLLAPSED = (double)System.Windows.Application.Current.Resources["PreviewPanelMinHeight"];
                this.BrowserGrid.RowDefinitions[3].MinHeight = PREVIEW_HEIGHT_COLLAPSED;
                SetRowSize(this.BrowserGrid.RowDefinitions[3], PREVIEW_HEIGHT_COLLAPSED, animate);
            }
            else
            {
                SetRowSize(this.BrowserGrid.RowDefinitions[3], layoutProperties.DesiredPreviewHeight, animate);
            }
            // Unlike path mode, the preview state is saved here, so every path that resizes the
            // preview row records it.
            layoutProperties.IsPreviewExpandedInVerticalLayout = IsPreviewExpanded;
        }

        private void GridSplitterPreview_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps the double click from reaching parent handlers.
            e.Handled = true;
            IsPreviewExpanded = !IsPreviewExpanded;
        }

        private void GridSplitterPreview_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Button b = e.OriginalSource as Button;

            // intentionally used buttons to open preview
            if (b != null && b.Tag != null)
            {
                // Tags are compared as strings. A button with any other tag changes nothing but
                // still forces a layout pass.
                if (b.Tag.ToString() == "ArrowDown")
                {
                    this.IsPreviewExpanded = false;
                }
                else if (b.Tag.ToString() == "ArrowUp")
                {
                    this.IsPreviewExpanded = true;
                }

                try
                {
                    // Any exception from the forced layout pass is ignored, so the click itself
                    // never fails.
                    this.UpdateLayout();
                }
                catch { }
            }
        }

        private void BrowserUC_Unloaded(object sender, RoutedEventArgs e) // from actual App close
        {
 
        }

        // explicitly called
        internal void CleanAll() // from tab close - allow gc to take care of memory
        {
            // Each child is cleaned and its name removed from this name scope, so the scope no
            // longer keeps it reachable. The fields stay set, so a second call would unregister
            // names already removed, which throws.
            if(null != tabs)
            {
                tabs.CleanAll();
                this.UnregisterName("tabs");
            }
           
            if (null != columns)
            {
                columns.CleanAll();
                this.UnregisterName("columns");
            }
           
            if (null != columnsSingle)
            {
                columnsSingle.CleanAll();
                this.UnregisterName("columnsSingle");
            }
        }

        internal void SaveTabs() // from app close
        {
            tabs.SaveTabs();
        }


        public void FocusMainContentPane()
        {
            // needs to poll first, else can crash on fluent context menu click!

            columnsSingle?.CurrentFilesListBox?.Focus();
            // The list takes focus first, then its first item gets keyboard focus. The
            // null-conditional access covers a list that does not exist yet.
            columnsSingle?.CurrentFilesListBox?.KeyboardFocusFirstItem(false);
        }

        /// <summary>
        /// This is set prior to actual columns pane animation and unset item on callback after animation is done. This is required to prevent breaking the icon pipeline with thumb holders being recreated as the container updates - cause they are too large and are below visibible area
        /// </summary>
        public bool IsAnimationInProgress
        {
            get { return (bool)GetValue(IsAnimationInProgressProperty); }
            set { SetValue(IsAnimationInProgressProperty, value); }
        }
        public static readonly DependencyProperty IsAnimationInProgressProperty =
            DependencyProperty.Register("IsAnimationInProgress", typeof(bool), typeof(LayoutVertical),
                new PropertyMetadata(false));

        private void detailsGridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The stored width never drops below 20.
            Melratra.Properties.Settings.Default.FileDetailsWidth = Math.Max(20, DetailsScrollviewer.ActualWidth);
        }
    }

}
