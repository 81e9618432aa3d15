using Melratra.Properties;
using Serilog;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Melratra
{
    /*
     this subclass came about due to Microsoft deliberately delaying the implemanation of the AddRange() method on
    ObservableCollections...have a search online for close to 2 decades of rants for why this extension was created.
    */
    public class FilesObservableCollection : ObservableCollection<FileFolderDataBase>
    {
        /// <summary>
        /// Keyed by FullPath. It stays null until EnableDict is called, and every dictionary access
        /// is guarded by _useDict.
        /// </summary>
        private Dictionary<string, FileFolderDataBase> _dictionary;
#pragma warning disable IDE0044 // Add readonly modifier
        private bool _suppressNotification = false;
#pragma warning restore IDE0044 // Add readonly modifier
        private bool _useDict;

        /// <summary>
        /// Starts an empty index. Items already in the list are not indexed, so only items added
        /// after this call can be found by FindItem.
        /// </summary>
        internal void EnableDict()
        {
            _dictionary = new Dictionary<string, FileFolderDataBase>();
            _useDict = true;
        }

        /// <summary>
        /// While suppressed, events are dropped rather than queued. Listeners only catch up when a
        /// Reset is raised by AddRange or Refresh.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
            {
                base.OnCollectionChanged(e);
            }
        }
        /// <summary>
        /// Every Add, including the ones made by AddRange, passes through here, so the index stays
        /// in step with the list. With a duplicate path the list holds both items, but the
        /// dictionary keeps only the first.
        /// </summary>
        protected override void InsertItem(int index, FileFolderDataBase item)
        {
            base.InsertItem(index, item);

            if (_useDict)
            {
                bool res = _dictionary.TryAdd(item.FullPath, item);

                if (!res && Settings.Default.LogDetailedMessages)
                {
                    Serilog.Log.Information(item.FullPath + " already in the list");
                }
            }
        }
        /// <summary>
        /// The key is removed before the base call because this[index] must still refer to the item
        /// being removed.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (_useDict)
            {
                var know = this[index];
                _dictionary.Remove(know.FullPath);
            }

            base.RemoveItem(index);
        }

        protected override void SetItem(int index, FileFolderDataBase item)
        {
            if (_useDict)
            {
                _dictionary.Remove(this[index].FullPath);
            }

            base.SetItem(index, item);

            if (_useDict)
            {
                _dictionary.TryAdd(item.FullPath, item);
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            base.MoveItem(oldIndex, newIndex);
        }

        /// <summary>
        /// Allows many added items to trigger only one update from listeners on WPF gui
        /// </summary>
        /// <param name="list">items to add</param>
        public void AddRange(IEnumerable<FileFolderDataBase> list)
        {
            if (list == null)
                return;

            // Each Add still updates the dictionary; only the per-item change events are withheld.
            _suppressNotification = true;

            foreach (var item in list)
            {
                Add(item);
            }

            _suppressNotification = false;
            // One Reset replaces N Add events. It is raised even when the list was empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Clears the items and allows many added items to trigger only one update from listeners on WPF gui
        /// </summary>
        /// <param name="list">items to add</param>
        public void ClearAndAddRange(IEnumerable<FileFolderDataBase> list)
        {
            if (list == null)
                return;

            // Suppression stays on after the clear, so no Reset is sent for it. AddRange then
            // turns suppression off and sends a single Reset for clear and add together.
            ClearWithoutNotification();
            AddRange(list);
        }

        /// <summary>
        /// adds the collection with triggering item by item notifications
        /// </summary>
        /// <param name="list">items to add</param>
        public void AddRangeWithNotifications(IEnumerable<FileFolderDataBase> list)
        {
            if (list == null)
                return;

            foreach (var item in list)
            {
                Add(item);

                if (_useDict)
                {
                    _dictionary.TryAdd(item.FullPath, item);
                }
            }
        }

        /// <summary>
        /// Use this to end an external DisableNotifications batch. Listeners rebuild from the
        /// Reset, because the changes made during the batch were never announced.
        /// </summary>
        public void Refresh()
        {
            EnableNotifications();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        /// <summary>
        /// disables notifications and clears items without triggering anything on WPF gui
        /// </summary>
        public void ClearWithoutNotification()
        {
            // Suppression is left on. The caller must follow with AddRange, EnableNotifications or
            // Refresh, or later changes are never reported.
            _suppressNotification = true;
            Clear();
        }

        /// <summary>
        /// re-enables gui notifications after any external method disabled them
        /// </summary>
        public void EnableNotifications()
        {
            _suppressNotification = false;
        }

        /// <summary>
        /// disable gui notifications in case any external method is batch-processing the collection
        /// </summary>
        public void DisableNotifications()
        {
            _suppressNotification = true;
        }

        protected override void ClearItems()
        {
            if (_useDict)
            {
                _dictionary.Clear();
            }

            base.ClearItems();
        }

        /// <summary>
        /// Exact match using the default string comparer, so it is case-sensitive. Returns null
        /// when the index is off or the path is unknown.
        /// </summary>
        internal FileFolderDataBase FindItem(string fullpath)
        {
            if (_useDict)
            {
                FileFolderDataBase ffdb = null;

                if (_dictionary.TryGetValue(fullpath, out ffdb))
                {
                    // The item's FullPath may have changed since it was keyed (see UpdateDictKey).
                    // A stale key therefore yields null instead of the renamed item.
                    if (ffdb.FullPath == fullpath)
                    {
                        return ffdb;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Checks the paths in order and returns the item for the first one indexed. TryGetValue
        /// resets ffdb to null on each miss, so a full miss returns null.
        /// </summary>
        internal FileFolderDataBase FindItem(string[] files)
        {
            if (_useDict)
            {
                FileFolderDataBase ffdb = null;
                var found = files.FirstOrDefault(x => _dictionary.TryGetValue(x, out ffdb));

                return ffdb;
            }

            return null;
        }

        /// <summary>
        /// Call this after an item's FullPath has changed, passing the old path, so the item is
        /// re-keyed under its new path. If the new path is already a key, the existing entry is
        /// kept.
        /// </summary>
        internal void UpdateDictKey(string oldName)
        {
            /*  this is a pain in the ass why I need to remove and re-add actually might be faster to
             *  de-enum all collections convert this to list then clear and re-add :| */
            if (_useDict)
            {
                if (_dictionary.TryGetValue(oldName, out var ffdb))
                {
                    _dictionary.Remove(oldName);
                    _dictionary.TryAdd(ffdb.FullPath, ffdb);
                }
            }
        }
    }
}
