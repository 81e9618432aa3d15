using System.Collections.Generic;
using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    /// <summary>
    /// The folder a pane shows, handed from control to control as CurrentPath / pPath, together
    /// with what to select, scroll to and do once the list is bound. Each navigation assigns a new
    /// instance, so two instances are never treated as equal, even for the same folder: a new one
    /// with the same path still counts as a change and refreshes the pane.
    /// </summary>
    public class SharedPath
    {
        /// <summary>
        /// The folder to show.
        /// </summary>
        public string path;

        /// <summary>
        /// What the list does after it has bound to the folder.
        /// </summary>
        public PostBindActions postBindAction = PostBindActions.None;

        public SharedPath(string path) : this(path, false)
        {
        }

        /// <summary>
        /// With isFile set, a path that names an existing file opens its folder with the file
        /// selected, e.g. "C:\a\b.txt" gives path "C:\a" and SelectedFile "C:\a\b.txt". A folder,
        /// or a path that does not exist, is kept as the path to show.
        /// </summary>
        public SharedPath(string path, bool isFile)
        {
            if (isFile && !string.IsNullOrEmpty(path) && File.Exists(path))
            {
                this.path = Path.GetDirectoryName(path);
                SelectedFile = path;
            }
            else
            {
                this.path = path;
            }
        }

        /// <summary>
        /// Opens path with selectedFile selected, e.g. the parent folder with the folder that was
        /// just left.
        /// </summary>
        public SharedPath(string path, string selectedFile)
        {
            this.path = path;
            SelectedFile = selectedFile;
        }

        public SharedPath(string path, string selectedFile, PostBindActions postBindAction) : this(path, selectedFile)
        {
            this.postBindAction = postBindAction;
        }

        /// <summary>
        /// The full path of the one item to select once the list is bound, or null.
        /// </summary>
        public string SelectedFile { get; set; }

        /// <summary>
        /// Full paths of the items to select once the list is bound. Never null unless a caller
        /// sets it so.
        /// </summary>
        public List<string> SelectedFiles { get; set; } = new List<string>();

        /// <summary>
        /// The vertical scroll position to restore, as a fraction of the scrollable height (0 is
        /// the top).
        /// </summary>
        public double ScrollPercentage { get; set; }

        /// <summary>
        /// Whether the path is known to exist. Unknown until someone checks.
        /// </summary>
        public PathCheckedStates PathCheckedState { get; set; } = PathCheckedStates.Unknown;
    }
}
