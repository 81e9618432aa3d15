/*
 * An ObservableCollection that can hold back change notifications. A flag checked in
 * OnCollectionChanged drops events while it is set; the bulk methods set it, add the items, clear
 * it and raise one Reset. Adding 500 items through AddRange therefore gives one Reset instead of
 * 500 Add events. Only collection events are held back; Count and indexer property changes still
 * fire for each item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Melratra
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suppressNotification = false;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e: e);
        }

        public void AddRange(IEnumerable<T> list)
        {
            if (list == null)
            {
                return;
            }

            _suppressNotification = true;

            foreach (T item in list)
            {
                this.Add(item);
            }
            _suppressNotification = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void ClearAndAddRange(IEnumerable<T> list)
        {
            if (list == null)
            {
                return;
            }

            _suppressNotification = true;

            Clear();

            foreach (T item in list) Add(item);

            _suppressNotification = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }


        /// <summary>
        /// Raises one Add event per item, for listeners that need the individual changes.
        /// </summary>
        public void AddRangeWithNotifications(IEnumerable<T> list)
        {
            if (list == null)
            {
                return;
            }

            foreach (T item in list)
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// Turns notifications back on and tells listeners to reread the whole list; this is the
        /// usual end to ClearWithoutNotification or DisableNotifications.
        /// </summary>
        public void Refresh()
        {
            EnableNotifications();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Notifications stay off afterwards, so listeners see nothing until EnableNotifications
        /// and a later change, or Refresh.
        /// </summary>
        public void ClearWithoutNotification()
        {
            _suppressNotification = true;
            Clear();
        }

        public void EnableNotifications()
        {
            _suppressNotification = false;
        }

        public void DisableNotifications()
        {
            _suppressNotification = true;
        }
    }
}
