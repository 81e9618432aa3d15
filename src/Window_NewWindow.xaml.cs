/*
 * Dialog for choosing which saved window to open: it lists each window-*.json settings file that
 * is not already open, lets the user pick one, create a new one by name with a chosen layout, or
 * rename and delete saved ones. The chosen name and its OCWindowProperties are handed back through
 * SelectedWindow and SelectedWindowProps, and DialogResult is set when the dialog was shown
 * modally. Every list change rereads the settings folder through LoadListOfWindows.
 */
using Alphaleonis.Win32.Filesystem;
using Melratra.Helpers;
using Melratra.Properties;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Vanara.PInvoke;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using File = Alphaleonis.Win32.Filesystem.File;

namespace Melratra
{
    /// <summary>
    /// Creates a new named window.. that is its purpose.
    /// </summary>
    public partial class WindowNewWindow : Window
    {
        /// <summary>
        /// Name of the window picked or created; read by the caller after the dialog closes.
        /// </summary>
        public string SelectedWindow { get; set; }
        /// <summary>
        /// Settings for SelectedWindow, either loaded from disk or freshly built; null if an
        /// existing file could not be read.
        /// </summary>
        public OCWindowProperties SelectedWindowProps { get; set; }
        /// <summary>
        /// Bound list of saved windows; LoadListOfWindows clears and refills it in place.
        /// </summary>
        public ObservableCollection<OCWindowProperties> WindowCol { get; set; }

        /// <summary>
        /// Names of windows already open; those are left out of the list so the same window is not
        /// offered twice.
        /// </summary>
        private List<string> alreadyOpenedWindowsList = new List<string>();

        public WindowNewWindow(List<string> _alreadyOpenedWindowsList)
        {
            InitializeComponent();
            WindowCol = new ObservableCollection<OCWindowProperties>();
            // Must be set before LoadListOfWindows, which filters against it.
            alreadyOpenedWindowsList = _alreadyOpenedWindowsList;

            LoadListOfWindows();

            // With no saved windows the text box gets a hint tooltip, since creating a window is
            // the only option.
            if (WindowCol.Count == 0)
                NewWinTxt.ToolTip = global::Melratra.Properties.Resources.NewWindowName_TT;

            DataContext = this;
             
        }

     

        protected override void OnSourceInitialized(EventArgs e)
        {

            base.OnSourceInitialized(e);

            // EnsureHandle creates the Win32 window if needed so the light or dark frame style can
            // be applied to it.
            var handle = new WindowInteropHelper(this).EnsureHandle();
            if (handle != IntPtr.Zero)
            {
                MicaHelper.SetWindowLightOrDark(handle);
            }
            

        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var parentHandle = new WindowInteropHelper(this).EnsureHandle();
            if (parentHandle != IntPtr.Zero)
            {
                HelperWindow.BringToForeground(parentHandle);
            }

            // When opened from an existing window, the layout selector starts with that window's
            // type and split; otherwise it starts with the application defaults.
            OCWinBase ownerWindow = this.Owner as OCWinBase;
            if (ownerWindow != null && ownerWindow._ocWindowProperties != null )
            {
                // setup current window's view options.. 

                this.layoutSelector.SetSelection(ownerWindow._ocWindowProperties.WinType, ownerWindow._ocWindowProperties.browsersLayoutSplit);

            }
            else
            {
                // setup the default view preferences

                this.layoutSelector.SetSelection(Settings.Default.DefaultWinType, Settings.Default.DefaultBrowserLayout);

            }

            // Focus goes to the name box so typing a name and pressing Return creates a window
            // right away.
            NewWinTxt.Focus();
        }


        /// <summary>
        /// Rebuilds WindowCol from the settings folder. For each window-*.json file, paths
        /// containing QWindow are skipped, the seven-character window- prefix is cut off, open
        /// windows are skipped, and the rest are loaded; files that fail to load come back null and
        /// are left out. Example: window-Work.json gives Work, which is listed unless Work is open.
        /// </summary>
        private void LoadListOfWindows()
        {
            WindowCol.Clear();

            try
            {
                // Only a missing folder is handled here; any other file error propagates to the
                // constructor or to the rename and delete handlers.
                string[] readedFiles = Directory.GetFiles(SettingsManager.UserSettingsDir, "window-*.json");

                foreach (string p in readedFiles)
                {
                    if (p.Contains("QWindow"))
                        continue;
                    var rawRead = System.IO.Path.GetFileNameWithoutExtension(p);
                    rawRead = rawRead.Substring(7);
                    if (alreadyOpenedWindowsList.Contains(rawRead))
                        continue;
                    OCWindowProperties windowProps = WindowsPlacementManager.LoadSettingsForWindow(IntPtr.Zero, rawRead);
                    if (windowProps != null)
                    {
                        windowProps.Name = rawRead;
                        WindowCol.Add(windowProps);
                    }


                }
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // when the program folder is renamed (even base folder) while the program is running.. program will crash 
                // when opening new window. I have implemented this check to prevent crash. If the program folder is gone / renamed
                // the app will simply quit.

                var msgBox = new SimpleMessageBox("Program folder doesn't exist anymore (was the entire program folder moved while still running?). Program will now close.", MessageBoxButton.OK);
                msgBox.ShowDialog();
                // Let's make sure the app closes, since the settings folder is gone.
                Environment.Exit(0);
            }

        }


        private void lb_MouseUp(object sender, MouseButtonEventArgs e)
        {

            // lets make sure it's not from the rename / delete buttons
            var item = cHelper.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
            // A click outside any row, such as on empty list space, has no ListBoxItem ancestor
            // and does nothing.
            if (item == null) return;

            var button = cHelper.FindAncestor<Button>((DependencyObject)e.OriginalSource);
            if (button != null) return;

            // now let's make sure it's on an item
            OCWindowProperties ListViewItem = item.Content as OCWindowProperties;
            // Picking from the list returns the settings already loaded, without reading the disk
            // again.
            if (ListViewItem != null)
            {
                SelectedWindow = ListViewItem.Name;
                SelectedWindowProps = ListViewItem;
                TrySetDialogResult(true);

            }


        }

        private void CreateNewWinBtn_Click(object sender, RoutedEventArgs e)
        {
            // The typed name is cleaned to a file-safe form; that form becomes both the file name
            // and the window name.
            var friendlyFileName = cHelperFiles.GetFileNameClean(NewWinTxt.Text);

            var newWinPath = Alphaleonis.Win32.Filesystem.Path.Combine(SettingsManager.UserSettingsDir, "window-" + friendlyFileName + ".json");
            // An existing file with that name is reused as it is, so the layout selector is
            // ignored; LoadSettingsForWindow can return null here if the file is unreadable.
            if (File.Exists(newWinPath))
            {
                SelectedWindowProps = WindowsPlacementManager.LoadSettingsForWindow(IntPtr.Zero, friendlyFileName);

            }
            else
            {
                // A new window takes its type and split from the layout selector rather than the
                // defaults set in CreateDefaultWindowSettings.
                var props = WindowsPlacementManager.CreateDefaultWindowSettings(IntPtr.Zero, friendlyFileName);
                props.browsersLayoutSplit = this.layoutSelector.GetBrowsersLayoutSplits();
                props.WinType = this.layoutSelector.GetOCWinTypes();

                // put the new window just slightly offset from where it opened
                try {
                    OCWinBase callingWindow = this.Owner as OCWinBase;
                    // The offset is applied only when the owner is one of the app's windows with
                    // properties and is visible on a screen.
                    if (callingWindow != null && callingWindow._ocWindowProperties != null  && HelperWindow.IsWindowOnScreen(callingWindow))
                    {
                        User32.WINDOWPLACEMENT placement = WindowsPlacementManager.GetWindowPlacement(callingWindow._ocWindowProperties.Handle);
                        DpiScale dpi = VisualTreeHelper.GetDpi(callingWindow);
                        // 32 device-independent units converted to pixels with the owner's DPI: at
                        // 150% scaling (1.5) each coordinate moves 48 pixels, at 100% it moves 32.
                        placement.rcNormalPosition.X += (int)(32 * dpi.DpiScaleX);
                        placement.rcNormalPosition.Y += (int)(32 * dpi.DpiScaleY);

                        props.WindowPlacement = placement;
                    }
                } catch(Exception ex)
                {
                    // A failure only loses the offset; props keep the default placement.
                    Log.Error(ex.Message); 
                }

                SelectedWindowProps = props;
            }


            SelectedWindow = friendlyFileName;

            if (!string.IsNullOrEmpty(friendlyFileName))
            {
                JumplistSingleton.CreateJumpList(friendlyFileName);
            }
            TrySetDialogResult(true);
        }
     
        /// <summary>
        /// Setting DialogResult closes a modal dialog; on a window not shown with ShowDialog, WPF
        /// throws InvalidOperationException, which is discarded here.
        /// </summary>
        private void TrySetDialogResult(bool val)
        {
            try
            {
                DialogResult = val;

            }
            catch
            {
                // no biggie if the dialog has not been opened with .ShowDialog(), we just want the selectedwindow/selectedwindowprops
            }
        }


        private void NewWinTxt_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape closes with false. Return creates or picks the window named in the box, as
            // the OK button does.
            if (e.Key == Key.Escape)
            {
                TrySetDialogResult(false);
            }
            if (e.Key == Key.Return)
            {
                CreateNewWinBtn_Click(sender, e);
            }

        }


        /// <summary>
        /// deletes the selected window and it's settings !
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The button's Tag holds the window name, and the three file paths are built from it;
            // for example Work gives window-Work.json, TabsWork1.json and TabsWork2.json.
            var name = ((FrameworkElement)sender).Tag.ToString();
            var settingsPath = SettingsManager.UserSettingsDir + @"\window-" + name + ".json";            // the plain-text window
            var settingsTabs1 = SettingsManager.UserSettingsDir + @"\Tabs" + name + "1.json";              // tabs left
            var settingsTabs2 = SettingsManager.UserSettingsDir + @"\Tabs" + name + "2.json";              // tabs right

            var msgBox = new SimpleMessageBox(string.Format(global::Melratra.Properties.Resources.MSG_NewWindow_ConfirmDeleting, ("<B>" + name + "</B>")), MessageBoxButton.YesNo);
            if (msgBox.ShowDialog() == true)
            {
                try
                {
                    // The second argument lets AlphaFS delete read-only files as well. Only the
                    // window file is checked for existence; a failure on any delete stops the ones
                    // after it and is reported.
                    if (cHelperFiles.FileExists(settingsPath))
                        File.Delete(settingsPath, true);
                    File.Delete(settingsTabs1, true);
                    File.Delete(settingsTabs2, true);

                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                    MessageBox.Show(ex.Message);
                }

                // The list is reloaded even after an error so it shows what remains on disk.
                LoadListOfWindows();

                JumplistSingleton.CreateJumpList("");
            }

        }


        /// <summary>
        /// Renames the selected window as well as all associated settings files 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RenameBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {

            var name = ((FrameworkElement)sender).Tag.ToString();
            var txtInput = new WindowTextInput(global::Melratra.Properties.Resources.NewWindow_Rename_TT, name);
            txtInput.Owner = this;
            var r = txtInput.ShowDialog(); // let the user input text
            if (r == true)
            {
                var answer = txtInput.ResponseText;

                // Empty input, input that cleans to nothing, or an unchanged name cancels without
                // touching any files.
                if (string.IsNullOrWhiteSpace(answer)) return;

                answer = cHelperFiles.GetFileNameClean(answer);

                if (string.IsNullOrWhiteSpace(answer) || name == answer) return;


                try
                {
                    var settingsPath = SettingsManager.UserSettingsDir + @"\window-" + name + ".json";      // the plain-text window
                    var newPathName = SettingsManager.UserSettingsDir + @"\window-" + answer + ".json";      // the plain-text window

                    // An existing target window file is never overwritten; the user is told and
                    // nothing is moved.
                    if (cHelperFiles.FileExists(newPathName))
                    {
                        var msgBox = new SimpleMessageBox(global::Melratra.Properties.Resources.MSG_E_FileAlreadyExists, MessageBoxButton.OK);
                        msgBox.ShowDialog();
                        return;
                    }

                    // The window file moves first; the tab files follow with ReplaceExisting, the
                    // second one only if it exists. An exception stops the remaining moves, is
                    // reported, and the list is still reloaded.
                    File.Move(settingsPath, newPathName);


                    var settingsTabs1 = SettingsManager.UserSettingsDir + @"\Tabs" + name + "1.json";
                    var newSettingsTabs1 = SettingsManager.UserSettingsDir + @"\Tabs" + answer + "1.json";
                    var settingsTabs2 = SettingsManager.UserSettingsDir + @"\Tabs" + name + "2.json";
                    var newSettingsTabs2 = SettingsManager.UserSettingsDir + @"\Tabs" + answer + "2.json";
                    File.Move(settingsTabs1, newSettingsTabs1, MoveOptions.ReplaceExisting);
                    if (cHelperFiles.FileExists(settingsTabs2))
                        File.Move(settingsTabs2, newSettingsTabs2, MoveOptions.ReplaceExisting);


                    JumplistSingleton.CreateJumpList("");

                }
                catch (Exception ex)
                {

                    Telemetry.TrackException(ex);
                    MessageBox.Show(ex.Message);
                }

                LoadListOfWindows();


            }

        }
    }
}
