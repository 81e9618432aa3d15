/*
 * Shows the entries of one directory as a WPF ListBox and passes navigation requests to the main
 * window. ListSubfolders reads a directory through AlphaFS and orders its folders and files by the
 * column and direction in ViewModel.Sorting. It then refills FolderCollection, stores the path in
 * privatepath, updates Title and picks SelectedFolder. SelectFolder, ReportCurrentFolderRemoved,
 * KeyboardFocusFirstItem and OnOpenFolder read that shared path and selection, and the last three
 * hand a FileData or FolderData to MainWindow.CallbackSwitchFolder. Several members dereference
 * ItemCollectionView.IsEmpty, so that public field has to be assigned before they run. Dependency
 * properties expose title, counts, sizes, watermark and state flags for binding.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Alphaleonis.Win32.Filesystem;
using myoddweb.directorywatcher;
using myoddweb.directorywatcher.interfaces;
using Melratra.Enums;
using Melratra.ModelViews;
using Melratra.Properties;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using File = Alphaleonis.Win32.Filesystem.File;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using FileSystemInfo = Alphaleonis.Win32.Filesystem.FileSystemInfo;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace Melratra
{
    public class FolderListBox : ListBox
    {
        Watcher watcher;
        public static string SomeString = "Adrag drop below this line";
        public bool testt;
        public double TargetWidth { get; set; }
        public string PanelContains { get; set; }
        private string privatepath;
        public string FolderName;
        public string SelectedFolder;
        private double scrollAmount;
        private cSorting sortit;
        public ICollectionView ItemCollectionView;
        private string privateWatermark;

        private FileSystemWatcher debugwatcher;

        /// <summary>
        /// Static, so every FolderListBox instance shares this one lock object.
        /// </summary>
        public static object FLock = new object();
        public RangeObservableCollection<object> _FolderCollection = new RangeObservableCollection<object>();
        /// <summary>
        /// Returns the same instance as the public _FolderCollection field, so adding through
        /// either name changes the same list.
        /// </summary>
        public RangeObservableCollection<object> FolderCollection
        {
            get
            {
                return _FolderCollection;
            }
        }

        bool mouseIsDown = false;
        ListBoxItem listboxitem;
        Point myPoint;
        DateTime start;
        List<object> mytargets;
        DateTime starttime;
        Point myRealPoint;
        ListBoxItem cachedItem;
        Cursor nocopy;
        Cursor icons;
        Cursor cache;
        Cursor copy;

        /// <summary>
        /// Registered with a default of false, so an unset IsScrolled reads false.
        /// </summary>
        public static readonly DependencyProperty IsScrolledProperty = DependencyProperty.Register("IsScrolled",
                    typeof(bool),
                    typeof(FolderListBox),
                    new FrameworkPropertyMetadata(false));

        public bool IsScrolled
        {
            get => (bool)GetValue(IsScrolledProperty);
            set => SetValue(IsScrolledProperty, value);
        }
        long z = 0;
        public FolderListBox()
        {
            // Turns off touch panning for the ScrollViewer in this control's template.
            ScrollViewer.SetPanningMode(this, System.Windows.Controls.PanningMode.None);
            // An empty filter makes ListSubfolders return before reading anything, so a new
            // control starts with an empty collection and no path.
            this.ListSubfolders("");
            MouseMove += new MouseEventHandler(OnMouseMove);
        }

        private void FolderListBox_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void OnListMouseEvent(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Logs the exception carried by a watcher error event together with the sender's text. It
        /// does nothing when the event carries no exception.
        /// </summary>
        private void OnError(object sender, ErrorEventArgs e)
        {
            var ex = e.GetException();
            if (null != ex)
            {
                Logger.Error(ex, $"{sender} received an exception: {ex.Message}");
            }
        }

        /// <summary>
        /// call the parent to ask it to reset the path to the selected folder if
        /// it still exists - or go up one if it does not.
        /// </summary>
        public void ReportCurrentFolderRemoved()
        {
            // When the folder still exists, the main window is told to switch to it and is then
            // asked to re-run. The switch has to come first so that the re-run works on that
            // folder.
            if(Directory.Exists(SelectedFolder))
            {
                var f = new FileData()
                {
                    source = "FolderListBox::ReportCurrentFolderRemoved",
                    fullname = SelectedFolder
                };
                // selected folder still exists
                // ask it to refresh it
                (Application.Current.MainWindow as MainWindow)?.CallbackSwitchFolder(f);
                (Application.Current.MainWindow as MainWindow)?.ReRun();
                return;
            }

            // the SelectedFolder does not exists anymore
            // we need to ask it to get the first parent that still exists
            var lastValidDir = SelectedFolder;
            // Walks up one parent at a time until an existing directory is found. Example: with
            // SelectedFolder "D:\x\y\z" where only "D:\x" exists, the value goes "D:\x\y" and then
            // "D:\x". GetDirectoryName gives null above a root, which ends the loop.
            while (!string.IsNullOrEmpty(lastValidDir) && !Directory.Exists(lastValidDir))
            {
                lastValidDir = Path.GetDirectoryName(lastValidDir);
            }

            // A null or empty SelectedFolder skips the loop and ends here, so no folder switch is
            // requested.
            if (string.IsNullOrEmpty(lastValidDir) || !Directory.Exists(lastValidDir))
            {
                // big problem - nothing exists anymore?
                // this should really not really be possible.
                return;
            }

            // ask our main to swtich folder to that one.
            // it will take care of re-running...
            var data = new FileData()
            {
                source = "FolderListBox::ReportCurrentFolderRemoved - find valid",
                fullname = lastValidDir
            };
            (Application.Current.MainWindow as MainWindow)?.CallbackSwitchFolder(data);
        }

        protected void ReturnMessage(string message)
        {
        }

        /// <summary>
        /// Example: "\\server\share" gives true, "C:\data" gives false, and null or "" gives false
        /// without calling StartsWith.
        /// </summary>
        public bool isUNCPath(string mypath)
        {
            return !string.IsNullOrEmpty(mypath) && mypath.StartsWith(@"\\");
        }

        public void isRaisingEvents(bool b)
        {
        }

        /// <summary>
        /// Filter is the directory to list. FolderToSelect, when given, is compared
        /// case-sensitively against each entry's Name.
        /// </summary>
        public void ListSubfolders(string Filter, string FolderToSelect = null)
        {
            // An empty filter returns at once and leaves the collection, privatepath and
            // SelectedFolder unchanged.
            if(Filter == "")
            {
                return;
            }

            // The directory is read before anything is cleared. If the read throws, for example
            // because the path is missing, the previous list and path stay as they were.
            Alphaleonis.Win32.Filesystem.FileSystemInfo[] info =
               new Alphaleonis.Win32.Filesystem.DirectoryInfo(Filter).GetFileSystemInfos();

            // clear the collection
            _FolderCollection.Clear();

            // save the path
            privatepath = Filter;
            // and the tab name
            TitleSet();

            // ofilteredInfo holds the folders and ofilteredInfo2 holds the files. Folders are
            // added first, so they always come before files in the list.
            cSorting f = ViewModel.Sorting;

            // what type of sorting are we going to be doing?
            IEnumerable<Alphaleonis.Win32.Filesystem.FileSystemInfo> ofilteredInfo = null;
            IEnumerable<Alphaleonis.Win32.Filesystem.FileSystemInfo> ofilteredInfo2 = null;
            if(f.SelectedColumn != null)
            {
                switch (f.SelectedColumn.UniqueID)
                {
                    // Both kinds are ordered by Name with the default string comparer, either
                    // ascending or descending.
                    case sortModes.Name:
                        {
                            if (f.ListSortDirection == ListSortDirection.Ascending)
                            {
                                ofilteredInfo2 = info.Where(s => s is Alphaleonis.Win32.Filesystem.FileInfo).OrderBy(s => s.Name);
                                ofilteredInfo = info.Where(s => s is Alphaleonis.Win32.Filesystem.DirectoryInfo).OrderBy(s => s.Name);
                            }
                            else
                            {
                                ofilteredInfo2 = info.Where(s => s is Alphaleonis.Win32.Filesystem.FileInfo).OrderByDescending(s => s.Name);
                                ofilteredInfo = info.Where(s => s is Alphaleonis.Win32.Filesystem.DirectoryInfo).OrderByDescending(s => s.Name);
                            }
                            break;
                        }
                    // Folders have no length here, so they stay ascending by name in both
                    // directions. Only the files follow the chosen direction by Length.
                    case sortModes.Size:
                        {
                            // we do not need to sort by size for folders, so it is alphabetical first.
                            // and then we sort by size afterwards
                            ofilteredInfo = info.Where(s => s is Alphaleonis.Win32.Filesystem.DirectoryInfo).OrderBy(s => s.Name);

                            if (f.ListSortDirection == ListSortDirection.Ascending)
                            {
                                ofilteredInfo2 = info.Where(s => s is Alphaleonis.Win32.Filesystem.FileInfo).OrderBy(s => ((Alphaleonis.Win32.Filesystem.FileInfo)s).Length);
                            }
                            else
                            {
                                ofilteredInfo2 = info.Where(s => s is Alphaleonis.Win32.Filesystem.FileInfo).OrderByDescending(s => ((Alphaleonis.Win32.Filesystem.FileInfo)s).Length);
                            }
                            break;
                        }
                    // Files and folders are each ordered by their own UTC last-write time.
                    case sortModes.Modified: // this is really "Last Modified..."
                        {
                            if (f.ListSortDirection == ListSortDirection.Ascending)
                            {
                                ofilteredInfo2 = info.Where(s => s is Alphaleonis.Win32.Filesystem.FileInfo).OrderBy(s => ((Alphaleonis.Win32.Filesystem.FileInfo)s).LastWriteTimeUtc);
                                ofilteredInfo = info.Where(s => s is Alphaleonis.Win32.Filesystem.DirectoryInfo).OrderBy(s => ((Alphaleonis.Win32.Filesystem.DirectoryInfo)s).LastWriteTimeUtc);
                            }
                            else
                            {
                                ofilteredInfo2 = info.Where(s => s is Alphaleonis.Win32.Filesystem.FileInfo).OrderByDescending(s => ((Alphaleonis.Win32.Filesystem.FileInfo)s).LastWriteTimeUtc);
                                ofilteredInfo = info.Where(s => s is Alphaleonis.Win32.Filesystem.DirectoryInfo).OrderByDescending(s => ((Alphaleonis.Win32.Filesystem.DirectoryInfo)s).LastWriteTimeUtc);
                            }
                            break;
                        }
                    // Files and folders are each ordered by their own UTC creation time.
                    case sortModes.Created:
                        {
                            if (f.ListSortDirection == ListSortDirection.Ascending)
                            {
                                ofilteredInfo2 = info.Where(s => s is Alphaleonis.Win32.Filesystem.FileInfo).OrderBy(s => ((Alphaleonis.Win32.Filesystem.FileInfo)s).CreationTimeUtc);
                                ofilteredInfo = info.Where(s => s is Alphaleonis.Win32.Filesystem.DirectoryInfo).OrderBy(s => ((Alphaleonis.Win32.Filesystem.DirectoryInfo)s).CreationTimeUtc);
                            }
                            else
                            {
                                ofilteredInfo2 = info.Where(s => s is Alphaleonis.Win32.Filesystem.FileInfo).OrderByDescending(s => ((Alphaleonis.Win32.Filesystem.FileInfo)s).CreationTimeUtc);
                                ofilteredInfo = info.Where(s => s is Alphaleonis.Win32.Filesystem.DirectoryInfo).OrderByDescending(s => ((Alphaleonis.Win32.Filesystem.DirectoryInfo)s).CreationTimeUtc);
                            }
                            break;
                        }
                    // Every entry goes into one sequence and ofilteredInfo2 stays null. Descending
                    // on the bool "is a file" puts files (true) before folders (false). OrderBy is
                    // stable, so inside each group the entries keep the order the directory
                    // returned.
                    default:
                        {
                            ofilteredInfo = info.OrderByDescending(s => s is Alphaleonis.Win32.Filesystem.FileInfo);
                            break;
                        }
                }
            }
            else
            {
                // With no sort column chosen, folders then files are listed, each ascending by
                // name.
                ofilteredInfo = info.Where(s => s is Alphaleonis.Win32.Filesystem.DirectoryInfo).OrderBy(s => s.Name);
                ofilteredInfo2 = info.Where(s => s is Alphaleonis.Win32.Filesystem.FileInfo).OrderBy(s => s.Name);
            }

            // if we need to select a folder and the folder exists in the list
            // we keep the first object that matched.
            Alphaleonis.Win32.Filesystem.FileSystemInfo firstItem = null;

            // a filter was given - ie: path\folder1
            if (FolderToSelect == null)
            {
                // With no name to find, firstItem becomes the first entry added, which is the
                // first folder or, if there are none, the first file.
                if (ofilteredInfo != null)
                    foreach (Alphaleonis.Win32.Filesystem.FileSystemInfo itemz in ofilteredInfo)
                    {
                        _FolderCollection.Add(new FolderData(itemz));
                        if(null == firstItem)
                            firstItem = itemz;
                    }

                if (ofilteredInfo2 != null)
                    foreach (Alphaleonis.Win32.Filesystem.FileSystemInfo itemz in ofilteredInfo2)
                    {
                        _FolderCollection.Add(new FolderData(itemz));
                        if (null == firstItem)
                            firstItem = itemz;
                    }
            }
            else
            {
                // SelectedFolder is only set on a match in this first sequence. That sequence
                // holds folders, except in the default sort mode, where it holds files as well.
                if (ofilteredInfo != null)
                    foreach (Alphaleonis.Win32.Filesystem.FileSystemInfo itemz in ofilteredInfo)
                    {
                        _FolderCollection.Add(new FolderData(itemz));
                        // are we looking for a folder in the list?
                        if (itemz.Name == FolderToSelect)
                        {
                            SelectedFolder = itemz.FullName;
                            if (null == firstItem)
                                firstItem = itemz;
                        }
                    }

                // A matching file only records firstItem and leaves SelectedFolder alone.
                if (ofilteredInfo2 != null)
                    foreach (Alphaleonis.Win32.Filesystem.FileSystemInfo itemz in ofilteredInfo2)
                    {
                        _FolderCollection.Add(new FolderData(itemz));
                        // are we looking for a folder in the list?
                        if (itemz.Name == FolderToSelect)
                        {
                            if (null == firstItem)
                                firstItem = itemz;
                        }
                    }
            }

            if (null != firstItem && firstItem.FullName != null)
            {
                Logger.Debug($"Selecting {firstItem.FullName}");
            }

            // if we still need to select somehting
            // it mean that we need to select the last one
            if( string.IsNullOrEmpty(SelectedFolder) && _FolderCollection.Count > 0)
            {
                // get the last entry in our list
                var lastItem = _FolderCollection[_FolderCollection.Count - 1] as FileSystemData;
                if (null != lastItem)
                {
                    // this is the last one
                    var name = lastItem.fullname;
                    // The comparison ignores case. Example: with privatepath "C:\A" and a last
                    // entry "c:\a\..", SelectedFolder becomes "C:\A" rather than the parent link.
                    if (0 == string.Compare(name, $"{privatepath}\\..", true)) 
                    {
                        // we have a special subdir representing back
                        // and for this we want the SelectedFolder to be this folder.
                        SelectedFolder = privatepath ;
                    }
                    else
                    {
                        SelectedFolder = name;
                    }
                }
            }
        }

        public void SelectFolder(string FolderToSelect)
        {
            // The name is joined to the current path with a backslash. Example: privatepath "C:\A"
            // and "B" gives "C:\A\B", which must exist.
            if (Directory.Exists(privatepath + "\\" + FolderToSelect))
            {
                // The non-short-circuit | evaluates both sides. The test passes when nothing is
                // selected or when a non-empty name was given.
                if (this.SelectedItems.Count == 0 | FolderToSelect != "")
                {

                    if (ItemCollectionView.IsEmpty == false)
                    {
                        this.SelectedFolder = privatepath + "\\" + FolderToSelect;

                        // The filter passed here is empty, so ListSubfolders returns at once. The
                        // lasting effect of this call is the SelectedFolder set just above.
                        ListSubfolders("", $@"{FolderToSelect}");
                    }
                }
            }
        }

        void RefreshItems()
        {
        }

        /// <summary>
        /// Set the focus to that first item
        /// </summary>
        /// <param name="andOpen"></param>
        public FolderData KeyboardFocusFirstItem(bool andOpen = false)
        {
            // either way make it the current one.
            // so that it is the one set when we leave this form 
            // and the Tab becomes the one we are leaving
            (Application.Current.MainWindow as MainWindow)?.CallbackSwitchFolder(new FileData()
            {
                source = "FolderListBox::KeyboardFocusFirstItem",
                fullname = SelectedFolder
            });

            if (ItemCollectionView.IsEmpty == false)
            {
                // in order to select the item, we first need to focus it.
                ItemCollectionView.MoveCurrentToFirst();

                if (andOpen)
                {
                    // but we also need to open the file/folder
                    this.OpenPath();
                }

                // return the data
                return ItemCollectionView.CurrentItem as FolderData;
            }
            return null;
        }


        public void OpenPath()
        {
            // Opening only happens when the view has items. Otherwise nothing is sent to the main
            // window.
            if (ItemCollectionView.IsEmpty == false)
            {
                OnOpenFolder(true);
            }
        }

        void OnOpenFolder(bool isItemSelect = false)
        {
            if (isItemSelect)
            {
                // Only a FolderData with a non-empty fullname is passed on. Any other selection
                // still reaches ReturnMessage below.
                var ff = SelectedItem as FolderData;
                if (ff != null && string.IsNullOrEmpty(ff.fullname) == false)
                {
                    // A directory entry whose Size is -1 is retagged as "folderup" on the item
                    // itself, so the new type stays on that object after this call.
                    if (ff.Size == -1 && ff.type == "Directory")
                    {
                        ff.type = "folderup";
                    }
                    Logger.Debug($"Selecting folder {ff.fullname} of type {ff.type}");
                    (Application.Current.MainWindow as MainWindow)?.CallbackSwitchFolder(ff);
                }
            }

            // This runs whether or not an item was passed to the main window.
            ReturnMessage("OpenFolder");
        }


        void FocusSelectedItem()
        {
            // Scrolls only when something is selected and the view is not empty.
            if (SelectedItems != null)
            {
                if (SelectedItems.Count > 0)
                {
                    if (ItemCollectionView.IsEmpty == false)
                        ScrollIntoView(SelectedItem);
                }
            }
        }

        /// <summary>
        /// The method has no await, so it runs synchronously and returns a task that is already
        /// complete with true.
        /// </summary>
        private async Task<bool> ProcessFileInfos(IEnumerable<FileSystemInfo> fsi)
        {
            foreach (var x in fsi)
            {
            }
            return true;
        }

        private void TimedSelect(string item)
        {
        }

        public void FocusSelected()
        {
            // Unlike FocusSelectedItem, this does not check SelectedItems before scrolling.
            if (ItemCollectionView.IsEmpty == false)
            {
                this.ScrollIntoView(SelectedItem);
            }
        }

        FolderData GetFolderData(string f)
        {
            return null;
        }

        public Tuple<string, string> pPath
        {
            get { return (Tuple<string, string>)GetValue(pPathProperty); }
            set { SetValue(pPathProperty, value); }
        }

        /// <summary>
        /// Changes to pPath are routed to OnPathChanged, which runs on every change of value.
        /// </summary>
        public static readonly DependencyProperty pPathProperty =
         DependencyProperty.Register("pPath",
             typeof(Tuple<string, string>),
             typeof(FolderListBox),
             new PropertyMetadata(
             new PropertyChangedCallback(OnPathChanged)
                 ));

        // one of the properties we are subscribed to changed
        private static void OnPathChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The title becomes the last segment of privatepath. Example: "C:\Temp\Docs" gives "Docs".
        /// For a root such as "C:\", GetFileName returns "", so the full path is used. Title
        /// defaults to an empty string, not null, so the first branch runs unless Title was set to
        /// null.
        /// </summary>
        public void TitleSet()
        {
            if (Title != null) Title = System.IO.Path.GetFileName(privatepath);
            if (Title == "") Title = privatepath;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title",
            typeof(string),
            typeof(FolderListBox),
            new FrameworkPropertyMetadata(string.Empty));

        #region FORMS

        /// <summary>
        /// Invalidating the visual makes WPF render the control again, so a change to SetIsActive
        /// shows at once.
        /// </summary>
        private static void OnProperty1Changed(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var field = dependencyObject as FolderListBox;
            field?.InvalidateVisual();
        }

        public bool SetIsActive
        {
            get { return (bool)GetValue(SetIsActiveProperty); }
            set { SetValue(SetIsActiveProperty, value); }
        }

        /// <summary>
        /// The registration passes only a change callback, so the default value is false.
        /// </summary>
        public static readonly DependencyProperty SetIsActiveProperty =
        DependencyProperty.Register("SetIsActive",
            typeof(bool),
            typeof(FolderListBox),
            new PropertyMetadata(
            new PropertyChangedCallback(OnProperty1Changed)
                ));

        public bool IsCurrent
        {
            get { return (bool)GetValue(IsCurrentProperty); }
            set { SetValue(IsCurrentProperty, value); }
        }

        public static readonly DependencyProperty IsCurrentProperty =
        DependencyProperty.Register("IsCurrent",
            typeof(bool),
            typeof(FolderListBox),
            new PropertyMetadata(null));

        public int ItemsSelected
        {
            get { return (int)GetValue(ItemsSelectedProperty); }
            set { SetValue(ItemsSelectedProperty, value); }
        }

        public static readonly DependencyProperty ItemsSelectedProperty =
        DependencyProperty.Register("ItemsSelected",
            typeof(int),
            typeof(FolderListBox),
            new PropertyMetadata(null));

        public int ItemsTotal
        {
            get { return (int)GetValue(ItemsTotalProperty); }
            set { SetValue(ItemsTotalProperty, value); }
        }

        /// <summary>
        /// The method group is converted to a PropertyChangedCallback, and the default value stays
        /// 0.
        /// </summary>
        public static readonly DependencyProperty ItemsTotalProperty =
        DependencyProperty.Register("ItemsTotal",
            typeof(int),
            typeof(FolderListBox),
            new PropertyMetadata(ItemsTotalChangedCallback));

        private static void ItemsTotalChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
        }

        /// <summary>
        /// Items are counted by exact runtime type, so subclasses of FileData or FolderData are not
        /// counted. Example: 10 FileData and 3 FolderData items give total 10, disc "+3 " and arina
        /// "folders". With no FileData items, total keeps ItemsTotal and arina stays "items".
        /// </summary>
        public void UpdateWatermark()
        {
            string disc = "";
            string arina = "items";
            int total = ItemsTotal;
            if (FolderCollection.Where(i => i.GetType() == typeof(FileData)).Count() > 0)
            {
                //two diferent totals , any selected folder with files and the total for those files.
                //for instance folders: 10, selected folder with files: 10
                total = this.FolderCollection.Where(i => i.GetType() == typeof(FileData)).Count();
                disc = $"+{FolderCollection.Where(i => i.GetType() == typeof(FolderData)).Count()} ";
                arina = "folders";
            }
        }
        public double ItemsTotalMB
        {
            get { return (double)GetValue(ItemsTotalMBProperty); }
            set { SetValue(ItemsTotalMBProperty, value); }
        }

        public static readonly DependencyProperty ItemsTotalMBProperty =
        DependencyProperty.Register("ItemsTotalMB",
            typeof(double),
            typeof(FolderListBox),
            new PropertyMetadata(null));

        public double ItemsSelectedMB
        {
            get { return (double)GetValue(ItemsSelectedMBProperty); }
            set { SetValue(ItemsSelectedMBProperty, value); }
        }

        public static readonly DependencyProperty ItemsSelectedMBProperty =
        DependencyProperty.Register("ItemsSelectedMB",
            typeof(double),
            typeof(FolderListBox),
            new PropertyMetadata(null));

        public bool IsActivePanel
        {
            get { return (bool)GetValue(IsActivePanelProperty); }
            set { SetValue(IsActivePanelProperty, value); }
        }
        public static readonly DependencyProperty IsActivePanelProperty =
        DependencyProperty.Register("IsActivePanel",
            typeof(bool),
            typeof(FolderListBox),
            new PropertyMetadata(null));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
        public static readonly DependencyProperty IsBusyProperty =
        DependencyProperty.Register("IsBusy", typeof(bool), typeof(FolderListBox), new FrameworkPropertyMetadata(false));

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        /// <summary>
        /// Named arguments are used for the first three parameters. The default is an empty string.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(
                                        name: "Watermark",
                                        propertyType: typeof(string),
                                        ownerType: typeof(FolderListBox), new FrameworkPropertyMetadata(string.Empty));

        #endregion

        /// <summary>
        /// This is the same as ProcessFileInfos except that it takes a list. It completes
        /// synchronously with true.
        /// </summary>
        private async Task<bool> ProcessFolderInfos(IList<FileSystemInfo> fsi)
        {
            foreach (var x in fsi)
            {
            }
            return true;
        }
    }
}
