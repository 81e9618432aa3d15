/*
 * Shows one browser pane's contents as a WPF list. Setting pPath either reapplies selection for
 * the same folder, or clears the list and relists through OpenPath, which picks the folder,
 * recycle bin, recent-changes, share, distro or drive-root lister. Background results are added on
 * the dispatcher under FLock, and most are discarded when the _listIteration stamp captured at
 * their start no longer matches, since ClearAll increments it for each listing. After a folder
 * listing, OnFinally restores selection or scroll position and restarts the watcher, whose queued
 * events FSWBufferFlush applies through the LogFile* methods. The rest covers input, filtering,
 * zoom, view persistence and popups.
 */
using Alphaleonis.Win32.Filesystem;

using Melratra.Properties;

using Serilog;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ListSortDirection = System.ComponentModel.ListSortDirection;

namespace Melratra
{
  /// <summary>
  /// Declares the ResizeGrip template part that OnApplyTemplate looks up by this same name; a
  /// template without it leaves PanelResizingThumb null.
  /// </summary>
  [TemplatePart(Name = "PanelResizingThumb", Type = typeof(ResizeGrip))]
  public class FilesListBox : FilesListBoxBase
  {
    #region Props and bindings

    /// <summary>
    /// Collects items that watcher events added after the listing: LogFileCreated adds to it,
    /// LogFileDeleted removes from it, and ClearAll and UnloadEverything empty it.
    /// </summary>
    protected readonly RangeObservableCollection<FileFolderDataBase> _changedFilesCol = new();
    public RangeObservableCollection<FileFolderDataBase> ChangedFilesCol => _changedFilesCol;

    public static readonly DependencyProperty TargetWidthProperty = DependencyProperty.Register("TargetWidth", typeof(double), typeof(FilesListBox), new PropertyMetadata(OnTargetWidthChanged));
    public double TargetWidth { get => (double)GetValue(TargetWidthProperty); set { SetValue(TargetWidthProperty, value); } }
    /// <summary>
    /// The expand button is considered only for panes outside the nav pane. It shows when
    /// horizontal expansion is off and the target width is below the column width plus one pixel:
    /// with ColumnsPanelWidth 300, a target of 300.5 shows it and 302 hides it. A drives pane at
    /// exactly the column width hides it again, overriding the first test.
    /// </summary>
    private static void OnTargetWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var targetWidth = (double)e.NewValue;
      var v = (FilesListBox)d;
      if (!v.IsInNavPane)
      {
        if (!Settings.Default.ColumnsPanelExpandHorizontal && targetWidth < Settings.Default.ColumnsPanelWidth + 1)
          v.ExpandSinglePaneButtonVis = Visibility.Visible;
        else
          v.ExpandSinglePaneButtonVis = Visibility.Collapsed;

        if (v.PanelContains == PanelContentTypes.Drives && targetWidth == Settings.Default.ColumnsPanelWidth)
          v.ExpandSinglePaneButtonVis = Visibility.Collapsed;
      }
    }

    public static readonly DependencyProperty ExpandSinglePaneButtonVisProperty =
    DependencyProperty.Register("ExpandSinglePaneButtonVis", typeof(Visibility), typeof(FilesListBox), new PropertyMetadata(Visibility.Collapsed));
    public Visibility ExpandSinglePaneButtonVis
    {
      get => (Visibility)GetValue(ExpandSinglePaneButtonVisProperty);
      set => SetValue(ExpandSinglePaneButtonVisProperty, value);
    }

    public static readonly DependencyProperty FilterTitleProperty =
      DependencyProperty.Register("FilterTitle", typeof(string), typeof(FilesListBox), new FrameworkPropertyMetadata(string.Empty));
    public string FilterTitle
    {
      get => (string)GetValue(FilterTitleProperty);
      set => SetValue(FilterTitleProperty, value);
    }

    public static readonly DependencyProperty FilterTextProperty =
      DependencyProperty.Register("FilterText", typeof(string), typeof(FilesListBox), new FrameworkPropertyMetadata(string.Empty));
    public string FilterText
    {
      get => (string)GetValue(FilterTextProperty);
      set => SetValue(FilterTextProperty, value);
    }

    /// <summary>
    /// Carries the folder path plus selection hints and a postBindAction. Assigning a new
    /// SharedPath instance runs OnPPathChanged even when it names the same folder, which is how
    /// selection-only updates reach the pane.
    /// </summary>
    public static readonly DependencyProperty pPathProperty =
      DependencyProperty.Register("pPath", typeof(SharedPath), typeof(FilesListBox), new PropertyMetadata(OnPPathChanged));
    internal SharedPath pPath
    {
      get => (SharedPath)GetValue(pPathProperty); 
      set => SetValue(pPathProperty, value);
    }
    /// <summary>
    /// First sets the warning sign from the new path. The checks run in this order and only the
    /// first match's message shows: 248 or more characters, a redirected folder in the StoreFree
    /// release, then a trailing space. When the old value names the same folder text, nothing is
    /// relisted; only selection and the postBindAction are applied before returning. Otherwise the
    /// title is rebuilt and OpenPath lists the folder, unless column path mode keeps the list
    /// empty.
    /// </summary>
    private static void OnPPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
      var filesListBox = (FilesListBox)o;
      if (args.NewValue != null)
      {
        if (args.NewValue is SharedPath newPath)
        {
          if (newPath.path.Length >= 248)
          {
            filesListBox.ShowWarningSign = true;
            filesListBox.WarningSignMessage = Properties.Resources.PathTooLong_TT;
          }
          else if (MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree && cHelper.IsRedirectedFolder(newPath.path))
          {
            filesListBox.ShowWarningSign = true;
            filesListBox.WarningSignMessage = Properties.Resources.StoreSandboxWarningMessage_TT;
          }
          else if (newPath.path.EndsWith(" "))
          {
            filesListBox.ShowWarningSign = true;
            filesListBox.WarningSignMessage = Properties.Resources.FolderNameEndsWithSpace_TT;
          }
          else
          {
            filesListBox.ShowWarningSign = false;
          }

          if (args.OldValue != null)
          {
            var oldPath = args.OldValue as SharedPath;
            if (oldPath is not null && oldPath.path == newPath.path)
            {
              // Selection changes only when a new SelectedFile is given and it differs from the
              // old one. AddToSelection reselects the old file and adds the new one; any other
              // action replaces the selection.
              if (!string.IsNullOrEmpty(newPath.SelectedFile) && oldPath.SelectedFile != newPath.SelectedFile)
              {
                if (newPath.postBindAction == PostBindActions.AddToSelection)
                {
                  if (newPath.SelectedFile != null)
                    filesListBox.SelectFileFromFullPath(oldPath.SelectedFile, false, newPath.SelectedFile);
                }
                else
                {
                  if (newPath.SelectedFile != null)
                    filesListBox.SelectFileFromFullPath(newPath.SelectedFile, false);
                }

                // In the current pane the one-shot SelectedFile is consumed (set to null). A later
                // SharedPath naming the same file then differs from it again and is applied.
                if (filesListBox.IsCurrent)
                  newPath.SelectedFile = null;
              }

              if (newPath.SelectedFiles.Count > 0)
                filesListBox.SelectFromSelectedFiles();

              // At most one post-bind action runs: ClearSelection drops the selection, Refresh
              // relists through OpenPath, and FocusFirst moves keyboard focus to the selected or
              // first item.
              if (newPath.postBindAction == PostBindActions.ClearSelection)
                filesListBox.SelectedItem = null;
              else if (newPath.postBindAction == PostBindActions.Refresh) 
              {
                filesListBox.OpenPath();
              }

              else if (newPath.postBindAction == PostBindActions.FocusFirst)
                filesListBox.KeyboardFocusFirstItem();
              return;
            }
          }


          // Reached for a different folder or for the first path ever assigned, when OldValue is
          // null.
          filesListBox.TitleSet();

          if (!filesListBox.ColumnPathMode)
            filesListBox.OpenPath();
        }
      }
    }

    public static readonly DependencyProperty PanelTitleProperty =
    DependencyProperty.Register("PanelTitle", typeof(string), typeof(FilesListBox), new FrameworkPropertyMetadata(string.Empty));
    public string PanelTitle
    {
      get => (string)GetValue(PanelTitleProperty);
      set => SetValue(PanelTitleProperty, value);
    }
    /// <summary>
    /// Derives PanelTitle and IsManualRefreshPane from pPath.path. %RecycleBin% and %-prefixed
    /// paths that decode to a change title are manual-refresh panes and return early; WSL paths are
    /// manual-refresh panes but are titled like folders. The root \ shows the custom computer name,
    /// a monitor symbol when that name is empty, or the machine name. Otherwise the last path
    /// segment is used. Any exception leaves the previous title in place.
    /// </summary>
    public void TitleSet()
    {
      try
      {
        if (pPath.path == "%RecycleBin%")
        {
          PanelTitle = Properties.Resources.RecycleBin;
          IsManualRefreshPane = true;
          return;
        }
        if (pPath.path.StartsWith("%"))
        {
          var title = cHelper.GetDecodedChangesTitle(pPath.path);
          if (title != null)
          {
            PanelTitle = title;
            IsManualRefreshPane = true;
            return;
          }
        }
        else if (cHelperFiles.IsWSL(pPath.path))
        {
          IsManualRefreshPane = true;
        }
        else
        {
          IsManualRefreshPane = false;
        }

        if (pPath.path == "\\")
        {
          if (Settings.Default.UseCustomComputerName)
          {
            if (string.IsNullOrEmpty(Settings.Default.CustomComputerName))
              PanelTitle = "🖥";
            else
              PanelTitle = Settings.Default.CustomComputerName;
          }
          else 
            PanelTitle = Environment.MachineName;
          return;
        }

        // Trailing backslashes are trimmed first, so C:\Data\ yields Data. An empty segment falls
        // back to the full path, and a 3-character X:\ value is then replaced by the drive pane
        // title for the upper-cased letter. A path that is just \\ plus the segment, such as
        // \\server, is upper-cased.
        var t = cHelperFiles.GetFileNameWithExtFromPath(pPath.path.TrimEnd('\\'));
        if (t == "")
          t = pPath.path;

        if (t.Length == 3 && t.Substring(1) == ":\\")
          t = cHelper.GetDrivePaneTitle(t[0].ToString().ToUpper());
        if (pPath.path == "\\\\" + t)
          t = t.ToUpperInvariant();

        PanelTitle = t;
      }
      catch
      {
        // Do nothing
      }
    }

    public static readonly DependencyProperty PathSeparatorProperty =
    DependencyProperty.Register("PathSeparator", typeof(string), typeof(FilesListBox), new PropertyMetadata("\\"));
    public string PathSeparator
    {
      get => (string)GetValue(PathSeparatorProperty);
      set => SetValue(PathSeparatorProperty, value);
    }
    internal void UpdatePathSeparator(PanelContentTypes contentTypes)
    {
    }
    
    public static readonly DependencyProperty IsCurrentProperty = 
      DependencyProperty.Register("IsCurrent", typeof(bool), typeof(FilesListBox),
        new PropertyMetadata(OnIsCurrentChanged));
    public bool IsCurrent
    {
      get { return (bool)GetValue(IsCurrentProperty); }
      set { SetValue(IsCurrentProperty, value); }
    }
    /// <summary>
    /// The layout is recomputed first, because UpdateItemsLayout grants Grid only to the current
    /// pane. On activation with nothing selected and no pending SelectedFile, an item is picked and
    /// focused by FocusSelectedFile. Otherwise the selection is scrolled into view (not in grid
    /// layout) and its container is focused. ListBoxSelector is enabled only while the pane is
    /// current.
    /// </summary>
    private static void OnIsCurrentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var value = (bool)e.NewValue;
      var panel = (FilesListBox)d;
      panel.UpdateItemsLayout();
      if (value)
      {
        if (panel.SelectedItems.Count == 0 && panel.pPath != null && string.IsNullOrEmpty(panel.pPath.SelectedFile))
          panel.FocusSelectedFile(true);
        else
        {
          if (panel.ItemsLayout != ItemsLayouts.Grid)
            panel.ScrollToSelected();

          (panel.ItemContainerGenerator.ContainerFromItem(panel.SelectedItem) as ListBoxItem)?.Focus();
        }
      }
      panel.SetValue(ListBoxSelector.EnabledProperty, value);
    }

    /// <summary>
    /// Grid layout applies only to the current pane with a grid view; every other pane uses List,
    /// and a current drives pane with a grid view uses WrapPanel. A grid cell is the thumbnail size
    /// plus twice ListItemPadding, with negative padding counted as 0. With names drawn under
    /// thumbs, the height grows by FileNameMaxLines text rows for thumbs at least 96 wide, or by
    /// one row from 48 wide. Example: a 96x96 thumb, padding 4, ItemHeight 20 and 2 lines give a
    /// 104 x 144 cell.
    /// </summary>
    protected override void UpdateItemsLayout()
    {
      if (ListBoxFileViewDesignSource == null) return;

      if (ListBoxFileViewDesignSource.FileViewType != FileViewTypes.Grid || !IsCurrent)
      {
        ItemsLayout = ItemsLayouts.List;
        return;
      }

      if (PanelContains == PanelContentTypes.Drives)
      {
        ItemsLayout = ItemsLayouts.WrapPanel;
        return;
      }

      ItemsLayout = ItemsLayouts.Grid;

      var padding = 2 * Settings.Default.ListItemPadding;
      if (padding < 0)
        padding = 0;

      Size _GridItemSize;

      if (Settings.Default.DrawFilenameUnderThumb)
      {
        var calculatedHeight = ListBoxFileViewDesignSource.ThumbParams.ImgSize.Height + padding;

        if (ListBoxFileViewDesignSource.ThumbParams.ImgSize.Width >= 96)
          calculatedHeight += MainSettings.Instance.ItemHeight * Settings.Default.FileNameMaxLines;
        else if (ListBoxFileViewDesignSource.ThumbParams.ImgSize.Width >= 48)
          calculatedHeight += MainSettings.Instance.ItemHeight;

        _GridItemSize = new Size(ListBoxFileViewDesignSource.ThumbParams.ImgSize.Width + padding, calculatedHeight);
      }
      else
        _GridItemSize = new Size(ListBoxFileViewDesignSource.ThumbParams.ImgSize.Width + padding, ListBoxFileViewDesignSource.ThumbParams.ImgSize.Height + padding);

      // The design's ItemHeight is kept equal to the grid cell height. After that, the thumb-size
      // tip is shown once and its setting cleared.
      ListBoxFileViewDesignSource.ItemHeight = _GridItemSize.Height;
      GridItemSize = _GridItemSize;

      if (Settings.Default.TIP_ChangingThumbSize)
      {
        Settings.Default.TIP_ChangingThumbSize = false;
        MyEventAggregator.LogMessage2(Properties.Resources.TIP_ChangingThumbSize);
      }
    }

    public static readonly DependencyProperty GridItemSizeProperty = DependencyProperty.Register(nameof(GridItemSize), typeof(Size), typeof(FilesListBox), new PropertyMetadata(new Size(96, 96)));
    public Size GridItemSize { get { return (Size)GetValue(GridItemSizeProperty); } set { SetValue(GridItemSizeProperty, value); } }

    public static readonly DependencyProperty ItemsSelectedProperty = DependencyProperty.Register(
      "ItemsSelected", typeof(int), typeof(FilesListBox), new PropertyMetadata(null));
    public int ItemsSelected
    {
      get { return (int)GetValue(ItemsSelectedProperty); }
      set { SetValue(ItemsSelectedProperty, value); }
    }

    public static readonly DependencyProperty ItemsTotalProperty = DependencyProperty.Register(
      "ItemsTotal", typeof(int), typeof(FilesListBox), new PropertyMetadata(OnItemsTotalChanged));
    public int ItemsTotal
    {
      get { return (int)GetValue(ItemsTotalProperty); }
      set { SetValue(ItemsTotalProperty, value); }
    }
    /// <summary>
    /// Ignored while IsBusy, because the listers set the watermark themselves. Otherwise the
    /// watermark is recomputed only when the count crosses zero, for example 0 to 3 or 5 to 0; a
    /// change from 4 to 5 does nothing.
    /// </summary>
    private static void OnItemsTotalChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
      if ((o as FilesListBox).IsBusy) return;

      var oldValue = (int)args.OldValue;
      var newValue = (int)args.NewValue;

      if (oldValue == 0 || newValue == 0) // watermark starts as empty
      {
        if (oldValue > 0 || newValue > 0) // avoid doing it twice on startup
        {
          var v = (FilesListBox)o;
          v.UpdateWatermark();
        }
      }
    }
    /// <summary>
    /// With zero items, the folder is enumerated once more without the list's filtering. Any entry
    /// at all means something is hidden, so the watermark names the shortcut for showing hidden
    /// files. An enumeration failure and a truly empty folder both end at the plain empty
    /// watermark, and a non-empty list clears it.
    /// </summary>
    public void UpdateWatermark()
    {
      if (ItemsTotal == 0)
      {
        // Check if there's something hidden in the folder
        try
        {
          var containsSomething = Directory.EnumerateFileSystemEntries(pPath.path,
              DirectoryEnumerationOptions.AsLongPath | DirectoryEnumerationOptions.LargeCache, PathFormat.LongFullPath).Any();
          if (containsSomething)
          {
            Watermark = Properties.Resources.Watermark_ContainsHidden + ' ' + '(' + ShortcutManager.GetLocalizedShortcut("ToggleHidden") + ')';
            return;
          }
        }
        catch
        {
          // Do nothing
        }

        Watermark = Properties.Resources.Watermark_Empty;
      }
      else
        Watermark = string.Empty;
    }
    /// <summary>
    /// Sum of FileSizeLong over the listed items. The listers and the watcher add and remove paths
    /// keep it up to date.
    /// </summary>
    public static readonly DependencyProperty ItemsTotalBProperty = DependencyProperty.Register(
      "ItemsTotalB", typeof(long), typeof(FilesListBox), new PropertyMetadata(0L));
    public long ItemsTotalB
    {
      get { return (long)GetValue(ItemsTotalBProperty); }
      set { SetValue(ItemsTotalBProperty, value); }
    }

    public static readonly DependencyProperty ItemsSelectedBProperty = DependencyProperty.Register(
      "ItemsSelectedB", typeof(long), typeof(FilesListBox), new PropertyMetadata(0L));
    public long ItemsSelectedB
    {
      get { return (long)GetValue(ItemsSelectedBProperty); }
      set { SetValue(ItemsSelectedBProperty, value); }
    }

    public static readonly DependencyProperty ItemSelectedBAccuracyProperty =
      DependencyProperty.Register(
      "ItemSelectedBAccuracy", typeof(FFDSizeAccuracy), typeof(FilesListBox), 
          new PropertyMetadata(FFDSizeAccuracy.Accurate));
    public FFDSizeAccuracy ItemSelectedBAccuracy
    {
      get { return (FFDSizeAccuracy)GetValue(ItemSelectedBAccuracyProperty); }
      set { SetValue(ItemSelectedBAccuracyProperty, value); }
    }

    public static readonly DependencyProperty ItemSelectionStateProperty =
      DependencyProperty.Register(
      "ItemSelectionState", typeof(ItemSelectionStates), typeof(FilesListBox), 
          new PropertyMetadata(ItemSelectionStates.None));
    public ItemSelectionStates ItemSelectionState
    {
      get { return (ItemSelectionStates)GetValue(ItemSelectionStateProperty); }
      set { SetValue(ItemSelectionStateProperty, value); }
    }
    
    public static readonly DependencyProperty IsActivePanelProperty = DependencyProperty.Register(
      "IsActivePanel", typeof(bool), typeof(FilesListBox), new PropertyMetadata(null));
    public bool IsActivePanel
    {
      get { return (bool)GetValue(IsActivePanelProperty); }
      set { SetValue(IsActivePanelProperty, value); }
    }

    /// <summary>
    /// True from OpenPath until the lister finishes. While it is set, OnItemsTotalChanged and
    /// FSWBufferFlush do nothing.
    /// </summary>
    public static readonly DependencyProperty IsBusyProperty =
      DependencyProperty.Register("IsBusy", typeof(bool), typeof(FilesListBox), new FrameworkPropertyMetadata(false));
    public bool IsBusy
    {
      get => (bool)GetValue(IsBusyProperty);
      set => SetValue(IsBusyProperty, value);
    }

    public static readonly DependencyProperty WatermarkProperty =
      DependencyProperty.Register("Watermark", typeof(string), typeof(FilesListBox), new FrameworkPropertyMetadata(string.Empty));
    public string Watermark
    {
      get => (string)GetValue(WatermarkProperty);
      set => SetValue(WatermarkProperty, value);
    }

    public static readonly DependencyProperty IsScrolledProperty =
      DependencyProperty.Register("IsScrolled", typeof(bool), typeof(FilesListBox), new FrameworkPropertyMetadata(false));
    public bool IsScrolled
    {
      get => (bool)GetValue(IsScrolledProperty);
      set => SetValue(IsScrolledProperty, value);
    }

    /// <summary>
    /// Folder background image set by CoverUpdateImage; ClearAll resets it to null.
    /// </summary>
    public static readonly DependencyProperty CoverImageProperty =
      DependencyProperty.Register("CoverImage", typeof(ImageSource), typeof(FilesListBox), new PropertyMetadata(null));
    public ImageSource CoverImage
    {
      get => (ImageSource)GetValue(CoverImageProperty);
      set => SetValue(CoverImageProperty, value);
    }

    public static readonly DependencyProperty ColumnPathModeProperty = DependencyProperty.Register(
      "ColumnPathMode", typeof(bool), typeof(FilesListBox), new PropertyMetadata(OnColumnPathModeChanged));
    /// <summary>
    /// Entering column path mode empties the list and collapses the scroll viewer. Leaving it makes
    /// the viewer visible again and relists the current path, since OnPPathChanged skipped OpenPath
    /// while the mode was on.
    /// </summary>
    private static void OnColumnPathModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
      var v = (FilesListBox)o;
      if ((bool)args.NewValue)
      {
        v.FilesCollection.Clear();
        if (v.FilesScrollViewer != null)
          v.FilesScrollViewer.Visibility = Visibility.Collapsed;
      }
      else
      {
        if (v.FilesScrollViewer != null && v.FilesScrollViewer.Visibility == Visibility.Collapsed)
          v.FilesScrollViewer.Visibility = Visibility.Visible;
        v.OpenPath();
      }
    }
    public bool ColumnPathMode
    {
      get => (bool)GetValue(ColumnPathModeProperty);
      set => SetValue(ColumnPathModeProperty, value);
    }

    public static readonly DependencyProperty IsInNavPaneProperty =
      DependencyProperty.Register("IsInNavPane", typeof(bool), typeof(FilesListBox), new PropertyMetadata(false));
    public bool IsInNavPane
    {
      get => (bool)GetValue(IsInNavPaneProperty);
      set => SetValue(IsInNavPaneProperty, value);
    }

    /// <summary>
    /// Set by OnPPathChanged's path checks, together with WarningSignMessage.
    /// </summary>
    public static readonly DependencyProperty ShowWarningSignProperty =
      DependencyProperty.Register("ShowWarningSign", typeof(bool), typeof(FilesListBox), new PropertyMetadata(false));
    public bool ShowWarningSign
    {
      get => (bool)GetValue(ShowWarningSignProperty);
      set => SetValue(ShowWarningSignProperty, value);
    }

    public static readonly DependencyProperty WarningSignMessageProperty =
      DependencyProperty.Register("WarningSignMessage", typeof(string), typeof(FilesListBox), new PropertyMetadata(string.Empty));
    public string WarningSignMessage
    {
      get => (string)GetValue(WarningSignMessageProperty);
      set => SetValue(WarningSignMessageProperty, value);
    }

    /// <summary>
    /// Set by TitleSet for the recycle bin, change lists and WSL paths.
    /// </summary>
    public static readonly DependencyProperty IsManualRefreshPaneProperty =
      DependencyProperty.Register("IsManualRefreshPane", typeof(bool), typeof(FilesListBox), new PropertyMetadata(false));
    public bool IsManualRefreshPane
    {
      get => (bool)GetValue(IsManualRefreshPaneProperty);
      set => SetValue(IsManualRefreshPaneProperty, value);
    }

    /// <summary>
    /// ListFiles shows this when a listing on a sleeping disk is still running after 100 ms;
    /// OnFinally hides it.
    /// </summary>
    public static readonly DependencyProperty WakingUpDiskVisibilityProperty =
      DependencyProperty.Register("WakingUpDiskVisibility", typeof(Visibility), typeof(FilesListBox), new PropertyMetadata(Visibility.Collapsed));
    public Visibility WakingUpDiskVisibility
    {
      get => (Visibility)GetValue(WakingUpDiskVisibilityProperty);
      set => SetValue(WakingUpDiskVisibilityProperty, value);
    }

    public static readonly DependencyProperty FilesListPaddingProperty =
      DependencyProperty.Register("FilesListPadding", typeof(Thickness), typeof(FilesListBox), new PropertyMetadata(new Thickness(0, 4, 2, 16)));
    public Thickness FilesListPadding
    {
      get => (Thickness)GetValue(FilesListPaddingProperty);
      set => SetValue(FilesListPaddingProperty, value);
    }

    public static readonly DependencyProperty TitleWatermarkVisibilityProperty =
      DependencyProperty.Register("TitleWatermarkVisibility", typeof(Visibility), typeof(FilesListBox), new PropertyMetadata(Visibility.Collapsed));
    public Visibility TitleWatermarkVisibility
    {
      get => (Visibility)GetValue(TitleWatermarkVisibilityProperty);
      set => SetValue(TitleWatermarkVisibilityProperty, value);
    }

    public static readonly DependencyProperty TitleVisibilityProperty =
      DependencyProperty.Register("TitleVisibility", typeof(Visibility), typeof(FilesListBox), new PropertyMetadata(Visibility.Visible));
    public Visibility TitleVisibility
    {
      get => (Visibility)GetValue(TitleVisibilityProperty);
      set => SetValue(TitleVisibilityProperty, value);
    }

    public static readonly DependencyProperty SummaryVisibilityProperty =
      DependencyProperty.Register("SummaryVisibility", typeof(Visibility), typeof(FilesListBox), new PropertyMetadata(Visibility.Collapsed));
    public Visibility SummaryVisibility
    {
      get => (Visibility)GetValue(SummaryVisibilityProperty);
      set => SetValue(SummaryVisibilityProperty, value);
    }

    public static readonly DependencyProperty NavButtonsVisibilityProperty =
      DependencyProperty.Register("NavButtonsVisibility", typeof(Visibility), typeof(FilesListBox), new PropertyMetadata(Visibility.Visible));
    public Visibility NavButtonsVisibility
    {
      get => (Visibility)GetValue(NavButtonsVisibilityProperty);
      set => SetValue(NavButtonsVisibilityProperty, value);
    }

    public static readonly DependencyProperty SortButtonsVisibilityProperty =
      DependencyProperty.Register("SortButtonsVisibility", typeof(Visibility), typeof(FilesListBox), new PropertyMetadata(Visibility.Visible));
    public Visibility SortButtonsVisibility
    {
      get => (Visibility)GetValue(SortButtonsVisibilityProperty);
      set => SetValue(SortButtonsVisibilityProperty, value);
    }

    #endregion Props and bindings


    #region fields and boring stuff

    /// <summary>
    /// Set by UnloadEverything; once it is true, FSWBufferFlush stops applying watcher events.
    /// </summary>
    private bool isClosing;
    /// <summary>
    /// Set by SetAsDummyView; the mouse and drop handlers then return before doing anything.
    /// </summary>
    private bool _isDummyView;
    /// <summary>
    /// The per-pane watcher. RestartWatcher starts it and FSWBufferFlush drains its fileQueue.
    /// </summary>
    private FSWPanel FswPanel;
    /// <summary>
    /// Set at the end of construction. Without it, UnloadEverything only stops a running search.
    /// </summary>
    private bool isFolderListboxReady;
    /// <summary>
    /// Container and position of the last left press on an item. A drag starts only if the mouse
    /// then moves away from here while this is set, and mouse-up compares against it to tell a
    /// click from a drag.
    /// </summary>
    private ListBoxItem dragStartPointItem;
    private Point dragStartPoint;
    /// <summary>
    /// Marks a Ctrl+press on an already selected item. Its deselection is put off until mouse-up so
    /// the selection can still be dragged.
    /// </summary>
    private bool isItemTemporarySelected;
    /// <summary>
    /// Target and time of the middle-button press. A middle release over the same item within 800
    /// ms opens it in a new tab.
    /// </summary>
    private ListBoxItem MMBDownItem;
    /// <summary>
    /// Container of the previous left release. A second release on the same container can start
    /// inline rename.
    /// </summary>
    private ListBoxItem lastClickedItem;
    /// <summary>
    /// Number of global watcher events already consumed. FSWBufferFlush reads only the entries past
    /// this index; lastDriveWatcherIndex does the same for the per-drive change list.
    /// </summary>
    private int lastWatcherIndex;
    private int lastDriveWatcherIndex;
    private RelayCommand clearFilterCommand;
    private RelayCommand refreshPaneCommand;
    private RelayCommand changeFoldersOnTopCommand;
    private RelayCommand changeSortingCommand;
    private RelayCommand setViewCommand;
    private RelayCommand toggleExpandNamesCommand;
    private RelayCommand deleteFilesCommand;
    /// <summary>
    /// Element the current popup is anchored to; FocusCaller responses return focus here.
    /// </summary>
    private UIElement focusedFileForPopup;
    /// <summary>
    /// Set when focus reached an item while the window was inactive; the next left release
    /// activates the window.
    /// </summary>
    private bool _activateWinOnMouseUp;
    /// <summary>
    /// Items to drag. They are gathered on mouse down and rebuilt from SelectedItems in the current
    /// pane when the drag starts.
    /// </summary>
    private List<object> dragItems = new List<object>();
    private DateTime MMBDownTime = DateTime.Now;
    private DateTime lastMouseDownTime = DateTime.Now;
    private DateTime lastMouseUpTime = DateTime.Now;
    private Point lastMouseUpPos = new Point(0, 0);
    /// <summary>
    /// Index to select on the next arrow key when nothing is selected, or -1 when unset.
    /// LogFileDeleted and KeyboardFocusFirstItem set it.
    /// </summary>
    private int nextKeyDownIndexToSelect = -1;
    private Stopwatch swlisting = new Stopwatch();
    /// <summary>
    /// Cleared on key down and set again on key up; OnKeyDown reads it when deciding whether to
    /// swallow an auto-repeated Backspace.
    /// </summary>
    private bool _backspaceEnabled = true;

    /// <summary>
    /// Constructor
    /// </summary>
    public FilesListBox()
    {
      // The dictionary lets FilesCollection.FindItem resolve a full path by key; this class's
      // FindItem falls back to a scan on a miss.
      FilesCollection.EnableDict();
      // Two alternation values, so item styles can tell even rows from odd rows.
      AlternationCount = 2;

      // The sorter wraps FilesCollection using PanelContains as known at construction; later sort
      // changes go through FilesItemsSorter.Sorting.
      FilesItemsSorter = new ItemsSorter(FilesCollection, PanelContains);

      Unloaded += FolderListBox_Unloaded;

      isFolderListboxReady = true;
      // FilesCollection is the default items source. The drive and custom bindings below replace
      // it, and BindToDefaultCollection restores it.
      SetBinding(ItemsSourceProperty, new Binding { Source = FilesCollection });

      FswPanel = new FSWPanel();
      
    }
    #endregion fields and boring stuff

    #region Loading view design and templates

    /// <summary>
    /// Nav-pane instances use a GetClone() of the name-only design flagged isInNavPane; other panes
    /// use one of the default design. Without force, nothing is loaded when the current design
    /// already has that view name, so repeated calls keep the pane's existing design object.
    /// </summary>
    public void LoadDefaultFileView(bool force)
    {
      if (IsInNavPane)
      {
        if (!force && ListBoxFileViewDesignSource is not null && ListBoxFileViewDesignSource.ViewName == "Name Only") return;
        ListBoxFileViewDesignSource = MainSettings.Instance.FileViewDesignDefaultNameOnly.GetClone();
        ListBoxFileViewDesignSource.isInNavPane = true;
        return;
      }

      if (!force && ListBoxFileViewDesignSource is not null && ListBoxFileViewDesignSource.ViewName == Settings.Default.FileViewDefaultName) return;
      ListBoxFileViewDesignSource = MainSettings.Instance.FileViewDesignDefault.GetClone();
    }

    /// <summary>
    /// Reloads the current design by its name, so edits saved for that view take effect. Nothing
    /// happens without a named design.
    /// </summary>
    public void ReloadFileView()
    {
      if (!String.IsNullOrEmpty(ListBoxFileViewDesignSource?.ViewName))
        SetFileViewByName(ListBoxFileViewDesignSource.ViewName);
    }
    /// <summary>
    /// Nav panes ignore the name and keep the name-only design.
    /// </summary>
    public void SetFileViewByName(string name)
    {
      if (IsInNavPane)
      {
        ListBoxFileViewDesignSource = MainSettings.Instance.FileViewDesignDefaultNameOnly.GetClone();
        ListBoxFileViewDesignSource.isInNavPane = true;
        return;
      }

      ListBoxFileViewDesignSource = FileViewDesigner.LoadFileViewDesignByName(name);
    }

    /// <summary>
    /// In a single panel, the scroll viewer width follows the control's new width. Grid layouts
    /// also call RandomScroll after each resize.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);
      if (IsSinglePanel && FilesScrollViewer != null)
        FilesScrollViewer.Width = sizeInfo.NewSize.Width;

      if (ItemsLayout == ItemsLayouts.Grid)
        RandomScroll();
    }

    #endregion Loading view design and templates

    #region Template Parts and OnApplyTemplate

    
    internal ResizeGrip PanelResizingThumb;
    
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      PanelResizingThumb = GetTemplateChild("PanelResizingThumb") as ResizeGrip;
    }

    #endregion Template Parts and OnApplyTemplate

    #region Dispose and unload
    private void FolderListBox_Unloaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Calls Cleanup on each item before the collection is cleared; an exception ends the loop and
    /// is sent to telemetry.
    /// </summary>
    internal void DisposeFilesCollectionItems()
    {
      try
      {
        if (FilesCollection != null)
        {
          foreach (var item in FilesCollection)
          {
            item.Cleanup();
          }
        }
      }
      catch (Exception ex)
      {
        Telemetry.TrackException(ex);
      }
    }

    /// <summary>
    /// The teardown runs in this order: stop any search, mark closing so FSWBufferFlush ignores
    /// events, stop the watcher, detach Unloaded, clean up items, then clear both collections.
    /// _listIteration becomes -1; stamps are captured from 0 upward, so results still in flight
    /// from background listers fail their check and are dropped.
    /// </summary>
    internal void UnloadEverything()
    {
      SearchStop();
      if (!isFolderListboxReady)
        return;

      isClosing = true;

      FswPanel?.Stop();

      Unloaded -= FolderListBox_Unloaded;
      DisposeFilesCollectionItems();

      FilesCollection.Clear();
      ChangedFilesCol.Clear();
      BaseCleanup();
      _listIteration = -1;

      SetValue(ListBoxSelector.EnabledProperty, false);
    }
    #endregion Dispose and unload

    #region Drives Panel Manipulation
    /// <summary>
    /// Shows the shared drives view instead of FilesCollection, with current-item sync off;
    /// BindPanelToDifferentCollection turns sync on for a custom collection.
    /// </summary>
    public void BindToDrivesCollection()
    {
      IsSynchronizedWithCurrentItem = false;
      SetBinding(ItemsSourceProperty, new Binding { Source = DrivesManager.instance.DrivesCollectionView });
    }
    public void BindToDefaultCollection()
    {
      SetBinding(ItemsSourceProperty, new Binding { Source = FilesCollection });
    }

    public void BindPanelToDifferentCollection(RangeObservableCollection<object> col)
    {
      IsSynchronizedWithCurrentItem = true;
      SetBinding(ItemsSourceProperty, new Binding { Source = col });
    }
    #endregion

    #region Events

    /// <summary>
    /// A drop onto the item the drag started from is refused with a message unless Alt alone is
    /// held. Other drops, including onto empty space where destinationItem is null, go to
    /// DragDropHelper.DropToListBox.
    /// </summary>
    protected override void OnDrop(DragEventArgs e)
    {
      base.OnDrop(e);

      if (_isDummyView)
        return;

      var destinationItem = cHelper.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
      if (destinationItem != null)
      {
        if (destinationItem == dragStartPointItem && Keyboard.Modifiers != ModifierKeys.Alt)
        {
          MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_DropSameSourceAndDestination);
          return;
        }
      }

      DragDropHelper.DropToListBox(this, destinationItem, e);

      Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Nav panes skip the selected count and size refresh. In a drives pane, a computer entry
    /// marked as not existing (by the DNS lookup in FindDriveItem) is removed from the drives list
    /// once it is deselected; only the first removed item is checked.
    /// </summary>
    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      base.OnSelectionChanged(e);
      if (!IsInNavPane)
        RefreshItemSelectedNumbers();

      if (PanelContains == PanelContentTypes.Drives && e.RemovedItems.Count > 0)
      {
        if (e.RemovedItems[0] is ComputerData driveData)
        {
          if (driveData.Exists == false)
            DrivesManager.Instance.DrivesCollection.Remove(driveData);
        }
      }
    }

    /// <summary>
    /// Counts the selection and sums FileSizeLong over the selected items that are not folders into
    /// ItemsSelectedB. For example, two files of 1,000 and 2,500 bytes plus a folder give 3,500.
    /// ItemSelectionState is reassigned after each item, so its last value is Files when any
    /// selected item was a file and None otherwise.
    /// </summary>
    private void RefreshItemSelectedNumbers()
    {
      var items = SelectedItems;
      ItemsSelected = items.Count;
      long sizeNumberSum = 0;
      var anyFolderCalculating = false;
      var anyFolderNoAccess = false;
      var anyFolderSkipped = false;
      var itemsIncludes3Types_deprecated = false;
      var atLeastOneFileOrFolder = false;
      foreach (var selected in items)
      {
        if (selected is FileFolderDataBase fileFolderData)
        {
          if (!fileFolderData.IsFolder)
          {
            sizeNumberSum += fileFolderData.FileSizeLong;
            atLeastOneFileOrFolder = true;
          }
          else if (itemsIncludes3Types_deprecated)
          {
            anyFolderSkipped = true;
            switch (fileFolderData.FolderSizeState)
            {
              case FolderSizeState.Set:
                sizeNumberSum += fileFolderData.FolderSizeLong;
                break;
              case FolderSizeState.Skipped:
                continue;
              case FolderSizeState.NoValue:
                anyFolderNoAccess = true;
                break;
              case FolderSizeState.Calculating:
                anyFolderCalculating = true;
                break;
            }
          }
        }
        
        ItemSelectionState = atLeastOneFileOrFolder ? ItemSelectionStates.Files : ItemSelectionStates.None;
        if (anyFolderSkipped)
          ItemSelectionState |= ItemSelectionStates.Folders;
        if (anyFolderCalculating)
          ItemSelectionState |= ItemSelectionStates.FoldersStillCalculating;
        if (anyFolderNoAccess)
          ItemSelectionState |= ItemSelectionStates.FoldersNoAccess;
      }

      if (itemsIncludes3Types_deprecated)
      {
        if (ItemSelectionState.HasFlag(ItemSelectionStates.FoldersStillCalculating) ||
        ItemSelectionState.HasFlag(ItemSelectionStates.FoldersNoAccess))
          ItemSelectedBAccuracy = FFDSizeAccuracy.Over;
        else if (ItemSelectionState.HasFlag(ItemSelectionStates.Folders))
          ItemSelectedBAccuracy = FFDSizeAccuracy.Estimate;
        else
          ItemSelectedBAccuracy = FFDSizeAccuracy.Accurate;
      }
      else
        ItemSelectedBAccuracy = FFDSizeAccuracy.Accurate;

      ItemsSelectedB = sizeNumberSum;
    }

    /// <summary>
    /// Forgets the drag origin and the last clicked item, so the next move cannot start a drag and
    /// the next release cannot count as a second click.
    /// </summary>
    public void ResetDrag()
    {
      dragStartPointItem = null;
      lastClickedItem = null;
    }
    /// <summary>
    /// A press that comes within the debounce window after the last recorded left press is
    /// swallowed entirely; see IsLastMouseDownTimeLowerThanThreshold.
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      base.OnPreviewMouseDown(e);

      if (IsLastMouseDownTimeLowerThanThreshold())
      {
        e.Handled = true;
        return;
      }

      PreviousMouseDownCustomHander(e, e.ChangedButton, e.GetPosition(this));
    }

    /// <summary>
    /// Decides what a press does before ListBox handling. Right presses clear the drag origin and
    /// are swallowed in a non-current pane. Presses on scroll bars or text boxes are left to those
    /// controls. On an item, a left press records the drag origin unless it lands within two
    /// scrollbar widths of the right edge (width 400 and scrollbar 17 exclude x from 366 on), and a
    /// middle press only records MMBDownItem. A press on empty scroll-viewer space clears the
    /// selection, except in a non-current extended pane, where it is only swallowed.
    /// </summary>
    private void PreviousMouseDownCustomHander(InputEventArgs e, MouseButton mouseButton, Point mousePos)
    {
      if (_isDummyView)
        return;

      isItemTemporarySelected = false;

      if (mouseButton == MouseButton.Right)
      {
        dragStartPointItem = null;
        dragStartPoint = default;

        if (!IsCurrent)
          e.Handled = true;
        else
          return;
      }

      var senderScrollBar = cHelper.FindAncestor<ScrollBar>((DependencyObject)e.OriginalSource);
      if (senderScrollBar != null)
      {
        return;
      }

      var senderTextBox = cHelper.FindAncestor<TextBox>((DependencyObject)e.OriginalSource);
      if (senderTextBox != null)
      {
        return;
      }

      var itemClicked = ContainerFromElement(e.OriginalSource as DependencyObject) as ListBoxItem;
      if (itemClicked != null)
      {
        // For DnD implementation
        if (mouseButton == MouseButton.Left && mousePos.X < ActualWidth - 2 * MainSettings.Instance.ScrollbarWidth)
        {
          dragStartPoint = mousePos;
          dragStartPointItem = itemClicked;
          lastMouseDownTime = DateTime.Now;

          DragDropHelper.SetDragStartTime();
        }
        else if (mouseButton == MouseButton.Middle)
        {
          MMBDownItem = itemClicked;
          MMBDownTime = DateTime.Now;
          return;
        }

        dragItems.Clear();

        if (cHelper.FindAncestor<GridSplitter>(e.OriginalSource as DependencyObject) != null)
          return;

        if (itemClicked.Content is FileFolderDataBase)
        {
          // Ctrl+press on a selected item keeps it selected for now; mouse-up toggles it off only
          // if no drag happened in between.
          if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
          {
            if (itemClicked.IsSelected)
            {
              e.Handled = true;
              itemClicked.Focus();
              isItemTemporarySelected = true;
            }
          }
          // A press on a selected item without Shift, and not on a button, is marked handled so
          // ListBox does not collapse a multi-selection onto this item. The drag set becomes the
          // selection plus the pressed item.
          if (itemClicked.IsSelected && mouseButton != MouseButton.Middle)
          {
            if (cHelper.FindAncestor<System.Windows.Controls.Button>(e.OriginalSource as DependencyObject) == null
                && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)
                )
            {
              e.Handled = true;
              itemClicked.Focus();
            }

            foreach (var obj in SelectedItems)
            {
              dragItems.Add(obj);
            }

            if (!(dragItems.Contains(itemClicked.Content)))
              dragItems.Add(itemClicked.Content);
          }
          else
            dragItems.Add(itemClicked.Content);

        }
        else if (itemClicked.Content is DriveData)
        {
          dragItems.Add(itemClicked.Content);

          var senderButton = cHelper.FindAncestor<System.Windows.Controls.Button>((DependencyObject)e.OriginalSource);
          if (senderButton != null)
          {
            return;
          }
        }

        // A left press on an item in a non-current pane is swallowed after the drag data is
        // recorded, so the item is not selected there but can still be dragged using dragItems.
        if (!IsCurrent && mouseButton == MouseButton.Left)
        {
          e.Handled = true;
          return;
        }
      }
      else if (e.OriginalSource is System.Windows.Controls.ScrollViewer
        && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
      {
        if (SelectionMode == SelectionMode.Extended)
        {
          if (!IsCurrent)
            e.Handled = true;
          else
            UnselectAll();
        }
        else
        {
          SelectedItem = null;
        }
        dragItems.Clear();
      }
    }
    /// <summary>
    /// A middle release over the item that got the middle press, within 800 ms and with
    /// MMBOpenNewTab on, opens a new tab. Symlinks open at their target, folders at their path,
    /// .lnk shortcuts at the target's SelectedFile or path, and drives at the drive path; other
    /// files do nothing. A Ctrl+left release on the Title text block opens the pane's own folder in
    /// a new tab.
    /// </summary>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      base.OnMouseUp(e);

      if (_isDummyView)
        return;

      if (e.ChangedButton == MouseButton.Middle)
      {
        if (MMBDownItem == null)
          return;

        var itemClicked = ContainerFromElement(e.OriginalSource as DependencyObject) as ListBoxItem;

        if (itemClicked != null && itemClicked == MMBDownItem)
        {
          if (itemClicked.Content is FileFolderDataBase fileFolderData)
          {
            var nowTimeSpan = DateTime.Now - MMBDownTime;
            if (nowTimeSpan.TotalMilliseconds < 800 && Settings.Default.MMBOpenNewTab)
            {
              if (fileFolderData.FSI?.EntryInfo.IsSymbolicLink == true)
              {
                var symlinkTarget = Helpers.SymbolicLinkHelper.GetSymbolicLinkTarget(fileFolderData.FullPath);
                if (symlinkTarget != null)
                  WindowCommands.NewTabCommand.Execute(symlinkTarget, itemClicked);
              }
              else if (fileFolderData.IsFolder)
              {
                WindowCommands.NewTabCommand.Execute(fileFolderData.FullPath, itemClicked);
              }
              // Shortcut as shell object
              else if (fileFolderData.FileType == "lnk")
              {
                var target = cHelperFiles.GetDestinationFromLnk(fileFolderData.FullPath);
                if (target != null)
                {
                  if (target.SelectedFile != null)
                    WindowCommands.NewTabCommand.Execute(target.SelectedFile, itemClicked);
                  else
                    WindowCommands.NewTabCommand.Execute(target.path, itemClicked);
                }
              }
            }
          }
          else if (itemClicked.Content is DriveData driveData)
          {
            var nowTimeSpan = DateTime.Now - MMBDownTime;

            if (nowTimeSpan.TotalMilliseconds < 800 && Settings.Default.MMBOpenNewTab)
              WindowCommands.NewTabCommand.Execute(driveData.DrivePath, itemClicked);
          }
        }

        MMBDownItem = null;
        return;
      }

      if (e.ChangedButton == MouseButton.Left && Keyboard.Modifiers == ModifierKeys.Control)
      {
        if (e.OriginalSource is TextBlock tb && tb.Tag != null && tb.Tag.ToString() == "Title")
        {
          WindowCommands.NewTabCommand.Execute(pPath.path, this);
        }
      }
    }
    /// <summary>
    /// Completes click handling after a press. If focus selected an item while the window was
    /// inactive, focus is restored and the window is activated now. A release over a different item
    /// than the press ends here, and is swallowed when single-click-open is on without modifiers. A
    /// release within 10 px of the press counts as a click: a pending Ctrl toggle is applied, and a
    /// plain click selects only this item and makes it the Shift anchor. Afterwards the click may
    /// arm second-click rename.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      base.OnPreviewMouseLeftButtonUp(e);

      if (_isDummyView)
        return;

      var wnd = Window.GetWindow(this);
      if (wnd is null)
        return;
      if (!wnd.IsActive && _activateWinOnMouseUp)
      {
        FocusSelectedFileOrScrollviewer();
        wnd.Activate();
        _activateWinOnMouseUp = false;
      }


      var itemClicked = ContainerFromElement(e.OriginalSource as DependencyObject) as ListBoxItem;
      if (itemClicked != null)
      {
        if (dragStartPointItem != itemClicked)
        {
          dragStartPointItem = null;
          dragStartPoint = default;
          if (Settings.Default.SingleClickOpensFolder 
            && !Keyboard.Modifiers.HasFlag(ModifierKeys.Control) 
            && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            e.Handled = true;
          return;
        }
        dragStartPointItem = null;

        var mousePos = e.GetPosition(this);
        double difference = cHelper.Distance(dragStartPoint, mousePos);
        if (difference < 10)
        {
          if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
          {
            if (isItemTemporarySelected)
              itemClicked.IsSelected = !itemClicked.IsSelected;
          }

          if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) &&
              !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
          {
            if (!(e.OriginalSource is System.Windows.Controls.Border) && e.OriginalSource is Image)
            {
              var set2DO = itemClicked.Content as FileFolderDataBase;
              if (set2DO is not null)
              {
                if (set2DO.FileType == "2do" || set2DO.FileType == "2dx")
                {
                  if (set2DO.ItemType != FItemTypes.Recycled)
                  {
                    var oldFullPath = set2DO.FullPath;
                    var newPathWithoutExt = cHelperFiles.ToDoToggle(set2DO);
                    if (!string.IsNullOrEmpty(newPathWithoutExt))
                    {
                      set2DO.UpdateFile(newPathWithoutExt);
                      FilesCollection.UpdateDictKey(oldFullPath);
                    }
                  }
                }
              }

            }


            if (SelectionMode == SelectionMode.Extended && IsCurrent)
            {
              // The selection is replaced with this one item, unless it already is the only
              // selected item.
              if (SelectedItems.Count != 1 || SelectedItems[0] != itemClicked.Content)
                SelectedItems.Clear();
              SelectedItems.Add(itemClicked.Content);
              try
              {
                // AnchorItem is a non-public ListBox property reached by reflection; setting it
                // makes the next Shift+click extend from this item. A missing property or a
                // failure is ignored.
                var m_flbItems_AnchorIndex = typeof(ListBox)
                  .GetProperty("AnchorItem", BindingFlags.Instance | BindingFlags.NonPublic);
                if (m_flbItems_AnchorIndex != null)
                {
                  m_flbItems_AnchorIndex.SetValue(this, itemClicked.Content, null);
                }
              }
              catch
              {
                // Do nothing
              }
            }
          }
        }

        {
          // Gap since the previous left release in this pane, measured before lastMouseUpTime is
          // overwritten.
          var nowTimeSpan = DateTime.Now - lastMouseUpTime;
          lastMouseUpTime = DateTime.Now;
          lastMouseUpPos = mousePos;
          

          if (Settings.Default.RenameWithSecondClick
              && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)
              && !Keyboard.Modifiers.HasFlag(ModifierKeys.Control)
              && !Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)
              && IsMouseClickOverFileName()
              )
          {
            // Second-click rename needs all of these: the previous release was on the same item
            // within 4000 ms (or the timeout is off), this is not a double click, the click was
            // over the name, and the item is a file system entry that is not a .2do/.2dx note.
            // InitRenameAfterDelay then checks that no further click follows.
            if (
              nowTimeSpan.TotalMilliseconds < 4000 ||
              !Settings.Default.UseSecondClickToRenameTimeout)
            {
              if (itemClicked == lastClickedItem && e.ClickCount < 2)
              {
                if (itemClicked.Content is FileFolderDataBase ffd2 && ffd2.ItemType == FItemTypes.FSI)
                {
                  if (ffd2.FullPath.EndsWith(".2do") || ffd2.FullPath.EndsWith(".2dx"))
                    return;
                  InitRenameAfterDelay(itemClicked, ffd2, _listIteration);
                } 
              }
            }
          }
        }


        lastClickedItem = itemClicked;
        isItemTemporarySelected = false;
      }
      else
        lastClickedItem = null;
    }
    /// <summary>
    /// Grid views accept any click. List views require the last release X to lie strictly inside
    /// the name block, so a block at X 40 with width 200 accepts 40 &lt; x &lt; 240. A design
    /// without a name block never qualifies.
    /// </summary>
    private bool IsMouseClickOverFileName()
    {
      if (ListBoxFileViewDesignSource?.FileViewType == FileViewTypes.Grid) return true;

      if (ListBoxFileViewDesignSource?.TextRenderBlockName == null) return false;

      var rp = ListBoxFileViewDesignSource?.TextRenderBlockName;

      if (lastMouseUpPos.X > rp.Position.X && lastMouseUpPos.X < rp.Position.X + rp.Width)
      {
        return true;
      }

      return false;
    }
    /// <summary>
    /// Waits one system double-click interval. The rename popup then opens only if the window is
    /// still active, the pane is still current with the same listing stamp, the button is up, and
    /// the time since the last recorded left press exceeds the interval, meaning no new press came
    /// during the wait. A button still held clears lastClickedItem. Callers do not await this task,
    /// and its exceptions are swallowed.
    /// </summary>
    private async Task InitRenameAfterDelay(ListBoxItem itemClicked, FileFolderDataBase ffd2, long listitt)
    {
      try
      {
        await Task.Delay(System.Windows.Forms.SystemInformation.DoubleClickTime);

        var t = DateTime.Now.Subtract(lastMouseDownTime);
        var wnd = Window.GetWindow(this);
        if (wnd is null || !wnd.IsActive || _listIteration != listitt || !IsCurrent)
          return;

        if (Mouse.LeftButton == MouseButtonState.Pressed)
        {
          lastClickedItem = null;
          return;
        }

        if (t.TotalMilliseconds > System.Windows.Forms.SystemInformation.DoubleClickTime)
        {
          PopupForItemCreate(itemClicked, ffd2, "rename");
        }
      }
      catch{}
    }
    #endregion Events

    #region Temp expand names

    /// <summary>
    /// When expansion is limited to the right edge, temporarily expanded names collapse as the
    /// mouse leaves, and oldMousePosX is reset with them.
    /// </summary>
    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);

      if (this.ListBoxFileViewDesignSource?.temporaryExpandNames == true && Settings.Default.TempShowNameOnlyOnRightEdge)
      {
        oldMousePosX = 0;
        ListBoxFileViewDesignSource?.TempExpand(false);
      }
    }
    #endregion Temp expand names
    #region Drag and drop manager

    double oldMousePosX;
    /// <summary>
    /// Only moves with the left button pressed can start a drag, and none do in dummy views or
    /// deleted-items panes.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      if (_isDummyView)
        return;

      if (PanelContains == PanelContentTypes.DeletedItems)
        return;


      if (e.LeftButton != MouseButtonState.Pressed)
      {
        return;
      }

      var mousePos = e.GetPosition(this);
      DragHandling(mousePos, e);
    }
    /// <summary>
    /// Starts a drag once the move from dragStartPoint exceeds the system minimum drag distance on
    /// either axis; staying on the start item with less than 10 px horizontal movement does not
    /// count. In the current pane the dragged set is rebuilt from the selection; other panes use
    /// the set gathered on mouse down. Only file and folder items contribute paths, and an empty
    /// set starts nothing. DoDragDrop blocks until the drop ends, with the optional flyout open for
    /// that time.
    /// </summary>
    private void DragHandling(Point mousePos, InputEventArgs e)
    {
      var senderScrollBar = cHelper.FindAncestor<ScrollBar>((DependencyObject)e.OriginalSource);
      if (senderScrollBar != null)
      {
        return;
      }

      if (dragStartPointItem is null)
        return;

      e.Handled = true;
      ReleaseMouseCapture();

      Vector diff = dragStartPoint - mousePos;
      if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
          Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
      {
        var elem = cHelper.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);

        if (elem is not null && dragStartPointItem == elem && Math.Abs(diff.X) < 10)
          return;  // cannot drag on self 

        var matchingItem = dragStartPointItem;
        if (matchingItem is null)
          return;
        StringCollection filesScollection = new StringCollection();
        if (IsCurrent)
        {
          dragItems.Clear();
          dragItems.AddRange(SelectedItems.OfType<FileFolderDataBase>().ToList());
        }

        foreach (var item in dragItems)
        {
          if (item is FileFolderDataBase ffdObj)
            filesScollection.Add(ffdObj.FullPath);
        }

        if (filesScollection.Count < 1)
          return;

        var dataObj = new DataObject();
        try
        {
          var arr = new string[filesScollection.Count];
          filesScollection.CopyTo(arr, 0);

          // UseSetDataFileDrop puts a plain FileDrop string array on the data object. Otherwise
          // the StringCollection form is set and DragDropHelper.AppendDataObj adds to the same
          // object; a failure there is only sent to telemetry.
          if (Settings.Default.UseSetDataFileDrop)
          {
            dataObj.SetData(DataFormats.FileDrop, arr, true);
          }
          else
          {
            dataObj.SetFileDropList(filesScollection);
            try
            {
              DragDropHelper.AppendDataObj(dataObj, filesScollection);
            }
            catch (Exception ex)
            {
              Telemetry.TrackException(ex);
            }
          }

          CursorsCreate(filesScollection);
          DragDrop.AddGiveFeedbackHandler(this, Drag_GiveFeedback);
          DragDropEffects dragEffects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;
          if (Settings.Default.OpenFlyoutOnDrag)
          {
            WindowCommands.FlyoutCommand.Execute(true, this);
          }

          DragDrop.DoDragDrop(this, dataObj, dragEffects);
        }
        catch (Exception ex)
        {
          Serilog.Log.Error("Drop to external program: " + ex.Message);
        }
        finally
        {
          // The finally block removes the feedback handler and resets the cursor even when the
          // drag throws, and closes the flyout if it was opened.
          DragDrop.RemoveGiveFeedbackHandler(this, Drag_GiveFeedback);
          Mouse.OverrideCursor = null;
          if (Settings.Default.OpenFlyoutOnDrag)
          {
            WindowCommands.FlyoutCommand.Execute(false, this);
          }
        }

        dragStartPointItem = null;
      }
    }
    /// <summary>
    /// Builds the four drag cursors for the dragged paths, using this control's screen scale and
    /// DPI; Drag_GiveFeedback only switches among them.
    /// </summary>
    private void CursorsCreate(StringCollection dragSelection)
    {
      double screenScale = HelperUI.GetScreenScaleFromElementPosition(
          Window.GetWindow(this), this);
      var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
      CursorCopy = CursorHelper.CreateCursor(CursorDragType.Copy, dragSelection, screenScale, dpi);
      CursorMove = CursorHelper.CreateCursor(CursorDragType.Move, dragSelection, screenScale, dpi);
      CursorMore = CursorHelper.CreateCursor(CursorDragType.More, dragSelection, screenScale, dpi);
      CursorUnknownOperation = CursorHelper.CreateCursor(CursorDragType.Unknown, dragSelection, screenScale, dpi);
    }
    private Cursor CursorCopy = null;
    private Cursor CursorMove = null;
    private Cursor CursorMore = null;
    private Cursor CursorUnknownOperation = null;
    /// <summary>
    /// Custom cursors are used only for copy or move effects, while DragAlwaysMoves is on and
    /// HelperWindow.IsOCUnderCursor() is true. In that case Ctrl shows the copy cursor, Alt alone
    /// the more cursor, and anything else the move cursor. A cursor that failed to build leaves the
    /// default in place for that case. All other cases use system cursors.
    /// </summary>
    private void Drag_GiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
      if (e.Effects.HasFlag(DragDropEffects.Copy) || e.Effects.HasFlag(DragDropEffects.Move))
      {
        if (Settings.Default.DragAlwaysMoves && HelperWindow.IsOCUnderCursor())
        {
          if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
          {
            if (CursorCopy != null)
            {
              e.UseDefaultCursors = false;
              Mouse.SetCursor(CursorCopy);
            }
          }
          else if (Keyboard.Modifiers == ModifierKeys.Alt)
          {
            if (CursorMore != null)
            {
              e.UseDefaultCursors = false;
              Mouse.SetCursor(CursorMore);
            }
          }
          else
          {
            if (CursorMove != null)
            {
              e.UseDefaultCursors = false;
              Mouse.SetCursor(CursorMove);
            }
          }
        }
        else
        {
          e.UseDefaultCursors = true;
        }
      }
      else
      {
        e.UseDefaultCursors = true;
      }

      e.Handled = true;
    }
    /// <summary>
    /// Marks every global watcher event so far as consumed, so a new listing does not replay
    /// changes from before it started.
    /// </summary>
    private void SetFSWLastItem()
    {
      lastWatcherIndex = WatcherSingleton.Instance.ChangesCollection.Count;
    }

    /// <summary>
    /// Manually update files collection if FSW failed.
    /// </summary>
    private void ManuallyUpdateFilesCol()
    {
      // Compares the folder on disk with the list, starting from a snapshot of the list. Each
      // enumerated path that is already listed is struck from the snapshot, and each missing one
      // goes through LogFileCreated. Whatever is left in the snapshot no longer exists and goes
      // through LogFileDeleted. Example: list {a,b} and disk {b,c} create c and delete a.
      var filesCollecttemp = FilesCollection.ToList();

      var dirPath = pPath.path;

      var dirEnum = new DirectoryInfo(dirPath).EnumerateFileSystemInfos(
            DirectoryEnumerationOptions.ContinueOnException |
            DirectoryEnumerationOptions.BasicSearch |
            DirectoryEnumerationOptions.LargeCache);

      int added = 0;
      foreach (var dirItem in dirEnum)
      {
        var dirItemPath = dirItem.FullName;
        var distItemObj = FilesCollection.FindItem(dirItemPath);

        if (distItemObj is null)
        {
          LogFileCreated(dirItemPath);
          added++;
        }
        else
        {
          filesCollecttemp.Remove(distItemObj);
        }
      }

      foreach (var ffdItem in filesCollecttemp)
      {
        LogFileDeleted(ffdItem.FullPath);
      }

      if (Settings.Default.LogDetailedMessages)
        if (filesCollecttemp.Count > 0 || added > 0)
          Log.Information($"Manually added: {added}, removed: {filesCollecttemp.Count}");
    }


    /// <summary>
    /// Counts FSWBufferFlush calls. Every 50th call refreshes the displayed ages, and every 3rd
    /// call may run a manual re-sync.
    /// </summary>
    int _refreshCount = 0;
    /// <summary>
    /// Listing stamp. ClearAll and LogIn increment it; asynchronous producers capture it and drop
    /// their results when it has moved on. The watcher is handed the current value, so events from
    /// a watcher started for an older listing are skipped.
    /// </summary>
    long _listIteration = 0;

    /// <summary>
    /// Empties the queued file system changes and applies them to the current folder listing.
    /// Returns true when the watcher needs to be restarted.
    /// </summary>
    public bool FSWBufferFlush()
    {
      // With no path, a listing in progress or teardown under way, nothing is applied. The indexes
      // are not advanced either, so global events wait for a later call.
      if (pPath == null) return false;

      if (IsBusy || isClosing) return false;


      _refreshCount++;
      if (_refreshCount % 50 == 0 && IsCurrent)
        UpdateAgeOnVisibleItems();

      // Takes only the global events appended since the last call. For example, index 10 with 15
      // entries yields entries 10 to 14 and moves the index to 15.
      var AllItemsCollection = WatcherSingleton.Instance.ChangesCollection;
      var bareCount = AllItemsCollection.Count;
      var gitems = AllItemsCollection.Skip(lastWatcherIndex).Take(bareCount - lastWatcherIndex).ToList();
      lastWatcherIndex = bareCount;

      // Without per-pane watchers, new events for this path's drive are appended in the same way
      // through lastDriveWatcherIndex.
      if (!Settings.Default.UsePerPaneWatchers)
      {
        var itemsCollectionDrives = DrivesManager.Instance.GetChangesForDrive(pPath?.path);

        if (itemsCollectionDrives != null)
        {
          var groupCount = itemsCollectionDrives.Count;
          var ints = itemsCollectionDrives.Skip(lastDriveWatcherIndex).Take(groupCount - lastDriveWatcherIndex).ToList();
          lastDriveWatcherIndex = groupCount;

          gitems.AddRange(ints);
        }
      }

      // The pane watcher's queue is appended after the global events and then cleared. When the
      // queue is empty and the watcher cannot auto-update, every third call re-syncs the folder by
      // hand. A queue whose first event has ChangeType All also forces a re-sync, and the method
      // then returns without walking the gathered events.
      if (FswPanel is not null && FswPanel.fileQueue is not null)
      {
        if (FswPanel.fileQueue.IsEmpty)
        {
          if (!FswPanel.CanAutoUpdate && _refreshCount % 3 == 0)
            ManuallyUpdateFilesCol();
        }
        else
        {
          var queueStart = gitems.Count;
          gitems.AddRange(FswPanel.fileQueue);

          FswPanel.ClearFileQueue();

          var firstItem = gitems.ElementAtOrDefault(queueStart) as System.IO.FileSystemEventArgs;
          if (firstItem != null && firstItem.ChangeType == System.IO.WatcherChangeTypes.All)
          {
            try
            {
              ManuallyUpdateFilesCol();
            }
            catch (Exception ex)
            {
              Telemetry.TrackException(ex);
            }
            return false;
          }
        }
      }

      // A rename inside this folder updates or adds the item, while renaming the folder itself
      // returns true so the caller restarts the watcher. Other events are skipped when the watcher
      // stamp differs from _listIteration or the path lies outside this folder; a deletion of the
      // folder itself returns true instead. Names with invalid path characters are ignored.
      for (int i = 0; i < gitems.Count; i++)
      {
        var item = gitems[i];
        if (item is System.IO.RenamedEventArgs chea)
        {
          try
          {
            if (chea.Name is null) continue;
            if (cHelperFiles.ContainsInvalidPathCharacters(chea.Name)) continue;

            if (cHelperFiles.ContainsPath(chea.OldFullPath, pPath?.path))
              LogFileRenamed(chea.OldFullPath, chea.FullPath);
            else if (chea.OldFullPath.Equals(pPath?.path, StringComparison.InvariantCultureIgnoreCase))
            {
              return true;
            }
          }
          catch (System.IO.PathTooLongException)
          {
            // An over-long path only produces a hint that a manual refresh is needed; the loop
            // goes on with the next event.
            MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_RefreshRequiredPathLong);
          }
          continue;
        }

        if (item is System.IO.FileSystemEventArgs cea)
        {
          try
          {
            if (cHelperFiles.ContainsInvalidPathCharacters(cea.Name)) continue;

            if (FswPanel._listIteration != _listIteration || !cHelperFiles.ContainsPath(cea.FullPath, pPath?.path))
            {
              // Make sure this isn't our pane being removed
              if (cea.ChangeType == System.IO.WatcherChangeTypes.Deleted)
                if (cea.FullPath.Equals(pPath?.path, StringComparison.InvariantCultureIgnoreCase))
                {
                  return true;
                }
              continue;
            }

            switch (cea.ChangeType)
            {
              case System.IO.WatcherChangeTypes.Created:
                LogFileCreated(cea.FullPath);
                break;
              case System.IO.WatcherChangeTypes.Deleted:
                LogFileDeleted(cea.FullPath);
                break;
              case System.IO.WatcherChangeTypes.Changed:
                LogFileChanged(cea.FullPath);
                break;
            }
          }
          catch (Exception)
          {
          }
        }
      }

      swlisting.Stop();


      return false;
    }
    /// <summary>
    /// Runs under FLock. If the old path is listed, the item is renamed in place, or removed when
    /// the new name ends in .tmp and temp files are hidden. If it is not listed, the new path is
    /// added unless it already is or is a hidden .tmp file. For example, renaming a.txt to
    /// a.txt.tmp with HideTempFiles removes a.txt from the list.
    /// </summary>
    public void LogFileRenamed(string path1, string path2)
    {
      lock (FLock)
      {
        FileFolderDataBase setWatchitem = FindItem(path1);

        bool newTempFile = path2.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase) && Settings.Default.HideTempFiles;

        if (setWatchitem == null)
        {
          if (newTempFile) return;

          var itemNew = FindItem(path2);
          if (itemNew == null)
          {
            CreateFileFromPathFromWatcher(path2);
          }
          if (Settings.Default.LogDetailedMessages)
            Log.Information($"Renamed: {path1} into {path2}. { (itemNew == null ? "Item added" : "File was already updated") }");
        }
        else
        {

          if (newTempFile)
            FilesCollection.Remove(setWatchitem);
          else
            setWatchitem.UpdateFile(path2);

          if (Settings.Default.LogDetailedMessages)
            Log.Information($"Renamed: {path1} into {path2}. { (newTempFile ? "New file is temp: removed" : "Item updated") }");
        }
      }
    }

    /// <summary>
    /// Refreshes a listed item from disk. In a watched-files pane, an unlisted changed path is
    /// added as if it had been created; the lock is released before that call, and LogFileCreated
    /// takes it again.
    /// </summary>
    public void LogFileChanged(string path)
    {
      lock (FLock)
      {
        FileFolderDataBase setWatchItem3 = FindItem(path);
        if (setWatchItem3 != null)
        {
          setWatchItem3.UpdateFile(null);
          return;
        }
      }
      if (PanelContains == PanelContentTypes.WatchedFilesAndFolders)
        LogFileCreated(path);
    }
    /// <summary>
    /// Adds the path only when FindItem, which falls back to a case-insensitive match, finds
    /// nothing, so repeated create events add one item. Added items are also recorded in
    /// ChangedFilesCol.
    /// </summary>
    public void LogFileCreated(string path)
    {
      lock (FLock)
      {
        if (FindItem(path) == null)
        {
          var item = CreateFileFromPathFromWatcher(path);
          if (item != null)
          {
            this.ChangedFilesCol.Add(item);
            if (Settings.Default.LogDetailedMessages)
              Log.Information($"Created: {path}");
          }
        }
      }
    }

    /// <summary>
    /// Builds the item from disk and keeps ItemsTotal and ItemsTotalB in step; a null result from
    /// CreateFFDFromPath adds nothing.
    /// </summary>
    FileFolderDataBase CreateFileFromPathFromWatcher(string path)
    {
      var item = cHelperFiles.CreateFFDFromPath(path);
      
      if (item != null)
      {
        FilesCollection.Add(item);
        ItemsTotal++;
        ItemsTotalB += item.FileSizeLong;
        return item;
      }
      return null;
    }

    /// <summary>
    /// Adds a FileData built from fi and counts it in ItemsTotal, without adding its size to
    /// ItemsTotalB.
    /// </summary>
    void AddGhostItem(System.IO.FileSystemInfo fi)
    {
      lock (FLock)
      {
        FileData ghost = new FileData(fi);
        FilesCollection.Add(ghost);
        ItemsTotal++;
      }
    }

    /// <summary>
    /// Looks the item up by full path and then, for paths containing '~', by 8.3 short name. The
    /// totals are reduced, and nextKeyDownIndexToSelect keeps the largest index removed since the
    /// last arrow key. For example, removing the items at index 4 and then index 7 leaves 7, so a
    /// following Down selects whatever now sits at index 7, clamped to the last item.
    /// </summary>
    public void LogFileDeleted(string path)
    {
      lock (FLock)
      {
        FileFolderDataBase item = FindItem(path);
        if (item == null)
        {
          item = FindItemAs83(path);
        }
        if (item != null)
        {
          ItemsTotal--;
          ItemsTotalB -= item.FileSizeLong;
          if (nextKeyDownIndexToSelect != -1){
            nextKeyDownIndexToSelect = Math.Max(Items.IndexOf(item), nextKeyDownIndexToSelect);
          } else {
            nextKeyDownIndexToSelect = Items.IndexOf(item);
          }
          FilesCollection.Remove(item);
          if (ChangedFilesCol.Contains(item)) ChangedFilesCol.Remove(item);

          if (Settings.Default.LogDetailedMessages)
            Log.Information("Removed: " + path);

        }
      }
    }

    #endregion Drag and drop manager

    #region Keyboard

    /// <summary>
    /// In grid layout, Left and Right always are handled here by moving focus to the neighbouring
    /// container by index. When nothing is selected and a deletion left nextKeyDownIndexToSelect,
    /// Down or Right selects that index and Up or Left selects the one before it. Any key that gets
    /// past the early return resets the index to -1.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);

      if (ItemsLayout == ItemsLayouts.Grid)
      {
        if (e.Key == Key.Right)
        {
          if (e.OriginalSource is ListBoxItem item && ItemsControlFromItemContainer(item) == this)
          {
            int indx = ItemContainerGenerator.IndexFromContainer(item);
            if (indx + 1 < Items.Count)
            {
              var nextItem = ItemContainerGenerator.ContainerFromIndex(indx + 1) as Visual;
              System.Windows.Input.Keyboard.Focus(nextItem as IInputElement);
            }
          }
          e.Handled = true;
        }
        else if (e.Key == Key.Left)
        {
          if (e.OriginalSource is ListBoxItem item && ItemsControlFromItemContainer(item) == this)
          {
            var indx = ItemContainerGenerator.IndexFromContainer(item);
            if (indx > 0)
            {
              var prevItem = ItemContainerGenerator.ContainerFromIndex(indx - 1) as Visual;
              System.Windows.Input.Keyboard.Focus(prevItem as IInputElement);
            }
          }
          e.Handled = true;
        }
      }

      if (nextKeyDownIndexToSelect == -1 || SelectedItems.Count > 0 || Items.Count == 0) return;
      if (e.Key == Key.Down)
      {
        FocusSelectedFile(true);
        e.Handled = true;
      }
      else if (e.Key == Key.Up)
      {
        nextKeyDownIndexToSelect--;
        FocusSelectedFile(true);
        e.Handled = true;
      }
      if (ItemsLayout == ItemsLayouts.Grid)
      {
        if (e.Key == Key.Left)
        {
          nextKeyDownIndexToSelect--;
          FocusSelectedFile(true);
          e.Handled = true;
        }
        else if (e.Key == Key.Right)
        {
          FocusSelectedFile(true);
          e.Handled = true;
        }
      }
      nextKeyDownIndexToSelect = -1;
    }

    /// <summary>
    /// Shortcuts act on key release. DebugInfo shows the selected item's shell info tip, path,
    /// culture settings and all properties in a dialog; for files it adds what is locking them, and
    /// for folders it saves directory info instead. QuickTag tags the selection and redraws it.
    /// </summary>
    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);
      _backspaceEnabled = true;

      if (ShortcutManager.Matches(e.Key, "DebugInfo"))
      {
        try
        {
          var info = "";
          if (SelectedItem != null && SelectedItem is FileFolderDataBase ffd)
          {
            using (var shellBrowser = new Jam.Shell.ShellBrowser(ffd.FullPath))
            {
              var infoTip = shellBrowser.GetInfoTip();
              info = infoTip + Environment.NewLine;
              if (ffd.IsFolder)
                info += cHelper.ParseFolderSizeTest(infoTip);
            }
            info = info + ffd.FullPath + Environment.NewLine;
            info = info + "InstalledUICulture: " + CultureInfo.InstalledUICulture?.ToString() + Environment.NewLine;
            info = info + "CurrentUICulture: " + CultureInfo.CurrentUICulture?.ToString() + Environment.NewLine;
            info = info + "DefaultThreadCurrentUICulture: " + CultureInfo.DefaultThreadCurrentUICulture?.ToString() + Environment.NewLine;
            info = info + "CurrentCulture: " + CultureInfo.CurrentCulture?.ToString() + Environment.NewLine;
            info = info + "For debuging: " + Environment.NewLine;
            info += Environment.NewLine;
            info += ColumnsHelper.GetAllProperties4(ffd.FullPath);
            info += Environment.NewLine;
            if (cHelperFiles.DirectoryExists(ffd.FullPath))
              V3.DebugHelper.SaveDirInfoAsText(ffd.FullPath);
            else
              info += cHelperFiles.LogWhatIsLockingSettings(ffd.FullPath, false, true);

            var messageBox = new SimpleMessageBox(info, MessageBoxButton.OK, null);
            messageBox.ShowDialog();
          }
        }
        catch (Exception ex)
        {
          this.Dispatcher?.BeginInvoke((Delegate)new Action(() => MessageBox.Show(ex.Message)));
        }
      }
      else if (ShortcutManager.Matches(e.Key, "QuickTag"))
      {
        cHelper.AssignTagToFilesQuick(cHelper.GetSelectedFilesAsStringCollection(this));
        RedrawSelectedItems();
      }

      switch (e.Key)
      {
        case Key.Delete:
          // Shift+Delete deletes permanently; a plain Delete recycles.
          var operation = Keyboard.Modifiers == ModifierKeys.Shift ? FileOperations.DeletePerm : FileOperations.Recycle;
          // With VKeyboardAllow at 1, any Delete event is accepted. Otherwise, when neither key
          // read through GetAsyncKeyState reports down, the event is treated as synthesized: a
          // value of 0 asks once and stores 1 or -1, and -1 ignores it with a logged error.
          if (Settings.Default.VKeyboardAllow != 1)
          {
            // Check if the physical delete keys are pressed
            var deleteKeyDown = Vanara.PInvoke.User32.GetAsyncKeyState(46) != 0;
            var decimalKeyDown = Vanara.PInvoke.User32.GetAsyncKeyState(110) != 0;
            if (!deleteKeyDown && !decimalKeyDown)
            {
              if (Settings.Default.VKeyboardAllow == 0)
              {
                Log.Information("Delete virtual key press. Window active: " + Window.GetWindow(this).IsActive.ToString());
                var dialog = new SimpleMessageBox(Properties.Resources.DLG_YN_AllowVirtualDelKey, MessageBoxButton.YesNo, null);
                if (dialog.ShowDialog() == true)
                {
                  Settings.Default.VKeyboardAllow = 1;
                  Settings.Default.Save();
                }
                else
                {
                  Settings.Default.VKeyboardAllow = -1;
                  Settings.Default.Save();
                  return;
                }
              }
              else if (Settings.Default.VKeyboardAllow == -1)
              {
                MyEventAggregator.LogError2("Delete virtual key press. Ignored because VKeyboardAllow=-1 in MelratraV3.json");
                return;
              }
            }
          }
          DeleteFilesCommand.Execute(operation);
          return;
        case Key.Up:
        // Plain Up or Down with nothing selected focuses the item under the top of the viewport
        // rather than the first item.
        case Key.Down:
          if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control)
              && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)
              && !Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
            FocusSelectedFileOrFocusOffset();
          return;
        case Key.Apps:
          FilesCommands.OpenContextMenuCommand.Execute(null, null);
          return;
        // Ctrl with plus or minus changes the grid zoom by one column step, as Ctrl+wheel does;
        // other views ignore it.
        case Key.Add:
        case Key.Subtract:
        case Key.OemPlus:
        case Key.OemMinus:
          if (Keyboard.Modifiers == ModifierKeys.Control)
          {
            if (ListBoxFileViewDesignSource == null || ListBoxFileViewDesignSource.FileViewType != FileViewTypes.Grid)
              return;

            ChangeGridViewZoom(e.Key == Key.OemPlus || e.Key == Key.Add);
          }
          return;
      }
    }

    /// <summary>
    /// Forces each selected file or folder item to redraw, for example after QuickTag changed its
    /// tags.
    /// </summary>
    private void RedrawSelectedItems()
    {
      foreach (var item in SelectedItems)
      {
        if (item is FileFolderDataBase ffd)
          ffd.UpdateView(true);
      }
    }

    #endregion Keyboard

    #region ScrollIntoView & FocusSelectedFile
    /// <summary>
    /// The pane watcher starts only when per-pane watchers are enabled or the path is on the OS
    /// drive. The current _listIteration is handed over first, so FSWBufferFlush can tell its
    /// events from those of an older watcher. Failures are logged and the pane is left without live
    /// updates.
    /// </summary>
    internal void RestartWatcher()
    {
      if (pPath == null) return;

      // If we have a watcher, update it. If not, enable it, only if per folder watcher is on.
      if (Settings.Default.UsePerPaneWatchers || pPath.path.StartsWith(ResourcesHelper.OsDriveLetter, StringComparison.OrdinalIgnoreCase))
      {
        try
        {
          if (FswPanel != null)
          {
            FswPanel._listIteration = _listIteration;
            FswPanel.StartWatching(pPath.path);
          }
        }
        catch (Exception ex)
        {
          Log.Error(ex.TrimException());
          Telemetry.TrackException(ex);
        }
      }
    }

    /// <summary>
    /// Waits FSWDelay milliseconds only when the setting is between 1 and 2999. The watcher is then
    /// restarted only if the pane still shows the same path, so a quick navigation away does not
    /// start watching the old folder.
    /// </summary>
    async void RestartWatcherWithDelay(string path)
    {
      var delayMs = Settings.Default.FSWDelay;
      if (delayMs > 0 && delayMs < 3000)
        await Task.Delay(delayMs).ConfigureAwait(true); // Hopefully increase watcher stability

      if (pPath?.path == path)
      {
        RestartWatcher();
      }
    }
    internal void StopWatcher()
    {
      FswPanel?.Stop();
    }

    /// <summary>
    /// True when the first character is a backslash, so both \\server\share and the root \ count;
    /// an empty string throws from Substring.
    /// </summary>
    public bool isUNCPath(string mypath)
    {
      if (mypath.Substring(0, 1) == "\\")
        return true;
      return false;
    }

    /// <summary>
    /// Centers the selected item by default. With nothing selected, ScrollIntoView(0) is called
    /// instead, and errors are swallowed.
    /// </summary>
    private void ScrollToSelected(bool centerIt = true)
    {
      try
      {
        var selected = SelectedItem;
        if (selected != null)
        {
          if (centerIt)
            ScrollIntoViewCenter(selected);
          else
            ScrollIntoView(selected);
        }
        else
          ScrollIntoView(0);
      }
      catch (Exception)
      {
      }
    }

    #endregion

    #region Listing output
    /// <summary>
    /// Runs on the dispatcher once a folder listing ends. Notifications are re-enabled and the
    /// listing blocker is cleared. An empty result sets the watermark to hidden entries, no access,
    /// or the error text. The watcher is then restarted after its delay. Selection is restored from
    /// SelectedFile or SelectedFiles; failing those, the saved scroll percentage is applied, or the
    /// list scrolls to the top and applies the focus action.
    /// </summary>
    private void OnFinally()
    {
      FilesCollection.EnableNotifications();
      Blockers.ListingInProgress = false;

      if (ItemsTotal == 0)
      {
        FilesCollection.Refresh();
        this.Watermark = Properties.Resources.Watermark_Empty;
        if (WatermarkContentHolder != null)
        {
          WatermarkContentHolder.Content = null;
        }

        var path = String.Empty;
        try
        {
          path = pPath.path;
          if (path.Length > 1)
          {
            // A path whose last character is whitespace gets a backslash appended, as ListFiles
            // does, before it is enumerated.
            if (string.IsNullOrWhiteSpace(path[path.Length - 1].ToString()))
              path += '\\';
          }
          var anything = Directory.EnumerateFileSystemEntries(path,
            DirectoryEnumerationOptions.AsLongPath | DirectoryEnumerationOptions.LargeCache, PathFormat.LongFullPath).Any();
          if (anything)
            Watermark = Properties.Resources.Watermark_ContainsHidden + ' ' + '(' + ShortcutManager.GetLocalizedShortcut("ToggleHidden") + ')';
        }
        catch (System.UnauthorizedAccessException)
        {
          if (cHelperFiles.IsNetworkPath(path))
          {
            Watermark = Properties.Resources.Watermark_NoAccess;
            if (WatermarkContentHolder != null)
            {
              WatermarkContentHolder.Content = new System.Windows.Controls.Button()
              {
                Content = Properties.Resources.LoginAs,
                Command = WindowCommands.LoginNetworkCommand
              };
            }
          }
          else
          {
            if (cHelper.IsAdministrator())
              Watermark = Properties.Resources.Watermark_NoAccess;
            else
              Watermark = Properties.Resources.Watermark_NoAccessTryElevating;
          }

          // The no-access branch returns here, after clearing busy, and skips the watcher restart
          // and selection restore below.
          FilesCollection.Refresh();
          IsBusy = false;

          return;
        }
        catch (Exception ex)
        {
          // One specific HResult is not reported. Every other failure is logged and shown, with a
          // WSL-specific message for WSL paths. In both cases the exception message becomes the
          // watermark.
          if (ex.HResult != -2147024893)
          {
            Log.Error(ex.Message);
            if (cHelperFiles.IsWSL(path))
              MyEventAggregator.LogError2(Properties.Resources.MSG_E_ErrorOpeningWSLPath, path);
            else
              MyEventAggregator.LogError2(Properties.Resources.MSG_E_ErrorOpeningPath, path);
          }
          FilesCollection.Refresh();
          IsBusy = false;
          this.Watermark = ex.Message;
        }
      }
      else
      {
        if (WatermarkContentHolder != null)
        {
          WatermarkContentHolder.Content = null;
        }
      }

      try
      {
        if (pPath?.path is not null && pPath.PathCheckedState != PathCheckedStates.Notexist)
        {
          RestartWatcherWithDelay(pPath.path);
        }

      }
      catch (Exception ex)
      {
        Telemetry.TrackException(ex);
      }

      if (pPath is not null)
      {
        // A single SelectedFile takes priority. In the current pane the dispatcher is flushed so
        // the container exists before keyboard focus moves to it.
        if (!string.IsNullOrWhiteSpace(pPath.SelectedFile))
        {
          SelectFileFromFullPath(pPath.SelectedFile, false, null);


          if (IsCurrent)
          {
            DispatcherHelper.FlushDispatcherTemp(this);

            if (IsKeyboardFocusWithin)
              KeyboardFocusFirstItem(pPath.postBindAction == PostBindActions.SelectFirst);
          }
        }
        else if (pPath.SelectedFiles.Count == 1)
        {
          // A single entry in SelectedFiles is selected and the list is emptied; several entries
          // are selected together in the next branch.
          SelectFileFromFullPath(pPath.SelectedFiles[0], false);
          pPath.SelectedFiles.Clear();
        }
        else
        {
          // Need to do this before flush
          try
          {
            if (pPath.SelectedFiles.Count > 0)
              SelectFromSelectedFiles();
          }
          catch (Exception ex)
          {
            Telemetry.TrackException(ex);
          }

          // Restores a saved scroll position as offset = ScrollPercentage x ScrollableHeight; for
          // example, 0.25 of 1,200 gives 300. After layout, the middle item container found under
          // the scroll viewer becomes anchor and keyboard focus, and is selected when
          // SelectFirstItem is on. With ten containers that is index 5, the sixth.
          if (pPath?.ScrollPercentage != 0)
          {
            DispatcherHelper.FlushDispatcher(this);
            if (FilesScrollViewer is not null && pPath is not null)
            {
              FilesScrollViewer.ScrollToVerticalOffset(pPath.ScrollPercentage * FilesScrollViewer.ScrollableHeight);

              DispatcherHelper.FlushDispatcher(this);

              var items = cHelper.FindVisualChildren<ListBoxItem>(FilesScrollViewer);
              if (items.Count() > 1)
              {
                var elem = items.ElementAt(Math.Min(items.Count() / 2, items.Count()));
                if (elem is not null)
                {
                  SetAnchor(elem.Content);
                  System.Windows.Input.Keyboard.Focus(elem);
                  if (Settings.Default.SelectFirstItem)
                    elem.IsSelected = true;
                }
              }
            }
            else
              return;
          }
          else if (FilesScrollViewer is not null && pPath is not null)
          {
            var a = FilesScrollViewer.VerticalOffset;
            if (a != 0)
              FilesScrollViewer.ScrollToVerticalOffset(0);
            if (pPath.postBindAction == PostBindActions.FocusFirst)
              KeyboardFocusFirstItem();
            else if (pPath.postBindAction == PostBindActions.SelectFirst)
            {
              KeyboardFocusFirstItem(true);
            }
          }
        }
      }

      // In a single panel, FocusFirstInVertical moves keyboard focus to the first item after all
      // the restoring above.
      if (IsSinglePanel && pPath?.postBindAction == PostBindActions.FocusFirstInVertical)
        KeyboardFocusFirstItem();

      // The busy and disk-waking indicators are cleared only now, after selection is restored;
      // then the cover image is looked up.
      IsBusy = false;
      WakingUpDiskVisibility = Visibility.Collapsed;


      CoverUpdate();
      swlisting.Stop();
    }

    /// <summary>
    /// Selects every path in pPath.SelectedFiles that has a listed item; unknown paths are skipped.
    /// </summary>
    private void SelectFromSelectedFiles()
    {
      List<FileFolderDataBase> filesselected = new();
      foreach (var file in pPath.SelectedFiles)
      {
        var f = FilesCollection.FindItem(file);
        if (f != null)
          filesselected.Add(f);
      }
      SetSelectedItems(filesselected);
    }

    /// <summary>
    /// Looks for a folder background image on the FactorySTA.MyStaPreview scheduler. With
    /// SearchHiddenBackgroundImage, the first existing name from the fixed list wins, folder.jpg
    /// before cover.jpg and so on. Otherwise the image must be a listed item matched through the
    /// helper's candidate paths. The path and listing stamp are captured up front, so a late result
    /// for an earlier listing is discarded.
    /// </summary>
    private void CoverUpdate()
    {
      
      if (Settings.Default.ShowFolderBackgroundImage)
      {
        if (pPath is null || pPath.path is null) return;
        var pathFromRequest = pPath.path;
        var invokingListIteration = _listIteration;
        Task.Factory.StartNew(() =>
            {
              if (Settings.Default.SearchHiddenBackgroundImage)
              {
                string[] images = new string[]
                  {"folder.jpg", "cover.jpg", "front.jpg", "AlbumArtSmall.jpg", "default.jpg", "movie.jpg", "poster.jpg", "background.jpg"};
                for (int i = 0; i < images.Length; i++)
                {
                  var fullPath = Path.Combine(pathFromRequest, images[i]);
                  if (cHelperFiles.FileExists(fullPath))
                  {
                    CoverUpdateImage(fullPath, invokingListIteration);
                    break;
                  }
                }
                return;
              }
              try
              {
                var fullPaths = cHelperFiles.GetCoverImageFullpathsForFolder(pathFromRequest);
                var currFile = FilesCollection.FindItem(fullPaths);
                if (currFile is not null)
                    CoverUpdateImage(currFile.FullPath, invokingListIteration);
              }
              catch (Exception ex)
              {
                  Telemetry.TrackException(ex);
              }
            }, System.Threading.CancellationToken.None,
            System.Threading.Tasks.TaskCreationOptions.None,
            FactorySTA.MyStaPreview);
      }
    }
    /// <summary>
    /// Reads the image once with DelayCreation to learn its pixel height. Anything taller than 256
    /// px is decoded again at a height of 256, so a 3000x2000 photo becomes about 384x256. The
    /// bitmap and brush are frozen, which lets the worker thread hand them to the dispatcher; the
    /// dispatcher applies them only if the listing stamp is unchanged. Unreadable images leave the
    /// cover as it was.
    /// </summary>
    private void CoverUpdateImage(string imgPath, long invokingListIteration)
    {
      BitmapImage btm = new BitmapImage();
      try
      {
        btm.BeginInit();
        btm.CreateOptions = BitmapCreateOptions.DelayCreation;
        btm.CacheOption = BitmapCacheOption.OnLoad;
        btm.UriSource = new Uri(imgPath);
        btm.EndInit();

        if (btm.PixelHeight > 256)
        {
          btm = new BitmapImage();
          btm.BeginInit();
          btm.CacheOption = BitmapCacheOption.OnLoad;
          btm.UriSource = new Uri(imgPath);
          btm.DecodePixelHeight = 256;
          btm.EndInit();
        }

        btm.Freeze();

        var imgBrush = new ImageBrush(btm);
        imgBrush.Stretch = Stretch.UniformToFill;
        imgBrush.Freeze();
        this.Dispatcher?.BeginInvoke((Delegate)new Action(() =>
        {
          if (invokingListIteration == _listIteration)
            CoverImage = imgBrush.ImageSource;
        }), System.Windows.Threading.DispatcherPriority.Background);
      }
      catch (Exception)
      {
      }
    }

    

    /// <summary>
    /// Without an additional file, an item that already is the only selection returns early;
    /// otherwise multi-select modes start from an empty selection. An unlisted path in a files pane
    /// is created on the spot when it exists and its parent is the current folder, keeping the
    /// totals in step. Scrolling is posted at Background priority: the current pane centers and
    /// focuses the item, other panes only scroll to it. additionalFileToSelect is added afterwards,
    /// which is how AddToSelection keeps the old file selected.
    /// </summary>
    internal void SelectFileFromFullPath(string path, bool focus, string additionalFileToSelect = null)
    {
      if (string.IsNullOrEmpty(additionalFileToSelect))
      {
        if (SelectedItems.Count == 1)
        {
          var f = SelectedItem as FileFolderDataBase;
          if (f is not null && f.FullPath.Equals(path))
            return;
        }

        if (SelectionMode != SelectionMode.Single)
          SelectedItems.Clear();
      }

      if (string.IsNullOrWhiteSpace(path)) return;

      lock (FLock)
      {
        var ffd = FindItem(path);
        if (ffd == null)
        {
          try
          {
            if (PanelContains == PanelContentTypes.FilesAndFolders)
            {
              var parentDir = Path.GetDirectoryName(path);
              if (parentDir == pPath.path && cHelperFiles.FileOrFolderExists(path))
              {
                ffd = cHelperFiles.CreateFFDFromPathForced(path);

                if (ffd is not null)
                {
                  Log.Information($"Created new item: {path}{(ffd.IsHidden ? " (H)" : String.Empty)}");
                  FilesCollection.Add(ffd);
                  ItemsTotal++;
                  ItemsTotalB += ffd.FileSizeLong;
                }
              }
            }
          }
          catch (Exception ex)
          {
            Telemetry.TrackException(ex);
          }
        }

        if (ffd is not null)
        {
          if (SelectionMode != SelectionMode.Single)
          {
            SetAnchor(null);
            SelectedItems.Add(ffd);
          }
          else
          {
            SelectedItem = ffd;
          }

          try
          {
            Application.Current.Dispatcher?.BeginInvoke((Delegate)new Action(() =>
            {
              if (IsCurrent)
              {
                ScrollIntoViewCenter(ffd);
                FocusSelectedFile(false);
              }
              else
              {
                ScrollIntoView(ffd);
              }
            }), System.Windows.Threading.DispatcherPriority.Background);
            
          }
          catch (Exception)
          {
          }
        }

        if (!string.IsNullOrEmpty(additionalFileToSelect))
        {
          var fi = FindItem(additionalFileToSelect);
          if (fi is not null)
          {
            SelectedItems.Add(fi);
          }
        }
      }

      if (focus)
        FocusSelectedFile(false);
    }
    /// <summary>
    /// Tries an exact dictionary lookup first. On a miss, a linear scan compares full paths
    /// ignoring case, so C:\A.txt finds an item stored as c:\a.txt, at a cost proportional to the
    /// list length.
    /// </summary>
    private FileFolderDataBase FindItem(string path)
    {
      int i = 0;
      FileFolderDataBase fileItem = FilesCollection.FindItem(path);
      if (fileItem != null) return fileItem;

      // Case insensitive search
      while (i < FilesCollection.Count)
      {
        FileFolderDataBase item = FilesCollection[i];
        if (item.FullPath != null && item.FullPath.Equals(path, StringComparison.InvariantCultureIgnoreCase))
          return item;
        i++;

      }
      return null;
    }

    /// <summary>
    /// Only paths that contain '~' and lie in the current folder of a files pane are tried. Their
    /// file name is compared with each item's Short83name, for example PROGRA~1.
    /// </summary>
    private FileFolderDataBase FindItemAs83(string path)
    {
      if (!path.Contains('~'))
        return null;

      int i = 0;
      if (PanelContains == PanelContentTypes.FilesAndFolders)
      {
        if (pPath?.path != null && Path.GetDirectoryName(path).Equals(pPath.path))
        {
          var name = Path.GetFileName(path);
          while (i < FilesCollection.Count)
          {
            FileFolderDataBase item = FilesCollection[i];
            if (item.Short83name != null && item.Short83name == name)
              return item;
            i++;
          }
        }
      }
      return null;
    }
    /// <summary>
    /// Finds a drive by path ignoring case, or a computer entry through IsTheSameAs; WSL roots
    /// never match. An unknown computer name gets a new ComputerData, which is added to the shared
    /// drives list and returned at once. Its DNS lookup runs on the thread pool and later fills in
    /// the entry or marks it as not existing. The body has no await, so the returned task is
    /// already complete.
    /// </summary>
    public async Task<object> FindDriveItem(string path)
    {
      if (cHelperFiles.IsWSLRoot(path))
        return null;

      for (int i = 0; i < DrivesManager.Instance.DrivesCollection.Count; i++)
      {
        if (DrivesManager.Instance.DrivesCollection[i] is DriveData driveFind)
        {
          if (driveFind.DrivePath.Equals(path, StringComparison.InvariantCultureIgnoreCase))
            return driveFind;
        }
        else if (DrivesManager.Instance.DrivesCollection[i] is ComputerData compFind)
        {
          if (compFind.IsTheSameAs(path))
            return compFind;
        }
      }

      if (cHelperFiles.IsComputerName(path))
      {
        string itemComp = Path.GetPathRoot(path);
        try
        {
          ComputerData cd = new ComputerData(itemComp);
          DrivesManager.Instance.DrivesCollection.Add(cd);

          
          // Leading backslashes are stripped for the DNS lookup, so \\server becomes server.
          var cleanedIPName =
            new string(path.SkipWhile(c => c == '\\').ToArray());
          var task = Task.Run(() =>
              {
                IPHostEntry iPHostEntry;
                try
                {
                  iPHostEntry = Dns.GetHostEntry(cleanedIPName);
                  cd.Update(iPHostEntry);
                }
                catch (Exception ex)
                {
                  // Computer is not in dns
                  if (cleanedIPName == "vmware-host")
                  {
                    cd.IP = "";
                    return;
                  }
                  // For one HResult the exception message is stored as the IP. Every failure
                  // except the host name checked above is logged and marks the entry as not
                  // existing; that host name gets an empty IP instead.
                  if (ex.HResult == -2147467259)
                    cd.IP = ex.Message;
                  MyEventAggregator.LogError2(ex.Message);
                  cd.Exists = false;
                }
              }
          );

          return cd;
        }
        catch
        {
          return null;
        }
      }
      
      return null;
    }

    /// <summary>
    /// Type-to-filter. Text containing a letter, a digit, one of . , - _ ( ) or the backspace
    /// character (which \b means inside a regex character class) is sent to FilterByLetter and
    /// consumed. Drives panes skip this.
    /// </summary>
    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
      base.OnPreviewTextInput(e);
      if (PanelContains == PanelContentTypes.Drives)
        return;

      var exp = Regex.Match(e.Text, @"[\p{L}\b0-9\.,\-_\(\)]", RegexOptions.IgnoreCase);
      if (exp.Success)
      {
        FilterByLetter(e.Text);
        e.Handled = true;
        return;
      }
      
      return;

    }

    /// <summary>
    /// While filtering, Space appends a space unless Ctrl is held or UsePreviewWindow is on. Escape
    /// clears an active filter. An auto-repeated Backspace is swallowed when no filter is active.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      _backspaceEnabled = false;

      if (IsFiltering && e.Key == Key.Space)
      {
        if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && !Settings.Default.UsePreviewWindow)
          FilterByLetter(" ");
      }

      switch (e.Key)
      {
        case Key.Back:
          if (e.IsRepeat && !IsFiltering && !_backspaceEnabled)
            e.Handled = true;
          break;
        case Key.Escape:
          if (IsFiltering)
          {
            FilterClear();
            e.Handled = true;
          }
          break;
      }
    }

    internal bool IsFiltering => FilterText.Length > 0;
    /// <summary>
    /// Edits FilterText and rebuilds the view filter. A space or backspace on an empty filter is
    /// ignored, and no character is added to an empty list. One character matches names that start
    /// with it; more characters match names that contain them. A leading dot filters files by the
    /// start of Extension and hides folders. Backspacing to empty clears the filter, and the
    /// selection is refocused after each change.
    /// </summary>
    public void FilterByLetter(string letter)
    {
      if (letter == " " && FilterText.Length == 0)
        return;
      if (letter == "\b" && FilterText.Length == 0)
        return;

      if (letter == "\b")
        FilterText = FilterText.Substring(0, FilterText.Length - 1);
      else
      {
        if (FilesCollection.Count == 0)
          return;
        FilterText += letter.ToLower();
      }

      if (FilterText.Length == 1)
        FilterTitle = Properties.Resources.Filter_StartsWith;
      else
        FilterTitle = Properties.Resources.Filter_Contains;

      if (FilterText.Length == 0)
      {
        FilterClear();
        return;
      }

      var filt = FilterText.ToLower();

      if (filt.Substring(0, 1) == ".")
      {
        FilterTitle = Properties.Resources.Filter_Extension;
        FilesItemsSorter.ItemCollectionView.Filter = o =>
        {
          var obj = o as FileFolderDataBase;
          if (obj != null)
          {
            if (obj.IsFolder) return false;
            if (obj.Extension.Length > 1)
              return obj.Extension.StartsWith(filt, StringComparison.OrdinalIgnoreCase);
          }
          return false;
        };
      }
      else
      {
        FilesItemsSorter.ItemCollectionView.Filter = o =>
        {
          var obj = o as FileFolderDataBase;
          if (obj != null)
          {
            if (filt.Length == 1)
              return obj.FileNameWithExt.StartsWith(filt,
                StringComparison.OrdinalIgnoreCase);
            else
              return obj.FileNameWithExt.IndexOf(filt,
                StringComparison.OrdinalIgnoreCase) != -1;
          }
          else
          {
            return false;
          }
        };
      }

      FocusSelectedFile(true);
    }

    /// <summary>
    /// Returns early when no view filter is set; otherwise it removes the filter, empties both
    /// filter texts and refocuses the selection.
    /// </summary>
    private void FilterClear()
    {
      if (FilesItemsSorter.ItemCollectionView.Filter == null)
        return;
      if (FilesItemsSorter is not null)
        FilesItemsSorter.ItemCollectionView.Filter = null;
      FilterText = "";
      FilterTitle = "";
      FocusSelectedFile(true);
    }

    /// <summary>
    /// Shifts the pending arrow-key index by i.
    /// </summary>
    internal void NextKeyDownIndexToSelectFocusShift(int i)
    {
      nextKeyDownIndexToSelect += i;
    }

    /// <summary>
    /// With no selection, focus goes to the scroll viewer; otherwise it goes to the selected item's
    /// container, if one exists.
    /// </summary>
    internal void FocusSelectedFileOrScrollviewer()
    {
      if (SelectedItems.Count == 0)
      {
        FilesScrollViewer?.Focus();
        return;
      }

      this.Focus();
      (ItemContainerGenerator.ContainerFromItem(SelectedItem) as ListBoxItem)?.Focus();
    }

    /// <summary>
    /// An empty list focuses the scroll viewer and returns null. With nothing selected and
    /// selectFirstIfNoneSelected set, a positive pending index is selected, clamped to the last
    /// item (index 9 with 5 items selects 4); failing that the reflected anchor index is used, else
    /// the first item. If the container is not generated yet, the dispatcher is flushed once and
    /// the lookup repeated.
    /// </summary>
    internal ListBoxItem FocusSelectedFile(bool selectFirstIfNoneSelected)
    {
      if (Items.Count == 0)
      {
        FilesScrollViewer?.Focus();
        return null;
      }

      if (SelectedItems.Count == 0)
      {
        if (!selectFirstIfNoneSelected) return null;

        if (nextKeyDownIndexToSelect > 0)
        {
          SelectedIndex = Math.Min(Items.Count - 1, nextKeyDownIndexToSelect);
        }
        else
        {
          var anchorIndex = GetAnchorIndex();
          if (anchorIndex != -1)
          {
            SelectedIndex = anchorIndex;
          }
          else
          {
            SelectedItem = Items[0];
          }
        }
      }

      ScrollToSelected();
      if (SelectedItem is not null)
      {
        var lbItem = ItemContainerGenerator.ContainerFromItem(SelectedItem) as ListBoxItem;
        
        if (lbItem is null)
        {
          DispatcherHelper.FlushDispatcherTemp(this);
          lbItem = ItemContainerGenerator.ContainerFromItem(SelectedItem) as ListBoxItem;
        }

        Focus();
        lbItem?.Focus();
        return lbItem;
      }

      return null;
    }

    /// <summary>
    /// With no selection, the item at point (20,12) of the scroll viewer, the top visible row, gets
    /// keyboard focus. It is briefly selected while focusing and then deselected, leaving focus
    /// without a selection. With a selection, the selected item is scrolled into view without
    /// centering and its container is focused.
    /// </summary>
    private ListBoxItem FocusSelectedFileOrFocusOffset()
    {
      TryUpdateLayout();
      if (Items.Count == 0)
        return null;

      if (SelectedItems.Count == 0)
      {
        try
        {
          var point = FilesScrollViewer.TransformToAncestor(this).Transform(new Point(20, 12));
          var item = Extensions.GetItemAt(this, point);
          if (item != null)
          {
            item.IsSelected = true;
            item.Focus();
            Keyboard.Focus(item);
            item.IsSelected = false;
            return item;
          }
        }
        catch
        {
        }
        return null;
      }

      ScrollToSelected(false);
      this.Focus();
      var lbItem = ItemContainerGenerator.ContainerFromItem(SelectedItem) as ListBoxItem;
      lbItem?.Focus();
      return lbItem;
    }

    /// <summary>
    /// Packs two 16-bit values as hiWord&lt;&lt;16 | loWord&amp;0xffff; for example, lo 5 and hi 2
    /// give 131077.
    /// </summary>
    private static int MakeParam(int loWord, int hiWord) => (hiWord << 16) | (loWord & 0xffff);

    #endregion Listing output

    #region Dictionaries and PathParameters

    /// <summary>
    /// Resets per-listing state. Incrementing _listIteration invalidates every result still pending
    /// from the previous listing, and SetFSWLastItem skips watcher events from before this point.
    /// </summary>
    private void ClearAll()
    {
      FilterClear();
      ItemsTotal = 0;
      ItemsTotalB = 0;
      _listIteration++;
      SetFSWLastItem();
      CoverImage = null;
      Watermark = "";
      if (WatermarkContentHolder != null)
      {
        WatermarkContentHolder.Content = null;
      }
      ChangedFilesCol.Clear();
    }

    /// <summary>
    /// Applies the view saved for this folder. The root path gets WrapPanel in a single panel when
    /// there is no saved view or it is a grid view, List otherwise, and returns. A saved view with
    /// both design and sort restores them. Without one, the default sort and view apply, and an
    /// unseen folder switches to thumbnails when at least half of its sampled files are media.
    /// UpdateItemsLayout then recomputes the layout.
    /// </summary>
    internal void LoadViewForCurrentDir()
    {
      if (pPath is null)
        return;

      FolderView folderView;
      if (Settings.Default.LogDetailedMessages)
      {
        var sw = new Stopwatch();
        sw.Start();
        folderView = FolderViewDB.Instance.LoadFolderView(pPath.path);
        sw.Stop();
        Log.Information($"Getting view for {pPath.path} took {sw.ElapsedMilliseconds}ms");
      }
      else
        folderView = FolderViewDB.Instance.LoadFolderView(pPath.path);

      if (pPath.path == "\\")
      {
        if (IsSinglePanel)
        {
          if (folderView is null || folderView.FVD.ToLower().Contains("grid"))
          {
            ItemsLayout = ItemsLayouts.WrapPanel;
            return;
          }
        }
        ItemsLayout = ItemsLayouts.List;
        return;
      }
      else if (folderView != null && folderView.FVD != null && folderView.SD != null)
      {
        if (FilesItemsSorter.Sorting is not null && !FilesItemsSorter.Sorting.Equals(folderView.SD))
          FilesItemsSorter.Sorting = folderView.SD;


        if (ListBoxFileViewDesignSource == null)
        {
          if (IsInNavPane)
            LoadDefaultFileView(false);
          else
            SetFileViewByName(folderView.FVD);
        }
        else
        {
          if (!IsInNavPane && folderView.FVD != ListBoxFileViewDesignSource.ViewName)
          {
            FilesCollection.Refresh();
            this.InvalidateVisual();

            SetFileViewByName(folderView.FVD);
          }
        }

        // Saved thumb widths under 32 are ignored. For grid views the width is capped to the space
        // available: single panels use the scroll viewer width, the current pane its configured
        // width, and other panes the small width, each minus 28. For example, a saved 400 in a 300
        // px pane becomes 272. No cap applies when that space is 96 or less.
        if (!IsInNavPane && folderView.ThumbWidth >= 32)
        {
          ListBoxFileViewDesignSource.GridThumbWidth = folderView.ThumbWidth;
          if (folderView.FVD.ToLower().Contains("grid"))
          {
            double viewWidth = 0;
            if (IsSinglePanel)
            {
              viewWidth = GetScrollviewerWidth();
            }
            else if (IsCurrent)
            {
              if (IsInNavPane)
                viewWidth = Settings.Default.ColumnsMainPanelWidthVertical - 16 - 8 - 4;
              else
                viewWidth = Settings.Default.ColumnsMainPanelWidth - 16 - 8 - 4;
            }
            else
            {
              viewWidth = Settings.Default.ColumnsPanelWidthSmall - 16 - 8 - 4;
            }

            if (folderView.ThumbWidth > viewWidth && viewWidth > 96)
              folderView.ThumbWidth = viewWidth;

            ListBoxFileViewDesignSource.ThumbParams.ImgSize = new Size(folderView.ThumbWidth, folderView.ThumbWidth);
          }
        }
      }
      else
      {
        if (FilesItemsSorter.Sorting is not null && !FilesItemsSorter.Sorting.Equals(MainSettings.Instance.DefaultFilesSorting))
          FilesItemsSorter.Sorting = MainSettings.Instance.DefaultFilesSorting;

        if (IsInNavPane)
        {
          if (ListBoxFileViewDesignSource is not null && ListBoxFileViewDesignSource.ViewName != "Name Only")
          {
            FilesCollection.Refresh();
            this.InvalidateVisual();
          }
          else
            LoadDefaultFileView(false);
        }
        else if (ListBoxFileViewDesignSource == null)
        {
          LoadDefaultFileView(false);
        }
        else if (ListBoxFileViewDesignSource.ViewName != Settings.Default.FileViewDefaultName)
        {
          LoadDefaultFileView(false);
          FilesCollection.Refresh();
          this.InvalidateVisual();
        }
      }

      if (folderView is null)
      {
        try
        {
          // Folders with images get thumbnail view by default
          if (Settings.Default.AutoSwitchToThumbView && ShouldUseThumbView(pPath.path))
          {
            SetFileViewByName(Settings.Default.FileViewThumbnailName);
          }
        }
        catch
        {
        }
      }
      UpdateItemsLayout();
    }

    /// <summary>
    /// Clears the list and per-listing state under FLock, then dispatches on the kind of path, each
    /// branch setting PanelContains: recycle bin, recent changes, network share, drives root, WSL
    /// root, computer name, or an ordinary path. Paths in any other checked state show a BitLocker
    /// unlock button or a not-available watermark. Non-folder kinds stop the watcher; folder
    /// listings restart it in OnFinally. The saved view is loaded right after dispatch, while
    /// asynchronous listers may still be running.
    /// </summary>
    public void OpenPath()
    {
      if (pPath == null || string.IsNullOrWhiteSpace(pPath.path))
      {
        return;
      }
      IsBusy = true;

      lock (FLock)
      {
        DisposeFilesCollectionItems();
        FilesCollection.ClearWithoutNotification();
        ClearAll();
      }
      // A drives pane that switches to the recycle bin becomes a deleted-items pane before the
      // items load.
      if (cHelperFiles.IsPathToRecycleBin(pPath.path, false))
      {
        if (PanelContains == PanelContentTypes.Drives)
          PanelContains = PanelContentTypes.DeletedItems;

        OutputRecycleBinItems();
        FswPanel?.Stop();
      }
      else if (cHelperFiles.IsPathToChanges(pPath.path))
      {
        PanelContains = PanelContentTypes.RecentlyModified;
        FswPanel?.Stop();
        // The character at index 8 of the changes path is passed to OutputChanges as the drive
        // letter.
        var drive = pPath.path.Substring(8, 1);
        OutputChanges(drive);
      }
      else if (cHelperFiles.IsNetworkShare(pPath.path))
      {
        PanelContains = PanelContentTypes.FilesAndFolders;
        ListFiles();
      }
      else if (pPath.path == "\\")
      {
        FswPanel?.Stop();
        PanelContains = PanelContentTypes.Drives;
        IsBusy = false;
        // Posted to run after the current dispatcher work: it selects the drive named by
        // SelectedFile and, when this pane holds keyboard focus, moves focus to the selected or
        // first item.
        Dispatcher.BeginInvoke((Delegate)new Action(() =>
        {
          if (!string.IsNullOrWhiteSpace(pPath?.SelectedFile))
          {
            var driveToSelect = DrivesManager.Instance.GetDriveDataBaseFromPath(pPath.SelectedFile);
            if (driveToSelect is not null)
              try
              {
                SelectedItem = driveToSelect;

                if (this.IsKeyboardFocusWithin)
                {
                  TryUpdateLayout();
                  FilesScrollViewer?.Focus();
                  KeyboardFocusFirstItem(false);
                }
              }
              catch
              {
                //do nothing
              }
          }
        }));
      }

      
      else if (cHelperFiles.IsWSLRoot(pPath.path))
      {
        PanelContains = PanelContentTypes.FilesAndFolders;
        ListDistros();
        FswPanel?.Stop();
        
      }

      else if (cHelperFiles.IsComputerName(pPath.path))
      {
        PanelContains = PanelContentTypes.Shares;
        ListShares();
        FswPanel?.Stop();
      }
      else if (pPath.PathCheckedState == PathCheckedStates.Exists
        || (int)pPath.PathCheckedState == 0 || cHelperFiles.IsWSL(pPath.path))
      {
        // Reached for paths checked as existing, a PathCheckedState of 0, or WSL paths.
        PanelContains = PanelContentTypes.FilesAndFolders;
        ListFiles();
      }
      else
      {
        if (WindowsAPICodePackHelper.isBitlockerLocked(pPath.path))
        {
          Watermark = Properties.Resources.Watermark_BitlockerLocked;
          if (WatermarkContentHolder != null)
          {
            WatermarkContentHolder.Content = new System.Windows.Controls.Button()
            {
              Content = Properties.Resources.Unlock,
              Command = WindowCommands.UnlockBitlockerCommand
            };
          }
        }
        else
        {
          Watermark = Properties.Resources.Watermark_NotAvailable;
        }
        PanelContains = PanelContentTypes.FilesAndFolders;
        IsBusy = false;
        FilesCollection.Refresh();
      }


      LoadViewForCurrentDir();

      UpdatePathSeparator(PanelContains);
    }
    /// <summary>
    /// Lists the recent changes for the drive letter synchronously as FitemMod items, passing 10 to
    /// GetRecentChangesForDriveLetter; an empty result shows the empty watermark.
    /// </summary>
    private void OutputChanges(string drive)
    {
      PanelContains = PanelContentTypes.RecentlyModified;
      FilesCollection.Refresh();
      var filelist = DrivesManager.Instance.GetRecentChangesForDriveLetter(drive, 10);
      if (filelist == null || filelist.Count == 0)
      {
        Watermark = Properties.Resources.Watermark_Empty;
        IsBusy = false;
        return;
      }

      List<FitemMod> mods = cHelperFiles.FileSystemEventArgsToMod(filelist);

      FilesCollection.AddRange(mods);

      Watermark = "";
      IsBusy = false;
    }
    /// <summary>
    /// Reads recycled items on a background thread, then blocks on the dispatcher to apply them
    /// only if the stamp is unchanged. The pane switches to deleted items, loads its saved view and
    /// sorts newest first by date without folders on top. A failure logs the recycle-bin error
    /// message.
    /// </summary>
    private async void OutputRecycleBinItems()
    {
      Watermark = Properties.Resources.Watermark_GettingRecycleBinItems;
      FilesCollection.Refresh();

      var listiter = _listIteration;
      var thread = new Thread(() =>
      {
        try
        {
          var items = RecycleBinHelper.GetRecycledItems4();
          this.Dispatcher.Invoke(() =>
          {
            if (listiter == _listIteration)
            {
              this.PanelContains = PanelContentTypes.DeletedItems;
              LoadViewForCurrentDir();

              if (items == null || items.Count == 0)
              {
                Watermark = Properties.Resources.Watermark_Empty;
              }
              else
              {
                FilesCollection.AddRange(items);
                Watermark = "";
                FilesItemsSorter.Sorting = new SortingData { By = FilesSorting.FileDate, Dir = ListSortDirection.Descending, FTop = false };
              }

              IsBusy = false;
            }
          }
          );
        }
        catch (Exception)
        {
          MyEventAggregator.LogError2(Properties.Resources.MSG_E_RecycleBinError);
        }
      });

      thread.IsBackground = true;
      thread.Name = "OutputRecycleBinItems";
      thread.Start();
    }

    /// <summary>
    /// In a shares pane, the stamp is incremented to drop any share listing in flight, and the
    /// shares are listed again with a login prompt. Otherwise the path is reopened after a
    /// successful network login.
    /// </summary>
    public void LogIn()
    {
      if (PanelContains == PanelContentTypes.Shares)
      {
        _listIteration++;
        ListShares(true);
      }
      else if (cNetwork.LoginToNetwork(pPath?.path))
      {
        OpenPath();
      }
    }
    /// <summary>
    /// Like OutputRecycleBinItems but on Path "computername"
    /// </summary>
    private async void ListShares(bool loginPrompt = false)
    {
      // Lists the shares of the computer named by the first path segment, showing a Login button
      // while searching. Shares come from GetListOfShares, falling back to the shell list when
      // that is empty. After the awaits, the result is kept only if the path, stamp and computer
      // name still match. Items are added under FLock, then the requested file is selected.
      FilesCollection.Refresh();

      if (pPath is null)
        return;

      var pathtemp = cHelper.SplitPathIntoArray(pPath.path);
      if (pathtemp is null)
        return;

      var pathFromRequest = pPath.path;

      var comp = pathtemp[0];
      Watermark = Properties.Resources.Watermark_SearchingShares;
      
      if (WatermarkContentHolder != null)
      {
        WatermarkContentHolder.Content = new System.Windows.Controls.Button()
        {
          Content = Properties.Resources.Login,
          Command = WindowCommands.LoginNetworkCommand
        };
      }
      // FindDriveItem may add a new computer entry; the path is then compared with the one
      // captured before the call.
      var cd = await FindDriveItem(comp) as ComputerData;
      if (cd is not null && pathFromRequest == pPath.path)
      {
        var invokingListIterationStamp = _listIteration;
        var items = await cd.GetListOfShares(this.Dispatcher, loginPrompt, false);
        if (items.Count == 0)
        {
          items = await cd.GetListOfSharesThroughShell();
        }

        // Checking if still relevant to ListIteration
        if (pPath is null || string.IsNullOrWhiteSpace(pPath.path) || invokingListIterationStamp != _listIteration)
          return;
        pathtemp = cHelper.SplitPathIntoArray(pPath.path);
        if (pathtemp is null || pathtemp[0] != comp)
          return;

        if (items is null || items.Count == 0)
        {
          Watermark = Properties.Resources.Watermark_NoShares;
        }
        else
        {
          Watermark = "";
          if (WatermarkContentHolder != null)
          {
            WatermarkContentHolder.Content = null;
          }
          lock (FLock)
          {
            FilesCollection.AddRange(items);
          }
        }
        IsBusy = false;
        FilesCollection.Refresh();
        SelectFileFromFullPath(pPath.SelectedFile, false);

        if (IsKeyboardFocusWithin)
          KeyboardFocusFirstItem();
      }
    }

    /// <summary>
    /// Like OutputRecycleBinItems but on Path "wsl"
    /// </summary>
    private async void ListDistros(bool loginPrompt = false)
    {
      // Follows the same pattern for WSL: distro paths are awaited, and the result is dropped if
      // the path or the stamp changed meanwhile. An empty result shows the WSL-empty watermark.
      FilesCollection.Refresh();
      if (pPath == null)
        return;

      var pathFromRequest = pPath.path;
      var currentListIteration = _listIteration;

      Watermark = Properties.Resources.Watermark_SearchingForLinux;
      var items = await Helpers.HelperUWP.GetDistrosPaths(true);
      if (pPath is null || string.IsNullOrEmpty(pPath.path)
          || pathFromRequest != pPath.path || currentListIteration != _listIteration) return;

      if (items.Count == 0)
      {
        Watermark = Properties.Resources.Watermark_WSLEmpty;
      }
      else
      {
        Watermark = "";
        lock (FLock)
        {
          FilesCollection.AddRange(items);
        }
      }
      
      if (WatermarkContentHolder != null)
      {
        WatermarkContentHolder.Content = null;
      }
      IsBusy = false;
      FilesCollection.Refresh();
      try
      {
        SelectFileFromFullPath(pPath.SelectedFile, false);
      }
      catch (Exception ex)
      {
        Telemetry.TrackException(ex);
      }
      if (IsKeyboardFocusWithin)
        KeyboardFocusFirstItem();
    }

    /// <summary>
    /// Called by OpenPath
    /// </summary>
    private async void ListFiles()
    {
      // The watcher indexes are moved to the current ends, so only later changes apply. outputSize
      // is the number of rows that fit plus 2, with a minimum of 10: 600 px at 20+2x4 = 28 px per
      // row gives 23. Invalid paths stop with a watermark. Local paths with SinglePassListing
      // enumerate everything on the thread pool and post the result once; other paths post the
      // first outputSize entries as one batch and the rest afterwards in batches.
      PanelContains = PanelContentTypes.FilesAndFolders;

      lastWatcherIndex = WatcherSingleton.Instance.ChangesCollection.Count;

      if (!Settings.Default.UsePerPaneWatchers)
      {
        var itemsCollectionDrives = DrivesManager.Instance.GetChangesForDrive(pPath.path);

        if (itemsCollectionDrives != null)
          lastDriveWatcherIndex = itemsCollectionDrives.Count;
      }

      string path = pPath.path;

      swlisting.Restart();

      Watermark = "";

      var itemHeight = MainSettings.Instance.ItemHeight + Settings.Default.ListItemPadding * 2;
      var viewHeight = this.ActualHeight;
      if (this.FilesScrollViewer is not null)
        viewHeight = this.FilesScrollViewer.ActualHeight;

      var outputSize = (int)(viewHeight / itemHeight) + 2;
      if (outputSize < 10)
        outputSize = 10;

      if (!cHelperFiles.IsPathValidAndReport(path))
      {
        Watermark = Properties.Resources.Watermark_InvalidFolderCharacters;
        IsBusy = false;
        return;
      }

      if (path.Length > 1)
      {
        if (string.IsNullOrWhiteSpace(path[path.Length - 1].ToString()))
          path += '\\';
      }

      DirectoryInfo dinfo = new DirectoryInfo(path);
      try
      {
        var dirEnum = dinfo.EnumerateFileSystemInfos(
                DirectoryEnumerationOptions.ContinueOnException |
                DirectoryEnumerationOptions.BasicSearch |
                DirectoryEnumerationOptions.LargeCache);

        var thisListIteration = _listIteration;

        Blockers.ListingInProgress = true;

        // Paths starting with a backslash, such as UNC paths, always use the progressive listing.
        var singlePassListing = !path.StartsWith("\\") ? Settings.Default.SinglePassListing : false;
        if (singlePassListing)
        {
          bool isDone = false;
          
          _ = Task.Run(() =>
          {
            OutputFilesAndFinalize(dirEnum, thisListIteration);
            isDone = true;
          });

          if (IsCurrent)
          {
            try
            {
              // Prevents busy flicker and ensures the progress is shown
              await Task.Delay(100).ConfigureAwait(true);

              // If the listing is still running in the current pane, the drive from the first
              // three path characters (for example D:\) is checked, and a sleeping disk shows the
              // waking-up indicator.
              if (!isDone)
              {
                if (pPath?.path?.Length > 2)
                {
                  var drive = DrivesManager.Instance.GetDriveDataBaseFromPath(pPath.path.Substring(0, 3));
                  if (drive is DriveData dd)
                  {
                    dd.UpdateDiskStateIfSleeping();
                    if (dd.DiskState == DiskStates.Sleeping)
                    {
                      WakingUpDiskVisibility = Visibility.Visible;
                    }
                  }
                }
              }
            }
            catch (Exception ex)
            {
              Telemetry.TrackException(ex);
            }
          }
        }
        else
        {
          // Progressive listing: first screen of items, then the rest in batches
          var synchronizationContext = SynchronizationContext.Current;
          // The enumerable is walked a second time here, skipping the entries already shown, in
          // batches of 5,000: with 12,000 entries and outputSize 23, the batches are 23, then
          // 5,000, 5,000 and 1,977. Merge lets batches run concurrently, and OnFinally runs when
          // the sequence ends. This stage is subscribed only from task2's Finally, so it starts
          // after the first screen is out.
          IObservable<bool> task = dirEnum.ToObservable(Scheduler.Default).Skip(outputSize)
            .Buffer(5000).Select(x => OutputFilesAsync(x, true, thisListIteration))
            .Merge()
            .ObserveOn(synchronizationContext)
            .Finally(OnFinally);
          IObservable<bool> task2 = dirEnum.ToObservable(Scheduler.Default).Take(outputSize).Buffer(outputSize)
            .Select(x => OutputFilesAsync(x, true, thisListIteration))
            .Merge()
            .ObserveOn(synchronizationContext)
            .Finally(() => { task.Subscribe(); });
          task2.Subscribe();
        }
      }
      catch (Exception ex)
      {
        // A failure while setting up the enumeration shows a message box and clears busy.
        Telemetry.TrackException(ex);
        Log.Error(ex, "Error listing files");
        MessageBox.Show("Error listing directory content. You may have characters in filenames that are not supported by Windows OS - for example the '|'.");
        IsBusy = false;
        FilesCollection.Refresh();
      }

      
    }

    /// <summary>
    /// Builds every item off the UI thread while summing sizes, then posts one dispatcher action.
    /// If the stamp still matches, that action scrolls to the top, adds all items, sets the totals
    /// and runs OnFinally; a stale listing does neither.
    /// </summary>
    private void OutputFilesAndFinalize(IEnumerable<FileSystemInfo> fsi, long currentListIteration)
    {
      var itemsTotalTempHelper = 0L;
      var templist = new List<FileFolderDataBase>();

      foreach (var fileInfo in fsi)
      {
        var fileFolderData = cHelperFiles.CreateFFDFromFSI(fileInfo);
        if (fileFolderData != null)
        {
          templist.Add(fileFolderData);
          itemsTotalTempHelper += fileFolderData.FileSizeLong;
        }
      }

      this.Dispatcher?.BeginInvoke((Delegate)new Action(() =>
      {
        if (currentListIteration == _listIteration)
        {
          lock (FLock)
          {
            if (FilesScrollViewer is not null)
              FilesScrollViewer.ScrollToTop();

            FilesCollection.AddRange(templist);
            ItemsTotal = FilesCollection.Count();
            ItemsTotalB += itemsTotalTempHelper;
          }

          OnFinally();
        }
      })
        , System.Array.Empty<object>()
      );
    }
    /// <summary>
    /// Builds one batch off the UI thread, then blocks on Dispatcher.Invoke to add it if the stamp
    /// matches. ItemsTotal is taken from the collection count, while ItemsTotalB accumulates. The
    /// body has no await and returns true once the batch is applied or dropped.
    /// </summary>
    private async Task<bool> OutputFilesAsync(IEnumerable<FileSystemInfo> fsi, bool scrollToTop, long currentListIteration)
    {
      var itemsTotalTempHelper = 0L;
      var templist = new List<FileFolderDataBase>();
      foreach (var fileInfo in fsi)
      {
        var fileFolderData = cHelperFiles.CreateFFDFromFSI(fileInfo);
        if (fileFolderData != null)
        {
          templist.Add(fileFolderData);
          itemsTotalTempHelper += fileFolderData.FileSizeLong;
        }
      }
      
      this.Dispatcher?.Invoke(new Action(() =>
      {
        lock (FLock)
        {
          if (scrollToTop && FilesScrollViewer is not null)
            FilesScrollViewer.ScrollToTop();
          if (currentListIteration == _listIteration)
          {
            FilesCollection.AddRange(templist);
            ItemsTotal = FilesCollection.Count();
            ItemsTotalB += itemsTotalTempHelper;
          }
        }
      }));
      return true;
    }
    /// <summary>
    /// The search variant uses the same batching and stamp check but never scrolls.
    /// </summary>
    private async Task<bool> OutputFilesSearchAsync(IEnumerable<FileSystemInfo> fsi, bool scrollToTop, long currentListIteration)
    {
      var itemsTotalTempHelper = 0L;
      var templist = new List<FileFolderDataBase>();
      foreach (FileSystemInfo fsinfo in fsi)
      {
        FileFolderDataBase fd = cHelperFiles.CreateFFDFromFSI(fsinfo);
        if (fd != null)
        {
          templist.Add(fd);
          itemsTotalTempHelper += fd.FileSizeLong;
        }
      }

      this.Dispatcher?.Invoke(new Action(() =>
      {
        lock (FLock)
        {
          if (currentListIteration == _listIteration)
          {
            FilesCollection.AddRange(templist);
            ItemsTotal = FilesCollection.Count();
            ItemsTotalB += itemsTotalTempHelper;
          }
        }
      }));

      return true;
    }
    #endregion Dictionaries and PathParameters

    /// <summary>
    /// Sets ListBox's non-public AnchorItem by reflection; null clears it, and failures are
    /// ignored.
    /// </summary>
    void SetAnchor(object ffdb)
    {
      try
      {
        PropertyInfo propertyInfo = typeof(System.Windows.Controls.ListBox).GetProperty("AnchorItem",
          BindingFlags.Instance | BindingFlags.NonPublic);
        if (propertyInfo != (PropertyInfo)null)
        {
          propertyInfo.SetValue(this, ffdb);
        }
      }
      catch
      {

      }
    }

    /// <summary>
    /// Reads the anchor's non-public Index by reflection and returns -1 when there is no anchor or
    /// reflection fails.
    /// </summary>
    int GetAnchorIndex()
    {
      try
      {
        PropertyInfo propertyInfo = typeof(System.Windows.Controls.ListBox).GetProperty("AnchorItem",
        BindingFlags.Instance | BindingFlags.NonPublic);
        if (propertyInfo != (PropertyInfo)null)
        {
          var anchorItem = propertyInfo.GetValue(this);
          if (anchorItem != null)
          {
            PropertyInfo anchorProperty =
              anchorItem.GetType().GetProperty("Index", BindingFlags.Instance | BindingFlags.NonPublic);
            var anchorIndex = anchorProperty.GetValue(anchorItem);
            if (anchorIndex is int index)
              return index;
          }
        }
      }
      catch
      {

      }
      return -1;
    }
    void ScrollIntoViewCenter(object item)
    {
      this.ScrollToCenterOfView(item);
    }

    /// <summary>
    /// Returns the vertical position as a fraction of the scrollable range: an offset of 300 out of
    /// 1,200 gives 0.25. It is 0 when nothing scrolls or there is no scroll viewer.
    /// ChangeGridViewZoom uses it to keep the relative position across a relayout.
    /// </summary>
    internal double GetScrollPercentage()
    {
      if (this.FilesScrollViewer is not null)
      {
        var scrollableHeight = this.FilesScrollViewer.ScrollableHeight;
        if (scrollableHeight > 0)
          return this.FilesScrollViewer.VerticalOffset / scrollableHeight;
      }
      return 0d;
    }

    /// <summary>
    /// Focuses the selected item's container if it has been generated. Otherwise the first
    /// container is focused, and selected when selectFirst is set (after a layout update); without
    /// a first container the scroll viewer is focused. In these cases the pending arrow-key index
    /// is set to 0. Returns the focused item's data, or null.
    /// </summary>
    public FileFolderDataBase KeyboardFocusFirstItem(bool selectFirst = false)
    {
      
      var itemToFocus = ItemContainerGenerator.ContainerFromItem(SelectedItem) as ListBoxItem;

      if (itemToFocus is not null)
      {
        Keyboard.Focus(itemToFocus);
      }
      else
      {
        if (selectFirst)
          TryUpdateLayout();
        itemToFocus = ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
        if (itemToFocus is not null)
        {
          if (selectFirst)
            itemToFocus.IsSelected = true;
          System.Windows.Input.Keyboard.Focus(itemToFocus);
        }
        else
        {
          FilesScrollViewer?.Focus();
        }

        nextKeyDownIndexToSelect = 0;
      }


      if (itemToFocus is null) return null;

      if (itemToFocus.Content is FileFolderDataBase ffd)
        return ffd;
      else
        return null;
    }

    public double TargetPosition { get; set; }

    #region Commands

    /// <summary>
    /// Each command is created on first access and cached in its field, so bindings get the same
    /// instance every time.
    /// </summary>
    public ICommand ClearFilterCommand
    {
      get
      {
        if (clearFilterCommand == null)
          clearFilterCommand = new RelayCommand(param => ClearFilterCommand_Execute(param), param => ClearFilterCommand_CanExecute);
        return clearFilterCommand;
      }
    }
    /// <summary>
    /// ClearFilter is enabled only while filter text has been typed.
    /// </summary>
    public bool ClearFilterCommand_CanExecute => FilterText.Length > 0;
    private void ClearFilterCommand_Execute(object param)
    {
      FilterClear();
    }

    public ICommand RefreshPaneCommand
    {
      get
      {
        if (refreshPaneCommand == null)
          refreshPaneCommand = new RelayCommand(param => RefreshPaneCommand_Execute(param));
        return refreshPaneCommand;
      }
    }
    private void RefreshPaneCommand_Execute(object param)
    {
      OpenPath();
    }

    public ICommand ChangeFoldersOnTopCommand
    {
      get
      {
        if (changeFoldersOnTopCommand == null)
          changeFoldersOnTopCommand = new RelayCommand(param => ChangeFoldersOnTopCommand_Execute(param), param => ChangeFoldersOnTopCommand_CanExecute);
        return changeFoldersOnTopCommand;
      }
    }
    public bool ChangeFoldersOnTopCommand_CanExecute => true;
    private void ChangeFoldersOnTopCommand_Execute(object param)
    {
      SaveFolderView();
    }

    /// <summary>
    /// Saves the sort, view name and thumb width for the current folder. Sorting is first
    /// reassigned as a new SortingData with the same values, and that instance is stored. A
    /// thumbWidth of 0 means the design's GridThumbWidth is used.
    /// </summary>
    private void SaveFolderView(double thumbWidth = 0)
    {
      if (FilesItemsSorter != null && pPath != null && pPath.path != null)
      {
        FilesItemsSorter.Sorting = new SortingData { By = FilesItemsSorter.Sorting.By, Dir = FilesItemsSorter.Sorting.Dir, FTop = FilesItemsSorter.Sorting.FTop };
        var folderView = new FolderView { Path = pPath?.path, SD = FilesItemsSorter.Sorting, FVD = ListBoxFileViewDesignSource.ViewName };
        if (thumbWidth == 0)
          folderView.ThumbWidth = ListBoxFileViewDesignSource.GridThumbWidth;
        else
          folderView.ThumbWidth = thumbWidth;
        FolderViewDB.Instance.SaveFolderView(pPath?.path, folderView);
      }
    }

    public ICommand ChangeSortingCommand
    {
      get
      {
        if (changeSortingCommand == null)
          changeSortingCommand = new RelayCommand(param => ChangeSortingCommand_Execute(param), param => ChangeSortingCommand_CanExecute);
        return changeSortingCommand;
      }
    }
    public bool ChangeSortingCommand_CanExecute => true;
    /// <summary>
    /// Maps the parameter to a SortingData and keeps the current folders-on-top choice, except in
    /// the recycle bin. ColorTagAsc sorts descending when Ctrl is held. Any other name is a
    /// metadata sort: a name containing Asc loses its last 3 characters (ResolutionAsc becomes
    /// Resolution), otherwise the last 4 (DurationDesc becomes Duration). A tip is shown once on
    /// the first metadata sort. The result is applied and saved for the folder, and the previous
    /// selection is recentered.
    /// </summary>
    private void ChangeSortingCommand_Execute(object param)
    {
      var foldersOnTop = FilesItemsSorter.Sorting.FTop;
      var selected = SelectedItem;
      if (pPath != null && pPath.path != null && pPath.path.Equals("%RecycleBin%"))
        foldersOnTop = false;

      // A missing sorter or design is only reported to telemetry; execution continues.
      if (FilesItemsSorter == null || ListBoxFileViewDesignSource == null)
      {
        if (pPath != null)
          Telemetry.TrackException(new Exception("ChangeSortingCommand_Execute where FilesItemsSorter is " + (FilesItemsSorter == null).ToString() + " on path " + pPath.path + " from ChangeSortingCommand_Execute"));
      }

      SortingData sorting = null;
      switch (param as string)
      {
        case "NameAsc":
          sorting = new SortingData { By = FilesSorting.FileName, Dir = ListSortDirection.Ascending, FTop = foldersOnTop };
          break;
        case "NameDesc":
          sorting = new SortingData { By = FilesSorting.FileName, Dir = ListSortDirection.Descending, FTop = foldersOnTop };
          break;
        case "DateAsc":
          sorting = new SortingData { By = FilesSorting.FileDate, Dir = ListSortDirection.Ascending, FTop = foldersOnTop };
          break;
        case "DateDesc":
          sorting = new SortingData { By = FilesSorting.FileDate, Dir = ListSortDirection.Descending, FTop = foldersOnTop };
          break;
        case "DateCreatedAsc":
          sorting = new SortingData { By = FilesSorting.FileDateCreated, Dir = ListSortDirection.Ascending, FTop = foldersOnTop };
          break;
        case "DateCreatedDesc":
          sorting = new SortingData { By = FilesSorting.FileDateCreated, Dir = ListSortDirection.Descending, FTop = foldersOnTop };
          break;
        case "TypeAsc":
          sorting = new SortingData { By = FilesSorting.FileType, Dir = ListSortDirection.Ascending, FTop = foldersOnTop };
          break;
        case "TypeDesc":
          sorting = new SortingData { By = FilesSorting.FileType, Dir = ListSortDirection.Descending, FTop = foldersOnTop };
          break;
        case "SizeAsc":
          sorting = new SortingData { By = FilesSorting.FileSize, Dir = ListSortDirection.Ascending, FTop = foldersOnTop };
          break;
        case "SizeDesc":
          sorting = new SortingData { By = FilesSorting.FileSize, Dir = ListSortDirection.Descending, FTop = foldersOnTop };
          break;
        case "FullPathAsc":
          sorting = new SortingData { By = FilesSorting.FullPath, Dir = ListSortDirection.Ascending, FTop = foldersOnTop };
          break;
        case "FullPathDesc":
          sorting = new SortingData { By = FilesSorting.FullPath, Dir = ListSortDirection.Descending, FTop = foldersOnTop };
          break;
        case "ColorTagAsc":
          var colorTagDirection = ListSortDirection.Ascending;
          if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            colorTagDirection = ListSortDirection.Descending;
          sorting = new SortingData { By = FilesSorting.ColorTag, Dir = colorTagDirection, FTop = foldersOnTop };
          break;
        case "ColorTagDesc":
          sorting = new SortingData { By = FilesSorting.ColorTag, Dir = ListSortDirection.Descending, FTop = foldersOnTop };
          break;
      }

      if (sorting == null)
      {
        // Sorting by metadata
        sorting = new SortingData { FTop = foldersOnTop };
        var sortName = param.ToString();
        string byName;
        if (sortName.IndexOf("Asc") != -1)
        {
          sorting.Dir = ListSortDirection.Ascending;
          byName = sortName.Substring(0, sortName.Length - 3);
        }
        else
        {
          sorting.Dir = ListSortDirection.Descending;
          byName = sortName.Substring(0, sortName.Length - 4);
        }

        switch (byName)
        {
          case "Resolution":
            sorting.By = FilesSorting.Resolution;
            break;
          case "Duration":
            sorting.By = FilesSorting.Duration;
            break;
          case "DateTaken":
            sorting.By = FilesSorting.DateTaken;
            break;
        }

        if (Settings.Default.TipMetadataSort)
        {
          Settings.Default.TipMetadataSort = false;
          Settings.Default.Save();
          var tipDialog = new SimpleMessageBox(Properties.Resources.DLG_SortByMetadataWarning, MessageBoxButton.OK, null);
          tipDialog.ShowDialog();
        }
      }

      FilesItemsSorter.Sorting = sorting;

      SaveFolderView();
      if (selected != null)
        ScrollIntoViewCenter(selected);
      TelemetryCustom.IncrementKey("Sort-ArrowOrMenu");
    }

    public ICommand SetViewCommand
    {
      get
      {
        if (setViewCommand == null)
          setViewCommand = new RelayCommand(param => SetViewCommand_Execute(param), param => SetViewCommand_CanExecute);
        return setViewCommand;
      }
    }
    public bool SetViewCommand_CanExecute => true;
    /// <summary>
    /// Cancel does nothing. Edit opens the designer on the current design: closing without
    /// accepting may reload the theme for all panels, while accepting installs a clone and saves
    /// the folder view when the name changed to anything other than Default; the folder is relisted
    /// either way. Any other name loads that design, carrying over the current grid thumb width (96
    /// without a design), and saves the folder view when the name changed or in a drives pane.
    /// </summary>
    private void SetViewCommand_Execute(object param)
    {
      var viewName = param.ToString();
      if (viewName == "Cancel")
        return;

      if (viewName == "Edit")
      {
        if (ListBoxFileViewDesignSource == null)
          return;

        var designer = new FileViewDesigner(ListBoxFileViewDesignSource, pPath?.path);
        designer.Owner = Window.GetWindow(this);
        bool? result;
        try
        {
          result = designer.ShowDialog();
        }
        catch (Exception ex)
        {
          if (pPath != null && !string.IsNullOrEmpty(pPath.path) && cHelperFiles.DirectoryExists(pPath.path))
          {
            Telemetry.TrackException(ex);
            MyEventAggregator.LogError2("Failed to open editor.");
          }
          else
            MyEventAggregator.LogError2("Failed to open editor. Folder doesn't exist. Open different folder and try again");
          return;
        }

        if (result == false)
        {
          if (designer.shouldReloadAllPanels)
            WindowCommands.UpdateThemeCommand.Execute(null, null);
        }
        else
        {
          var oldViewName = ListBoxFileViewDesignSource?.ViewName;
          ListBoxFileViewDesignSource = designer.GetCurrentFVD().GetClone();
          if (oldViewName != ListBoxFileViewDesignSource.ViewName && ListBoxFileViewDesignSource.ViewName != "Default")
            SaveFolderView();
        }
        OpenPath();
        return;
      }

      var design = FileViewDesigner.LoadFileViewDesignByName(viewName);
      var previousViewName = ListBoxFileViewDesignSource?.ViewName;
      var thumbWidth = ListBoxFileViewDesignSource == null ? 96d : ListBoxFileViewDesignSource.GridThumbWidth;
      if (ListBoxFileViewDesignSource != null)
      {
        if (design.ViewName.ToLower().Contains("grid"))
          design.ThumbParams.ImgSize = new Size(thumbWidth, thumbWidth);
        design.GridThumbWidth = thumbWidth;
      }
      ListBoxFileViewDesignSource = design;
      if (previousViewName != design.ViewName || PanelContains == PanelContentTypes.Drives)
        SaveFolderView(thumbWidth);
      TelemetryCustom.IncrementKey("View-MenuOrButton");
    }

    public ICommand ToggleExpandNamesCommand
    {
      get
      {
        if (toggleExpandNamesCommand == null)
          toggleExpandNamesCommand = new RelayCommand(param => ToggleExpandNamesCommand_Execute(param), param => ToggleExpandNamesCommand_CanExecute);
        return toggleExpandNamesCommand;
      }
    }
    public bool ToggleExpandNamesCommand_CanExecute => true;
    private void ToggleExpandNamesCommand_Execute(object param)
    {
      ToggleExpandNames();
    }

    public ICommand DeleteFilesCommand
    {
      get
      {
        if (deleteFilesCommand == null)
          deleteFilesCommand = new RelayCommand(param => DeleteFilesCommand_Execute(param), param => DeleteFilesCommand_CanExecute);
        return deleteFilesCommand;
      }
    }
    /// <summary>
    /// Requires a selection whose SelectedItem is a FileFolderData.
    /// </summary>
    public bool DeleteFilesCommand_CanExecute => SelectedItems.Count > 0 && SelectedItem is FileFolderData;
    /// <summary>
    /// Deletion is permanent when DeletePerm is passed or Shift is held. In the recycle bin,
    /// selected items are grayed and the shell delete verb runs, with no automatic refresh.
    /// Elsewhere, only a current files pane in an OCWinBase window deletes, after an optional
    /// confirmation listing the first five paths: 7 items show 5 lines, '...' and '(Total of 7
    /// items)'. Items are grayed before the operation is queued.
    /// </summary>
    private void DeleteFilesCommand_Execute(object param)
    {
      bool permanent = (param is FileOperations operation && operation == FileOperations.DeletePerm)
        || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

      if (PanelContains == PanelContentTypes.DeletedItems)
      {
        MakeSelectedItemsGrayForDeletion();
        if (SelectedItems.Count > 0)
          JamShellContextMenu.ShellContextMenuCommandRun(this, "delete");
        MyEventAggregator.LogMessage2("Delete executed but Recycle Bin cannot refresh automatically at this time");
        return;
      }

      if (PanelContains != PanelContentTypes.FilesAndFolders)
        return;

      if (!(Window.GetWindow(this) is OCWinBase))
        return;

      var files = cHelper.GetSelectedFilesAsStringCollection(this);
      if (files.Count == 0)
        return;

      if (!IsCurrent)
        return;

      if (Settings.Default.ShowSafetyDialogs)
      {
        var firstFiles = files.Cast<string>().Take(5);
        var filesList = string.Join("\n", firstFiles);
        if (files.Count > 5)
          filesList = filesList + Environment.NewLine + "..." + Environment.NewLine + "(Total of " + files.Count.ToString() + " items)";
        var message = "Delete" + Environment.NewLine;
        message = message + filesList + Environment.NewLine;
        message = message + "?" + Environment.NewLine + Environment.NewLine + "(You can disable this in the Settings>Debugging)";
        if (MessageBox.Show(message, "Confirm deletion", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
          return;
      }

      MakeSelectedItemsGrayForDeletion();
      if (permanent)
        FileOperationsHelper.AddFiles(files, null, FileOperations.DeletePerm, this);
      else
        FileOperationsHelper.AddFiles(files, null, FileOperations.Recycle, this);
      TelemetryCustom.IncrementKey("Delete-Command");
    }

    /// <summary>
    /// Grays the selected items straight away; file items also get their short name extracted.
    /// Errors are ignored.
    /// </summary>
    internal void MakeSelectedItemsGrayForDeletion()
    {
      try
      {
        foreach (var item in SelectedItems)
        {
          if (item is FileFolderData ffd)
          {
            ffd.IsGrayedOut = true;
            ffd.ExtractShortName();
            ffd.UpdateView(false);
          }
          else if (item is RecycledItemData recycled)
          {
            recycled.IsGrayedOut = true;
            recycled.UpdateView(false);
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Under FLock, grays the items for the given paths and extracts their short names; unlisted
    /// paths are skipped.
    /// </summary>
    internal void MakeItemsGrayForDeletion(StringCollection sc)
    {
      lock (FLock)
      {
        foreach (var file in sc)
        {
          try
          {
            var item = FindItem(file);
            if (item == null)
              continue;
            item.ExtractShortName();
            item.IsGrayedOut = true;
            item.UpdateView(false);
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Under FLock, undoes the graying for the given paths; unlisted paths are skipped.
    /// </summary>
    internal void UnGrayItemsDeleteFailed(StringCollection sc)
    {
      lock (FLock)
      {
        foreach (var file in sc)
        {
          try
          {
            var item = FindItem(file);
            if (item == null)
              continue;
            item.IsGrayedOut = false;
            item.UpdateView(false);
          }
          catch
          {
          }
        }
      }
    }

    #endregion Commands

    #region Popups

    /// <summary>
    /// Placement callback that shifts the popup left by the left shadow and right by the name
    /// block's offset, both DPI-scaled, and centers it vertically on the target. For example, a
    /// popup 60 high over a 24-high row moves up 18 before the shadow adjustment.
    /// </summary>
    private CustomPopupPlacement[] popupFixLeftOffset(Size popupSize, Size targetSize, Point p)
    {
      var shadow = (Thickness)Application.Current.Resources["ShadowThickness"];
      var dpi = VisualTreeHelper.GetDpi(this);
      var textOffset = ListBoxFileViewDesignSource.TextRenderBlockName.Position.X;
      var verticalShadow = (shadow.Bottom - shadow.Top) / 2;
      p.X = p.X - shadow.Left * dpi.DpiScaleX + textOffset * dpi.DpiScaleX;
      p.Y = p.Y - popupSize.Height / 2 + targetSize.Height / 2 + verticalShadow * dpi.DpiScaleY;
      return new[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
    }

    /// <summary>
    /// Moves the popup left by the left shadow plus 4 px, DPI-scaled, and centers it vertically on
    /// the target in the same way.
    /// </summary>
    private CustomPopupPlacement[] popupFixLeft(Size popupSize, Size targetSize, Point p)
    {
      var shadow = (Thickness)Application.Current.Resources["ShadowThickness"];
      var dpi = VisualTreeHelper.GetDpi(this);
      var verticalShadow = (shadow.Bottom - shadow.Top) / 2;
      p.X = p.X - (shadow.Left + 4) * dpi.DpiScaleX;
      p.Y = p.Y - popupSize.Height / 2 + targetSize.Height / 2 + verticalShadow * dpi.DpiScaleY;
      return new[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
    }

    /// <summary>
    /// Centers the popup on the target in both axes, adjusted by half the difference between
    /// opposite shadow sides; a popup 300 wide over a 200-wide target moves 50 left.
    /// </summary>
    private CustomPopupPlacement[] popupFixCentered(Size popupSize, Size targetSize, Point p)
    {
      var shadow = (Thickness)Application.Current.Resources["ShadowThickness"];
      var dpi = VisualTreeHelper.GetDpi(this);
      var verticalShadow = (shadow.Bottom - shadow.Top) / 2;
      var horizontalShadow = (shadow.Right - shadow.Left) / 2;
      p.X = p.X - popupSize.Width / 2 + targetSize.Width / 2 + horizontalShadow * dpi.DpiScaleX;
      p.Y = p.Y - popupSize.Height / 2 + targetSize.Height / 2 + verticalShadow * dpi.DpiScaleY;
      return new[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
    }

    /// <summary>
    /// Opens an inline popup for one item: rename (with or without suggestions), duplicate, or
    /// archive choices. Shares, recycle bin and drives panes, non-OCWinBase windows and targets
    /// with no rendered size get nothing. The width is the target's width plus both shadows minus
    /// 8, at least 200. The popup closes on outside clicks, focuses its first focusable child once
    /// opened, and the window adorns it while it is open.
    /// </summary>
    public void PopupForItemCreate(object sender, object fileObj, string popupType)
    {
      focusedFileForPopup = null;
      if (fileObj is not FileFolderDataBase ffd)
        return;

      if (PanelContains == PanelContentTypes.Shares || PanelContains == PanelContentTypes.DeletedItems || PanelContains == PanelContentTypes.Drives)
        return;

      if (Window.GetWindow(this) is not OCWinBase ocWindow)
        return;

      var popup = new Popup();
      popup.StaysOpen = false;
      popup.AllowsTransparency = true;
      popup.ClipToBounds = false;
      var shadow = (Thickness)Application.Current.Resources["ShadowThickness"];
      focusedFileForPopup = (UIElement)sender;
      if (focusedFileForPopup == null || focusedFileForPopup.RenderSize.Width < 1 || focusedFileForPopup.RenderSize.Height < 1)
        return;

      var width = focusedFileForPopup.RenderSize.Width + shadow.Left + shadow.Right - 8;
      if (width < 200)
        width = 200;

      switch (popupType)
      {
        case "rename":
          if (Settings.Default.ShowRenameSuggestions)
          {
            var renameControl = new RenameUserControl(popup, ffd, false);
            renameControl.MinWidth = width;
            renameControl.MinHeight = MainSettings.Instance.ItemHeight;
            renameControl.response += PopupResponse;
            popup.Child = renameControl;
          }
          else
          {
            var renameControl2 = new V3.RenameUserControl2(popup, ffd, false);
            renameControl2.MinWidth = width;
            renameControl2.MinHeight = MainSettings.Instance.ItemHeight;
            renameControl2.response += PopupResponse;
            popup.Child = renameControl2;
          }
          popup.CustomPopupPlacementCallback += popupFixLeft;
          popup.Placement = PlacementMode.Custom;
          break;
        case "duplicate":
          var duplicateControl = new V3.RenameUserControl2(popup, ffd, true);
          duplicateControl.MinWidth = width;
          duplicateControl.response += PopupResponse;
          popup.CustomPopupPlacementCallback += popupFixLeft;
          popup.Child = duplicateControl;
          popup.Placement = PlacementMode.Custom;
          break;
        case "openarchive":
          // The archive choices are: extract here, extract into a folder named after the archive,
          // or open. The chosen folder or 'open' comes back through
          // PopupBlankControlResponseExtract.
          var archiveName = Path.GetFileNameWithoutExtension(ffd.FullPath);
          var extractFolder = Path.Combine(pPath.path, archiveName);
          var options = new List<Tuple<string, string>>
          {
            new Tuple<string, string>(Properties.Resources.Menu_ArchiveExtractHere, pPath.path),
            new Tuple<string, string>(string.Format(Properties.Resources.Menu_ArchiveExtractToFolder, archiveName), extractFolder),
            new Tuple<string, string>(Properties.Resources.Menu_ArchiveOpen, "open")
          };
          var buttonHolder = new UserControlButtonHolder(popup, ffd.FullPath);
          buttonHolder.Init(options, Properties.Resources.Menu_Archive_Tooltip);
          buttonHolder.MinWidth = 300;
          buttonHolder.response += PopupBlankControlResponseExtract;
          popup.Child = buttonHolder;
          popup.Placement = PlacementMode.MousePoint;
          popup.HorizontalOffset = -shadow.Left - 150;
          break;
      }

      popup.Closed += PopupBlank_Closed;
      popup.Opened += PopupBlank_Opened;
      popup.PlacementTarget = focusedFileForPopup;
      popup.IsOpen = true;
      HelperUI.SetFocusToPopup(popup);
      ocWindow.AdornDialog(popup);
    }

    /// <summary>
    /// Focusing the first focusable visual child is posted to the dispatcher rather than done
    /// inside the Opened event.
    /// </summary>
    private void PopupBlank_Opened(object sender, EventArgs e)
    {
      var popup = (Popup)sender;
      var focusable = cHelper.FindVisualChildren<UIElement>(popup.Child).OfType<UIElement>().FirstOrDefault(item => item.Focusable);
      if (focusable != null)
        popup.Dispatcher.BeginInvoke((Delegate)new Action(() => focusable.Focus()));
    }

    /// <summary>
    /// Polls every 100 ms until the left button is released, then builds the popup for a new
    /// folder, file, note, tag, shortcut, link or view choice, centered on sender. Unknown types,
    /// and a tag request without files, open nothing. The width starts at sender's width plus both
    /// shadows minus 8, at least 200, and most types reduce widths over 300 to 320.
    /// </summary>
    internal async void PopupForFolderCreate(string popupType, object sender, string parentDir, StringCollection files)
    {
      while (Mouse.LeftButton == MouseButtonState.Pressed)
        await Task.Delay(100);

      focusedFileForPopup = null;
      if (string.IsNullOrWhiteSpace(parentDir))
        return;

      var popup = new Popup();
      popup.StaysOpen = false;
      popup.AllowsTransparency = true;
      popup.ClipToBounds = false;
      var shadow = (Thickness)Application.Current.Resources["ShadowThickness"];
      var shadowHeight = shadow.Bottom + shadow.Top;
      double margin = 8;
      focusedFileForPopup = (UIElement)sender;
      var width = ((UIElement)sender).RenderSize.Width + shadow.Left + shadow.Right - margin;
      if (width < 200)
        width = 200;
      var height = shadowHeight + 32;

      switch (popupType)
      {
        case "newfolder":
        case "newfolderfromselection":
          var newFolder = new UserControlNewFolder(popup);
          newFolder.Init(parentDir, files, popupType == "newfolderfromselection");
          newFolder.MinWidth = width;
          newFolder.MinHeight = height;
          newFolder.response += PopupResponse;
          popup.Child = newFolder;
          popup.CustomPopupPlacementCallback += popupFixCentered;
          break;
        case "newfile":
          var newFile = new UserControlNewFile(popup);
          newFile.Init(parentDir);
          if (width > 300)
            width = 320;
          newFile.MinWidth = width;
          newFile.Height = 480;
          newFile.response += PopupResponse;
          popup.Child = newFile;
          popup.CustomPopupPlacementCallback += popupFixCentered;
          break;
        case "viewchange":
          var views = new List<Tuple<string, string>>();
          var designs = FileViewDesigner.GetSavedDesignsList();
          if (designs != null)
          {
            foreach (var design in designs)
            {
              // Designs whose file name contains 'search' are left out; Edit and Cancel entries
              // are appended after the list.
              if (!design.ToLower().Contains("search"))
                views.Add(new Tuple<string, string>(Path.GetFileNameWithoutExtension(design), design));
            }
          }
          views.Add(new Tuple<string, string>(Properties.Resources.EditFileViews, "Edit"));
          views.Add(new Tuple<string, string>(Properties.Resources.Button_Cancel, "Cancel"));
          var viewHolder = new UserControlButtonHolder(popup, "");
          viewHolder.Init(views, "");
          if (width > 300)
            width = 320;
          viewHolder.MinWidth = width;
          viewHolder.response += PopupViewChangeControlResponse;
          popup.Child = viewHolder;
          popup.CustomPopupPlacementCallback += popupFixCentered;
          break;
        case "newnote":
          var toDo = new UserControlAddToDo(popup);
          // A .2do or .2dx file opens the note editor on that file; otherwise a new note is
          // created in parentDir.
          if (files != null && files.Count > 0 && (files[0].EndsWith(".2do") || files[0].EndsWith(".2dx")))
            toDo.ToDoFileName = files[0];
          else
            toDo.ToDoFileName = string.Empty;
          toDo.SetFolder(parentDir);
          if (width > 300)
            width = 320;
          toDo.MinWidth = width;
          toDo.response += PopupResponse;
          popup.Child = toDo;
          popup.CustomPopupPlacementCallback += popupFixCentered;
          break;
        case "tag":
          if (files == null || files.Count == 0)
            return;
          var tagControl = new UserControlTag(popup, files);
          tagControl.response += PopupResponse;
          popup.Child = tagControl;
          popup.CustomPopupPlacementCallback += popupFixCentered;
          break;
        case "newshortcut":
          var shortcut = new NewShortcutUC(popup);
          string otherPanePath = null;
          // With both browsers visible, the other pane's folder is offered as a location if it
          // exists.
          var browserHolder = cHelper.FindAncestor<BrowserHolderViewMultipanel>(this);
          if (browserHolder != null && browserHolder.AreBothBrowsersVisible())
          {
            var inactiveFlb = browserHolder.GetInactiveBrowserFlb();
            if (inactiveFlb != null && inactiveFlb.pPath != null && !string.IsNullOrEmpty(inactiveFlb.pPath.path) && cHelperFiles.DirectoryExists(inactiveFlb.pPath.path))
              otherPanePath = inactiveFlb.pPath.path;
          }
          shortcut.Init(files[0], pPath.path, otherPanePath);
          if (width > 300)
            width = 320;
          shortcut.MinWidth = width;
          shortcut.MinHeight = height;
          shortcut.response += PopupResponse;
          popup.Child = shortcut;
          popup.CustomPopupPlacementCallback += popupFixCentered;
          break;
        case "newlink":
          var pasteUrl = new PasteURLUC(popup, pPath.path, files[0]);
          if (width > 300)
            width = 320;
          pasteUrl.MinWidth = width;
          pasteUrl.MinHeight = height;
          pasteUrl.response += PopupResponse;
          popup.Child = pasteUrl;
          popup.CustomPopupPlacementCallback += popupFixCentered;
          break;
        default:
          return;
      }

      popup.Closed += PopupBlank_Closed;
      popup.PlacementTarget = (UIElement)sender;
      popup.Placement = PlacementMode.Custom;
      popup.IsOpen = true;
      HelperUI.SetFocusToPopup(popup);
      if (popup.Child is IEditablePopupUserControl editable)
        editable.FocusMainTextBox();
      var ocWindow = (OCWinBase)Window.GetWindow(this);
      ocWindow?.AdornDialog(popup);
    }

    /// <summary>
    /// Detaches every handler either popup builder may have attached, then removes the window's
    /// dialog adornment.
    /// </summary>
    private void PopupBlank_Closed(object sender, EventArgs e)
    {
      var popup = (Popup)sender;
      popup.Closed -= PopupBlank_Closed;
      popup.Opened -= PopupBlank_Opened;
      popup.CustomPopupPlacementCallback -= popupFixLeft;
      popup.CustomPopupPlacementCallback -= popupFixCentered;
      var child = popup.Child;
      if (child is RenameUserControl renameControl)
      {
        renameControl.response -= PopupResponse;
      }
      else if (child is V3.RenameUserControl2 renameControl2)
      {
        renameControl2.response -= PopupResponse;
      }
      else if (child is UserControlButtonHolder buttonHolder)
      {
        buttonHolder.response -= PopupViewChangeControlResponse;
        buttonHolder.response -= PopupBlankControlResponseExtract;
      }
      (Window.GetWindow(this) as OCWinBase)?.AdornDialogRemove();
    }

    /// <summary>
    /// Handles popup results. OpenItem navigates the enclosing columns control and focuses the
    /// first item. SelectItem selects and focuses a path. FocusCaller returns focus to the
    /// originating container or the top visible row. RefreshPane relists. Redraw refreshes the
    /// selection or the named item. RenameNext and RenamePrevious move the selection one step and
    /// reopen rename there.
    /// </summary>
    private void PopupResponse(bool result, PopupAction popupAction)
    {
      if (popupAction.action == PopupActions.OpenItem)
      {
        var columns = cHelper.FindAncestor<ColumnsUserControlBase>(this);
        if (columns != null)
        {
          var sharedPath = new SharedPath(popupAction.fullPath, false);
          sharedPath.postBindAction = PostBindActions.FocusFirst;
          columns.CurrentPath = sharedPath;
        }
      }
      else if (popupAction.action == PopupActions.SelectItem)
      {
        SelectFileFromFullPath(popupAction.fullPath, true);
      }
      else if (popupAction.action == PopupActions.FocusCaller)
      {
        if (focusedFileForPopup != null && focusedFileForPopup.GetType() == typeof(ListBoxItem))
          focusedFileForPopup.Focus();
        else
        {
          this.Dispatcher.BeginInvoke((Delegate)new Action(() =>
          {
            if (Settings.Default.LiveSorting)
              DispatcherHelper.FlushDispatcher(this);
            FocusSelectedFileOrFocusOffset();
          }));
        }
      }
      else if (popupAction.action == PopupActions.RefreshPane)
      {
        OpenPath();
      }
      else if (popupAction.action == PopupActions.Redraw)
      {
        try
        {
          if (SelectedItems.Count > 0)
          {
            foreach (var item in SelectedItems)
            {
              if (item is FileFolderDataBase ffd)
                ffd.UpdateView(true);
            }
          }
          else
            FindItem(popupAction.fullPath)?.UpdateView(true);
        }
        catch
        {
        }
      }
      else if (popupAction.action == PopupActions.RenameNext || popupAction.action == PopupActions.RenamePrevious)
      {
        (Window.GetWindow(this) as OCWinBase)?.AdornDialogRemove();
        var selectedIndex = SelectedIndex;
        if (selectedIndex == -1)
          return;

        int nextIndex;
        // At the first or last item the chain stops; RenameNext on index 4 of 10 moves to 5,
        // provided that container has been generated.
        if (popupAction.action == PopupActions.RenameNext && selectedIndex + 1 < Items.Count)
          nextIndex = selectedIndex + 1;
        else if (popupAction.action == PopupActions.RenamePrevious && selectedIndex > 0)
          nextIndex = selectedIndex - 1;
        else
          return;

        var nextItem = Items[nextIndex];
        if (ItemContainerGenerator.ContainerFromIndex(nextIndex) is ListBoxItem container && nextItem is FileFolderData ffd)
        {
          Focus();
          container.Focus();
          SelectedIndex = nextIndex;
          ScrollIntoView(ffd);
          PopupForItemCreate(container, ffd, "rename");
        }
      }
    }

    internal void RedrawItems(StringCollection files)
    {
      foreach (var file in files)
      {
        FindItem(file)?.UpdateView(true);
      }
    }

    /// <summary>
    /// An empty archive path ends here. 'open' passes the archive to Process.Start; any other value
    /// is the output folder for extraction.
    /// </summary>
    private void PopupBlankControlResponseExtract(bool result, string popupActionOrOutputPath, string tempArchive)
    {
      if (string.IsNullOrEmpty(tempArchive))
        return;

      if (popupActionOrOutputPath == "open")
      {
        try
        {
          Process.Start(tempArchive);
        }
        catch
        {
        }
      }
      else
        ExtractArchive(tempArchive, popupActionOrOutputPath);
    }

    /// <summary>
    /// Holding Ctrl prompts for a password first; a cancelled prompt extracts with an empty
    /// password.
    /// </summary>
    internal void ExtractArchive(string archive, string outputPath)
    {
      var extractWindow = new WindowExtract();
      var password = "";
      if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
      {
        var passwordInput = new WindowTextInput(Properties.Resources.EnterPassword, "");
        passwordInput.Owner = Window.GetWindow(this);
        if (passwordInput.ShowDialog() == true)
          password = passwordInput.ResponseText;
      }
      extractWindow.Show();
      extractWindow.Init(archive, outputPath, password);
    }

    /// <summary>
    /// Edit goes through the same designer flow as SetViewCommand; any other value except Cancel is
    /// a design file path, whose design replaces the current one and saves the folder view when the
    /// name changes. PopupResponse is then called with a new PopupAction.
    /// </summary>
    private void PopupViewChangeControlResponse(bool result, string popupAction, string file)
    {
      if (popupAction != "Cancel")
      {
        if (popupAction == "Edit")
        {
          if (ListBoxFileViewDesignSource == null)
            return;

          var designer = new FileViewDesigner(ListBoxFileViewDesignSource, pPath?.path);
          designer.Owner = Window.GetWindow(this);
          if (designer.ShowDialog() == false)
          {
            if (designer.shouldReloadAllPanels)
              WindowCommands.UpdateThemeCommand.Execute(null, null);
          }
          else
          {
            var oldViewName = ListBoxFileViewDesignSource?.ViewName;
            ListBoxFileViewDesignSource = designer.GetCurrentFVD().GetClone();
            if (oldViewName != ListBoxFileViewDesignSource.ViewName && ListBoxFileViewDesignSource.ViewName != "Default")
              SaveFolderView();
          }
          OpenPath();
        }
        else
        {
          var oldViewName = ListBoxFileViewDesignSource?.ViewName;
          var loadedDesign = FileViewDesigner.LoadFileViewDesignFromFile(popupAction);
          if (loadedDesign != null)
          {
            ListBoxFileViewDesignSource = loadedDesign;
            if (oldViewName != ListBoxFileViewDesignSource.ViewName)
              SaveFolderView();
          }
        }
      }
      PopupResponse(result, new PopupAction());
    }

    /// <summary>
    /// Handles per-item commands: renaming a note opens the note editor, and other renames open the
    /// rename popup on the given container. createFileTemplate asks for a template name in a dialog
    /// placed over the element. openarchive shows the extraction choices. Errors are swallowed.
    /// </summary>
    internal void CallCommand(string command, string fullpath, object adornElem)
    {
      try
      {
        switch (command)
        {
          case "rename":
            var extension = Path.GetExtension(fullpath);
            if (extension == ".2do" || extension == ".2dx")
            {
              PopupForFolderCreate("newnote", this, pPath.path, new StringCollection { fullpath });
              return;
            }
            if ((adornElem as ListBoxItem)?.Content is FileFolderData ffd)
              PopupForItemCreate(adornElem, ffd, "rename");
            break;
          case "createFileTemplate":
            if (adornElem is ListBoxItem && !string.IsNullOrWhiteSpace(fullpath))
            {
              var templateInput = new WindowTextInput(Properties.Resources.Popup_NewTemplate_Title, Path.GetFileName(fullpath));
              HelperUI.PlaceDialogOverElement(Window.GetWindow(this), templateInput, adornElem, true);
              if (templateInput.ShowDialog() == true)
              {
                var newFile = new UserControlNewFile();
                newFile.CreateFileTemplate(fullpath, templateInput.ResponseText);
              }
            }
            break;
          case "openarchive":
            if ((adornElem as ListBoxItem)?.Content is FileFolderDataBase archive)
              PopupForItemCreate(adornElem, archive, "openarchive");
            break;
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Picks the container to act on: the keyboard-focused item in this list, or else the selected
    /// item's container. Renaming several selected items opens the batch processor window instead
    /// of the inline popup.
    /// </summary>
    internal void CallCommand(string command, StringCollection files = null)
    {
      ListBoxItem focusedItem = null;
      if (IsKeyboardFocusWithin && Keyboard.FocusedElement is ListBoxItem focused)
        focusedItem = focused;
      if (focusedItem == null)
        focusedItem = ItemContainerGenerator.ContainerFromItem(SelectedItem) as ListBoxItem;

      switch (command)
      {
        case "rename":
          if (SelectedItems.Count > 1)
          {
            try
            {
              var processor = new WindowFileProcessor(Window.GetWindow(this), cHelper.GetSelectedFilesAsStringCollection(this), "rename");
              processor.Show();
            }
            catch (Exception ex)
            {
              Telemetry.TrackException(ex);
            }
            return;
          }
          if (focusedItem == null)
            return;
          if (focusedItem.Content is FileFolderData ffd && (ffd.FileType == "2do" || ffd.FileType == "2dx"))
          {
            PopupForFolderCreate("newnote", this, pPath?.path, new StringCollection { ffd.FullPath });
            return;
          }
          PopupForItemCreate(focusedItem, focusedItem.Content, "rename");
          break;
        case "duplicate":
          if (focusedItem != null)
            PopupForItemCreate(focusedItem, focusedItem.Content, "duplicate");
          break;
        case "newfolder":
          PopupForFolderCreate("newfolder", this, pPath?.path, cHelper.GetSelectedFilesAsStringCollection(this));
          break;
        case "newfolderfromselection":
          PopupForFolderCreate("newfolderfromselection", this, pPath?.path, cHelper.GetSelectedFilesAsStringCollection(this));
          break;
        case "newfile":
          PopupForFolderCreate("newfile", this, pPath?.path, null);
          break;
        case "newnote":
          PopupForFolderCreate("newnote", this, pPath?.path, null);
          break;
        case "viewchange":
          PopupForFolderCreate("viewchange", this, pPath?.path, null);
          break;
        case "tag":
          if (files == null)
            files = cHelper.GetSelectedFilesAsStringCollection(this);
          PopupForFolderCreate("tag", this, pPath?.path, files);
          break;
        case "newshortcut":
          PopupForFolderCreate("newshortcut", this, pPath?.path, files);
          break;
      }
    }

    /// <summary>
    /// Resolves what a right-click targets. For a file item in the current pane, a selected item
    /// means the whole selection; an unselected one clears the selection and is used alone. Other
    /// panes use just the item. A single target adorns the item; several adorn the list. Drives and
    /// computers give their path. Empty space means the folder itself, or %RecycleBin% in a
    /// deleted-items pane.
    /// </summary>
    public void GetRightClickItems(object originalSource, ref StringCollection files, ref object adornObj)
    {
      if (originalSource is not DependencyObject source)
        return;

      var flb = cHelper.FindAncestor<FilesListBox>(source);
      if (flb == null)
        return;

      var item = ItemsControl.ContainerFromElement(flb, source) as ListBoxItem;
      if (item != null)
      {
        if (item.Content is FileFolderDataBase ffd)
        {
          if (flb.IsCurrent)
          {
            if (item.IsSelected)
              files = cHelper.GetSelectedFilesAsStringCollection(flb);
            else
            {
              SelectedItems.Clear();
              files = new StringCollection { ffd.FullPath };
            }
          }
          else
            files = new StringCollection { ffd.FullPath };

          if (files.Count == 1)
            adornObj = item;
          else
            adornObj = flb;
          return;
        }

        if (item.Content is DriveData drive)
        {
          files = new StringCollection { drive.DrivePath };
          adornObj = item;
          return;
        }

        if (item.Content is ComputerData computer)
        {
          files = new StringCollection { computer.NetworkPath };
          adornObj = item;
        }
      }
      else if (flb.PanelContains == PanelContentTypes.FilesAndFolders)
      {
        var path = flb.pPath?.path;
        if (string.IsNullOrWhiteSpace(path))
          return;
        files = new StringCollection { path };
        adornObj = flb;
      }
      else if (flb.PanelContains == PanelContentTypes.DeletedItems)
      {
        files = new StringCollection { "%RecycleBin%" };
        adornObj = flb;
      }
    }

    #endregion Popups

    /// <summary>
    /// Setting the design to null and back raises two property changes, so anything bound to it
    /// reacts as to a newly assigned design.
    /// </summary>
    public void UpdateTheme()
    {
      if (ListBoxFileViewDesignSource != null)
      {
        var design = ListBoxFileViewDesignSource;
        ListBoxFileViewDesignSource = null;
        ListBoxFileViewDesignSource = design;
      }
    }

    /// <summary>
    /// Item containers are ListBoxExItem, the type UpdateAgeOnVisibleItems searches for.
    /// </summary>
    protected override DependencyObject GetContainerForItemOverride()
    {
      return new ListBoxExItem();
    }

    protected override bool IsItemItsOwnContainerOverride(object item)
    {
      return item is ListBoxExItem;
    }

    #region Element List

    /// <summary>
    /// Recursive name search under path. A filter without a dot is wrapped as *text*, and one with
    /// a dot gets a leading *, so 'report' becomes *report* and 'a.txt' becomes *a.txt. Results are
    /// buffered per second and added with the stamp captured here. OnFinallyFind clears busy and
    /// shows the no-files watermark when nothing came back. Reparse points are skipped when that
    /// setting is on.
    /// </summary>
    public void SearchStart(string path, string filter)
    {
      Watermark = "";
      if (!cHelperFiles.DirectoryExists(path)) return;

      SearchStop();

      if (!filter.Contains("."))
      {
        filter = "*" + filter + "*";
      }
      else
      {
        filter = "*" + filter;
      }

      filter.Replace("**", "*");


      DirectoryInfo _fi = new DirectoryInfo(path);
      IEnumerable<FileSystemInfo> fileInfolist;
      var enumerationOptions = DirectoryEnumerationOptions.ContinueOnException |
                               DirectoryEnumerationOptions.Recursive |
                               DirectoryEnumerationOptions.BasicSearch |
                               DirectoryEnumerationOptions.LargeCache;

      if (Settings.Default.SkipReparsePoints)
      {
        enumerationOptions = enumerationOptions | DirectoryEnumerationOptions.SkipReparsePoints;
      }

      fileInfolist = _fi.EnumerateFileSystemInfos(filter, enumerationOptions);

      FilesCollection.Clear();
      var searchIteration = _listIteration;
      searchObserver = fileInfolist
        .ToObservable(Scheduler.Default)
        .Buffer(TimeSpan.FromMilliseconds(1000))
        .Finally(OnFinallyFind)
        .Subscribe(async x => await OutputFilesSearchAsync(x, false, searchIteration));

      IsBusy = true;
    }

    private void OnFinallyFind()
    {
      this.Dispatcher.BeginInvoke((Delegate)
        new Action(() =>
        {
          if (ItemsTotal == 0)
          {
            Watermark = Properties.Resources.Watermark_NoFilesFound;
          }

          IsBusy = false;
        }));
    }

    /// <summary>
    /// Disposing the subscription stops the enumeration; busy is cleared only when a search was
    /// running.
    /// </summary>
    public void SearchStop()
    {
      if (searchObserver != null)
      {
        searchObserver.Dispose();
        searchObserver = null;
        IsBusy = false;
      }
    }
    /// <summary>
    /// Replaces the list with the files tagged with this color; ClearAll increments the stamp so
    /// pending listings do not mix in.
    /// </summary>
    internal void ListTags(int tag)
    {
      FilesCollection.Clear();

      ClearAll();

      var items = DatabaseSingleton.Instance.GetTagsOfColor(tag);
      if (items.Count == 0)
      {
        this.Watermark = Properties.Resources.Watermark_NoFilesFound;
      }
      else
        FilesCollection.AddRange(items);
    }

    private IDisposable searchObserver;

    #endregion List

    #region Acive and Wristand


    /// <summary>
    /// Tabbing into a non-current pane redirects focus to its selected item. With
    /// StartDragWithoutActivatingWindow on, focus arriving at an item while the window is inactive
    /// selects that item, clearing others unless Ctrl is held, and leaves window activation to the
    /// next left release.
    /// </summary>
    protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
      if (IsCurrent is false && SelectedItem is not null && Keyboard.IsKeyDown(Key.Tab))
      {

        var original = e.OriginalSource;
        if (original is null) return;
        var itemToFocus = (ListBoxItem)ItemContainerGenerator.ContainerFromItem(SelectedItem);
        if (itemToFocus != original)
        {
          e.Handled = true;
          Keyboard.Focus(itemToFocus);
        }
      }
      
      base.OnPreviewGotKeyboardFocus(e);
      
      if (Settings.Default.StartDragWithoutActivatingWindow
          && Window.GetWindow(this) is Window activeWindow && !activeWindow.IsActive
          && SelectionMode == SelectionMode.Extended
          && e.NewFocus is not null && e.NewFocus is ListBoxItem lbi
        )
      {
        if (!lbi.IsSelected && !Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
          SelectedItems.Clear();
        lbi.IsSelected = true;
        e.Handled = true;
        _activateWinOnMouseUp = true;
      }
    }
    #endregion Acive and Wristand


    /// <summary>
    /// Returns full paths from SelectedIndex to ffdb's index inclusive, in list order. A selection
    /// at 5 and the item at 2 give items 2 through 5, four paths. The same index, no selection, or
    /// an unlisted item gives an empty list.
    /// </summary>
    internal List<string> GetSelectionRangeFromSelectionToItem(FileFolderDataBase ffdb)
    {
      var filesRange = new List<string>();
      try
      {
        var anchorIndex = this.SelectedIndex;
        if (anchorIndex != -1)
        {
          var ffdbIndex = this.Items.IndexOf(ffdb);
          if (ffdbIndex == anchorIndex || ffdbIndex == -1) return filesRange;
          if (ffdbIndex < anchorIndex)
          {
            var temp = anchorIndex;
            anchorIndex = ffdbIndex;
            ffdbIndex = temp;
          }
          for (int i = anchorIndex; i <= ffdbIndex; i++)
          {
            filesRange.Add((Items[i] as FileFolderDataBase)!.FullPath);
          }
        }
      }
      catch (Exception ex)
      {
        Telemetry.TrackException(ex);
      }

      return filesRange;
    }

    /// <summary>
    /// Files without an extension are not counted. The result is true when at least one counted
    /// file is a photo, image, movie or video and their number reaches half the count rounded down:
    /// 4 of 8 qualifies, and so does 3 of 7, because 7/2 is 3.
    /// </summary>
    bool ShouldUseThumbView(string path)
    {
      if (string.IsNullOrEmpty(path)) return false;
      
      if (cHelperFiles.DirectoryExists(path) && !path.Equals("\\"))
      {
        int imageFiles = 0;
        int totalFiles = 0;
        // Only the first 8 files are checked
        var anyFiles = Directory.EnumerateFiles(path, DirectoryEnumerationOptions.ContinueOnException).Take(8);
        foreach (var file in anyFiles)
        {
          var ext = Path.GetExtension(file);
          if (ext.Length > 0)
          {
            ext = ext.Substring(1).ToLower(); // trim . and lower
            GeneralFileTypes type = FileTypeHelper.GetGeneralFileType(ext);
            if (type == GeneralFileTypes.Photo || type == GeneralFileTypes.Image ||
                type == GeneralFileTypes.Movie || type == GeneralFileTypes.Video)
              imageFiles++;
            totalFiles++;
          }
        }

        if (totalFiles > 0 && imageFiles > 0)
        {
          // At least half of the checked files are images or videos
          if (imageFiles >= totalFiles / 2)
            return true;
        }
      }

      return false;
    }

    #region Toggle Expand Names

    /// <summary>
    /// Flips temporary name expansion on the design and refreshes the items, so each is shown again
    /// with the new setting.
    /// </summary>
    internal void ToggleExpandNames()
    {
      if (ListBoxFileViewDesignSource != null)
      {
        ListBoxFileViewDesignSource.temporaryExpandNames = !ListBoxFileViewDesignSource.temporaryExpandNames;
        ListBoxFileViewDesignSource.ForceUpdate();

        this.Items.Refresh();
      }
    }

    #endregion

    /// <summary>
    /// Usable width is the larger of the control's and the scroll viewer's widths minus 28, so 628
    /// gives 600.
    /// </summary>
    double GetScrollviewerWidth()
    {
      if (FilesScrollViewer is not null)
      {
        return Math.Max(ActualWidth, FilesScrollViewer.ActualWidth) - 16 - 8 - 4;
      }

      // Edge case tho, shouldn't happen outside startup
      return 1;
    }
    #region Grid Zooming

    /// <summary>
    /// Ctrl+wheel zooms grid views, with wheel-up enlarging. In other views Ctrl+wheel is neither
    /// handled nor passed to the base class; wheel input without Ctrl scrolls normally.
    /// </summary>
    protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
    {
      if (Keyboard.Modifiers == ModifierKeys.Control)
      {
        if (ListBoxFileViewDesignSource == null || ListBoxFileViewDesignSource.FileViewType != FileViewTypes.Grid)
          return;

        e.Handled = true;
        ChangeGridViewZoom(e.Delta > 0);
      }
      else
        base.OnPreviewMouseWheel(e);
    }

    /// <summary>
    /// Zooms by changing the column count by one and sizing thumbs to fill the width. Enlarging
    /// uses floor(width/item)-1 columns, shrinking ceil(width/item)+1. Example: 600 px with 96 px
    /// thumbs and padding 8 gives 4 columns of (600-32)/4 = 142 when enlarging, or 7 columns of
    /// (600-56)/7, about 77.7, when shrinking. Sizes are kept between 32 and 256 (no upper limit
    /// when larger thumbs are allowed), and fewer than one column aborts. The size is saved and the
    /// relative scroll position restored after layout.
    /// </summary>
    private void ChangeGridViewZoom(bool enlarge)
    {
      double scrollPercentage = GetScrollPercentage();
      var viewWidth = GetScrollviewerWidth();
      var padding = 2 * Settings.Default.ListItemPadding;
      if (padding < 0)
        padding = 0;

      var itemWidth = ListBoxFileViewDesignSource.ThumbParams.ImgSize.Width + padding;

      int count = 0;

      if (enlarge)
      {
        count = (int)Math.Floor(viewWidth / itemWidth);
        count--;
      }
      else
      {
        count = (int)Math.Ceiling(viewWidth / itemWidth);
        count++;
      }

      if (count < 1) return;

      var newWidth = (viewWidth - count * padding) / count;

      if (newWidth < 32)
        newWidth = 32;

      if (newWidth > 256 && !Settings.Default.AllowThumbsLargerThan256)
        newWidth = 256;

      ListBoxFileViewDesignSource.ThumbParams.ImgSize = new Size(newWidth, newWidth);
      ListBoxFileViewDesignSource.GridThumbWidth = newWidth;
      SaveFolderView();

      UpdateItemsLayout();

      DispatcherHelper.FlushDispatcher(this);
      FilesScrollViewer.ScrollToVerticalOffset(scrollPercentage * FilesScrollViewer.ScrollableHeight);
    }
    #endregion Grid Zooming


    /// <summary>
    /// Resetting lastMouseUpTime to program start means the first release after focus enters or
    /// leaves is measured against startup, which fails the 4-second second-click test except in the
    /// first seconds after launch.
    /// </summary>
    protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnIsKeyboardFocusWithinChanged(e);
      lastMouseUpTime = MainSettings.programStartTime;
    }

    /// <summary>
    /// Refreshes age text only on generated ListBoxExItem containers, and only when the design
    /// renders age; FSWBufferFlush calls this on every 50th flush.
    /// </summary>
    internal void UpdateAgeOnVisibleItems()
    {
      if (ListBoxFileViewDesignSource?.TextRenderBlockAge?.ShouldRender == true)
      {
        var visibleItems = cHelper.FindVisualChildren<ListBoxExItem>(FilesScrollViewer);
        foreach (var item in visibleItems)
        {
          if (item.Content is FileFolderDataBase ffd)
            ffd.UpdateFileAge();
        }
      }
    }

    internal void SetAsDummyView()
    {
      _isDummyView = true;
    }

    /// <summary>
    /// Debouncing applies only when MouseDebounceTime is below 60 ms. With 40, a press 25 ms after
    /// the last recorded left press is dropped; values of 60 or more turn debouncing off.
    /// </summary>
    private bool IsLastMouseDownTimeLowerThanThreshold()
    {
      var elapsed = DateTime.Now.Subtract(lastMouseDownTime);
      var debounceTime = Settings.Default.MouseDebounceTime;
      if (elapsed.TotalMilliseconds < debounceTime && debounceTime < 60)
        return true;
      return false;
    }
  }
}
