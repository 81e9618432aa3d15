/*
 * A search window tied to an owning OCWinBase. It seeds its SUC control with a starting path, and
 * on each later activation it re-seeds SUC from the owner's current path. A located result is
 * pushed back into the owner's CurrentPath. Placement is restored under the "Search" key when the
 * source initializes and saved on closing. Closing also unloads SUC's flb and removes the SUC name
 * from the window's name scope.
 */
using Melratra.Helpers;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for WindowSearch.xaml
    /// </summary>
    public partial class WindowSearch : Window
    {
        OCWinBase ownerOCWin;
        /// <summary>
        /// Stays false until OnSourceInitialized finishes, so OnActivated ignores any activation
        /// that comes before that.
        /// </summary>
        bool _isLoaded;
        
        public WindowSearch(string path, OCWinBase _ownerOCWin)
        {
            InitializeComponent();
            
            this.SUC.SetPath(path);
            this.ownerOCWin = _ownerOCWin;
        }

        void Window_Closed(object sender, EventArgs e)
        {
            if(SUC != null)
            {
                SUC.flb?.UnloadEverything();
            }
            // Runs even when SUC is null, after flb has been unloaded.
            NameScope.GetNameScope(this).UnregisterName(nameof(SUC));
        }

        /// <summary>
        /// A Button whose CommandParameter is a FileFolderData moves the owner to the file's parent
        /// folder and passes the file along. For example, FullPath C:\a\b.txt gives
        /// SharedPath("C:\a", "C:\a\b.txt"). A ListBoxExItem holding a FileFolderDataBase moves the
        /// owner to that path as a folder. Any other source changes nothing.
        /// </summary>
        void OnLocateExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string newPathString = null;
            if(e.OriginalSource is Button btn)
            {
                string fullPath = ((FileFolderData)btn.CommandParameter).FullPath;
                newPathString = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(fullPath);
                ownerOCWin.CurrentPath = new SharedPath(newPathString, fullPath);
                return;
            }
            else if(e.OriginalSource is ListBoxExItem LBItm)
            {
                if(LBItm.Content is FileFolderDataBase rb)
                {
                    string fullPath = rb.FullPath;
                    newPathString = fullPath;
                    ownerOCWin.CurrentPath = new SharedPath(newPathString, isFile: false);
                }
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // EnsureHandle creates the HWND if it does not exist yet, so the light or dark setting
            // has a handle to apply to.
            var handle = new WindowInteropHelper(this).EnsureHandle();
            if (handle != IntPtr.Zero)
            {
                MicaHelper.SetWindowLightOrDark(handle);
            }
            WindowsPlacementManager.Restore(this, "Search");
            Activate();
            // Together with Activate, this brings the window to the front. OnContentRendered
            // clears it again so the window does not stay above others.
            Topmost = true;
            this._isLoaded = true;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            Topmost = false;
            this.UpdateTaskbarOverlay("O-");
        }

        /// <summary>
        /// Acts only when the DisableTaskbarGrouping setting is on. Failures are sent to Telemetry
        /// instead of being thrown.
        /// </summary>
        internal void UpdateTaskbarOverlay(string overlay)
        {
            try
            {
                if (Properties.Settings.Default.DisableTaskbarGrouping)
                {
                    var handle = new WindowInteropHelper(this).EnsureHandle();
                    if (handle != IntPtr.Zero)
                    {
                        HelperWindow.PreventPin(handle);
                        HelperWindow.SetWindowSeparateIcon(this, handle, overlay);
                        HelperWindow.SetWindowIconOverlay(this, overlay);
                    }
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (!this._isLoaded) { return; }

            try
            {
                // SUC gets an empty path when there is no owner or owner path, or when the path is
                // "\\" or starts with "%".
                string path = string.Empty;
                if (ownerOCWin != null && ownerOCWin.CurrentPath != null && 
                    ownerOCWin.CurrentPath.path != "\\" && !ownerOCWin.CurrentPath.path.StartsWith("%"))
                { path = ownerOCWin.CurrentPath.path; }
                SUC.SetPath(path);
            }
            catch(Exception ex)
            {
                Telemetry.TrackException(ex);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Save Window Placement
            WindowsPlacementManager.Save(this, "Search");
        }
        
        /// <summary>
        /// When a search is running, the first use stops it. When it is idle, the window closes.
        /// </summary>
        void OnStopOrCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.SUC.flb.IsBusy)
            {
                this.SUC.flb.SearchStop();
            }
            else Close();
        }
        
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Keys released inside a TextBox are left alone, so a space typed in a text field does
            // not open the preview.
            if(e.OriginalSource is TextBox) { return; }
            // Space toggles the preview only when no modifier keys are held and the preview window
            // setting is on.
            if (Keyboard.Modifiers == ModifierKeys.None && !Keyboard.Modifiers.HasFlag(ModifierKeys.Windows))
            {
                switch (e.Key)
                {
                    case Key.Space:
                        if (!Properties.Settings.Default.UsePreviewWindow) { return; }
                        e.Handled = true;
                        try
                        {
                            var fileSelected = SUC.SelectedFile;
                            // Only a FileFolderData selection is previewed. Other selections are
                            // ignored, although the key is still marked handled.
                            if (fileSelected is FileFolderData d)
                            {
                                var flb = SUC.flb;
                                PreviewWindowManager.Instance.PreviewToggle(d, flb);
                            }
                        }
                        catch (Exception ex)
                        {
                            Telemetry.TrackException(ex);
                        }
                        break;
                }
            }
        }
    }
}
