/*
 * Keeps a WPF collection view of a file collection sorted according to a SortingData choice. The
 * constructor picks the first choice from the panel kind and sorts once; setting Sorting later
 * raises a change notification and sorts again. SortFiles clears the view's sort state, then
 * installs either a custom comparer or a SortDescription keyed by the sort field's enum name. For
 * name, type and date keys it also turns live sorting on or off from application settings.
 */
using System.ComponentModel;
using System.Windows.Data;

namespace Melratra
{
    public class ItemsSorter : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null when the panel shows search results, and SortFiles then leaves the view
        /// unsorted.
        /// </summary>
        private SortingData _sorting;
        public ICollectionView ItemCollectionView { get; private set; }

        public ItemsSorter(FilesObservableCollection collection, PanelContentTypes panelContentTypes)
        {
            // The default view is shared by every binding to the same collection, so sorting here
            // affects all of them.
            ItemCollectionView = CollectionViewSource.GetDefaultView(collection);

            if (panelContentTypes == PanelContentTypes.Drives)
            {
                // Drive lists always sort by full path ascending, ignoring the user's default
                // sorting.
                _sorting = new SortingData
                {
                    By = FilesSorting.FullPath,
                    Dir = ListSortDirection.Ascending,
                    FTop = true
                };
            }
            else if (panelContentTypes != PanelContentTypes.SearchResults)
            {
                _sorting = MainSettings.Instance.DefaultFilesSorting;
            }

            SortFiles();
        }

        public SortingData Sorting
        {
            get
            {
                return _sorting;
            }
            set
            {
                _sorting = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged("Sorting");
                // Sorting runs after the notification, so listeners see the new value before the
                // view is re-sorted.
                SortFiles();
            }
        }

        private void SortFiles()
        {
            // DeferRefresh batches the clears and additions into one refresh when the block is
            // disposed, which also happens on every early return below.
            using (ItemCollectionView.DeferRefresh())
            {
                ItemCollectionView.SortDescriptions.Clear();
                ItemCollectionView.GroupDescriptions.Clear();

                // The cast assumes the default view is a ListCollectionView; any other view type
                // throws InvalidCastException here.
                var liveView = (ListCollectionView)ItemCollectionView;

                // A comparer from an earlier call is dropped so that only the branch chosen below
                // decides the order.
                liveView.CustomSort = null;

                if (Sorting == null)
                    return;

                // The live sorting and filtering flags follow the LiveSorting setting only for
                // these three keys; other keys leave the flags as they were.
                if (Sorting.By == FilesSorting.FileName || Sorting.By == FilesSorting.FileType || Sorting.By == FilesSorting.FileDate)
                {
                    liveView.IsLiveSorting = Properties.Settings.Default.LiveSorting;
                    liveView.IsLiveFiltering = Properties.Settings.Default.LiveSorting;
                }

                if (Sorting.By == FilesSorting.FileName)
                {
                    if (Sorting.FTop)
                    {
                        // Each comparer receives true for a descending direction, so Dir
                        // Descending gives true and Ascending gives false.
                        liveView.CustomSort = new NaturalStringComparerFilesByNameGrouped(Sorting.Dir == ListSortDirection.Descending);
                    }
                    else
                    {
                        liveView.CustomSort = new NaturalStringComparerFilesByName(Sorting.Dir == ListSortDirection.Descending);
                    }
                    // These names tell the view which item property changes make it re-sort or
                    // re-filter.
                    liveView.LiveSortingProperties.Add("FileName");
                    liveView.LiveFilteringProperties.Add("FileName");
                    return;
                }
                if (Sorting.By == FilesSorting.FileType)
                {
                    liveView.CustomSort = new NaturalStringComparerFilesType(Sorting.Dir == ListSortDirection.Descending);
                    liveView.LiveSortingProperties.Add("FileType");
                    liveView.LiveFilteringProperties.Add("FileType");
                    return;
                }
                if (Sorting.By == FilesSorting.FileDate)
                {
                    if (Sorting.FTop)
                    {
                        if (Properties.Settings.Default.FoldersSortByNameAlways)
                            liveView.CustomSort = new NaturalStringComparerFilesByDateGroupedFolderByName(Sorting.Dir == ListSortDirection.Descending);
                        else
                            liveView.CustomSort = new NaturalStringComparerFilesByDateGrouped2(Sorting.Dir == ListSortDirection.Descending);
                    }
                    else
                    {
                        // Without folders on top, the view sorts by the property named like the
                        // enum value, here FileDate, so enum names must match item property names.
                        ItemCollectionView.SortDescriptions.Add(new SortDescription(Sorting.By.ToString(), Sorting.Dir));
                    }
                    liveView.LiveSortingProperties.Add("FileDate");
                    return;
                }
                // Creation date picks its comparer the same way as FileDate but registers no live
                // sorting property.
                if (Sorting.By == FilesSorting.FileDateCreated)
                {
                    if (Sorting.FTop)
                    {
                        if (Properties.Settings.Default.FoldersSortByNameAlways)
                            liveView.CustomSort = new NaturalStringComparerFilesByDateCREATEDGroupedFolderByName(Sorting.Dir == ListSortDirection.Descending);
                        else
                            liveView.CustomSort = new NaturalStringComparerFilesByDateCREATEDGrouped2(Sorting.Dir == ListSortDirection.Descending);
                    }
                    else
                    {
                        ItemCollectionView.SortDescriptions.Add(new SortDescription(Sorting.By.ToString(), Sorting.Dir));
                    }
                    return;
                }
                if (Sorting.By == FilesSorting.FileSize)
                {
                    // Size always uses the grouped comparer, whatever FTop holds.
                    liveView.CustomSort = new NaturalStringComparerFilesBySizeGrouped(Sorting.Dir == ListSortDirection.Descending);
                    return;
                }
                if (Sorting.By == FilesSorting.FullPath)
                {
                    ItemCollectionView.SortDescriptions.Add(new SortDescription(Sorting.By.ToString(), Sorting.Dir));
                    return;
                }
                // None keeps the collection's own order, since all sorting was cleared above.
                if (Sorting.By == FilesSorting.None)
                {
                    return;
                }

                // Default
                ItemCollectionView.SortDescriptions.Add(new SortDescription(Sorting.By.ToString(), Sorting.Dir));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers PropertyChanged is null, and the check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
