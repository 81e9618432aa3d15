/*
 * Represents a phone listed as a drive entry. It holds the phone's full path and a label taken
 * from the last segment of that path, and raises a property-change notice when either one is set.
 */
using System.ComponentModel;
using System.Windows;
using Drive = Alphaleonis.Win32.Filesystem.DriveInfo;

namespace Melratra
{
    public class PhoneData : DriveDataBase, System.ComponentModel.INotifyPropertyChanged
    {
        private string _fullpath;
        private string _label;
        public PhoneData(string fullpath)
        {
            FullPath = fullpath;

            // GetFileName returns the text after the last separator, so a path that ends in a
            // separator gives an empty label.
            Label = Alphaleonis.Win32.Filesystem.Path.GetFileName(fullpath);
        }

        public string FullPath { get => _fullpath;
            set{
                _fullpath = value;
                OnPropertyChanged(nameof(FullPath));
            }
        }

        public string Label
        {
            get => _label;
            set
            {
                _label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
