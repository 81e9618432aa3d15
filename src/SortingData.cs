/*
 * Holds one sort choice: the key, the direction, and whether folders stay on top. Only FTop raises
 * PropertyChanged; By and Dir change without notifying listeners. Two instances are equal when all
 * three values match.
 */
using System;
using System.ComponentModel;

namespace Melratra
{
    public class SortingData : IEquatable<SortingData>, INotifyPropertyChanged
    {
        private bool foldersOnTop;
        public bool FTop
        {
            get { return foldersOnTop; }
            set
            {
                foldersOnTop = value;
                // Call OnPropertyChanged whenever the property is updated
                OnPropertyChanged("FTop");
            }
        }

        private FilesSorting sortby;
        public FilesSorting By
        {
            get { return sortby; }
            set
            {
                sortby = value;
            }
        }

        private ListSortDirection direction;
        public ListSortDirection Dir
        {
            get { return direction; }
            set
            {
                direction = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// A null or non-SortingData argument becomes null through the as cast and so compares
        /// unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as SortingData);
        public bool Equals(SortingData other)
        {
            if (other == null)
                return false;

            // For example, FileName Ascending with FTop true differs from the same key and
            // direction with FTop false.
            return By == other.By &&
                   Dir == other.Dir &&
                   FTop == other.FTop;
        }
    }
}
