/*
 * Shows a conflict between a source file and an existing destination file, and records which
 * action the user picks. The constructor wraps both paths in FileInfo objects, and ShowData fills
 * the text fields with their folders, the file name, write times and sizes. It adds a tooltip when
 * the destination is newer or larger. Button_Click turns the clicked button's name into a
 * ConflictDialogResponses value in Response, sets DialogResult and closes the window, so a caller
 * reads Response after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Melratra;
using Alphaleonis.Win32.Filesystem;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using File = Alphaleonis.Win32.Filesystem.File;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using System.Runtime.CompilerServices;

namespace Melratra
{
    public partial class DialogConflict : Window
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards by ShowData.
        /// </summary>
        private FileInfo src, dest;
        /// <summary>
        /// Keeps its default value when the window closes without one of the buttons matched in
        /// Button_Click.
        /// </summary>
        public ConflictDialogResponses Response;

        public DialogConflict(string src, string dest)
        {
            this.src = new FileInfo(src);
            this.dest = new FileInfo(dest);
            // Must run before ShowData, because ShowData writes to the named controls that
            // InitializeComponent creates.
            InitializeComponent();
            ShowData();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsNewer(string a, string b)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowData()
        {
            // Fields ending in 1 describe the existing destination and fields ending in 2 the
            // source; only one file name field is filled, from dest.
            Path1.Text = dest.DirectoryName;
            Path2.Text = src.DirectoryName;
            File1.Text = dest.Name;
            Date1.Text = dest.LastWriteTime.ToString();
            Date2.Text = src.LastWriteTime.ToString();
            Size1.Text = dest.FormatSize();
            Size2.Text = src.FormatSize();

            // Determine if the destination is newer
            if (File.GetLastWriteTime(dest.FullName) > File.GetLastWriteTime(src.FullName))
            {
                // Only a strictly later destination time sets the tooltip; equal times leave Date1
                // without one, and the times are read again from disk here rather than from the
                // FileInfo fields.
                Date1.ToolTip = "Existing destination file is newer";
            }

            // Determine if the destination is larger
            
            if (new FileInfo(dest.FullName).Length > new FileInfo(src.FullName).Length)
            {
                // For example a 2048-byte destination against a 1024-byte source sets the tooltip,
                // while equal sizes set none.
                Size1.ToolTip = "Existing destination file is larger";

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsLarger(string a, string b)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws InvalidCastException if the handler is attached to anything other
            // than a Button.
            var clickedButton = (Button)sender;

            // Matching uses the XAML Name. An unlisted name leaves Response and DialogResult
            // unchanged, but the window still closes below. Setting DialogResult requires the
            // window to be shown with ShowDialog.
            switch (clickedButton.Name)
            {
                case "BtnOverwrite":
                    this.Response = ConflictDialogResponses.overwrite;
                    this.DialogResult = true;
                    break;
                case "BtnOverwriteAll":
                    this.Response = ConflictDialogResponses.overwriteAll;
                    this.DialogResult = true;
                    break;
                case "BtnOverwriteAllOlder":
                    this.Response = ConflictDialogResponses.overwriteAllOlder;
                    this.DialogResult = true;
                    break;
                case "BtnSkip":
                    this.Response = ConflictDialogResponses.skip;
                    this.DialogResult = true;
                    break;
                case "BtnSkipAll":
                    this.Response = ConflictDialogResponses.skipAll;
                    this.DialogResult = true;
                    break;
                case "BtnCancel":
                    this.Response = ConflictDialogResponses.cancel;
                    // Cancel also sets DialogResult to true, so callers must check Response, not
                    // DialogResult, to detect cancellation.
                    this.DialogResult = true;
                    break;
                case "BtnRename":
                    this.Response = ConflictDialogResponses.rename;
                    this.DialogResult = true;
                    break;
                case "BtnRenameAll":
                    this.Response = ConflictDialogResponses.renameAll;
                    this.DialogResult = true;
                    break;
            }
            this.Close();
        }
    }
}
