/*
 * A ListBox base for file panels. It sets up virtualization and logical scrolling, swaps item
 * panels and container styles from application resources, and replaces wheel scrolling with its
 * own accumulated and optionally animated scrolling. It also auto-scrolls while something is
 * dragged near the top or bottom edge. OnApplyTemplate resolves the template parts, and the wheel,
 * drag and random-scroll paths all return early while FilesScrollViewer is null. Wheel handling
 * keeps a running target in _nextVOffset. SetScrollOffset then either jumps to that target or
 * animates a private attached property whose change callback calls ScrollToVerticalOffset.
 * BaseCleanup detaches the design-source handler, the scroll handler, the ItemsSource binding and
 * the named sort control.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Melratra
{
  /// <summary>
  /// OnApplyTemplate looks these parts up by name with "as", so a missing or mistyped part leaves
  /// its field null.
  /// </summary>
  [TemplatePart(Name = "scrollViewer", Type = typeof (ScrollViewer))]
  [TemplatePart(Name = "WatermarkContentHolder", Type = typeof (ContentControl))]
  [TemplatePart(Name = "filesSortControl", Type = typeof (FilesSortControl))]
  public class FilesListBoxBase : ListBox
  {
    protected readonly object FLock = new object();
    protected ContentControl WatermarkContentHolder;
    
    private FilesSortControl filesSortControl;

    internal ScrollViewer FilesScrollViewer;
    /// <summary>
    /// Created at construction so FilesCollection returns an instance before anything fills it.
    /// </summary>
    protected FilesObservableCollection _filesCollection = new FilesObservableCollection();
    public FilesObservableCollection FilesCollection => this._filesCollection;

    protected ConcurrentDictionary<GeneralFileTypes, int> FileTypesDict;
    internal SortingData previousSortData;

    /// <summary>
    /// Replaces the dictionary instead of clearing it, so code still holding the old instance keeps
    /// its old values. The new one maps each GeneralFileTypes value to 0, and TryAdd quietly skips
    /// a value already added, as happens when two enum names share a number.
    /// </summary>
    protected void ResetFileTypesDict()
    {
      FileTypesDict = new ConcurrentDictionary<GeneralFileTypes, int>();
      foreach (GeneralFileTypes item in Enum.GetValues(typeof(GeneralFileTypes)))
        FileTypesDict.TryAdd(item, 0);
    }

    

    private int _lastwheeltimestamp = 0;
    private int wheelsum = 0;
    /// <summary>
    /// Event timestamp of the previous wheel notch; OnPreviewMouseWheel compares it with
    /// SMOOTH_SCROLL_DURATION to decide whether to keep accumulating onto _nextVOffset.
    /// </summary>
    private int _lastwheeltimestampSmoothing = 0;
    /// <summary>
    /// Running scroll target across rapid wheel notches, and the start value handed to
    /// AnimateScroll.
    /// </summary>
    private double _nextVOffset = 0;

    /// <summary>
    /// Height of the top and bottom bands in which a drag auto-scrolls.
    /// </summary>
    private const double ScrollMargin = 16;
    private bool _isCursorInScrollZone;

    /// <summary>
    /// DateTime.MinValue makes the elapsed time huge, so a reset here lets scrolling start at once.
    /// </summary>
    private DateTime _scrollStartTime = DateTime.MinValue;
    /// <summary>
    /// Milliseconds the cursor must dwell in a scroll band before drag scrolling begins.
    /// </summary>
    private const int InitialScrollDelay = 600;

    private DateTime _lastExitTime = DateTime.MinValue;
    private const int gracePeriodToReturn = 500; //ms


    public static readonly DependencyProperty PanelContainsProperty = DependencyProperty.Register(nameof (PanelContains), typeof (PanelContentTypes), typeof (FilesListBox), new PropertyMetadata(OnPanelContainsChanged));

    public PanelContentTypes PanelContains
    {
      get => (PanelContentTypes) GetValue(PanelContainsProperty);
      set => SetValue(PanelContainsProperty, value);
    }

    /// <summary>
    /// Casts d to FilesListBox, so this callback works only on that subclass. Entering DeletedItems
    /// saves the current sorting, and going from DeletedItems back to FilesAndFolders restores it.
    /// Leaving Drives forces the List layout and runs a layout pass before the panel is rebound.
    /// Drives gets single selection and the drives collection; any other value gets extended
    /// selection and the default collection.
    /// </summary>
    private static void OnPanelContainsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      FilesListBoxBase flbBase = (FilesListBoxBase) d;
      PanelContentTypes newValue = (PanelContentTypes) e.NewValue;
      PanelContentTypes oldValue = (PanelContentTypes) e.OldValue;
      FilesListBox filesDataGrid = (FilesListBox) d;
      if (newValue == PanelContentTypes.DeletedItems)
        filesDataGrid.previousSortData = filesDataGrid.FilesItemsSorter.Sorting;
      else if (newValue == PanelContentTypes.FilesAndFolders && oldValue == PanelContentTypes.DeletedItems)
        filesDataGrid.FilesItemsSorter.Sorting = filesDataGrid.previousSortData;
      if (oldValue == PanelContentTypes.Drives)
      {
        filesDataGrid.ItemsLayout = ItemsLayouts.List;
        filesDataGrid.TryUpdateLayout();
      }
      if (newValue == PanelContentTypes.Drives)
      {
        flbBase.SelectionMode = SelectionMode.Single;
        filesDataGrid.BindToDrivesCollection();
      }
      else
      {
        flbBase.SelectionMode = SelectionMode.Extended;
        filesDataGrid.BindToDefaultCollection();
      }
    }

    public FilesListBoxBase()
    {
      

      // Logical scrolling hands scrolling to the virtualizing panel, which virtualization depends
      // on.
      ScrollViewer.SetCanContentScroll(this, true);
      // Catches ScrollChanged as it bubbles up from the template's scroll viewer.
      AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(this.Panel_ScrollChanged));

      SetValue(VirtualizingPanel.VirtualizationModeProperty, VirtualizationMode.Recycling);
      SetValue(VirtualizingPanel.IsContainerVirtualizableProperty, true);
      SetValue(VirtualizingPanel.IsVirtualizingProperty, true);

      // Cache lengths are before and after the viewport: 256 and 64 pixels in pixel mode, or 8 and
      // 4 items in item mode.
      if (Properties.Settings.Default.UsePixelScrolling)
      {
        SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Pixel);
        SetValue(VirtualizingPanel.CacheLengthUnitProperty, VirtualizationCacheLengthUnit.Pixel);
        VirtualizationCacheLength virtualizationCacheLength = new VirtualizationCacheLength(256, 64);
        SetValue(VirtualizingPanel.CacheLengthProperty, virtualizationCacheLength);
      }
      else
      {
        SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Item);
        SetValue(VirtualizingPanel.CacheLengthUnitProperty, VirtualizationCacheLengthUnit.Item);
        VirtualizationCacheLength virtualizationCacheLength = new VirtualizationCacheLength(8, 4);
        SetValue(VirtualizingPanel.CacheLengthProperty, virtualizationCacheLength);
      }

      SetValue(VirtualizingPanel.IsVirtualizingWhenGroupingProperty, true);

      // Matches the List branch of OnItemsLayoutChanged, but no ItemContainerStyle is set here.
      ItemsPanel = Application.Current.Resources["FLB_PanelList"] as ItemsPanelTemplate;

    }

    private void FilesListBoxBase_Loaded(object sender, RoutedEventArgs e)
    {
      
    }

    private void FilesListBoxBase_Unloaded(object sender, RoutedEventArgs e)
    {
    }


    protected override void OnGotTouchCapture(TouchEventArgs e)
    {
      base.OnGotTouchCapture(e);
      // Raised while a touch holds capture on this list and lowered when it is released.
      Blockers.IsTouchScrollingInProgress = true;
    }

    protected override void OnLostTouchCapture(TouchEventArgs e)
    {
      base.OnLostTouchCapture(e);
      Blockers.IsTouchScrollingInProgress = false;
    }

    /// <summary>
    /// Registered under the name "FilesItemsSorter" with no default value, so it stays null until
    /// assigned; OnPanelContainsChanged reads it.
    /// </summary>
    public static readonly DependencyProperty itemsSorterProperty = DependencyProperty.Register("FilesItemsSorter", typeof (ItemsSorter), typeof (FilesListBoxBase), new PropertyMetadata());
    public ItemsSorter FilesItemsSorter
    {
      get => (ItemsSorter) GetValue(itemsSorterProperty);
      set => SetValue(itemsSorterProperty, value);
    }

    public static readonly DependencyProperty ListBoxFileViewDesignSourceProperty = DependencyProperty.Register(nameof (ListBoxFileViewDesignSource), typeof (FileViewDesign), typeof (FilesListBoxBase), new FrameworkPropertyMetadata(OnMyDataChanged));

    public FileViewDesign ListBoxFileViewDesignSource
    {
      get => (FileViewDesign) GetValue(ListBoxFileViewDesignSourceProperty);
      set => SetValue(ListBoxFileViewDesignSourceProperty, value);
    }

    
    /// <summary>
    /// Moves the PositionsUpdated subscription from the old design to the new one. Removing with a
    /// new delegate works because delegates with the same target and method compare equal. A null
    /// new value only unsubscribes. Otherwise the new design receives the control's DPI, refreshes
    /// its references and then triggers UpdateItemsLayout.
    /// </summary>
    private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      FilesListBoxBase flbBase = obj as FilesListBoxBase;

      if (flbBase != null && args.OldValue != null)
      {
        FileViewDesign oldValue = (FileViewDesign) args.OldValue;
        oldValue.PositionsUpdated -= new FileViewDesign.Notify(flbBase.ListBoxFileViewDesignSource_PositionsUpdated);
      }

      if (args.NewValue == null)
        return;

      FileViewDesign newValue = (FileViewDesign) args.NewValue;
      
      newValue.PixelsPerDip = VisualTreeHelper.GetDpi(flbBase).PixelsPerDip;
      
      if (flbBase != null)
        newValue.PositionsUpdated += new FileViewDesign.Notify(flbBase.ListBoxFileViewDesignSource_PositionsUpdated);

      newValue.UpdateReferences();
      flbBase.UpdateItemsLayout();
    }

    /// <summary>
    /// Null-conditional because the sort control may be absent from the template or already cleared
    /// by BaseCleanup.
    /// </summary>
    public void ListBoxFileViewDesignSource_PositionsUpdated() => filesSortControl?.UpdateAll();

    /// <summary>
    /// Empty here; derived classes override it to react after a new design source is set.
    /// </summary>
    protected virtual void UpdateItemsLayout()
    {
    }

    public static readonly DependencyProperty ItemsLayoutProperty = DependencyProperty.Register(nameof (ItemsLayout), typeof (ItemsLayouts), typeof (FilesListBoxBase), new PropertyMetadata(OnItemsLayoutChanged));

    public ItemsLayouts ItemsLayout
    {
      get => (ItemsLayouts) GetValue(ItemsLayoutProperty);
      set => SetValue(ItemsLayoutProperty, value);
    }

    /// <summary>
    /// Grid and WrapPanel each pick their own panel and style, and WrapPanel borrows the drives
    /// item style. Any other value falls back to the list resources. A missing resource key makes
    /// the property null through "as".
    /// </summary>
    private static void OnItemsLayoutChanged(
      DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      ItemsLayouts newValue = (ItemsLayouts) e.NewValue;
      FilesListBoxBase flbBase = (FilesListBoxBase) d;
      
      if (newValue == ItemsLayouts.Grid)
      {
        flbBase.ItemsPanel = Application.Current.Resources["FLB_PanelGrid"] as ItemsPanelTemplate;
        flbBase.ItemContainerStyle = Application.Current.Resources["FFItemStyleGrid"] as Style;
      }
      else if (newValue == ItemsLayouts.WrapPanel)
      {
        flbBase.ItemsPanel = Application.Current.Resources["FLB_PanelWrapPanel"] as ItemsPanelTemplate;
        flbBase.ItemContainerStyle = Application.Current.Resources["FFItemStyleGridDrives"] as Style;
      }
      else
      {
        flbBase.ItemsPanel = Application.Current.Resources["FLB_PanelList"] as ItemsPanelTemplate;
        flbBase.ItemContainerStyle = Application.Current.Resources["FFItemStyle"] as Style;
      }
    }

    public static readonly DependencyProperty IsSinglePanelProperty = DependencyProperty.Register(nameof (IsSinglePanel), typeof (bool), typeof (FilesListBoxBase), new PropertyMetadata(false));

    public bool IsSinglePanel
    {
      get => (bool) GetValue(IsSinglePanelProperty);
      set => SetValue(IsSinglePanelProperty, value);
    }


    private void Panel_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      // Skips horizontal-only changes, so the indicator reacts only to vertical movement.
      if (e.VerticalChange == 0)
        return;

      FilesListBoxBase flbBase = (FilesListBoxBase) sender;
      
      // The scroll indicator stays hidden only at the very top.
      if (e.VerticalOffset == 0)
        flbBase.ScrollIndicatorVisibility = Visibility.Hidden;
      else
        flbBase.ScrollIndicatorVisibility = Visibility.Visible;

      // if smoothing problems, check this first
      if (Properties.Settings.Default.UsePixelScrolling)
      {
        // In pixel mode the offset is held at least one unit above the bottom. With an extent of
        // 1000 and a viewport of 400, an offset of 600 leaves 0 remaining, so it is moved back to
        // 599.
        double remainingScroll = e.ExtentHeight - e.ViewportHeight - e.VerticalOffset;
        if (remainingScroll < 1)
          flbBase.FilesScrollViewer.ScrollToVerticalOffset(e.ExtentHeight - e.ViewportHeight - 1);
      }
    }
    
    /// <summary>
    /// Starts Hidden, matching an unscrolled list.
    /// </summary>
    public static readonly DependencyProperty ScrollIndicatorVisibilityProperty = DependencyProperty.Register(nameof (ScrollIndicatorVisibility), typeof (Visibility), typeof (FilesListBoxBase), new FrameworkPropertyMetadata(Visibility.Hidden));
    public Visibility ScrollIndicatorVisibility
    {
      get => (Visibility) GetValue(ScrollIndicatorVisibilityProperty);
      set => SetValue(ScrollIndicatorVisibilityProperty, value);
    }

    /// <summary>
    /// Nudges the offset by one unit (an item or a pixel, depending on the scroll unit). It picks a
    /// random direction when both ways are open and does nothing when the content fits. At offset 0
    /// with an extent of 500 and a viewport of 300, only down is possible, so the offset becomes 1.
    /// </summary>
    internal void RandomScroll()
    {
      if (FilesScrollViewer == null)
        return;

      double currentOffset = FilesScrollViewer.VerticalOffset;
      double maxOffset = FilesScrollViewer.ExtentHeight;
      double scrollViewerHeight = FilesScrollViewer.ViewportHeight;

      bool canScrollUp = currentOffset > 0;
      bool canScrollDown = currentOffset < maxOffset - scrollViewerHeight;

      int scrollStep = 0; // 0 means no scroll

      if (canScrollUp && canScrollDown)
      {
        // Both directions available; choose randomly
        Random rand = new Random();
        scrollStep = rand.Next(0, 2) == 0 ? -1 : 1;
      }
      else if (canScrollUp)
      {
        scrollStep = -1;
      }
      else if (canScrollDown)
      {
        scrollStep = 1;
      }

      if (scrollStep != 0)
      {
        FilesScrollViewer.ScrollToVerticalOffset(currentOffset + scrollStep);
      }
    }



    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      
      // These fields are null until the template is applied, and again if a part is missing.
      this.FilesScrollViewer = this.GetTemplateChild("scrollViewer") as ScrollViewer;     
      WatermarkContentHolder = this.GetTemplateChild("WatermarkContentHolder") as ContentControl;
      this.filesSortControl = this.GetTemplateChild("filesSortControl") as FilesSortControl;
    }
    
    /// <summary>
    /// Setting ListBoxFileViewDesignSource to null also runs OnMyDataChanged, which removes the
    /// same handler from the old value.
    /// </summary>
    public void BaseCleanup()
    {
      if (ListBoxFileViewDesignSource != null)
      {
        ListBoxFileViewDesignSource.PositionsUpdated -= new FileViewDesign.Notify(this.ListBoxFileViewDesignSource_PositionsUpdated);
      }
      this.ListBoxFileViewDesignSource = null;
      
      this.RemoveHandler(ScrollViewer.ScrollChangedEvent, (Delegate) new ScrollChangedEventHandler(this.Panel_ScrollChanged));

      // disconnect the itemssource if possible
      try
      {
        if (BindingOperations.IsDataBound(this, ItemsSourceProperty))
          BindingOperations.ClearBinding(this, ItemsSourceProperty);
      }
      catch
      {
        // somehow, if you delete quickly after/during undo, BindingOperations is throwing exception
      }

      // The FindName check ensures UnregisterName runs only when the name resolves in this scope.
      if (FindName("filesSortControl") != null)
        UnregisterName("filesSortControl");
      filesSortControl = null;
    }

    /// <summary>
    /// Fast wheel spinning adds up because each notch inside the smoothing window moves the stored
    /// target instead of the live offset. A standard 120 notch moves by one item height in Grid
    /// view, and in Rich view by item height times the system wheel lines in pixel mode or one unit
    /// in item mode. Other views use the average row height times the wheel lines. In item mode, a
    /// notch in a tall list returns unhandled, so the ListBox scrolls by default.
    /// </summary>
    protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
    {
      base.OnPreviewMouseWheel(e);

      // use default scroll without smoothing
      if (!Properties.Settings.Default.UseHighResolutionScrolling)
        return;

      if (FilesScrollViewer == null)
        return;

      // More than 150 ms after the last notch, the target is resynced from the real offset.
      if (e.Timestamp - _lastwheeltimestampSmoothing > SMOOTH_SCROLL_DURATION)
      {
        _nextVOffset = FilesScrollViewer.VerticalOffset;
      }
      _lastwheeltimestampSmoothing = e.Timestamp;
      
      double newVOffset;
      bool isPixelScrollUnit = (ScrollUnit)GetValue(VirtualizingPanel.ScrollUnitProperty) == ScrollUnit.Pixel;

      if (isPixelScrollUnit)             
      {
        double realdelta = e.Delta;
        // Returns before any division by Items.Count.
        if (Items.Count == 0)
          return;

        if (Math.Abs(e.Delta) == 120)
        {
          if (ListBoxFileViewDesignSource?.FileViewType == FileViewTypes.Grid)
          {
            newVOffset = _nextVOffset - Math.Sign(e.Delta) * ListBoxFileViewDesignSource.ItemHeight;
          }
          else if (ListBoxFileViewDesignSource?.FileViewType == FileViewTypes.Rich)
          {
            double delta = MainSettings.Instance.ItemHeight * SystemParameters.WheelScrollLines;
            newVOffset = _nextVOffset - Math.Sign(e.Delta) * delta;
          }
          else
          {
            // Average row height times wheel lines. An extent of 3000 over 100 items with 3 lines
            // gives 90, and a positive delta (wheel up) subtracts it.
            double delta = (FilesScrollViewer.ExtentHeight / Items.Count) * Math.Sign(e.Delta) * SystemParameters.WheelScrollLines;

            if (Math.Abs(delta) > FilesScrollViewer.ActualHeight) // if scroll jump is bigger than the actual screen, change it to viewable height
            {
              // Caps the jump to the whole rows that fit on screen. A height of 200 with rows of
              // 30 gives floor(6.67) = 6 rows, or 180.
              delta = Math.Sign(e.Delta) * Math.Floor((FilesScrollViewer.ActualHeight / MainSettings.Instance.ItemHeight)) * MainSettings.Instance.ItemHeight; ;
            }

            newVOffset = _nextVOffset - delta;
          }
        }
        else
          newVOffset = _nextVOffset - realdelta;
      }
      else
      {
        wheelsum = 0;
        if (Math.Abs(e.Delta) >= 120)             
        {
          if (ListBoxFileViewDesignSource?.FileViewType == FileViewTypes.Grid)
            newVOffset = _nextVOffset - Math.Sign(e.Delta) * ListBoxFileViewDesignSource.ItemHeight;
          else if (ListBoxFileViewDesignSource?.FileViewType == FileViewTypes.Rich)
            newVOffset = _nextVOffset - Math.Sign(e.Delta);
          else if (FilesScrollViewer.ViewportHeight < SystemParameters.WheelScrollLines)
            newVOffset = _nextVOffset - FilesScrollViewer.ViewportHeight * Math.Sign(e.Delta);
          else
            return; // use drfault
        }
        else
        {
          // Small deltas step one unit, or one item height when both the view type and the layout
          // are Grid.
          if (ListBoxFileViewDesignSource?.FileViewType == FileViewTypes.Grid && ItemsLayout == ItemsLayouts.Grid)
            newVOffset = _nextVOffset - Math.Sign(e.Delta) * ListBoxFileViewDesignSource.ItemHeight;
          else
            newVOffset = _nextVOffset - Math.Sign(e.Delta);
        }
      }

      // The applied offset is clamped to the range 0 to ScrollableHeight, and NaN values are never
      // applied.
      if (newVOffset < 0)
      {
        SetScrollOffset(0);
      }
      else if (newVOffset > FilesScrollViewer.ScrollableHeight && FilesScrollViewer.ScrollableHeight > 0)
      {
        if (!double.IsNaN(FilesScrollViewer.ScrollableHeight))
          SetScrollOffset(FilesScrollViewer.ScrollableHeight);
      }
      else
      {
        if (!double.IsNaN(newVOffset))
          SetScrollOffset(newVOffset);
      }

      // Updated only after SetScrollOffset, because AnimateScroll reads the previous target as its
      // start.
      _nextVOffset = newVOffset;

      // Marks the event handled so the ListBox does not scroll a second time.
      e.Handled = true;
    }

    /// <summary>
    /// Milliseconds, used both as the notch accumulation window and as the animation length.
    /// </summary>
    private static double SMOOTH_SCROLL_DURATION = 150;

    void SetScrollOffset(double newVOffset)
    {
      // Animates only when both pixel scrolling and smooth scrolling are enabled; otherwise it
      // jumps.
      if (Properties.Settings.Default.UsePixelScrolling && Properties.Settings.Default.UseSmoothScrolling)
        AnimateScroll(FilesScrollViewer, _nextVOffset, newVOffset);
      else
        FilesScrollViewer.ScrollToVerticalOffset(newVOffset);
    }

    /// <summary>
    /// ScrollViewer.VerticalOffset is read-only and cannot be animated, so the animation targets
    /// this attached property and the change callback forwards each tick to ScrollToVerticalOffset.
    /// </summary>
    private static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), typeof(FilesListBoxBase), new UIPropertyMetadata(0.0, OnVerticalOffsetChanged));

    public static void SetVerticalOffset(FrameworkElement target, double value) => target?.SetValue(FilesListBoxBase.VerticalOffsetProperty, (object) value);
    /// <summary>
    /// A null target reads as 0.0.
    /// </summary>
    public static double GetVerticalOffset(FrameworkElement target) => (double) (target?.GetValue(FilesListBoxBase.VerticalOffsetProperty) ?? (object) 0.0);
    private static void OnVerticalOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
      if (target is ScrollViewer scrollViewer)
        scrollViewer.ScrollToVerticalOffset((double) e.NewValue);
    }
    private static void AnimateScroll(ScrollViewer scrollViewer, double fromValue, double ToValue)
    {
      // Beginning a null animation stops any running one, so a new notch replaces the old
      // animation instead of fighting it.
      scrollViewer.BeginAnimation(FilesListBoxBase.VerticalOffsetProperty, (AnimationTimeline) null);

      double diff = ToValue - fromValue;
      
      // Starts 12% of the way along. For example, 100 to 200 starts at 112, so the first frame
      // already moves.
      fromValue = diff * .12 + fromValue;


      // Ease-out makes the motion fast at first and slow near the target.
      CubicEase e = new CubicEase();
      e.EasingMode = EasingMode.EaseOut;

      TimeSpan duration = TimeSpan.FromMilliseconds(SMOOTH_SCROLL_DURATION);

      DoubleAnimation animation = new DoubleAnimation()
      {
        From = fromValue,
        To = ToValue,
        EasingFunction = e,
        Duration = duration
      };
      scrollViewer.BeginAnimation(FilesListBoxBase.VerticalOffsetProperty, (AnimationTimeline) animation);
    }

    /// <summary>
    /// Swallows any exception raised by the forced layout pass.
    /// </summary>
    internal void TryUpdateLayout()
    {
      try
      {
        this.UpdateLayout();
      }
      catch
      {}
    }

    protected override void OnDragOver(DragEventArgs e)
    {
      base.OnDragOver(e);

      if (FilesScrollViewer == null)
        return;

      // The edge borders show only on the current FilesListBox, and only when more than 2 units
      // remain beyond that edge; DragLeave and Drop clear them.
      if (this is FilesListBox list && list.IsCurrent)
      {
        if (FilesScrollViewer.VerticalOffset > 2)
          IsDragOverTopBorderVisible = true;

        if (FilesScrollViewer.VerticalOffset < FilesScrollViewer.ScrollableHeight -2)
          IsDragOverBottomBorderVisible = true;
      }
      
      // Get cursor x position and calculate scroll speed
      Point cursorPos = e.GetPosition(this);

            // Map horizontal distance to scrollSpeed (with minimum scroll speed 5)
      double scrollSpeed = cHelper.RemapSinIn(cursorPos.X, 0, this.ActualWidth, 5, 40);

      // Get scrollviewer's screen position to handle multiple windows setup where a window can appear higher than .*this* window
      GeneralTransform transform = FilesScrollViewer.TransformToAncestor(this);
      // The top band starts where the scroll viewer starts inside this control, so content above
      // it does not trigger upward scrolling.
      Point scrollViewerScreenTopLeft = transform.Transform(new Point(0, 0));

      // Determine scroll direction
      int scrollDirection = 0;
      // If the scroll viewer's top is at 30, Y between 30 and 46 scrolls up. With a height of 500,
      // Y above 484 scrolls down.
      if (cursorPos.Y < ScrollMargin + scrollViewerScreenTopLeft.Y && cursorPos.Y > scrollViewerScreenTopLeft.Y)
        scrollDirection = -1;
      else if (cursorPos.Y > ActualHeight - ScrollMargin)
        scrollDirection = 1;

      if (scrollDirection != 0)
      {
        // Entering a band starts the dwell timer. If the cursor left less than 500 ms ago, the
        // timer is reset so scrolling resumes at once.
        if (!_isCursorInScrollZone)
        {
          _isCursorInScrollZone = true;

          // Check if within grace period to reset _scrollStartTime
          if ((DateTime.Now - _lastExitTime).TotalMilliseconds < gracePeriodToReturn)
          {
            _scrollStartTime = DateTime.MinValue; // reset timer
          }
          else
          {
            _scrollStartTime = DateTime.Now; // start fresh timer
          }
        }

        // Scroll only if cursor stayed long enough in scroll zone
        if ((DateTime.Now - _scrollStartTime).TotalMilliseconds >= InitialScrollDelay)
        {
          // Moves scrollSpeed units per DragOver event, so the scroll rate also depends on how
          // often DragOver fires.
          FilesScrollViewer.ScrollToVerticalOffset(FilesScrollViewer.VerticalOffset + scrollSpeed * scrollDirection);
        }
      }
      else
      {
        // Cursor is outside scroll zone
        if (_isCursorInScrollZone)
        {
          // Record the time cursor left scroll zone
          _lastExitTime = DateTime.Now;
        }

        _isCursorInScrollZone = false;

        // Do NOT reset _scrollStartTime here to allow resuming later
      }
    }



    protected override void OnDragLeave(DragEventArgs e)
    {
      base.OnDragLeave(e);
      // Clears the edge borders that OnDragOver turned on.
      IsDragOverTopBorderVisible = false;
      IsDragOverBottomBorderVisible = false;
    }

    protected override void OnDrop(DragEventArgs e)
    {
      base.OnDrop(e);
      IsDragOverTopBorderVisible = false;
      IsDragOverBottomBorderVisible = false;
    }

    public static readonly DependencyProperty IsDragOverTopBorderVisibleProperty = DependencyProperty.Register(nameof (IsDragOverTopBorderVisible), typeof (bool), typeof (FilesListBoxBase), new PropertyMetadata(false));
    public bool IsDragOverTopBorderVisible
    {
      get => (bool) GetValue(IsDragOverTopBorderVisibleProperty);
      set => SetValue(IsDragOverTopBorderVisibleProperty, value);
    }

    public static readonly DependencyProperty IsDragOverBottomBorderVisibleProperty = DependencyProperty.Register(nameof (IsDragOverBottomBorderVisible), typeof (bool), typeof (FilesListBoxBase), new PropertyMetadata(false));
    public bool IsDragOverBottomBorderVisible
    {
      get => (bool) GetValue(IsDragOverBottomBorderVisibleProperty);
      set => SetValue(IsDragOverBottomBorderVisibleProperty, value);
    }
  }
}
