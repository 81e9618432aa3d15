/*
 * Shows a popup editor for naming a new folder under a parent path, and creates that folder. Init
 * decides which create buttons appear from the mode and the selection count. It may also put a
 * suggested name in the static previousFolderName, which FocusMainTextBox then loads into the text
 * box. Enter with modifiers, the buttons and loss of focus all lead to NewFolderCreate, which
 * validates the name, creates the directory and returns its path or an empty string. On success
 * the caller is told through the response event and the popup closes. _isExplicitClose keeps the
 * focus loss caused by that close from creating the folder a second time.
 */
using Alphaleonis.Win32.Filesystem;
using Melratra.Properties;
using Serilog;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UserControl = System.Windows.Controls.UserControl;

namespace Melratra
{
    public partial class UserControlNewFolder : UserControl, IEditablePopupUserControl
    {
        /// <summary>
        /// Static, so every instance shares it and it survives between openings. It holds the last
        /// suggested or created name. It starts as the placeholder text, which OnLostKeyboardFocus
        /// refuses to create.
        /// </summary>
        private static string previousFolderName = Properties.Resources.EnterFolderName;

        /// <summary>
        /// Set before every deliberate close (Enter, the buttons, Esc). Once true, losing keyboard
        /// focus no longer creates a folder.
        /// </summary>
        private bool _isExplicitClose;
        /// <summary>
        /// Popup that hosts this control. It is null when the parameterless constructor was used,
        /// and then closing is left to whoever handles response.
        /// </summary>
        private System.Windows.Controls.Primitives.Popup popupParent;

        /// <summary>
        /// Set by Init when the popup was opened only to wrap the current selection. In that mode
        /// Return always means create-and-move.
        /// </summary>
        private bool folderFromSelectionMode = false;
        private string parentFolder;
        /// <summary>
        /// Paths moved into the new folder by NewFolderCreateFromSelection. Init replaces this with
        /// the caller's collection.
        /// </summary>
        private StringCollection selectedItems = new StringCollection();

        public UserControlNewFolder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Use this overload when the control sits inside a Popup, so that closing can set the
        /// popup's IsOpen to false.
        /// </summary>
        public UserControlNewFolder(System.Windows.Controls.Primitives.Popup _popupParent)
        {
            popupParent = _popupParent;
            InitializeComponent();
        }

        /// <summary>
        /// Call this before the popup is shown, so that the buttons, parent path and suggested name
        /// are in place when FocusMainTextBox reads previousFolderName. The selection collection is
        /// kept by reference, not copied.
        /// </summary>
        public void Init(string _parentFolder, StringCollection _selectedItems, bool folderFromSelection)
        {
            parentFolder = _parentFolder;
            selectedItems = _selectedItems;

            if (folderFromSelection)
            {
                // Selection mode hides the plain create buttons, so create-and-move is the only
                // action offered. Its label has the item count filled into the resource format
                // string, for example 3 for three selected items.
                btnNewFolderCreate.Visibility = Visibility.Collapsed;
                btnNewFolderCreateAndOpen.Visibility = Visibility.Collapsed;
                btnNewFolderCreateWithContent.Visibility = Visibility.Visible;
                Visibility = Visibility.Visible;

                btnNewFolderCreateWithContent.Content = string.Format(Properties.Resources.Popup_NewFolder_CreateAndMoveFiles, _selectedItems.Count);
                folderFromSelectionMode = true;
            }
            else if (_selectedItems.Count > 0)
            {
                // Normal mode with a selection offers move-into-folder next to the plain create
                // buttons.
                btnNewFolderCreateWithContent.Visibility = Visibility.Visible;
            }
            else
            {
                btnNewFolderCreateWithContent.Visibility = Visibility.Collapsed;
            }

            // A suggestion overwrites previousFolderName only when one of the rules below matches.
            // Otherwise the last used name is shown again.
            if (_selectedItems.Count == 1)
            {
                //suggest new directory name based on file/directory name
                try
                {
                    // A single file suggests its name without extension, for example report.pdf
                    // gives report, but only if the parent folder has no folder of that name yet.
                    // A directory, or anything not found as a file, suggests its full last
                    // segment.
                    if (cHelperFiles.FileExists(_selectedItems[0]))
                    {
                        var suggestedFolderName = Path.GetFileNameWithoutExtension(_selectedItems[0]);

                        if (!cHelperFiles.DirectoryExists(Path.Combine(_parentFolder, suggestedFolderName)))
                        {
                            previousFolderName = suggestedFolderName;
                        }
                    }
                    else
                    {
                        previousFolderName = Path.GetFileName(_selectedItems[0]);
                    }
                }
                catch
                {
                    //can happen if user selects root path like "C"
                }
            }
            else if (_selectedItems.Count > 1)
            {
                //suggest new directory name based on multiple files
                try
                {
                    // Several items give a name only when the first one is a file and every item
                    // has the same extensionless name, compared ignoring case. For example
                    // photo.jpg and PHOTO.raw give photo, while photo.jpg and scan.jpg leave the
                    // old name in place.
                    var suggestedFolderName = Path.GetFileNameWithoutExtension(_selectedItems[0]);
                    var filesAreTheSame = true;

                    if (cHelperFiles.FileExists(_selectedItems[0]))
                    {
                        foreach (var filename in _selectedItems)
                        {
                            if (!Path.GetFileNameWithoutExtension(filename).Equals(suggestedFolderName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                filesAreTheSame = false;
                                break;
                            }
                        }

                        if (filesAreTheSame)
                        {
                            previousFolderName = suggestedFolderName;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        private void btnNewFolderTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Return acts. Selection mode is checked first, then Ctrl for create-and-open,
            // then Shift for create-and-move when that button is visible. Shift without the
            // visible button falls through to a plain create.
            if (e.Key == Key.Return)
            {
                if (folderFromSelectionMode)
                {
                    NewFolderCreateFromSelection();
                    return;
                }
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    NewFolderCreateAndOpen();
                    return;
                }
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (btnNewFolderCreateWithContent.Visibility == Visibility.Visible)
                    {
                        NewFolderCreateFromSelection();
                        return;
                    }
                }
                NewFolderEnterPressed();
            }
        }

        /// <summary>
        /// Returns the full path of the created folder, or an empty string after any failure, which
        /// has already been reported to the user. Callers read an empty result as nothing to close.
        /// On direct success it also stores the cleaned name in previousFolderName.
        /// </summary>
        private string NewFolderCreate()
        {
            // Only exactly empty text is caught here. Names made only of whitespace go on to the
            // later checks.
            if (NewFolderTextBox.Text == "")
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_CreateFolderNameEmpty, "");
                return string.Empty; ;
            }

            if (cHelperFiles.ContainsInvalidFilenameCharacters(NewFolderTextBox.Text))
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_InvalidCharactersInName, NewFolderTextBox.Text);
                return string.Empty; ;
            }

            if (!cHelperFiles.IsValidNameAndReport(NewFolderTextBox.Text))
            {
                return string.Empty;
            }

            // Trimming happens after validation, so the name used from here on may differ from the
            // typed text.
            var newFolderName = cHelperFiles.TrimInvalidNameEnding(NewFolderTextBox.Text);
            newFolderName = cHelperFiles.TrimLeadingSpaceIfEnabled(newFolderName);

            var returnString = string.Empty;

            if (!cHelperFiles.IsPathValidAndReport(parentFolder))
            {
                return string.Empty;
            }

            var newFolderFinalPath = Path.Combine(parentFolder, newFolderName);

            // If a file or folder already exists at the target, that is reported and nothing is
            // created.
            if (!cHelperFiles.DirectoryExists(newFolderFinalPath))
            {
                try
                {
                    //System.IO only 
                    if (cHelperFiles.IsWSL(newFolderFinalPath))
                    {
                        global::System.IO.Directory.CreateDirectory(newFolderFinalPath);
                    }
                    else
                    {
                        Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(newFolderFinalPath);
                    }

                    // Tells the shared watcher singleton about the new directory with a
                    // make-directory notification. The elevated branch below does the same.
                    WatcherSingleton.Instance.Add(ShellNotifications.SHCNE.SHCNE_MKDIR, newFolderFinalPath);

                    returnString = newFolderFinalPath;
                    previousFolderName = newFolderName;
                    MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_NewFolderCreated, "");
                }
                catch (UnauthorizedAccessException)
                {
                    //no admin mode, try running elevated. 
                    try
                    {
                        // The path is turned into Base64 of its UTF-16 bytes, then decoded inside
                        // PowerShell and passed with -LiteralPath. This way quotes or wildcard
                        // characters in the folder name cannot change the script. The whole script
                        // is encoded again because -EncodedCommand expects Base64 of UTF-16LE
                        // text.
                        var encodedPath = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(newFolderFinalPath));
                        var script = "New-Item -ItemType Directory -LiteralPath ([System.Text.Encoding]::Unicode.GetString([System.Convert]::FromBase64String('" + encodedPath + "'))) | Out-Null";

                        // UseShellExecute with the runas verb asks Windows for elevation, so the
                        // user sees a consent prompt. If the user declines, Start throws and the
                        // error lands in the catch below.
                        ProcessStartInfo cmdInfo = new ProcessStartInfo
                        {
                            FileName = "powershell.exe",
                            UseShellExecute = true,
                            CreateNoWindow = true,
                            Verb = "runas",
                            Arguments = "-NoProfile -NonInteractive -EncodedCommand " + Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(script))
                        };
                        var process = new Process();
                        process.StartInfo = cmdInfo;
                        process.Start();
                        // Blocks the calling thread until PowerShell exits. The exit code is
                        // ignored; success is judged only by whether the directory exists
                        // afterwards. If it does not, the method returns an empty string. Unlike
                        // the direct branch, this branch leaves previousFolderName and the success
                        // message alone.
                        process.WaitForExit();

                        if (cHelperFiles.DirectoryExists(newFolderFinalPath))
                        {
                            WatcherSingleton.Instance.Add(ShellNotifications.SHCNE.SHCNE_MKDIR, newFolderFinalPath);
                            return newFolderFinalPath;
                        }
                    }
                    catch (Exception excForm)
                    {
                        Log.Error(excForm, "in NewFolderCreate as Admin");
                        MyEventAggregator.LogException(excForm.TrimException());
                    }
                }
                catch (Exception exc)
                {
                    // Any other creation error is logged and shown, and returnString stays empty.
                    Log.Error(exc, "in NewFolderCreate");
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_CreateFolder, exc.TrimException());
                }
            }
            else
            {
                if (cHelperFiles.FileExists(newFolderFinalPath))
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_FileAlreadyExists, "");
                }
                else
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_FolderAlreadyExists, "");
                }
            }

            return returnString;
        }

        private void NewFolderEnterPressed()
        {
            var createdFolder = NewFolderCreate();

            // An empty result means creation failed and was already reported. The popup stays open
            // so the name can be corrected.
            if (!string.IsNullOrWhiteSpace(createdFolder))
            {
                // Set before closing so that the focus loss caused by the popup closing does not
                // call back into this method.
                _isExplicitClose = true;

                // SelectItem asks the caller to select the new folder.
                SuccessClosePopup(new PopupAction()
                {
                    action = PopupActions.SelectItem,
                    fullPath = createdFolder
                });
            }
        }

        private void NewFolderCreateAndOpen()
        {
            var createdFolder = NewFolderCreate();

            if (!string.IsNullOrWhiteSpace(createdFolder))
            {
                _isExplicitClose = true;

                // OpenItem asks the caller to open the new folder instead of only selecting it.
                SuccessClosePopup(
                    new PopupAction()
                    {
                        action = PopupActions.OpenItem,
                        fullPath = createdFolder
                    }
                );
            }
        }

        private void NewFolderCreateFromSelection()
        {
            var createdFolder = NewFolderCreate();

            if (!string.IsNullOrWhiteSpace(createdFolder))
            {
                _isExplicitClose = true;
                // The items are moved before response is raised, so the caller acts on a folder
                // that already holds them.
                Move(selectedItems, createdFolder);

                SuccessClosePopup(
                    new PopupAction()
                    {
                        action = PopupActions.SelectItem,
                        fullPath = createdFolder
                    }
                );
            }
        }

        private void btnNewFolderCreate_Click(object sender, RoutedEventArgs e)
        {
            NewFolderEnterPressed();
        }

        private void btnNewFolderCreateAndOpen_Click(object sender, RoutedEventArgs e)
        {
            NewFolderCreateAndOpen();
        }

        private void btnNewFolderCreateFromSelection_Click(object sender, RoutedEventArgs e)
        {
            NewFolderCreateFromSelection();
        }


        /// <summary>
        /// Moves each file or directory into destination under its own name; for example C:\a\x.txt
        /// moved into C:\a\New gives C:\a\New\x.txt. Each item has its own try, so one failure is
        /// logged and the remaining items still move. Paths that are neither a file nor a directory
        /// are skipped.
        /// </summary>
        private void Move(StringCollection items, string destination)
        {
            foreach (var path in items)
            {
                try
                {
                    var newdestFullFilePath = Path.Combine(destination, Path.GetFileName(path));

                    //we overwrite separately by user explicit request
                    if (cHelperFiles.FileExists(path))
                    {
                        cHelperFiles.FileMove(path, newdestFullFilePath, MoveOptions.None);
                    }
                    else if (cHelperFiles.DirectoryExists(path))
                    {
                        cHelperFiles.DirectoryMove(path, newdestFullFilePath, MoveOptions.None);
                    }
                }
                catch (Exception exc)
                {
                    MyEventAggregator.LogException(exc);
                    Log.Error(exc, "Move from New Folder Popup");
                }
            }
        }

        private void btnNewFolderClose_Click(object sender, RoutedEventArgs e)
        {
            PopupEscPressed();
        }

        /// <summary>
        /// The cancel path: it tells the caller false with FocusCaller so focus can go back to it,
        /// and closes the popup without creating anything.
        /// </summary>
        private void PopupEscPressed()
        {
            _isExplicitClose = true;

            PopupAction popupAction = new PopupAction()
            {
                action = PopupActions.FocusCaller
            };

            if (response != null)
            {
                response(false, popupAction);
            }

            if (popupParent != null)
            {
                popupParent.IsOpen = false;
            }
        }

        /// <summary>
        /// Raises response with true and the chosen action, then closes the popup. The event may
        /// have no subscribers, hence the null check.
        /// </summary>
        private void SuccessClosePopup(PopupAction popupAction)
        {
            if (response != null)
            {
                response(true, popupAction);
            }

            if (popupParent != null)
            {
                popupParent.IsOpen = false;
            }
        }

        /// <summary>
        /// Loads the remembered or suggested name and selects all of it, so the first keystroke
        /// replaces it.
        /// </summary>
        public void FocusMainTextBox()
        {
            NewFolderTextBox.Text = previousFolderName;

            NewFolderTextBox.Focus();
            NewFolderTextBox.SelectAll();
        }

        /// <summary>
        /// Clicking away commits the name as Enter would. It does nothing if the close was
        /// deliberate or the box holds the placeholder or nothing.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            if (IsKeyboardFocusWithin)
            {
                return; //this fires before focus moved outside popup, so ignore losing focus inside
            }

            if (_isExplicitClose)
            {
                return; //esc,enter pressed and buttons clicked createandopen,createandselect,close
            }

            if (NewFolderTextBox.Text == Properties.Resources.EnterFolderName)
            {
                return;
            }

            if (NewFolderTextBox.Text == string.Empty)
            {
                return;
            }

            NewFolderEnterPressed();
        }

        /// <summary>
        /// The result is true after a folder was created and false when the popup was dismissed.
        /// popupAction tells the caller what to do next.
        /// </summary>
        internal delegate void PopupResponse(bool result, PopupAction popupAction);
        internal event PopupResponse response;
    }
}
