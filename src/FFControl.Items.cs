using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
    public partial class FFControl
    {
        /// <summary>
        /// Sets what the panel is for; NONE hides its list.
        /// </summary>
        private void SetFFType(FFTypes type)
        {
            FFType = type;
            myFFListBox.Visibility = type == FFTypes.NONE ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Scrolls the item into view and gives its row the keyboard focus.
        /// </summary>
        private static void FocusItem(object item, ListBox list)
        {
            list.ScrollIntoView(item);
            (list.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem)?.Focus();
        }

        /// <summary>
        /// Double-click opens the selected item: a folder becomes the panel's path, a file opens
        /// in the program Windows has for it.
        /// </summary>
        private void myFFListBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(myFFListBox.SelectedItem is FileFolderDataBase item))
                return;
            if (item.IsFolder)
                mPath = new Tuple<string, string>(item.FullPath, item.FullPath);
            else
                Process.Start(item.FullPath);
        }
    }
}
