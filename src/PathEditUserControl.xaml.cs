/*
 * A popup editor for typing a path and jumping to it. On Enter, the text box either opens a shell
 * (cmd, wsl, ps, wt/terminal) in the path given to SetPath, or cleans, validates, expands and
 * resolves the typed path. Ordinary paths are resolved on a worker thread. A resolved SharedPath
 * is assigned to mPath, whose change callback raises response and closes the popup. A suggestion
 * list under the box is filtered as the user types and can be walked with arrow keys. Loaded adds
 * an Esc command binding to the window, and ClosePopup and Unloaded remove it, so ClosePopup
 * relies on Loaded having created escCommand_binding.
 */
using ModernWpf.Controls;
using Melratra.Helpers;
using Melratra.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for PathEditUserControl.xaml
    /// </summary>
    public partial class PathEditUserControl : UserControl
    {
        /// <summary>
        /// WPF calls OnPathChanged only when the new value differs from the old one, so assigning
        /// the same SharedPath again does not raise response.
        /// </summary>
        public static readonly DependencyProperty mPathProperty =
            DependencyProperty.Register("mPath", typeof(SharedPath), typeof(PathEditUserControl), new PropertyMetadata(OnPathChanged));


        internal SharedPath mPath
        {
            get { return (SharedPath)GetValue(mPathProperty); }
            set { SetValue(mPathProperty, value); }
        }

        /// <summary>
        /// Each time a new design is assigned, OnMyDataChanged calls UpdateReferences on it.
        /// </summary>
        public static readonly DependencyProperty ListBoxFileViewDesignSourceProperty =
        DependencyProperty.
        Register("ListBoxFileViewDesignSource", typeof(FileViewDesign), typeof(PathEditUserControl),
        new System.Windows.FrameworkPropertyMetadata(null, OnMyDataChanged));

        public FileViewDesign ListBoxFileViewDesignSource
        {
            get => (FileViewDesign)GetValue(ListBoxFileViewDesignSourceProperty);
            set => SetValue(ListBoxFileViewDesignSourceProperty, value);
        }

        static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            FileViewDesign _list = (FileViewDesign)args.NewValue;
            _list.UpdateReferences();
        }

        /// <summary>
        /// Path handed to SetPath; the shell keywords open in this folder, not in whatever is typed
        /// in the box.
        /// </summary>
        string _originalPath = String.Empty;
        /// <summary>
        /// Stays null when the parameterless constructor is used; then ClosePopup closes nothing
        /// and TryOpenPath returns before assigning mPath.
        /// </summary>
        Popup popupParent;
        internal delegate void PathEditResponse(bool result, SharedPath sharedPath);
        /// <summary>
        /// Raised only from OnPathChanged, always with true and the new path.
        /// </summary>
        internal event PathEditResponse response;
        private CommandBinding escCommand_binding;
        /// <summary>
        /// Window captured in Loaded, so Unloaded removes the Esc binding from the same window it
        /// was added to.
        /// </summary>
        OCWinBase ocWindowRef;

        public PathEditUserControl(Popup _popupParent)
        {
            InitializeComponent();
            popupParent = _popupParent;

            FileViewDesign defaultVM = new FileViewDesign();
            // The list source comes from the settings default; assigning it on the next line runs
            // OnMyDataChanged.
            defaultVM = MainSettings.Instance.FileViewDesignDefaultPath;

            ListBoxFileViewDesignSource = defaultVM;
        }

        public PathEditUserControl()
        {
            InitializeComponent();
        }

        public void SetPath(string path)
        {
            PathEditTextBox.Text = path;
            // Recorded so later shell keywords open at this path even after the text is edited.
            _originalPath = path;
        }

        internal void SetFocusOnTextBox()
        {
            // Selecting everything first means the first keystroke replaces the whole path; any
            // exception from Focus is ignored.
            PathEditTextBox.SelectAll();
            try
            {
                PathEditTextBox.Focus();
            }
            catch
            {

            }
        }

        private void ColumnHolderPathTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Checks run in a fixed order: whole-text shell keywords compared case-insensitively
            // (so "CMD" opens a command line at _originalPath rather than a folder named cmd),
            // then clean, validate, colon rule, scheme rule, environment expansion, drive-letter
            // case, and finally the lookup.
            if (e.Key == Key.Return)
            {
                if (PathEditTextBox.Text.Equals("cmd", StringComparison.OrdinalIgnoreCase))
                {
                    HelperCMD.OpenCommandLine(_originalPath);

                    // well, there is no real way to know if the command line has closed
                    // so, inform the user of the shortcut for opening it
                    MyEventAggregator.LogMessage2($"Command line opened. You can also open it with shortcut {ShortcutManager.GetLocalizedShortcut("OpenCMD")}");

                    return;
                }

                if (PathEditTextBox.Text.Equals("wsl", StringComparison.OrdinalIgnoreCase))
                {
                    HelperCMD.OpenWSL(_originalPath);

                    return;
                }

                if (PathEditTextBox.Text.Equals("ps", StringComparison.OrdinalIgnoreCase))
                {
                    HelperCMD.OpenCMD(_originalPath, CommandShells.PowerShell);
                    return;
                }

                if (PathEditTextBox.Text.Equals("wt", StringComparison.OrdinalIgnoreCase)
                    || PathEditTextBox.Text.Equals("terminal", StringComparison.OrdinalIgnoreCase))
                {
                    HelperCMD.OpenCMD(_originalPath, CommandShells.Terminal);
                    return;
                }
                string p = cHelperFiles.CleanPath(PathEditTextBox.Text);

                // bail if invalid
                if (!cHelperFiles.IsPathValidAndReport(p))
                {
                    return;
                }

                //File/drive path may contains :\ specifying drive and root directory.
                if (p.IndexOf(':') > 5)
                {
                    // A colon after index 5 is rejected: "C:\Temp" (colon at 1) and "\\?\C:\"
                    // (colon at 5) pass, while "folder:x" (colon at 6) is refused.
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_PathContainsColon);
                    return;
                }


                if (IsInvalidPath(p))
                {
                    return;
                }

                // expand environment variables
                p = cHelperFiles.TranslateEnvironmentPath(p);


                try
                {
                    //Fix path to have drive letter uppercase.
                    p = cHelperFiles.ToDriveUppercase(p);

                    // Handled is set only on this path; inputs rejected above return without
                    // marking the key handled. TryOpenPath is async void, so this catch only sees
                    // exceptions thrown before its first await.
                    e.Handled = true;
                    TryOpenPath(p);

                }
                catch { }
            }
            else if (e.Key==Key.Escape)
            {
                // Escape in the box closes the popup, just as the window-level Esc binding does.
                ClosePopup();
            }
        }

        /// <summary>
        /// Special locations (the root "\", WSL paths, computer names and %RecycleBin%) are marked
        /// Special with no disk check. Any other path is checked on a worker thread: an existing
        /// file becomes a path/file pair, otherwise the helper's returned path is used if it is an
        /// existing directory. The result is dropped if the popup was closed during the wait.
        /// </summary>
        private async void TryOpenPath(string p)
        {
            SharedPath sharedPath = null;
            switch (p)
            {
                // The literal cases and the guarded patterns all share one body; the guards are
                // tried in the order written.
                case @"\":
                case string wslPath when cHelperFiles.IsWSL(wslPath):
                case string computerPath when cHelperFiles.IsComputerName(computerPath):
                case "%RecycleBin%":
                    sharedPath = new SharedPath(p);
                    sharedPath.PathCheckedState = PathCheckedStates.Special;
                    break;
                default:
                    // Both the worker and the outer block catch and track exceptions, so IsBusy is
                    // always reset after the check, even when it fails.
                    IsBusy = true;
                    try
                    {
                        await Task.Run(() =>
                        {

                            try
                            {
                                if (cHelperFiles.FileExists(p))
                                {
                                    //Is file path, i.e. Desktop\filename.lnk.
                                    sharedPath = cHelperFiles.ConvertPathToPathFilePair(p);
                                    sharedPath.PathCheckedState = PathCheckedStates.Exists;
                                }
                                else
                                {
                                    //Checks if folder exists.
                                    string _p = cHelperFiles.CheckPathAndReturnParentOnFail(p);
                                    // The helper's result may differ from p, so it is accepted
                                    // only when it is non-blank and is an existing directory.
                                    if (!string.IsNullOrWhiteSpace(_p) && cHelperFiles.DirectoryExists(_p))
                                    {
                                        sharedPath = new SharedPath(_p);
                                        sharedPath.PathCheckedState = PathCheckedStates.Exists;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ex.TrackException();
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        ex.TrackException();
                    }
                    IsBusy = false;

                    break;
            }

            // The popup may have closed while the disk check ran; the lookup is then dropped
            // without an error message.
            if (popupParent == null || !popupParent.IsOpen)
            {
                return;
            }

            if (sharedPath != null)
            {
                // Assigning runs OnPathChanged, which reports the path and closes the popup.
                mPath = sharedPath;

            }
            else
            {
                //this file or folder does not exist
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_FolderDoesNotExist);
            }
        }

        private bool IsInvalidPath(string path)
        {
            // A blank path is rejected without a message; the scheme checks log a message specific
            // to the scheme found.
            if (string.IsNullOrWhiteSpace(path))
                return true;

            // Contains is ordinal and case-sensitive and matches anywhere, so "HTTP:" is not
            // caught here, while any path with "ftp:" inside it is.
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
                return false;

            return true;
        }

        private void ColumnHolderPathTextBox_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void Control2_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
        }

        private void Control2_QuerySubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
        {
        }

        private void Control2_SuggestionChosen(AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            // Items that are not PathData leave the text unchanged.
            PathData select = args.SelectedItem as PathData;
            if (select != null)
            {
                sender.Text = select.FullPath;
            }
        }


        /// <summary>
        /// When Path dependency property has been changed, fire the PathEditResponse event.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="args"></param>
        static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            // The path is reported and the popup closed only when response has a subscriber;
            // without one the popup stays open. _newPath is null if the value was cleared.
            SharedPath _newPath = args.NewValue as SharedPath;
            PathEditUserControl _o = (PathEditUserControl)o;

            if (_o.response != null)
            {
                _o.response(true, _newPath);
                _o.ClosePopup();
            }
        }

        private void PathEditTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }


        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool),
            typeof(PathEditUserControl), new PropertyMetadata(false));

        /// <summary>
        /// True while TryOpenPath checks the disk in the background; the default is false.
        /// </summary>
        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        /// <summary>
        /// On Path Text box key up: move focus down if arrow key down is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PathEditTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Down moves focus to the first suggestion's container; with an empty list it does
            // nothing. Oem5 and Oem102 skip refiltering, and every other key refilters the list by
            // the current text.
            if (e.Key == Key.Down)
            {
                if (pathEditListBox.Items.Count > 0)
                {
                    ListBoxItem lbi = (ListBoxItem)pathEditListBox.ItemContainerGenerator.ContainerFromItem(pathEditListBox.Items[0]);
                    lbi.Focus();
                    return;
                }
            }
            else if (e.Key == Key.Oem5 || e.Key == Key.Oem102)
            {
                return;
            }
            else
            {
                pathEditListBox.FilterByString(PathEditTextBox.Text);
            }
        }

        /// <summary>
        /// If Right key is pressed, fill path box with highlighted listbox suggestion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PathEditListBox_KeyUp(object sender, KeyEventArgs e)
        {
            ListBoxItem lbi = cHelper.GetFocusedLBI(pathEditListBox);
            if (lbi == null)
                return;

            // Both keys act on the focused item's FullPath; a key-up with no focused item is
            // ignored.
            string s = (lbi.Content as PathData).FullPath;

            //Path box = focused suggested path
            if (e.Key == Key.Right)
            {
                PathEditTextBox.Text = s;
                PathEditTextBox.Focus();
                // The caret goes to the end so typing continues the chosen path.
                PathEditTextBox.CaretIndex = PathEditTextBox.Text.Length;
            }


            //go to selected path
            if (e.Key == Key.Return)
            {
                // This opens the suggestion directly and skips the cleaning, colon and scheme
                // checks that Enter in the text box applies.
                TryOpenPath(s);
            }
        }

        /// <summary>
        /// Called by Esc, the cancel button and OnPathChanged. It unhooks the Esc handler and
        /// removes the binding from the window found through Window.GetWindow.
        /// </summary>
        public void ClosePopup()
        {

            if (popupParent != null)
                popupParent.IsOpen = false;

            escCommand_binding.Executed -= escCommand_binding_Executed;

            OCWinBase owindow = (OCWinBase)Window.GetWindow(this);
            owindow.CommandBindings.Remove(escCommand_binding);
        }

        private void CopyPathBtn_Click(object sender, RoutedEventArgs e)
        {
            // Copies the box text as typed, without cleaning or expanding it, using the path
            // format from settings.
            ClipboardHelper.ClipboardSetPathsAsTextSafe(new System.Collections.Specialized.StringCollection() { PathEditTextBox.Text}, Settings.Default.CopyPathFormat);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // The binding goes on the window rather than the control, so Esc closes the popup
            // wherever focus is in that window.
            escCommand_binding = new CommandBinding(WindowCommands.EscCommand);
            escCommand_binding.Executed += new ExecutedRoutedEventHandler(escCommand_binding_Executed);

            ocWindowRef = (OCWinBase)Window.GetWindow(this);
            ocWindowRef.CommandBindings.Add(escCommand_binding);
        }

        private void escCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ClosePopup();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Teardown mirrors Loaded: unhook the handler, clear the list, then remove the binding
            // from the window captured at load time. Errors from unregistering the name are
            // ignored.
            escCommand_binding.Executed -= escCommand_binding_Executed;
            
            pathEditListBox.CleanAll();

            ocWindowRef.CommandBindings.Remove(escCommand_binding);
            try
            {
                if (pathEditListBox != null)
                {
                    //Name is not longer needed and causes error when opening the path edit popup for the second time.
                    NameScope.GetNameScope(this).UnregisterName(nameof(pathEditListBox));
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
    }
}
