/*
 * Hosts the file processor control in its own window and manages the window's lifetime around it.
 * Files can be queued at construction together with an operation, or later by pasting a file drop
 * list from the clipboard. Opening applies the light or dark border and restores the placement
 * saved under "FileAutomator". Closing saves the placement under the same key, stops the
 * processor, and then deletes the processor's cached files whose names begin with "Magick".
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for WindowFileProcessor.xaml
    /// </summary>
    public partial class WindowFileProcessor : Window
    {
        public WindowFileProcessor(Window owner)
        {            
            this.InitializeComponent();
        }

        public WindowFileProcessor(Window owner, StringCollection files, string operation)
        {            
            this.InitializeComponent();

            // The file list is copied into a List<string> and passed with the given operation and
            // true. The paste path passes an empty operation and false instead.
            if (myFileProcessor != null)
                myFileProcessor.AddFiles(files.Cast<string>().ToList(), operation, true);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // EnsureHandle creates the native window handle if it does not exist yet, so the
            // border colour can be applied at this early stage.
            var m_hWnd = new WindowInteropHelper(this).EnsureHandle();

            // On dark mode update window border color
            if (m_hWnd != IntPtr.Zero)
                Helpers.MicaHelper.SetWindowLightOrDark(m_hWnd);

            WindowsPlacementManager.Restore(this, "FileAutomator");
            Activate();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Save window position
            WindowsPlacementManager.Save(this, "FileAutomator");

            // make sure the app doesn't crash because progressbar tries to update after exit
            this.Terminate();
        }

        internal void Terminate()
        {
            this.myFileProcessor?.Terminate();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                var folderTrg = this.myFileProcessor?.CacheDir;
                var searchTrg = "Magick*";
                // With no processor the folder is null and GetFiles throws. The empty catch below
                // absorbs that, as it does any file that cannot be deleted.
                string[] files = System.IO.Directory.GetFiles(folderTrg, searchTrg);
                foreach (string file in files)
                {
                    System.IO.File.Delete(file);
                }
            }
            catch { }
        }

        private void PasteFilesCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var copiedFiles = Clipboard.GetFileDropList();
                this.myFileProcessor?.AddFiles(copiedFiles.Cast<string>().ToList(), "", false);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error pasting files into Files Automator");
                MyEventAggregator.LogException(ex);
                Telemetry.TrackException(ex);
            }
        }
    }
}
