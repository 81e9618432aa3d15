/*
 * Drives a single-pane file list, the named list box flb, for two control variants that differ
 * mainly in panel setup. Key and mouse handlers turn Enter, Right, Left and single clicks into a
 * new CurrentPath or an opened item. OpenPath copies CurrentPath into a fresh SharedPath and hands
 * it to flb.pPath, which is how the list is told what to show. Theme updates are wired only while
 * the control is loaded. The second variant also keeps a PathData record of each bound path and
 * answers back/forward queries from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melratra;
using Melratra.Properties;

namespace Melratra;

public partial class ColumnsUserControlSingle : ColumnsUserControlBase
{
	/// <summary>
	/// Created on first read of DeleteFilesCommand and then cached, so every binding gets the same
	/// command instance.
	/// </summary>
	private RelayCommand deleteFilesCommand;

	public ColumnsUserControlSingle()
	{
		// InitializePanel must run after InitializeComponent, because flb only exists once the
		// XAML has been loaded.
		InitializeComponent();
		InitializePanel();
	}

	private void ColumnsUserControlSingle_Loaded(object sender, RoutedEventArgs e)
	{
		// Subscribing on Loaded and unsubscribing on Unloaded means the theme handler is attached
		// only while the control is in the visual tree, and is attached again if it reloads.
		Themer.ThemeChanged += Themer_ThemeChanged;
	}

	private void ColumnsUserControlSingle_Unloaded(object sender, RoutedEventArgs e)
	{
		Themer.ThemeChanged -= Themer_ThemeChanged;
	}

	private void Themer_ThemeChanged(object sender, EventArgs e)
	{
		flb.UpdateTheme();
	}

	internal void CleanAll()
	{
		// Detaches from the drive first, then empties the list, then removes the "flb" name from
		// the namescope.
		DetachBrowserFromDrive();
		flb.UnloadEverything();
		if (flb is not null)
		{
			UnregisterName("flb");
		}
	}

	private void InitializePanel()
	{
		// A resource reference rather than a fixed Style, so flb picks up a new "FLBStyle2" when
		// resources are swapped.
		flb.SetResourceReference(StyleProperty, "FLBStyle2");
		flb.IsSinglePanel = true;
		flb.IsCurrent = true;
		// NaN is WPF's Auto height, so the list takes its height from layout.
		flb.Height = double.NaN;
		// Title, summary, navigation-button and sort-button visibility come from the user's saved
		// settings.
		flb.TitleVisibility = Settings.Default.FLBTitleVisibility;
		flb.SummaryVisibility = Settings.Default.FLBSummaryVisibility;
		flb.NavButtonsVisibility = Settings.Default.FLBNavButtonsVisibility;
		flb.SortButtonsVisibility = Settings.Default.FLBSortButtonsVisibility;

		// find and register
		Style i_style = FindResource("FFItemStyle") as Style;
		flb.ItemContainerStyle = i_style;
		// CurrentFilesListBox is the base-class handle that OpenPath and the watcher methods use
		// for this panel.
		CurrentFilesListBox = flb;
	}

	private void flb_KeyUp(object sender, KeyEventArgs e)
	{
	}

	/// <summary>
	/// Enter opens the selection in any view. Right and Left navigate only when the view is not
	/// Grid; in Grid view they fall through to the list box untouched.
	/// </summary>
	private void flb_KeyDown(object sender, KeyEventArgs e)
	{
		// to prevent auto repeat
		if (e.IsRepeat)
		{
			// Ignoring auto-repeat means holding a key navigates once per press instead of racing
			// through folders.
			return;
		}

		if (e.Key == Key.Return)
		{
			OpenFilesOrNavigateToFolder(flb);
			e.Handled = true;
		}
		if (flb?.ListBoxFileViewDesignSource?.FileViewType != FileViewTypes.Grid)
		{
			if (e.Key == Key.Right)
			{
				System.Windows.Controls.ListBoxItem SelContainer = cHelper.GetLBIFocused(flb);
				if (SelContainer == null)
				{
					return;
				}

				// Returns null when the focused item is a file, so Right on a file does nothing.
				SharedPath newpath = FileOperationsHelper.GetPathFromItemContentIfNotFile(SelContainer.Content);
				if (newpath == null)
				{
					return;
				}

				// Asks the list to select its first entry once the entered folder is bound.
				newpath.postBindAction = PostBindActions.SelectFirst;
				CurrentPath = newpath;
			}
			else if (e.Key == Key.Left)
			{
				if (CurrentPath != null)
				{
					// At a root, GetParent gives back the same path, so "\" is used instead;
					// OpenPath maps "\" to the \\.\ device path, the level above the drives.
					string newpath = cHelperFiles.GetParent(CurrentPath.path);
					if (newpath == CurrentPath.path)
					{
						newpath = "\\";
					}

					// The folder being left is passed as the second argument of the new
					// SharedPath.
					CurrentPath = new SharedPath(newpath, CurrentPath.path);
				}
				// Left is marked handled even when there is no CurrentPath, so the list box's own
				// arrow handling never runs for it.
				e.Handled = true;
			}
		}
	}

	public override void OpenPath(bool resizeFast)
	{
		if (CurrentPath == null)
		{
			return;
		}

		string newpath = CurrentPath.path;


		try
		{
			// When neither the path nor the list has a selection, SelectedFile is derived from the
			// folder itself. "\" maps to \\.\ and %RecycleBin% is passed through as is. A checked,
			// existing path becomes its DirectoryInfo, and anything else gives null. An exception
			// here leaves SelectedFile as it was.
			if (CurrentPath.SelectedFile == null && CurrentFilesListBox.SelectedItem == null)
			{
				if (newpath == @"\")
				{
					SelectedFile = new FileFolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo(@"\\.\"));
				}
				else if (newpath == "%RecycleBin%")
				{
					SelectedFile = new FileFolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo("%RecycleBin%"));
				}
				else
				{
					if (CurrentPath.PathCheckedState == PathCheckedStates.Exists)
					{
						Alphaleonis.Win32.Filesystem.DirectoryInfo folderInfo = new Alphaleonis.Win32.Filesystem.DirectoryInfo(newpath);
						SelectedFile = new FileFolderData(folderInfo);
					}
					else
					{
						SelectedFile = null;
					}
				}
			}
		}
		catch
		{
		}

		// A new SharedPath is assigned to flb.pPath instead of CurrentPath itself. SelectedFile is
		// cleared on CurrentPath after being copied, so a later OpenPath on the same object no
		// longer carries that selection.
		var bindingpath = new SharedPath(CurrentPath.path, false);
		bindingpath.SelectedFile = CurrentPath.SelectedFile;
		bindingpath.SelectedFiles = CurrentPath.SelectedFiles;
		CurrentPath.SelectedFile = null;
		bindingpath.ScrollPercentage = CurrentPath.ScrollPercentage;
		bindingpath.postBindAction = CurrentPath.postBindAction;
		// For example, restoring a path with three remembered selected files and no post-bind
		// action switches the action to FocusFirstInVertical.
		if (bindingpath.SelectedFiles.Count > 0 && bindingpath.postBindAction == PostBindActions.None)
		{
			bindingpath.postBindAction = PostBindActions.FocusFirstInVertical;
		}
		bindingpath.PathCheckedState = CurrentPath.PathCheckedState;
		if (flb != null)
		{
			flb.pPath = bindingpath;
		}
	}
	/// <summary>
	/// Re-binds the current folder with the Refresh action; a missing or empty path does nothing.
	/// </summary>
	public void RefreshPanel()
	{
		if (CurrentPath == null || string.IsNullOrEmpty(CurrentPath.path))
		{
			return;
		}

		var newPath = new SharedPath(CurrentPath.path, false);
		newPath.postBindAction = PostBindActions.Refresh;
		if (flb != null)
		{
			flb.pPath = newPath;
		}
	}

	/// <summary>
	/// Acts only when single-click-opens-folder is on and neither Ctrl nor Shift is held. Folders
	/// open, files open only if SingleClickOpensFile is also set, and content that is not
	/// FileFolderData always opens.
	/// </summary>
	private void flb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		if (!(Settings.Default.SingleClickOpensFolder && !Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)))
			return;
		// Walks up from the clicked element to its ListBoxItem; a click outside any item finds
		// none and returns.
		var thisLBI = cHelper.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
		if (thisLBI?.Content == null)
		{
			return;
		}

		FileFolderData ffd = thisLBI.Content as FileFolderData;
		if (ffd != null)
		{
			if (ffd.IsFolder)
			{
				OpenItem(thisLBI, e, PostBindActions.None);
			}
			else if (Settings.Default.SingleClickOpensFile)
			{
				OpenItem(thisLBI, e, PostBindActions.None);
			}
		}
		else
		{
			OpenItem(thisLBI, e, PostBindActions.None);
		}
	}

	/// <summary>
	/// Stops and restarts the file watcher of this panel's list; with no list set, both calls do
	/// nothing.
	/// </summary>
	public void SuspendAllWatchers()
	{
		CurrentFilesListBox?.StopWatcher();
	}

	public void StartAllWatchers()
	{
		CurrentFilesListBox?.RestartWatcher();
	}
	public ICommand DeleteFilesCommand
	{
		get
		{
			if (deleteFilesCommand == null)
			{
				// CanExecute is always true, and Execute forwards the parameter to flb's own
				// DeleteFilesCommand.
				deleteFilesCommand = new RelayCommand((param) => DeleteFilesCommand_Execute(param), (param) => DeleteFilesCommand_CanExecute);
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
		flb?.DeleteFilesCommand.Execute(param);
	}
}

public partial class ColumnsUserControlSingle2 : ColumnsUserControlBase
{
	/// <summary>
	/// Created on the first OpenPath and kept pointing at each bound path; GetPathFromHistory reads
	/// back and forward through it.
	/// </summary>
	private PathData _dummyTab;
	private RelayCommand deleteFilesCommand;

	public ColumnsUserControlSingle2()
	{
		InitializeComponent();
		InitializePanel();
	}

	private void ColumnsUserControlSingle_Loaded(object sender, RoutedEventArgs e)
	{
		Themer.ThemeChanged += Themer_ThemeChanged;
	}

	private void ColumnsUserControlSingle_Unloaded(object sender, RoutedEventArgs e)
	{
		Themer.ThemeChanged -= Themer_ThemeChanged;
	}

	private void Themer_ThemeChanged(object sender, EventArgs e)
	{
		flb.UpdateTheme();
	}

	internal void CleanAll()
	{
		DetachBrowserFromDrive();
		flb.UnloadEverything();
		if (flb is not null)
		{
			UnregisterName("flb");
		}
	}

	private void InitializePanel()
	{
		// Unlike the first variant, visibilities here are fixed rather than read from settings:
		// the title is hidden, and the watermark and summary are shown.
		flb.IsSinglePanel = true;
		flb.IsCurrent = true;
		flb.Height = double.NaN;
		flb.HorizontalAlignment = HorizontalAlignment.Stretch;
		flb.TitleWatermarkVisibility = Visibility.Visible;
		flb.TitleVisibility = Visibility.Collapsed;
		flb.SummaryVisibility = Visibility.Visible;

		// find and register
		Style i_style = FindResource("FFItemStyle") as Style;
		flb.ItemContainerStyle = i_style;
		CurrentFilesListBox = flb;
	}

	private void flb_KeyUp(object sender, KeyEventArgs e)
	{
	}

	private void flb_KeyDown(object sender, KeyEventArgs e)
	{
		// to prevent auto repeat
		if (e.IsRepeat)
		{
			return;
		}

		if (e.Key == Key.Return)
		{
			OpenFilesOrNavigateToFolder(flb);
			e.Handled = true;
		}
		if (flb?.ListBoxFileViewDesignSource?.FileViewType != FileViewTypes.Grid)
		{
			if (e.Key == Key.Right)
			{
				System.Windows.Controls.ListBoxItem SelContainer = cHelper.GetLBIFocused(flb);
				if (SelContainer == null)
				{
					return;
				}

				SharedPath newpath = FileOperationsHelper.GetPathFromItemContentIfNotFile(SelContainer.Content);
				if (newpath == null)
				{
					return;
				}

				newpath.postBindAction = PostBindActions.SelectFirst;
				CurrentPath = newpath;
			}
			else if (e.Key == Key.Left)
			{
				if (CurrentPath != null)
				{
					string newpath = cHelperFiles.GetParent(CurrentPath.path);
					if (newpath == CurrentPath.path)
					{
						newpath = "\\";
					}

					CurrentPath = new SharedPath(newpath, CurrentPath.path);
				}
				e.Handled = true;
			}
		}
	}

	public override void OpenPath(bool resizeFast)
	{
		if (CurrentPath == null)
		{
			return;
		}

		string newpath = CurrentPath.path;


		try
		{
			if (CurrentPath.SelectedFile == null && CurrentFilesListBox.SelectedItem == null)
			{
				if (newpath == @"\")
				{
					SelectedFile = new FileFolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo(@"\\.\"));
				}
				else if (newpath == "%RecycleBin%")
				{
					SelectedFile = new FileFolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo("%RecycleBin%"));
				}
				else
				{
					if (CurrentPath.PathCheckedState == PathCheckedStates.Exists)
					{
						Alphaleonis.Win32.Filesystem.DirectoryInfo folderInfo = new Alphaleonis.Win32.Filesystem.DirectoryInfo(newpath);
						SelectedFile = new FileFolderData(folderInfo);
					}
					else
					{
						SelectedFile = null;
					}
				}
			}
		}
		catch
		{
		}

		var bindingpath = new SharedPath(CurrentPath.path, false);
		bindingpath.SelectedFile = CurrentPath.SelectedFile;
		bindingpath.SelectedFiles = CurrentPath.SelectedFiles;
		CurrentPath.SelectedFile = null;
		bindingpath.ScrollPercentage = CurrentPath.ScrollPercentage;
		bindingpath.postBindAction = CurrentPath.postBindAction;
		if (bindingpath.SelectedFiles.Count > 0 && bindingpath.postBindAction == PostBindActions.None)
		{
			bindingpath.postBindAction = PostBindActions.FocusFirstInVertical;
		}
		bindingpath.PathCheckedState = CurrentPath.PathCheckedState;
		if (flb != null)
		{
			flb.pPath = bindingpath;
		}
		// update dummy tab
		UpdateDummyTab(bindingpath.path);
	}

	/// <summary>
	/// Creates the PathData once, then only updates FullPath when the path actually changes, so
	/// re-opening the same folder leaves it untouched.
	/// </summary>
	private void UpdateDummyTab(string newpath)
	{
		if (_dummyTab == null)
		{
			_dummyTab = new PathData(newpath, true, true);
		}
		else if (_dummyTab.FullPath != newpath)
		{
			_dummyTab.FullPath = newpath;
		}
	}

	/// <summary>
	/// Any negative n steps back and every other value, zero included, steps forward. Before the
	/// first OpenPath it just returns the current path, or null.
	/// </summary>
	public string GetPathFromHistory(int n)
	{
		if (_dummyTab != null)
		{
			if (n < 0)
			{
				return _dummyTab.GetPrevious();
			}
			return _dummyTab.GetNext();
		}
		return CurrentPath?.path;
	}

	/// <summary>
	/// Identical to the first variant: the same folder is re-bound with the Refresh action.
	/// </summary>
	public void RefreshPanel()
	{
		if (CurrentPath == null || string.IsNullOrEmpty(CurrentPath.path))
		{
			return;
		}

		var newPath = new SharedPath(CurrentPath.path, false);
		newPath.postBindAction = PostBindActions.Refresh;
		if (flb != null)
		{
			flb.pPath = newPath;
		}
	}

	private void flb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		if (!(Settings.Default.SingleClickOpensFolder && !Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)))
			return;
		var thisLBI = cHelper.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
		if (thisLBI?.Content == null)
		{
			return;
		}

		FileFolderData ffd = thisLBI.Content as FileFolderData;
		if (ffd != null)
		{
			if (ffd.IsFolder)
			{
				OpenItem(thisLBI, e, PostBindActions.None);
			}
			else if (Settings.Default.SingleClickOpensFile)
			{
				OpenItem(thisLBI, e, PostBindActions.None);
			}
		}
		else
		{
			OpenItem(thisLBI, e, PostBindActions.None);
		}
	}

	public void SuspendAllWatchers()
	{
		CurrentFilesListBox?.StopWatcher();
	}

	public void StartAllWatchers()
	{
		CurrentFilesListBox?.RestartWatcher();
	}
	public ICommand DeleteFilesCommand
	{
		get
		{
			if (deleteFilesCommand == null)
			{
				deleteFilesCommand = new RelayCommand((param) => DeleteFilesCommand_Execute(param), (param) => DeleteFilesCommand_CanExecute);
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
		flb?.DeleteFilesCommand.Execute(param);
	}
}
