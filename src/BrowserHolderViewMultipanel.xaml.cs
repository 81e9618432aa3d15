/*
 * Hosts two file-browser panes in one grid, arranged side by side (Vertical split) or stacked
 * (Horizontal split), and keeps track of which pane is active. SetLayout creates a new pair of
 * LayoutVertical or LayoutHorizontal views, stores them in browserViews and places them in
 * mainContentPanel1 and mainContentPanel2. It sizes the grid from the shared OCWindowProperties,
 * which holds the split, pane weights, the dual-pane flags and ActiveBrowserNumber. Mouse clicks,
 * keyboard focus and pane collapsing all set CurrentBrowserView, whose setter marks the active
 * view model and rebinds CurrentPath and SelectedFile. Splitter drags, arrow buttons and window
 * resizes go through UpdateVerticalState or UpdateHorizontalState, which collapse a pane smaller
 * than the configured breakpoint or reopen one when the saved sizes fit again.
 */
using System;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using Melratra.Views;
using Vanara.Extensions;

namespace Melratra
{
	/// <summary>
	/// This class manages the views(browsers) and their layouts
	/// The layout could be side-by-side or top-bottom.
	/// </summary>
	public partial class BrowserHolderViewMultipanel : UserControl, IBrowserManager
	{
		/// <summary>
		/// Width of space on right of the "title bar" to allow window screen
		/// to be dragged between monitors with either 100% or 150% scaling
		/// </summary>
		private double MARGIN_RIGHT_IN_TITLEBAR = 174;

		/// <summary>
		/// Two slots: index 0 is hosted by mainContentPanel1 and index 1 by mainContentPanel2. Each
		/// holds a LayoutVertical or a LayoutHorizontal, and both are replaced together by
		/// SetLayout. The slots are typed as object, so every member below tests the concrete type
		/// before using one.
		/// </summary>
		public object[] browserViews = new object[2];

		/// <summary>
		/// Window state shared with the owner. This control reads and writes the split, the pane
		/// star weights, ShowDualPane, SavedDualPane and ActiveBrowserNumber on it, so changes here
		/// carry over to whatever else uses the same instance.
		/// </summary>
		private OCWindowProperties ocWindowProperties;

		/// <summary>
		/// Stays false from construction or SwitchLayout until SetLayout's queued focus restore has
		/// run. While it is false, BrowserView_IsKeyboardFocusWithinChanged ignores focus gains, so
		/// ActiveBrowserNumber cannot be overwritten during a rebuild.
		/// </summary>
		private bool isInitialStartupBrowserFocusSet;

		public BrowserHolderViewMultipanel(OCWindowProperties _ocWindowProperties)
		{
			// The properties must be stored before SetLayout runs, because SetLayout logs and
			// returns without building anything when they are null.
			ocWindowProperties = _ocWindowProperties;
			InitializeComponent();
			// If the stored split cannot be applied, the application's default layout is used
			// instead. An exception from that second call leaves the constructor.
			try
			{
				SetLayout(ocWindowProperties.browsersLayoutSplit);
			}
			catch
			{
				SetLayout(Melratra.Properties.Settings.Default.DefaultBrowserLayout);
			}
		}

		/// <summary>
		/// Calls CleanAll on whichever layout type each slot holds and skips empty slots. Every
		/// exception is swallowed so callers can go on: SwitchLayout calls this before SetLayout
		/// replaces the views, and Unloaded calls it while the window closes.
		/// </summary>
		public void CleanupLayouts()
		{
			try
			{
				if (browserViews[0] != null)
				{
					if (browserViews[0] is LayoutHorizontal)
					{
						((LayoutHorizontal)browserViews[0]).CleanAll();
					}
					else if (browserViews[0] is LayoutVertical)
					{
						((LayoutVertical)browserViews[0]).CleanAll();
					}
				}

				if (browserViews[1] != null)
				{
					if (browserViews[1] is LayoutHorizontal)
					{
						((LayoutHorizontal)browserViews[1]).CleanAll();
					}
					else if (browserViews[1] is LayoutVertical)
					{
						((LayoutVertical)browserViews[1]).CleanAll();
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Asks both layout views to save their tabs and skips empty slots. Unlike CleanupLayouts,
		/// exceptions raised here reach the caller.
		/// </summary>
		public void SaveTabs()
		{
			if (browserViews[0] != null)
			{
				if (browserViews[0] is LayoutHorizontal)
				{
					((LayoutHorizontal)browserViews[0]).SaveTabs();
				}
				else if (browserViews[0] is LayoutVertical)
				{
					((LayoutVertical)browserViews[0]).SaveTabs();
				}
			}

			if (browserViews[1] != null)
			{
				if (browserViews[1] is LayoutHorizontal)
				{
					((LayoutHorizontal)browserViews[1]).SaveTabs();
				}
				else if (browserViews[1] is LayoutVertical)
				{
					((LayoutVertical)browserViews[1]).SaveTabs();
				}
			}
		}

		/// <summary>
		/// Records the split, sizes the grid for it, repositions both content panels and creates
		/// two new layout views. The views are named after the window with suffix "1" or "2" and
		/// receive layout1Properties or layout2Properties. Keyboard focus is restored afterwards on
		/// the dispatcher.
		/// </summary>
		public void SetLayout(BrowsersLayoutSplits _browsersLayoutSplit)
		{
			if (ocWindowProperties is null)
			{
				Telemetry.TrackException(new Exception("SetLayout had ocWindowProperties as null"));
				return;
			}
			// The split is written first because ApplyVerticalLayoutProperties,
			// ApplyHorizontalLayoutProperties and the later state checks all read
			// browsersLayoutSplit.
			ocWindowProperties.browsersLayoutSplit = _browsersLayoutSplit;

			//Store current active browser so we can restore active focus after switching layouts
			int browserNumberToFocus = ocWindowProperties.ActiveBrowserNumber + 1;

			// browserNumberToFocus, computed just above, is 1-based because FLBFromBrowser
			// subtracts one; for example, ActiveBrowserNumber 1 becomes 2, which selects
			// browserViews[1].
			if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
			{
				ApplyVerticalLayoutProperties();

				// In the vertical split, panel 1 sits in column 0 and panel 2 in column 2, each
				// spanning three rows, so column 1 lies between them. Only the vertical splitter
				// is shown.
				Grid.SetColumn(mainContentPanel1, 0);
				Grid.SetRow(mainContentPanel1, 0);
				Grid.SetRowSpan(mainContentPanel1, 3);
				Grid.SetColumnSpan(mainContentPanel1, 1);
				gridSplitterHorizontal.Visibility = Visibility.Hidden;
				gridSplitterVertical.Visibility = Visibility.Visible;

				Grid.SetColumn(mainContentPanel2, 2);
				Grid.SetRow(mainContentPanel2, 0);
				Grid.SetRowSpan(mainContentPanel2, 3);
				Grid.SetColumnSpan(mainContentPanel2, 1);
				LayoutVertical columnsSingle1 =
					new LayoutVertical(ocWindowProperties.Name + "1", ocWindowProperties.layout1Properties);
				LayoutVertical columnsSingle2 =
					new LayoutVertical(ocWindowProperties.Name + "2", ocWindowProperties.layout2Properties);
				browserViews[0] = columnsSingle1;
				browserViews[1] = columnsSingle2;

				// Runs the CurrentBrowserView setter on the new view, which sets the active flags
				// and rebinds CurrentPath and SelectedFile. The new object never equals the old
				// one, so the setter's early return does not skip this.
				CurrentBrowserView = browserViews[ocWindowProperties.ActiveBrowserNumber];

				// A zero-width right column means only the left pane is showing, so the left
				// layout also gets indented tabs. The right layout always gets them, set just
				// below.
				if (GridColumn2.Width.Value == 0)
				{
					//Must be restoring from an initial state loaded, so we need to update the layouts for this situation.
					columnsSingle1.SetIsSecondaryPanelWithIdentedTabs(true);
				}

				columnsSingle2.SetIsSecondaryPanelWithIdentedTabs(true);
			}
			else
			{
				// In the horizontal split, both panels span all three columns, with panel 1 in row
				// 0 and panel 2 in row 2, so row 1 lies between them. Only the horizontal splitter
				// is shown.
				ApplyHorizontalLayoutProperties();

				Grid.SetColumn(mainContentPanel1, 0);
				Grid.SetColumn(mainContentPanel2, 0);
				Grid.SetRow(mainContentPanel1, 0);
				Grid.SetRow(mainContentPanel2, 2);
				Grid.SetRowSpan(mainContentPanel1, 1);
				Grid.SetRowSpan(mainContentPanel2, 1);
				Grid.SetColumnSpan(mainContentPanel1, 3);
				Grid.SetColumnSpan(mainContentPanel2, 3);
				gridSplitterVertical.Visibility = Visibility.Hidden;
				gridSplitterHorizontal.Visibility = Visibility.Visible;

				LayoutHorizontal columns1 =
					new LayoutHorizontal(ocWindowProperties.Name + "1", ocWindowProperties.layout1Properties);
				LayoutHorizontal columns2 =
					new LayoutHorizontal(ocWindowProperties.Name + "2", ocWindowProperties.layout2Properties);

				browserViews[0] = columns1;
				browserViews[1] = columns2;

				CurrentBrowserView = browserViews[ocWindowProperties.ActiveBrowserNumber];

				//Adjust margins... should not really be necesary since unused tab is invisible in h layout, but doing it anyhow.
				columns1.MarginRight = MARGIN_RIGHT_IN_TITLEBAR;
			}

			// Putting the new views into the panels' Content replaces the previous views, which
			// SwitchLayout has already cleaned.
			mainContentPanel1.Content = browserViews[0];
			mainContentPanel2.Content = browserViews[1];

			//Outer dispatcher needed - otherwise it focuses in the middle of switching layouts, so we get twon curretn paths and also
			//we lose our save current state...
			var dispatcher1 = Application.Current?.Dispatcher;
			// Without an application dispatcher, the focus restore never runs and
			// isInitialStartupBrowserFocusSet stays false, so focus changes keep being ignored.
			if (dispatcher1 is null)
			{
				return;
			}

			// Background priority lets pending layout and render work finish before focus moves to
			// the remembered pane. Only after that does the flag enable focus tracking.
			dispatcher1.BeginInvoke(new Action(() =>
				{
					//Restore focus to initial browser
					Keyboard.Focus(FLBFromBrowser(browserNumberToFocus));
					isInitialStartupBrowserFocusSet = true;
				}), DispatcherPriority.Background);
		}

		/// <summary>
		/// In dual-pane mode both columns take their saved star weights. Otherwise only the active
		/// column gets a weight, at least 0.1, and the other gets zero. For example, with
		/// ActiveBrowserNumber 0 and BrowserLeftWidth 0, the left column becomes 0.1* and the right
		/// 0*, so the left pane fills the width.
		/// </summary>
		private void ApplyVerticalLayoutProperties()
		{
			if (ocWindowProperties.ShowDualPane)
			{
				GridColumn1.Width = new GridLength(ocWindowProperties.BrowserLeftWidth, GridUnitType.Star);
				GridColumn2.Width = new GridLength(ocWindowProperties.BrowserRightWidth, GridUnitType.Star);
			}
			else
			{
				//Left side takes full with is active browser is left, otherwise zero
				GridColumn1.Width = new GridLength(ocWindowProperties.ActiveBrowserNumber == 0 ? Math.Max(ocWindowProperties.BrowserLeftWidth, 0.1) : 0, GridUnitType.Star);
				GridColumn2.Width = new GridLength(ocWindowProperties.ActiveBrowserNumber == 1 ? Math.Max(ocWindowProperties.BrowserRightWidth, 0.1) : 0, GridUnitType.Star);
			}
		}

		/// <summary>
		/// Applies the same rule as ApplyVerticalLayoutProperties to the two rows, using
		/// BrowserTopHeight and BrowserBottomHeight. When one pane is shown alone, the active row
		/// keeps at least 0.1* and the other row is set to zero.
		/// </summary>
		private void ApplyHorizontalLayoutProperties()
		{
			if (ocWindowProperties.ShowDualPane)
			{
				GridRow1.Height = new GridLength(ocWindowProperties.BrowserTopHeight, GridUnitType.Star);
				GridRow2.Height = new GridLength(ocWindowProperties.BrowserBottomHeight, GridUnitType.Star);
			}
			else
			{
				//Top pane takes full height is active browser is top, otherwise zero
				GridRow1.Height = new GridLength(ocWindowProperties.ActiveBrowserNumber == 0 ? Math.Max(ocWindowProperties.BrowserTopHeight, 0.1) : 0, GridUnitType.Star);
				GridRow2.Height = new GridLength(ocWindowProperties.ActiveBrowserNumber == 1 ? Math.Max(ocWindowProperties.BrowserBottomHeight, 0.1) : 0, GridUnitType.Star);
			}
		}

		/// <summary>
		/// Clearing the flag first makes focus events ignored until SetLayout's queued restore has
		/// run. The flipped split is applied to the grid, the old layouts are cleaned, and then
		/// SetLayout rebuilds the views for the new split, applying the sizes a second time.
		/// </summary>
		public void SwitchLayout()
		{
			isInitialStartupBrowserFocusSet = false;
			if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
			{
				ocWindowProperties.browsersLayoutSplit = BrowsersLayoutSplits.Horizontal;
				ApplyHorizontalLayoutProperties();
			}
			else
			{
				ocWindowProperties.browsersLayoutSplit = BrowsersLayoutSplits.Vertical;
				ApplyVerticalLayoutProperties();
			}

			CleanupLayouts();

			SetLayout(ocWindowProperties.browsersLayoutSplit);
		}

		/// <summary>
		/// The tunnelling preview event arrives before child controls handle the click, so the pane
		/// under the pointer becomes current before its contents react. A horizontal ancestor is
		/// looked for first, then a vertical one. Clicks outside both layouts leave the current
		/// pane unchanged.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			var dgo = (DependencyObject)e.OriginalSource;

			var myParentLayoutHorizontale = cHelper.FindAncestor<LayoutHorizontal>(dgo);
			if (myParentLayoutHorizontale != null)
			{
				if (CurrentBrowserView != myParentLayoutHorizontale)
				{
					CurrentBrowserView = myParentLayoutHorizontale;
				}
			}
			else
			{
				var myparentLayoutVerticale = cHelper.FindAncestor<LayoutVertical>(dgo);
				if (myparentLayoutVerticale != null)
				{
					CurrentBrowserView = myparentLayoutVerticale;
				}
			}

			base.OnPreviewMouseDown(e);
		}

		/// <summary>
		/// Only focus moving into a panel counts; loss of focus is ignored. The panel is mapped to
		/// its slot, and the slot number is stored in ActiveBrowserNumber so it survives a layout
		/// switch.
		/// </summary>
		private void BrowserView_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue == false)
			{
				// No focus, no need to do anything
				return;
			}

			if (isInitialStartupBrowserFocusSet == false)
			{
				// To prevent focus being set to first browser (index 0) when restoring current tab to
				// second browser (index 1) we must not apply these settings until has both browsers
				// have been properly initialized.
				return;
			}

			// Any sender other than mainContentPanel1 is taken as panel 2, since only the two
			// panels subscribe to this handler.
			if (sender == mainContentPanel1)
			{
				CurrentBrowserView = browserViews[0];
				ocWindowProperties.ActiveBrowserNumber = 0;
			}
			else
			{
				CurrentBrowserView = browserViews[1];
				ocWindowProperties.ActiveBrowserNumber = 1;
			}
		}

		/// <summary>
		/// Loaded can be raised again when the control re-enters the visual tree. This flag stops
		/// the handlers from being attached twice and is cleared at the end of Unloaded.
		/// </summary>
		private bool isAlreadyLoaded;

		/// <summary>
		/// Attaches the resize handler and both focus handlers the first time the control loads.
		/// The detach code is in UserControl_Unloaded.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (isAlreadyLoaded)
			{
				return;
			}
			isAlreadyLoaded = true;
			SizeChanged += BrowserHolderViewMultipanel_SizeChanged;
			mainContentPanel1.IsKeyboardFocusWithinChanged += BrowserView_IsKeyboardFocusWithinChanged;
			mainContentPanel2.IsKeyboardFocusWithinChanged += BrowserView_IsKeyboardFocusWithinChanged;
		}

		/// <summary>
		/// Refreshes the panels of each slot. For vertical layouts it also refreshes the
		/// single-column control. It then refreshes the drives view, and any exception is sent to
		/// telemetry instead of being thrown.
		/// </summary>
		public void RefreshAllViews()
		{
			try
			{
				foreach (var browser in browserViews)
				{
					GetColumnsForView(browser)?.RefreshPanels();
					if (browser is LayoutVertical)
					{
						if (((LayoutVertical)browser).columnsSingle != null)
						{
							((LayoutVertical)browser).columnsSingle.RefreshPanel();
						}
					}
				}

				Serilog.Log.Information("Panels reloaded");

				DrivesManager.instance.DrivesCollectionView?.Refresh();
			}
			catch (Exception ex)
			{
				Telemetry.TrackException(ex);
			}
		}

		/// <summary>
		/// Unloaded also fires when the control is only taken out of the tree. Teardown therefore
		/// runs only when the hosting window is an OCWinBase whose _isClosing is set. Teardown
		/// cleans the layouts, detaches handlers, unregisters the named elements and nulls their
		/// fields.
		/// </summary>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			var ocWindow = Window.GetWindow(this) as OCWinBase;
			if (ocWindow == null || !ocWindow._isClosing)
			{
				return;
			}

			try
			{
				CleanupLayouts();
				SizeChanged -= BrowserHolderViewMultipanel_SizeChanged;
				if (mainContentPanel1 != null)
				{
					mainContentPanel1.IsKeyboardFocusWithinChanged -= BrowserView_IsKeyboardFocusWithinChanged;
				}
				if (mainContentPanel2 != null)
				{
					mainContentPanel2.IsKeyboardFocusWithinChanged -= BrowserView_IsKeyboardFocusWithinChanged;
				}

				if (gridSplitterVertical != null)
				{
					UnregisterName("gridSplitterVertical");
				}
				gridSplitterVertical = null;

				if (gridSplitterHorizontal != null)
				{
					UnregisterName("gridSplitterHorizontal");
				}
				gridSplitterHorizontal = null;
				if (mainContentPanel1 != null)
				{
					UnregisterName("mainContentPanel1");
				}
				mainContentPanel1 = null;
				if (mainContentPanel2 != null)
				{
					UnregisterName("mainContentPanel2");
				}
				mainContentPanel2 = null;
			}
			catch (Exception ex)
			{
				Telemetry.TrackException(ex);
			}
			// Reset even when teardown failed, so a later Loaded can attach the handlers again.
			isAlreadyLoaded = false;
		}

		/// <summary>
		/// Walks the slots from 1 down to 0 and skips empty ones. A vertical layout has its columns
		/// control and its columnsSingle control suspended.
		/// </summary>
		public void SuspendAllWatchers()
		{
			for (int i = browserViews.Length - 1; i > -1; i--)
			{
				var _browserview = browserViews[i];
				if (_browserview != null)
				{
					GetColumnsForView(_browserview).SuspendAllWatchers();
					if (_browserview is LayoutVertical)
					{
						((LayoutVertical)_browserview).columnsSingle.SuspendAllWatchers();
					}
				}
			}
		}

		/// <summary>
		/// Mirrors SuspendAllWatchers: the same slot order, with both column controls of a vertical
		/// layout restarted.
		/// </summary>
		public void StartAllWatchers()
		{
			for (int i = browserViews.Length - 1; i > -1; i--)
			{
				var _browserview = browserViews[i];
				if (_browserview != null)
				{
					GetColumnsForView(_browserview).StartAllWatchers();
					if (_browserview is LayoutVertical)
					{
						((LayoutVertical)_browserview).columnsSingle.StartAllWatchers();
					}
				}
			}
		}

		/// <summary>
		/// Updates both browsers from slot 1 down to slot 0, except a browser whose current path
		/// lies on a drive in the Sleeping state, which is skipped entirely. Browsers with no path,
		/// or on a drive that is not DriveData, are still updated.
		/// </summary>
		public void UpdatePanelsForFileChanges()
		{
			//Update all browsers
			for (int i = browserViews.Length - 1; i > -1; i--)
			{
				var _browserview = browserViews[i];
				if (_browserview != null)
				{
					// Each step of the chain may be null. In that case path stays null and the
					// drive check is skipped.
					string path = (_browserview as IBrowserView)?.GetBrowserVM()?.CurrentPath?.path;
					if (path != null && !string.IsNullOrEmpty(path))
					{
						var dBase = DrivesManager.Instance.GetDriveDataBaseFromPath(path);
						if (dBase is DriveData drive)
						{
							if (drive.DiskState == DiskStates.Sleeping)
							{
								continue;
							}
						}
					}

					GetColumnsForView(_browserview).UpdatePanelsForFileChanges();
					if (_browserview is LayoutVertical view)
					{
						view.UpdateMainPanelForFileChanges();
					}
				}
			}
		}

		/// <summary>
		/// A vertical layout answers with its single-column control's list box and a horizontal one
		/// with its columns control's list box. Any other current view, including null, throws.
		/// </summary>
		public FilesListBox CurrentFLB
		{
			get
			{
				if (CurrentBrowserView is LayoutVertical layoutVertical)
				{
					return layoutVertical.columnsSingle.CurrentFilesListBox;
				}
				else if (CurrentBrowserView is LayoutHorizontal layoutHorizontal)
				{
					return layoutHorizontal.columns.CurrentFilesListBox;
				}
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Chooses the same controls as CurrentFLB, so SelectedFile and the automation path follow
		/// columnsSingle in the vertical split.
		/// </summary>
		public ColumnsUserControlBase CurrentCUCB
		{
			get
			{
				if (CurrentBrowserView is LayoutVertical layoutVertical)
				{
					return layoutVertical.columnsSingle;
				}
				else if (CurrentBrowserView is LayoutHorizontal layoutHorizontal)
				{
					return layoutHorizontal.columns;
				}
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Moves keyboard focus to the first item of the other pane. Nothing happens when
		/// GetInactiveBrowserFlb returns null.
		/// </summary>
		public void FocusOtherFolderPanel()
		{
			GetInactiveBrowserFlb()?.KeyboardFocusFirstItem(false);
		}

		/// <summary>
		/// The inactive pane is the slot that is not current; if neither slot matches, slot 0 is
		/// used. A disabled pane yields null. The cast uses the current view's type, since
		/// SetLayout always fills both slots with the same layout type.
		/// </summary>
		public FilesListBox GetInactiveBrowserFlb()
		{
			object inactive;
			if (browserViews[0] == CurrentBrowserView)
			{
				inactive = browserViews[1];
			}
			else
			{
				inactive = browserViews[0];
			}

			if (inactive is UIElement elem)
			{
				if (!elem.IsEnabled)
				{
					return null;
				}
			}

			if (CurrentBrowserView is LayoutVertical)
			{
				return ((LayoutVertical)inactive).columnsSingle.CurrentFilesListBox;
			}
			else if (CurrentBrowserView is LayoutHorizontal)
			{
				return ((LayoutHorizontal)inactive).columns.CurrentFilesListBox;
			}
			return null;
		}

		/// <summary>
		/// Returns the columns control for both layout types, whereas CurrentCUCB and CurrentFLB
		/// use columnsSingle in the vertical split.
		/// </summary>
		public ColumnsUserControl CurrentBrowserViewColumns
		{
			get
			{
				if (CurrentBrowserView is LayoutVertical)
				{
					return ((LayoutVertical)CurrentBrowserView).columns;
				}
				else if (CurrentBrowserView is LayoutHorizontal)
				{
					return ((LayoutHorizontal)CurrentBrowserView).columns;
				}
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Returns null for null or for any other type, instead of throwing as the public getters
		/// do.
		/// </summary>
		private ColumnsUserControl GetColumnsForView(object view)
		{
			if (view is LayoutVertical)
			{
				return ((LayoutVertical)view).columns;
			}
			else if (view is LayoutHorizontal)
			{
				return ((LayoutHorizontal)view).columns;
			}

			return null;
		}

		/// <summary>
		/// Returns the tab sliding control for the current browser view
		/// </summary>
		public PathListBox CurrentBrowserViewTabs
		{
			get
			{
				if (CurrentBrowserView is LayoutVertical)
				{
					return ((LayoutVertical)CurrentBrowserView).tabs;
				}
				else if (CurrentBrowserView is LayoutHorizontal)
				{
					return ((LayoutHorizontal)CurrentBrowserView).tabs;
				}
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Throws for anything that is not a layout view, including null.
		/// </summary>
		public PathListBox GetTabsFromView(object view)
		{
			if (view is LayoutVertical)
			{
				return ((LayoutVertical)view).tabs;
			}
			else if (view is LayoutHorizontal)
			{
				return ((LayoutHorizontal)view).tabs;
			}
			throw new NotImplementedException();
		}

		/// <summary>
		/// Backing field for CurrentBrowserView. Writes should go through the property so the
		/// bindings and active flags are updated.
		/// </summary>
		private object _currentBrowserView;

		public object CurrentBrowserView
		{
			get => _currentBrowserView;
			// Assigning the same non-null view returns at once, so repeated clicks do not rebind.
			// Otherwise the order matters: the active flags are set first (which may move focus),
			// then CurrentPath is bound to the new view model, and last SelectedFile is bound
			// through CurrentCUCB, which reads the new field. A null value throws in GetBrowserVM.
			set
			{
				if (_currentBrowserView != null && _currentBrowserView == value)
				{
					return;
				}

				_currentBrowserView = value;
				var browserVM = GetBrowserVM(_currentBrowserView);
				SetActiveInactiveBrowsers(_currentBrowserView);
				SetCurrentPathBindingToVM(browserVM);

				SetSelectedFileBinding();
			}
		}

		/// <summary>
		/// Two-way binding of SelectedFile to the current columns control. Rebinding on every
		/// change of active pane keeps this property following the active pane.
		/// </summary>
		private void SetSelectedFileBinding()
		{
			//Binding of SelectedFile
			System.Windows.Data.Binding binding =
				new System.Windows.Data.Binding
				{
					Source = CurrentCUCB,
					Path = new System.Windows.PropertyPath("SelectedFile"),
					Mode = System.Windows.Data.BindingMode.TwoWay,
				};

			SetBinding(SelectedFileProperty, binding);

			// UpdateSource writes the target's value back to the new source straight after
			// binding.
			GetBindingExpression(SelectedFileProperty).UpdateSource();
		}

		public FileFolderDataBase SelectedFile
		{
			get { return (FileFolderDataBase)GetValue(SelectedFileProperty); }
			set { SetValue(SelectedFileProperty, value); }
		}

		/// <summary>
		/// Every change runs OnMyDataChanged.
		/// </summary>
		public static readonly DependencyProperty SelectedFileProperty =
			DependencyProperty.Register("SelectedFile", typeof(FileFolderDataBase), typeof(BrowserHolderViewMultipanel), new PropertyMetadata(OnMyDataChanged));
		/// <summary>
		/// For a non-null selection, copies the full path of the current columns control's selected
		/// file into the window's AutomationSelectedFile. Null selections and controls not yet in a
		/// window return early.
		/// </summary>
		private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			//Fix so that AutoomationElement.AutomationId on FLB reflects path correctly.
			FileFolderDataBase ffdb = args.NewValue as FileFolderDataBase;
			if (ffdb is null)
			{
				return;
			}

			BrowserHolderViewMultipanel currentView = (BrowserHolderViewMultipanel)obj;
			OCWindow currentWindow = (OCWindow)Window.GetWindow(currentView);
			if (currentWindow is null)
			{
				return;
			}
			currentWindow.AutomationSelectedFile = currentView.CurrentCUCB?.SelectedFile?.FullPath;
		}

		/// <summary>
		/// Finds the layout that contains the given element, trying horizontal first and then
		/// vertical, and otherwise uses the current view. It then returns the other slot's tabs: an
		/// element inside browserViews[1] gives slot 0's tabs, and anything else gives slot 1's
		/// tabs.
		/// </summary>
		public PathListBox GetTabsFromOtherView(object view)
		{
			object current = cHelper.FindAncestor<LayoutHorizontal>((DependencyObject)view);
			if (current is null)
			{
				current = cHelper.FindAncestor<LayoutVertical>((DependencyObject)view);
			}
			if (current is null)
			{
				current = CurrentBrowserView;
			}
			if (browserViews[1] == current)
			{
				return GetTabsFromView(browserViews[0]);
			}
			else
			{
				return GetTabsFromView(browserViews[1]);
			}
		}

		/// <summary>
		/// Returns the layout's DataContext as a BrowserVM, or null when it is another type.
		/// Anything that is not a layout view throws.
		/// </summary>
		private BrowserVM GetBrowserVM(object _view)
		{
			BrowserVM vm = new BrowserVM();

			if (_view is LayoutVertical)
			{
				vm = ((LayoutVertical)_view).DataContext as BrowserVM;
			}
			else if (_view is LayoutHorizontal)
			{
				vm = ((LayoutHorizontal)_view).DataContext as BrowserVM;
			}
			else
			{
				throw new NotImplementedException();
			}

			return vm;
		}

		/// <summary>
		/// Sets IsActiveBrowser true for the matching slot and false for the other. If the matching
		/// view does not already hold keyboard focus, focus is moved to its main content pane. An
		/// empty slot would throw in GetBrowserVM, so both slots must be filled first.
		/// </summary>
		private void SetActiveInactiveBrowsers(object _view)
		{
			foreach (var v in browserViews)
			{
				BrowserVM browserVM = GetBrowserVM(v);

				if (v == _view)
				{
					browserVM.IsActiveBrowser = true;

					// Focus browser if not already focused
					if (((FrameworkElement)_view).IsKeyboardFocusWithin == false)
					{
						((IBrowserView)v).FocusMainContentPane();
					}
				}
				else
				{
					browserVM.IsActiveBrowser = false;
				}
			}
		}

		/// <summary>
		/// Binds CurrentPath two-way to the active view model's CurrentPath and pushes the value at
		/// once, the same way SetSelectedFileBinding does.
		/// </summary>
		private void SetCurrentPathBindingToVM(BrowserVM _vm)
		{
			System.Windows.Data.Binding binding =
				new System.Windows.Data.Binding
				{
					Source = _vm,
					Path = new System.Windows.PropertyPath("CurrentPath"),
					Mode = System.Windows.Data.BindingMode.TwoWay
				};

			SetBinding(CurrentPathProperty, binding);

			GetBindingExpression(CurrentPathProperty).UpdateSource();
		}

		/// <summary>
		/// Follows the active browser's path through the binding set in SetCurrentPathBindingToVM.
		/// Its change callback, OnPathChanged, does nothing.
		/// </summary>
		internal SharedPath CurrentPath
		{
			get { return (SharedPath)GetValue(CurrentPathProperty); }
			set { SetValue(CurrentPathProperty, value); }
		}

		public static readonly DependencyProperty CurrentPathProperty =
			DependencyProperty.Register("CurrentPath", typeof(SharedPath), typeof(BrowserHolderViewMultipanel), new PropertyMetadata(OnPathChanged));

		private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
		}

		private void GridSplitterHorizontal_OnDragCompleted(object sender, DragCompletedEventArgs e)
		{
			UpdateHorizontalState(true);
		}

		/// <summary>
		/// Tests the top pane, then the bottom. A pane that is visible (actual height and row
		/// weight above zero) but shorter than the breakpoint causes a collapse. After a manual
		/// drag, the other pane becomes current and SavedDualPane is cleared, so it will not reopen
		/// by itself. After a resize, only ShowDualPane is cleared and whichever pane is inactive
		/// collapses, so ShouldExpandBrowser can reopen it when space returns.
		/// </summary>
		private void UpdateHorizontalState(bool wasManuallyChanged = false)
		{
			if (mainContentPanel1.ActualHeight > 0 &&
				GridRow1.Height.Value > 0 &&
				mainContentPanel1.ActualHeight < Melratra.Properties.Settings.Default.BrowserCollapseBreakpointHeight)
			{
				if (wasManuallyChanged)
				{
					CurrentBrowserView = mainContentPanel2.Content;
					ocWindowProperties.SavedDualPane = false;
				}

				ocWindowProperties.ShowDualPane = false;
				TemporarilyCollapseInactiveBrowser();
			}
			else if (mainContentPanel2.ActualHeight > 0 &&
				GridRow2.Height.Value > 0 &&
				mainContentPanel2.ActualHeight < Melratra.Properties.Settings.Default.BrowserCollapseBreakpointHeight)
			{
				if (wasManuallyChanged)
				{
					CurrentBrowserView = mainContentPanel1.Content;
					ocWindowProperties.SavedDualPane = false;
				}

				ocWindowProperties.ShowDualPane = false;
				TemporarilyCollapseInactiveBrowser();
			}
			else if (ShouldExpandBrowser(1))
			{
				// Expand Top panel
				GridRow1.Height = new GridLength(ocWindowProperties.BrowserTopHeight, GridUnitType.Star);
				ocWindowProperties.ShowDualPane = true;
			}
			else if (ShouldExpandBrowser(2))
			{
				// Expand Bottom panel
				GridRow2.Height = new GridLength(ocWindowProperties.BrowserBottomHeight, GridUnitType.Star);
				ocWindowProperties.ShowDualPane = true;
			}

			// After a manual change that leaves both rows non-zero, the current star weights
			// become the saved sizes and both dual-pane flags are set.
			if (wasManuallyChanged)
			{
				if (!GridRow1.Height.Value.Equals(0) && !GridRow2.Height.Value.Equals(0))
				{
					ocWindowProperties.BrowserTopHeight = GridRow1.Height.Value;
					ocWindowProperties.BrowserBottomHeight = GridRow2.Height.Value;
					ocWindowProperties.SavedDualPane = true;
					ocWindowProperties.ShowDualPane = true;
				}
			}

			// The bottom layout gets the title-bar margin only when the top row has zero height,
			// which leaves the bottom pane at the top of the control.
			LayoutHorizontal layout = mainContentPanel2.Content as LayoutHorizontal;
			if (layout != null &&
				GridRow1.Height.Value.Equals(0))
			{
				layout.MarginRight = MARGIN_RIGHT_IN_TITLEBAR;
			}
			else
			{
				//Legacy. This code shouldn't really be needed any more since narrowed tab is invisible in horizontal multipanel layout.
				layout.MarginRight = 0;
			}
		}

		private void GridSplitterVertical_OnDragCompleted(object sender, DragCompletedEventArgs e)
		{
			UpdateVerticalState(true);
		}

		/// <summary>
		/// Called when browser is manually resized (or when window is resixed)
		/// to decide if on of the browsers should auto-collapse or auto-expand
		/// </summary>
		/// <param name="wasManuallyChanged"></param>
		private void UpdateVerticalState(bool wasManuallyChanged = false)
		{
			// For example, with a breakpoint of 200 and the left pane dragged to 150 px, the first
			// branch runs. The right pane becomes current, both flags are cleared, and
			// TemporarilyCollapseInactiveBrowser sets column 0 to zero width, because the current
			// view is now slot 1.
			if (mainContentPanel1.ActualWidth > 0 &&
				GridColumn1.Width.Value > 0 &&
				mainContentPanel1.ActualWidth < Melratra.Properties.Settings.Default.BrowserCollapseBreakpointWidth)
			{
				if (wasManuallyChanged)
				{
					CurrentBrowserView = mainContentPanel2.Content;
					ocWindowProperties.SavedDualPane = false;
				}
				ocWindowProperties.ShowDualPane = false;
				TemporarilyCollapseInactiveBrowser();
			}
			else if (mainContentPanel2.ActualWidth > 0
				&& GridColumn2.Width.Value > 0 &&
				mainContentPanel2.ActualWidth < Melratra.Properties.Settings.Default.BrowserCollapseBreakpointWidth)
			{
				if (wasManuallyChanged)
				{
					CurrentBrowserView = mainContentPanel1.Content;
					ocWindowProperties.SavedDualPane = false;
				}
				ocWindowProperties.ShowDualPane = false;
				TemporarilyCollapseInactiveBrowser();
			}
			else if (ShouldExpandBrowser(1))
			{
				// Expand left panel
				GridColumn1.Width = new GridLength(ocWindowProperties.BrowserLeftWidth, GridUnitType.Star);
				ocWindowProperties.ShowDualPane = true;
			}
			else if (ShouldExpandBrowser(2))
			{
				// Expand right panel
				GridColumn2.Width = new GridLength(ocWindowProperties.BrowserRightWidth, GridUnitType.Star);
				ocWindowProperties.ShowDualPane = true;
			}

			// After a manual change that leaves both columns non-zero, the current star weights
			// become BrowserLeftWidth and BrowserRightWidth, and dual pane is marked as wanted and
			// shown.
			if (wasManuallyChanged)
			{
				if (!GridColumn1.Width.Value.Equals(0) && !GridColumn2.Width.Value.Equals(0))
				{
					ocWindowProperties.BrowserLeftWidth = GridColumn1.Width.Value;
					ocWindowProperties.BrowserRightWidth = GridColumn2.Width.Value;
					ocWindowProperties.SavedDualPane = true;
					ocWindowProperties.ShowDualPane = true;
				}
			}

			// The left layout gets indented tabs exactly when the right column is hidden.
			if (mainContentPanel1.Content is LayoutVertical layout)
			{
				layout.SetIsSecondaryPanelWithIdentedTabs(GridColumn2.Width.Value.Equals(0));
			}

		}
		/// <summary>
		/// Called when window is resized or when browser is resized.
		/// If no browser is collpased, return false
		/// If window is minimimized, return false
		/// Otherwise:
		/// Detects if collapsed panel should be re-opened (expanded)
		/// based on if the other browser isn't limited to minimal width.
		/// Collapsed eiher because if the user 
		/// manually collapsed one browser, or because the automatic
		/// </summary>
		/// <returns></returns>
		private bool ShouldExpandBrowser(int n)
		{

			// n is 1 for the left or top pane and 2 for the right or bottom pane. The result is
			// true only when the saved weights fit, SavedDualPane is set, and that pane's column
			// or row is exactly zero. Manual collapses clear SavedDualPane, so they are never
			// undone here.
			if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
			{
				if (WouldBothFitExpandedAtSavedSizes())
				{
					if (n == 1 && ocWindowProperties.SavedDualPane && GridColumn1.Width.Value.Equals(0))
					{
						return true;
					}

					if (n == 2 && ocWindowProperties.SavedDualPane && GridColumn2.Width.Value.Equals(0))
					{
						return true;
					}
				}

			}

			else if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Horizontal)
			{
				if (WouldBothFitExpandedAtSavedSizes())
				{
					if (n == 1 && ocWindowProperties.SavedDualPane && GridRow1.Height.Value.Equals(0))
					{
						return true;
					}

					if (n == 2 && ocWindowProperties.SavedDualPane && GridRow2.Height.Value.Equals(0))
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Projects the saved star weights onto the panels' combined actual size and requires both
		/// shares to exceed the breakpoint. For example, weights 1 and 3 over 800 px give 200 and
		/// 600 px; with a breakpoint of 250 the first share fails and the result is false.
		/// </summary>
		private bool WouldBothFitExpandedAtSavedSizes()
		{
			if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
			{
				double splitterSize = (ocWindowProperties.BrowserLeftWidth + ocWindowProperties.BrowserRightWidth);
				double actualWidthPanel = mainContentPanel1.ActualWidth + mainContentPanel2.ActualWidth;
				if (ocWindowProperties.BrowserRightWidth / splitterSize * (actualWidthPanel) > Melratra.Properties.Settings.Default.BrowserCollapseBreakpointWidth &&
					ocWindowProperties.BrowserLeftWidth / splitterSize * (actualWidthPanel) > Melratra.Properties.Settings.Default.BrowserCollapseBreakpointWidth)
				{
					return true;
				}
			}
			else if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Horizontal)
			{
				double splitterSize = (ocWindowProperties.BrowserTopHeight + ocWindowProperties.BrowserBottomHeight);
				double actualHeightPanel = mainContentPanel1.ActualHeight + mainContentPanel2.ActualHeight;
				if (ocWindowProperties.BrowserBottomHeight / splitterSize * (actualHeightPanel) > Melratra.Properties.Settings.Default.BrowserCollapseBreakpointHeight &&
					ocWindowProperties.BrowserTopHeight / splitterSize * (actualHeightPanel) > Melratra.Properties.Settings.Default.BrowserCollapseBreakpointHeight)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Ignores the saved weights: the combined size only has to exceed twice the breakpoint,
		/// for example more than 500 px when the breakpoint is 250. When it does not, a message is
		/// logged through MyEventAggregator before returning false.
		/// </summary>
		private bool WouldBothFitExpandedAtAll()
		{
			if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
			{
				double actualWith = mainContentPanel1.ActualWidth + mainContentPanel2.ActualWidth;
				if (actualWith > (2) * Melratra.Properties.Settings.Default.BrowserCollapseBreakpointWidth)
				{
					return true;
				}
			}
			else if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Horizontal)
			{
				double actualHeight = mainContentPanel1.ActualHeight + mainContentPanel2.ActualHeight;
				if (actualHeight > (2) * Melratra.Properties.Settings.Default.BrowserCollapseBreakpointHeight)
				{
					return true;
				}
			}
			MyEventAggregator.LogMessage2(Melratra.Properties.Resources.MSG_I_CannotFitBothBrowsers);
			return false;
		}

		/// <summary>
		/// Sets to zero the column or row of whichever slot is not current. The current view is
		/// compared only with browserViews[0], so any other value collapses the first pane.
		/// </summary>
		private void TemporarilyCollapseInactiveBrowser()
		{
			if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
			{
				if (CurrentBrowserView == browserViews[0])
				{
					GridColumn2.Width = new GridLength(0, GridUnitType.Star);
				}
				else
				{
					GridColumn1.Width = new GridLength(0, GridUnitType.Star);
				}
			}
			else if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Horizontal)
			{
				if (CurrentBrowserView == browserViews[0])
				{
					GridRow2.Height = new GridLength(0, GridUnitType.Star);
				}
				else
				{
					GridRow1.Height = new GridLength(0, GridUnitType.Star);
				}
			}
		}

		/// <summary>
		/// Toggle second browser from active to collapsed and vice versa
		/// </summary>
		public void ToggleSecondBrowser()
		{
			// Acts on the pane that is not current. If that pane is below the breakpoint and both
			// panes could fit at all, it is opened; otherwise it is closed, and the current pane
			// keeps the space.
			if (mainContentPanel1.Content == CurrentBrowserView)
			{
				if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
				{
					if (mainContentPanel2.ActualWidth < Melratra.Properties.Settings.Default.BrowserCollapseBreakpointWidth && WouldBothFitExpandedAtAll())
					{
						OpenRightPane();
					}
					else
					{
						CloseRightPane();
					}
				}
				else
				{
					if (mainContentPanel2.ActualHeight < Melratra.Properties.Settings.Default.BrowserCollapseBreakpointHeight && WouldBothFitExpandedAtAll())
					{
						OpenBottomPane();
					}
					else
					{
						CloseBottomPane();
					}
				}
			}
			else
			{
				if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
				{
					if (mainContentPanel1.ActualWidth < Melratra.Properties.Settings.Default.BrowserCollapseBreakpointWidth && WouldBothFitExpandedAtAll())
					{
						OpenLeftPane();
					}
					else
					{
						CloseLeftPane();
					}
				}
				else
				{
					if (mainContentPanel1.ActualHeight < Melratra.Properties.Settings.Default.BrowserCollapseBreakpointHeight && WouldBothFitExpandedAtAll())
					{
						OpenTopPane();
					}
					else
					{
						CloseTopPane();
					}
				}
			}
			// UpdateLayout runs a synchronous measure and arrange, so the ActualWidth values read
			// by UpdateVerticalState reflect the new star sizes. Only the vertical split is
			// re-evaluated afterwards, as a manual change.
			try
			{
				UpdateLayout();
			}
			catch
			{
				//Infinite loop came up once...
			}
			if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
			{
				UpdateVerticalState(true);
			}
		}

		/// <summary>
		/// The splitter's arrow buttons are told apart by their Tag, and any other source or Tag
		/// does nothing. ArrowRight reopens a collapsed left pane when both panes fit, and
		/// otherwise closes the right pane; ArrowLeft does the mirror image.
		/// </summary>
		private void gridSplitterVertical_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (e.OriginalSource is Button b)
			{
				if (b.Tag != null)
				{
					if (b.Tag.ToString() == "ArrowRight")
					{
						if (mainContentPanel1.ActualWidth < Melratra.Properties.Settings.Default.BrowserCollapseBreakpointWidth && WouldBothFitExpandedAtAll())
						{
							OpenLeftPane();
						}
						else
						{
							CloseRightPane();
						}
					}
					else if (b.Tag.ToString() == "ArrowLeft")
					{
						if (mainContentPanel2.ActualWidth < Melratra.Properties.Settings.Default.BrowserCollapseBreakpointWidth && WouldBothFitExpandedAtAll())
						{
							OpenRightPane();
						}
						else
						{
							CloseLeftPane();
						}
					}
					else
					{
						return;
					}
					try
					{
						UpdateLayout();
					}
					catch
					{
						//Infinite loop came up once...
					}
					UpdateVerticalState(true);

				}
			}
		}
		/// <summary>
		/// Gives the right column all the space and clears both dual-pane flags so automatic
		/// expansion will not reopen the left pane. Makes pane 2 current, stores
		/// ActiveBrowserNumber 1 and flashes the splitter through the window.
		/// </summary>
		private void CloseLeftPane()
		{
			GridColumn2.Width = new GridLength(1, GridUnitType.Star);
			GridColumn1.Width = new GridLength(0, GridUnitType.Star);
			ocWindowProperties.SavedDualPane = false;
			ocWindowProperties.ShowDualPane = false;
			CurrentBrowserView = mainContentPanel2.Content;
			ocWindowProperties.ActiveBrowserNumber = 1;
			var window = (OCWinBase)Window.GetWindow(this);
			window.AdornByFlash(gridSplitterVertical);
		}
		/// <summary>
		/// Uses the saved weights only when they would give both panes more than the breakpoint;
		/// otherwise the columns are split 1:1. Both flags are set, and the current browser is left
		/// unchanged.
		/// </summary>
		private void OpenRightPane()
		{
			if (WouldBothFitExpandedAtSavedSizes())
			{
				GridColumn2.Width = new GridLength(ocWindowProperties.BrowserRightWidth, GridUnitType.Star);
				GridColumn1.Width = new GridLength(ocWindowProperties.BrowserLeftWidth, GridUnitType.Star);
			}
			else
			{
				GridColumn2.Width = new GridLength(1, GridUnitType.Star);
				GridColumn1.Width = new GridLength(1, GridUnitType.Star);
			}
			ocWindowProperties.SavedDualPane = true;
			ocWindowProperties.ShowDualPane = true;
		}
		private void CloseRightPane()
		{
			GridColumn1.Width = new GridLength(1, GridUnitType.Star);
			GridColumn2.Width = new GridLength(0, GridUnitType.Star);
			ocWindowProperties.SavedDualPane = false;
			ocWindowProperties.ShowDualPane = false;
			CurrentBrowserView = mainContentPanel1.Content;
			ocWindowProperties.ActiveBrowserNumber = 0;
			var window = (OCWindow)Window.GetWindow(this);
			window.AdornByFlash(gridSplitterVertical);
		}

		/// <summary>
		/// Same sizing rule as OpenRightPane. It also does not change the current browser.
		/// </summary>
		private void OpenLeftPane()
		{
			if (WouldBothFitExpandedAtSavedSizes())
			{
				GridColumn2.Width = new GridLength(ocWindowProperties.BrowserRightWidth, GridUnitType.Star);
				GridColumn1.Width = new GridLength(ocWindowProperties.BrowserLeftWidth, GridUnitType.Star);
			}
			else
			{
				GridColumn2.Width = new GridLength(1, GridUnitType.Star);
				GridColumn1.Width = new GridLength(1, GridUnitType.Star);
			}
			ocWindowProperties.SavedDualPane = true;
			ocWindowProperties.ShowDualPane = true;
		}

		/// <summary>
		/// Every resize re-evaluates collapse and expand as an automatic change, so SavedDualPane
		/// and the saved weights are left as they are. Exceptions go to telemetry.
		/// </summary>
		private void BrowserHolderViewMultipanel_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			try
			{
				if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
				{
					UpdateVerticalState();
				}
				else
				{
					UpdateHorizontalState();
				}
			}
			catch (Exception ex)
			{
				Telemetry.TrackException(ex);
			}
		}

		/// <summary>
		/// ArrowDown reopens a collapsed top pane when both panes fit, and otherwise closes the
		/// bottom pane; ArrowUp does the mirror image. After forcing a layout pass, the horizontal
		/// state is re-evaluated as a manual change.
		/// </summary>
		private void gridSplitterHorizontal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (e.OriginalSource is Button b)
			{
				if (b.Tag != null)
				{
					if (b.Tag.ToString() == "ArrowDown")
					{
						if (mainContentPanel1.ActualHeight < Melratra.Properties.Settings.Default.BrowserCollapseBreakpointHeight && WouldBothFitExpandedAtAll())
						{
							OpenTopPane();
						}
						else
						{
							CloseBottomPane();
						}
					}
					else if (b.Tag.ToString() == "ArrowUp")
					{
						if (mainContentPanel2.ActualHeight < Melratra.Properties.Settings.Default.BrowserCollapseBreakpointHeight && WouldBothFitExpandedAtAll())
						{
							OpenBottomPane();
						}
						else
						{
							CloseTopPane();
						}
					}
					else
					{
						return;
					}
					try
					{
						UpdateLayout();
					}
					catch
					{
						//Infinite loop came up once...
					}
					UpdateHorizontalState(true);
				}
			}
		}

		/// <summary>
		/// Gives the bottom row all the space, clears both flags, makes pane 2 current with
		/// ActiveBrowserNumber 1, and flashes the horizontal splitter.
		/// </summary>
		private void CloseTopPane()
		{
			GridRow2.Height = new GridLength(1, GridUnitType.Star);
			GridRow1.Height = new GridLength(0, GridUnitType.Star);
			ocWindowProperties.SavedDualPane = false;
			ocWindowProperties.ShowDualPane = false;
			CurrentBrowserView = mainContentPanel2.Content;
			ocWindowProperties.ActiveBrowserNumber = 1;
			var window = (OCWinBase)Window.GetWindow(this);
			window.AdornByFlash(gridSplitterHorizontal);
		}
		/// <summary>
		/// Restores the saved row weights when both panes would clear the breakpoint, and otherwise
		/// splits the rows 1:1. Then it marks dual pane as wanted and shown.
		/// </summary>
		private void OpenBottomPane()
		{
			if (WouldBothFitExpandedAtSavedSizes())
			{
				GridRow2.Height = new GridLength(ocWindowProperties.BrowserBottomHeight, GridUnitType.Star);
				GridRow1.Height = new GridLength(ocWindowProperties.BrowserTopHeight, GridUnitType.Star);
			}
			else
			{
				GridRow2.Height = new GridLength(1, GridUnitType.Star);
				GridRow1.Height = new GridLength(1, GridUnitType.Star);
			}
			ocWindowProperties.SavedDualPane = true;
			ocWindowProperties.ShowDualPane = true;
		}
		/// <summary>
		/// Gives the top row all the space, clears both flags, makes pane 1 current with
		/// ActiveBrowserNumber 0, and flashes the horizontal splitter.
		/// </summary>
		private void CloseBottomPane()
		{
			GridRow1.Height = new GridLength(1, GridUnitType.Star);
			GridRow2.Height = new GridLength(0, GridUnitType.Star);
			ocWindowProperties.SavedDualPane = false;
			ocWindowProperties.ShowDualPane = false;
			CurrentBrowserView = mainContentPanel1.Content;
			ocWindowProperties.ActiveBrowserNumber = 0;
			var window = (OCWinBase)Window.GetWindow(this);
			window.AdornByFlash(gridSplitterHorizontal);
		}
		/// <summary>
		/// Same sizing rule as OpenBottomPane; the current browser is not changed.
		/// </summary>
		private void OpenTopPane()
		{
			if (WouldBothFitExpandedAtSavedSizes())
			{
				GridRow2.Height = new GridLength(ocWindowProperties.BrowserBottomHeight, GridUnitType.Star);
				GridRow1.Height = new GridLength(ocWindowProperties.BrowserTopHeight, GridUnitType.Star);
			}
			else
			{
				GridRow2.Height = new GridLength(1, GridUnitType.Star);
				GridRow1.Height = new GridLength(1, GridUnitType.Star);
			}
			ocWindowProperties.SavedDualPane = true;
			ocWindowProperties.ShowDualPane = true;
		}

		/// <summary>
		/// Reads the path from the view's BrowserVM DataContext. Any failure, such as a value that
		/// is not an element, a missing view model or a missing path, goes to telemetry and returns
		/// an empty string.
		/// </summary>
		private string GetPathFromBrowser(object browser)
		{
			try
			{
				var fe = browser as FrameworkElement;
				BrowserVM browserVM = new BrowserVM();
				browserVM = fe.DataContext as BrowserVM;
				return browserVM.CurrentPath.path;
			}
			catch (Exception ex)
			{
				Telemetry.TrackException(ex);
			}
			return string.Empty;
		}

		/// <summary>
		/// Closes the selected tab of each browser whose current path
		/// is on the given drive
		/// </summary>
		/// <param name="drive">Drive letter of drive to unmount. trailing backslash not allowed.</param>
		public void CloseTabsOfBrowsersContainingDrive(string drive)
		{
			// Each slot is checked on its own, so when both browsers are on the drive, both
			// selected tabs are removed. The prefix test ignores case, so a drive "E:" matches
			// "e:\photos".
			string path = string.Empty;
			path = GetPathFromBrowser(browserViews[0]);
			if (path.StartsWith(drive, StringComparison.OrdinalIgnoreCase))
			{
				PathListBox tabs0 = GetTabsFromView(browserViews[0]);
				tabs0.RemoveSelectedTab();
			}

			path = GetPathFromBrowser(browserViews[1]);
			if (path.StartsWith(drive, StringComparison.OrdinalIgnoreCase))
			{
				PathListBox tabs0 = GetTabsFromView(browserViews[1]);
				tabs0.RemoveSelectedTab();
			}
		}

		/// <summary>
		/// Reports the stored ShowDualPane flag, not the measured panel sizes.
		/// </summary>
		public bool AreBothBrowsersVisible()
		{
			return ocWindowProperties.ShowDualPane;
		}

		/// <summary>
		/// Resets the panes to an even 1:1 split and sets both dual-pane flags, but only when the
		/// combined size exceeds twice the breakpoint. Otherwise nothing changes beyond the logged
		/// message.
		/// </summary>
		private void Divider_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Fit both browsers after double click
			if (WouldBothFitExpandedAtAll())
			{
				if (ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
				{
					GridColumn2.Width = new GridLength(1, GridUnitType.Star);
					GridColumn1.Width = new GridLength(1, GridUnitType.Star);
				}
				else
				{
					GridRow2.Height = new GridLength(1, GridUnitType.Star);
					GridRow1.Height = new GridLength(1, GridUnitType.Star);
				}
				ocWindowProperties.SavedDualPane = true;
				ocWindowProperties.ShowDualPane = true;
			}
		}

		/// <summary>
		/// Passes the direction to the current view's tabs and returns the path they give back.
		/// </summary>
		public string GetPathFromHistory(int direction)
		{
			return CurrentBrowserViewTabs?.GetFromHistory(direction);
		}

		/// <summary>
		/// v is a 1-based pane number, so 1 selects browserViews[0]. If only one pane is shown and
		/// both would fit, ToggleSecondBrowser first opens the pane that is not current. The path
		/// is then added as a new tab or replaces that pane's current path.
		/// </summary>
		public void OpenInPane(int v, string fullPath, bool newTab)
		{
			object inactive = browserViews[v - 1];
			PathListBox tabs = GetTabsFromView(inactive);

			if (!AreBothBrowsersVisible() && WouldBothFitExpandedAtAll())
			{
				ToggleSecondBrowser();
			}

			if (newTab)
			{
				tabs.AddTab(fullPath);
			}
			else
			{
				tabs.CurrentPath = new SharedPath(fullPath);
			}
		}

		/// <summary>
		/// v is 1-based: 1 gives browserViews[0] and 2 gives browserViews[1]. Vertical layouts
		/// answer with their single-column list box. A layout of another type throws.
		/// </summary>
		public FilesListBox FLBFromBrowser(int v)
		{
			object browser = browserViews[v - 1];
			if (browser is LayoutVertical)
			{
				return ((LayoutVertical)browser).columnsSingle.CurrentFilesListBox;
			}
			else if (browser is LayoutHorizontal)
			{
				return ((LayoutHorizontal)browser).columns.CurrentFilesListBox;
			}

			throw new NotImplementedException();
		}

		/// <summary>
		/// Flips IsPreviewExpanded on the current layout only; any other current view, including
		/// null, throws.
		/// </summary>
		public void TogglePreview()
		{
			if (CurrentBrowserView is LayoutVertical)
			{
				((LayoutVertical)CurrentBrowserView).IsPreviewExpanded = !((LayoutVertical)CurrentBrowserView).IsPreviewExpanded;

				return;
			}
			else if (CurrentBrowserView is LayoutHorizontal)
			{
				((LayoutHorizontal)CurrentBrowserView).IsPreviewExpanded = !((LayoutHorizontal)CurrentBrowserView).IsPreviewExpanded;
				return;
			}

			throw new NotImplementedException();
		}
	}
}
