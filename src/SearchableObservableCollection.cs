/*
 * Keeps an ObservableCollection of IIndexableItem values plus a dictionary from each item's
 * IndexableKey to the item, so FindItem can look an item up by key without scanning the list. The
 * insert, set, remove and clear overrides update the dictionary alongside the list; moves leave it
 * alone because it holds no positions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Melratra
{
    public class SearchableObservableCollection<T> : ObservableCollection<T> where T : IIndexableItem
    {
        /// <summary>
        /// Holds at most one item per key; an item whose key is null is never indexed.
        /// </summary>
        private Dictionary<string, IIndexableItem> _dictionary = new Dictionary<string, IIndexableItem>();

        protected override void ClearItems()
        {
            base.ClearItems();
            _dictionary.Clear();
        }

        private void RemoveFromIndex(T item)
        {
            // Drops the key only when it still points at this very item, so removing an unindexed
            // duplicate leaves the indexed one findable.
            if (item.IndexableKey != null && _dictionary.TryGetValue(item.IndexableKey, out var indexed) && Equals(indexed, item))
                _dictionary.Remove(item.IndexableKey);
        }


        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);

            if (item.IndexableKey != null)
                _dictionary.TryAdd(item.IndexableKey, item);
        }

        protected override void RemoveItem(int index)
        {
            // Read before base.RemoveItem, because afterwards Items[index] is the following item.
            var item = Items[index];
            RemoveFromIndex(item);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            RemoveFromIndex(Items[index]);
            base.SetItem(index, item);

            if (item.IndexableKey != null)
                _dictionary.TryAdd(item.IndexableKey, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            base.MoveItem(oldIndex, newIndex);
        }

        internal T FindItem(string indexableKey)
        {
            if (indexableKey != null)
            {
                // Try to find the item in the dictionary
                IIndexableItem item = null;
                // The second check skips an entry whose item has changed its IndexableKey since it
                // was indexed.
                if (_dictionary.TryGetValue(indexableKey, out item) && item.IndexableKey == indexableKey)
                    return (T)item;
            }

            return default;
        }
    }
}
