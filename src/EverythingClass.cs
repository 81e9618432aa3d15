/*
 * Holds path lists and the path entry type. cPath keeps an observable collection of PathData that
 * bindings can follow. When created with autosave, it calls SaveList after an entry is removed or
 * the list is cleared, and a non-empty list name triggers LoadList at construction. PathData
 * extends the shared file/folder item with a project group, an alias, a sort order and access
 * times marked for JSON. Tab entries also get a navigation history for stepping back and forward
 * through visited paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Alphaleonis.Win32.Filesystem;
using r = Melratra.Properties.Resources;

namespace Melratra
{

    public class cPath
    {
        public ObservableCollection<PathData> PathCollection
        {
            get
            {
                return _PathCollection;
            }
        }
        public void SetPathLimit(int lim)
        {
            pathLimit = lim;
        }
        public ObservableCollection<PathData> _PathCollection = new ObservableCollection<PathData>();    // this a list of the data
        private int pathLimit = -1;
        private string listname = "";
        private bool autosave = false;
        /// <summary>
        /// An empty list name skips loading and leaves an empty in-memory list.
        /// </summary>
        public cPath(string ln, bool autos)
        {
            listname = ln;
            autosave = autos;
            if (ln != "")
            {
                LoadList();
            }
        }

        /// <summary>
        /// Reassigns every entry whose Project equals oldname; unlike removal and clearing, this
        /// does not call SaveList even with autosave on.
        /// </summary>
        public void RenameList(string oldname, string newname)
        {
            foreach (var item in _PathCollection)
            {
                if (item.Project == oldname)
                {
                    item.Project = newname;
                }
            }
        }
        public void SaveList()
        {
        }
        public bool LoadList()
        {
            return true;
        }

        public void RemoveEntry(PathData item)
        {
            _PathCollection.Remove(item);
            if (autosave)
            {
                SaveList();
            }
        }


        public void AddPath(string mypath, string project = "")
        {
        }
        public void ClearList()
        {
            _PathCollection.Clear();
            if (autosave)
            {
                SaveList();
            }
        }
    }



   
    public class PathData : FileFolderDataBase
    {


        public List<string> SelectedFiles;
        public cPathHistory PathHistory;



        public override FItemTypes ItemType
        {
            get
            {
                return FItemTypes.PathData;
            }
        }


        public PathData Self
        {
            get { return this; }
        }


        /// <summary>
        /// Seeds the history with the current path, so FullPath must already be set; also starts a
        /// fresh selected-files list.
        /// </summary>
        public void PathHistoryInit()
        {
            PathHistory = new cPathHistory();
            PathHistory.PathStore(this.FullPath);
            SelectedFiles = new List<string>();
        }
        /// <summary>
        /// Without a history, as with non-tab entries, there is nowhere to go, so the current path
        /// is returned unchanged; GetNext behaves the same way.
        /// </summary>
        public string GetPrevious()
        {
            if (PathHistory == null)
            {
                return this.FullPath;
            }
            return PathHistory.PathGetPrevious();
        }
        public string GetNext()
        {
            if (PathHistory == null)
            {
                return this.FullPath;
            }
            return PathHistory.PathGetNext();
        }

        public override FileSystemInfo FSI
        {
            get
            {
                // Created from FullPath on the first read and cached in the field after that.
                if (fsi == null)
                {
                    fsi = new FileInfo(this.FullPath);
                }
                return fsi;
            }
            set
            {
                fsi = value;
                this.OnPropertyChanged("FSI");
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

                // Only assignments after the first one refresh the view, the icon and DisplayPath.
                // The first one, made from a constructor while fullpath is still null, just stores
                // the value.
                bool change = fullpath == null;
                // The bare \\?\ prefix is ignored and leaves fullpath as it was.
                if (!value.Equals(@"\\?\"))
                {
                    try
                    {
                        // Trailing backslashes are trimmed except on short paths and drive roots:
                        // C:\Data\ becomes C:\Data, while C:\ (length 3, ending in :\) is kept.
                        if (value != null && value.Length > 3 && (value.EndsWith("\\") && !value.EndsWith(":\\")))
                        {
                            fullpath = value.TrimEnd('\\');
                        }
                        else
                        {
                            fullpath = value;

                        }
                        if (this.PathHistory != null)
                        {
                            // The history receives the untrimmed value.
                            PathHistory.PathStore(value);
                        }
                    }
                    catch { }


                }
                if (change == false)
                {
                    UpdateView(true);
                    UpdateIcon();
                    this.OnPropertyChanged("DisplayPath");
                }
            }
        }

        public override string FileName
        {
            get
            {
                string r = "";
                // Folders show their whole last path segment, including any dotted part; files
                // drop the extension.
                if (IsFolder == true)
                {
                    r = cHelperFiles.GetFileNameWithExtFromPath(this.FullPath.TrimEnd('\\'));
                }
                else
                {
                    r = cHelperFiles.GetFileNameWithoutExtensionFromPath(this.FullPath);
                }
                return r;
            }
        }

        private string project = "";
        private string alias = "";
        private int sortOrder = 0;
        private string displayPath = "";
        
        internal SharedPath SharedPathStor { get; set; }
        private long accessedT = 0;
        private long modifiedT = 0;

        /// <summary>
        /// Parameterless constructor that Newtonsoft.Json uses when deserializing; it then fills in
        /// the properties marked JsonProperty.
        /// </summary>
        [Newtonsoft.Json.JsonConstructorAttribute]
        public PathData()
        {

        }
        /// <summary>
        /// Tab entries go into the tab-history group with sort order 1000 and get a navigation
        /// history; all other entries go into "Default". A tab is always treated as a folder.
        /// </summary>
        public PathData(string __fullPath,bool __isTab = false, bool __isFolder = true)
        {
            this.FullPath = __fullPath;
            if (__isTab)
            {
                project = r.PathsGroupTitleTabHistory;
                this.PathHistoryInit();
                sortOrder = 1000;
            }
            else
            {
                project = "Default";
            }


            this.IsFolder = __isTab || __isFolder;
        }
        public PathData(string __fullPath,string proj, string _alias,FSITypes __fsiType, int _sortOrder = -1)
        {
            this.FullPath = __fullPath;
            // FSI types other than Folder and File leave IsFolder at its default, and a sort order
            // of -1 keeps the default 0.
            if(__fsiType == FSITypes.Folder)
            {
                IsFolder = true;
                
            }else if (__fsiType == FSITypes.File)
            {
                IsFolder = false;
            }
            Project = proj;
            alias = _alias;
            if (_sortOrder != -1)
            {
                sortOrder = _sortOrder;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute]
        public string Project
        {
            get { return project; }
            set { project = value; this.OnPropertyChanged("Project"); }
        }

        [Newtonsoft.Json.JsonPropertyAttribute]
        public int SortOrder
        {
            get { return sortOrder; }
            set { sortOrder = value; this.OnPropertyChanged("SortOrder"); }
        }
        [Newtonsoft.Json.JsonPropertyAttribute]
        public string Alias
        {
            get { return alias; }
            // Raises DisplayPath, the property that shows the alias.
            set { alias = value;
                this.OnPropertyChanged("DisplayPath");
            }
        }

        public string DisplayPath
        {
            get {

                // Reads the fsi field rather than FSI, so the placeholder is returned until FSI
                // has been read or assigned. After that, a non-blank alias shows as "[alias]" and
                // anything else shows the full path.
                if (fsi == null)
                {
                    return "No tab info";
                }

                if (string.IsNullOrWhiteSpace(alias) == true)
                {
                    return this.FullPath;
                }
                return "[" + alias + "]";
            }
        }
        [Newtonsoft.Json.JsonPropertyAttribute]
        public long AccessedT
        {
            get { return accessedT; }
            set { accessedT = value; }
        }
        [Newtonsoft.Json.JsonPropertyAttribute]
        public long ModifiedT
        {
            get { return modifiedT; }
            set { modifiedT = value; }
        }
    }

}
