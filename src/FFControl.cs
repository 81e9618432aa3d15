using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FileSystemInfo = Alphaleonis.Win32.Filesystem.FileSystemInfo;

#pragma warning disable 4014

namespace Melratra
{
    /// <summary>
    /// Interaction logic for FFExplorer.xaml
    /// </summary>
    public partial class FFControl : UserControl
    {
        /// <summary>
        /// Static, so the busy flag of each of the two panels is visible to both FFControl
        /// instances.
        /// </summary>
        public static bool IsFFControl1Busy = false; // busy status our of each two panels
        public static bool IsFFControl2Busy = false;
        string currentName = "";
        BufferedFileWatcher _FSWNEW;
        FileWatcher _FSW;
        Stopwatch FSWBufferFlushTimer;
        long FSWBufferFlushTime = 0;
        /// <summary>
        /// Stays -1 until a panel index is assigned.
        /// </summary>
        public int FFControlIndex = -1; // reference for structure management and object interaction between the two panels
        FFTypes FFType; // initization type of this structure in Explorer, Ftp or Generic File Type
        IDisposable _refreshWatcher; // hold watcher when we want it to start working after a delay

        IObservable<IList<FileSystemInfo>> _injectfilesQuery; // this class receives all our IObservable<fileinfo> queries and we just
                                                              // fire that performSearch

        RangeObservableCollection<object> CollFFItems; // our ItemsSource for the FFListbox
        /// <summary>
        /// Shared by all FFControl instances because it is static.
        /// </summary>
        public static object FLock = new object(); // object lock
        cSorting currentSortSet; // our sorting obj for files and Folders here so each FFControl has its own both inside and active in the UI


        public bool suppressNotification = false;

        // this is a dependency property api for other controls to manipulate the PathBox in which to display the path
        public static readonly DependencyProperty mPathProperty = DependencyProperty.Register(
        nameof(mPath), typeof(Tuple<string, string>), typeof(FFControl), new PropertyMetadata(
        new PropertyChangedCallback(OnValueChanged)
        ));
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
        }
        public Tuple<string, string> mPath
        {
            get => (Tuple<string, string>)GetValue(mPathProperty);
            set
            {
                SetValue(mPathProperty, value);
            }
        }

        // this is a dependency property api for other controls to decide whther to operate on this FFControl or not.
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
        "IsBusy",   // represents the name of the property
        typeof(bool),  // represents the datatype of the property
        typeof(FFControl),  // represents the class that is registering the property
        new FrameworkPropertyMetadata(
        false));
        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }


        // this is a dependency property api for other controls to manipulate the status string for the selected items count
        public static readonly DependencyProperty ItemsSelectedProperty = DependencyProperty.Register(
        "ItemsSelected",   // represents the name of the property
        typeof(int),  // represents the datatype of the property
        typeof(FFControl),  // represents the class that is registering the property
        new PropertyMetadata(null));
        public int ItemsSelected
        {
            get => (int)GetValue(ItemsSelectedProperty);
            set => SetValue(ItemsSelectedProperty, value);
        }

        // this is a dependency property api for other controls to manipulate the status string for the total count of items in this filelist itemscontrol
        public static readonly DependencyProperty ItemsTotalProperty = DependencyProperty.Register(
        "ItemsTotal",   // represents the name of the property
        typeof(int),  // represents the datatype of the property
        typeof(FFControl),  // represents the class that is registering the property
        new PropertyMetadata(
        new PropertyChangedCallback(OnItemsTotalPropertyChanged)));
        private static void OnItemsTotalPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }
        public int ItemsTotal
        {
            get => (int)GetValue(ItemsTotalProperty);
            set => SetValue(ItemsTotalProperty, value);
        }


        // this is a dependency property api for other controls to manipulate the status string for the total size of the items
        public static readonly DependencyProperty ItemsTotalMBProperty = DependencyProperty.Register(
        "ItemsTotalMB",   // represents the name of the property
        typeof(double),  // represents the datatype of the property
        typeof(FFControl),  // represents the class that is registering the property
        new PropertyMetadata(null));
        public double ItemsTotalMB
        {
            get => (double)GetValue(ItemsTotalMBProperty);
            set => SetValue(ItemsTotalMBProperty, value);
        }

        // this is a dependency property api for other controls to manipulate the status string for the size of the selected items
        public static readonly DependencyProperty ItemsSelectedMBProperty = DependencyProperty.Register(
        "ItemsSelectedMB",   // represents the name of the property
        typeof(double),  // represents the datatype of the property
        typeof(FFControl),  // represents the class that is registering the property
        new PropertyMetadata(null));
        public double ItemsSelectedMB
        {
            get => (double)GetValue(ItemsSelectedMBProperty);
            set => SetValue(ItemsSelectedMBProperty, value);
        }
        // this is a dependency property api for other controls to know whether this panel is the active one
        public static readonly DependencyProperty IsActivePanelProperty = DependencyProperty.Register(
        "IsActivePanel",   // represents the name of the property
        typeof(bool),  // represents the datatype of the property
        typeof(FFControl),  // represents the class that is registering the property
        new PropertyMetadata(null));
        public bool IsActivePanel
        {
            get => (bool)GetValue(IsActivePanelProperty);
            set => SetValue(IsActivePanelProperty, value);
        }
        public ICollectionView ItemCollectionView; // gets the data that will potentially be searched or filtered and sorted etc...

        public void LogDirCreated(string path)
        {
            if (WatchDrive == null) return;
            // The new folder is inserted into CollFFItems at its sorted position by a fresh
            // cSorting, not by currentSortSet.
            FolderData d = new cSorting().AddToCollectionAOSORTED(path, CollFFItems, FFType) as FolderData;
        }
        public void LogDirRenamed(string path1, string path2)
        {
            if (WatchDrive == null) return;

        }
        public void LogDirDeleted(string path)
        {
            if (WatchDrive == null) return;

        }
        public void LogDirChanged(string path)
        {
            if (WatchDrive == null) return;
        }
        public void LogFileRenamed(string path1, string path2)
        {
            if (WatchDrive == null) return;
        }

        public void LogFileChanged(string path)
        {
            if (WatchDrive == null) return;
        }

        public void LogFileCreated(string path)
        {
            if (WatchDrive == null) return;
            Task<ObservableCollection<object>> tsk = fswRefresh(path);
            // Only the first item of the refreshed result is passed to Sync. The loop breaks after
            // one pass, and an empty result syncs nothing.
            tsk.ContinueWith(t =>
            {
                foreach (var item in t.Result)
                {
                    _FSWNEW.Sync(item);
                    break;
                }
                GC.Collect();
            });
        }
        private void WatchWatchDrive(string b)
        {
        }
        private void fswSync(System.IO.FileSystemInfo x)
        {
        }
        public void LogFileDeleted(string path)
        {
            if (WatchDrive == null) return;
        }
        FileData LookForFile(string path)
        {
            return null;
        }
        FolderData LookForFolder(string path)
        {
            return null;
        }
        public async void FSWBufferFlush()
        {
        }

        private void mainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Focus is restored only when the grid goes from a zero width or height to a real
            // size, so the selected item is scrolled into view once the panel has been laid out,
            // not on every resize.
            if ((e.PreviousSize.Width == 0 || e.PreviousSize.Height == 0) && e.NewSize.Width > 0 & e.NewSize.Height > 0) FocusSelected();
        }

        bool suppressPreviewUpdate = false;

        private void HideToggle_Checked(object sender, RoutedEventArgs e)
        {
            SetFFType(FFTypes.Explorer);
        }

        private void HideToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            SetFFType(FFTypes.Hide);
        }

        /// <summary>
        /// Each sort button carries its request in Tag as "Property|Argument". The first part picks
        /// the sort and the second is either a direction word or, for Size, a number. A button with
        /// no Tag is ignored.
        /// </summary>
        private void SortPropChanged(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            if (rb.Tag == null) return;
            // The folders toggle is copied into the sort set before every sort so the chosen sort
            // always uses its current state.
            currentSortSet.SortFolders = SortFoldersToggle.IsChecked.Value;
            string[] sort = rb.Tag.ToString().Split('|');
            switch (sort[0])
            {
                default:
                    break;
                case "Type":
                    SortOptType1.IsChecked = false;
                    SortOptType2.IsChecked = false;
                    currentSortSet.SortByType(sort[1] == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                    break;
                case "Name":
                    SortOptName1.IsChecked = false;
                    SortOptName2.IsChecked = false;
                    currentSortSet.SortByName(sort[1] == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                    break;
                case "Path":
                    currentSortSet.SortByDirectoryName(ListSortDirection.Ascending);
                    break;
                case "Date":
                    SortOptDate1.IsChecked = false;
                    SortOptDate2.IsChecked = false;
                    if (sort[1] == "Ascending") currentSortSet.SortByDate(ListSortDirection.Ascending);
                    else currentSortSet.SortByDate(ListSortDirection.Descending);
                    break;
                case "Size":
                    // For Size, the argument is first tried as an int key into SortSizeNamePairs.
                    // If it is not a key, the same text is parsed as a long and used directly as
                    // the size with the flag set to true. Both parses throw on non-numeric text,
                    // so Size tags must stay numeric, like "0" and "1".
                    if (currentSortSet.SortSizeNamePairs.ContainsKey(int.Parse(sort[1])))
                    {
                        var nsort = currentSortSet.SortSizeNamePairs[int.Parse(sort[1])];
                        // The flag passed to SortBySize is the inverse of LessThan: a pair with
                        // LessThan false sorts with true.
                        if (!nsort.LessThan) currentSortSet.SortBySize(nsort.Size, true);
                        else currentSortSet.SortBySize(nsort.Size, false);
                    }
                    else
                    {
                        currentSortSet.SortBySize(long.Parse(sort[1]), true);
                    }
                    break;
            }
            // The direction shown in the UI is read back from the sort set rather than taken from
            // the clicked button, so both button groups always match what was actually applied.
            ListSortDirection md = currentSortSet.GetDirection();
            switch (md)
            {
                case ListSortDirection.Ascending:
                    // Every radio button whose Tag contains "Ascend" is checked and all others are
                    // unchecked. Size tags contain neither word, so Size buttons end up unchecked
                    // here. Every radio button in both groups must have a Tag.
                    foreach (RadioButton rbc in SortControls.Children.OfType<RadioButton>())
                    {
                        var t = rbc.Tag.ToString();
                        if (t.Contains("Ascend")) rbc.IsChecked = true;
                        else rbc.IsChecked = false;
                    }
                    foreach (RadioButton rbc in SortControlsFile.Children.OfType<RadioButton>())
                    {
                        var t = rbc.Tag.ToString();
                        if (t.Contains("Ascend")) rbc.IsChecked = true;
                        else rbc.IsChecked = false;
                    }
                    // The panel's own Tag, compared case-insensitively, decides where the
                    // direction is stored. "explorer1" and "explorer2" have their own settings,
                    // and any other Tag writes the common setting.
                    if (this.Tag.ToString().ToLower() == "explorer1") AppSettings.Default.FFControl1SortDirection = ListSortDirection.Ascending;
                    else if (this.Tag.ToString().ToLower() == "explorer2") AppSettings.Default.FFControl2SortDirection = ListSortDirection.Ascending;
                    else AppSettings.Default.PanelsCommonSortDirection = ListSortDirection.Ascending;

                    break;
                case ListSortDirection.Descending:
                    foreach (RadioButton rbc in SortControls.Children.OfType<RadioButton>())
                    {
                        var t = rbc.Tag.ToString();
                        if (t.Contains("Descend")) rbc.IsChecked = true;
                        else rbc.IsChecked = false;
                    }
                    foreach (RadioButton rbc in SortControlsFile.Children.OfType<RadioButton>())
                    {
                        var t = rbc.Tag.ToString();
                        if (t.Contains("Descend")) rbc.IsChecked = true;
                        else rbc.IsChecked = false;
                    }
                    if (this.Tag.ToString().ToLower() == "explorer1") AppSettings.Default.FFControl1SortDirection = ListSortDirection.Descending;
                    else if (this.Tag.ToString().ToLower() == "explorer2") AppSettings.Default.FFControl2SortDirection = ListSortDirection.Descending;
                    else AppSettings.Default.PanelsCommonSortDirection = ListSortDirection.Descending;
                    break;
                default:
                    break;
            }
        }

        private async Task<bool> Track5(IEnumerable<FileSystemInfo> fsi)
        {
            // A null first element ends the scan early with true. First() throws on an empty
            // sequence, so callers must pass at least one element.
            if (fsi.First() == null) return true;
            // The counter starts at 1 so the overlay reads "1/N" for the first item, where N is
            // the element count of fsi.
            int a = 1;

            foreach (var x in fsi)
            {
                if (AppClass.SkipTaskbarUpdateCached)
                {
                    // The overlay key is "panelIndex|fullPath", so the two panels keep separate
                    // entries. fsi.Count() re-enumerates the sequence on every iteration.
                    b0TaskbarOverlay.UpdateIconOverlay($"{FFControlIndex.ToString()}|{Path.GetFullPath(x.FullName)}", $"{a}/{(int)fsi.Count()}");
                }
                // A global stop request or suppressNotification ends the scan and resets this
                // panel's overlay to "0/0". This path casts the item to FileData, so every element
                // must be a FileData.
                if (AppClass.RequestStopScan || suppressNotification)
                {
                    b0TaskbarOverlay.UpdateIconOverlay($"{FFControlIndex.ToString()}|{Path.GetFullPath(((FileData)x).path)}", "0/0");
                    break;
                }
                // Links are counted but never coloured. Directories get DCL and everything else
                // gets ColorFC.
                if (!x.IsLink)
                {
                    if (x.Attributes.HasFlag(FileAttributes.Directory))
                    {
                        ((FileData)x).DCL();
                    }
                    else
                    {
                        ((FileData)x).ColorFC();
                    }
                }
                a++;
                await Task.Delay(0);
            }
            // The final "0/0" clears the overlay, keyed by the first item's path.
            b0TaskbarOverlay.UpdateIconOverlay($"{FFControlIndex.ToString()}|{((FileData)fsi.FirstOrDefault()).path}", "0/0");

            GC.Collect();
            return true;
        }

        private Task<bool> Track6(IList<FileSystemInfo> fsi)
        {
            if (WatchDrive == null) return Task.FromResult(true);
            if (fsi.First() == null) return Task.FromResult(true);

            FileSystemInfo cs = null;
            lock (FLock)
            {
                // FLock is static, so this cache check is serialized across both panels. First
                // with a predicate gives null if every item is already in the cache.
                cs = fsi.FirstOrDefault(p => WatchDrive.WCache.ContainsChild(((FileData)p).path) == false);
            }
            return Task.FromResult(true);
        }

        public void AddToFileCollection(List<object> l)
        {
            CollFFItems.AddSRange(l);
        }

        public void Clear()
        {
            // Only the list box binding is cleared. CollFFItems keeps its items and can be rebound
            // later.
            myFFListBox.ClearValue(ItemsControl.ItemsSourceProperty);
        }

        public void UpdateWatermark()
        {
            Visibility v = WatermarkTXT.Visibility;
            // The panel watermark is shown only while WatermarkTXT is hidden, so the two never
            // appear together.
            if (v != Visibility.Hidden) PanelWatermarkTXT.Visibility = Visibility.Hidden;
            else PanelWatermarkTXT.Visibility = Visibility.Visible;
        }

        public void RemoveSelectectedItems()
        {
            // The selection is copied into a list first, because SelectedItems changes while its
            // items are removed from the source collection.
            RemoveItems(myFFListBox.SelectedItems.Cast<object>().ToList());
        }

        public void RemoveItems(List<object> items)
        {
            CollFFItems.RemoveRange(items);
            UpdateWatermark();
        }

        /// <summary>
        /// Sets the focus to the first actually selected item
        /// </summary>
        public void KeyboardFocusSelected()
        {
            // Deferred at Input priority so pending layout runs first and item containers exist
            // before focusing. The selection count is checked when the call runs, because it can
            // change in between.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate ()
            {
                if (myFFListBox.SelectedItems.Count == 0) return;
                FocusItem(myFFListBox.SelectedItems[0], myFFListBox);
            }));
        }

        public void KeyboardFocusFirstItem()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate ()
            {
                // The list may be empty by the time this runs, so the count is checked inside the
                // deferred call.
                if (myFFListBox.Items.Count == 0) return;
                FocusItem(myFFListBox.Items[0], myFFListBox);
            }));
        }

        public void KeyboardFocusItem(object item)
        {
            FocusItem(item, myFFListBox);
        }
    }
}
