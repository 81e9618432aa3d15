/*
 * Represents one file in an operation list (copy, move, rename or watched change), wrapping a
 * FileSystemInfo together with a target folder, a new name, a status and progress counters. Most
 * path properties are computed from the wrapped entry each time they are read. Setters that a UI
 * is expected to show raise PropertyChanged, and some also raise it for dependent names.
 * ProcessRename performs the actual move, then reports its outcome through Message and IsOK and
 * repoints the entry at the new file.
 */
using Alphaleonis.Win32.Filesystem;
using Serilog;
using System;
using System.ComponentModel;
using static System.Net.Mime.MediaTypeNames;

namespace Melratra
{
    public class cListEntry : INotifyPropertyChanged
    {
        string folderTo;
        string fileName;
        string operation;
        FileSystemInfo fsi;
        private string _Message;
        /// <summary>
        /// Holds the status text "true" or "false"; writing this public field directly skips the
        /// change notification that the IsOK setter raises.
        /// </summary>
        public string _isOK;
        private string operationText;
        private long fileSize;

        private int filesTotal;
        private int filesFinished;
        private long bytesTransfered;
        private bool isReady;
        private bool isLocked;
        private int taskID;


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when at least one handler is attached; otherwise the call does
        /// nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public Object OperationSettings { get; set; }
        public System.DateTime dateTime
        {
            get
            {
                // A new FileInfo is created on every read, so the timestamp is never cached and
                // always reflects the file on disk.
                FileInfo tfile = new FileInfo(this.FullPath);            //UNC PATH - REACHES A LOT ON NAS

                return tfile.LastWriteTime;
            }
        }
        /// <summary>
        /// Replacing the wrapped entry (compared by reference) raises notifications for FileName
        /// and FullPath, which derive from it, but not for FSI itself.
        /// </summary>
        public FileSystemInfo FSI { get { return fsi; } set { if (fsi != value) { fsi = value; OnPropertyChanged("FileName"); OnPropertyChanged("FullPath"); } } }
        public string Message { get { return _Message; } set { if (_Message != value) { _Message = value; OnPropertyChanged("Message"); } } }
        public string IsOK { get { return _isOK; } set { if (_isOK != value) { _isOK = value; OnPropertyChanged("IsOK"); } } }
        public long ID { get; set; }
        /// <summary>
        /// These read-only names all dereference fsi, so they throw if the watcher constructor
        /// could not create it.
        /// </summary>
        public string FullPath { get { return fsi.FullName; } }
        public string FileName { get { return fsi.Name; } }
        public string Extension { get { return Alphaleonis.Win32.Filesystem.Path.GetExtension(fsi.Name); } }
        public string FileNameWithoutExtension { get { return Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(fsi.Name); } }
        private string fullNameFinal = string.Empty;
        public string FullNameFinal 
        { get
            {
                // The value is computed lazily and then cached. For example, with FolderTo
                // "D:\out" and FileName "a.txt" the first read stores "D:\out\a.txt", and later
                // changes to FolderTo do not update it. The MoveByName constructor presets the
                // value instead.
                if (string.IsNullOrWhiteSpace(fullNameFinal))
                {
                    return fullNameFinal= Alphaleonis.Win32.Filesystem.Path.Combine(this.FolderTo, this.FileName);
                }
                return fullNameFinal;
            }
            // Assigning this property raises no change notification.
            set { if (fullNameFinal != value) { fullNameFinal = value; } } 
        }

        public string FolderFrom { get { return Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(fsi.FullName); } }

        public string ParentName
        {
            get 
            {
                // Example: for "C:\data\docs\a.txt" the directory is "C:\data\docs", so ParentName
                // returns "docs".
                string Abspath = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(fsi.FullName);
                return Alphaleonis.Win32.Filesystem.Path.GetFileName(Abspath);
            }
                
        }
        

        /// <summary>
        /// A blank target falls back to the source folder, so an entry with no destination resolves
        /// to its own folder. IsFolderToValid therefore sees an empty value only when FolderFrom is
        /// empty as well.
        /// </summary>
        public string FolderTo { get { if (string.IsNullOrWhiteSpace(folderTo)) return FolderFrom; return folderTo; } set { if (folderTo != value) { folderTo = value; OnPropertyChanged("FolderTo"); } } }
        

        
        public bool IsFolderToValid()
        {
            if (string.IsNullOrEmpty(FolderTo))
                return false;
            return !cHelperFiles.ContainsInvalidPathCharacters(FolderTo);
        }
        public bool IsFileNameNewValid()
        {
            return !cHelperFiles.ContainsInvalidFilenameCharacters(FileNameNew);
        }
        public string Operation { get { return operation; } set { if (operation != value) { operation = value; OnPropertyChanged("Operation"); } } }
        public string OperationText { get { return operationText; } set { if (operationText != value) { operationText = value; OnPropertyChanged("OperationText"); } } }
        /// <summary>
        /// The setter notifies FileSizeMB, the displayed form, rather than FileSize.
        /// </summary>
        public long FileSize { get { return fileSize; } set { if (fileSize != value) { fileSize = value; OnPropertyChanged("FileSizeMB"); } } }
        /// <summary>
        /// Divides the byte count by 1048576 (bytes per MiB) and formats it with three decimals and
        /// no leading zero, in the current culture. For example, 524288 bytes gives ".500" and
        /// 3145728 gives "3.000".
        /// </summary>
        public String FileSizeMB { get { return ((double)FileSize / 1048576.0).ToString(".000"); } }
        public bool IsFile
        {
            get
            {
                try
                {
                    // Any failure while reading the entry's info, for example because the entry no
                    // longer exists, is caught below and the entry counts as a file.
                    return !fsi.EntryInfo.IsDirectory;
                }
                catch
                {
                    //assume it's a file
                    return true;
                }
            }
        }
        //------------------------------
        public int FilesTotal
        {
            get { return filesTotal; }
            set
            {
                filesTotal = value;
            }
        }
        public int FilesFinished
        {
            get { return filesFinished; }
            set
            {
                filesFinished = value;
            }
        }
        public long BytesTransfered
        {
            get { return bytesTransfered; }
            set
            {
                bytesTransfered = value;
            }
        }
        //------------------------------
        public bool IsReady { get { return isReady; } set { if (isReady != value) { isReady = value; OnPropertyChanged("IsReady"); } } }
        /// <summary>
        /// IsLocked and TaskID also skip change notification, unlike IsReady.
        /// </summary>
        public bool IsLocked { get { return isLocked; } set { isLocked = value; } }
        public int TaskID { get { return taskID; } set { taskID = value; } }

        //Copy,move,queue
        public cListEntry(string fullpath, string folderTo, string operation, int ID)
        {
            fsi = new Alphaleonis.Win32.Filesystem.FileInfo(fullpath);
            // FolderTo and Operation go through their setters, but notifications raised here reach
            // nobody because no handler can be attached yet.
            FolderTo = folderTo;
            Operation = operation;
            TaskID = ID;
        }
        //MoveByName 
        public cListEntry(string fullpath, string fullnamefinal, int ID)
        {
            fsi = new Alphaleonis.Win32.Filesystem.FileInfo(fullpath);
            // The final path is written to the backing field, so FullNameFinal returns it as
            // given. FolderTo stays unset and resolves to the source folder.
            fullNameFinal = fullnamefinal;
            Operation = "move";
            TaskID = ID;
        }
        //Watcher entry
        public cListEntry(string fullpath)
        {
            // If the FileInfo cannot be created, the exception is swallowed and fsi stays null.
            try
            {
                fsi = new Alphaleonis.Win32.Filesystem.FileInfo(fullpath);
            }catch
            {
            }
            
        }
        //--------------------------------------
        private string fileNameNew = string.Empty;
        public string FileNameNew { get { return fileNameNew; } set { if (fileNameNew != value) { fileNameNew = value; OnPropertyChanged("FileNameNew"); } } }
        /// <summary>
        /// Combines the resolved FolderTo with FileNameNew; for example, "D:\out" and "b.txt" give
        /// "D:\out\b.txt".
        /// </summary>
        public string FullPathNew { get { return Alphaleonis.Win32.Filesystem.Path.Combine(FolderTo, fileNameNew);} }
        /// <summary>
        /// The existence check hits the file system on every read.
        /// </summary>
        public bool FileNameNewExists { get { return cHelperFiles.FileExists(FullPathNew); } }

        //--------------------------------------

        public void ProcessRename()
        {
            // An unchanged folder and an exactly equal name count as a no-op: the entry is marked
            // "false" with the same-name message, and nothing is moved.
            if (FolderFrom == FolderTo && FileName == FileNameNew)
            {
                  Message = Properties.Resources.MSG_I_SameName; IsOK = "false"; return;
            }

            // An existing target blocks the move unless it differs only by letter case. For
            // example, renaming "a.txt" to "A.txt" continues even though the target exists.
            if (FileNameNewExists && FileName.ToLower() != FileNameNew.ToLower())
            {
                Message = Properties.Resources.MSG_E_FileAlreadyExists; IsOK = "false"; return;
            }

            try
            {
                // A missing destination folder is created first, so the move can land in a folder
                // that does not exist yet.
                if (!cHelperFiles.DirectoryExists(FolderTo))
                { // Create the directory
                    Directory.CreateDirectory(FolderTo);
                }
                
                // MoveOptions.None sets no replace-existing flag.
                File.Move(FullPath, FullPathNew, MoveOptions.None);
                Message = Properties.Resources.MSG_I_Renamed;
                // The entry is repointed at the new file, which updates FileName and FullPath and
                // notifies them. Because FileNameNew is unchanged, calling ProcessRename again
                // hits the same-name branch.
                FSI = new Alphaleonis.Win32.Filesystem.FileInfo(FullPathNew);
                IsOK = "true";
            }
            catch (Exception ex)
            {
                // Trailing carriage-return and newline characters are trimmed from the exception
                // text before it is stored as the message.
                string Msg2 = ex.Message.ToString().TrimEnd("\r\n".ToCharArray());
                IsOK = "false"; Message = Msg2;
            }
        }
    }
}
