/*
 * Runs one WPF list control in several roles, chosen by PathsType: tabs, favorites with groups,
 * history, recent destinations, drives, a droplist, and a path-edit popup that mixes favorites,
 * tab history, destinations and the clipboard path. Init runs when the template is applied. It
 * picks or builds the backing collection, binds ItemsSource and wires the mouse, drag and theme
 * handlers. Clicks, Enter and tab selection resolve an item into a SharedPath and set the
 * CurrentPath dependency property; in Tabs mode, a change of CurrentPath is written back into the
 * selected tab. Tabs are saved to a per-window settings file on each collection change, with
 * SortOrder marking the selected tab, and closed tab paths are pushed onto PathUndoList for
 * UndoCloseTab. Drag and drop reorders items, moves them between lists or groups, or opens a new
 * window when the drop lands outside the application, and a context menu renames, moves and
 * deletes favorite groups.
 */
using Alphaleonis.Win32.Filesystem;
using Jam.Shell;
using Melratra.Helpers;
using Melratra.Properties;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using Window = System.Windows.Window;
using System.Xml.Linq;

namespace Melratra
{
    /// <summary>
    /// Exposes CurrentPath as its result and raises PropertyChanged only for AssocitatedCollection.
    /// In Tabs mode it also owns the tab lifecycle: create, select, close, undo and persist.
    /// </summary>
    public class PathListBox : FilesListBoxBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing collection of the list. The Favorites, History and RecentDestinations branches
        /// of Init assign this field directly, so PropertyChanged is not raised for them. The other
        /// branches go through the property.
        /// </summary>
        private FilesObservableCollection associtatedCollection;
        FilesObservableCollection AssocitatedCollection
        {
            get
            {
                return associtatedCollection;
            }
            set
            {
                associtatedCollection = value;
                OnPropertyChanged("AssocitatedCollection");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Reads the handler once into the null test and the call. Listeners get the property name
        /// as passed, here always "AssocitatedCollection".
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Filled only in the PathEditList branch of Init, with at most ITEMS_FROM_EACH_COLLECTION
        /// entries of the current tab's history.
        /// </summary>
        private List<PathData> PathEditList;
        /// <summary>
        /// Stack of closed tab paths, with the newest last. RemoveTab, RemoveSelectedTab,
        /// RemoveAllTabsExcept and CloseOldTabs push onto it, and UndoCloseTab pops from the end.
        /// It is created only in the Tabs branch of Init.
        /// </summary>
        private List<string> PathUndoList;
        /// <summary>
        /// Set as the last step of Init, after every await in it. Until then SaveTabs writes
        /// nothing, and OpenPath checks drive roots on the thread pool instead of inline.
        /// </summary>
        private bool isFullyLoaded;
        /// <summary>
        /// Picks the tabs settings file through SettingsManager.GetTabsSettingsFullPath. For the
        /// four names listed in SaveTabs and SaveTabsAsync, nothing is written.
        /// </summary>
        public string windowName;

        /// <summary>
        /// The list's output. OnPathChanged runs on every change and forwards non-blank paths to
        /// UpdateSelectedTab in Tabs mode.
        /// </summary>
        public static readonly DependencyProperty CurrentPathProperty =
        DependencyProperty.Register(
            "CurrentPath", typeof(SharedPath), typeof(PathListBox),
                new PropertyMetadata(new PropertyChangedCallback(OnPathChanged)));

        /// <summary>
        /// Init reads this once, when the template is applied. There is no change callback, so the
        /// value must be set before then; a later change does not rewire the list.
        /// </summary>
        public static readonly DependencyProperty PathsTypeProperty =
        DependencyProperty.Register(
            "PathsType", typeof(PathTypes), typeof(PathListBox),
                new FrameworkPropertyMetadata(PathTypes.Undefined));


        FileViewDesign fwd = new FileViewDesign();
        /// <summary>
        /// Caps how many entries of the current tab's history go into the path-edit list. For
        /// example, a history of 20 paths contributes its first 8.
        /// </summary>
        private int ITEMS_FROM_EACH_COLLECTION = 8;
        /// <summary>
        /// Time of the previous left press, compared in LB_PreviewMouseLeftButtonDown to accept a
        /// double click on a tab.
        /// </summary>
        DateTime _lastClickTime = DateTime.Now;

        public PathListBox()
        {
            // Scrolls by pixels rather than whole items. This holds for every PathsType, since it
            // is set in the constructor.
            SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Pixel);
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Init needs the template applied, because it binds ItemsSource and looks for
            // ancestors and resources.
            Init();
        }




        /// <summary>
        /// async void, so OnApplyTemplate continues as soon as the first await is reached: the 200
        /// ms delay for PathEditList, or the settings load for restored tabs. The code after an
        /// await, including the ItemsSource binding and isFullyLoaded, runs later on the UI thread.
        /// Any change that moves work after an await must keep this order in mind.
        /// </summary>
        private async void Init()
        {
            // Only History and RecentDestinations subscribe to DragEnter. Drop, mouse and
            // right-button handlers are attached for every type.
            if (PathsType == PathTypes.History || PathsType == PathTypes.RecentDestinations)
            {
                DragEnter += LB_DragEnter;
            }
            Drop += LB_Drop;
            PreviewMouseLeftButtonDown += LB_PreviewMouseLeftButtonDown;
            PreviewMouseMove += LB_PreviewMouseMove;
            PreviewMouseRightButtonDown += PathListBox_PreviewMouseRightButtonDown;

            if (PathsType == PathTypes.Drives)
            {
                // The drives view is shared. With synchronisation off, selecting an item here does
                // not move the view's current item for other lists bound to it.
                IsSynchronizedWithCurrentItem = false;
                // Binds to the view itself, so the general ItemsSource binding at the end of Init
                // skips Drives.
                SetBinding(ItemsSourceProperty, new Binding { Source = DrivesManager.instance.DrivesCollectionView });
            }
            else if (PathsType == PathTypes.Favorites)
            {
                // Favorites and every other non-drive type read a default design from
                // MainSettings. Tabs use a separate tab design.
                fwd = MainSettings.Instance.FileViewDesignDefaultPath;
                ListBoxFileViewDesignSource = fwd;
                // Uses the shared favorites collection itself, so removals, reorders and renames
                // here change what every favorites list shows.
                associtatedCollection = FavoritesSingleton.Instance.PathCollection;
                // Favorites show in their groups (Project) under the list's GroupStyle. The view is
                // shared by every window's list, so the grouping is added once.
                var favoritesView = CollectionViewSource.GetDefaultView(associtatedCollection);
                if (favoritesView.GroupDescriptions.Count == 0)
                    favoritesView.GroupDescriptions.Add(new PropertyGroupDescription("Project"));
            }
            else if (PathsType == PathTypes.Composite)
            {
                fwd = MainSettings.Instance.FileViewDesignDefaultPath;
                ListBoxFileViewDesignSource = fwd;

                // Holds only the favorites collection through one container. ItemsSource is bound
                // here, so the general binding at the end of Init skips Composite.
                var compositeCollection = new CompositeCollection();

                var collection1 = new CollectionContainer { Collection = FavoritesSingleton.Instance.PathCollection };
                compositeCollection.Add(collection1);

                SetBinding(ItemsSourceProperty, new Binding { Source = compositeCollection });
            }
            else if (PathsType == PathTypes.PathEditList)
            {
                // Init has already returned to OnApplyTemplate at this point. The rest of this
                // branch and of Init runs 200 ms later. The stopwatch readings are only kept in
                // locals.
                await Task.Delay(200);
                var sw = new Stopwatch();
                sw.Start();

                fwd = MainSettings.Instance.FileViewDesignDefaultPath;
                ListBoxFileViewDesignSource = fwd;


                PathEditList = new List<PathData>();

                // A fresh collection owned by this list. Adding history, destination and clipboard
                // entries to it leaves the shared favorites untouched, and its default view starts
                // with no sort or grouping.
                AssocitatedCollection = new FilesObservableCollection();
                AssocitatedCollection.AddRange(FavoritesSingleton.Instance.PathCollection);

                // Returns null unless this list sits in a Popup placed over a
                // BrowserHolderViewMultipanel. In that case no history entries are added.
                var l1 = GetHistoryFromCurrentTab();
                if (l1 != null)
                {
                    // Takes the first entries, e.g. a history of 3 adds all 3, and a history of 12
                    // adds entries 0 to 7.
                    AddFirstNFromList1toList2(ITEMS_FROM_EACH_COLLECTION, l1, ref PathEditList);
                }
                AssocitatedCollection.AddRange(PathEditList);

                if (PathsSingleton.Instance.DestinationsCollection.Count > 0)
                {
                    AssocitatedCollection.AddRange(PathsSingleton.Instance.DestinationsCollection);
                }

                FSITypes fsiTypeTemp;
                // Makes a single attempt at reading a path from the clipboard. The out value gives
                // the item type used for the new entry.
                var clipboardPath = ClipboardHelper.GetPathFromClipboardOneAttempt(out fsiTypeTemp);
                if (!string.IsNullOrWhiteSpace(clipboardPath))
                {
                    try
                    {
                        // The view sorts SortOrder in descending order. So 32000 puts the
                        // clipboard entry ahead of the tab-history entries, which
                        // GetHistoryFromCurrentTab gives 10001.
                        var pathData = new PathData(
                            clipboardPath, Properties.Resources.PathsGroupTitleClipboard, clipboardPath, fsiTypeTemp, 32000);
                        AssocitatedCollection.Add(pathData);
                    }
                    catch (Exception ex)
                    {
                        // A failure only reaches telemetry. The list still opens without a
                        // clipboard entry.
                        Telemetry.TrackException(ex);
                    }
                }



                // The sort and grouping go on the default view of the fresh collection, so they
                // are added once per popup list and never stack up.
                var collView = (CollectionView)CollectionViewSource.GetDefaultView(AssocitatedCollection);
                collView.SortDescriptions.Add(
                    new SortDescription("SortOrder", ListSortDirection.Descending));
                var PropGD = new PropertyGroupDescription("Project");
                collView.GroupDescriptions.Add(PropGD);


                var beforeContainersSet = sw.ElapsedMilliseconds;

                // Queued on the dispatcher, so it runs after the rest of Init has bound
                // ItemsSource. The storyboards then start on the enclosing PathEditUserControl's
                // grid and shadow border.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    var afterContainerSet = sw.ElapsedMilliseconds;
                    try
                    {
                        var TBHPEgrid = cHelper.FindAncestor<Grid>(this);

                        var parPathEdit = cHelper.FindAncestor<PathEditUserControl>(this);
                        if (parPathEdit != null)
                        {
                            // TryFindResource returns null for a missing key. Begin then throws,
                            // and the catch below only records it.
                            var sb = TryFindResource("RevealStoryboard") as Storyboard;
                            sb.Begin(parPathEdit.pegrid);

                            var sb2 = TryFindResource("FadeInStoryboard") as Storyboard;
                            sb2.Begin(parPathEdit.shadowBorder);
                        }
                    }
                    catch (Exception ex)
                    {
                        Telemetry.TrackException(ex);
                    }
                }));
            }
            else if (PathsType == PathTypes.Tabs)
            {
                fwd = MainSettings.Instance.FileViewDesignDefaultTab;
                ListBoxFileViewDesignSource = fwd;


                // Tabs keep their items in the base class's FilesCollection, through the property
                // setter so PropertyChanged fires.
                AssocitatedCollection = FilesCollection;

                PathUndoList = new List<string>();


                if (Settings.Default.RestoreSession)
                {
                    try
                    {
                        var settingsPath = SettingsManager.GetTabsSettingsFullPath(windowName);
                        // Loads before CollectionChanged is subscribed further down, so filling
                        // the collection from the file does not start a save.
                        await SettingsManager.LoadFromFileAsync(settingsPath, AssocitatedCollection);

                        // An empty saved file still leaves one tab, on the default folder or This
                        // PC.
                        if (AssocitatedCollection.Count == 0)
                        {
                            AssocitatedCollection.Add(
                                new PathData(cHelperFiles.GetDefaultFolderOrThisPC(), false, true));
                        }

                        // Every restored tab is treated as a folder and gets its navigation
                        // history initialised before any of them is opened.
                        foreach (PathData pd in AssocitatedCollection)
                        {
                            pd.IsFolder = true;
                            pd.PathHistoryInit();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Could not load tabs from file");
                        // Any load failure falls back to one default tab. The list is not bound
                        // yet, so the selection step after the binding picks it.
                        AddTab(string.Empty, true);
                    }
                }
                else
                {
                    AddTab(string.Empty, true);
                }


                // Subscribed only for Tabs and only after loading. From here on, each add, remove,
                // move or replace saves the tabs file.
                AssocitatedCollection.CollectionChanged += AssocitatedCollection_CollectionChanged;
            }
            else if (PathsType == PathTypes.History)
            {
                fwd = MainSettings.Instance.FileViewDesignDefaultPath;
                ListBoxFileViewDesignSource = fwd;

                associtatedCollection = PathsSingleton.Instance.HistoryCollection;
            }
            else if (PathsType == PathTypes.RecentDestinations)
            {
                fwd = MainSettings.Instance.FileViewDesignDefaultPath;
                ListBoxFileViewDesignSource = fwd;

                associtatedCollection = PathsSingleton.Instance.DestinationsCollection;
            }
            else
            {
                fwd = MainSettings.Instance.FileViewDesignDefaultPath;
                ListBoxFileViewDesignSource = fwd;

                AssocitatedCollection = FilesCollection;
            }


            // Drives and Composite bound their own sources above. All other types show
            // AssocitatedCollection.
            if (PathsType != PathTypes.Drives && PathsType != PathTypes.Composite)
            {
                SetBinding(ItemsSourceProperty, new Binding { Source = AssocitatedCollection });
            }

            // SaveTabs marks the selected tab with SortOrder 0 and every other tab with 1. The
            // last tab marked 0 is reselected, and with none marked, the first tab is. This also
            // selects the default tab of a session not restored: AddTab could not select it, as
            // the list was not bound to the collection yet.
            if (PathsType == PathTypes.Tabs)
            {
                int selectedTabIndex = -1;
                foreach (PathData pd in associtatedCollection)
                {
                    if (pd.SortOrder == 0)
                    {
                        selectedTabIndex = Items.IndexOf(pd);
                    }
                }

                SelectOneTab(selectedTabIndex == -1 ? 0 : selectedTabIndex);
            }


            // Unsubscribed in CleanAll. Until then, theme changes reach UpdateTheme for the life
            // of this control.
            Themer.ThemeChanged += Themer_ThemeChanged;

            // Marks the end of Init. SaveTabs and OpenPath behave differently before this point.
            isFullyLoaded = true;
        }

        private void Themer_ThemeChanged(object sender, EventArgs e)
        {
            UpdateTheme();
        }

        /// <summary>
        /// Reset notifications do not trigger a save. Every other kind of change does.
        /// </summary>
        private void AssocitatedCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Reset)
            {
                // Not awaited. The handler returns while the file write may still be running.
                SaveTabsAsync();
            }
        }

        /// <summary>
        /// Does nothing for the listed window names or for an empty list, so an empty tab set never
        /// overwrites the file. Unlike SaveTabs, it does not check isFullyLoaded; it is only
        /// reached from the handler attached after loading.
        /// </summary>
        public async Task SaveTabsAsync()
        {
            if (windowName == "temp1" || windowName == "temp2" || windowName == "1" || windowName == "2")
            {
                return;
            }
            var settingsPath = SettingsManager.GetTabsSettingsFullPath(windowName);
            if (AssocitatedCollection?.Count > 0)
            {
                foreach (PathData pd in associtatedCollection)
                {
                    // 0 marks the last selected tab and 1 marks all others. This is the marker
                    // Init reads back to reselect a tab on restore.
                    pd.SortOrder = pd == lastSelectedTab ? 0 : 1;
                }

                await SettingsManager.SaveToFileAsync(settingsPath, AssocitatedCollection, false);
            }
        }

        /// <summary>
        /// Synchronous and transacted counterpart of SaveTabsAsync, called from CleanAll. It also
        /// waits for isFullyLoaded, so a list closed before Init finished does not write.
        /// </summary>
        public void SaveTabs()
        {
            if (windowName == "temp1" || windowName == "temp2" || windowName == "1" || windowName == "2")
            {
                return;
            }
            if (!isFullyLoaded)
            {
                return;
            }
            var settingsPath = SettingsManager.GetTabsSettingsFullPath(windowName);
            if (AssocitatedCollection?.Count > 0)
            {
                foreach (PathData pd in associtatedCollection)
                {
                    pd.SortOrder = pd == lastSelectedTab ? 0 : 1;
                }

                SettingsManager.SaveToFileTransacted(settingsPath, AssocitatedCollection);
            }
        }

        /// <summary>
        /// Marking the preview handled also marks the bubbling right-button event, so a right click
        /// does not change the selection.
        /// </summary>
        void PathListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


        /// <summary>
        /// Appends the tail of list1, e.g. 10 items with n = 8 skips 2 and adds items 2 to 9.
        /// Math.Max keeps the skip at 0 when list1 is shorter than n.
        /// </summary>
        private void AddLastNFromList1toList2(int n, List<PathData> list1, ref List<PathData> list2)
        {
            list2.AddRange(list1.Skip(Math.Max(0, list1.Count() - n)));
        }

        /// <summary>
        /// Appends the head of list1. Math.Min keeps GetRange in range, e.g. 5 items with n = 8
        /// copies all 5.
        /// </summary>
        private void AddFirstNFromList1toList2(int n, List<PathData> list1, ref List<PathData> list2)
        {
            var count = Math.Min(list1.Count(), n);
            list2.AddRange(list1.GetRange(0, count));
        }

        /// <summary>
        /// Sets the same Project on each element in place and returns the list it was given. A null
        /// list comes back as null.
        /// </summary>
        private List<object> GetAsListAndAssignProject(List<object> col, string project)
        {
            if (col == null)
            {
                return col;
            }
            for (int i = 0; i < col.Count; i++)
            {
                PathData pd = col[i] as PathData;
                pd.Project = project;
            }

            return col;
        }


        /// <summary>
        /// Set on every selection that adds an item, in any PathsType. It is kept when the
        /// selection is cleared, and SaveTabs uses it to pick the tab marked 0.
        /// </summary>
        PathData lastSelectedTab;

        /// <summary>
        /// The tabs are saved before BaseCleanup and before FilesCollection is cleared. Reversing
        /// this order would save nothing, because SaveTabs skips an empty collection.
        /// </summary>
        internal void CleanAll()
        {
            if (PathsType == PathTypes.Tabs)
            {
                this.SaveTabs();
            }

            BaseCleanup();

            DragEnter -= LB_DragEnter;
            Drop -= LB_Drop;
            PreviewMouseLeftButtonDown -= LB_PreviewMouseLeftButtonDown;
            PreviewMouseMove -= LB_PreviewMouseMove;
            PreviewMouseRightButtonDown -= PathListBox_PreviewMouseRightButtonDown;

            if (AssocitatedCollection != null)
            {
                // Detached before the Clear below, so clearing the tabs cannot reach the save
                // handler.
                AssocitatedCollection.CollectionChanged -= AssocitatedCollection_CollectionChanged;
            }

            if (FilesCollection != null)
            {
                FilesCollection.Clear();
            }

            Themer.ThemeChanged -= Themer_ThemeChanged;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // A change that only removes items leaves lastSelectedTab and the current path as they
            // are.
            if (e.AddedItems.Count > 0)
            {
                lastSelectedTab = e.AddedItems[0] as PathData;
            }
            else
            {
                return;
            }

            if (this.PathsType == PathTypes.Tabs)
            {
                if (e.RemovedItems.Count > 0)
                {
                    var pdTemp = e.RemovedItems[0] as PathData;
                    // Stores the left tab's live view state, CurrentPath, in the tab itself. When
                    // that tab is selected again, OpenPath prefers SharedPathStor over rebuilding
                    // a path from FullPath.
                    pdTemp.SharedPathStor = this.CurrentPath;
                }


                OpenTab(lastSelectedTab);

                // Measuring with two different widths gives the second call a new constraint.
                // Together with InvalidateVisual, this makes layout and rendering run again after
                // the tab switch.
                this.Measure(new System.Windows.Size(this.RenderSize.Width, this.RenderSize.Height));
                if (this.RenderSize.Width > 0)
                {
                    this.Measure(new System.Windows.Size(this.RenderSize.Width - 1, this.RenderSize.Height));
                }

                this.InvalidateVisual();
            }
        }


        /// <summary>
        /// Opens items on mouse up rather than down, leaving the down event free to start a drag.
        /// Droplists, scroll bar clicks and clicks outside any item do nothing here.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (PathsType == PathTypes.Droplist)
            {
                return;
            }


            var isScrollBar = cHelper.FindAncestor<ScrollBar>((System.Windows.DependencyObject)e.OriginalSource);
            if (isScrollBar != null)
            {
                return;
            }

            var item = ItemsControl.ContainerFromElement(this, e.OriginalSource as System.Windows.DependencyObject) as ListBoxItem;
            if (item == null)
            {
                return;
            }

            // Left clicks open items in every list except Tabs. Tabs open through
            // OnSelectionChanged instead, and Droplists have already returned above. The content
            // is tried as PathData, then DriveData, ComputerData and PhoneData.
            if (e.ChangedButton == MouseButton.Left && PathsType != PathTypes.Tabs)
            {
                PathData pd = item.Content as PathData;
                if (pd != null)
                {
                    SelectedItem = pd;
                    OpenPath(pd);
                }
                else
                {
                    DriveData drd = item.Content as DriveData;
                    if (drd != null)
                    {
                        var sp = new SharedPath(drd.DrivePath);
                        // A drive opened by click asks the browser to refresh after binding. The
                        // Enter key path in OnKeyDown does not set this.
                        sp.postBindAction = PostBindActions.Refresh;
                        CurrentPath = sp;
                    }
                    else
                    {
                        ComputerData cod = item.Content as ComputerData;
                        if (cod != null)
                        {
                            CurrentPath = new SharedPath(cod.NetworkPath);
                        }
                        else
                        {
                            PhoneData phd = item.Content as PhoneData;
                            if (phd != null)
                            {
                                CurrentPath = new SharedPath(phd.FullPath);
                            }
                        }
                    }
                }
            }
            else if (e.ChangedButton == MouseButton.Middle)
            {
                string path = null;
                // May be null when the window is not an OCWinBase. Each use below is guarded, so
                // the middle click then does nothing.
                var parentWindow = Window.GetWindow(this) as OCWinBase;

                PathData pd = item.Content as PathData;
                if (pd != null)
                {
                    // Alt with middle click removes the entry from Favorites, History or
                    // RecentDestinations. On a tab, it reopens the path as a new tab through the
                    // window's command and closes this one. In every other list, it does nothing.
                    if (Keyboard.Modifiers == ModifierKeys.Alt)
                    {
                        if (PathsType == PathTypes.Favorites
                        || PathsType == PathTypes.RecentDestinations
                        || PathsType == PathTypes.History)
                        {
                            RemovePath(pd);
                        }
                        else if (PathsType == PathTypes.Tabs)
                        {
                            parentWindow?.newTabCommand?.Execute(pd.FullPath, this);
                            RemoveTab(pd);
                        }

                        return;
                    }
                    else if (PathsType == PathTypes.Tabs)
                    {
                        // A plain middle click on a tab closes it. In other lists it collects the
                        // path to open elsewhere.
                        RemoveTab(pd);
                        return;
                    }
                    else
                    {
                        path = pd.FullPath;
                    }
                }
                else
                {
                    DriveData drv = item.Content as DriveData;
                    if (drv != null)
                    {
                        path = drv.DrivePath;
                    }
                    else
                    {
                        ComputerData cod = item.Content as ComputerData;
                        if (cod != null)
                        {
                            path = cod.NetworkPath;
                        }
                        else
                        {
                            PhoneData phd = item.Content as PhoneData;
                            if (phd != null)
                            {
                                path = phd.FullPath;
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(path))
                {
                    // Middle-clicking inside a button tagged "OpenIn1" or "OpenIn2" opens the path
                    // in that browser pane. Any other spot opens it in a new tab.
                    var btn = cHelper.FindAncestor<System.Windows.Controls.Button>((DependencyObject)e.OriginalSource);
                    if (btn != null && btn.Tag != null)
                    {
                        var btnName = btn.Tag as string;
                        if (btnName != null)
                        {
                            if (btnName == "OpenIn1")
                            {
                                if (parentWindow != null)
                                {
                                    parentWindow._browsers?.OpenInPane(1, path, true);
                                }
                                return;
                            }
                            else if (btnName == "OpenIn2")
                            {
                                if (parentWindow != null)
                                {
                                    parentWindow._browsers?.OpenInPane(2, path, true);
                                }
                                return;
                            }
                        }
                    }

                    parentWindow?.newTabCommand?.Execute(path, this);
                }

                return;
            }
        }

        private void OpenTab(PathData pathData)
        {
            OpenPath(pathData);
        }

        /// <summary>
        /// Builds a SharedPath for the item and sets CurrentPath. The Recycle Bin, change views,
        /// UNC paths and "\" are passed through without a disk check. Local paths are checked at
        /// their root first. A SharedPathStor saved on the item wins over all of these. async void,
        /// so callers continue before the background root check finishes.
        /// </summary>
        private async void OpenPath(PathData pathData)
        {
            SharedPath sharedPath = null;

            if (cHelperFiles.IsPathToRecycleBin(pathData.FullPath, true))
            {
                // With the setting on, the Recycle Bin opens in Explorer and this method stops. If
                // starting Explorer fails, the bin opens in the app as the special "%RecycleBin%"
                // path.
                if (Settings.Default.OpenRecycleBinInExplorer)
                {
                    try
                    {
                        Process rb = Process.Start("explorer.exe", "shell:RecycleBinFolder");
                        return;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message);
                        Telemetry.TrackException(ex);
                    }
                }

                sharedPath = new SharedPath("%RecycleBin%", false)
                {
                    PathCheckedState = PathCheckedStates.Special
                };
            }
            else if (cHelperFiles.IsPathToChanges(pathData.FullPath))
            {
                sharedPath = new SharedPath(pathData.FullPath)
                {
                    PathCheckedState = PathCheckedStates.Special
                };
            }
            else if (cHelperFiles.IsUncPath(pathData.FullPath) || pathData.FullPath == "\\")
            {
                sharedPath = new SharedPath(pathData.FullPath);
            }
            else
            {
                try
                {
                    if (string.IsNullOrEmpty(pathData.FullPath))
                    {
                        MyEventAggregator.LogError2("Path is empty", "");
                        return;
                    }
                    // For example, "D:\Work\Docs" gives root "D:\". Only the root's existence is
                    // tested here; the full path is checked inside the branches below.
                    string pathroot = Path.GetPathRoot(pathData.FullPath);
                    var pathCopy = pathData.FullPath;
                    bool pathexists = false;

                    // During startup the check runs on the thread pool and is awaited, so the UI
                    // thread is free while a drive responds. After Init it runs inline.
                    if (isFullyLoaded)
                    {
                        pathexists = cHelperFiles.FileOrFolderExists(pathroot);
                    }
                    else
                    {
                        await Task.Run(async () => pathexists = cHelperFiles.FileOrFolderExists(pathroot));
                    }

                    if (pathexists)
                    {
                        if (pathData.IsFolder)
                        {
                            // Folders go to the deepest existing level through
                            // CheckPathAndReturnParentOnFail. Files become a folder-and-file pair,
                            // so the file can be selected.
                            sharedPath = new SharedPath(cHelperFiles.CheckPathAndReturnParentOnFail(pathCopy));
                        }
                        else
                        {
                            sharedPath = cHelperFiles.ConvertPathToPathFilePair(pathCopy);
                        }
                    }
                    else
                    {
                        // A missing root still navigates to the path and also reports the drive
                        // root as not connected.
                        sharedPath = new SharedPath(pathCopy);
                        MyEventAggregator.LogError2(Properties.Resources.MSG_E_DriveNotConnected, pathroot);
                    }
                }
                catch (ArgumentException ex)
                {
                    // An invalid path leaves sharedPath null. Unless the item has a stored
                    // SharedPathStor, nothing is opened.
                    MyEventAggregator.LogError2(ex.TrimException(), "");
                    Telemetry.TrackException(ex);
                    if (pathData?.FullPath != null)
                    {
                        Telemetry.TrackException(new Exception("For path: " + pathData.FullPath));
                    }
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                }
            }


            // A tab's stored state takes precedence, even when a fresh path was resolved above.
            // Focus moves to the first item only if keyboard focus was already inside the tab
            // strip.
            if (pathData.SharedPathStor != null)
            {
                if (PathsType == PathTypes.Tabs && IsKeyboardFocusWithin)
                {
                    pathData.SharedPathStor.postBindAction = PostBindActions.FocusFirst;
                }
                CurrentPath = pathData.SharedPathStor;
            }
            else if (sharedPath != null)
            {
                // Carries the files chosen for this item, e.g. by GetTabByPath or CreateTab for a
                // file path, so the browser selects them after binding.
                if (pathData.SelectedFiles != null)
                {
                    sharedPath.SelectedFiles = pathData.SelectedFiles;
                }

                sharedPath.postBindAction = PostBindActions.FocusFirst;
                CurrentPath = sharedPath;

                // A one-time hint: it is shown for the first WSL path opened, and the setting is
                // then cleared.
                if (Settings.Default.TipWSL)
                {
                    if (cHelperFiles.IsWSL(sharedPath.path))
                    {
                        MyEventAggregator.InfoMessage(
                            "Press " + ShortcutManager.GetLocalizedShortcut("OpenCMD") +
                                " to open Bash from any folder within \\\\wsl$ ");
                        Settings.Default.TipWSL = false;
                    }
                }
            }
        }

        /// <summary>
        /// Auto-repeat is ignored, so holding Enter opens once. Enter and Delete are always marked
        /// handled, even when no focused item matched.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.IsRepeat)
            {
                return;
            }

            if (e.Key == Key.Enter)
            {
                var DkeyItem = this.GetFocusedLBI();
                if (DkeyItem != null)
                {
                    PathData pd = DkeyItem.Content as PathData;
                    if (pd != null)
                    {
                        OpenPath(pd);
                    }
                    else
                    {
                        DriveData drd = DkeyItem.Content as DriveData;
                        if (drd != null)
                        {
                            // Unlike a mouse click, a drive opened by Enter gets no Refresh
                            // post-bind action.
                            var sp = new SharedPath(drd.DrivePath);
                            CurrentPath = sp;
                        }
                        else
                        {
                            ComputerData cod = DkeyItem.Content as ComputerData;
                            if (cod != null)
                            {
                                CurrentPath = new SharedPath(cod.NetworkPath);
                            }
                            else
                            {
                                PhoneData phd = DkeyItem.Content as PhoneData;
                                if (phd != null)
                                {
                                    CurrentPath = new SharedPath(phd.FullPath);
                                }
                            }
                        }
                    }
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                var DelitemToDelete = this.GetFocusedLBI();
                if (DelitemToDelete != null)
                {
                    var pd = DelitemToDelete.Content as PathData;
                    if (pd != null)
                    {
                        // Delete removes entries only from Favorites, History and
                        // RecentDestinations. In Tabs and the other types the key is swallowed
                        // with no effect.
                        if (PathsType == PathTypes.Favorites
                        || PathsType == PathTypes.History
                        || PathsType == PathTypes.RecentDestinations)
                        {
                            RemovePath(pd);
                        }
                    }
                }

                e.Handled = true;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Handling Left and Right in the preview stops the list's own arrow-key navigation
            // from moving between tabs.
            if (PathsType == PathTypes.Tabs)
            {
                if (e.Key == Key.Left || e.Key == Key.Right)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// P is a screen point for the shell menu. A path that no longer exists prompts the user to
        /// remove the entry instead of showing a menu. "\", "%RecycleBin%", computer names and WSL
        /// roots are exempt from the existence test. Every exception is swallowed, so a failed menu
        /// shows nothing.
        /// </summary>
        public void OpenShellContextMenu(PathData pathData, System.Drawing.Point P, object objAdorn)
        {
            if (pathData == null)
            {
                return;
            }

            try
            {
                if (pathData.FullPath != "\\" && pathData.FullPath != "%RecycleBin%" && !cHelperFiles.FileOrFolderExists(pathData.FullPath) && !cHelperFiles.IsComputerName(pathData.FullPath) && !cHelperFiles.IsWSLRoot(pathData.FullPath))
                {
                    var wantsRemove = new SimpleMessageBox(Properties.Resources.DLG_YN_FavoritesDoesNotExistRemoveIt, MessageBoxButton.YesNo, Properties.Resources.Warning);
                    if (wantsRemove.ShowDialog() == true)
                    {
                        RemovePath(pathData);
                    }
                    return;
                }


                var sc = new StringCollection { pathData.FullPath };
                JamShellContextMenu.OpenShellContextMenu(sc, P, this, objAdorn);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Tabs close through RemoveTab. Elsewhere, the last "%RecycleBin%" entry is kept with an
        /// error message, since IsItUnique counts the copies still in the list.
        /// </summary>
        internal void RemovePath(PathData pathData)
        {
            if (PathsType == PathTypes.Tabs)
            {
                RemoveTab(pathData);
                return;
            }

            if (pathData.FullPath == "%RecycleBin%" && IsItUnique("%RecycleBin%"))
            {
                MyEventAggregator.LogError2("Can't delete Recycle Bin. There is no other way to access it if removed", "");
            }
            else
            {
                AssocitatedCollection.Remove(pathData);
            }

            // Removing an entry under the cross-device path also turns off adding phones at
            // startup.
            if (pathData.FullPath.StartsWith(FavoritesSingleton.CrossDevicePath, StringComparison.OrdinalIgnoreCase))
            {
                Settings.Default.AutoAddPhonesOnStartup = false;
            }
        }

        /// <summary>
        /// Counts exact, case-sensitive FullPath matches among PathData items. True means at most
        /// one copy exists, e.g. one "%RecycleBin%" entry gives a count of 1 and true, and two give
        /// false.
        /// </summary>
        private bool IsItUnique(string fullpath)
        {
            int count = 0;
            for (int index = 0; index < AssocitatedCollection.Count; index++)
            {
                PathData item = AssocitatedCollection[index] as PathData;
                if (item != null)
                {
                    if (item.FullPath == fullpath)
                    {
                        count++;
                    }
                }
            }

            return count <= 1;
        }

        /// <summary>
        /// The index advances only past kept items, because Remove shifts later items down. Each
        /// removed tab's path is pushed for UndoCloseTab, and the kept tab is selected last.
        /// </summary>
        internal void RemoveAllTabsExcept(PathData pathData)
        {
            if (PathsType != PathTypes.Tabs)
            {
                return;
            }

            int index = 0;
            while (index < AssocitatedCollection.Count)
            {
                var item = AssocitatedCollection[index] as PathData;
                if (item != null && item != pathData)
                {
                    PathUndoList.Add(item.FullPath);
                    AssocitatedCollection.Remove(item);
                }
                else
                {
                    index++;
                }
            }

            SelectedItem = pathData;
        }

        /// <summary>
        /// Closes every tab other than the selected one whose AccessedT is older than 12 hours. For
        /// example, at 20:00 the cutoff is 08:00 the same day. AccessedT is refreshed in
        /// UpdateSelectedTab. The count is reported even when it is 0 or nothing is selected.
        /// </summary>
        internal void CloseOldTabs()
        {
            if (PathsType != PathTypes.Tabs)
            {
                return;
            }

            int index = 0;
            int count = 0;
            if (SelectedItem != null)
            {
                var pathData = SelectedItem as PathData;
                if (pathData != null)
                {
                    var halfADayBack = (DateTime.Now.AddHours(-12)).Ticks;
                    while (index < AssocitatedCollection.Count)
                    {
                        var item = AssocitatedCollection[index] as PathData;
                        if (item != null && item != pathData)
                        {
                            if (item.AccessedT < halfADayBack)
                            {
                                PathUndoList.Add(item.FullPath);
                                AssocitatedCollection.Remove(item);
                                count++;
                            }
                            else
                            {
                                index++;
                            }
                        }
                        else
                        {
                            index++;
                        }
                    }
                }
            }

            MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_CloseOldTabs, count.ToString());
        }

        internal void RemoveOtherTabs()
        {
            if (PathsType != PathTypes.Tabs)
            {
                return;
            }

            if (SelectedItem != null)
            {
                var item = SelectedItem as PathData;
                if (item != null)
                {
                    RemoveAllTabsExcept(item);
                }
            }
        }

        /// <summary>
        /// The dialog is prefilled with the alias, or with the file name when no alias is set. A
        /// blank answer clears the alias. Favorites are saved afterwards, so the alias survives a
        /// restart.
        /// </summary>
        internal void EditAlias(PathData pd, object sender)
        {
            var content = !string.IsNullOrWhiteSpace(pd.Alias) ? pd.Alias : pd.FileName;

            var textWindow = new WindowTextInput("", content);

            if (PathsType == PathTypes.Tabs)
            {
                // Tabs use the fixed-Y placement helper and all other lists the plain one, both
                // relative to the sender element.
                Melratra.HelperUI.PlaceDialogOverElementFixY(Window.GetWindow(this), textWindow, sender, true);
            }
            else
            {
                Melratra.HelperUI.PlaceDialogOverElement(Window.GetWindow(this), textWindow, sender, true);
            }


            if (textWindow.ShowDialog() == true)
            {
                if (!string.IsNullOrWhiteSpace(textWindow.ResponseText))
                {
                    pd.Alias = textWindow.ResponseText;
                }
                else
                {
                    pd.Alias = string.Empty;
                }

                pd.UpdateView(true);
                if (PathsType == PathTypes.Favorites)
                {
                    //save Aliases
                    FavoritesSingleton.Instance.Save();
                }
            }
        }

        /// <summary>
        /// Drag state: _startPoint and draggedItem come from the left press, and
        /// _draggedPathDataTemp keeps the dragged item for the after-drop handling in BeginDrag.
        /// </summary>
        System.Windows.Point _startPoint;
        PathData draggedItem;
        PathData _draggedPathDataTemp = null;
        Cursor customCursor = null;

        /// <summary>
        /// Presses on scroll bars or buttons are left alone. Ctrl+click is swallowed, so it changes
        /// no selection. Otherwise it records the start point and the item for a possible drag.
        /// </summary>
        private void LB_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var isScrollBar = cHelper.FindAncestor<ScrollBar>((System.Windows.DependencyObject)e.OriginalSource);
            if (isScrollBar != null)
            {
                return;
            }

            System.Windows.Controls.Button btn = cHelper.FindAncestor<System.Windows.Controls.Button>((System.Windows.DependencyObject)e.OriginalSource);
            if (btn != null)
            {
                return;
            }


            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                e.Handled = true;
                return;
            }

            _startPoint = e.GetPosition(this);
            var item = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as System.Windows.DependencyObject) as ListBoxItem;
            if (item == null)
            {
                return;
            }
            // The exact type must match, so drives, computers, phones and subclasses of PathData
            // cannot be dragged.
            if (e.ClickCount == 1 && item.Content.GetType() == typeof(PathData))
            {
                draggedItem = (PathData)item.Content;
            }
            if (e.ClickCount == 2 && PathsType == PathTypes.Tabs && item.IsSelected)
            {
                // ClickCount must be 2 and the previous press under 300 ms ago, e.g. 250 ms
                // toggles the second browser and 400 ms does not. Clearing draggedItem stops the
                // second press from starting a drag.
                var td = (DateTime.Now - _lastClickTime).TotalMilliseconds;
                if (td < 300)
                {
                    draggedItem = null;
                    e.Handled = true;
                    WindowCommands.ToggleSecondBrowserCommand.Execute("", this);
                }
            }

            _lastClickTime = DateTime.Now;
        }

        /// <summary>
        /// A drag starts once the pointer moves beyond the system drag distance on either axis
        /// while the left button is down. Releasing the button before that cancels the candidate.
        /// </summary>
        private void LB_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (draggedItem == null)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var diff = e.GetPosition(this);
                if (Math.Abs(diff.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    BeginDrag(e);
                }
            }
            else
            {
                draggedItem = null;
            }
        }

        /// <summary>
        /// The "FavoritePath" format carries the PathData. Tabs also add "TabsReference", so a list
        /// in another window can remove the tab from this one. draggedItem is cleared first, so
        /// further mouse moves cannot start a second drag.
        /// </summary>
        private void BeginDrag(MouseEventArgs e)
        {
            PathData pd = draggedItem;

            if (pd == null)
            {
                return;
            }

            _draggedPathDataTemp = pd;

            var dragData = new System.Windows.DataObject("FavoritePath", pd);
            if (PathsType == PathTypes.Tabs)
            {
                dragData.SetData("TabsReference", this);
            }
            draggedItem = null;
            try
            {
                // Without a generated container for the item, no drag starts and the item style is
                // not swapped.
                var pathlbi = (ListBoxItem)(this.ItemContainerGenerator.ContainerFromItem(pd));
                if (pathlbi == null)
                {
                    return;
                }
                pathlbi.Focus();
                Keyboard.Focus(pathlbi);
            }
            catch (Exception)
            {
            }

            // Swaps in a rearrange style for the length of the drag and restores it after
            // DoDragDrop returns.
            var savedItemContainerStyle = ItemContainerStyle;
            if (PathsType == PathTypes.Tabs)
            {
                ItemContainerStyle = Application.Current.Resources["PathItemStyleTabRearrange"] as Style;
            }
            else
            {
                ItemContainerStyle = Application.Current.Resources["PathItemStyleRearrange"] as Style;
            }

            try
            {
                DragDrop.AddGiveFeedbackHandler(this, new GiveFeedbackEventHandler(Drag_GiveFeedback));
                // Blocks until the drop or cancel ends the drag operation.
                DragDropEffects de = DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);

                // If the drag was not cancelled with Escape and the pointer is not over an app
                // window, the path opens in a new temporary window, and a dragged tab is closed
                // here. The window is created at ApplicationIdle, after the drag has fully ended.
                if (!Keyboard.IsKeyDown(Key.Escape))
                {
                    if (!HelperWindow.IsOCUnderCursor())
                    {
                        if (PathsType == PathTypes.Tabs)
                        {
                            RemoveTab(_draggedPathDataTemp);
                        }

                        this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                WindowManager.Instance.CreateTempWindowAndOpenPath(_draggedPathDataTemp.FullPath);
                            })
                            , DispatcherPriority.ApplicationIdle);
                    }
                }

                e.Handled = true;
                ItemContainerStyle = savedItemContainerStyle;
            }
            catch
            {
            }
            finally
            {
                // A new delegate for the same method on the same target compares equal, so this
                // removes the handler added before the drag.
                DragDrop.RemoveGiveFeedbackHandler(this, new GiveFeedbackEventHandler(Drag_GiveFeedback));
                Mouse.OverrideCursor = null;
                customCursor = null;
            }
        }

        /// <summary>
        /// When the target accepts nothing, it draws a text cursor scaled to the screen and DPI.
        /// Over an app window the text explains rearranging, elsewhere it announces a new window.
        /// When drops are accepted, it uses customCursor if set, or else the default cursors.
        /// </summary>
        private void Drag_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (e.Effects == System.Windows.DragDropEffects.None)
            {
                e.UseDefaultCursors = false;
                var ratio = HelperUI.GetScreenScaleFromElementPosition(Window.GetWindow(this), this);
                var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                string text2;
                if (HelperWindow.IsOCUnderCursor())
                {
                    text2 = Properties.Resources.Cursor_DragToRearrangeLine1 + Environment.NewLine + Properties.Resources.Cursor_DragToRearrangeLine2;
                }
                else
                {
                    text2 = Properties.Resources.Cursor_NewWindow;
                }

                var cursor = CursorHelper.CreateCursorText(
                                 text2,
                                 ratio,
                                 dpi);

                Mouse.SetCursor(cursor);
            }
            else
            {
                if (customCursor != null)
                {
                    e.UseDefaultCursors = false;
                    Mouse.SetCursor(customCursor);
                }
                else
                {
                    e.UseDefaultCursors = true;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Items dragged from this same list get no effect. File drops from elsewhere are accepted
        /// with all effects, and other data is refused.
        /// </summary>
        private void LB_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("FavoritePath") && sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                if (!e.Data.GetDataPresent(DataFormats.FileDrop) || sender == e.Source)
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    e.Effects = DragDropEffects.All;
                }
            }
        }

        /// <summary>
        /// Routes a drop. Dragged path items go to ListViewDrop in every list but Drives. File
        /// drops into a Droplist go to the droplist helper. A single folder dropped on a tagged
        /// Rectangle is added to the group named by the tag. Anything else goes to DropToListBox
        /// with the item under the pointer.
        /// </summary>
        private void LB_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("FavoritePath") && PathsType != PathTypes.Drives)
            {
                ListViewDrop(sender, e);
            }
            else if (PathsType == PathTypes.Droplist && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                DragDropHelper.DropToDroplist(AssocitatedCollection, null, e);
            }
            else if (e.OriginalSource is System.Windows.Shapes.Rectangle rect && rect.Tag != null)
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    try
                    {
                        var project = rect.Tag.ToString();
                        string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                        if (files.Length == 1)
                        {
                            if (cHelperFiles.DirectoryExists(files[0]))
                            {
                                //as this is Drop from Explorer so that  "Project" should be carried over to new item
                                PathData pd = new PathData(files[0], project, string.Empty, FSITypes.Folder);

                                //insert the added path after the last path item of the same project
                                int projLastIndex = -1;
                                for (int i = 0; i < AssocitatedCollection.Count; i++)
                                {
                                    PathData pdlistitem = AssocitatedCollection[i] as PathData;
                                    if (pdlistitem != null)
                                    {
                                        if (pdlistitem.Project == project)
                                        {
                                            projLastIndex = i;
                                        }
                                    }
                                }

                                // Inserts after the group's last item. For example, [A, A, B, B]
                                // with project A gives index 1, so the new item goes in at 2.
                                // Project B ends the list, and an unknown project is not found;
                                // both append.
                                if (projLastIndex != -1 && projLastIndex != AssocitatedCollection.Count - 1)
                                {
                                    AssocitatedCollection.Insert(projLastIndex + 1, pd);
                                }
                                else
                                {
                                    AssocitatedCollection.Add(pd);
                                }
                            }
                            else
                            {
                                MyEventAggregator.LogError2("Only folders can be added to favorites", "");
                            }
                        }
                        else
                        {
                            MyEventAggregator.LogError2("Only individual folders can be added to favorites", "");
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
                var item = cHelper.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
                DragDropHelper.DropToListBox(this, item, e);
            }
        }

        /// <summary>
        /// Computes a target index Num. -100 means no target and ends the method, and -1 means
        /// append. The source is removed and reinserted with notifications paused. A source that is
        /// not in this collection is inserted as a clone instead.
        /// </summary>
        private void ListViewDrop(object sender, DragEventArgs e)
        {
            bool removeFromOirignalCollection = true;

            PathData source = e.Data.GetData("FavoritePath") as PathData;
            PathData cloned = null;

            // -1 when the item was dragged from another list, such as a tab from another window.
            // The final step uses this to remove it from that list.
            int currIndex = AssocitatedCollection.IndexOf(source);

            var item = cHelper.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);

            var Num = -100;

            string newProject = "Default";

            // Dropping onto a drive, computer or phone item does nothing.
            if (item != null && item.Content.GetType() != typeof(PathData))
            {
                return;
            }


            if (item != null)
            {
                PathData pd = (PathData)this.ItemContainerGenerator.ItemFromContainer(item);
                int newIndex = AssocitatedCollection.IndexOf(pd);
                newProject = pd.Project;

                //!!Need to change Project name before inserting!!
                source.Project = newProject;

                // Removing the source shifts later items down, so a move downwards subtracts one.
                // For example, source 1 and target 4 give Num 3, which after removal is the
                // target's old slot, just above it. Source 4 and target 1 give Num 1.
                int increaseAfterRemove = 0;
                if (currIndex != -1 && currIndex < newIndex)
                {
                    increaseAfterRemove = -1;
                }

                Num = newIndex + increaseAfterRemove;
            }
            else
            {
                //drop on the Drop as last element -> move to the end of the list
                var x = e.OriginalSource as FrameworkElement;
                var tag = x?.Tag as string;
                if (tag != null)
                {
                    if (tag == "DropAsLastBorder")
                    {
                        // For a source already in this list, e.g. 5 items give Num 4. After
                        // removal the count is 4, so the insert lands at the end.
                        Num = AssocitatedCollection.Count - 1;
                    }
                    else
                    {
                        //drop on the drop target header -> move to the end of this group
                        int toEndOfGroupInd = -1;
                        // Finds the last index of the tagged group. If the source lies before it,
                        // removal shifts that index down, so Num = end lands after it. For
                        // example, source 1 with the group ending at 5 inserts at 5 after removal.
                        // A tag matching no item gives -1 and Num 0.
                        for (int i = 0; i < AssocitatedCollection.Count; i++)
                        {
                            PathData pdlistitem = AssocitatedCollection[i] as PathData;
                            if (pdlistitem != null)
                            {
                                if (pdlistitem.Project == tag)
                                {
                                    toEndOfGroupInd = i;
                                }
                            }
                        }

                        source.Project = tag;

                        if (currIndex < toEndOfGroupInd)
                        {
                            Num = toEndOfGroupInd;
                        }
                        else
                        {
                            Num = toEndOfGroupInd + 1;
                        }

                    }
                }
                else
                {
                    // With no item, tagged element or button under the pointer, Favorites ignore
                    // the drop and other lists append.
                    if (PathsType == PathTypes.Favorites)
                    {
                        return;
                    }
                    else
                    {
                        if (PathsType == PathTypes.Tabs)
                        {
                            var btn = cHelper.FindAncestor<System.Windows.Controls.Button>((DependencyObject)e.OriginalSource);
                            if (btn != null)
                            {
                                // Dropping a tab on a button duplicates it at the end and leaves
                                // the original in place.
                                cloned = new PathData(source.FullPath, true, true);
                                Num = -1;
                                removeFromOirignalCollection = false;
                            }
                            else
                            {
                                Num = -1;
                            }
                        }
                    }
                }
            }

            // Also reached by lists other than Favorites and Tabs when no item or tagged element
            // was under the pointer.
            if (Num == -100)
            {
                return;
            }

            try
            {
                AssocitatedCollection.DisableNotifications();

                if (removeFromOirignalCollection)
                {
                    // Remove fails when the source belongs to another list. A fresh PathData for
                    // the same path is then inserted in the target group instead of the foreign
                    // object.
                    var ok = AssocitatedCollection.Remove(source);
                    if (!ok)
                    {
                        cloned = new PathData(source.FullPath, PathsType == PathTypes.Tabs, true);
                        cloned.Project = newProject;
                    }
                }

                if (Num == -1)
                {
                    // Count is read after removal. For example, moving one of 5 items to the end
                    // inserts at 4.
                    Num = AssocitatedCollection.Count();
                }

                if (cloned != null)
                {
                    AssocitatedCollection.Insert(Num, cloned);
                }
                else
                {
                    AssocitatedCollection.Insert(Num, source);
                }



                AssocitatedCollection.EnableNotifications();

                if (cloned != null)
                {
                    SelectedItem = cloned;
                }
                else
                {
                    SelectedItem = source;
                }

                // Refreshes the view and flushes the dispatcher after the notifications are
                // re-enabled and the selection is set, so the moved item shows in its new place.
                AssocitatedCollection.Refresh();
                DispatcherHelper.FlushDispatcher(this);


                e.Handled = true;
            }
            catch (Exception)
            {
            }

            // A tab moved from another window's list is closed there, so moving between windows
            // does not leave a copy behind. Clones made by dropping on a button skip this, because
            // removeFromOirignalCollection is false.
            if (removeFromOirignalCollection && currIndex == -1)
            {
                if (e.Data.GetDataPresent("TabsReference"))
                {
                    try
                    {
                        var tl = e.Data.GetData("TabsReference") as PathListBox;
                        tl.RemoveTab(source);
                    }
                    catch (Exception ex)
                    {
                        Telemetry.TrackException(ex);
                    }
                }
            }
        }



        private ICommand createFavGroupCommand;

        /// <summary>
        /// Created on first access and cached. Each binding then shares one RelayCommand that calls
        /// the private Execute method.
        /// </summary>
        public ICommand CreateFavGroupCommand
        {
            get
            {
                if (createFavGroupCommand == null)
                {
                    createFavGroupCommand = new RelayCommand(
                        param => CreateFavGroupCommand_Execute(param),
                        param => this.CreateFavGroupCommand_CanExecute
                        );
                }
                return createFavGroupCommand;
            }
        }

        /// <summary>
        /// RelayCommand reads this property, so the command is always enabled. The other command
        /// properties below follow the same pattern.
        /// </summary>
        public bool CreateFavGroupCommand_CanExecute
        {
            get
            {
                return true;
            }
        }

        private void CreateFavGroupCommand_Execute(object param)
        {
            var strParam = param != null ? (string)param : "";
            CreateFavGroup();
        }

        /// <summary>
        /// A group exists only as the Project value of its items. A new group is made by asking for
        /// a name and adding the current path with that Project. The characters &lt;, &gt; and |
        /// are stripped, e.g. "Work|2" becomes "Work2". The dialog sits over the NewGroupBtn button
        /// when it is found.
        /// </summary>
        public void CreateFavGroup(string project = "")
        {
            WindowTextInput inputWindow = new WindowTextInput("", "");
            var win = Window.GetWindow(this);
            inputWindow.Owner = win;

            //dialog position and width
            var btn = HelperUI.FindChild<System.Windows.Controls.Button>(win, "NewGroupBtn");
            if (btn != null)
            {
                inputWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                var rect = HelperUI.GetPositionOverElement(btn, this, true);
                inputWindow.Left = rect.X;
                inputWindow.Top = rect.Y;
                inputWindow.MinWidth = rect.Width;
            }


            if (inputWindow.ShowDialog() == true)
            {
                var Text = inputWindow.ResponseText;
                Text = Text.Replace("<", "");
                Text = Text.Replace(">", "");
                Text = Text.Replace("|", "");
                AddPathToFavs(Text);
            }
        }



        private ICommand addClipboardPathCommand;

        public ICommand AddClipboardPathCommand
        {
            get
            {
                if (addClipboardPathCommand == null)
                {
                    addClipboardPathCommand = new RelayCommand(
                        param => AddClipboardPathCommand_Execute(param),
                        param => this.AddClipboardPathCommand_CanExecute
                        );
                }
                return addClipboardPathCommand;
            }
        }

        public bool AddClipboardPathCommand_CanExecute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Strips surrounding quotes and then spaces, e.g. "\"C:\Temp\"" becomes "C:\Temp". The tab
        /// may go after the current one and is selected. Clipboard or path errors are swallowed.
        /// </summary>
        private void AddClipboardPathCommand_Execute(object param)
        {

            try
            {
                string path = Clipboard.GetText();
                if (string.IsNullOrWhiteSpace(path))
                {
                    return;
                }
                path = path.Trim(new char[] { '"' }).Trim(new char[] { ' ' });

                CreateTab(path, false, true);
            }
            catch (Exception)
            {

            }
        }

        private ICommand addTabCommand;

        public ICommand AddTabCommand
        {
            get
            {
                if (addTabCommand == null)
                {
                    addTabCommand = new RelayCommand(
                        param => AddTabCommand_Execute(param),
                        param => this.AddTabCommand_CanExecute
                        );
                }
                return addTabCommand;
            }
        }

        public bool AddTabCommand_CanExecute
        {
            get
            {
                return true;
            }
        }

        private void AddTabCommand_Execute(object param)
        {
            var path = param != null ? (string)param : "";

            AddTab(path);
        }

        /// <summary>
        /// An empty path places the tab at the end. A given path is selected only when
        /// SwitchToNewTab is on. For an empty path, or with forceOpenDefault, the default folder is
        /// used when cloning is off and a default path is set, or when forced. Otherwise the
        /// current path is used if its folder exists, else "\". These cases always switch. For
        /// example, AddTab() with cloning on and an existing current folder D:\Work opens D:\Work
        /// at the end and selects it.
        /// </summary>
        internal void AddTab(string path = "", bool forceOpenDefault = false)
        {
            var placeAtEnd = string.IsNullOrEmpty(path);
            //switch to the new tab only if stated. Do not switch for empty string or path to prevent jump-back to be broken.
            var switchTo = Settings.Default.SwitchToNewTab && !string.IsNullOrEmpty(path);

            if (path == string.Empty || forceOpenDefault)
            {
                if ((!Settings.Default.NewTabClonesCurrent && !string.IsNullOrEmpty(Settings.Default.DefaultPath)) || forceOpenDefault)
                {
                    path = cHelperFiles.GetDefaultFolderOrThisPC();
                }

                if (path == string.Empty)
                {
                    if (CurrentPath != null && cHelperFiles.DirectoryExists(CurrentPath.path))
                    {
                        path = this.CurrentPath.path;
                    }
                    else
                    {
                        path = "\\";
                    }
                }

                switchTo = true;
            }

            CreateTab(path, placeAtEnd, switchTo);
        }

        private ICommand addTabAndSelectCommand;

        public ICommand AddTabAndSelectCommand
        {
            get
            {
                if (addTabAndSelectCommand == null)
                {
                    addTabAndSelectCommand = new RelayCommand(
                        param => AddTabAndSelectCommand_Execute(param),
                        param => this.AddTabAndSelectCommand_CanExecute
                        );
                }
                return addTabAndSelectCommand;
            }
        }

        public bool AddTabAndSelectCommand_CanExecute
        {
            get
            {
                return true;
            }
        }

        private void AddTabAndSelectCommand_Execute(object param)
        {
            var path = param != null ? (string)param : "";

            CreateTabOrSwitch(path);
        }

        private ICommand addCurrentPathCommand;

        public ICommand AddCurrentPathCommand
        {
            get
            {
                if (addCurrentPathCommand == null)
                {
                    addCurrentPathCommand = new RelayCommand(
                        param => AddCurrentPathCommand_Execute(param),
                        param => this.AddCurrentPathCommand_CanExecute
                        );
                }
                return addCurrentPathCommand;
            }
        }

        public bool AddCurrentPathCommand_CanExecute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// In Tabs this opens a new tab the AddTab() way. In other lists the parameter names the
        /// group that receives the current path.
        /// </summary>
        private void AddCurrentPathCommand_Execute(object param)
        {
            var strParam = param != null ? (string)param : "";
            if (PathsType == PathTypes.Tabs)
            {
                AddTab();
            }
            else
            {
                AddPathToFavs(strParam);
            }
        }

        /// <summary>
        /// With no CurrentPath, it navigates to the default folder and adds nothing. The Recycle
        /// Bin path is never added. The new entry goes after the group's last item, the same way as
        /// a dropped folder in LB_Drop.
        /// </summary>
        public void AddPathToFavs(string project = "")
        {
            if (CurrentPath == null)
            {
                var defF = cHelperFiles.GetDefaultFolderOrThisPC();
                CurrentPath = new SharedPath(defF);
                return;
            }

            if (CurrentPath.path.Equals("%RecycleBin%"))
            {
                return;
            }

            if (AssocitatedCollection == null)
            {
                return;
            }

            PathData pd = new PathData(CurrentPath.path, project, string.Empty, FSITypes.Folder);
            pd.PathHistoryInit();

            //insert the added path after the last path item of the same project
            int projLastIndex = -1;
            for (int i = 0; i < AssocitatedCollection.Count; i++)
            {
                PathData pdlistitem = AssocitatedCollection[i] as PathData;
                if (pdlistitem != null)
                {
                    if (pdlistitem.Project == project)
                    {
                        projLastIndex = i;
                    }
                }
            }

            if (projLastIndex != -1 && projLastIndex != AssocitatedCollection.Count - 1)
            {
                AssocitatedCollection.Insert(projLastIndex + 1, pd);
            }
            else
            {
                AssocitatedCollection?.Add(pd);
            }


            if (PathsType == PathTypes.Tabs)
            {
                this.SelectedItem = pd;
            }
        }

        /// <summary>
        /// Accepts existing folders, "\", computer names, "%RecycleBin%" and WSL paths as folder
        /// tabs. With CreateTabAfterCurrent, the tab goes right after the selected one unless that
        /// is the last tab or none is selected. An existing file opens a tab on its folder with the
        /// file selected, always appended and selected. Anything else only reports an error.
        /// </summary>
        private void CreateTab(string path, bool placeAtEnd, bool switchTo)
        {
            if (cHelperFiles.DirectoryExists(path) || path == "\\" || cHelperFiles.IsComputerName(path)
                || path == "%RecycleBin%" || cHelperFiles.IsWSL(path))
            {
                PathData pd = new PathData(path, true, true);
                //simple if last index
                if (Settings.Default.CreateTabAfterCurrent && !placeAtEnd)
                {
                    int index = this.SelectedIndex;
                    if (index != -1 && index != this.Items.Count - 1)
                    {
                        AssocitatedCollection?.Insert(index + 1, pd);
                        if (switchTo)
                        {
                            SelectedItem = pd;
                        }
                        return;
                    }
                }

                AssocitatedCollection?.Add(pd);
                if (switchTo)
                {
                    SelectedItem = pd;
                }
            }
            else if (cHelperFiles.FileExists(path))
            {
                try
                {
                    var f = Path.GetDirectoryName(path);
                    PathData pd = new PathData(f, true, true);
                    pd.SelectedFiles.Add(path);
                    AssocitatedCollection?.Add(pd);
                    this.SelectedItem = pd;
                }
                catch
                {

                }
            }
            else
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_FolderDoesNotExist, "");
            }
        }

        /// <summary>
        /// Creates new tab or switches to existing one with the same path
        /// </summary>
        /// <param name="path"></param>
        internal void CreateTabOrSwitch(string path)
        {
            var tab = GetTabByPath(path, false);
            if (tab == null)
            {
                CreateTab(path, true, true);
            }
            else
            {
                //select file for this path
                var selectedItem = this.SelectedItem as PathData;
                // If the matching tab is already selected, reselecting would not trigger
                // OnSelectionChanged. So the path is set again directly, carrying the file to
                // select.
                if (selectedItem != null && selectedItem.FullPath == tab.FullPath)
                {
                    var sp = new SharedPath(selectedItem.FullPath);
                    if (cHelperFiles.FileExists(path))
                    {
                        sp.SelectedFile = path;
                    }

                    CurrentPath = sp;
                }
                else
                {
                    this.SelectedItem = tab;
                }
            }
        }

        /// <summary>
        /// A file path matches the tab on its folder, ignoring case. The file is then stored as the
        /// tab's selection: in SharedPathStor when present, else in the tab's SelectedFiles. This
        /// mirrors the order OpenPath reads them in. Errors are recorded and give null.
        /// </summary>
        private PathData GetTabByPath(string path, bool isFile)
        {
            if (AssocitatedCollection == null)
            {
                return null;
            }

            try
            {
                string sel = null;
                if (cHelperFiles.FileExists(path))
                {
                    sel = path;
                    path = Path.GetDirectoryName(path);
                }

                foreach (PathData f in AssocitatedCollection)
                {
                    if (f.FullPath.Equals(path, StringComparison.OrdinalIgnoreCase))
                    {
                        if (sel != null)
                        {
                            if (f.SharedPathStor != null)
                            {
                                f.SharedPathStor.SelectedFiles.Clear();
                                f.SharedPathStor.SelectedFiles.Add(sel);
                            }
                            else
                            {
                                f.SelectedFiles.Clear();
                                f.SelectedFiles.Add(sel);
                            }
                        }
                        return f;
                    }
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }

            return null;
        }


        private ICommand renameProjectCommand;

        public ICommand RenameProjectCommand
        {
            get
            {
                if (renameProjectCommand == null)
                {
                    renameProjectCommand = new RelayCommand(
                        param => RenameProjectCommand_Execute(param),
                        param => this.RenameProjectCommand_CanExecute
                        );
                }
                return renameProjectCommand;
            }
        }

        public bool RenameProjectCommand_CanExecute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// param is a group header button whose Tag holds the group name. The dialog is placed over
        /// the header's DockPanel. Without one, it goes near the cursor: the screen pixels are
        /// converted to WPF units, then offset 30 right and 40 up. Invalid path characters stop the
        /// rename with a message. A blank name renames nothing, but the view is still refreshed.
        /// </summary>
        private void RenameProjectCommand_Execute(object param)
        {
            if (param == null)
            {
                return;
            }
            var button = (System.Windows.Controls.Button)param;
            var txt = button.Tag.ToString();
            // open input box
            WindowTextInput inputWindow = new WindowTextInput("", txt);

            var win = Window.GetWindow(this);
            inputWindow.Owner = win;

            //dialog position and width
            var btn = HelperUI.FindChild<System.Windows.Controls.Button>(win, "NewGroupBtn");
            var dp = cHelper.FindAncestor<DockPanel>(button);
            if (dp != null)
            {
                inputWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                var rect = HelperUI.GetPositionOverElement(dp, this, true);
                inputWindow.Left = rect.X;
                inputWindow.Top = rect.Y;
                inputWindow.MinWidth = rect.Width;
            }
            else
            {
                Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
                System.Windows.Point mouse = m.Transform(new System.Windows.Point(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y));

                inputWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                inputWindow.Left = mouse.X + 30;
                inputWindow.Top = mouse.Y - 40;
            }

            if (inputWindow.ShowDialog() == true)
            {
                if (cHelperFiles.ContainsInvalidPathCharacters(inputWindow.ResponseText))
                {
                    // check if input contains invalid characters
                    MessageBox.Show(Properties.Resources.DLG_E_UseLettersAndNumbersOnly);
                    return;
                }
                if (!string.IsNullOrWhiteSpace(inputWindow.ResponseText))
                {
                    RenameList(txt, inputWindow.ResponseText);
                }
                var CollView = (CollectionView)CollectionViewSource.GetDefaultView(AssocitatedCollection);
                CollView.Refresh();
            }
        }

        private ICommand removeTabCommand;

        public ICommand RemoveTabCommand
        {
            get
            {
                if (removeTabCommand == null)
                {
                    removeTabCommand = new RelayCommand(
                        param => RemoveTabCommand_Execute(param),
                        param => this.RemoveTabCommand_CanExecute
                        );
                }
                return removeTabCommand;
            }
        }

        public bool RemoveTabCommand_CanExecute
        {
            get
            {
                return true;
            }
        }

        private void RemoveTabCommand_Execute(object param)
        {
            // Accepts any FileFolderDataBase, so the command parameter can be whichever item the
            // tab template passes.
            FileFolderDataBase pdtab = param as FileFolderDataBase;
            if (pdtab != null)
            {
                RemoveTab(pdtab);
            }
        }

        private ICommand deleteGroupCommand;

        public ICommand DeleteGroupCommand
        {
            get
            {
                if (deleteGroupCommand == null)
                {
                    deleteGroupCommand = new RelayCommand(
                        param => DeleteGroupCommand_Execute(param),
                        param => this.DeleteGroupCommand_CanExecute
                        );
                }
                return deleteGroupCommand;
            }
        }

        public bool DeleteGroupCommand_CanExecute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Walks backwards, so removing an item does not shift the ones still to visit. The last
        /// "%RecycleBin%" survives the loop. For example, a group holding two bins, with none
        /// elsewhere: the first bin reached sees a count of 2 and is removed, and the second sees 1
        /// and is kept with the error.
        /// </summary>
        private void DeleteGroupCommand_Execute(object param)
        {
            string projectName = (string)param;
            var wasError = false;
            for (int index = AssocitatedCollection.Count - 1; index >= 0; index--)
            {
                PathData item = AssocitatedCollection[index] as PathData;
                if (item != null)
                {
                    if (item.Project == projectName)
                    {
                        if (item.FullPath != "%RecycleBin%" || !IsItUnique("%RecycleBin%"))
                        {
                            AssocitatedCollection.Remove(item);
                        }
                        else
                        {
                            wasError = true;
                        }
                    }
                }
            }

            if (wasError)
            {
                MyEventAggregator.LogError2("The last Recycle Bin can't be deleted. Drag-move it to another group first", "");
            }
        }

        private ICommand openGroupContextMenuCommand;

        public ICommand OpenGroupContextMenuCommand
        {
            get
            {
                if (openGroupContextMenuCommand == null)
                {
                    openGroupContextMenuCommand = new RelayCommand(
                        param => OpenGroupContextMenuCommand_Execute(param),
                        param => this.OpenGroupContextMenuCommand_CanExecute
                        );
                }
                return openGroupContextMenuCommand;
            }
        }

        public bool OpenGroupContextMenuCommand_CanExecute
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// param is the group header button, and its Tag gives the project name. Rename receives
        /// the button itself, because RenameProjectCommand reads both the Tag and the position.
        /// Delete receives only the name. The four move items call the Group* methods through click
        /// handlers that capture the name.
        /// </summary>
        private void OpenGroupContextMenuCommand_Execute(object param)
        {
            var ProjectName = param != null ? (string)((System.Windows.Controls.Button)param).Tag : "";

            var mnu = new AcrylicContextMenu
            {
                PlacementTarget = (FrameworkElement)param,
                Placement = PlacementMode.Right
            };
            mnu.FixMenuAlignment();

            var mnuRename = new System.Windows.Controls.MenuItem();
            mnuRename.Header = Properties.Resources.Menu_FavoritesGroup_Rename;
            mnuRename.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE8AC");
            mnuRename.Command = RenameProjectCommand;
            mnuRename.CommandParameter = param;
            mnu.Items.Add(mnuRename);
            mnu.Items.Add(new Separator());

            var mnuMUp = new System.Windows.Controls.MenuItem();
            mnuMUp.Header = Properties.Resources.Menu_FavoritesGroup_MoveUp;
            mnuMUp.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE74A");
            mnuMUp.Click += (a, b) =>
            {
                GroupMoveUp(ProjectName); ;
            };
            mnuMUp.CommandParameter = ProjectName;
            mnu.Items.Add(mnuMUp);
            var mnuMDn = new System.Windows.Controls.MenuItem();
            mnuMDn.Header = Properties.Resources.Menu_FavoritesGroup_MoveDown;
            mnuMDn.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE74B");
            mnuMDn.Click += (a, b) =>
            {
                GroupMoveDown(ProjectName);
            };
            mnuMDn.CommandParameter = ProjectName;
            mnu.Items.Add(mnuMDn);
            var mnuMTop = new System.Windows.Controls.MenuItem();
            mnuMTop.Header = Properties.Resources.Menu_FavoritesGroup_MoveToTop;
            mnuMTop.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE898");
            mnuMTop.Click += (a, b) =>
            {
                GroupMoveTop(ProjectName);
            };
            mnuMTop.CommandParameter = ProjectName;
            mnu.Items.Add(mnuMTop);
            var mnuMBottom = new System.Windows.Controls.MenuItem();
            mnuMBottom.Header = Properties.Resources.Menu_FavoritesGroup_MoveToBottom;
            mnuMBottom.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE896");
            mnuMBottom.Click += (a, b) =>
            {
                GroupMoveBottom(ProjectName);
            };
            mnuMBottom.CommandParameter = ProjectName;
            mnu.Items.Add(mnuMBottom);

            mnu.Items.Add(new Separator());

            var mnuDelete = new System.Windows.Controls.MenuItem();
            mnuDelete.Header = Properties.Resources.Menu_FavoritesGroup_Delete;
            mnuDelete.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE74D");
            mnuDelete.Command = DeleteGroupCommand;
            mnuDelete.CommandParameter = ProjectName;
            mnu.Items.Add(mnuDelete);

            mnu.ShowMenu(false);
        }


        /// <summary>
        /// Finds the group's first item. If that is at index 0, or the group is missing, nothing
        /// moves. The group before it is the neighbour, and each of this group's items is moved in
        /// turn to the neighbour's first index. For example, [A, A, B, B] moving B gives [B, A, A,
        /// B], then [B, B, A, A].
        /// </summary>
        private void GroupMoveUp(string projectName)
        {
            AssocitatedCollection.DisableNotifications();

            int index = -1;
            for (int i = 0; i < AssocitatedCollection.Count; i++)
            {
                PathData pd = AssocitatedCollection[i] as PathData;
                if (pd != null)
                {
                    if (pd.Project == projectName)
                    {
                        index = i;
                        break;
                    }
                }
            }

            if (index < 1)
            {
                AssocitatedCollection.Refresh();
                return;
            }

            var switchWithProject = (AssocitatedCollection[index - 1] as PathData)?.Project;

            for (int indexUp = 0; indexUp < AssocitatedCollection.Count; indexUp++)
            {
                PathData pd = AssocitatedCollection[indexUp] as PathData;
                if (pd == null)
                {
                    continue;
                }

                if (pd.Project == switchWithProject)
                {
                    int insertIndex = indexUp;
                    for (int toInd = indexUp; toInd < AssocitatedCollection.Count; toInd++)
                    {
                        if ((((AssocitatedCollection[toInd]) as PathData).Project == projectName))
                        {
                            var pdi = (FileFolderDataBase)AssocitatedCollection[toInd];
                            AssocitatedCollection.RemoveAt(toInd);

                            AssocitatedCollection.Insert(insertIndex, pdi);
                            insertIndex++;
                        }
                    }


                    FavoritesSingleton.Instance.FavoritesRefresh();

                    break;
                }
            }

            AssocitatedCollection.Refresh();
        }

        /// <summary>
        /// Records the group's items and its last index. If the group already ends the list,
        /// nothing moves. The group right after it is the neighbour. After removing this group's
        /// items, it finds the neighbour's last index and reinserts after it in the same order. For
        /// example, [A, A, B, C] moving A gives [B, C], then [B, A, A, C].
        /// </summary>
        private void GroupMoveDown(string projectName)
        {
            AssocitatedCollection.DisableNotifications();

            int index = -1;
            List<PathData> projectPathData = new List<PathData>();

            int i;
            for (i = 0; i < AssocitatedCollection.Count; i++)
            {
                PathData pd = AssocitatedCollection[i] as PathData;
                if (pd != null)
                {
                    if (pd.Project == projectName)
                    {
                        projectPathData.Add(pd);
                        index = i;
                    }
                }
            }

            if (index == AssocitatedCollection.Count - 1)
            {
                AssocitatedCollection.Refresh();
                return;
            }

            var switchWithProjectAt = (AssocitatedCollection[index + 1] as PathData)?.Project;

            for (int j = 0; j < projectPathData.Count; j++)
            {
                AssocitatedCollection.Remove(projectPathData[j]);
            }

            for (int indexDown = 0; indexDown < AssocitatedCollection.Count; indexDown++)
            {
                PathData pd = AssocitatedCollection[indexDown] as PathData;
                if (pd == null)
                {
                    continue;
                }
                if (pd.Project == switchWithProjectAt)
                {
                    index = indexDown;
                }
            }

            for (i = 0; i < projectPathData.Count; i++)
            {
                AssocitatedCollection.Insert(index + i + 1, projectPathData[i]);
            }

            AssocitatedCollection.Refresh();

            FavoritesSingleton.Instance.FavoritesRefresh();

        }


        /// <summary>
        /// Moves each matching item to the next top slot. Items before i only change places among
        /// themselves, so the scan continues correctly. For example, [B, A, B, A] becomes [A, B, B,
        /// A] and then [A, A, B, B].
        /// </summary>
        private void GroupMoveTop(string projectName)
        {
            int insertAt = 0;

            AssocitatedCollection.DisableNotifications();
            for (int i = 0; i < AssocitatedCollection.Count; i++)
            {
                PathData pd = AssocitatedCollection[i] as PathData;
                if (pd != null)
                {
                    FileFolderDataBase pdItem = AssocitatedCollection[i];
                    if (pd.Project == projectName)
                    {
                        AssocitatedCollection.RemoveAt(i);
                        AssocitatedCollection.Insert(insertAt, pdItem);
                        insertAt++;
                    }
                }
            }

            AssocitatedCollection.Refresh();

            FavoritesSingleton.Instance.FavoritesRefresh();
        }


        /// <summary>
        /// Collects and removes the group's items, without advancing past a removal, then appends
        /// them in their original order. For example, [A, B, A, C] moving A gives [B, C, A, A].
        /// </summary>
        private void GroupMoveBottom(string projectName)
        {
            List<FileFolderDataBase> itemsToMove = new List<FileFolderDataBase>();
            int i = 0;
            AssocitatedCollection.DisableNotifications();
            while (i < AssocitatedCollection.Count)
            {
                PathData pd = AssocitatedCollection[i] as PathData;
                if (pd != null)
                {
                    if (pd.Project == projectName)
                    {
                        itemsToMove.Add(pd);
                        AssocitatedCollection.Remove(pd);
                        continue;
                    }
                }
                i++;
            }

            AssocitatedCollection.AddRange(itemsToMove);

            AssocitatedCollection.Refresh();

            FavoritesSingleton.Instance.FavoritesRefresh();
        }

        /// <summary>
        /// Renames by rewriting Project on every item of the old group. Favorites are saved, so the
        /// new group name persists.
        /// </summary>
        private void RenameList(string oldname, string newname)
        {
            foreach (PathData pt in AssocitatedCollection)
            {
                if (pt.Project == oldname)
                {
                    pt.Project = newname;
                }
            }


            if (PathsType == PathTypes.Favorites)
            {
                FavoritesSingleton.Instance.Save();
            }
        }



        public SharedPath CurrentPath
        {
            get { return (SharedPath)GetValue(CurrentPathProperty); }
            set { SetValue(CurrentPathProperty, value); }
        }


        /// <summary>
        /// Null or blank paths are ignored. In Tabs, each navigation in the bound browser updates
        /// the selected tab's path.
        /// </summary>
        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue == null || string.IsNullOrWhiteSpace(((SharedPath)args.NewValue).path))
            {
                return;
            }

            PathListBox ctl = (PathListBox)o;
            if (ctl.PathsType == PathTypes.Tabs)
            {
                ctl.UpdateSelectedTab((((SharedPath)args.NewValue).path));
            }
        }

        /// <summary>
        /// With no tab selected, the path becomes a new first tab, which is then selected.
        /// Otherwise the selected tab takes the new path and modification time. Its alias is
        /// cleared unless KeepTabAlias is set. AccessedT is stamped on every call, and CloseOldTabs
        /// reads it.
        /// </summary>
        private void UpdateSelectedTab(string newpath)
        {
            if (AssocitatedCollection == null)
            {
                return;
            }

            var pathData = this.SelectedItem as PathData;

            if (pathData == null)
            {
                PathData pd = new PathData(newpath, true, true);
                AssocitatedCollection.Insert(0, pd);
                this.SelectedIndex = 0;
                return;
            }

            if (pathData.FullPath != newpath)
            {
                pathData.FullPath = newpath;
                pathData.ModifiedT = DateTime.Now.Ticks;
                if (!Settings.Default.KeepTabAlias)
                {
                    pathData.Alias = string.Empty;
                    pathData.UpdateView(true);
                }
            }

            pathData.AccessedT = DateTime.Now.Ticks;
        }

        public PathTypes PathsType
        {
            get { return (PathTypes)GetValue(PathsTypeProperty); }
            set { SetValue(PathsTypeProperty, value); }
        }




        /// <summary>
        /// Sets a filter on the collection's default view, replacing any earlier one. It matches a
        /// substring of FullPath, ignoring case. An empty query keeps every PathData, since every
        /// string contains "". Items that are not PathData are always hidden.
        /// </summary>
        public void FilterByString(string query)
        {
            //null if file listbox
            if (AssocitatedCollection == null)
            {
                return;
            }

            var view = CollectionViewSource.GetDefaultView(AssocitatedCollection);
            view.Filter = delegate (object o)
            {
                if (o is PathData)
                {
                    PathData p = o as PathData;
                    //searches full path, contains
                    return p.FullPath.ToLower().Contains(query.ToLower());
                }
                return false;
            };
        }



        /// <summary>
        /// Setting the design source to null and back makes bindings to it update. Assigning the
        /// same instance again would raise no change. After that, each PathData item reloads its
        /// icon for the new theme.
        /// </summary>
        public void UpdateTheme()
        {
            var fwdCopy = ListBoxFileViewDesignSource;
            ListBoxFileViewDesignSource = null;
            ListBoxFileViewDesignSource = fwdCopy;


            if (AssocitatedCollection != null)
            {
                foreach (var item in AssocitatedCollection)
                {
                    PathData pdtemp = item as PathData;
                    if (pdtemp != null)
                    {
                        pdtemp.UpdateIcon();
                    }
                }
            }
        }

        /// <summary>
        /// Without a collection, it returns the current path. Otherwise a negative n steps back in
        /// the selected tab's history, and zero or a positive n steps forward. With no selected
        /// tab, it returns the current path.
        /// </summary>
        public string GetFromHistory(int n)
        {
            if (associtatedCollection == null)
            {
                if (CurrentPath == null || CurrentPath.path == null)
                {
                    return null;
                }
                return CurrentPath.path;
            }
            var selItem = this.SelectedItem as PathData;
            if (selItem != null)
            {
                if (n < 0)
                {
                    return selItem.GetPrevious();
                }
                else
                {
                    return selItem.GetNext();
                }
            }

            return CurrentPath?.path;
        }

        /// <summary>
        /// Pops paths from the end until one differs from the selected tab's path. That one reopens
        /// as a new tab at the end and is selected. Popped entries equal to the current tab are
        /// dropped.
        /// </summary>
        public void UndoCloseTab()
        {
            while (PathUndoList?.Count > 0)
            {
                var val = PathUndoList[PathUndoList.Count - 1];
                PathUndoList.RemoveAt(PathUndoList.Count - 1);
                if (this.SelectedItem != null)
                {
                    var selItem = this.SelectedItem as PathData;
                    if (selItem != null)
                    {
                        if (val != selItem.FullPath)
                        {
                            CreateTab(val, true, true);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A selected tab closes through RemoveSelectedTab, which also picks the next tab. Any
        /// other tab is recorded for undo and removed.
        /// </summary>
        public void RemoveTab(FileFolderDataBase tab)
        {
            if (SelectedItem == tab)
            {
                RemoveSelectedTab();
            }
            else
            {
                PathUndoList.Add(tab.FullPath);
                AssocitatedCollection.Remove(tab);
            }
        }

        /// <summary>
        /// For the last remaining tab, its path is pushed unless it already tops the undo list. A
        /// secondary OcWinS window then closes. In any other window the tab is replaced by a
        /// default one. Otherwise the tab is pushed and removed, and the tab that slides into its
        /// slot is selected. For example, with 4 tabs, closing index 3 selects the new last one,
        /// index 2.
        /// </summary>
        public void RemoveSelectedTab()
        {
            int index = this.SelectedIndex;
            if (index == -1)
            {
                return;
            }

            if (this.Items.Count == 1)
            {
                if (PathUndoList.Count > 0)
                {
                    if (PathUndoList[PathUndoList.Count - 1] != AssocitatedCollection[0].FullPath)
                    {
                        PathUndoList.Add((AssocitatedCollection[0].FullPath));
                    }
                }
                var win = Window.GetWindow(this);
                if (win is OcWinS)
                {
                    //if remove the last tab second window -> close it.
                    win.Close();
                }
                else
                {
                    //close the tab
                    AssocitatedCollection.RemoveAt(index);

                    //If no tabs left, create a new one with the default path.
                    string path = cHelperFiles.GetDefaultFolderOrThisPC();
                    CreateTab(path, true, true);
                    return;
                }

            }

            if (index < this.Items.Count)
            {
                PathUndoList.Add((AssocitatedCollection[index].FullPath));
                AssocitatedCollection.RemoveAt(index);
                SelectOneTab(index);
                return;
            }

        }

        /// <summary>
        /// Wraps from the last tab to the first, e.g. index 2 of 3 goes to 0. With one tab or none
        /// selected, nothing changes.
        /// </summary>
        public void SelectedNextTab()
        {
            int index = this.SelectedIndex;
            if (index == -1)
            {
                return;
            }

            if (this.Items.Count == 1)
            {
                return;
            }

            int indexnew = index + 1;

            if (indexnew >= this.Items.Count)
            {
                indexnew = 0;
            }

            SelectOneTab(indexnew);
        }

        /// <summary>
        /// Wraps from the first tab to the last, e.g. index 0 of 3 goes to 2.
        /// </summary>
        public void SelectedPreviousTab()
        {
            int index = this.SelectedIndex;
            if (index == -1)
            {
                return;
            }

            if (this.Items.Count == 1)
            {
                return;
            }

            int indexnew = index - 1;

            if (indexnew < 0)
            {
                indexnew = this.Items.Count - 1;
            }

            SelectOneTab(indexnew);
        }




        /// <summary>
        /// Selects the given index if it exists, or else the last tab. For example, index 3 with 3
        /// tabs selects 2. With no items, the selection is left as it is.
        /// </summary>
        private void SelectOneTab(int nearWhichTab)
        {
            if (this.Items.Count > nearWhichTab)
            {
                SelectedIndex = nearWhichTab;
            }
            else
            {
                if (this.Items.Count > 0)
                {
                    SelectedIndex = this.Items.Count - 1;
                }
            }
        }


        /// <summary>
        /// Only works when this list is the content of a Popup. It follows the popup's
        /// PlacementTarget to the browser holder, then to that holder's selected tab. Each history
        /// path without invalid characters becomes a folder entry in the tab-history group with
        /// SortOrder 10001. It returns null when any link is missing, and an empty list when the
        /// tab has no history.
        /// </summary>
        public List<PathData> GetHistoryFromCurrentTab()
        {
            var pop = cHelper.GetRoot(this);
            if (LogicalTreeHelper.GetParent(pop) is Popup popup)
            {
                var parent = popup.PlacementTarget;
                var par = cHelper.FindAncestor<BrowserHolderViewMultipanel>(parent);
                if (par == null)
                {
                    return null;
                }
                var selTab = par.CurrentBrowserViewTabs;
                if (selTab != null)
                {
                    var selTabItem = selTab.SelectedItem;
                    if (selTabItem != null)
                    {
                        PathData pdSel = selTabItem as PathData;
                        List<PathData> list = new List<PathData>();
                        if (pdSel != null && pdSel.PathHistory != null)
                        {
                            foreach (string s in pdSel.PathHistory.PathList)
                            {
                                if (!cHelperFiles.ContainsInvalidPathCharacters(s))
                                {
                                    var item = new PathData(s, false, true);
                                    item.IsFolder = true;
                                    item.Project = Properties.Resources.PathsGroupTitleTabHistory;
                                    item.SortOrder = 10001;
                                    list.Add(item);
                                }
                            }
                        }
                        return list;
                    }
                }
            }

            return null;
        }

        internal void RefreshIcons()
        {
            foreach (object obj in this.AssocitatedCollection)
            {
                if (obj is PathData pd)
                {
                    pd.UpdateIcon();
                }
            }
        }

        internal void CreateDefaultTabsForScreenshots()
        {
            // Replaces all tabs with two fixed folders. These AddTab calls pass a path, so the new
            // tabs are selected only when SwitchToNewTab is on.
            FilesCollection.Clear();
            AddTab(@"C:\Program Files");
            AddTab(@"C:\Windows");
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            // In Tabs, wheel up selects the previous tab and wheel down the next, both wrapping.
            // The base handling runs first.
            if (PathsType == PathTypes.Tabs)
            {
                if (e.Delta > 0)
                    SelectedPreviousTab();
                else if (e.Delta < 0)
                    SelectedNextTab();
            }
        }
    }
}
