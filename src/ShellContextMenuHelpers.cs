/*
 * Builds and adjusts the application's shell context menus for file panels, path and tab lists,
 * drives and computers. AddAdditionalMenuItems picks custom entries from the selection count and
 * from the clicked element (a file item, the panel background, a drive, path or computer entry)
 * and inserts them at the top above a separator. AddAdditionalMenuItems2 reorders shell verbs and
 * inserts copy-as-path, command shell, other-panel and recent-destination entries around them,
 * while ReplaceMenuItemsFunctionality rebinds the paste, delete and opencontaining verbs. Each MI_
 * factory returns a MenuItem whose command or click handler captures the panel, file list and
 * window it was given, so the action runs later against those captured objects. Many handlers read
 * files[0], so callers pass a non-empty collection.
 */
using Alphaleonis.Win32.Filesystem;
using Melratra.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Melratra
{

    /// <summary>
    /// Stateless holder of static menu builders; nothing is cached between calls, so every menu is
    /// rebuilt from the arguments passed each time.
    /// </summary>
    class ShellContextMenuHelpers
    {

        /// <summary>
        /// Linear scan returning the index of the first ContextMenuItem whose CommandVerb equals
        /// verb, or -1 when none matches; separators and plain MenuItems fail the type test and are
        /// skipped. Callers use the index to swap a shell entry for a custom one at the same
        /// position.
        /// </summary>
        private static int GetIndexOfMenuItem(ShellContextMenu scm, string verb)
        {
            for (int i = 0; i < scm.Items.Count; ++i)
            {
                object item = scm.Items[i];
                if (item is ContextMenuItem && ((item as ContextMenuItem).CommandVerb == verb))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Entries are gathered in newMenuItems and only inserted into scm at the end, so the
        /// branches below decide what is offered and the final loop decides where. Exactly one file
        /// takes the first branch; any other count takes the multiple-items branch, which needs
        /// flbb to be a FilesListBox.
        /// </summary>
        public static void AddAdditionalMenuItems(ShellContextMenu scm, FilesListBoxBase? flbb, StringCollection files, object objAdorn, OCWinBase? oc)
        {
            List<MenuItem> newMenuItems = new();

            // With one file, the offered set depends on what objAdorn is: a ListBoxItem of a
            // FilesListBox whose path exists, the FilesListBox itself (a background click), or
            // some other ListBoxItem holding drive, path or computer data.
            if (files.Count == 1)
            {
                // Computed once; it later chooses between the file-only and the folder entry sets.
                bool isFile = cHelperFiles.IsFile(files[0]);
                FilesListBox? flb = flbb as FilesListBox;

                // All three conditions are needed. A ListBoxItem from a non-FilesListBox panel
                // (flb null) or one whose path no longer exists falls through to the later
                // ListBoxItem branch that handles drives, paths and computers.
                if (objAdorn is ListBoxItem lbitem && flb != null && (isFile || cHelperFiles.DirectoryExists(files[0])))
                {
                    FileFolderData? ffd = lbitem.Content as FileFolderData;
                    // Items typed "[SHARE]" skip the tag, rename, shortcut and symlink group, but
                    // still reach the file/folder sets below.
                    if (ffd != null && ffd.FileType != "[SHARE]")
                    {
                        // ADD FOR FILES AND FOLDERS
                        newMenuItems.Add(MI_Tag(files, flb));

                        // Rename, folder-from-selection, the shortcut swap and the symlink entry
                        // all need the panel to have a current path.
                        if (flb.pPath != null)
                        {
                            // Both entries appear when the panel is the current one, or when the
                            // clicked item is not yet selected; an already-selected item in a
                            // non-current panel gets neither.
                            if (flb.IsCurrent || lbitem.IsSelected == false) // making this exception for newly selected items to account for right clicks
                            {
                                newMenuItems.Add(MI_Rename(flb, files, objAdorn));
                                newMenuItems.Add(MI_FolderFromSelection(flb, files, objAdorn));
                            }

                            // The shell's own "link" entry is removed and the app's
                            // create-shortcut item is inserted at the same index, so it keeps its
                            // place in the menu; when the shell offers no "link" verb nothing is
                            // added.
                            int i = GetIndexOfMenuItem(scm, "link");
                            if (i != -1)
                            {
                                scm.Items.RemoveAt(i);
                                scm.Items.Insert(i, MI_CreateShortcut(flb, files, objAdorn));
                            }

                            // Only a symbolic link whose target resolves now gets the
                            // open-destination entry; the entry resolves the target again when
                            // clicked.
                            if (ffd.FSI != null && ffd.FSI.EntryInfo.IsSymbolicLink == true)
                            {
                                string? symLinkTarget = Melratra.Helpers.SymbolicLinkHelper.GetSymbolicLinkTarget(ffd.FullPath);
                                if (symLinkTarget != null)
                                    newMenuItems.Add(MI_OpenSYMLinkDestination(ffd.FullPath, oc));
                            }
                        }
                    }

                    // Recycle-bin entries skip both the file set and the folder set below.
                    if (lbitem.Content is RecycledItemData)
                    {
                        // NOP -- will go to last "if" for rest of generic items
                    }
                    else if (isFile)
                    {
                        // The comparison ignores case, so ".LNK" also matches; a shortcut file
                        // gets open-destination instead of create-file-template, never both.
                        string? ext = Alphaleonis.Win32.Filesystem.Path.GetExtension(files[0]);
                        if (ext.Equals(".lnk", System.StringComparison.InvariantCultureIgnoreCase))
                            newMenuItems.Add(MI_OpenLinkDestination(flb, files, oc));
                        else
                            newMenuItems.Add(MI_CreateFileTemplate(flb, files, objAdorn));

                        // An archive in a panel with a current path gets the two extract entries
                        // instead of compress; an archive in a panel without a path gets compress.
                        bool isArchive = cHelperFiles.IsArchive(ext);
                        if (isArchive == true && flb.pPath != null)
                        {
                            newMenuItems.Add(MI_ExtractHere(flb, files));
                            newMenuItems.Add(MI_ExtractToFolder(flb, files));
                        }
                        else
                            newMenuItems.Add(MI_Compress(flb, files));

                        // Thumbnail regeneration is offered only while the UseLocalThumbsDb
                        // setting is on; the same check guards the folder and multi-select sets.
                        if (Melratra.Properties.Settings.Default.UseLocalThumbsDb)
                            newMenuItems.Add(MI_RegenerateThumbnails(flb, files));
                    }
                    else
                    {
                        // ADD FOR FOLDERS
                        if (oc != null)
                        {
                            // Folder entries are added only when a window object oc is supplied;
                            // without it this branch adds nothing.
                            newMenuItems.Add(MI_OpenIn(flbb, files, oc));
                            newMenuItems.Add(MI_Compress(flb, files));
                            if (Melratra.Properties.Settings.Default.UseLocalThumbsDb)
                                newMenuItems.Add(MI_RegenerateThumbnails(flb, files));

                            // Length above 3 excludes a drive root such as "D:\" (three
                            // characters), so only subfolders can be mounted.
                            if (files[0].Length > 3)
                                newMenuItems.Add(MI_Subst(files[0], flb));
                        }
                    }
                }
                else if (objAdorn is FilesListBox flbx)
                {
                    // Background click, context menu on FilesListBox
                    if (cHelperFiles.DirectoryExists(files[0]))
                    {
                        // On a background click files[0] is the folder shown by the panel, so New
                        // and the shortcut swap act on that folder.
                        newMenuItems.Add(MI_New(flb, files));

                        // Same in-place swap of the shell "link" verb as for list items.
                        int i = GetIndexOfMenuItem(scm, "link");
                        if (i != -1)
                        {
                            scm.Items.RemoveAt(i);
                            scm.Items.Insert(i, MI_CreateShortcut(flb, files, objAdorn));
                        }

                        if (files[0].Length > 3)
                            newMenuItems.Add(MI_Subst(files[0], flb));
                    }
                }
                else if (objAdorn is ListBoxItem lbx)
                {
                    //
                    // DriveData
                    //
                    if (lbx.Content is DriveData ddd)
                    {
                        // The watch toggle appears only for fixed drives other than "C:" whose
                        // root exists; IsMonitored picks stop or start, so exactly one of the two
                        // is shown.
                        if (ddd.DI.DriveType == System.IO.DriveType.Fixed && ddd.DriveLetter != "C:" && cHelperFiles.DirectoryExists(ddd.DrivePath))
                        {
                            if (ddd.IsMonitored())
                                newMenuItems.Add(MI_WatchingStop(ddd));
                            else
                                newMenuItems.Add(MI_WatchingStart(ddd));
                        }

                        // Added for every drive item, whether or not the watch toggle was.
                        newMenuItems.Add(MI_OpenIn(flbb, files, oc));
                    }
                    else
                    {
                        //
                        // PathData
                        //
                        if (flbb is PathListBox plb && lbx.Content is PathData pd)
                        {
                            // A PathData entry in a PathListBox gets open-in, remove or close, and
                            // change-alias; tab lists also get close-others, close-old and
                            // undo-close between them.
                            newMenuItems.Add(MI_OpenIn(flbb, files, oc));

                            newMenuItems.Add(MI_RemovePath(plb, pd));

                            if (plb.PathsType == PathTypes.Tabs)
                            {
                                newMenuItems.Add(MI_CloseOtherTabs(plb, pd));
                                newMenuItems.Add(MI_CloseOldTabs(plb));
                                newMenuItems.Add(MI_UndoCloseTab(plb, pd));
                            }

                            newMenuItems.Add(MI_ChangeAlias(plb, pd, objAdorn));
                        }
                        else if (lbx.Content is ComputerData cd)
                        {
                            // Reached when the item is not PathData in a PathListBox; a
                            // ComputerData item then gets a single remove entry, and any other
                            // content gets nothing.
                            newMenuItems.Add(MI_RemoveComputer(cd));
                        }
                    }
                }
            }
            else if (flbb is FilesListBox fbbb)
            {
                //
                // Multiple items
                //
                if (fbbb.PanelContains != PanelContentTypes.DeletedItems)
                {
                    // Nothing is added when the panel shows deleted items; otherwise the set
                    // mirrors the single-file one, with batch rename in place of in-place rename.
                    newMenuItems.Add(MI_Tag(files, fbbb));
                    newMenuItems.Add(MI_RenameMultiple(fbbb, files));
                    newMenuItems.Add(MI_FolderFromSelection(fbbb, files, objAdorn));
                    newMenuItems.Add(MI_Compress(fbbb, files));

                    if (Melratra.Properties.Settings.Default.UseLocalThumbsDb)
                        newMenuItems.Add(MI_RegenerateThumbnails(fbbb, files));
                }
            }

            // RUN TO ADD ON TOP
            int items = 0;

            // Inserting at a growing index keeps newMenuItems' order: three items land at 0, 1 and
            // 2, and the shell's original first entry moves to 3.
            foreach (var nmi in newMenuItems)
            {
                scm.Items.Insert(items, nmi);
                items++;
            }

            // The separator sits between the custom entries and the shell's, and is skipped when
            // nothing was added so the menu never starts with one.
            if (newMenuItems.Count > 0)
                scm.Items.Insert(items, new Separator());
        }

        /// <summary>
        /// On click, resolves the .lnk target of files[0] and navigates window oc by setting
        /// CurrentPath; a null target or missing window logs an error, and any exception goes to
        /// telemetry instead of leaving the command.
        /// </summary>
        public static MenuItem MI_OpenLinkDestination(FilesListBox flb, StringCollection files, OCWinBase? oc)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_OpenLnkDestination;
            mi.Command = new RelayCommand(x =>
            {
                // is a LNK file
                try
                {
                    var sp = cHelperFiles.GetDestinationFromLnk(files[0]);
                    if (sp != null && oc != null)
                        oc.CurrentPath = sp;
                    else
                        MyEventAggregator.LogError2(Properties.Resources.MSG_E_LnkDestination);
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                }
            });
            return mi;
        }

        /// <summary>
        /// The target is resolved at click time, not when the menu is built. A null target does
        /// nothing and logs nothing; a target that fails conversion, or a missing window, logs an
        /// error. Exceptions go to telemetry.
        /// </summary>
        public static MenuItem MI_OpenSYMLinkDestination(string fullpath, OCWinBase? oc)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_OpenLnkDestination;
            mi.Command = new RelayCommand(x =>
            {
                try
                {
                    string? destinationFolder = Melratra.Helpers.SymbolicLinkHelper.GetSymbolicLinkTarget(fullpath);
                    if (destinationFolder != null)
                    {
                        var sp = cHelperFiles.ConvertPathToPathFilePairIncludeFolders(destinationFolder);
                        if (sp != null && oc != null)
                            oc.CurrentPath = sp;
                        else
                            MyEventAggregator.LogError2(Properties.Resources.MSG_E_LnkDestination);
                    }
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                }
            });
            return mi;
        }

        /// <summary>
        /// Extracts files[0] into the panel path read when the command runs; AddAdditionalMenuItems
        /// offers this only when that path was non-null while the menu was built.
        /// </summary>
        public static MenuItem MI_ExtractHere(FilesListBox flb, StringCollection files)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_ArchiveExtractHere;
            mi.Command = new RelayCommand(x =>
            {
                flb.ExtractArchive(files[0], flb.pPath.path);
            });
            return mi;
        }
        public static MenuItem MI_ExtractToFolder(FilesListBox flb, StringCollection files)
        {
            MenuItem mi = new();

            // The name without extension feeds only the header; the command below computes it
            // again from files[0].
            string onlyfileName = Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(files[0]);
            // WPF menu headers read a single underscore as an access-key marker, so "my_file" is
            // shown as "my__file" to display the underscore literally.
            string newFile_unbound = onlyfileName.Replace("_", "__"); // unbound makes it not treat underscores as escape characters

            mi.Header = string.Format(Melratra.Properties.Resources.Menu_ArchiveExtractToFolder, newFile_unbound);
            mi.Command = new RelayCommand(x =>
            {
                // Destination is the panel path joined with the unescaped name, e.g. "data.zip" in
                // "D:\work" extracts to "D:\work\data".
                flb.ExtractArchive(files[0], Alphaleonis.Win32.Filesystem.Path.Combine(flb.pPath.path, Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(files[0])));
            });
            return mi;
        }
        /// <summary>
        /// Opens WindowCompress2 non-modally with the selection and the panel path; the
        /// null-conditional chain passes null when flb or its path is missing. Header carries a "
        /// (BETA)" suffix; exceptions go to telemetry.
        /// </summary>
        public static MenuItem MI_Compress(FilesListBox flb, StringCollection files)
        {
            MenuItem mi = new();
            mi.Header = Properties.Resources.Menu_ArchiveCompress + " (BETA)";
            mi.Command = new RelayCommand(x =>
            {
                try
                {
                    var wc = new WindowCompress2();
                    wc.Init(files, flb?.pPath?.path, null);
                    wc.Show();
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                }
            });
            return mi;
        }

        /// <summary>
        /// Hands files[0] and the clicked element to the panel's "createFileTemplate" command; the
        /// panel does the work.
        /// </summary>
        public static MenuItem MI_CreateFileTemplate(FilesListBox flb, StringCollection files, object objAdorn)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_CreateFileTemplate;
            mi.Command = new RelayCommand(x =>
            {
                flb.CallCommand("createFileTemplate", files[0], objAdorn);
            });
            return mi;
        }

        /// <summary>
        /// Builds an "Open in" submenu: new tab, new tab in the other browser, and new window. The
        /// second entry is added only for a Dual window and sends the same path prefixed with "#".
        /// With oc null both tab entries do nothing, while new window still works through
        /// WindowManager.
        /// </summary>
        public static MenuItem MI_OpenIn(FilesListBoxBase? flbb, StringCollection files, OCWinBase? oc)
        {
            MenuItem miNewTab1 = new();
            miNewTab1.Header = Melratra.Properties.Resources.Menu_OpenInNewTab;
            // InputGestureText is display-only in WPF; it shows the middle mouse button hint but
            // binds nothing.
            miNewTab1.InputGestureText = Properties.Resources.MiddleMouseButton;
            miNewTab1.Command = new RelayCommand(x =>
            {
                oc?.newTabCommand?.Execute(files[0], flbb);
            });

            MenuItem miNewTab2 = new();
            miNewTab2.Header = Melratra.Properties.Resources.Menu_OpenInNewTabOtherBrowser;
            miNewTab2.Command = new RelayCommand(x =>
            {
                oc?.newTabCommand?.Execute("#" + files[0], flbb);
            });

            MenuItem miNewWindow = new();
            miNewWindow.Header = Melratra.Properties.Resources.Menu_OpenInNewWindow;
            miNewWindow.Command = new RelayCommand(x =>
            {
                WindowManager.Instance.CreateTempWindowAndOpenPath(files[0]);
            });

            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_OpenIn;
            mi.Items.Add(miNewTab1);
            if (oc?.OCWinType == OCWinTypes.Dual)
                mi.Items.Add(miNewTab2);
            mi.Items.Add(miNewWindow);
            return mi;
        }

        /// <summary>
        /// Builds a submenu of CMD, PowerShell and Terminal launchers for path, plus a disabled row
        /// listing the shortcuts. Without IsPro, PowerShell and Terminal carry a " (PRO)" suffix
        /// and are disabled; CMD is always enabled.
        /// </summary>
        public static MenuItem MI_CommandShell(string path)
        {
            MenuItem miAdmin = new();
            miAdmin.Header = "CMD";
            miAdmin.Command = new RelayCommand(x =>
            {
                HelperCMD.OpenCMD(path, CommandShells.CMD);
            });

            string proString = Properties.Settings.Default.IsPro ? string.Empty : " (PRO)";

            MenuItem miPowerShell = new();
            miPowerShell.Header = "PowerShell" + proString;
            miPowerShell.Command = new RelayCommand(x =>
            {
                HelperCMD.OpenCMD(path, CommandShells.PowerShell);
            });

            MenuItem miTerminal = new();
            miTerminal.Header = "Terminal" + proString;
            miTerminal.Command = new RelayCommand(x =>
            {
                HelperCMD.OpenCMD(path, CommandShells.Terminal);
            });

            if (!Properties.Settings.Default.IsPro)
            {
                miPowerShell.IsEnabled = false;
                miTerminal.IsEnabled = false;
            }

            MenuItem miRegular = new();
            // Informational row: it shows the localized shortcuts for the normal and elevated
            // shell and has no command.
            miRegular.Header = ShortcutManager.GetLocalizedShortcut("OpenCMD") + " | " + ShortcutManager.GetLocalizedShortcut("OpenCMDElevated") + " (" + Melratra.Properties.Resources.Admin + ")";
            miRegular.IsEnabled = false;


            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_OpenCommandShell;
            mi.Items.Add(miAdmin);
            mi.Items.Add(miPowerShell);
            mi.Items.Add(miTerminal);
            mi.Items.Add(miRegular);
            mi.Icon = IconsManager.GetMenuItemIconAsImage("cmd");
            return mi;
        }
        /// <summary>
        /// Counts the use, then passes files[0] and the clicked element to the panel's "rename"
        /// command; the shortcut text is display-only.
        /// </summary>
        public static MenuItem MI_Rename(FilesListBox flb, StringCollection files, object objAdorn)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_Rename;
            mi.Command = new RelayCommand(x =>
            {
                TelemetryCustom.IncrementKey("Rename-ContextMenu");
                flb.CallCommand("rename", files[0], objAdorn);
            });
            mi.Icon = IconsManager.GetMenuItemIconAsImage("rename");
            mi.InputGestureText = ShortcutManager.GetLocalizedShortcut("Rename");
            return mi;
        }
        /// <summary>
        /// Opens WindowFileProcessor non-modally, owned by the panel's window, with the whole
        /// selection in "rename" mode.
        /// </summary>
        public static MenuItem MI_RenameMultiple(FilesListBox flb, StringCollection files)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_RenameMultiple;
            mi.Command = new RelayCommand(x =>
            {
                Window w = Window.GetWindow(flb);
                WindowFileProcessor wFileProcessor = new WindowFileProcessor(w, files, "rename");
                wFileProcessor.Show();
            });
            mi.Icon = IconsManager.GetMenuItemIconAsImage("rename");
            return mi;
        }
        /// <summary>
        /// Submenu of new folder, new file and new note; each child counts its use and passes the
        /// whole files collection to the panel command of the same name.
        /// </summary>
        public static MenuItem MI_New(FilesListBox flb, StringCollection files)
        {
            MenuItem miFolder = new();
            miFolder.Header = Melratra.Properties.Resources.Menu_NewFolder;
            miFolder.Command = new RelayCommand(x =>
            {
                TelemetryCustom.IncrementKey("NewFolder-ContextMenu");
                flb.CallCommand("newfolder", files);
            });
            miFolder.InputGestureText = ShortcutManager.GetLocalizedShortcut("NewFolder");
            miFolder.Icon = IconsManager.GetMenuItemIconAsImage("NewFolder");
            // When no image icon is found, a font glyph is used, so the entry always has an icon.
            if (miFolder.Icon == null)
                miFolder.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\ue8f4");

            MenuItem miFile = new();
            miFile.Header = Melratra.Properties.Resources.Menu_NewFile;
            miFile.Command = new RelayCommand(x =>
            {
                TelemetryCustom.IncrementKey("NewFile-ContextMenu");
                flb.CallCommand("newfile", files);
            });
            miFile.InputGestureText = ShortcutManager.GetLocalizedShortcut("NewFile");
            miFile.Icon = IconsManager.GetMenuItemIconAsImage("NewFile");
            if (miFile.Icon == null)
                miFile.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\ue8ff");

            MenuItem miNote = new();
            miNote.Header = Melratra.Properties.Resources.Menu_NewNote;
            miNote.Command = new RelayCommand(x =>
            {
                TelemetryCustom.IncrementKey("NewNote-ContextMenu");
                flb.CallCommand("newnote", files);
            });
            miNote.InputGestureText = ShortcutManager.GetLocalizedShortcut("NewNote");
            miNote.Icon = IconsManager.GetMenuItemIconAsImage("NewNote");
            if (miNote.Icon == null)
                miNote.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\ue70b");

            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_New;
            mi.Items.Add(miFolder);
            mi.Items.Add(miFile);
            mi.Items.Add(miNote);
            mi.Icon = IconsManager.GetMenuItemIconAsImage("new");
            return mi;
        }
        /// <summary>
        /// Stops every watcher on the drive and logs a message with its drive letter; the start
        /// entry below logs nothing.
        /// </summary>
        public static MenuItem MI_WatchingStop(DriveData dd)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_StopMonitoringDrive;
            mi.Command = new RelayCommand(x =>
            {
                dd.StopAllWatchers();
                MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_MonitoringDriveStopped, dd.DriveLetter);
            });
            return mi;
        }
        public static MenuItem MI_WatchingStart(DriveData dd)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_StartMonitoringDrive;
            mi.Command = new RelayCommand(x =>
            {
                dd.StartWatching();
            });
            return mi;
        }
        /// <summary>
        /// Header and shortcut text depend on whether the list holds tabs, but the command is plain
        /// RemovePath either way.
        /// </summary>
        public static MenuItem MI_RemovePath(PathListBox plb, PathData pathData)
        {
            MenuItem mi = new();
            if (plb.PathsType == PathTypes.Tabs)
            {
                mi.Header = Melratra.Properties.Resources.Menu_CloseTab;
                mi.InputGestureText = ShortcutManager.GetLocalizedShortcut("CloseTab");
            }
            else
            {
                mi.Header = Melratra.Properties.Resources.Menu_RemovePath;
            }
            mi.Command = new RelayCommand(x =>
            {
                plb.RemovePath(pathData);
            });
            return mi;
        }
        /// <summary>
        /// Closes every tab but the clicked one, through the PathListBox.
        /// </summary>
        public static MenuItem MI_CloseOtherTabs(PathListBox plb, PathData pathData)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_CloseOtherTabs;
            mi.Command = new RelayCommand(x =>
            {
                plb.RemoveAllTabsExcept(pathData);
            });
            return mi;
        }
        /// <summary>
        /// Delegates to the PathListBox; no tab argument is passed.
        /// </summary>
        public static MenuItem MI_CloseOldTabs(PathListBox plb)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_CloseOldTabs;
            mi.Command = new RelayCommand(x =>
            {
                plb.CloseOldTabs();
            });
            return mi;
        }
        public static MenuItem MI_UndoCloseTab(PathListBox plb, PathData pathData)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_UndoCloseTab;
            mi.InputGestureText = ShortcutManager.GetLocalizedShortcut("UndoCloseTab");
            mi.Command = new RelayCommand(x =>
            {
                plb.UndoCloseTab();
            });
            return mi;
        }

        /// <summary>
        /// Passes the clicked element so the list can edit the alias of that visual item.
        /// </summary>
        public static MenuItem MI_ChangeAlias(PathListBox plb, PathData pathData, object objAdorn)
        {
            MenuItem mi = new MenuItem();
            mi.Header = Melratra.Properties.Resources.Menu_ChangeAlias;
            mi.Command = new RelayCommand(x =>
            {
                plb.EditAlias(pathData, objAdorn);
            });
            return mi;
        }

        /// <summary>
        /// Copies the paths as text in the format from the CopyPathFormat setting, read at click
        /// time; sc is the collection captured when the menu was built.
        /// </summary>
        public static MenuItem MI_CopyAsPath(StringCollection? sc)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_CopyAsPath;
            mi.Command = new RelayCommand(x =>
            {
                ClipboardHelper.ClipboardSetPathsAsTextSafe(sc, Properties.Settings.Default.CopyPathFormat);
            });
            mi.InputGestureText = ShortcutManager.GetLocalizedShortcut("CopyPath");
            mi.Icon = IconsManager.GetMenuItemIconAsImage("copyaspath");
            return mi;
        }

        /// <summary>
        /// The header is a row of tag ellipses rather than text, and the item has no command;
        /// clicks land on the ellipses. Each ellipse applies its tag category to every captured
        /// file and then redraws those items in the panel.
        /// </summary>
        public static MenuItem MI_Tag(StringCollection? files, FilesListBox flb)
        {
            MenuItem mi = new();

            StackPanel sp = new();
            sp.Orientation = Orientation.Horizontal;
            // Height never drops below 22: an ItemHeight of 18 gives 22, while 30 stays 30.
            double height = Math.Max(22, MainSettings.Instance.ItemHeight);
            var els = cHelper.CreateTagEllipses(height, true);

            for (int i = 0; i < els.Count; i++)
            {
                els[i].MouseUp += (x, y) =>
                {
                    // The ellipse's Tag must hold a numeric string in short range; anything else
                    // throws from short.Parse inside the handler.
                    short tagCategory = short.Parse((x as FrameworkElement).Tag.ToString());
                    cHelper.AssignTagToFiles(files, tagCategory);
                    flb.RedrawItems(files);
                };
                sp.Children.Add(els[i]);
            }

            mi.Header = sp;
            return mi;
        }

        /// <summary>
        /// Rebinds the Command of shell entries with the verbs paste, delete and opencontaining so
        /// the app's own logic runs; other entries keep their shell behavior. Only properties
        /// change, so the foreach over scm.Items is never disturbed.
        /// </summary>
        public static void ReplaceMenuItemsFunctionality(ShellContextMenu scm, FilesListBoxBase? flbb, StringCollection files, object objAdorn, OCWinBase oc)
        {
            foreach (object item in scm.Items)
            {
                if (item is ContextMenuItem cmtsi)
                {
                    string cmvb = cmtsi.CommandVerb;
                    switch (cmvb)
                    {
                        case "paste":
                            // Pasting into several targets logs an error and pastes nothing; a
                            // single target pastes into files[0]. The usage counter increments
                            // either way.
                            cmtsi.Command = new RelayCommand(x =>
                            {
                                if (files.Count > 1)
                                {
                                    MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_PastingIntoMultipleFolders);
                                }
                                else
                                    JamShellContextMenu.ShellContextMenuPasteRun(files[0]);

                                TelemetryCustom.IncrementKey("Paste-ContextMenu");
                            });
                            break;

                        case "delete":
                            // for the RemovableDrive case, and probably Control Panel case
                            if (objAdorn is FilesListBox ffdb)
                            {
                                // On a background click files[0] is the panel's own folder; when
                                // it equals pPath the delete entry is hidden and its command only
                                // logs a message. The break exits the switch, not the foreach, so
                                // later entries are still handled.
                                string filePath = files[0];
                                SharedPath? panelPath = ffdb.pPath;
                                string? folderPath = panelPath == null ? null : panelPath.path;

                                if (filePath == folderPath)
                                {
                                    // hide Delete because it's trying to delete the current folder

                                    cmtsi.Visibility = Visibility.Collapsed;
                                    cmtsi.Command = new RelayCommand(x =>
                                    {
                                        MyEventAggregator.LogMessage2(Properties.Resources.MSG_E_CannotDeletePanel);
                                        TelemetryCustom.IncrementKey("Delete-ContextMenu");
                                    });
                                    break;
                                }
                            }

                            // In a FilesListBox showing files, folders or search results, delete
                            // becomes: gray the items, move the column view out of the deleted
                            // folder, then queue a recycle or a permanent delete. Other panel
                            // contents keep the shell command.
                            if (flbb != null)
                            {
                                if (flbb is FilesListBox flb && flb is FilesListBox myflb)
                                {
                                    if (flb.PanelContains == PanelContentTypes.FilesAndFolders || flb.PanelContains == PanelContentTypes.SearchResults) 
                                    {
                                        cmtsi.Command = new RelayCommand(x =>
                                        {
                                            myflb.MakeSelectedItemsGrayForDeletion();

                                            try
                                            {
                                                ColumnsUserControlBase? cucb = cHelper.FindAncestor<ColumnsUserControlBase>(flb);
                                                if (cucb != null)
                                                {
                                                    if (cucb.CurrentPath != null)
                                                    {
                                                        if (cucb.CurrentPath.path != null)
                                                        {
                                                            // The trailing backslash stops "D:\ab" from matching
                                                            // "D:\a". Deleting "D:\a" while the view shows
                                                            // "D:\a\b" moves the view to the panel path first.
                                                            // Only files[0] is checked.
                                                            if (cucb.CurrentPath.path.StartsWith(files[0] + "\\") || cucb.CurrentPath.path.Equals(files[0]))
                                                            {
                                                                cucb.CurrentPath = new SharedPath(myflb.pPath.path, false);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Telemetry.TrackException(ex);
                                            }

                                            // Modifiers are read when the command runs, so holding
                                            // Shift at click time deletes permanently instead of
                                            // recycling.
                                            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                                                FileOperationsHelper.AddFiles(files, null, FileOperations.DeletePerm, myflb);
                                            else
                                                FileOperationsHelper.AddFiles(files, null, FileOperations.Recycle, myflb);
                                        });
                                        break;
                                    }
                                }
                                else if (flbb is PathListBox plb && plb is PathListBox myplb)
                                {
                                    // In a PathListBox, delete on a PathData item removes that
                                    // path; any other content leaves the shell command in place.
                                    if (objAdorn is not ListBoxItem lbi || lbi.Content == null)
                                        break;
                                    object lbic = lbi.Content;
                                    if (lbic is not PathData pid)
                                        break;
                                    cmtsi.Command = new RelayCommand(x =>
                                    {
                                        myplb.RemovePath(pid);
                                    });
                                    break;
                                }
                            }
                            break;

                        case "opencontaining":
                            // Same lnk resolution and navigation as MI_OpenLinkDestination, bound
                            // to the shell's own entry.
                            cmtsi.Command = new RelayCommand(x =>
                            {
                                try
                                {
                                    // is a LNK file
                                    var sp = cHelperFiles.GetDestinationFromLnk(files[0]);
                                    if (sp != null && oc != null)
                                        oc.CurrentPath = sp;
                                    else
                                        MyEventAggregator.LogError2(Properties.Resources.MSG_E_LnkDestination);
                                }
                                catch (Exception ex)
                                {
                                    Telemetry.TrackException(ex);
                                }
                            });
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// One pass over the shell entries inserts copy-as-path after "copy", records the "open"
        /// index and moves "openas" right after it. Later steps insert the command shell after Open
        /// and the copy/move entries at copyIndex. All positions come from this pass, so its order
        /// matters.
        /// </summary>
        public static void AddAdditionalMenuItems2(ShellContextMenu scm, FilesListBoxBase? flbb, StringCollection files, object objAdorn, OCWinBase? oc)
        {
            //
            // Add "Copy as path" after "Copy" and move "Open with" right after "Open"
            //
            int oiToMove = 0, openIndex = -1, copyIndex = -1;
            for (; oiToMove < scm.Items.Count; oiToMove++)
            {
                var z = scm.Items[oiToMove];
                if (z is ContextMenuItem mi)
                {
                    switch (mi.CommandVerb)
                    {
                        case "copy":
                            // After the insert, copyIndex points at the new copy-as-path item. The
                            // loop visits it next, but as a plain MenuItem it fails the
                            // ContextMenuItem test and is skipped.
                            copyIndex = scm.Items.IndexOf(z);
                            scm.Items.Insert(copyIndex + 1, MI_CopyAsPath(files));
                            copyIndex++;
                            break;

                        case "open":
                            openIndex = oiToMove;
                            break;

                        case "openas":
                            // Moved only when "open" came earlier. Since openIndex is below
                            // oiToMove, the item moves up and the next loop index still reaches
                            // the entry that followed it.
                            if (openIndex != -1)
                            {
                                scm.Items.RemoveAt(oiToMove);
                                scm.Items.Insert(openIndex + 1, z);
                            }
                            break;
                    }
                }
            }


            // Add "Command Shell here"
            if (objAdorn is not ListBoxItem && cHelperFiles.DirectoryExists(files[0]))
            {
                // Added only when the menu is not for a list item, files[0] is an existing folder
                // and an "open" verb exists. Inserting at openIndex + 1 places it between Open and
                // the moved Open-with.
                if (openIndex != -1)
                    scm.Items.Insert(openIndex + 1, MI_CommandShell(files[0]));
            }


            // Add "Move to other panel" and recent for File and Folders, Dual columns
            FilesListBox? flb = flbb as FilesListBox;
            // Needs a FilesListBox that is the current panel and a "copy" verb to anchor the
            // inserts.
            if (flb != null && copyIndex != -1 && flb.IsCurrent == true)
            {
                // Offered for a clicked item or a multi-selection, not for a background click on a
                // single folder.
                if (objAdorn is ListBoxItem || files.Count > 1)
                {
                    // Insert(copyIndex++) puts each entry at copy-as-path's slot and pushes
                    // copy-as-path down. For Copy at 5: copy-other goes to 6, move-other to 7,
                    // recent to 8, and copy-as-path ends at 9. Null results are skipped.
                    if (oc != null && oc._browsers != null && oc._browsers.AreBothBrowsersVisible())
                    {
                        var mi = MI_CopyToOtherBrowser(files, oc);
                        if (mi != null)
                            scm.Items.Insert(copyIndex++, mi);

                        var mi2 = MI_MoveToOtherBrowser(files, oc);
                        if (mi2 != null)
                            scm.Items.Insert(copyIndex++, mi2);

                    }

                    // Any exception while reading or building recent destinations is swallowed,
                    // and the menu is shown without that entry.
                    try
                    {
                        if (PathsSingleton.Instance.DestinationsCollection.Count > 0)
                        {
                            scm.Items.Insert(copyIndex++, MI_RecentDestinations(files));
                        }
                    }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Returns null when there is no inactive browser panel or when anything throws. The other
        /// panel's path is captured when the menu is built, not at click time, and the action uses
        /// Click rather than Command.
        /// </summary>
        public static MenuItem? MI_CopyToOtherBrowser(StringCollection files, OCWinBase oc)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_CopyToOtherBrowser;
            mi.InputGestureText = ShortcutManager.GetLocalizedShortcut("CopyToOtherBrowser");
            mi.Icon = IconsManager.GetMenuItemIconAsImage("OCcopy");

            try
            {
                if (oc?._browsers?.GetInactiveBrowserFlb() != null)
                {
                    var otherpath = oc._browsers.GetInactiveBrowserFlb().pPath.path;
                    mi.Click += (x, y) =>
                    {
                        FileOperationsHelper.AddFiles(files, otherpath, FileOperations.Copy);
                    };
                    return mi;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Mirror of MI_CopyToOtherBrowser that queues a move instead of a copy; it also returns
        /// null on a missing panel or any exception.
        /// </summary>
        public static MenuItem? MI_MoveToOtherBrowser(StringCollection files, OCWinBase oc)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_MoveToOtherBrowser;
            mi.InputGestureText = ShortcutManager.GetLocalizedShortcut("MoveToOtherBrowser");
            mi.Icon = IconsManager.GetMenuItemIconAsImage("OCmove");

            try
            {
                if (oc?._browsers?.GetInactiveBrowserFlb() != null)
                {
                    var otherpath = oc._browsers.GetInactiveBrowserFlb().pPath.path;
                    mi.Click += (x, y) =>
                    {
                        FileOperationsHelper.AddFiles(files, otherpath, FileOperations.Move);
                    };
                    return mi;
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Builds a submenu with one row per recent destination. Each row holds Copy and Move
        /// buttons and the trimmed path, and the final header is Menu_CopyOrMoveToRecent.
        /// </summary>
        public static MenuItem MI_RecentDestinations(StringCollection files)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_New;

            string copyStr = Melratra.Properties.Resources.Menu_Copy;
            string moveStr = Melratra.Properties.Resources.Menu_Move;

            // top 8 as Copy and Move quick access
            int max = Math.Min(PathsSingleton.Instance.DestinationsCollection.Count, 8);
            // Rows are capped at eight: 5 destinations give 5 rows, 12 give 8, taken from the
            // start of the collection.
            for (int i = 0; i < max; i++)
            {
                MenuItem mi2 = new();
                StackPanel sp = new();
                string path = PathsSingleton.Instance.DestinationsCollection[i].FullPath;
                sp.Orientation = Orientation.Horizontal;
                sp.HorizontalAlignment = HorizontalAlignment.Stretch;

                // COPY BUTTON
                Button bt1 = new();
                bt1.Content = copyStr;
                bt1.Margin = new Thickness(0, 1, 1, 0);
                // The path rides in Tag and is read back from the sender, so each button queues
                // the operation to its own row's destination.
                bt1.Tag = path;
                bt1.Click += (x, y) =>
                {
                    FileOperationsHelper.AddFiles(files, (x as FrameworkElement).Tag.ToString(), FileOperations.Copy);
                };
                sp.Children.Add(bt1);

                // MOVE BUTTON
                Button bt2 = new();
                bt2.Content = moveStr;
                bt2.Margin = new Thickness(0, 1, 4, 0);
                bt2.Tag = path;
                bt2.Click += (x, y) =>
                {
                    FileOperationsHelper.AddFiles(files, (x as FrameworkElement).Tag.ToString(), FileOperations.Move);
                };
                sp.Children.Add(bt2);

                // TrimToFit2 returns two strings shown side by side, the first in the dimmer
                // brush; 300 is the width passed to it.
                var ftw = FileRendererHelper.TrimToFit2(path, 300, true);
                TextBlock tb1 = new();
                tb1.VerticalAlignment = VerticalAlignment.Center;
                tb1.Text = ftw.Item1;
                tb1.Foreground = MainSettings.Instance.TextUnimportantBrush;
                sp.Children.Add(tb1);

                TextBlock tb2 = new();
                tb2.VerticalAlignment = VerticalAlignment.Center;
                tb2.Text = ftw.Item2;
                sp.Children.Add(tb2);

                Grid g = new();
                g.HorizontalAlignment = HorizontalAlignment.Stretch;
                g.MouseUp += (x, xx) =>
                {
                    // intercept the default handler from the ListBox option, so it doesn't close the menu
                    xx.Handled = true;
                };
                // A Transparent background makes the whole grid hit-testable in WPF, so the
                // MouseUp handler also fires on empty space in the row.
                g.Background = new SolidColorBrush(Colors.Transparent);
                g.Children.Add(sp);

                mi2.Header = g;

                mi.Items.Add(mi2);
            }

            mi.Header = Melratra.Properties.Resources.Menu_CopyOrMoveToRecent;
            return mi;
        }

        /// <summary>
        /// Passes the whole selection to the panel's "newfolderfromselection" command.
        /// </summary>
        public static MenuItem MI_FolderFromSelection(FilesListBox flb, StringCollection files, object objAdorn)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_NewFolderFromSelection;
            mi.Command = new RelayCommand(x =>
            {
                flb.CallCommand("newfolderfromselection", files);
            });
            return mi;
        }


        /// <summary>
        /// Appends entries to a plain ContextMenu: new folder, file and note, create shortcut, a
        /// separator, a templates header that opens the templates folder, then one entry per
        /// template. Any exception goes to telemetry and leaves the menu with whatever was already
        /// added.
        /// </summary>
        internal static void CreateNewItemMenu(ContextMenu menu, FilesListBox flb)
        {
            try
            {
                MenuItem cmi2 = new MenuItem();
                cmi2.Header = Melratra.Properties.Resources.Menu_NewFolder;
                cmi2.Command = FilesCommands.NewFolderCommand;
                cmi2.InputGestureText = ShortcutManager.GetLocalizedShortcut("NewFolder");
                // CommandTarget routes the shared FilesCommands to this panel regardless of which
                // element has focus.
                cmi2.CommandTarget = flb;
                cmi2.Icon = IconsManager.GetMenuItemIconAsImage("NewFolder");
                if (cmi2.Icon == null)
                    cmi2.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\ue8f4");

                menu.Items.Add(cmi2);


                MenuItem cmi3 = new MenuItem();
                cmi3.Header = Melratra.Properties.Resources.Menu_NewFile;
                cmi3.Command = FilesCommands.NewFileCommand;
                cmi3.InputGestureText = ShortcutManager.GetLocalizedShortcut("NewFile");
                cmi3.CommandTarget = flb;
                cmi3.Icon = IconsManager.GetMenuItemIconAsImage("NewFile");
                if (cmi3.Icon == null)
                    cmi3.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\ue8ff");

                menu.Items.Add(cmi3);

                MenuItem cmi4 = new MenuItem();
                cmi4.Header = Melratra.Properties.Resources.Menu_NewNote;
                cmi4.Command = FilesCommands.NewNoteCommand;
                cmi4.InputGestureText = ShortcutManager.GetLocalizedShortcut("NewNote");
                cmi4.CommandTarget = flb;
                cmi4.Icon = IconsManager.GetMenuItemIconAsImage("NewNote");
                if (cmi4.Icon == null)
                    cmi4.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\ue70b");

                menu.Items.Add(cmi4);

                MenuItem cmi10 = new MenuItem();
                cmi10.Header = Melratra.Properties.Resources.Menu_CreateShortcut;
                cmi10.Command = new RelayCommand(x =>
                {
                    // The shortcut is made for the panel's current folder, read at click time.
                    flb.CallCommand("newshortcut", new StringCollection() { flb.pPath.path });
                });
                cmi10.Icon = IconsManager.GetMenuItemIconAsImage("link");

                menu.Items.Add(cmi10);

                menu.Items.Add(new Separator());

                DockPanel dpSyncStatus = new();
                dpSyncStatus.LastChildFill = true;

                Bold b = new Bold(new Run(Melratra.Properties.Resources.FileTemplates));
                TextBlock tb = new TextBlock(b);
                tb.SetValue(DockPanel.DockProperty, Dock.Left);
                tb.VerticalAlignment = VerticalAlignment.Center;

                dpSyncStatus.Children.Add(tb);

                MenuItem cmi20 = new();

                cmi20.Header = dpSyncStatus;
                cmi20.InputGestureText = Melratra.Properties.Resources.Popup_NewFile_EditTemplates;
                // Navigates the nearest ColumnsUserControlBase ancestor to the templates folder
                // and focuses its first item; with no such ancestor the click does nothing.
                cmi20.Click += (x, y) =>
                {
                    ColumnsUserControlBase? cucb = cHelper.FindAncestor<ColumnsUserControlBase>(flb);
                    if (cucb != null)
                    {
                        SharedPath sp = new SharedPath(ResourcesHelper.FileTemplatesDir, false);
                        sp.postBindAction = PostBindActions.FocusFirst;
                        cucb.CurrentPath = sp;
                    }
                };
                menu.Items.Add(cmi20);

                var files = UserControlNewFile.GetTemplatesList();

                foreach (var item in files)
                {
                    MenuItem mi2 = new();
                    // An empty entry gets the Template_BlankFile label; other entries show their
                    // file name with underscores doubled for the WPF access-key rule.
                    if (item == "")
                        mi2.Header = Melratra.Properties.Resources.Template_BlankFile;
                    else
                        mi2.Header = Path.GetFileName(item).Replace("_", "__");
                    // Each closure captures its own item, since the foreach variable is fresh per
                    // iteration, so every entry opens its own template.
                    mi2.Click += (x, y) =>
                    {
                        PopupToEnterNewFileName(flb, item);
                    };
                    menu.Items.Add(mi2);
                }

            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
        }

        /// <summary>
        /// Shows a modal name prompt prefilled with the template name without extension, placed
        /// near the cursor and at most 300 wide. On OK it clones the template into the panel folder
        /// and selects the returned path; cancelling does nothing.
        /// </summary>
        private static async void PopupToEnterNewFileName(FilesListBox flb, string templatePath)
        {
            string originalName = Path.GetFileNameWithoutExtension(templatePath);
            WindowTextInput w = new WindowTextInput(string.Empty, originalName);
            w.Owner = Window.GetWindow(flb);
            w.WindowStartupLocation = WindowStartupLocation.Manual;
            Point pt = HelperWindow.SetWindowPointNearCursor(flb, new Size(300, 50));
            w.MaxWidth = 300;
            w.Left = pt.X - 20;
            w.Top = pt.Y - 10;

            if (w.ShowDialog() == true)
            {
                // Exact equality means only Ctrl alone sets the flag; Ctrl+Shift does not.
                string? x2 = await UserControlNewFile.CloneTemplateToFolder(templatePath, w.ResponseText, flb.pPath.path, Keyboard.Modifiers == ModifierKeys.Control);
                string? x = x2;
                flb.SelectFileFromFullPath(x, true);
            }
        }

        /// <summary>
        /// Replaces the shell "link" verb and passes the whole selection to the panel's
        /// "newshortcut" command.
        /// </summary>
        public static MenuItem MI_CreateShortcut(FilesListBox flb, StringCollection files, object objAdorn)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_CreateShortcut;
            mi.Command = new RelayCommand(x =>
            {
                flb.CallCommand("newshortcut", files);
            });
            mi.Icon = IconsManager.GetMenuItemIconAsImage("link");
            return mi;
        }
        /// <summary>
        /// With Shift alone held at click time, thumbnails are rebuilt recursively for files[0]
        /// only. Otherwise each path is matched to its entry in the panel, unmatched paths are
        /// skipped, and regeneration runs only when at least one matched. Exceptions go to
        /// telemetry.
        /// </summary>
        public static MenuItem MI_RegenerateThumbnails(FilesListBoxBase flbb, StringCollection files)
        {
            MenuItem mi = new();
            mi.Header = Melratra.Properties.Resources.Menu_RegenerateThumbnail;
            mi.Command = new RelayCommand(x =>
            {
                try
                {
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        ThumbnailManager.GetAllThumbsRecursively(files[0]);
                    }
                    else
                    {
                        List<FileFolderDataBase> ffdbs = new();
                        foreach (string fp in files)
                        {
                            // A linear search per path, so the cost grows with selection size
                            // times panel size.
                            FileFolderDataBase? ffdb = flbb.FilesCollection.FirstOrDefault(f => f.FullPath == fp);
                            if (ffdb != null)
                                ffdbs.Add(ffdb);
                        }

                        if (ffdbs.Count > 0)
                            ThumbnailManager.RegenerateThumbnails(ffdbs);
                    }


                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                }
            });
            return mi;
        }
        /// <summary>
        /// Removes only the first entry with the verb; returning right after Remove keeps the
        /// foreach from advancing over the changed collection.
        /// </summary>
        internal static void RemoveCommandByVerb(ShellContextMenu scm, string verb)
        {
            foreach (object z in scm.Items)
            {
                if (z is ContextMenuItem cmi)
                {
                    if (cmi.CommandVerb == verb)
                    {
                        scm.Items.Remove(z);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Removes the computer through DrivesManager by its NetworkPath.
        /// </summary>
        public static MenuItem MI_RemoveComputer(ComputerData cd)
        {
            MenuItem mi = new MenuItem();
            mi.Header = Melratra.Properties.Resources.Menu_Remove;
            mi.Command = new RelayCommand(x =>
            {
                DrivesManager.Instance.DriveRemove(cd.NetworkPath);
            });
            return mi;
        }
        public static MenuItem MI_Subst(string path, UIElement owner)
        {
            MenuItem mi = new MenuItem();
            mi.Header = Melratra.Properties.Resources.Menu_MountFolder;
            // Paths over 240 characters get a disabled entry with a "too long" suffix and no
            // command.
            if (path.Length > 240)
            {
                mi.Header += " (" + Melratra.Properties.Resources.PathTooLong +")";
                mi.IsEnabled = false;
            }
            else
            {
                mi.Command = new RelayCommand(x =>
                {
                    try
                    {
                        // Modal picker owned by the window of owner; when it is confirmed with a
                        // letter, "M" becomes "M:" for Subst. Exceptions are logged and sent to
                        // telemetry.
                        WindowDriveLetter w = new WindowDriveLetter("⚠ " + Melratra.Properties.Resources.SubstDriveWarning);
                        w.Owner = Window.GetWindow(owner);
                        if (w.ShowDialog() == true)
                        {
                            string? selectedLetter = w.SelectedLetter;
                            if (selectedLetter != null)
                            {
                                cHelperFiles.Subst(selectedLetter + ":", path);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MyEventAggregator.LogException(ex);
                        Telemetry.TrackException(ex);
                    }
                });
            }
            return mi;
        }
    }
}
