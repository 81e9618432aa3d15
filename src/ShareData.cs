/*
 * Holds a shared folder's display name and full path for data binding, raising PropertyChanged for
 * FolderName and Icon but not for FolderFullPath. UpdateFullPath rebuilds the path after a rename.
 * The Icon getter returns a default icon straight away and fetches the real shell icon in the
 * background, which replaces the default through the setter.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows.Media;
using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    public class ShareData : INotifyPropertyChanged
    {
        private string folderName;

        public string FolderName
        {
            get { return folderName; }
            set
            {
                if (folderName != value)
                {
                    folderName = value;
                    OnPropertyChanged(nameof(FolderName));
                }
            }
        }

        private string folderFullPath;

        public string FolderFullPath
        {
            get { return folderFullPath; }
            set { folderFullPath = value; }
        }
        
        public ShareData(string folderName, string folderFullPath)
        {
            FolderName = folderName;
            FolderFullPath = folderFullPath;
        }

        /// <summary>
        /// Keeps the parent directory and swaps the last segment for FolderName, e.g. D:\Data\Old
        /// with FolderName New becomes D:\Data\New; it does not notify bindings.
        /// </summary>
        public void UpdateFullPath()
        {
            var parentPath = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(folderFullPath);
            folderFullPath = Alphaleonis.Win32.Filesystem.Path.Combine(parentPath, folderName);
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private ImageSource icon;
        private bool iconLoading;

        public ImageSource Icon
        {
            get
            {
                // The default is stored before extraction starts, so icon is no longer null and
                // extraction runs only on the first read; if extraction finds nothing, the default
                // stays.
                if (icon == null)
                {
                    icon = IconsManager.FolderIconDefault;

                    if (!iconLoading)
                    {
                        ExtractFolderIcon();
                    }
                }

                return icon;
            }
            set
            {
                if (icon != value)
                {
                    icon = value;
                    OnPropertyChanged(nameof(Icon));
                }
            }
        }
        
        private void ExtractFolderIcon()
        {
            iconLoading = true;
            // Runs on the FactorySTA.MyStaIcon scheduler; assigning through Icon raises
            // PropertyChanged so bound views pick up the extracted icon.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var ext = cIcon2.GetShellFolderIconAsBitmapSource(FolderFullPath, Shell32.FileAttributes.SmallIcon, false,false);

                if (ext != null)
                {
                    Icon = ext;
                }

                iconLoading = false;
            }, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None, FactorySTA.MyStaIcon);
        }
        
        public bool IsFolder
        {
            get
            {
                return false;
            }
        }
    }
}
