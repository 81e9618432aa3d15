/*
 * A WPF base control for column-style file browsing that keeps the current folder, selected item,
 * active list box, bound drive and busy/sleep flags as dependency properties. Double-clicks, open
 * commands and list box selections end either in setting CurrentPath or in setting SelectedFile. A
 * CurrentPath change saves scroll and selection state onto the old path and, when enabled, checks
 * on a worker thread that the new folder exists. It then calls the overridable OpenPath and moves
 * the drive listener count and the ColumnsDrive binding to the new drive. A SelectedFile change is
 * handed to the preview window manager, and derived classes supply OpenPath and ResizeAll, whose
 * base versions do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Alphaleonis.Win32.Filesystem;
using Serilog;

namespace Melratra
{
  public class ColumnsUserControlBase : UserControl
  {
    /// <summary>
    /// Every change runs OnPathChanged, which does the existence check, opening and drive handoff
    /// described there.
    /// </summary>
    public static readonly DependencyProperty CurrentPathProperty = DependencyProperty.Register("CurrentPath", typeof (SharedPath), typeof (ColumnsUserControlBase), new PropertyMetadata(OnPathChanged));
    public static readonly DependencyProperty ColumnsDriveProperty = DependencyProperty.Register("ColumnsDrive", typeof (DriveData), typeof (ColumnsUserControlBase), new PropertyMetadata((PropertyChangedCallback) null));
    public static readonly DependencyProperty SelectedFileProperty = DependencyProperty.Register("SelectedFile", typeof (FileFolderDataBase), typeof (ColumnsUserControlBase), new PropertyMetadata(OnMyDataChanged));
    public static readonly DependencyProperty CurrentFilesListBoxProperty = DependencyProperty.Register("CurrentFilesListBox", typeof (FilesListBox), typeof (ColumnsUserControlBase), new PropertyMetadata(OnCurrentFilesListBoxChanged));
    /// <summary>
    /// Defaults to true, so a control reads as busy until its first path change finishes.
    /// </summary>
    public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof (bool), typeof (ColumnsUserControlBase), new PropertyMetadata((object) true));
    public static readonly DependencyProperty ColumnPathModeProperty = DependencyProperty.Register("ColumnPathMode", typeof (bool), typeof (ColumnsUserControlBase), new PropertyMetadata(OnColumnPathModeChanged));
    public static readonly DependencyProperty IsDiskSleepingProperty = DependencyProperty.Register("IsDiskSleeping", typeof (bool), typeof (ColumnsUserControlBase), new PropertyMetadata((object) false));
    /// <summary>
    /// Stamped at the end of both OpenItem overloads, except on the early returns for recycled
    /// items and missing FitemMod folders.
    /// </summary>
    protected DateTime LastFolderClickTime = DateTime.Now;
    protected int LastFolderClickPane = -1;

    /// <summary>
    /// Recycled folders are refused with an error, and recycled files are opened without
    /// navigation. For other items a folder path comes from GetPathFromItemContentIfNotFile, or a
    /// file is opened and any non-blank path the helper returns is navigated to. When nothing is
    /// navigated to and a mouse event was given, the event is marked handled.
    /// </summary>
    protected void OpenItem(ListBoxItem lbi, MouseButtonEventArgs e, PostBindActions postBindAction = PostBindActions.None)
    {
      object item = lbi.Content;
      if (item is RecycledItemData)
      {
        RecycledItemData recycledItemData = (RecycledItemData) item;
        if (recycledItemData.IsFolder)
        {
          MyEventAggregator.LogError2(Properties.Resources.MSG_E_RecycledItemCannotBeOpened, "");
          return;
        }
        else
        {
          // The helper's return value is ignored here, so a recycled item never changes
          // CurrentPath.
          FileOperationsHelper.OpenFileOrReturnFolder(recycledItemData, lbi);
          return;
        }
      }
      else
      {
        SharedPath sharedPath = FileOperationsHelper.GetPathFromItemContentIfNotFile(item);
        if (sharedPath == null)
        {
          FileFolderDataBase data = item as FileFolderDataBase;
          // Recycled-type items that are not RecycledItemData are neither opened nor navigated to.
          if (data != null && data.ItemType != FItemTypes.Recycled)
          {
            string filePath = FileOperationsHelper.OpenFileOrReturnFolder(data, lbi);
            if (!string.IsNullOrWhiteSpace(filePath))
              sharedPath = new SharedPath(filePath, false);
            lbi.Focus();
          }
        }
        if (sharedPath != null)
        {
          // A FitemMod whose folder no longer exists is reported instead of navigated to, and the
          // click time is not updated.
          if (item is FitemMod && !cHelperFiles.DirectoryExists(((FitemMod) item).FullPath))
          {
            MyEventAggregator.LogError2(Properties.Resources.MSG_E_ItemDoesNotExist, ((FitemMod) item).FullPath);
            return;
          }
          sharedPath.postBindAction = postBindAction;
          // With SelectFirst or FocusFirst requested, focus is left to that action instead of the
          // clicked container.
          if (postBindAction == PostBindActions.None)
            lbi.Focus();
          CurrentPath = sharedPath;
        }
        else if (e != null)
        {
          // Marks the double-click handled when an item produced no navigation target.
          e.Handled = true;
        }
      }
      LastFolderClickTime = DateTime.Now;
    }

    /// <summary>
    /// Unlike the ListBoxItem overload, this one neither checks that the folder exists nor moves
    /// focus.
    /// </summary>
    protected void OpenItem(FileFolderData FFD, PostBindActions postBindAction = PostBindActions.None)
    {
      SharedPath sharedPath = new SharedPath(FFD.FullPath, false);
      if (sharedPath != null)
      {
        sharedPath.postBindAction = postBindAction;
        CurrentPath = sharedPath;
      }
      LastFolderClickTime = DateTime.Now;
    }

    /// <summary>
    /// With more than one item selected in Extended mode, all are opened together and any failure
    /// is only logged. Otherwise the focused container is preferred, and SelectedItem is the
    /// fallback when nothing is focused. With Ctrl held, a folder or drive is shown in Explorer,
    /// and only if that fails does the browser navigate in place.
    /// </summary>
    protected void OpenFilesOrNavigateToFolder(FilesListBoxBase flbb)
    {
      if (flbb.SelectionMode == SelectionMode.Extended && flbb.SelectedItems.Count > 1)
      {
        try
        {
          cHelperFiles.TryOpenMultipleFilesFromFLB(flbb);
        }
        catch (Exception ex)
        {
          Log.Error(ex, "TryOpenMultipleFiles Error: ");
        }
      }
      else
      {
        ListBoxItem lbi = cHelper.GetFocusedLBI(flbb);
        if (lbi != null)
        {
          if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
          {
            FileFolderData content = lbi.Content as FileFolderData;
            if (content != null && content.IsFolder && cHelperFiles.TryOpenInExplorer(content.FullPath))
              return;
          }
          // The container path asks for SelectFirst after binding, while the SelectedItem
          // fallbacks below ask for FocusFirst.
          OpenItem(lbi, (MouseButtonEventArgs) null, PostBindActions.SelectFirst);
        }
        else
        {
          if (flbb.SelectedItem == null)
            return;
          if (flbb.SelectedItem is FileFolderData)
          {
            FileFolderData selectedItem = flbb.SelectedItem as FileFolderData;
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && selectedItem.IsFolder && cHelperFiles.TryOpenInExplorer(selectedItem.FullPath))
              return;
            OpenItem(selectedItem, PostBindActions.FocusFirst);
          }
          else
          {
            // Selected items that are neither FileFolderData nor DriveData are ignored.
            if (!(flbb.SelectedItem is DriveData))
              return;
            DriveData selectedItem = flbb.SelectedItem as DriveData;
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && cHelperFiles.TryOpenInExplorer(selectedItem.DrivePath))
              return;
            SharedPath drivePath = new SharedPath(selectedItem.DrivePath, false);
            if (drivePath != null)
            {
              drivePath.postBindAction = PostBindActions.FocusFirst;
              CurrentPath = drivePath;
            }
          }
        }
      }
    }

    /// <summary>
    /// Any modifier key swallows the double-click. A double-click on an item opens it, and one on
    /// bare ScrollViewer space can go up a level when the setting allows it.
    /// </summary>
    internal virtual void Flb_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      FilesListBox filesListBox = sender as FilesListBox;
      // Clears any drag state the first click of the double-click may have started.
      filesListBox.ResetDrag();
      if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.None)
      {
        e.Handled = true;
      }
      else
      {
        ListBoxItem lbi = ItemsControl.ContainerFromElement((ItemsControl) filesListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
        if (lbi != null)
        {
          OpenItem(lbi, e, PostBindActions.FocusFirst);
        }
        else
        {
          // The type test is exact, so a click whose OriginalSource is a ScrollViewer subclass
          // does not go up a level.
          if (!(e.OriginalSource.GetType() == typeof (ScrollViewer)) || CurrentPath == null || !Properties.Settings.Default.UseDoubleClickToOpenParent)
            return;
          string parent = cHelperFiles.GetParent(CurrentPath.path);
          // When GetParent returns the path unchanged, the code treats it as top level and goes to
          // the "\\" pseudo-root instead, unless already there.
          if (parent != CurrentPath.path)
            CurrentPath = new SharedPath(parent, CurrentPath.path);
          else if (parent != "\\")
            CurrentPath = new SharedPath("\\", CurrentPath.path);
          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// Reduces a selection change to one item exposed as SelectedFile. With null args or no added
    /// items, the last selected item is used. With an empty selection, an item is built from the
    /// list box's pPath: "\\" and "%RecycleBin%" become pseudo-folders, an existing file path
    /// leaves SelectedFile unchanged, and anything else becomes a folder item. Drives, computers
    /// and phones are wrapped as FileFolderData from their paths.
    /// </summary>
    protected void Flb_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      FilesListBox flb = sender as FilesListBox;
      try
      {
        object addedItem;
        if (e == null || e.AddedItems.Count == 0)
        {
          if (flb.SelectedItems.Count > 0)
          {
            addedItem = flb.SelectedItems[flb.SelectedItems.Count - 1];
          }
          else
          {
            SharedPath sPath = flb.pPath;
            if (sPath == null || sPath.path == null)
              return;
            if (sPath.path == "\\")
            {
              SelectedFile = new FileFolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo("\\\\.\\"));
              return;
            }
            if (sPath.path == "%RecycleBin%")
            {
              SelectedFile = new FileFolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo("%RecycleBin%"));
              return;
            }
            if (cHelperFiles.FileExists(sPath.path))
              return;
            // For example "C:\\a:b" has two colons and is reported. The item is still constructed,
            // and exceptions from that construction land in the handlers below.
            if (sPath.path.Count(c => c == ':') > 1)
              MyEventAggregator.LogError2("Windows doesn't support ':' in names", "");
            else if (sPath.path.Count(c => c == '|') > 1)
              MyEventAggregator.LogError2("Windows doesn't support '|' in names", "");
            addedItem = (object) new FileFolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo(sPath.path));
          }
        }
        else
        {
          // Only the first added item is used, even when several were added at once.
          addedItem = e.AddedItems[0];
        }
        if (addedItem == null)
          return;
        if (addedItem is DriveData)
        {
          SelectedFile = new FileFolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo(((DriveData) addedItem).DrivePath));
        }
        else
        {
          if (addedItem is ComputerData)
          {
            SelectedFile = new FileFolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo(((ComputerData) addedItem).NetworkPath));
            return;
          }
          if (addedItem is PhoneData)
          {
            SelectedFile = new FileFolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo(((PhoneData) addedItem).FullPath));
            return;
          }
          if (addedItem is FileFolderDataBase)
            SelectedFile = (FileFolderDataBase) addedItem;
          else
            SelectedFile = (FileFolderDataBase) null;
        }
      }
      catch (NotSupportedException ex)
      {
        Telemetry.TrackException((Exception) ex);
        MyEventAggregator.LogException((Exception) ex);
      }
      catch (ArgumentException ex)
      {
        // ArgumentException is logged but, unlike the other two cases, not sent to telemetry.
        MyEventAggregator.LogException((Exception) ex);
      }
      catch (Exception ex)
      {
        Telemetry.TrackException(ex);
        MyEventAggregator.LogException(ex);
      }
    }

    internal SharedPath CurrentPath
    {
      get
      {
        return (SharedPath) this.GetValue(CurrentPathProperty);
      }
      set
      {
        this.SetValue(CurrentPathProperty, (object) value);
      }
    }

    /// <summary>
    /// Runs on the UI thread and awaits the existence check. Because CurrentPath can change again
    /// during that await, later steps compare CurrentPath's path with cashedPath and stop if they
    /// differ. A null new value only clears SelectedFile.
    /// </summary>
    private static async void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
      ColumnsUserControlBase columnsUserControlBase = (ColumnsUserControlBase) o;
      SharedPath sharedPath = args.NewValue as SharedPath;
      if (sharedPath == null)
      {
        columnsUserControlBase.SelectedFile = (FileFolderDataBase) null;
      }
      else
      {
        if (args.OldValue != null)
        {
          SharedPath oldValue = args.OldValue as SharedPath;
          if (oldValue != null)
          {
            // State is saved onto the outgoing SharedPath before switching. Both savers do nothing
            // unless the current list box reports IsCurrent.
            columnsUserControlBase.SaveScrollPosition(oldValue);
            columnsUserControlBase.SaveTabSelection(oldValue);
          }
        }
        // True only on the first path this control receives, and passed to OpenPath as its
        // resizeFast argument.
        bool firstPathLoad = args.OldValue == null;
        string str = (string) null;
        DriveData driveData = (DriveData) null;
        if (args.NewValue is SharedPath && ((SharedPath) args.NewValue).path != null)
        {
          str = ((SharedPath) args.NewValue).path;
          DriveDataBase dataBaseFromPath = DrivesManager.Instance.GetDriveDataBaseFromPath(str);
          if (dataBaseFromPath is DriveData)
          {
            driveData = dataBaseFromPath as DriveData;
            // Refreshes the drive's sleep state so the IsDiskSleeping flag is current before the
            // possibly slow check.
            driveData.UpdateDiskStateIfSleeping();
            columnsUserControlBase.IsDiskSleeping = driveData.DiskState == DiskStates.Sleeping;
          }
        }
        PathCheckedStates pathCheckedState = PathCheckedStates.Unknown;
        columnsUserControlBase.IsBusy = true;
        string cashedPath = sharedPath.path;
        // The pseudo-root, WSL paths, computer names and the recycle bin skip the existence check
        // and are marked Special.
        if (cashedPath != null && (cashedPath == "\\" || cHelperFiles.IsWSL(cashedPath) || cHelperFiles.IsComputerName(cashedPath) || cashedPath == "%RecycleBin%"))
          pathCheckedState = PathCheckedStates.Special;
        else if (Properties.Settings.Default.CheckIfFolderExistsBeforeOpeningAsync && cashedPath != null && Environment.OSVersion.Version.Major == 10)
        {
          Stopwatch w = new Stopwatch();
          try
          {
            w.Start();
            bool wasDiskSleeping = driveData != null && driveData.DiskState == DiskStates.Sleeping;
            columnsUserControlBase.IsDiskSleeping = wasDiskSleeping;
            // DirectoryExists runs on the thread pool so a slow network share or a sleeping disk
            // does not block the UI. The state is written inside the lambda and read after the
            // await.
            await Task.Run((Action) (() =>
            {
              bool b = cHelperFiles.DirectoryExists(cashedPath);
              if (b)
                pathCheckedState = PathCheckedStates.Exists;
              else
                pathCheckedState = PathCheckedStates.Notexist;
            }));
            // Waits over 2000 ms are explained in whole seconds, for example 4700 ms reports 4. A
            // disk that was sleeping takes precedence over a network cause.
            if (w.ElapsedMilliseconds > 2000L)
            {
              if (wasDiskSleeping)
                MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_DelayReason_DiskSleeping, (w.ElapsedMilliseconds / 1000L).ToString());
              else if (cHelperFiles.IsNetworkPath(cashedPath) || driveData?.DI?.DriveType == System.IO.DriveType.Network || (driveData?.IsNetworkPath ?? false))
                MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_DelayReason_NetworkUnavailable, (w.ElapsedMilliseconds / 1000L).ToString());
            }
          }
          catch (UnauthorizedAccessException)
          {
          }
          catch (System.IO.PathTooLongException)
          {
          }
          catch (Exception ex)
          {
            // Access-denied and too-long-path errors above are swallowed and fall through to open
            // the path with whatever state the check left. Any other failure is reported only if
            // this path is still current, and the method returns without opening.
            if (columnsUserControlBase.CurrentPath?.path == cashedPath)
            {
              if (ex is System.IO.FileNotFoundException)
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_FolderDoesNotExist, cashedPath);
              else
                MyEventAggregator.LogException(ex);
              columnsUserControlBase.IsBusy = false;
            }
            return;
          }
        }
        // Cleared before the staleness check, so a superseded change also clears the flag.
        columnsUserControlBase.IsBusy = false;
        if (columnsUserControlBase.CurrentPath?.path != cashedPath)
          return;
        // Records the check result on the SharedPath before OpenPath runs.
        sharedPath.PathCheckedState = pathCheckedState;
        try
        {
          columnsUserControlBase.OpenPath(firstPathLoad);
        }
        catch (Exception ex)
        {
          if (!string.IsNullOrWhiteSpace(cashedPath))
            Log.Error(ex, "Trying to open " + cashedPath);
        }
        if (string.IsNullOrEmpty(cashedPath))
        {
          columnsUserControlBase.SelectedFile = (FileFolderDataBase) null;
        }
        else
        {
          try
          {
            // The old path, or "" on first load. It decides below whether the drive listener must
            // move.
            string str1 = args.OldValue == null ? "" : (args.OldValue as SharedPath).path;
            if (driveData != null)
            {
              driveData.UpdateDiskStateIfSleeping();
              columnsUserControlBase.IsDiskSleeping = driveData?.DiskState == DiskStates.Sleeping;
            }
            // A blank path clears the drive, and a first load attaches the new one. UNC paths: the
            // pseudo-root maps to "", WSL-to-WSL does nothing, and a WSL side is passed as "".
            // Other UNC pairs move only when the Uri hosts differ. Local paths move only when the
            // first characters differ ignoring case, so "C:\\a" to "c:\\b" keeps the drive and
            // "C:\\a" to "D:\\b" moves it.
            if (string.IsNullOrWhiteSpace(str))
              columnsUserControlBase.ClearDriveInfo();
            else if (str1 == "")
              columnsUserControlBase.DriveChanged(str1, str);
            else if (str1.StartsWith("\\\\") || str.StartsWith("\\\\"))
            {
              if (str1 == "\\")
                columnsUserControlBase.DriveChanged("", str);
              else if (str == "\\")
              {
                columnsUserControlBase.DriveChanged(str1, "");
              }
              else
              {
                if (cHelperFiles.IsWSL(str1) && cHelperFiles.IsWSL(str))
                  return;
                if (cHelperFiles.IsWSL(str1))
                  columnsUserControlBase.DriveChanged(cHelperFiles.IsWSL(str1) ? "" : str1, cHelperFiles.IsWSL(str) ? "" : str);
                else if (cHelperFiles.IsWSL(str))
                {
                  columnsUserControlBase.DriveChanged(cHelperFiles.IsWSL(str1) ? "" : str1, cHelperFiles.IsWSL(str) ? "" : str);
                }
                else
                {
                  // Uri parses "\\\\srv1\\a" with Host "srv1", so a move from "\\\\srv1\\a" to
                  // "\\\\srv1\\b" keeps the same drive.
                  Uri uri1 = new Uri(str1);
                  Uri uri2 = new Uri(str);
                  if (!(uri1.Host != uri2.Host))
                    return;
                  columnsUserControlBase.DriveChanged(str1, str);
                }
              }
            }
            else
            {
              if (str1.Substring(0, 1).Equals(str.ToString().Substring(0, 1), StringComparison.OrdinalIgnoreCase))
                return;
              columnsUserControlBase.DriveChanged(str1, str);
            }
          }
          catch
          {
            // Any failure in the comparison, such as an unparsable Uri, detaches the drive
            // display.
            columnsUserControlBase.ClearDriveInfo();
          }
        }
      }
    }

    /// <summary>
    /// Hook for derived controls, called after each path check. resizeFast is true only for the
    /// first path.
    /// </summary>
    public virtual void OpenPath(bool resizeFast)
    {
    }

    /// <summary>
    /// Removes the one-way binding set by DriveChanged, and ClearBinding also clears the local
    /// value, so ColumnsDrive falls back to null.
    /// </summary>
    public void ClearDriveInfo()
    {
      BindingOperations.ClearBinding((DependencyObject) this, ColumnsUserControlBase.ColumnsDriveProperty);
    }

    /// <summary>
    /// Moves this browser's listener count from the old drive to the new one. The new count is
    /// raised even if binding fails, and only DriveData is bound, other DriveDataBase kinds
    /// clearing the display. Each increment is paired with a decrement here or in
    /// DetachBrowserFromDrive.
    /// </summary>
    public void DriveChanged(string olddrive, string newdrive)
    {
      if (!string.IsNullOrEmpty(olddrive))
      {
        DriveDataBase dataBaseFromPath = DrivesManager.Instance.GetDriveDataBaseFromPath(olddrive);
        if (dataBaseFromPath != null)
        {
          --dataBaseFromPath.BrowsersListening;
          ClearDriveInfo();
        }
      }
      if (string.IsNullOrEmpty(newdrive))
        return;
      DriveDataBase dataBaseFromPath1 = DrivesManager.Instance.GetDriveDataBaseFromPath(newdrive);
      if (dataBaseFromPath1 != null)
      {
        ++dataBaseFromPath1.BrowsersListening;
        try
        {
          DriveData dataBase = dataBaseFromPath1 as DriveData;
          if (dataBase != null)
          {
            Binding binding = new Binding()
            {
              Source = (object) dataBase,
              Mode = BindingMode.OneWay
            };
            this.SetBinding(ColumnsUserControlBase.ColumnsDriveProperty, (BindingBase) binding);
          }
          else
            ClearDriveInfo();
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Drops the listener count taken for the current path, but unlike DriveChanged it leaves the
    /// ColumnsDrive binding in place.
    /// </summary>
    internal void DetachBrowserFromDrive()
    {
      if (CurrentPath?.path == null)
        return;
      DriveDataBase dataBaseFromPath = DrivesManager.Instance.GetDriveDataBaseFromPath(CurrentPath?.path);
      if (dataBaseFromPath == null)
        return;
      --dataBaseFromPath.BrowsersListening;
    }

    public DriveData ColumnsDrive
    {
      get
      {
        return (DriveData) this.GetValue(ColumnsUserControlBase.ColumnsDriveProperty);
      }
      set
      {
        this.SetValue(ColumnsUserControlBase.ColumnsDriveProperty, (object) value);
      }
    }

    public FileFolderDataBase SelectedFile
    {
      get
      {
        return (FileFolderDataBase) this.GetValue(ColumnsUserControlBase.SelectedFileProperty);
      }
      set
      {
        this.SetValue(ColumnsUserControlBase.SelectedFileProperty, (object) value);
      }
    }

    /// <summary>
    /// A null selection is ignored, so clearing SelectedFile leaves the preview as it was.
    /// </summary>
    private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      FileFolderDataBase newValue = args.NewValue as FileFolderDataBase;
      if (newValue == null)
        return;
      PreviewWindowManager.Instance.PreviewShowIfAlredyOpen(newValue, obj);
    }

    public FilesListBox CurrentFilesListBox
    {
      get
      {
        return (FilesListBox) this.GetValue(ColumnsUserControlBase.CurrentFilesListBoxProperty);
      }
      set
      {
        this.SetValue(ColumnsUserControlBase.CurrentFilesListBoxProperty, (object) value);
      }
    }

    /// <summary>
    /// When a list box that reports IsCurrent and has a selection becomes current, the selection
    /// logic is rerun with null args, which picks the last selected item. SelectedItem then
    /// overrides it when it is a FileFolderDataBase, so with several items selected the
    /// first-selected one wins.
    /// </summary>
    private static void OnCurrentFilesListBoxChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
      ColumnsUserControlBase self = (ColumnsUserControlBase) o;
      FilesListBox newValue = args.NewValue as FilesListBox;
      if (!(newValue?.IsCurrent == true) || newValue.SelectedItem == null)
        return;
      self.Flb_SelectionChanged((object) newValue, (SelectionChangedEventArgs) null);
      FileFolderDataBase selectedItem = newValue.SelectedItem as FileFolderDataBase;
      if (selectedItem == null)
        return;
      self.SelectedFile = selectedItem;
    }

    /// <summary>
    /// F7 toggles expanded names only while custom shortcuts are off. It acts on key up, after the
    /// base handler.
    /// </summary>
    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);
      if (e.Key != Key.F7 || Properties.Settings.Default.UseCustomShortcuts)
        return;
      CurrentFilesListBox?.ToggleExpandNames();
    }

    internal void SaveScrollPosition(SharedPath sharedPath)
    {
      if (sharedPath == null || CurrentFilesListBox == null || CurrentFilesListBox.IsCurrent == false)
        return;
      // Stored on the path being left so the position can be restored when that path is shown
      // again.
      double percentage = CurrentFilesListBox.GetScrollPercentage();
      sharedPath.ScrollPercentage = percentage;
    }

    /// <summary>
    /// Replaces the path's saved selection with the full paths of the selected FileFolderDataBase
    /// items. Other item kinds are skipped, and an empty selection stores an empty list.
    /// </summary>
    internal void SaveTabSelection(SharedPath sharedPath)
    {
      if (sharedPath == null || CurrentFilesListBox == null || CurrentFilesListBox.IsCurrent == false)
        return;
      List<string> stringList = new List<string>();
      IList selectedItems = CurrentFilesListBox.SelectedItems;
      foreach (object item in (IEnumerable) selectedItems)
      {
        if (item is FileFolderDataBase)
          stringList.Add((item as FileFolderDataBase).FullPath);
      }
      sharedPath.SelectedFiles = (List<string>) stringList;
    }

    public bool IsBusy
    {
      get
      {
        return (bool) this.GetValue(ColumnsUserControlBase.IsBusyProperty);
      }
      set
      {
        this.SetValue(ColumnsUserControlBase.IsBusyProperty, (object) value);
      }
    }

    /// <summary>
    /// Any change of the mode, either way, triggers a full normal-speed ResizeAll.
    /// </summary>
    private static void OnColumnPathModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
      ColumnsUserControlBase self = (ColumnsUserControlBase) o;
      bool newValue = (bool) args.NewValue;
      self.ResizeAll(false);
    }

    /// <summary>
    /// Hook for derived controls. The base version does nothing.
    /// </summary>
    internal virtual void ResizeAll(bool resizeFast = false)
    {
    }

    public bool ColumnPathMode
    {
      get
      {
        return (bool) this.GetValue(ColumnsUserControlBase.ColumnPathModeProperty);
      }
      set
      {
        this.SetValue(ColumnsUserControlBase.ColumnPathModeProperty, (object) value);
      }
    }

    /// <summary>
    /// Set by OnPathChanged from the drive's DiskState before and after the existence check.
    /// </summary>
    public bool IsDiskSleeping
    {
      get
      {
        return (bool) this.GetValue(ColumnsUserControlBase.IsDiskSleepingProperty);
      }
      set
      {
        this.SetValue(ColumnsUserControlBase.IsDiskSleepingProperty, (object) value);
      }
    }
  }
}
