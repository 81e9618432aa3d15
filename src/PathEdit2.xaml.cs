/*
 * A WPF user control for typing or picking a folder path in a popup. Each text-changing keystroke
 * bumps an edit counter and calls PathEdited, which rebuilds a suggestion list grouped by Project.
 * The suggestions come from the clipboard, parent folders, tab history, favorites, destinations,
 * history and live directory enumeration. A confirmed choice sets the CurrentPath dependency
 * property, whose change callback raises the response event and closes the popup. Loaded adds an
 * Escape command binding to the host window, and ClosePopup and Unloaded remove it again. The copy
 * buttons put the text box content on the clipboard in several formats.
 */
using Alphaleonis.Win32.Filesystem;
using Melratra.Properties;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for PathEdit2.xaml
    /// </summary>
    public partial class PathEdit2 : UserControl
    {
        /// <summary>
        /// Popup that hosts this control. Only the two-argument constructor sets it, and ClosePopup
        /// closes it only when it is not null.
        /// </summary>
        private Popup _popupParent;
        /// <summary>
        /// Window whose current browser tab supplies the tab-history suggestions.
        /// GetHistoryFromCurrentTab uses it only when it is an OCWinBase.
        /// </summary>
        private Window _win;
        /// <summary>
        /// Clipboard path captured once during construction. It is listed first whenever the text
        /// box is empty.
        /// </summary>
        private PathData _clipboardPath;
        /// <summary>
        /// Init binds the list box to this exact collection instance, so the suggestions are
        /// changed in place with ClearAndAddRange rather than by assigning a new collection.
        /// </summary>
        private RangeObservableCollection<FileFolderDataBase> AssocitatedCollection
        {
            get
            {
                return associtatedCollection;
            }
            set
            {
                associtatedCollection = value;
            }
        }
        /// <summary>
        /// Static, so it is shared by every instance. Once a single clipboard read takes longer
        /// than 800 ms, every later instance skips the clipboard for the rest of the process.
        /// </summary>
        private static bool _enableClipboardGet = true;

        /// <summary>
        /// Pool of known paths that PathEdited rebuilds on every call. The one-character prefix
        /// filter and MatchMultipleWords search this pool.
        /// </summary>
        List<FileFolderDataBase> _otheritems;
        private RangeObservableCollection<FileFolderDataBase> associtatedCollection = new RangeObservableCollection<FileFolderDataBase>();
        /// <summary>
        /// Path handed to SetPath. It is the working folder for the cmd/wsl/ps/wt/explorer keywords
        /// and the source of parent folders while the text is empty.
        /// </summary>
        private string _originalPath = string.Empty;
        /// <summary>
        /// Edit counter, incremented by each text-changing key release. PathEdited captures it
        /// before awaiting the directory search and drops its results if it has changed since.
        /// </summary>
        private int editIter;
        /// <summary>
        /// Signature of the response event. OnPathChanged raises it with result true and the newly
        /// chosen path.
        /// </summary>
        internal delegate void PathEditResponse(bool result, SharedPath sharedPath);
        internal event PathEditResponse response;

        /// <summary>
        /// Escape binding created in Loaded and added to the host window, so Escape closes the
        /// popup even when focus is elsewhere in that window.
        /// </summary>
        System.Windows.Input.CommandBinding escCommand_binding;
        private OCWinBase ocWindowRef = null;

        /// <summary>
        /// Constructor for use without a popup. No expand animation runs here, and the grid's clip
        /// is cleared so its content is not clipped.
        /// </summary>
        public PathEdit2()
        {
            Init();
            PathEdit2Grid.Clip = null;
        }

        public PathEdit2(Popup popupParent, Window win)
        {
            _popupParent = popupParent;
            _win = win;

            Init();
            // Takes the margin from the ShadowThickness application resource so the shadow border
            // has room. The resource must exist and be a Thickness, or the unboxing cast throws.
            PathEdit2Grid.Margin = (Thickness)Application.Current.Resources["ShadowThickness"];

            // Queued on the dispatcher so the reveal and fade storyboards start after the
            // constructor has returned, not while the control is still being built.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                AnimateExpand();
            }));
        }

        private void Init()
        {
            InitializeComponent();

            _otheritems = new List<FileFolderDataBase>();

            // The list box reads the shared collection, and grouping its default view by Project
            // puts each suggestion under its source heading, such as clipboard, parent folders,
            // tab history or search.
            pathEditListBox.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = AssocitatedCollection });
            var view = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(AssocitatedCollection);
            var groupDescription = new System.Windows.Data.PropertyGroupDescription("Project");
            view.GroupDescriptions.Add(groupDescription);

            if (_enableClipboardGet)
            {
                // Times the clipboard read. A slow read disables clipboard reads for every later
                // instance through the static flag.
                var sw = System.Diagnostics.Stopwatch.StartNew();
                GetClipboardPathOnce();
                if (sw.ElapsedMilliseconds > 800)
                {
                    _enableClipboardGet = false;
                    MyEventAggregator.LogError2($"Clipboard took too long to respond ({sw.ElapsedMilliseconds}ms). Disabling for this session.");
                }
            }
        }

        /// <summary>
        /// Reads the clipboard in a single attempt and, when the result is not blank, wraps it as a
        /// PathData under the clipboard group title. If building the item throws, the exception
        /// goes to telemetry and _clipboardPath stays unset.
        /// </summary>
        private void GetClipboardPathOnce()
        {
            string path = ClipboardHelper.GetPathFromClipboardOneAttempt(out var isfile);

            if (!string.IsNullOrWhiteSpace(path))
            {
                try
                {
                    var pathobj = new PathData(path, Properties.Resources.PathsGroupTitleClipboard, path, isfile, 32000);
                    _clipboardPath = pathobj;
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                }
            }
        }

        /// <summary>
        /// A null or empty path leaves both the text and _originalPath as they were.
        /// PathEdited(null) then always runs, so the unfiltered list appears: clipboard path,
        /// parent folders of _originalPath, then up to 50 other entries.
        /// </summary>
        public void SetPath(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                PathEditTextBox.Text = path;
                _originalPath = path;
            }

            PathEdited(null);
        }

        /// <summary>
        /// Plays the clip-reveal storyboard on the grid and the fade-in storyboard on the shadow
        /// border. Both resources are looked up from this control's resource scope.
        /// </summary>
        private void AnimateExpand()
        {
            Storyboard storyboard = TryFindResource("CustomPathEditClipRevealStoryboard") as Storyboard;
            storyboard.Begin(PathEdit2Grid);

            Storyboard storyboard2 = TryFindResource("FadeInStoryboard") as Storyboard;
            storyboard2.Begin(shadowBorder);
        }

        /// <summary>
        /// Selecting all the text first means the user's first keystroke replaces the current path.
        /// Any exception from selecting or focusing is ignored.
        /// </summary>
        internal void SetFocusOnTextBox()
        {
            try
            {
                PathEditTextBox.SelectAll();
                PathEditTextBox.Focus();
            }
            catch {; }
        }

        /// <summary>
        /// Moves the list selection from the text box without leaving it. Up and Down step one
        /// item. PageDown and PageUp jump to the nearest PathData whose Project group differs from
        /// the selected one. The chosen item's path is mirrored into the text box.
        /// </summary>
        private void PathEditTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            object nextItem = null;
            try
            {
                // With nothing selected, SelectedIndex is -1, so Down picks item 0. With 5 items
                // and index 4 selected, 5 is not less than 5, so nothing changes.
                if (e.Key == Key.Down)
                {
                    if (pathEditListBox.Items.Count > 0)
                    {
                        var selIndex = pathEditListBox.SelectedIndex;
                        if ((selIndex + 1) < pathEditListBox.Items.Count)
                        {
                            selIndex++;

                            var newItem = pathEditListBox.Items[selIndex];
                            nextItem = newItem;
                        }
                    }
                }
                else if (e.Key == Key.Up)
                {
                    if (pathEditListBox.Items.Count > 0)
                    {
                        var selIndex = pathEditListBox.SelectedIndex;
                        // At index 0, or with nothing selected (-1 - 1 = -2), nothing changes.
                        if ((selIndex - 1) >= 0)
                        {
                            selIndex--;

                            var newItem = pathEditListBox.Items[selIndex];
                            nextItem = newItem;
                        }
                    }
                }
                else if (e.Key == Key.PageDown || e.Key == Key.Next)
                {
                    if (pathEditListBox.Items.Count > 0)
                    {
                        var selIndex = pathEditListBox.SelectedIndex;

                        var item = pathEditListBox.Items[selIndex];
                        if(item is PathData pd)
                        {
                            string currentGroup = pd.Project;
                            // Scans forward from the selected index for the first item of a
                            // different group. For example, with groups [A, A, B, B] and index 0
                            // selected, this lands on index 2. With no later group, nextItem stays
                            // null and nothing moves.
                            for (int i = selIndex; i < pathEditListBox.Items.Count; i++)
                            {
                                var nextItemTest = pathEditListBox.Items[i] as PathData;
                                if(nextItemTest != null)
                                {
                                    if(nextItemTest.Project != currentGroup)
                                    {
                                        nextItem = nextItemTest;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (e.Key == Key.PageUp || e.Key == Key.Prior)
                {
                    if (pathEditListBox.Items.Count > 0)
                    {
                        var selIndex = pathEditListBox.SelectedIndex;

                        var item = pathEditListBox.Items[selIndex];
                        if (item is PathData pd)
                        {
                            string currentGroup = pd.Project;
                            // Scans backward to the nearest item of a different group, which is
                            // the last item of the previous group. For example, with groups [A, A,
                            // B, B] and index 3 selected, this lands on index 1.
                            for (int i = selIndex; i >= 0; i--)
                            {
                                var nextItemTest = pathEditListBox.Items[i] as PathData;
                                if (nextItemTest != null)
                                {
                                    if (nextItemTest.Project != currentGroup)
                                    {
                                        nextItem = nextItemTest;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch {; }

            if(nextItem != null)
            {
                string nextPath = GetPathFromItem(nextItem);
                // GetPathFromItem yields null for anything other than a PathData or a string, and
                // then the text and selection are left as they were.
                if (nextPath == null) return;

                // Strips trailing backslashes except for a lone "\". For example, "C:\Temp\"
                // becomes "C:\Temp", and "C:\" becomes "C:".
                if (nextPath != "\\")
                {
                    nextPath = nextPath.TrimEnd('\\');
                }

                PathEditTextBox.Text = nextPath;
                // Puts the caret at the end so further typing appends to the mirrored path.
                PathEditTextBox.CaretIndex = PathEditTextBox.Text.Length;
                pathEditListBox.SelectedItem = nextItem;
                pathEditListBox.ScrollIntoView(nextItem);
            }
        }

        private void PathEditTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Navigation and confirm keys are left out here. Refiltering on them would rebuild the
            // list and clear the selection, because PathEdited ends by setting SelectedItem to
            // null.
            if (e.Key != Key.Left
                && e.Key != Key.Right
                && e.Key != Key.Up
                && e.Key != Key.Down
                && e.Key != Key.PageUp
                && e.Key != Key.PageDown
                && e.Key != Key.Prior
                && e.Key != Key.Next
                && e.Key != Key.Home
                && e.Key != Key.End
                && e.Key != Key.Escape
                && e.Key != Key.Return
                )
            {
                // Incremented before PathEdited so that call captures the new value, and any
                // earlier call still awaiting its search sees the change and stops.
                editIter++;
                PathEdited(PathEditTextBox.Text);
            }
            else if (e.Key == Key.Return)
            {
                // The shell keywords open the shell in _originalPath, the folder the control was
                // opened with, not in the typed text.
                if (PathEditTextBox.Text.Equals("cmd", StringComparison.OrdinalIgnoreCase))
                {
                    HelperCMD.OpenCommandLine(_originalPath);
                    MyEventAggregator.LogMessage2("Command line opened. You can also open it with shortcut " + ShortcutManager.GetLocalizedShortcut("OpenCMD"));
                    return;
                }
                else if(PathEditTextBox.Text.Equals("wsl", StringComparison.OrdinalIgnoreCase))
                {
                    HelperCMD.OpenWSL(_originalPath);
                    return;
                }
                else if (PathEditTextBox.Text.Equals("ps", StringComparison.OrdinalIgnoreCase))
                {
                    HelperCMD.OpenCMD(_originalPath, CommandShells.PowerShell);
                    return;
                }
                else if (PathEditTextBox.Text.Equals("wt", StringComparison.OrdinalIgnoreCase) 
                    || PathEditTextBox.Text.Equals("terminal", StringComparison.OrdinalIgnoreCase))
                {
                    HelperCMD.OpenCMD(_originalPath, CommandShells.Terminal);
                    return;
                }
                else if (PathEditTextBox.Text.StartsWith("explorer", StringComparison.OrdinalIgnoreCase))
                {
                    cHelperFiles.TryOpenInExplorer(_originalPath);
                    return;
                }
                else
                {
                    if (cHelperFiles.IsPathToRecycleBin(PathEditTextBox.Text, true))
                    {
                        SharedPath sharedPath = new SharedPath("%RecycleBin%", false);
                        // Assigning CurrentPath runs OnPathChanged, which raises response and
                        // closes the popup.
                        CurrentPath = sharedPath;
                        e.Handled = true;
                        return;
                    }

                    string path = cHelperFiles.CleanPath(PathEditTextBox.Text);

                    if (cHelperFiles.IsPathValidAndReport(path))
                    {
                        if (path.IndexOf(':') > 5)
                        {
                            MyEventAggregator.LogError2(Properties.Resources.MSG_E_PathContainsColon);
                            return;
                        }
                        else if (IsInvalidPath(path))
                        {
                            return;
                        }

                        // Environment variables are expanded only after the colon and scheme
                        // checks, and before the file and folder existence tests.
                        path = cHelperFiles.TranslateEnvironmentPath(path);

                        try
                        {
                            // An existing file is converted to a path-and-file pair. Otherwise the
                            // folder, or its parent if the folder is missing, is used. An empty
                            // result shows the "folder does not exist" error. Any exception in
                            // this block is swallowed and the popup stays open.
                            path = cHelperFiles.ToDriveUppercase(path);

                            //is it a full path to a file?
                            if (cHelperFiles.FileExists(path))
                            {
                                //it's a file AND IT EXISTS
                                SharedPath sharedPath = cHelperFiles.ConvertPathToPathFilePair(path);
                                CurrentPath = sharedPath;
                                e.Handled = true;
                                return;
                            }

                            //check if valid path and return the parent path if no exist
                            string newPath = cHelperFiles.CheckPathAndReturnParentOnFail(path);

                            if (!string.IsNullOrWhiteSpace(newPath))
                            {
                                SharedPath sharedPath = cHelperFiles.ConvertPathToPathFilePair(newPath);
                                CurrentPath = sharedPath;
                                e.Handled = true;
                            }
                            else
                            {
                                //bad path
                                MyEventAggregator.LogError2(Properties.Resources.MSG_E_FolderDoesNotExist);
                            }
                        }
                        catch { }
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape closes the popup. The window-level Escape binding does the same.
                ClosePopup();
            }
        }

        /// <summary>
        /// Returns true for blank input, and also returns true after showing a specific error when
        /// the path contains an http:, https:, ftp:, smb: or nfs: substring. These substring tests
        /// are case-sensitive. Any other path returns false.
        /// </summary>
        private bool IsInvalidPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return true;
            }
            if (path.Contains("http:") || path.Contains("https:") || path.Contains("ftp:"))
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_PathContainsHttpOrFtp);
            }
            else if (path.Contains("smb:"))
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_PathContainsSmb);
            }
            else if (path.Contains("nfs:"))
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_PathContainsNfs);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prefix search of subfolders. "C:\Win" becomes root "C:\" and pattern "Win*", and a path
        /// ending in "\" lists every subfolder. Input with no backslash gives an empty root, which
        /// fails Directory.Exists and returns null.
        /// </summary>
        public async Task<string[]> GetDirSuggestionsTaskOLD(string pathPartial)
        {
            string searchString = "*";
            string rootPath = pathPartial;

            if (!pathPartial.EndsWith(@"\"))
            {
                var indexOfBackslash = pathPartial.LastIndexOf(@"\");

                rootPath = pathPartial.Substring(0, indexOfBackslash + 1);//add extra before removed backslash
                searchString = pathPartial.Substring(indexOfBackslash + 1) + "*";//add extra for wildcard
            }

            if (!Directory.Exists(rootPath))
            {
                return null;
            }

            if (searchString.IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1)
            {
                return null;
            }

            var dirs = Directory.GetDirectories(rootPath, searchString);
            return dirs;
        }

        /// <summary>
        /// Substring search of subfolders. "C:\Win" becomes root "C:\", pattern "*Win*" and prefix
        /// "Win", and names starting with the prefix are sorted first. A missing root or invalid
        /// characters returns null.
        /// </summary>
        public async Task<IEnumerable<string>> GetDirSuggestionsTask(string pathPartial)
        {
            IEnumerable<string> dirs;
            string searchString = "*";
            string filterStart = "";
            string rootPath = pathPartial;

            try
            {
                if (!pathPartial.EndsWith(@"\"))
                {
                    var indexOfBackslash = pathPartial.LastIndexOf(@"\");

                    rootPath = pathPartial.Substring(0, indexOfBackslash + 1);//add extra before removed backslash
                    searchString = "*" + pathPartial.Substring(indexOfBackslash + 1) + "*";//add extra for wildcard
                    filterStart = pathPartial.Substring(indexOfBackslash + 1);
                }

                if (!Directory.Exists(rootPath))
                {
                    return null;
                }

                if (searchString.IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1)
                {
                    return null;
                }

                var dirInfo = new Alphaleonis.Win32.Filesystem.DirectoryInfo(rootPath);
                // DirectoryEnumerationOptions.ContinueOnException asks the library to keep
                // enumerating past per-entry errors instead of aborting.
                var ret = dirInfo.EnumerateDirectories(searchString, DirectoryEnumerationOptions.ContinueOnException);
                // The ordering key is a bool and OrderByDescending is stable, so prefix matches
                // come first and each part keeps enumeration order. ToList forces the enumeration
                // inside the try, so its exceptions are caught here.
                dirs = ret.OrderByDescending(i => i.Name.StartsWith(filterStart, StringComparison.CurrentCultureIgnoreCase)).Select(x => x.FullName).ToList();
            }
            catch(Exception ex)
            {
                // On failure the partial path is appended to the telemetry message and null is
                // returned, which PathEdited treats as "no search results".
                Telemetry.TrackException(new Exception(ex.Message + pathPartial, ex));
                dirs = null;
            }

            return dirs;
        }

        /// <summary>
        /// Rebuilds the suggestions for the current text. Empty text shows everything. One
        /// character prefix-matches the pool. Longer text starting with a drive letter colon or
        /// "\\" enumerates folders in the background. Any other text runs a word search of the
        /// pool.
        /// </summary>
        private async void PathEdited(string pathPartial)
        {
            IsBusy = true;

            string searchText = Properties.Resources.Search;
            int lastEditIter = editIter;

            List<FileFolderDataBase> newList = new List<FileFolderDataBase>();
            // The pool is gathered again on each call, so changes to favorites, destinations,
            // history or the current tab show up on the next keystroke.
            _otheritems = new List<FileFolderDataBase>();

            GetOtherPathSources(_otheritems);

            if (string.IsNullOrEmpty(pathPartial))
            {
                //it's empty, return everything

                //add the clipboard path
                if (_clipboardPath != null)
                {
                    newList.Add(_clipboardPath);
                }

                //add ancestors
                AddAncestors(_originalPath, newList);

                //add the regular stuff
                newList.AddRange(_otheritems.Take(50));
            }
            else if (pathPartial.Length == 1)
            {
                //return list that starts with one character match
                newList.AddRange(_otheritems.Where(a => { return a?.FullPath.StartsWith(PathEditTextBox.Text, StringComparison.CurrentCultureIgnoreCase) == true; }).Take(20));
            }
            else//has more than one character, filter based on that
            {
                // Requires more than two characters. "C:\Us" (index 1 is ':') and "\\srv" take
                // this branch, while "C:" or "ab" go to the word search.
                if(pathPartial.Length > 2 && (pathPartial[1] == ':' || pathPartial.StartsWith("\\\\")))
                {
                    //it's a path with a valid start C:\ or \\
                    IEnumerable<string> res = await Task.Run(() => { return GetDirSuggestionsTask(pathPartial); });

                    // A newer keystroke has started its own rebuild, so these stale results are
                    // dropped. IsBusy is left for that newer call to reset.
                    if (lastEditIter != editIter) return;
                    if(pathEditListBox == null) return;

                    if(res != null)
                    {
                        foreach (string path in res)
                        {
                            var pathobj = new PathData(path, false, true);
                            pathobj.Project = searchText;
                            newList.Add(pathobj);
                        }
                    }

                    // Parent folders of the typed path are appended after the search results under
                    // their own group.
                    AddAncestors(pathPartial, newList);
                }
                else
                {
                    newList.AddRange(MatchMultipleWords(pathPartial, 10));
                }
            }

            // Replaces the contents in place, keeping the binding and grouping set up in Init.
            associtatedCollection.ClearAndAddRange(newList);

            // Clears the selection so the next Down press starts from the first item.
            pathEditListBox.SelectedItem = null;

            IsBusy = false;
        }

        /// <summary>
        /// Appends each ancestor from GetAncestors as a PathData under the parent-folders group, in
        /// the order returned. Nothing is added when it returns null.
        /// </summary>
        private void AddAncestors(string pathPartial, List<FileFolderDataBase> newList)
        {
            var ancestors = GetAncestors(pathPartial);
            if (ancestors != null)
            {
                foreach (var ancestor in ancestors)
                {
                    //append ancestors
                    PathData pv2 = new PathData(ancestor, false, true);
                    pv2.Project = Melratra.Properties.Resources.PathsGroupTitleParentFolders;
                    newList.Add(pv2);
                }
            }
        }

        /// <summary>
        /// Returns null for input shorter than 4 characters, or when the last backslash sits before
        /// index 2. Otherwise it drops the final segment and lists the remaining path and each
        /// shorter prefix of its parts, deepest first.
        /// </summary>
        private List<string> GetAncestors(string pathPartial)
        {
            if (pathPartial.Length < 4)
            {
                return null;
            }

            var ancestors = new List<string>();

            pathPartial.TrimEnd('\\');

            // Dropping the last character means a trailing backslash does not count as a segment.
            // Both "C:\Users\me\" and "C:\Users\me" cut to "C:\Users" before splitting.
            pathPartial = pathPartial.Substring(0, pathPartial.Length - 1);

            var last = pathPartial.LastIndexOf("\\");
            if (last < 2) return null;
            pathPartial = pathPartial.Substring(0, last);

            var parts = cHelper.SplitPathIntoArray(pathPartial);

            if (parts == null)
            {
                return null;
            }

            try
            {
                // Combines all remaining parts, records the result, then removes the last part
                // until none are left. An exception ends the loop and returns the ancestors
                // collected so far.
                while (parts.Count() > 0)
                {
                    var finalPath = Alphaleonis.Win32.Filesystem.Path.Combine(parts.ToArray());
                    ancestors.Add(finalPath);
                    parts.RemoveAt(parts.Count - 1);
                }
            }
            catch (Exception)
            {
            }

            return ancestors;
        }

        /// <summary>
        /// Splits the query on commas, spaces and semicolons. One word must appear in the file
        /// name. Several words must all appear in the full path, and those matches are ordered by
        /// "name starts with the whole query", then by path. The query runs lazily when PathEdited
        /// enumerates it.
        /// </summary>
        IEnumerable<FileFolderDataBase> MatchMultipleWords(string query, int limit)
        {
            var allWords = query.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);

            if (allWords.Length == 1)
            {
                //query contains only one word
                var res = _otheritems.Where(item =>
                {
                    var name = item.FileNameWithExt;
                    foreach (string word in allWords)
                    {
                        if (name.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) < 0)
                            return false;
                    }
                    return true;
                }).Take(limit);

                return res;
            }
            else
            {
                //query has more words, return all if they are matched against path

                var res = _otheritems.Where(item =>
                {
                    var path = item.FullPath;
                    foreach (string word in allWords)
                    {
                        if (path.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) < 0)
                            return false;
                    }
                    return true;
                }).Take(limit);

                // Take runs before the ordering, so only the first `limit` matches, in pool order,
                // are sorted. A query made only of separators yields no words, and every item
                // matches this branch.
                return res.OrderByDescending(i => i.FileNameWithExt.StartsWith(query, StringComparison.CurrentCultureIgnoreCase)).ThenBy(i => i.FullPath);
            }
        }

        /// <summary>
        /// True while PathEdited is rebuilding the list, exposed as a dependency property for
        /// binding.
        /// </summary>
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(PathEdit2), new PropertyMetadata(false));


        /// <summary>
        /// The path the user confirmed. Setting it is how every confirm action reports the choice,
        /// through OnPathChanged.
        /// </summary>
        public SharedPath CurrentPath
        {
            get { return (SharedPath)GetValue(CurrentPathProperty); }
            set { SetValue(CurrentPathProperty, value); }
        }
        public static readonly DependencyProperty CurrentPathProperty =
            DependencyProperty.Register("CurrentPath", typeof(SharedPath), typeof(PathEdit2), new PropertyMetadata(new PropertyChangedCallback(OnPathChanged)));

        /// <summary>
        /// Runs only when the property value actually changes, so assigning an equal value again
        /// does nothing. Without a response subscriber the popup is not closed here.
        /// </summary>
        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var p = args.NewValue as SharedPath;
            var that = (PathEdit2)o;
            if (that.response != null)
            {
                that.response(true, p);
                that.ClosePopup();
            }
        }

        /// <summary>
        /// Uses the focused container rather than SelectedItem. Right copies the item's path into
        /// the text box for further editing, and Return confirms it as the current path.
        /// </summary>
        private void PathEditListBox_KeyUp(object sender, KeyEventArgs e)
        {
            ListBoxItem lbi = cHelper.GetFocusedLBI(pathEditListBox);

            if (lbi == null)
            {
                return;
            }

            string path = GetPathFromItem(lbi.Content);

            if (path == null)
            {
                return;
            }

            if (e.Key == Key.Right)
            {
                PathEditTextBox.Text = path;
                PathEditTextBox.Focus();
                PathEditTextBox.CaretIndex = PathEditTextBox.Text.Length;
            }
            else if (e.Key == Key.Return)
            {
                CurrentPath = new SharedPath(path, false);
            }
        }

        private void pathEditListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Maps the clicked element to its ListBoxItem. Clicks outside any item give null and
            // are ignored.
            var item = ItemsControl.ContainerFromElement(pathEditListBox, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (item != null)
            {
                string path = string.Empty;

                var it = item.Content;
                // Unlike GetPathFromItem, this also takes any FileFolderDataBase and DriveData.
                if (it is FileFolderDataBase w)
                {
                    path = w.FullPath;
                }
                else if (it is DriveData d)
                {
                    path = d.DrivePath;
                }

                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                if (e.ClickCount == 2)
                {
                    //double click navigates rather than filling the textbox
                    CurrentPath = new SharedPath(path, false);
                }
                else
                {
                    // A single click fills the text box, keeps keyboard focus there and selects
                    // the item. Marking the event handled stops the list box from processing the
                    // click itself.
                    PathEditTextBox.Text = path;
                    PathEditTextBox.Focus();
                    Keyboard.Focus(PathEditTextBox);
                    PathEditTextBox.CaretIndex = PathEditTextBox.Text.Length;
                    pathEditListBox.SelectedItem = it;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Only PathData and plain strings give a path, and anything else gives null. The keyboard
        /// handlers use this, while the mouse handler reads items directly.
        /// </summary>
        private string GetPathFromItem(object o)
        {
            if (o is PathData pv)
            {
                return pv.FullPath;
            }
            else if (o is string st)
            {
                return st;
            }

            return null;
        }

        /// <summary>
        /// The host window must be an OCWinBase, because both the Escape binding and the later
        /// removal in ClosePopup and Unloaded cast to it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            escCommand_binding = new System.Windows.Input.CommandBinding(WindowCommands.EscCommand);
            escCommand_binding.Executed += new ExecutedRoutedEventHandler(escCommand_binding_Executed);

            ocWindowRef = (OCWinBase)Window.GetWindow(this);
            ocWindowRef.CommandBindings.Add(escCommand_binding);

            // The list's display design comes from the default-path file view design in the main
            // settings.
            FileViewDesign lfvd = new FileViewDesign();
            lfvd = MainSettings.Instance.FileViewDesignDefaultPath;
            pathEditListBox.ListBoxFileViewDesignSource = lfvd;
        }

        /// <summary>
        /// Points the list at two fixed sample folders instead of the suggestion collection.
        /// </summary>
        private void AddDummyData()
        {
            List<PathData> dummyData = new List<PathData>();
            dummyData.Add(new PathData(@"c:\temp", false, true));
            dummyData.Add(new PathData(@"c:\windows", false, true));
            pathEditListBox.ItemsSource = dummyData;
        }

        private void escCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ClosePopup();
        }

        /// <summary>
        /// Closes the popup, if there is one, then detaches the Escape handler and removes its
        /// binding from the window. Unloaded performs the same removal.
        /// </summary>
        public void ClosePopup()
        {
            if(_popupParent != null)
                _popupParent.IsOpen = false;
            escCommand_binding.Executed -= new ExecutedRoutedEventHandler(escCommand_binding_Executed);

            OCWinBase window = (OCWinBase)Window.GetWindow(this);
            window.CommandBindings.Remove(escCommand_binding);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            escCommand_binding.Executed -= new ExecutedRoutedEventHandler(escCommand_binding_Executed);
            ocWindowRef.CommandBindings.Remove(escCommand_binding);

            try
            {
                if (this.pathEditListBox != null)
                {
                    // Removes the list box's registered name from this control's name scope. Any
                    // failure, such as the name not being registered, is ignored.
                    System.Windows.NameScope.GetNameScope(this).UnregisterName("pathEditListBox");
                }
            }
            catch
            {
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        /// <summary>
        /// Order matters: the empty-text list takes only the first 50 entries and the filters take
        /// the first 10 or 20. The pool order is up to seven current-tab history entries,
        /// favorites, destinations, then global history. A failure reading tab history is skipped.
        /// </summary>
        private void GetOtherPathSources(List<FileFolderDataBase> list)
        {
            //add from history
            try
            {
                var recentFromCurrentTab = GetHistoryFromCurrentTab(6);
                if (recentFromCurrentTab != null)
                {
                    list.AddRange(recentFromCurrentTab);
                }
            }
            catch
            {
            }

            //add favorites
            list.AddRange(Melratra.FavoritesSingleton.Instance.PathCollection);

            //add destinations
            if (PathsSingleton.Instance.DestinationsCollection.Count > 0)
            {
                list.AddRange(PathsSingleton.Instance.DestinationsCollection);
            }

            //add history
            if (PathsSingleton.Instance.HistoryCollection.Count > 0)
            {
                list.AddRange(PathsSingleton.Instance.HistoryCollection);
            }
        }

        /// <summary>
        /// Returns null when _win is not an OCWinBase, no tab is selected, or the tab's history has
        /// fewer than 2 entries. Entries with invalid characters are skipped.
        /// </summary>
        public List<PathData> GetHistoryFromCurrentTab(int count)
        {
            OCWinBase ocWin = _win as OCWinBase;

            if (ocWin != null)
            {
                PathListBox lb = ocWin._browsers.CurrentBrowserViewTabs;
                var item = lb.SelectedItem;
                if (item == null)
                {
                    return null;
                }

                PathData pv = item as PathData;
                List<PathData> newList = new List<PathData>();

                if (pv != null && pv.PathHistory != null)
                {
                    if (pv.PathHistory.PathList.Count < 2)
                    {
                        return null;
                    }

                    foreach (string p in pv.PathHistory.PathList)
                    {
                        if (!cHelperFiles.ContainsInvalidPathCharacters(p))
                        {
                            PathData pv2 = new PathData(p, false, true);
                            pv2.IsFolder = true;
                            pv2.Project = Melratra.Properties.Resources.PathsGroupTitleTabHistory;
                            pv2.SortOrder = -1;
                            newList.Add(pv2);
                            // The count is decremented after each add and the loop stops once it
                            // drops below zero, so a count of 6 yields up to 7 entries.
                            count--;

                            if (count < 0)
                            {
                                break;
                            }
                        }
                    }
                }

                return newList;
            }

            return null;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Marking key releases handled stops them from bubbling past this control to its
        /// ancestors.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            e.Handled = true;
        }

        /// <summary>
        /// Reads a path from the clipboard into the text box. It navigates only when the clipboard
        /// helper recognised the type, otherwise the text is just filled in. Errors are shown to
        /// the user and sent to telemetry along with the clipboard text.
        /// </summary>
        private void PasteAndGo_Click(object sender, RoutedEventArgs e)
        {
            string textToProcess = null;
            try
            {
                textToProcess = ClipboardHelper.GetPathFromClipboardOneAttempt(out var isfile);
                if (textToProcess == null)
                {
                    return;
                }

                Clipboard.GetText();

                PathEditTextBox.Text = textToProcess;

                if(isfile != FSITypes.Unknown)
                {
                    CurrentPath = new SharedPath(textToProcess, false);
                }
            }
            catch (Exception ex)
            {
                MyEventAggregator.LogError2(ex.Message);
                Telemetry.TrackException(ex);
                if (textToProcess != null)
                {
                    Telemetry.TrackException(new Exception(textToProcess));
                }
            }
        }

        private void CopyPathBtn_Click(object sender, RoutedEventArgs e)
        {
            CopyDefault();
        }
        /// <summary>
        /// Copies the text box content in the copy format chosen in the user settings.
        /// </summary>
        private void CopyDefault()
        {
            StringCollection sc = new StringCollection();
            sc.Add(PathEditTextBox.Text);
            ClipboardHelper.ClipboardSetPathsAsTextSafe(sc, Properties.Settings.Default.CopyPathFormat);
        }
        /// <summary>
        /// Trims spaces at both ends and swaps backslashes for forward slashes, so " C:\a\b "
        /// becomes "C:/a/b".
        /// </summary>
        private void CopyAddressWithForwardSlashes_Click(object sender, RoutedEventArgs e)
        {
            string path = PathEditTextBox.Text;
            path = path.TrimStart(' ').TrimEnd(' ');
            ClipboardHelper.SetTextSafeReportLock(path.Replace("\\", "/"));
        }

        /// <summary>
        /// Trims spaces and wraps the text in double quotes, so " C:\a " becomes "C:\a" in quotes.
        /// </summary>
        private void CopyAddressWithQuotes_Click(object sender, RoutedEventArgs e)
        {
            string path = PathEditTextBox.Text;
            path = path.TrimStart(' ').TrimEnd(' ');
            ClipboardHelper.SetTextSafeReportLock("\"" + path + "\"");
        }

        /// <summary>
        /// The button's Tag must be one of the CopyPathFormats names. A tag matching none copies
        /// nothing, but the enclosing context menu is still closed, which requires the button to
        /// sit inside a ContextMenu.
        /// </summary>
        private void CustomCopy_Click(object sender, RoutedEventArgs e)
        {
            var typee = (sender as Button).Tag.ToString();
            switch (typee)
            {
                case nameof(CopyPathFormats.Backslash):
                    {
                        StringCollection sc = new StringCollection();
                        sc.Add(PathEditTextBox.Text);
                        ClipboardHelper.ClipboardSetPathsAsTextSafe(sc, CopyPathFormats.Backslash);
                    }
                    break;
                case nameof(CopyPathFormats.BackslashAndQuotes):
                    {
                        StringCollection sc = new StringCollection();
                        sc.Add(PathEditTextBox.Text);
                        ClipboardHelper.ClipboardSetPathsAsTextSafe(sc, CopyPathFormats.BackslashAndQuotes);
                    }
                    break;
                case nameof(CopyPathFormats.BackslashBackslash):
                    {
                        StringCollection sc = new StringCollection();
                        sc.Add(PathEditTextBox.Text);
                        ClipboardHelper.ClipboardSetPathsAsTextSafe(sc, CopyPathFormats.BackslashBackslash);
                    }
                    break;
                case nameof(CopyPathFormats.Slash):
                    {
                        StringCollection sc = new StringCollection();
                        sc.Add(PathEditTextBox.Text);
                        ClipboardHelper.ClipboardSetPathsAsTextSafe(sc, CopyPathFormats.Slash);
                    }
                    break;
                case nameof(CopyPathFormats.SlashAndQuotes):
                    {
                        StringCollection sc = new StringCollection();
                        sc.Add(PathEditTextBox.Text);
                        ClipboardHelper.ClipboardSetPathsAsTextSafe(sc, CopyPathFormats.SlashAndQuotes);
                    }
                    break;
                case nameof(CopyPathFormats.LongPath):
                    {
                        StringCollection sc = new StringCollection();
                        sc.Add(PathEditTextBox.Text);
                        ClipboardHelper.ClipboardSetPathsAsTextSafe(sc, CopyPathFormats.LongPath);
                    }
                    break;
                case nameof(CopyPathFormats.ShortPath):
                    {
                        StringCollection sc = new StringCollection();
                        sc.Add(PathEditTextBox.Text);
                        ClipboardHelper.ClipboardSetPathsAsTextSafe(sc, CopyPathFormats.ShortPath);
                    }
                    break;
            }
            var parent = cHelper.FindAncestor<ContextMenu>(sender as UIElement);
            parent.IsOpen = false;
        }
    }
}
