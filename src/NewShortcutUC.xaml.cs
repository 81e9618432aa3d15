/*
 * Popup panel that creates a Windows shortcut, hard link or symbolic link to one target, in a
 * folder the user picks by button. Init fills in the target and a suggested name, stores candidate
 * destination folders in each button's Tag, and hides buttons that have no usable folder. A button
 * click reads its Tag as the destination, creates the link through CreateShortcutOrSoftHardLink
 * and reports the result through the response event before closing the parent popup; the close
 * button reports false.
 */
using Alphaleonis.Win32.Filesystem;
using Melratra.Properties;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Vanara.Windows.Shell;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for NewShortcutUC.xaml
    /// </summary>
    public partial class NewShortcutUC : UserControl, IEditablePopupUserControl
    {
        /// <summary>
        /// the parent popup where this user control lives in
        /// </summary>
        private readonly Popup popupParent;
        private string _origTargetFullpath;
        private bool _isFolder;


        /// <summary>
        /// response delegate which tells the final choice to caller
        /// </summary>
        /// <param name="result">bool success</param>
        /// <param name="popupAction">results</param>
        internal delegate void PopupResponse(bool result,  PopupAction popupAction);
        /// <summary>
        /// Raised once per close: true with the created path after a destination button, false with
        /// FocusCaller from the close button.
        /// </summary>
        internal event PopupResponse response;

        #region C-Tor
        public NewShortcutUC()
        {
            InitializeComponent();
        }

        public NewShortcutUC(System.Windows.Controls.Primitives.Popup _popupParent)
        {
            popupParent = _popupParent;
            InitializeComponent();
        }
        #endregion

        public void Init(string fullpath, string currentPath, string otherBrowserPath)
        {
            _origTargetFullpath = fullpath;
            TargetTB.Text = fullpath;
            string filenamenoext = Path.GetFileNameWithoutExtension(fullpath);
            // The suggested name drops the extension and, when the AddShortcutText setting is on,
            // adds a localized shortcut suffix.
            if(  Settings.Default.AddShortcutText )
            {
                ShortcutNameTB.Text = filenamenoext + " - "  + Properties.Resources.Shortcut;
            }
            else
            {
                ShortcutNameTB.Text = filenamenoext;
            }

            // Each destination button keeps its folder in Tag; Btn_Click treats a null Tag as no
            // destination and does nothing.
            DesktopBtn.Tag = Environment.GetFolderPath(Environment.SpecialFolder.Desktop); 

            _isFolder = cHelperFiles.DirectoryExists(fullpath);

            // Hard links can only point to files, so the option is hidden for folder targets.
            if (_isFolder)
            {
                OptHardLink.Visibility = Visibility.Collapsed;
            }

            // A current path that is just a backslash is treated like no path, which hides both
            // the current-folder and parent-folder buttons.
            if (!string.IsNullOrEmpty(currentPath) && currentPath != "\\")
            {
                CurrentDirBtn.Tag= currentPath;
                CurrentDirBtn.ToolTip= currentPath;

                string parentDir = Path.GetDirectoryName(currentPath);
                // The parent button is shown only for an existing parent other than the root
                // marker; for example, C:\Work\Docs offers C:\Work.
                if (!string.IsNullOrEmpty(parentDir) && parentDir!="\\" && cHelperFiles.DirectoryExists(parentDir))
                {
                    ParentDirBtn.Tag= parentDir;
                    ParentDirBtn.ToolTip= parentDir;
                }
                else
                {
                    ParentDirBtn.Visibility= Visibility.Collapsed;
                }
            }
            else
            {
                CurrentDirBtn.Visibility = Visibility.Collapsed;
                ParentDirBtn.Visibility = Visibility.Collapsed;
            }

            if (!string.IsNullOrEmpty(otherBrowserPath))
            {
                OtherBrowserBtn.Tag = otherBrowserPath;
                OtherBrowserBtn.Visibility= Visibility.Visible;
            }
            else
            {
                OtherBrowserBtn.Visibility= Visibility.Collapsed;
            }
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                if (btn.Tag == null)
                    return;

                string dstDir = btn.Tag.ToString();

                string _newName = ShortcutNameTB.Text;
                // An empty name field falls back to the localized shortcut word, so the name
                // passed on is never empty.
                if( string.IsNullOrEmpty(_newName) )
                {
                    _newName = Properties.Resources.Shortcut;
                }

                ShortcutTypes slink;
                if (OptShortcut.IsChecked == true)
                {
                    slink = ShortcutTypes.Shortcut;
                }
                else if (OptHardLink.IsChecked == true)
                {
                    slink = ShortcutTypes.HardLink;
                }
                else if (OptSymLink.IsChecked == true)
                {
                    slink = ShortcutTypes.SoftLink;
                }
                else
                {
                    throw new Exception("Unsupported link type");
                }

                bool ok = CreateShortcutOrSoftHardLink(TargetTB.Text, dstDir,_newName, slink, out string destVal);

                PopupAction popupAction = new PopupAction();

                // Saving into the current folder asks the caller to focus the other pane, and any
                // other destination asks it to focus the caller. On failure destVal is null and
                // the popup still closes.
                popupAction.action = btn.Name == "CurrentDirBtn" ? PopupActions.FocusCommanderInOtherBrowserPane : PopupActions.FocusCaller;
                popupAction.fullPath = destVal;

                SuccessClosePopup(popupAction);
            }
            catch (Exception ex)
            {
                MyEventAggregator.LogException(ex.TrimException());
            }
        }

        /// <summary>
        /// Returns true with the full name of the new item, or logs the error and returns false
        /// with a null name; the link type decides the extension added to destDir plus newname.
        /// </summary>
        internal static bool  CreateShortcutOrSoftHardLink(string fullpath, string  destDir, string newname, ShortcutTypes shortcutType, out string destFullname)
        {
            try
            {
                // An empty name is derived from the target: for C:\Data\report.txt it is report,
                // plus the localized suffix for a Shortcut with AddShortcutText on. A target with
                // nothing before its extension uses the full file name.
                if (string.IsNullOrEmpty(newname))
                {
                    newname = Path.GetFileNameWithoutExtension(fullpath);
                    if (string.IsNullOrEmpty(newname))
                    {
                        newname = Path.GetFileName(fullpath);
                    }
                    else
                    {
                        if (shortcutType == ShortcutTypes.Shortcut && Settings.Default.AddShortcutText)
                        {
                            newname = newname + " - " + Properties.Resources.Shortcut;
                        }
                    }
                }
                destFullname = Path.Combine(destDir, newname);

                if (shortcutType == ShortcutTypes.Shortcut)
                {
                    destFullname = destFullname + ".lnk";

                    //target, link, location, ...
                    string folder = null;
                    try
                    {
                        // folder stays null unless destDir exists; an exception from the existence
                        // check also leaves it null.
                        if (cHelperFiles.FileOrFolderExists(destDir))
                        {
                            //we could be given network path C:\f1 which will fail with cyrillic abc
                            //if we pass destFullname as folder too
                            folder = destDir;
                        }
                    }
                    catch { }
                    ShellLink.Create(destFullname, fullpath, null, folder, null);
                }
                else if (shortcutType == ShortcutTypes.HardLink)
                {
                    // Hard and symbolic links to a file keep the target's extension, so report.txt
                    // linked as Copy becomes Copy.txt; folder targets get none.
                    if (cHelperFiles.FileExists(fullpath))
                    {
                        string ex = Path.GetExtension(fullpath);
                        destFullname = destFullname + ex;
                    }

                    bool ret = Vanara.PInvoke.Kernel32.CreateHardLink(destFullname, fullpath, null);

                    // CreateHardLink reports failure by its return value, so the last Win32 error
                    // is wrapped and thrown when its ErrorCode is nonzero, and the outer catch
                    // turns that into a false result.
                    if (!ret)
                    {
                        Win32Exception err = new Win32Exception(Marshal.GetLastWin32Error());
                        if (err.ErrorCode != 0)
                        {
                            throw err;
                        }
                    }
                }
                else if (shortcutType == ShortcutTypes.SoftLink)
                {
                    if (cHelperFiles.FileExists(fullpath))
                    {
                        string ex = Path.GetExtension(fullpath);
                        destFullname = destFullname + ex;
                    }

                    MakeSoftLink(destFullname, fullpath);
                }
                return true;
            }
            catch (Exception ex)
            {
                MyEventAggregator.LogException(ex.TrimException());
            }

            destFullname = null;
            return false;
        }

        /// <summary>
        /// Runs mklink in an elevated command shell; the method returns once the process has
        /// started and does not wait for the link to exist.
        /// </summary>
        private static void  MakeSoftLink(string link, string target)
        {
            // Both paths are wrapped in double quotes on the command line, and a quote inside
            // either would split the argument, so such paths are refused.
            if ((link != null && link.Contains("\"")) || (target != null && target.Contains("\"")))
            {
                throw new ArgumentException("Invalid characters in path");
            }

            bool isDir = cHelperFiles.DirectoryExists(target);
            string sDir = isDir ? "/D " : "";

            // UseShellExecute is required for the runas verb, which requests elevation; /k keeps
            // the shell open after mklink runs.
            var startInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                UseShellExecute = true,
                CreateNoWindow = true,
                Verb = "runas",
                Arguments = "/k mklink " + sDir + "\"" + link + "\" \"" + target + "\"",
            };

            var newProcess = new System.Diagnostics.Process
            {
                StartInfo = startInfo,
            };

            newProcess.Start();
        }

        public void FocusMainTextBox()
        {
            ShortcutNameTB.Focus();
            ShortcutNameTB.SelectAll();
        }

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

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            PopupEscPressed();
        }

        private void PopupEscPressed()
        {
            var popupAction = new PopupAction()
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
    }
}
