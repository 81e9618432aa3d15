/*
 * Builds a context-menu panel of toolbar buttons for a set of selected file-system items. The
 * constructor gives each button the FileItemType kinds it supports. Init then stores the items,
 * their kind and the sender, and passes the kind to each button's UpdateVisibility. It then
 * applies file-specific overrides for executables, shortcuts and archives, and collapses any group
 * panel whose stack panel has no visible button. Clear drops the stored items and sender, so Init
 * has to run again before they are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Alphaleonis.Win32.Filesystem;
using File = System.IO.File;
using DriveInfo = System.IO.DriveInfo;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for ContextMenuUserControl.xaml
    /// </summary>
    public partial class ContextMenuUserControl : UserControl
    {

        /// <summary>
        /// The paths the menu acts on; Init replaces this list and Clear sets it to null.
        /// </summary>
        public List<string> Shellitems = new List<string>();

        private FileItemType ShellitemsIsFolder;

        public object ShellSender;

        public ContextMenuUserControl()
        {
            InitializeComponent();

            // These lists are set once, here, and Init later hands each button the current kind;
            // TOpenExe, TOpenExeAdmin, TOpenExeParam and TExtract get no list, and Init sets their
            // visibility by hand.
            TNewFile.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FOLDER_ACTIVE};
            TNewFolder.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FOLDER_ACTIVE, FileItemType.FOLDER_FLB};
            TNewToDo.SupportedFileItemTypes = new List<FileItemType>
                { FileItemType.FOLDER_ACTIVE };
            TNewTemplate.SupportedFileItemTypes = new List<FileItemType>
                { FileItemType.FILE };
            TNewZip.SupportedFileItemTypes = new List<FileItemType>
                { FileItemType.FILE, FileItemType.FOLDER_IN_FF, FileItemType.MIXED, FileItemType.FOLDER_FLB }; 

            TEditCut.SupportedFileItemTypes = new List<FileItemType>
                {
                    FileItemType.FILE, FileItemType.FOLDER_IN_FF, FileItemType.MIXED,
                    FileItemType.FOLDER_FLB
                };
            TEditCopy.SupportedFileItemTypes = new List<FileItemType>
                {
                    FileItemType.FILE, FileItemType.FOLDER_IN_FF, FileItemType.MIXED,
                    FileItemType.FOLDER_FLB
                };
            TEditCopyPath.SupportedFileItemTypes = new List<FileItemType>
                {
                    FileItemType.FILE, FileItemType.FOLDER_IN_FF,
                    FileItemType.FOLDER_PATH, FileItemType.FOLDER_FLB
                };
            TEditPaste.SupportedFileItemTypes = new List<FileItemType>
                {
                    FileItemType.FOLDER_IN_FF, FileItemType.FOLDER_ACTIVE,
                    FileItemType.FOLDER_FLB, FileItemType.FOLDER_PATH, FileItemType.Drive
                };

            TRename.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FILE, FileItemType.FOLDER_IN_FF};
            TRenameExpression.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FILE, FileItemType.MIXED};
            TConvert.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FILE, FileItemType.MIXED};
            TDuplicate.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FILE};
            TDelete.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FILE, FileItemType.FOLDER_IN_FF, FileItemType.MIXED, 
                    FileItemType.FOLDER_FLB};

            TOpenLeft.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FOLDER_FLB, FileItemType.FOLDER_IN_FF,
                 FileItemType.FOLDER_PATH, FileItemType.Drive}; 
            TOpenRight.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FOLDER_FLB, FileItemType.FOLDER_IN_FF,
                    FileItemType.FOLDER_PATH, FileItemType.Drive}; 
            TOpenInNewTab.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FOLDER_FLB, FileItemType.FOLDER_IN_FF,
                    FileItemType.FOLDER_PATH, FileItemType.Drive}; 
            TOpenPreview.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FILE};
            TProperties.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FOLDER_FLB, FileItemType.FOLDER_IN_FF, 
                    FileItemType.FOLDER_PATH, FileItemType.FOLDER_ACTIVE, 
                    FileItemType.Drive, FileItemType.FILE, FileItemType.MIXED}; 

            TOpenFile.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FILE}; 
            TOpenFileWith.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FILE}; 
            TOpenFolder.SupportedFileItemTypes = new List<FileItemType>
                {FileItemType.FOLDER_ACTIVE, FileItemType.FOLDER_FLB,
                 FileItemType.FOLDER_IN_FF, FileItemType.FOLDER_PATH, FileItemType.Drive}; 
        }

        

        /// <summary>
        /// Init can run again on the same control with a new selection, because every button and
        /// panel visibility is recomputed from FIT and items on each call.
        /// </summary>
        public void Init(object sender, List<string> items, FileItemType FIT)
        {

            Shellitems = items;
            ShellitemsIsFolder = FIT;
            ShellSender = sender;

            // The count shows even when items is empty; the check below hides it only for exactly
            // one item.
            TCount.Text = items.Count.ToString();

            TNewFile.UpdateVisibility(FIT);
            TNewFolder.UpdateVisibility(FIT);
            TNewToDo.UpdateVisibility(FIT);
            TNewTemplate.UpdateVisibility(FIT);
            TNewZip.UpdateVisibility(FIT);
            TEditCut.UpdateVisibility(FIT);
            TEditCopy.UpdateVisibility(FIT);
            TEditCopyPath.UpdateVisibility(FIT);
            TEditPaste.UpdateVisibility(FIT);
            TRename.UpdateVisibility(FIT);
            TRenameExpression.UpdateVisibility(FIT);
            TConvert.UpdateVisibility(FIT);
            TDuplicate.UpdateVisibility(FIT);
            TDelete.UpdateVisibility(FIT);
            TOpenFile.UpdateVisibility(FIT);
            TOpenFileWith.UpdateVisibility(FIT);
            TOpenFolder.UpdateVisibility(FIT);
            TOpenInNewTab.UpdateVisibility(FIT);
            TOpenPreview.UpdateVisibility(FIT);
            TOpenExe.UpdateVisibility(FIT);
            TOpenExeAdmin.UpdateVisibility(FIT);
            TOpenExeParam.UpdateVisibility(FIT);
            // TExtract starts collapsed on every call and is shown again only for a single file
            // with a supported archive extension.
            TExtract.Visibility = Visibility.Collapsed;
            TProperties.UpdateVisibility(FIT);

            if (Shellitems.Count == 1)
            {
                TCountLine.Visibility = Visibility.Collapsed;
                TCount.Visibility = Visibility.Collapsed;
            }
            else
            {
                TCountLine.Visibility = Visibility.Visible;
                TCount.Visibility = Visibility.Visible;
            }

            //Special handling

            if (FIT == FileItemType.FILE)
            {
                string ext;
                try
                {
                    // An empty list throws inside this try as well as a malformed path, and both
                    // end in the "Invalid Filename" message.
                    ext = Path.GetExtension(Shellitems[0]);
                }
                catch
                {
                    MyEventAggregator.TwoMessages(false, "", "Invalid Filename");
                    // Returning here skips the panel-hiding pass at the end, so the group panels
                    // keep whatever visibility the previous call left.
                    return;
                }
                
                bool IsShortcutToExe = false;
                // A .lnk file is resolved through Vanara's ShellLink; any failure while reading
                // the target leaves IsShortcutToExe false, so the shortcut is treated as an
                // ordinary file.
                if (ext.Equals(".lnk", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        string targetPath;
                        using (var shortcut = new Vanara.Windows.Shell.ShellLink(Shellitems[0]))
                        {
                            targetPath = shortcut.TargetPath;
                        }

                        if (!string.IsNullOrWhiteSpace(targetPath))
                        {
                            // Only a target ending in .exe counts; a shortcut to a .bat file still
                            // gets the normal open buttons.
                            IsShortcutToExe = Path.GetExtension(targetPath).Equals(".exe", StringComparison.InvariantCultureIgnoreCase);
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }


                // Example: "setup.exe" or "run.BAT" shows the three run buttons and hides Open and
                // Open With; "notes.txt" does the opposite.
                if ((ext.Equals(".exe", StringComparison.InvariantCultureIgnoreCase) ||
                     ext.Equals(".bat", StringComparison.InvariantCultureIgnoreCase)) |
                    IsShortcutToExe)
                {
                    TOpenExe.Visibility = Visibility.Visible;
                    TOpenExeAdmin.Visibility = Visibility.Visible;
                    TOpenExeParam.Visibility = Visibility.Visible;
                    TOpenFile.Visibility = Visibility.Collapsed;
                    TOpenFileWith.Visibility = Visibility.Collapsed;
                }
                else
                {
                    TOpenExe.Visibility = Visibility.Collapsed;
                    TOpenExeAdmin.Visibility = Visibility.Collapsed;
                    TOpenExeParam.Visibility = Visibility.Collapsed;
                    TOpenFile.Visibility = Visibility.Visible;
                    TOpenFileWith.Visibility = Visibility.Visible;
                }

                // The match is case-insensitive against the extension exactly as Path.GetExtension
                // returns it, which keeps the leading dot.
                if (cHelperFiles.ArchivesSupported.Any(s => s.Equals(ext, StringComparison.InvariantCultureIgnoreCase)))
                {
                    TExtract.Visibility = Visibility.Visible;
                }

            }

            TOpenFolder.UpdateVisibility(FIT);

            // After Init, the zip button is always collapsed, whatever its supported list allowed.
            TNewZip.Visibility = Visibility.Collapsed;

            //Hide panels if they have no content visible
            if (HasChildren(PanelEditSP))
            {
                PanelEdit.Visibility = Visibility.Visible;
            }
            else
            {
                PanelEdit.Visibility = Visibility.Collapsed;
            }

            if (HasChildren(PanelClipboardSP))
            {
                PanelClipboard.Visibility = Visibility.Visible;
            }
            else
            {
                PanelClipboard.Visibility = Visibility.Collapsed;
            }

            if (HasChildren(PanelOpenSP))
            {
                PanelOpen.Visibility = Visibility.Visible;
            }
            else
            {
                PanelOpen.Visibility = Visibility.Collapsed;
            }

            if (HasChildren(PanelCreateSP))
            {
                PanelCreate.Visibility = Visibility.Visible;
            }
            else
            {
                PanelCreate.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// After this call Shellitems is null, so any code that reads it must wait for the next
        /// Init.
        /// </summary>
        public void Clear()
        {
            Shellitems = null;
            ShellSender = null;
        }

        private void StackPanel_Click(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Returns true as soon as it finds a visible child. Every child of the panel must be a
        /// SmartToolbarButton, or the cast throws InvalidCastException. A panel with no children
        /// returns false.
        /// </summary>
        private bool HasChildren(StackPanel panel)
        {
            int cnt = VisualTreeHelper.GetChildrenCount(panel);
            for (int i = 0; i < cnt; i++)
            {
                SmartToolbarButton button = (SmartToolbarButton)VisualTreeHelper.GetChild(panel, i);
                if (button.Visibility == Visibility.Visible)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
