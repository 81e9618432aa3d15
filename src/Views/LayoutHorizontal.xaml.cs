/*
 * Hosts a browser view with tabs and a files area beside a collapsible preview column.
 * IsPreviewExpanded drives the preview: its change callback sets the width from layoutProperties
 * or collapses it to 8 px, then records the state. Splitter drags, double-clicks and the arrow
 * buttons all go through that property. Every resize recomputes the preview width from the
 * control's width. layoutProperties must be set in the constructor before IsPreviewExpanded,
 * because the callback reads it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Melratra.Views
{
    /// <summary>
    /// Interaction logic for LayoutHorizontal.xaml
    /// </summary>
    public partial class LayoutHorizontal : UserControl, IBrowserView
    {
        internal BrowserVM browserVM;
        /// <summary>
        /// Shared layout state from the caller. It supplies DesiredPreviewWidth and receives the
        /// preview state and dragged widths.
        /// </summary>
        LayoutProperties layoutProperties;

        /// <summary>
        /// A preview-splitter drop wider than this is saved as the desired width. The collapsed
        /// width is 8 px.
        /// </summary>
        double PREVIEW_WIDTH_MIN_EXPANDED = 220;
        double PREVIEW_WIDTH_COLLAPSED = 8;


        public LayoutHorizontal(string _windowName, LayoutProperties _layoutProperties)
        {
            this.InitializeComponent();
            this.layoutProperties = _layoutProperties;

            this.tabs.windowName = _windowName;

            // Setting true fires the callback, since the default is false. Setting false fires
            // nothing, so the explicit call collapses the column.
            this.IsPreviewExpanded = layoutProperties.IsPreviewExpandedInHorizontalLayout;
            if (!IsPreviewExpanded)
                UpdatePreviewColumn(true);

            this.browserVM = new BrowserVM();
            this.DataContext = browserVM;
        }

        public void FocusMainContentPane()
        {
            // Only moves keyboard focus to the first item. A missing columns control or list box
            // makes this a no-op.
            this.columns?.CurrentFilesListBox?.KeyboardFocusFirstItem(false);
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
        /// Pins the grid width to the control's width and re-derives the preview width. The other
        /// side gets the total minus the preview target (the desired width when expanded, 8 when
        /// collapsed), floored at column 0's MinWidth. The preview gets the rest, floored at its
        /// own MinWidth. For a total of 1000 and desired width 300: with column 0's minimum at 200,
        /// the other side is 700 and the preview 300; with that minimum at 900, the preview gets
        /// 100, raised to MinWidth if that is larger.
        /// </summary>
        private void BrowserUC_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double COLUMNS_WIDTH = 0; //ColumnHolder
            double ALL_WIDTH = this.ActualWidth;

            this.BrowserGrid.Width = this.ActualWidth;
            double TABS_WIDTH = BrowserGrid.ColumnDefinitions[0].ActualWidth;
            double TABS_WIDTH_MIN = BrowserGrid.ColumnDefinitions[0].MinWidth;

            double COLUMNS_HEIGHT = IsPreviewExpanded ? layoutProperties.DesiredPreviewWidth : PREVIEW_WIDTH_COLLAPSED;

            double COLUMNS_HEIGHT_MIN = 0;
            double FILES_WIDTH = this.PreviewHolder.ActualWidth;
            double FILES_WIDTH_MIN = this.PreviewHolder.MinWidth;

            double FILES_HEIGHT = 0;
            double FILES_HEIGHT_MIN = 0;

            FILES_WIDTH = ALL_WIDTH - COLUMNS_HEIGHT;
            FILES_WIDTH = Math.Max(FILES_WIDTH, TABS_WIDTH_MIN);

            FILES_WIDTH = ALL_WIDTH - FILES_WIDTH;
            FILES_WIDTH = Math.Max(FILES_WIDTH, FILES_WIDTH_MIN);
            this.PreviewHolder.Width = new GridLength(FILES_WIDTH, GridUnitType.Pixel);
        }

        #endregion

        #region Preview

        private void previewGridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // A preview dragged wider than 220 px expands at once. If it was collapsed, the
            // callback resets it to DesiredPreviewWidth.
            if (this.PreviewHolder.ActualWidth > PREVIEW_WIDTH_MIN_EXPANDED) IsPreviewExpanded = true;
        }

        private void previewGridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // A wide drop is saved to settings and as DesiredPreviewWidth. A narrow drop while
            // collapsed re-applies the collapsed width, and a narrow drop while expanded
            // collapses.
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

        public bool IsPreviewExpanded
        {
            get { return (bool)GetValue(IsPreviewExpandedProperty); }
            set { SetValue(IsPreviewExpandedProperty, value); }
        }
        public static readonly DependencyProperty IsPreviewExpandedProperty =
            DependencyProperty.Register("IsPreviewExpanded", typeof(bool), typeof(LayoutHorizontal),
            new PropertyMetadata(OnIsPreviewExpandedChanged));
        private static void OnIsPreviewExpandedChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            LayoutHorizontal actualControl = (LayoutHorizontal)o;
            // Animates only once loaded. During construction IsLoaded is false.
            actualControl.UpdatePreviewColumn(actualControl.IsLoaded);
        }

        /// <summary>
        /// The animate flag does not change the result. Collapsing sets MinWidth and Width to 8 px;
        /// expanding restores DesiredPreviewWidth and leaves MinWidth at 8. The state is stored in
        /// IsPreviewExpandedInHorizontalLayout.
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

        public double MarginRight
        {
            get { return (double)GetValue(MarginRightProperty); }
            set { SetValue(MarginRightProperty, value); }
        }
        public static readonly DependencyProperty MarginRightProperty =
            DependencyProperty.Register("MarginRight", typeof(double), typeof(LayoutHorizontal), new PropertyMetadata(0.0));

        #endregion

        #region Tabs and Cleaning up

        private void BrowserUC_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each named child that exists is cleaned and removed from the name scope. A null child is
        /// skipped.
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
        }

        internal void SaveTabs()
        {
            this.tabs.SaveTabs();
        }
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
            // returns before the layout pass. Exceptions from the forced layout pass are
            // swallowed.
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
                try
                {
                    this.UpdateLayout();
                }
                catch { }
            }
        }
        private void detailsGridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Stores the details row height, never below 20 px.
            Melratra.Properties.Settings.Default.FileDetailsHeight = Math.Max(20, DetailsRowDefinition.ActualHeight);
        }

        #endregion


    }
}
