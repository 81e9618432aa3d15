/*
 * Runs a search results panel around the list box flb. The constructor sets flb up for search
 * results from the search file design. Loaded adds copy, copy-path and cut command bindings and 24
 * colour tag buttons, and Unloaded removes those bindings and the theme subscription. SetPath
 * fills SearchButtonsHolder with buttons that carry a search root in Tag. A button click, or Enter
 * in the search box, passes that Tag and the typed text to flb.SearchStart and then updates the
 * hosting WindowSearch. Enter on the list and double-click open files or pass folders to
 * LocateFileCommand, and resizing keeps the design's first-column MinWidth in step with the grid.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using static Melratra.HelperWindow;

namespace Melratra
{
	/// <summary>
	/// Interaction logic for SearchUserControl
	/// </summary>
	public partial class SearchUserControl : ColumnsUserControlBase, IComponentConnector
	{
		/// <summary>
		/// Set by the first SetPath call whose path is not empty, "\" or %-prefixed, and never
		/// changed after that. Later calls use it to offer that first location again.
		/// </summary>
		private string originalPath = string.Empty;
		/// <summary>
		/// The bindings are kept in fields so that Unloaded removes the same instances that Loaded
		/// added.
		/// </summary>
		CommandBinding copyFilesCommand_binding = null;
		CommandBinding copyPathCommand_binding = null;
		CommandBinding cutFilesCommand_binding = null;
		public SearchUserControl()
		{
			InitializeComponent();

			// InitializePanel reads flb and the FFItemStyle resource, so it must run after
			// InitializeComponent.
			InitializePanel();

		}
		private void ColumnsUserControlSingle_Loaded(object sender, RoutedEventArgs e)
		{
			// Paired with the removal in Unloaded, so a control that has been unloaded stops
			// reacting to theme changes.
			Themer.ThemeChanged += Themer_ThemeChanged;
			SearchStringTxt.Focus();
			SearchStringTxt.SelectAll();

			//initialize file command bindings and add a few specific ones

			// Copy
			RoutedUICommand copyRoutedUICommand = FilesCommands.CopyFilesCommand;
			copyFilesCommand_binding = new CommandBinding(copyRoutedUICommand);
			// All three bindings share RenameCommand_CanExecute, so they are enabled once the
			// control is loaded. The Executed handlers then check for a selection themselves.
			copyFilesCommand_binding.CanExecute += new CanExecuteRoutedEventHandler(RenameCommand_CanExecute);
			copyFilesCommand_binding.Executed += new ExecutedRoutedEventHandler(copyFileCommand_binding_Executed);
			this.CommandBindings.Add(copyFilesCommand_binding);

			RoutedUICommand copyPathRoutedUICommand = FilesCommands.CopyPathCommand;
			copyPathCommand_binding = new CommandBinding(copyPathRoutedUICommand);
			copyPathCommand_binding.CanExecute += new CanExecuteRoutedEventHandler(RenameCommand_CanExecute);
			copyPathCommand_binding.Executed += new ExecutedRoutedEventHandler(copyPathCommand_binding_Executed);
			this.CommandBindings.Add(copyPathCommand_binding);

			// Cut
			RoutedUICommand cutFilesRoutedUICommand = FilesCommands.CutFilesCommand;
			cutFilesCommand_binding = new CommandBinding(cutFilesRoutedUICommand);
			cutFilesCommand_binding.CanExecute += new CanExecuteRoutedEventHandler(RenameCommand_CanExecute);
			cutFilesCommand_binding.Executed += new ExecutedRoutedEventHandler(cutFileCommand_binding_Executed);
			this.CommandBindings.Add(cutFilesCommand_binding);

			CreateTags();
		}

		private void CreateTags()
		{
			var tagEllipsisList = cHelper.CreateTagEllipses(24);

			for (int i = 0; i < tagEllipsisList.Count(); i++)
			{
				// Each tag's Tag is parsed as an Int16 colour, and a Tag that is not such a number
				// makes Int16.Parse throw. The running search is stopped before flb.ListTags is
				// called with that colour.
				tagEllipsisList[i].MouseUp += (a, b) =>
						{
							var elem = (FrameworkElement)a;
							var tagColor = Int16.Parse(elem.Tag.ToString());
							flb.SearchStop();
							flb.ListTags(tagColor);
						};
				TagsPanel.Children.Add(tagEllipsisList[i]);
			}
		}
		/// <summary>
		/// CanExecute keeps its default of false until IsLoaded is true, so the commands stay
		/// disabled before load.
		/// </summary>
		private void RenameCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (!IsLoaded)
			{
				return;
			}
			e.CanExecute = true;
		}
		// Execute custom binding
		private void cutFileCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// With a null flb the lifted comparison null > 0 is false, so nothing runs. With no
			// selection nothing runs either.
			if (flb?.SelectedItems.Count > 0)
		 	{
				// Runs the shell "cut" verb on the selection and hands the result to TwoMessages
				// along with an info message and an error message.
				MyEventAggregator.TwoMessages(JamShellContextMenu.ShellContextMenuCommandRun(flb, "cut"), Melratra.Properties.Resources.MSG_I_ClipboardCut, Melratra.Properties.Resources.MSG_E_ClipboardErrorShell);
			}
		}
		private void copyFileCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (flb?.SelectedItems.Count > 0)
			{
				MyEventAggregator.TwoMessages(JamShellContextMenu.ShellContextMenuCommandRun(flb, "copy"), Melratra.Properties.Resources.MSG_I_ClipboardCopy, Melratra.Properties.Resources.MSG_E_ClipboardErrorShell);
				
			}
		}
		private void copyPathCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (flb?.SelectedItems.Count > 0)
			{
				// Selected items' paths are copied if there are any. Otherwise the current folder
				// path is copied, and if that is null too nothing is copied. Both use the
				// CopyPathFormat setting.
				var paths = cHelper.GetSelectedFilesAsStringCollection(flb);
				ClipboardHelper.ClipboardSetPathsAsTextSafe(paths, Melratra.Properties.Settings.Default.CopyPathFormat);
			}
			else if (CurrentPath != null)
			{
				var paths = new System.Collections.Specialized.StringCollection() { CurrentPath.path };
				ClipboardHelper.ClipboardSetPathsAsTextSafe(paths, Melratra.Properties.Settings.Default.CopyPathFormat);
			}
		}
		private void ColumnsUserControlSingle_Unloaded(object sender, RoutedEventArgs e)
		{
			Themer.ThemeChanged -= Themer_ThemeChanged;

			//remove filebindings
			this.CommandBindings.Remove(copyFilesCommand_binding);
			this.CommandBindings.Remove(copyPathCommand_binding);
			this.CommandBindings.Remove(cutFilesCommand_binding);
		}
		private void Themer_ThemeChanged(object sender, EventArgs e)
		{
			flb.UpdateTheme();
		}

		private void InitializePanel()
		{
			flb.IsSinglePanel = true;
			flb.IsCurrent = true;
			// NaN height lets WPF size the list box from its layout instead of a fixed value.
			flb.Height = double.NaN;
			//otherwise ItemContainerStyle won't be found:
			var ffitemstyle = this.FindResource("FFItemStyle") as Style;
			flb.ItemContainerStyle = ffitemstyle;

			MainSettings.Instance.FileViewDesignSearchPath.UpdateReferences();
			flb.ListBoxFileViewDesignSource = MainSettings.Instance.FileViewDesignSearch.GetClone();
			try
			{
				flb.PanelContains = PanelContentTypes.SearchResults;

				flb.FilesItemsSorter.Sorting = new SortingData()
				{
					By = FilesSorting.None,
					Dir = ListSortDirection.Ascending,
					FTop = false
				};


				CurrentFilesListBox = flb;

				if (flb.ListBoxFileViewDesignSource.TextRenderBlockParent == null)
				{
					var file = System.IO.Path.Combine(ResourcesHelper.FileDesignsDir, "Search.json");
					var errMsg = "There was an issue loading" + Environment.NewLine + file + Environment.NewLine + $"File design is missing Parent element";
					MessageBox.Show(errMsg, "Error");
					this.IsEnabled = false;
					return;
				}
				flb.ListBoxFileViewDesignSource.TextRenderBlockParent.MinWidth = 100;
			}
			catch (Exception ex)
			{
				var file = System.IO.Path.Combine(ResourcesHelper.FileDesignsDir, "Search.json");
				var errMsg = "There was an issue loading" + Environment.NewLine + file + Environment.NewLine;
				// A missing design file is reported in the message. Any other failure goes to
				// telemetry. Either way the control ends up disabled.
				if (!cHelperFiles.FileExists(file))
				{
					errMsg += "File doesn't exist" + Environment.NewLine;
				}
				else
				{
					Telemetry.TrackException(ex);
				}

				// The relocation hint is added only for the standalone release.
				if (MainSettings.Instance.ProgramRelease == ProgramReleases.StandAlone)
				{
					errMsg += "Did you move the program folder? If yes, close Melratra from System Tray, and reopen program from the new location. Otherwise, redownload program and extract in a new location, or consider using MSI installer instead of portable version";
				}
				MessageBox.Show(errMsg);
				this.IsEnabled = false;
			}
		}

		private void flb_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Enter with several items selected opens them all. More than 10 asks first: 11
				// items shows the Yes/No dialog and 10 opens directly. A false dialog result
				// cancels.
				if (flb.SelectedItems.Count > 1)
				{
					if (flb.SelectedItems.Count > 10)
					{
						var questionMessage = new SimpleMessageBox(String.Format("Are you sure you want to open {0} files?", flb.SelectedItems.Count), MessageBoxButton.YesNo);
						questionMessage.Owner = Window.GetWindow(this);
						if (questionMessage.ShowDialog() == false)
							return;
					}
					try
					{
						cHelperFiles.TryOpenMultipleFilesFromFLB(flb);
					}
					catch (Exception ex)
					{
						// Failures are logged and not rethrown, so a bad file does not break the
						// key handler.
						Serilog.Log.Error(ex, "TryOpenMultipleFiles Error: ");
					}
				}
				else
				{
					// With one item or none selected, the focused item is used rather than the
					// selection.
					var item = cHelper.GetFocusedLBI(flb);
					if (item != null)
					{
						var file = item.Content as FileFolderDataBase;

						if (file != null)
						{
							// search view has no concept of location, so don't locate folders in main window, but instead
							// navigate to the folder first
							if (file.IsFolder)
							{
								WindowCommands.LocateFileCommand?.Execute(file.FullPath, null);
							}
							else
							{
								FileOperationsHelper.OpenFileOrReturnFolder(file, item);
							}
						}
					}
				}
			}
		}
		internal void SetPath(string path)
		{
			// Buttons are rebuilt from scratch on each call, so earlier search roots do not pile
			// up.
			SearchButtonsHolder.Children.Clear();
			// Empty, "\" or %-prefixed paths get one button per DriveData in DrivesCollection and
			// leave originalPath unchanged. Other drive entries are skipped.
			if (string.IsNullOrEmpty(path) || path == @"\" || path.StartsWith("%"))
			{
				foreach (var drive in DrivesManager.Instance.DrivesCollection)
				{
					var pathContainerVM = drive as DriveData;
					if (pathContainerVM != null)
					{
						var p = pathContainerVM.DrivePath;
						var button = new Button();
						button.Margin = new Thickness(4, 0, 0, 0);
						button.Content = p;
						button.Tag = p;
						SearchButtonsHolder.Children.Add(button);
					}
				}
				return;
			}

			// The visible text is trimmed to fit 160 while Tag and ToolTip keep the full path,
			// because searches read Tag.
			var trimmedTuple = FileRendererHelper.TrimToFit2(path, 160, true);

			var b = new Button();
			b.Margin = new Thickness(4, 0, 0, 0);
			b.Content = trimmedTuple.Item1 + trimmedTuple.Item2;
			b.ToolTip = path;
			b.Tag = path;
			SearchButtonsHolder.Children.Add(b);

			// if multiple search, then list original path too
			if (path != originalPath && originalPath != string.Empty && originalPath != @"\")
			{
				var trimmedTuple2 = FileRendererHelper.TrimToFit2(originalPath, 160, true);
				var b2 = new Button();
				b2.Margin = new Thickness(4, 0, 0, 0);
				b2.Content = trimmedTuple2.Item1 + trimmedTuple2.Item2;
				b2.ToolTip = originalPath;
				b2.Tag = originalPath;
				SearchButtonsHolder.Children.Add(b2);
			}

			string dir = Alphaleonis.Win32.Filesystem.Path.GetPathRoot(path);

			//also allow a search in roots of the path
			if (!string.IsNullOrEmpty(dir) && !dir.ToLower().Equals(path.ToLower()))
			{
				var b3 = new Button();
				b3.Margin = new Thickness(4, 0, 0, 0);
				b3.Content = dir;
				b3.Tag = dir;
				SearchButtonsHolder.Children.Add(b3);
			}

			if (originalPath == string.Empty)
			{
				originalPath = path;
			}
		}

		private void SearchStopButton_Click(object sender, RoutedEventArgs e)
		{
			// stop search:
			flb.SearchStop();
		}

		private void SearchButton_Click(object sender, RoutedEventArgs e)
		{

		}
		private void ButtonListClick(object sender, RoutedEventArgs e)
		{

			// start search:
			flb.SearchStart(((FrameworkElement)e.OriginalSource).Tag.ToString(), SearchStringTxt.Text);
			UpdateButtonOverlay();
		}

		private void UpdateButtonOverlay()
		{
			// change the search counter in the taskbar and update the search title
			var win = Window.GetWindow(this);
			// Hosts other than WindowSearch get no title or taskbar update.
			if (win is WindowSearch)
            {
				var w = (WindowSearch)win;
				w.UpdateTaskbarOverlay(SearchStringTxt.Text);
				//change the window title. keep the prefix
				w.Title = Melratra.Properties.Resources.Search +": "+ SearchStringTxt.Text;
			}
		}

		private void Main_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			JamShellContextMenu.Static_OpenContextMenu(e.OriginalSource);
		}
		private void SearchStringExe_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
					// Enter searches in the first button's path: the path passed to SetPath, or
					// the first drive when the drives were listed. Without buttons, Enter does
					// nothing.
					if (SearchButtonsHolder.Children.Count > 0 && ((FrameworkElement)SearchButtonsHolder.Children[0]).Tag != null)
					{
						flb.SearchStart(((FrameworkElement)SearchButtonsHolder.Children[0]).Tag.ToString(), SearchStringTxt.Text);
						UpdateButtonOverlay();
					}
			}
			else if (e.Key == Key.Escape)
			{
				// Escape only reselects the text and does not clear it or stop a search.
				SearchStringTxt.SelectAll();
			}
		}

		private void SortColumnResizer_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			var grid = cHelper.FindAncestor<Grid>(sender as System.Windows.Controls.Primitives.Thumb);
			if (flb.ListBoxFileViewDesignSource.TextRenderBlockParent == null)
			{
				// The grid file view has no parent render block to resize, so dragging is ignored
				// there. Other views create one starting at MinWidth 100.
				if (flb.ListBoxFileViewDesignSource.FileViewType == FileViewTypes.Grid)
				{
					//if it's grid columns view, don't do anything
					return;
				}
				flb.ListBoxFileViewDesignSource.TextRenderBlockParent = new RenderParams() { MinWidth = 100 };
			}
			// The new MinWidth is taken from grid column 0 and then a GetClone result is assigned
			// back to ListBoxFileViewDesignSource, as Flb_SizeChanged also does.
			flb.ListBoxFileViewDesignSource.TextRenderBlockParent.MinWidth = grid.ColumnDefinitions[0].ActualWidth;
			flb.ListBoxFileViewDesignSource = flb.ListBoxFileViewDesignSource.GetClone();
		}

		private void Flb_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				// Skips height-only changes and the first layout, where the previous width is 0
				// and the ratio below would have no earlier size to compare against.
				if (e.PreviousSize.Width == e.NewSize.Width || e.PreviousSize.Width == 0)
				{
					return;
				}
				if (flb != null &&
					flb.ListBoxFileViewDesignSource != null &&
					flb.ListBoxFileViewDesignSource.TextRenderBlockParent != null)
				{
					var renderGrid = cHelper.FindVisualChildren<Grid>(
							(DependencyObject)sender
			 				).FirstOrDefault();

					if (renderGrid?.ColumnDefinitions?.Count > 0)
					{
						// Width change is split by the current column ratio. For example, with
						// columns 300 and 200 column 0 has a 0.6 share, so widening by 100 grows column 0
						// by 60 to 360.
						double pan1pan2Ratio = renderGrid.ColumnDefinitions[0].ActualWidth / (renderGrid.ColumnDefinitions[0].ActualWidth + renderGrid.ColumnDefinitions[1].ActualWidth);
						renderGrid.ColumnDefinitions[0].Width =
							new GridLength(
								renderGrid.ColumnDefinitions[0].ActualWidth + ((e.NewSize.Width - e.PreviousSize.Width) * pan1pan2Ratio),
								GridUnitType.Pixel
							);

						//data context change
						flb.ListBoxFileViewDesignSource.TextRenderBlockParent.MinWidth = renderGrid.ColumnDefinitions[0].ActualWidth;
						flb.ListBoxFileViewDesignSource = flb.ListBoxFileViewDesignSource.GetClone();

					}
				}
			}
			catch { }//file rename while extracting is in progress gives exception
		}
		internal override void Flb_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The sender is used here rather than the flb field, and ResetDrag runs before any
			// other check.
			var flb = sender as FilesListBox;
			
			flb.ResetDrag();

			// With Ctrl or Shift held, the second click is swallowed, so multi-selection works and
			// nothing opens.
			if ((Keyboard.Modifiers).HasFlag(System.Windows.Input.ModifierKeys.Control)
				|| (Keyboard.Modifiers).HasFlag(System.Windows.Input.ModifierKeys.Shift))
			{
				//If ctrl pressed, use windows multi select and ignore second click
				e.Handled = true;
				return;
			}

			var item = ItemsControl.ContainerFromElement(flb, e.OriginalSource as DependencyObject) as System.Windows.Controls.ListBoxItem;

			if (item != null)
			{
				// When the content gives no path directly, a FileFolderData item is opened. A
				// non-blank folder string returned by OpenFileOrReturnFolder becomes the path to
				// locate.
				SharedPath filePath = FileOperationsHelper.GetPathFromItemContentIfNotFile(item.Content);

				if(filePath == null)
                {
					//is File or folder then launch
					var fileFile = item.Content as FileFolderData;
					if (fileFile != null)
                    {
						var openFolder = FileOperationsHelper.OpenFileOrReturnFolder(fileFile, item);
						if (!string.IsNullOrWhiteSpace(openFolder))
                        {
							filePath = new SharedPath(openFolder, false);
						}
						item.Focus();
					}
				}

				//in search view we have to jump to a location
				if (filePath != null)
                {
					// Search results have no current folder, so any path found is shown through
					// LocateFileCommand. Otherwise the event is marked handled.
					WindowCommands.LocateFileCommand?.Execute(filePath.path, null);
				}
				else
				{
					if (e != null)
					{
						e.Handled = true;
					}
				}
			}
		}
	}
}
