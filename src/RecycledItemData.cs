/*
 * Represents one recycle-bin item for the file and folder views, keeping two paths: its current
 * location inside the recycle bin, used by FullPath and the lazily built FileInfo, and its
 * original path, from which the shown name is derived and cached. The recycle time serves as the
 * item's date.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Alphaleonis.Win32.Filesystem;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using File = Alphaleonis.Win32.Filesystem.File;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace Melratra
{
    class RecycledItemData : FileFolderDataBase
    {
        private string _originalPath;
        private DateTime _recycledate;

        public override FItemTypes ItemType
        {
            get
            {
                return FItemTypes.Recycled;
            }
        }

        /// <summary>
        /// recycleBinPath goes into the base class's fullpath field, so FullPath and FSI point at
        /// the copy in the bin, while origpath only feeds the name.
        /// </summary>
        public RecycledItemData(string recycleBinPath, string origpath, DateTime recycledate)
        {
            _originalPath = origpath;
            _recycledate = recycledate;
            fullpath = recycleBinPath;
        }

        public RecycledItemData Self
        {
            get
            {
                return this;
            }
        }

        public string OriginalPath
        {
            get
            {
                return _originalPath;
            }
            set
            {
                // The cached name field is not cleared here, so once FileNameWithExt or
                // DisplayName has been read, a new original path does not change the name they
                // return.
                _originalPath = value;
            }
        }

        public override string FileNameWithExt
        {
            get
            {
                // Computed on first read from the original path rather than the bin path, then
                // reused from the shared cache field.
                if (_fileNameWithExt == null)
                {
                    _fileNameWithExt = cHelperFiles.GetFileNameWithExtFromPath(_originalPath);
                }
                return _fileNameWithExt;
            }
        }

        public DateTime FileDate
        {
            get
            {
                return _recycledate;
            }
        }

        public string FileDateRelative
        {
            get
            {
                // Recomputed from the recycle time on every read, with nothing cached.
                return cHelper.ConvertToFileDateRelative(FileDate);
            }
        }

        public string DisplayName
        {
            get
            {
                // Shares the _fileNameWithExt cache with FileNameWithExt, so whichever is read
                // first fills it for both.
                if (_fileNameWithExt == null)
                {
                    _fileNameWithExt = cHelperFiles.GetFileNameWithExtFromPath(_originalPath);
                }
                return _fileNameWithExt;
            }
        }

        public override FileSystemInfo FSI
        {
            get
            {
                if (fsi == null)
                {
                    // Built once from FullPath; the FullPath setter leaves this cached object in
                    // place.
                    fsi = new FileInfo(FullPath);
                }
                return fsi;
            }
            set
            {
                fsi = value;
                OnPropertyChanged("FSI");
            }
        }

        public override string FullPath
        {
            get
            {
                return fullpath;
            }
            set
            {
                fullpath = value;
            }
        }

    }
}
