/*
 * Hosts a browser view whose grid stacks tabs, a collapsible columns row and a files area, with a
 * preview column at the side that can also collapse. Two dependency properties, ColumnPathMode and
 * IsPreviewExpanded, drive the layout. Their change callbacks resize the columns row or the
 * preview column, animating only once the control is loaded, and write the new state back into the
 * shared LayoutProperties. Splitter drags decide from the dropped size whether to keep it as the
 * desired size or to flip the matching mode. The constructor must store layoutProperties before
 * assigning either property, because the setters and callbacks read it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Melratra.Views
{
    /// <summary>
    /// Interaction logic for LayoutClassic.xaml
    /// </summary>
    public partial class LayoutClassic : UserControl, IBrowserView
    {
        internal BrowserVM browserVM;
        /// <summary>
        /// Shared layout state from the caller. It is read for the desired sizes and updated
        /// whenever path mode, the preview state or a splitter size changes.
        /// </summary>
        LayoutProperties layoutProperties;

        /// <summary>
        /// A columns-splitter drop taller than this is saved as the desired height. A drop at or
        /// below it collapses the row to path mode.
        /// </summary>
        double COLUMNS_HEIGHT_MIN_EXPANDED = 160;
        /// <summary>
        /// Replaced in the constructor and in UpdateColumnPathMode by the FilesPanelTitleHeight
        /// application resource.
        /// </summary>
        double COLUMNS_HEIGHT_COLLAPSED = -1;
        /// <summary>
        /// Threshold for preview-splitter drags, and the fixed width the preview column shrinks to
        /// when collapsed.
        /// </summary>
        double PREVIEW_WIDTH_MIN_EXPANDED = 220;
        double PREVIEW_WIDTH_COLLAPSED = 8;


        public LayoutClassic(string _windowName, LayoutProperties _layoutProperties)
        {
            this.InitializeComponent();

            this.layoutProperties = _layoutProperties;

            this.COLUMNS_HEIGHT_COLLAPSED = (double)Application.Current.Resources["FilesPanelTitleHeight"];
            // The collapsed height also becomes row 1's MinHeight, so the splitter cannot drag the
            // columns row below the title strip.
            this.BrowserGrid.RowDefinitions[1].MinHeight = this.COLUMNS_HEIGHT_COLLAPSED;


            // The DP callback fires only when the value differs from the default false. The
            // explicit call below applies the row height without animation in both cases.
            this.ColumnPathMode = layoutProperties.IsPathMode;
            this.UpdateColumnPathMode(false);

            // If the stored value is true, the callback sizes the preview. If it is false, nothing
            // fires, so the explicit call collapses the column.
            this.IsPreviewExpanded = layoutProperties.IsPreviewExpandedInHorizontalLayout;
            if (!IsPreviewExpanded)
                UpdatePreviewColumn(true);

            this.tabs.windowName = _windowName;

            this.browserVM = new BrowserVM();
            this.DataContext = browserVM;

            this.columns.isVerticalLayout = true;
        }

        public BrowserVM GetBrowserVM()
        {
            return this.browserVM;
        }

        #region Context menu events

        private void Main_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            JamShellContextMenu.Static_OpenContextMenu(e.OriginalSource);
        }

        #endregion

        #region Sizing

        /// <summary>
        /// Also called with null arguments once a row animation completes, so neither argument is
        /// read. It pins the grid height to the control's current height.
        /// </summary>
        private void BrowserUC_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double ALL_HEIGHT = this.ActualHeight;

            this.BrowserGrid.Height = this.ActualHeight;
            double TABS_HEIGHT = this.BrowserGrid.RowDefinitions[0].ActualHeight;
            double COLUMNS_HEIGHT_DESIRED = this.layoutProperties.DesiredColumnsHeight;

            double COLUMNS_HEIGHT = this.BrowserGrid.RowDefinitions[2].ActualHeight;
            double COLUMNS_HEIGHT_MIN = this.BrowserGrid.RowDefinitions[1].MinHeight;

            if (this.ColumnPathMode)
                COLUMNS_HEIGHT_DESIRED = COLUMNS_HEIGHT_MIN;

            double FILES_HEIGHT_MIN = this.BrowserGrid.RowDefinitions[2].MinHeight;
            double FILES_HEIGHT = COLUMNS_HEIGHT;

            FILES_HEIGHT = ALL_HEIGHT - TABS_HEIGHT - COLUMNS_HEIGHT_DESIRED;

            FILES_HEIGHT = Math.Max(FILES_HEIGHT, FILES_HEIGHT_MIN);
        }

        #endregion

        #region Column mode

        /// <summary>
        /// Set this value to true to collapse columns and swich to path mode
        /// </summary>
        public bool ColumnPathMode
        {
            get { return (bool)GetValue(ColumnPathModeProperty); }
            set
            {
                SetValue(ColumnPathModeProperty, value);
                // Only this CLR setter mirrors the value into IsPathMode. A binding or direct
                // SetValue still runs the callback but leaves IsPathMode unchanged.
                layoutProperties.IsPathMode = value;
            }
        }
        public static readonly DependencyProperty ColumnPathModeProperty =
            DependencyProperty.Register("ColumnPathMode", typeof(bool), typeof(LayoutClassic),
            new PropertyMetadata(OnColumnPathModeChanged));
        private static void OnColumnPathModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            LayoutClassic actualControl = (LayoutClassic)o;
            // IsLoaded is false during construction, so the initial value snaps into place and
            // later changes animate.
            actualControl.UpdateColumnPathMode(actualControl.IsLoaded);
        }

        /// <summary>
        /// Manually overrides the current size of the columns row
        /// </summary>
        /// <param name="animate"></param>
        public void UpdateColumnPathMode(bool animate)
        {
            // Path mode shrinks row 1 to the title-strip height. Otherwise row 1 returns to
            // DesiredColumnsHeight. The columns control then receives the same mode so its content
            // matches.
            if (this.ColumnPathMode)
            {
                // The resource is re-read on every call, and the result is kept as the row's
                // MinHeight.
                this.COLUMNS_HEIGHT_COLLAPSED = (double)Application.Current.Resources["FilesPanelTitleHeight"];
                this.BrowserGrid.RowDefinitions[1].MinHeight = this.COLUMNS_HEIGHT_COLLAPSED;
                this.SetRowSize(this.BrowserGrid.RowDefinitions[1], this.COLUMNS_HEIGHT_COLLAPSED, animate);
            }
            else
            {
                this.SetRowSize(this.BrowserGrid.RowDefinitions[1], this.layoutProperties.DesiredColumnsHeight, animate);
            }

            this.columns.ColumnPathMode = this.ColumnPathMode;
        }

        private void ColumnsToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Stores Collapsed in the DiscoverTipColumns setting before toggling.
            Properties.Settings.Default.DiscoverTipColumns = Visibility.Collapsed;
            ToggleColumnsMode();
        }

        /// <summary>
        /// Toggles between full view or path mode
        /// </summary>
        public void ToggleColumnsMode()
        {
            this.ColumnPathMode = !this.ColumnPathMode;
        }

        /// <summary>
        /// Without animate, the height is set at once. Otherwise a storyboard eases Height from the
        /// current height to h. On completion the animation is removed and h is written as a local
        /// value, because a HoldEnd animation would keep overriding later Height assignments.
        /// </summary>
        internal void SetRowSize(RowDefinition row, double h, bool animate)
        {
            if (!animate)
            {
                row.Height = new GridLength(h, GridUnitType.Pixel);
                return;
            }

            Storyboard storyboard = new Storyboard();
            SineEase ease = new SineEase();
            ease.EasingMode = EasingMode.EaseInOut;
            GridLengthAnimation gridAnimation = new GridLengthAnimation();
            double from = Math.Max(24, row.ActualHeight); // In case the row is collapsed to 0 height, animation will not start
            gridAnimation.From = new GridLength(from, GridUnitType.Pixel);
            gridAnimation.To = new GridLength(h, GridUnitType.Pixel);
            // Twice the configured duration; for example, AnimationDuration 150 gives 300 ms. With
            // animations disabled it drops to zero, but the Completed handler still runs.
            TimeSpan duration = TimeSpan.FromMilliseconds(Properties.Settings.Default.AnimationDuration * 2);
            if (!Properties.Settings.Default.EnableAnimations) duration = TimeSpan.FromMilliseconds(0);
            gridAnimation.Duration = duration;
            Storyboard.SetTarget(gridAnimation, row);
            Storyboard.SetTargetProperty(gridAnimation, new PropertyPath(RowDefinition.HeightProperty));
            storyboard.Children.Add(gridAnimation);
            storyboard.FillBehavior = FillBehavior.HoldEnd;

            storyboard.Completed += (object a, EventArgs b) =>
            {
                row.BeginAnimation(RowDefinition.HeightProperty, null);
                row.Height = new GridLength(h, GridUnitType.Pixel);
                // Re-runs the sizing pass after the row has its final height.
                this.BrowserUC_SizeChanged(null, null);
                IsAnimationInProgress = false;
            };

            IsAnimationInProgress = true;
            storyboard.Begin();
        }

        /// <summary>
        /// True from storyboard start until its Completed handler runs. Only SetRowSize writes it.
        /// </summary>
        public bool IsAnimationInProgress
        {
            get { return (bool)GetValue(IsAnimationInProgressProperty); }
            set { SetValue(IsAnimationInProgressProperty, value); }
        }
        public static readonly DependencyProperty IsAnimationInProgressProperty =
            DependencyProperty.Register("IsAnimationInProgress", typeof(bool), typeof(LayoutClassic), new PropertyMetadata(false));

        /// <summary>
        /// Taller than the threshold, the height is saved to settings and layoutProperties, fixed
        /// on ColumnsHolder, and path mode is cleared. Otherwise, in path mode the row animates
        /// back to the collapsed height, and in full mode switching to path mode lets the callback
        /// animate the collapse. With the threshold at 160, a drop at 300 keeps 300 and a drop at
        /// 120 collapses.
        /// </summary>
        private void GridSplitterColumns_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this.columns.ActualHeight > COLUMNS_HEIGHT_MIN_EXPANDED)
            {
                Melratra.Properties.Settings.Default.ColumnsHeight = this.columns.ActualHeight;
                this.layoutProperties.DesiredColumnsHeight = this.columns.ActualHeight;
                this.ColumnsHolder.Height = new GridLength(layoutProperties.DesiredColumnsHeight, GridUnitType.Pixel);
                this.ColumnPathMode = false;
            }
            else if (this.ColumnPathMode)
            {
                this.UpdateColumnPathMode(true);
            }
            else
            {
                this.ColumnPathMode = true;
            }
        }

        private void GridSplitterColumns_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Mid-drag, only the columns control leaves path mode once the threshold is crossed.
            // ColumnPathMode itself is settled in DragCompleted.
            if (this.columns.ActualHeight > COLUMNS_HEIGHT_MIN_EXPANDED)
            {
                this.columns.ColumnPathMode = false;
            }
        }

        #endregion

        #region Preview Pane

        public void UpdateMainPanelForFileChanges()
        {
            this.columnsSingle.CurrentFilesListBox.FSWBufferFlush();
        }

        #endregion

        #region Preview Pane

        public bool IsPreviewExpanded
        {
            get { return (bool)GetValue(IsPreviewExpandedProperty); }
            set { SetValue(IsPreviewExpandedProperty, value); }
        }
        public static readonly DependencyProperty IsPreviewExpandedProperty =
            DependencyProperty.Register("IsPreviewExpanded", typeof(bool), typeof(LayoutClassic),
            new PropertyMetadata(OnIsPreviewExpandedChanged));
        private static void OnIsPreviewExpandedChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            LayoutClassic actualControl = (LayoutClassic)o;
            // Animates only once loaded. UpdatePreviewColumn applies the width and records the
            // state.
            actualControl.UpdatePreviewColumn(actualControl.IsLoaded);
        }

        #endregion

        #region Preview

        private void previewGridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the double-click does not propagate further. It toggles the
            // preview.
            e.Handled = true;
            IsPreviewExpanded = !IsPreviewExpanded;
        }

        private void previewGridSplitter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only buttons tagged ArrowRight (collapse) or ArrowLeft (expand) react. Any other tag
            // returns before the layout pass.
            Button b = e.OriginalSource as Button;
            if (b != null && b.Tag != null)
            {
                if (b.Tag.ToString() == "ArrowRight")
                {
                    IsPreviewExpanded = false;
                }
                else if (b.Tag.ToString() == "ArrowLeft")
                {
                    IsPreviewExpanded = true;
                }
                else return;
                // Forces an immediate layout pass. Any exception from it is swallowed.
                try
                {
                    this.UpdateLayout();
                }
                catch { }
            }
        }

        private void previewGridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // A preview dragged wider than 220 px expands at once. If it was collapsed, the
            // callback resets it to DesiredPreviewWidth.
            if (this.PreviewHolder.ActualWidth > PREVIEW_WIDTH_MIN_EXPANDED) IsPreviewExpanded = true;
        }

        private void previewGridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Same rule as the columns splitter: a wide drop is saved as DesiredPreviewWidth, a
            // narrow drop while collapsed re-applies the collapsed width, and a narrow drop while
            // expanded collapses.
            if (this.PreviewHolder.ActualWidth > PREVIEW_WIDTH_MIN_EXPANDED)
            {
                Melratra.Properties.Settings.Default.PreviewWidth = this.PreviewHolder.ActualWidth;
                this.layoutProperties.DesiredPreviewWidth = this.PreviewHolder.ActualWidth;
                this.PreviewHolder.Width = new GridLength(layoutProperties.DesiredPreviewWidth, GridUnitType.Pixel);
                IsPreviewExpanded = true;
            }
            else if (!IsPreviewExpanded)
            {
                this.UpdatePreviewColumn(true);
            }
            else
            {
                IsPreviewExpanded = false;
            }
        }

        /// <summary>
        /// The animate flag does not change the result. Collapsing sets MinWidth and Width to 8 px;
        /// expanding restores DesiredPreviewWidth and leaves MinWidth at 8. The state is stored in
        /// IsPreviewExpandedInHorizontalLayout, which the horizontal layout also reads and writes.
        /// </summary>
        internal void UpdatePreviewColumn(bool animate)
        {
            if (!IsPreviewExpanded)
            {
                this.PREVIEW_WIDTH_COLLAPSED = 8;
                this.PreviewHolder.MinWidth = PREVIEW_WIDTH_COLLAPSED;
                this.PreviewHolder.Width = new GridLength(PREVIEW_WIDTH_COLLAPSED, GridUnitType.Pixel);
            }
            else
            {
                this.PreviewHolder.Width = new GridLength(layoutProperties.DesiredPreviewWidth, GridUnitType.Pixel);
            }
            layoutProperties.IsPreviewExpandedInHorizontalLayout = IsPreviewExpanded;
        }
        private void detailsGridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Stores the details row height, never below 20 px.
            Melratra.Properties.Settings.Default.FileDetailsHeight = Math.Max(20, DetailsRowDefinition.ActualHeight);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Sums the fixed horizontal space: 300 for the tree view and separator, the preview's
        /// actual width when expanded or 8 when collapsed, and 8 for the right margin. For example,
        /// an expanded 250 px preview gives 558.
        /// </summary>
        internal double GetAllowedSize()
        {
            double fixedSize = 300; //File TreeView + Separator

            if (IsPreviewExpanded) fixedSize += this.PreviewHolder.ActualWidth;
            else fixedSize += PREVIEW_WIDTH_COLLAPSED;
            fixedSize += 8; //Main margin Right

            return fixedSize;
        }

        #endregion

        #region Tabs and Cleaning up

        /// <summary>
        /// Each named child that exists is cleaned and then removed from the name scope. A null
        /// child is skipped.
        /// </summary>
        internal void CleanAll()
        {
            if (this.tabs != null)
            {
                this.tabs.CleanAll();
                this.UnregisterName("tabs");
            }

            if (this.columns != null)
            {
                columns.CleanAll();
                this.UnregisterName("columns");
            }

            if (this.columnsSingle != null)
            {
                this.columnsSingle.CleanAll();
                this.UnregisterName("columnsSingle");
            }
        }

        internal void SaveTabs()
        {
            this.tabs.SaveTabs();
        }

        #endregion

        #region IBrowserView

        public void FocusMainContentPane()
        {
            // The null-conditional calls make this a no-op when columnsSingle or its list box is
            // missing. Focus goes to the list first, then keyboard focus moves to its first item.
            this.columnsSingle?.CurrentFilesListBox?.Focus();
            this.columnsSingle?.CurrentFilesListBox?.KeyboardFocusFirstItem(false);
        }

        #endregion
    }
}
