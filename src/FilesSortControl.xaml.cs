/*
 * Lays out sort buttons, their labels and the view-switch buttons on a Canvas so they line up with
 * the columns of the current FileViewDesign. UpdateAll reads each text block's position and width
 * from the design and places the matching sort group, hiding any group whose block is null, not
 * rendered, or at X -1. It runs on every render while the control is not Hidden, and whenever
 * FileViewDesignSource is replaced. Assigning Sorting drives UpdateSortingArrows, which checks the
 * radio option for the current field and direction. The eight sort options share one group name
 * picked at random in the constructor, so checking one unchecks the others.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Interop;
using Vanara.PInvoke;
using Vanara.Windows.Shell;
using Melratra.Views;

namespace Melratra;

/// <summary>
/// Custom control to offer options to sort files and switch to different FileView designs.
/// </summary>
public partial class FilesSortControl : UserControl
{
    /// <summary>
    /// DependencyProperty that specifies where the source FileViewDesign that contains FileView designs are the control's files are positioned.
    /// </summary>
    public static readonly DependencyProperty FileViewDesignSourceProperty =
        DependencyProperty.Register("FileViewDesignSource", typeof(FileViewDesign), typeof(FilesSortControl), new FrameworkPropertyMetadata(OnFileViewDesignSourceChanged));

    /// <summary>
    /// Specifies the FileViewDesign that contains FileView designs are the control's files are positioned.
    /// </summary>
    public FileViewDesign FileViewDesignSource
    {
        get => (FileViewDesign)GetValue(FileViewDesignSourceProperty);
        set => SetValue(FileViewDesignSourceProperty, value);
    }

    /// <summary>
    /// Re-runs the whole layout when a different design is assigned; the cast assumes the owner is
    /// a FilesSortControl.
    /// </summary>
    private static void OnFileViewDesignSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as FilesSortControl;
        control.UpdateAll();
    }

    /// <summary>
    /// DependencyProperty that specifies the Sorting that contains which Sorting is currently set.
    /// </summary>
    public static readonly DependencyProperty SortingProperty =
        DependencyProperty.Register("Sorting", typeof(SortingData), typeof(FilesSortControl), new PropertyMetadata(OnSortingChangedCallback));

    /// <summary>
    /// Specifies the Sorting that contains which Sorting is currently set.
    /// </summary>
    public SortingData Sorting
    {
        get => (SortingData)GetValue(SortingProperty);
        set => SetValue(SortingProperty, value);
    }

    /// <summary>
    /// Fires only when a different value is assigned to Sorting, not when fields of the existing
    /// SortingData change, so callers must assign again to refresh the arrows.
    /// </summary>
    private static void OnSortingChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as FilesSortControl;
        control.UpdateSortingArrows();
    }

    /// <summary>
    /// Specified whether this control is showing sorting- and viewing-options for all different kinds of contents, or only for the FileView.
    /// </summary>
    public PanelContentTypes PanelContentTypes
    {
        get => (PanelContentTypes)GetValue(PanelContentTypesProperty);
        set => SetValue(PanelContentTypesProperty, value);
    }

    /// <summary>
    /// Defines PanelContentTypes dependency-property.
    /// </summary>
    public static readonly DependencyProperty PanelContentTypesProperty =
        DependencyProperty.Register("PanelContentTypes", typeof(PanelContentTypes), typeof(FilesSortControl), new PropertyMetadata(PanelContentTypes.FilesAndFolders));

    /// <summary>
    /// Defines OffsetInFront dependency-property.
    /// </summary>
    public static readonly DependencyProperty OffsetInFrontProperty =
        DependencyProperty.Register("OffsetInFront", typeof(double), typeof(FilesSortControl), new PropertyMetadata(0D));

    /// <summary>
    /// Specifies where the FileView starts and therefore where the FilesSortControl must he positioned right at the start.
    /// </summary>
    public double OffsetInFront
    {
        get => (double)GetValue(OffsetInFrontProperty);
        set => SetValue(OffsetInFrontProperty, value);
    }

    /// <summary>
    /// Set only by EnableDesignMode; when true, UpdateAll shows GroupFileViews regardless of
    /// settings or column widths.
    /// </summary>
    private bool _designMode = false;

    /// <summary>
    /// Constructor.
    /// </summary>
    public FilesSortControl()
    {
        InitializeComponent();
        // Must follow InitializeComponent, because the SortOpt radio buttons it assigns are
        // created there.
        CreateRandomGroupNameForSortOptions();
    }

    /// <summary>
    /// Event occurs when control needs to be redrawn.
    /// </summary>
    /// <param name="drawingContext">DrawingContext.</param>
    protected override void OnRender(DrawingContext drawingContext)
    {
        // Returning before base.OnRender skips both drawing and the relayout while the control is
        // Hidden.
        if (Visibility == Visibility.Hidden) // avoid constant calling UpdateAll(), even when View is hidden
        {
            return;
        }

        base.OnRender(drawingContext);

        // Running the layout at render time means the labels' ActualWidth values used for
        // centering are already measured.
        UpdateAll();
    }

    /// <summary>
    /// Updates the sorting, label and the design selection arrows etc. 
    /// </summary>
    public void UpdateAll()
    {
        if (FileViewDesignSource == null)
        {
            return;
        }

        // A width of zero means the control has not been laid out yet, so positions would be
        // meaningless.
        if (ActualWidth == 0)
        {
            return;
        }

        if (FileViewDesignSource == null || !FileViewDesignSource.isInitalized)
        {
            return;
        }

        // Sort buttons are treated as 32 wide; a label is centered on a button by shifting it left
        // by half its excess width. Example: label width 80 gives left - 24, so the label spans
        // left-24 to left+56 and its center is left+16, the button's center.
        const double labelHeight = 32;

        double left = 0;
        // Offset is the leftmost x the name and date groups may take: OffsetInFront, plus 28 when
        // the keep-folders-on-top toggle is shown.
        double offset = OffsetInFront;

        if (PanelContentTypes == PanelContentTypes.SearchResults) {
            // The thumbnail-grid view button is collapsed for search results and is never made
            // visible again by this method.
            ViewThumbs.Visibility = Visibility.Collapsed;
        }

        var keepFoldersOnTopOffset = Properties.Settings.Default.ShowKeepFoldersOnTopToggle ? 28 : 0;
        offset += keepFoldersOnTopOffset;

        // SortByName
        if (FileViewDesignSource.TextRenderBlockName != null && FileViewDesignSource.TextRenderBlockName.ShouldRender && FileViewDesignSource.TextRenderBlockName.Position.X != -1)
        {
            const double edit_arrow_down_default_x_offset = 0;

            // Example: OffsetInFront 40 with the toggle shown gives offset 68; a name block at X
            // 50 is then pushed to 68.
            left = Math.Max(offset, FileViewDesignSource.TextRenderBlockName.Position.X);

            Canvas.SetLeft(SortGroupName, left + edit_arrow_down_default_x_offset);
            SortGroupName.Visibility = Visibility.Visible;

            // Places the toggle 24 px before the right edge of the name column, widened by the
            // metadata column when the name may extend over it. Example: X 50, width 200, no
            // extension gives 226.
            Canvas.SetLeft(ExpandNameToggle, FileViewDesignSource.TextRenderBlockName.Position.X + FileViewDesignSource.TextRenderBlockName.Width + (FileViewDesignSource.canNameBeExtendedOverMeta ? FileViewDesignSource.TextRenderBlockMetadata.Width : 0) - 24);

            SortGroupNameLabel.Visibility = Visibility.Visible;
            Canvas.SetLeft(SortGroupNameLabel, left - (SortGroupNameLabel.ActualWidth - labelHeight) / 2);

            // When offset is 0 this is 0, so the width test below passes for any name width larger
            // than minus its padding.
            double maxOffsetForViewToolbar = offset == 0 ? 0 : OffsetInFront + keepFoldersOnTopOffset + labelHeight + GroupFileViews.ActualWidth;
            Canvas.SetLeft(GroupFileViews, left + 28);

            // The && binds tighter than ||, so design mode alone shows the toolbar; otherwise the
            // setting must be on and at least one of the width, grid, extendable-name or "Search"
            // conditions must hold.
            if (_designMode || Properties.Settings.Default.ShowFilesViewToolbar && (maxOffsetForViewToolbar < FileViewDesignSource.TextRenderBlockName.Width + FileViewDesignSource.TextRenderBlockName.Padding || FileViewDesignSource.FileViewType == FileViewTypes.Grid || FileViewDesignSource.canNameBeExtendedOverMeta || FileViewDesignSource.ViewName.Equals("Search")))
            {
                GroupFileViews.Visibility = Visibility.Visible;
            }
            else
            {
                GroupFileViews.Visibility = Visibility.Hidden;
            }
        }
        else
        {
            SortGroupName.Visibility = Visibility.Hidden;
            SortGroupNameLabel.Visibility = Visibility.Hidden;
        }

        if (Properties.Settings.Default.ShowKeepFoldersOnTopToggle)
        {
            // Puts the toggle 23 px left of offset, or at the name block's padded start if that
            // lies further right. Example: offset 68 gives 45; a name block at X 80 with padding 4
            // moves it to 76.
            left = FileViewDesignSource.TextRenderBlockName == null ? offset - 23 : Math.Max(offset - 23, FileViewDesignSource.TextRenderBlockName.Position.X - FileViewDesignSource.TextRenderBlockName.Padding);
            Canvas.SetLeft(SortFoldersToggle, left);

            SortFoldersToggle.Visibility = Visibility.Visible;
        }

        // SortByDate
        if (FileViewDesignSource.TextRenderBlockDateTime != null && FileViewDesignSource.TextRenderBlockDateTime.ShouldRender && FileViewDesignSource.TextRenderBlockDateTime.Position.X != -1)
        {
            // Same clamping as the name group: the date buttons never start left of offset.
            left = Math.Max(offset, FileViewDesignSource.TextRenderBlockDateTime.Position.X);

            Canvas.SetLeft(SortGroupDate, left);
            SortGroupDate.Visibility = Visibility.Visible;

            SortGroupDateLabel.Visibility = Visibility.Visible;
            Canvas.SetLeft(SortGroupDateLabel, left - (SortGroupDateLabel.ActualWidth - labelHeight) / 2);
        }
        else
        {
            SortGroupDate.Visibility = Visibility.Hidden;
            SortGroupDateLabel.Visibility = Visibility.Hidden;
        }

        // SortBySize
        if (FileViewDesignSource.TextRenderBlockSize != null && FileViewDesignSource.TextRenderBlockSize.ShouldRender && FileViewDesignSource.TextRenderBlockSize.Position.X != -1)
        {
            // Right-aligns the size buttons to the column's right edge minus one button width.
            // Example: X 300, width 100 gives 368.
            left = FileViewDesignSource.TextRenderBlockSize.Position.X + FileViewDesignSource.TextRenderBlockSize.Width - labelHeight * 1;

            Canvas.SetLeft(SortGroupSize, left);
            SortGroupSize.Visibility = Visibility.Visible;

            SortGroupSizeLabel.Visibility = Visibility.Visible;
            Canvas.SetLeft(SortGroupSizeLabel, left - (SortGroupSizeLabel.ActualWidth - labelHeight) / 2);
        }
        else
        {
            SortGroupSize.Visibility = Visibility.Hidden;
            SortGroupSizeLabel.Visibility = Visibility.Hidden;
        }

        // SortByType
        if (FileViewDesignSource.TextRenderBlockExtension != null && FileViewDesignSource.TextRenderBlockExtension.ShouldRender && FileViewDesignSource.TextRenderBlockExtension.Position.X != -1)
        {
            // Unlike name and date, the type group is clamped to a fixed minimum of 84 px rather
            // than to offset.
            left = Math.Max(84, FileViewDesignSource.TextRenderBlockExtension.Position.X);

            Canvas.SetLeft(SortGroupType, left);
            SortGroupType.Visibility = Visibility.Visible;

            SortGroupTypeLabel.Visibility = Visibility.Visible;
            Canvas.SetLeft(SortGroupTypeLabel, left - (SortGroupTypeLabel.ActualWidth - labelHeight) / 2);
        }
        else
        {
            SortGroupType.Visibility = Visibility.Hidden;
            SortGroupTypeLabel.Visibility = Visibility.Hidden;
        }

        // Update View icons
        switch (FileViewDesignSource.ViewName)
        {
            case "Default":
                ViewDefault.IsChecked = true;
                break;
            case "Thumbs+Details":
                ViewThumbsDetails.IsChecked = true;
                break;
            case "Adaptive":
                ViewAdaptive.IsChecked = true;
                break;
            case "Thumbnail Grid":
                ViewThumbs.IsChecked = true;
                break;
            default:
                ViewDefault.IsChecked = false;
                ViewThumbsDetails.IsChecked = false;
                ViewAdaptive.IsChecked = false;
                ViewThumbs.IsChecked = false;
                break;
        }
    }

    private void CreateRandomGroupNameForSortOptions()
    {
        Random r = new Random();
        // Random.Next excludes the upper bound, so the group name is a number from 0 to 999998;
        // separate instances normally get different groups, keeping their options independent.
        var groupName = r.Next(0, 999999).ToString();

        SortOptType1.GroupName = groupName;
        SortOptName1.GroupName = groupName;
        SortOptDate1.GroupName = groupName;
        SortOptSize1.GroupName = groupName;

        SortOptType2.GroupName = groupName;
        SortOptName2.GroupName = groupName;
        SortOptDate2.GroupName = groupName;
        SortOptSize2.GroupName = groupName;
    }

    /// <summary>
    /// Checks the first matching field and direction and relies on the shared group name to uncheck
    /// the previously checked option; any combination not listed unchecks all eight.
    /// </summary>
    internal void UpdateSortingArrows()
    {
        if (Sorting == null) {
            return;
        }

        if (Sorting.By == FilesSorting.FileName && Sorting.Dir == System.ComponentModel.ListSortDirection.Ascending) {
            SortOptName1.IsChecked = true;
        } else if (Sorting.By == FilesSorting.FileName && Sorting.Dir == System.ComponentModel.ListSortDirection.Descending) {
            SortOptName2.IsChecked = true;
        } else if (Sorting.By == FilesSorting.FileDate && Sorting.Dir == System.ComponentModel.ListSortDirection.Ascending) {
            SortOptDate1.IsChecked = true;
        } else if (Sorting.By == FilesSorting.FileDate && Sorting.Dir == System.ComponentModel.ListSortDirection.Descending) {
            SortOptDate2.IsChecked = true;
        } else if (Sorting.By == FilesSorting.FileType && Sorting.Dir == System.ComponentModel.ListSortDirection.Ascending) {
            SortOptType1.IsChecked = true;
        } else if (Sorting.By == FilesSorting.FileType && Sorting.Dir == System.ComponentModel.ListSortDirection.Descending) {
            SortOptType2.IsChecked = true;
        } else if (Sorting.By == FilesSorting.FileSize && Sorting.Dir == System.ComponentModel.ListSortDirection.Ascending) {
            SortOptSize1.IsChecked = true;
        } else if (Sorting.By == FilesSorting.FileSize && Sorting.Dir == System.ComponentModel.ListSortDirection.Descending) {
            SortOptSize2.IsChecked = true;
        } else {
            UncheckAllArrows();
        }
    }

    private void UncheckAllArrows()
    {
        SortOptName1.IsChecked = false;
        SortOptName2.IsChecked = false;
        SortOptDate1.IsChecked = false;
        SortOptDate2.IsChecked = false;
        SortOptType1.IsChecked = false;
        SortOptType2.IsChecked = false;
        SortOptSize1.IsChecked = false;
        SortOptSize2.IsChecked = false;
    }

    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
    }

    /// <summary>
    /// Only sets the flag; the toolbar becomes visible at the next UpdateAll, such as the next
    /// render.
    /// </summary>
    internal void EnableDesignMode()
    {
        _designMode = true;
    }
}
