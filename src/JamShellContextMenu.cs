/*
 * Opens Windows shell context menus for items shown in the file panels and runs shell verbs such
 * as paste, copy, cut and properties on paths. ShellContextMenuPasteRun reads the clipboard first.
 * It then hands the paste to one of four routes: a background-menu call, a dedicated STA thread, a
 * Taskmaster job or a direct call on the calling thread. Settings and whether the target is a
 * network share decide the route. OpenShellContextMenu uses the ShellContextMenuVersion setting to
 * choose between a WinForms strip shown through ShellBrowser (version 0) and a WPF menu built from
 * a shell IContextMenu (version 1); OpenShellContextMenuJAM builds the same WPF menu from a
 * ShellBrowser-provided IContextMenu. The counter contextMenuTimesOpen and the one-shot flag
 * _shownOpenPage are shared by all calls, and any window adorner set before a menu opens is
 * removed afterwards, either directly or from the menu's Closed handler.
 */
using Jam.Shell;
using Serilog;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Vanara.PInvoke;
using MessageBox = System.Windows.MessageBox;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace Melratra
{
    /// <summary>
    /// Every member is static, so callers never create an instance; the only state kept between
    /// calls is in the two static fields below.
    /// </summary>
    class JamShellContextMenu
    {
        /// <summary>
        /// Incremented once per menu attempt by OpenShellContextMenu0, OpenShellContextMenu1 and
        /// OpenShellContextMenuJAM, just before the menu is shown or built; nothing in this class
        /// reads or resets it, and being internal it is visible across the assembly.
        /// </summary>
        internal static int contextMenuTimesOpen = 0;
        /// <summary>
        /// Flips to true the first time an SEHException prompt is shown, so for the rest of the
        /// process later SEH failures in either WPF menu path are only logged and the dialog and
        /// crash lookup are skipped.
        /// </summary>
        private static bool _shownOpenPage = false;
        /// <summary>
        /// Pastes into the folder the panel currently shows; a null panel, null pPath or empty path
        /// string does nothing at all.
        /// </summary>
        public static void ShellContextMenuPasteRunOnFLB(FilesListBox flb)
        {
            // The ?. on flb makes a null panel fail the first test, so pPath.path is only read
            // when both objects exist.
            if (flb?.pPath != null && !string.IsNullOrEmpty(flb.pPath.path))
            {
                ShellContextMenuPasteRun(flb.pPath.path);
            }
        }

        /// <summary>
        /// Runs PASTEDirectBackgroundOld on its own foreground STA thread; after the paste the
        /// thread keeps pumping a dispatcher, so it and the process stay alive until that
        /// dispatcher is shut down.
        /// </summary>
        public static void StartPasteThreadOld(string path)
        {
            var thread = new Thread(() =>
            {
                // Shell COM objects created on this thread need it initialized as a
                // single-threaded apartment before the first Vanara shell call below.
                Ole32.CoInitializeEx(IntPtr.Zero, Ole32.COINIT.COINIT_APARTMENTTHREADED);
                PASTEDirectBackgroundOld(path);
                // Blocks here, pumping window messages for COM objects living on this thread;
                // CoUninitialize on the next line runs only after this thread's dispatcher is told
                // to shut down.
                System.Windows.Threading.Dispatcher.Run();
                Ole32.CoUninitialize();
            })
            {
                // A foreground thread keeps the process running while it is still pumping messages
                // after the paste.
                IsBackground = false,
                Name = "ShellContextMenuPaste"
            };
            // Apartment state can only be set before Start; setting it afterwards throws.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// STAThread only has effect on an application entry point, so the apartment this method
        /// runs in comes from the thread prepared in StartPasteThreadOld.
        /// </summary>
        [STAThread]
        public static void PASTEDirectBackgroundOld(string path)
        {
            // Any failure, such as a path the shell cannot bind to, is sent to telemetry only; the
            // user gets no message from this method.
            try
            {
                // Binds the path as a shell folder and gets its view object, which can hand out
                // the menu for the folder's empty background area.
                var sfSource = new Vanara.Windows.Shell.ShellFolder(path);
                var svSource = sfSource.GetViewObject<Shell32.IShellView>();
                // The same interface id used as iid_IContextMenu further down, so GetItemObject
                // returns the background IContextMenu.
                var riid = new Guid("{000214e4-0000-0000-c000-000000000046}");
                // SVGIO_BACKGROUND asks for the menu of the folder itself rather than of a
                // selected item, which is the menu that carries Paste for that folder.
                var icmSource = (Shell32.IContextMenu)svSource.GetItemObject(Shell32.SVGIO.SVGIO_BACKGROUND, riid);

                // Invokes the paste verb on that background menu, so the shell pastes the
                // clipboard contents into the folder.
                Helpers.ShellContextMenu.CreateContextMenuAndInvokeVerb(icmSource, "paste");
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }

        }

        /// <summary>
        /// Up to two attempts read the clipboard. A successful read leaves the loop at once. If the
        /// read works but holds no FileDrop data, shouldUseFallback makes the later choice send the
        /// paste to the shell. If the read throws, a clipboard locked by another process stops the
        /// method with an error. Any other failure waits 100 ms and tries again. Example: first
        /// read throws with no locking process found, the thread sleeps, the second read succeeds
        /// and breaks. When both reads throw, the loop ends with shouldUseFallback still false.
        /// </summary>
        public static void ShellContextMenuPasteRun(string path)
        {
            bool shouldUseFallback = false;
            int clipboardAccessTries = 0;
            while (clipboardAccessTries < 2)
            {
                // Counting before the try means a failure on the second pass still ends the loop,
                // because the while test sees 2.
                clipboardAccessTries++;
                System.Windows.IDataObject iData = null;
                try
                {
                    iData = System.Windows.Clipboard.GetDataObject();
                    // Text or images on the clipboard, or an empty clipboard, set the fallback so
                    // the shell decides what to do with that data.
                    if (iData == null || !iData.GetDataPresent(System.Windows.DataFormats.FileDrop))
                    {
                        shouldUseFallback = true;
                    }
                }
                catch (Exception ex)
                {
                    // A process holding the clipboard open is the usual reason GetDataObject
                    // throws; the check skips this app's own process and the Idle process so that
                    // only another program ends the paste.
                    Process clipboardProcess = ClipboardHelper.GetProcessLockingClipboard();
                    if (clipboardProcess != null && !string.IsNullOrEmpty(clipboardProcess.ProcessName) && !clipboardProcess.ProcessName.Contains("Melratra") && !clipboardProcess.ProcessName.Equals("Idle"))
                    {
                        MyEventAggregator.LogError2(Properties.Resources.MSG_E_ClipboardUsedByAnotherProcess, clipboardProcess.ProcessName.ToUpper());
                        // Returning here skips the destination recording and success message at
                        // the end, since nothing was pasted.
                        return;
                    }
                    else
                    {
                        // iData is non-null at this point only when GetDataObject succeeded and
                        // GetDataPresent then threw; in that case the target path and the list of
                        // available formats go to telemetry.
                        if(ex.Message.Contains("local"))
                        {
                            try
                            {
                                if (iData != null)
                                {
                                    string[] formats = iData.GetFormats(true);
                                    string formatsConcat = string.Join(" | ", formats);
                                    Telemetry.TrackException(new Exception("Paste error to " + path + " containing " + formatsConcat));
                                }
                            }
                            catch (Exception exf)
                            {
                                Telemetry.TrackException(exf);
                            }
                        }
                        // A short pause gives the other clipboard user time to release it before
                        // the second attempt.
                        Thread.Sleep(100);
                    }
                    // continue retries; the break below runs only after a read that did not throw.
                    continue;
                }

                break;
            }

            // The fallback, or the new-thread setting combined with the default handler, routes
            // the paste to the shell. Otherwise the Taskmaster handler gets a job, and the
            // remaining handlers paste on the calling thread. Example: with the Taskmaster handler
            // and files on the clipboard, shouldUseFallback is false, so the middle branch runs.
            // With text on the clipboard, the first branch runs whatever handler is set.
            if (shouldUseFallback || (Properties.Settings.Default.ShellUseNewThread && Properties.Settings.Default.FileOperationHandler == FileOperationHandler.Default))
            {
                // Network shares always take the background-menu route in this branch, as does
                // every target when PasteFromBackgroundMenu is on.
                if (Properties.Settings.Default.PasteFromBackgroundMenu || cHelperFiles.IsNetworkShare(path))
                {
                    ShellContextMenuBackground.InvokeVerb(path, "paste");
                }
                else
                {
                    // The thread runs the single-path case of ShellContextMenuCommandRun, which
                    // invokes paste on the folder item's own menu; it is STA because the shell
                    // objects it creates require it.
                    Thread t = new Thread(() => { ShellContextMenuCommandRun(new StringCollection() { path }, "paste"); });
                    t.IsBackground = false;
                    t.Name = "ShellContextMenuPasteRun";
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                }
            }
            else if (Properties.Settings.Default.FileOperationHandler == FileOperationHandler.Taskmaster)
            {
                // ShellPasteWithTaskmaster is declared async but contains no await, so it runs to
                // completion before this call returns.
                ShellPasteWithTaskmaster(path);
            }
            else
            {
                Log.Information("Shell paste invoked on UI");
                // For a network share target under this handler the old background thread route is
                // used; every other target pastes right here through the folder item's menu.
                if (Properties.Settings.Default.FileOperationHandler == FileOperationHandler.TeraCopy && cHelperFiles.IsNetworkShare(path))
                {
                    StartPasteThreadOld(path);
                }
                else
                {
                    ShellContextMenuCommandRun(new StringCollection() { path }, "paste");
                }
            }
            // Reached by every route except the clipboard-locked return, so the destination is
            // recorded and the success message logged even when the actual paste is still running
            // on another thread.
            PathsSingleton.Instance.AddPath(path, "Destination");
            MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_ShellPasteExecuted, "");


        }

        /// <summary>
        /// Reads the clipboard's file list and copy-or-move operation with retries. A non-empty
        /// list whose first entry exists is sent to Taskmaster with that operation. When the first
        /// entry is missing, an error is logged and nothing is sent. When no list can be read, the
        /// shell background paste thread takes over. Only sc[0] is checked, so for example a list
        /// whose first item exists and second does not is still sent whole.
        /// </summary>
        private async static Task ShellPasteWithTaskmaster(string path)
        {
            StringCollection sc = null;
            FileOperations op = FileOperations.Copy;
            bool val = ClipboardHelper.GetFileDropListWithRetries(out sc, out op);
            if (val && sc != null && sc.Count > 0)
            {
                if (cHelperFiles.FileOrFolderExists(sc[0]))
                {
                    V4.TaskmasterConnector.SendJob(sc, path, op);
                }
                else
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_ItemDoesNotExist, sc[0]);
                }

            }
            else ShellContextMenuBackground.StartPasteThread(path);
        }

        /// <summary>
        /// Runs a shell verb on the panel's selected items and returns false when nothing is
        /// selected, without calling the shell.
        /// </summary>
        public static bool ShellContextMenuCommandRun(FilesListBox flb, string command)
        {
            StringCollection files = cHelper.GetSelectedFilesAsStringCollection(flb);
            if (files != null && files.Count > 0)
            {
                return JamShellContextMenu.ShellContextMenuCommandRun(files, command);
            }
            return false;
        }
        /// <summary>
        /// Picks one of three strategies by item count. One item gets a ShellBrowser bound to that
        /// path. More than 100 items with copy or cut build the clipboard data directly instead of
        /// going through the shell. Everything else uses a ShellBrowser on the first item's parent
        /// with the full paths as its objects. Example: 150 files cut take the clipboard branch;
        /// 150 files deleted take the last branch. Any exception is logged and yields false.
        /// </summary>
        public static bool ShellContextMenuCommandRun(StringCollection f, string command)
        {
            bool returnValue;
            try
            {
                // A null collection throws on this line; the catch below turns it into a false
                // result.
                if (f.Count == 1)
                {
                    using (ShellBrowser SB = new ShellBrowser(f[0]))
                    {
                        returnValue = SB.InvokeContextMenuCommand(command);
                    }
                }
                else if (f.Count > 100 && (command == "copy" || command == "cut"))
                {
                    DataObject dataObject = new DataObject();
                    if (command == "cut")
                    {
                        // The Preferred DropEffect format tells the paste target what to do: 2
                        // marks a move, so the files are removed from the source after paste, and
                        // 1 marks a copy. BitConverter writes the value as four bytes.
                        dataObject.SetData("Preferred DropEffect", new MemoryStream(BitConverter.GetBytes(2)));
                    }
                    else
                    {
                        dataObject.SetData("Preferred DropEffect", new MemoryStream(BitConverter.GetBytes(1)));
                    }
                    // The file list plus the drop effect above is what Explorer-style paste
                    // targets read, so no shell menu is needed for the copy or cut itself.
                    dataObject.SetFileDropList(f);
                    Clipboard.SetDataObject(dataObject);
                    returnValue = true;
                }
                else
                {
                    string[] fc = new string[f.Count];
                    f.CopyTo(fc, 0);

                    using (var sb = new ShellBrowser())
                    {
                        // The folder comes from the first item only; items in other folders are
                        // still passed as full paths in MultiObjects, with no same-folder check as
                        // in the menu methods below.
                        sb.Folder = Path.GetDirectoryName(f[0]);
                        sb.MultiObjects.AddRange(fc);
                        returnValue = sb.InvokeContextMenuCommand(command);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error executing Shell Context Menu command");
                return false;
            }

            return returnValue;
        }

        /// <summary>
        /// Dispatches on the ShellContextMenuVersion setting; a value other than 0 or 1 shows
        /// nothing. An empty collection returns at once, and a null one throws here before any menu
        /// code runs.
        /// </summary>
        public static void OpenShellContextMenu(StringCollection files, System.Drawing.Point P, FilesListBoxBase flbb, object objAdorn = null)
        {
            if (files.Count == 0) return;
            switch (Properties.Settings.Default.ShellContextMenuVersion)
            {
                case 0:
                    // The as cast gives null for panel types other than FilesListBox, which turns
                    // off the rename, tag, open-in, template and archive items, since those
                    // require flb.
                    OpenShellContextMenu0(files, P, flbb as FilesListBox, objAdorn);
                    break;
                case 1:
                    OpenShellContextMenu1(files, P, flbb, objAdorn);
                    break;
            }
        }

        /// <summary>
        /// Builds a WinForms strip of custom items and hands it, with the shell items set on a
        /// ShellBrowser, to SB.ShowContextMenu at point P. One target uses FullPath, or the Recycle
        /// Bin when the target is "%RecycleBin%". Several targets use Folder plus MultiObjects. The
        /// BeforeShellCommand handler takes over paste, guards delete and prepares eject. The
        /// clicked element flashes until the end of the method, and errors are logged and reported
        /// without rethrowing.
        /// </summary>
        public static void OpenShellContextMenu0(StringCollection files, System.Drawing.Point P, FilesListBox flb, object objAdorn = null)
        {
            if (files.Count == 0) return;

            OCWinBase tw = null;
            if (objAdorn != null)
            {
                // objAdorn has to be a UIElement; any other type throws InvalidCastException here,
                // outside the try, so the menu is not shown.
                UIElement element = (UIElement)objAdorn;
                if (element != null)
                {
                    // Only an OCWinBase window can flash the element; for other windows tw stays
                    // null and the open-in submenu below is left out.
                    tw = Window.GetWindow(element) as OCWinBase;
                    tw?.AdornByFlash(element);
                }
            }
            try
            {
                using (ShellBrowser SB = new ShellBrowser())
                {
                    System.Windows.Forms.ContextMenuStrip scm = new System.Windows.Forms.ContextMenuStrip();
                    if (files.Count == 1)
                    {
                        // Computed before SB is set so the custom-item test below can tell files
                        // from folders without asking the shell.
                        bool file = cHelperFiles.IsFile(files[0]);

                        // This literal is the marker for the Recycle Bin, which has no file system
                        // path, so the special shell folder is bound instead of FullPath.
                        if (files[0].Equals("%RecycleBin%")) SB.SpecialObject = ShellFolder.RecycleBin;
                        else SB.FullPath = files[0];

                        //Custom context menu items
                        if (objAdorn is ListBoxItem lbx && flb != null && (file || cHelperFiles.DirectoryExists(files[0])))
                        {
                            FileFolderData ffd = lbx.Content as FileFolderData;
                            // Share entries, marked by the FileType "[SHARE]", get neither rename
                            // nor tag.
                            if (ffd != null && ffd.FileType != @"[SHARE]")
                            {
                                var menuRename = scm.Items.Add(Properties.Resources.Menu_Rename) as System.Windows.Forms.ToolStripMenuItem;
                                scm.Items.Add(menuRename);
                                menuRename.Click += (o, args) => { flb.CallCommand("rename", SB.FullPath, objAdorn); };
                                var menuTag = scm.Items.Add(Properties.Resources.Menu_Tag) as System.Windows.Forms.ToolStripMenuItem;
                                scm.Items.Add(menuTag);
                                menuTag.Click += (o, args) => { flb.CallCommand("tag", files); };
                            }

                            // The open-in submenu needs a directory target and an OCWinBase
                            // window, because its first two items run that window's newTabCommand.
                            if (cHelperFiles.DirectoryExists(files[0]) && tw != null)
                            {
                                System.Windows.Forms.ToolStripMenuItem cmOpenIn = new System.Windows.Forms.ToolStripMenuItem();
                                cmOpenIn.Text = Properties.Resources.Menu_OpenIn;
                                // These three items are added to the strip first and then moved
                                // into cmOpenIn by AddRange below, since a ToolStripItem belongs
                                // to only one collection at a time.
                                var menuOpenInNewTab = scm.Items.Add(Properties.Resources.Menu_OpenInNewTab) as System.Windows.Forms.ToolStripMenuItem;
                                menuOpenInNewTab.Click += (o, args) => { tw?.newTabCommand?.Execute(files[0], flb); };
                                var menuOpenInNewTabOtherBrowser = scm.Items.Add(Properties.Resources.Menu_OpenInNewTabOtherBrowser) as System.Windows.Forms.ToolStripMenuItem;
                                // Differs from the item above only by the "#" prefix on the path
                                // passed to the same command.
                                menuOpenInNewTabOtherBrowser.Click += (o, args) => { tw?.newTabCommand?.Execute("#" + files[0], flb); };
                                var menuOpenInNewWindow = scm.Items.Add(Properties.Resources.Menu_OpenInNewWindow) as System.Windows.Forms.ToolStripMenuItem;
                                menuOpenInNewWindow.Click += (o, args) =>
                                {
                                    WindowManager.Instance.CreateTempWindowAndOpenPath(files[0]);
                                };
                                cmOpenIn.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { menuOpenInNewTab, menuOpenInNewTabOtherBrowser, menuOpenInNewWindow });
                                scm.Items.Add(cmOpenIn);

                            }

                            if (file)
                            {
                                var menuCreateFileTemplate = scm.Items.Add(Properties.Resources.Menu_CreateFileTemplate) as System.Windows.Forms.ToolStripMenuItem;
                                scm.Items.Add(menuCreateFileTemplate);
                                menuCreateFileTemplate.Click += (o, args) => { flb.CallCommand("createFileTemplate", SB.FullPath, objAdorn); };

                                // Archives are recognized by extension only. Extract-here targets
                                // the panel's current folder; extract-to-folder targets a
                                // subfolder named after the archive. Example: "D:\in\data.zip" in
                                // a panel showing "D:\in" extracts into "D:\in\data".
                                if (cHelperFiles.IsArchive(Path.GetExtension(SB.FullPath)))
                                {
                                    var menuPreviewArchive = scm.Items.Add(Properties.Resources.Menu_ArchiveExtractHere) as System.Windows.Forms.ToolStripMenuItem;
                                    scm.Items.Add(menuPreviewArchive);
                                    menuPreviewArchive.Click += (o, args) => { flb.ExtractArchive(SB.FullPath, flb.pPath.path); };
                                    var menuPreviewArchiveToFolder = scm.Items.Add(string.Format(Properties.Resources.Menu_ArchiveExtractToFolder, Path.GetFileNameWithoutExtension(SB.FullPath))) as System.Windows.Forms.ToolStripMenuItem;
                                    scm.Items.Add(menuPreviewArchiveToFolder);
                                    menuPreviewArchiveToFolder.Click += (o, args) => { flb.ExtractArchive(SB.FullPath, Path.Combine(flb.pPath.path, Path.GetFileNameWithoutExtension(SB.FullPath))); };
                                }
                            }
                        }
                        else if (objAdorn is FilesListBox)
                        {
                            if (cHelperFiles.DirectoryExists(files[0]))
                            {
                                System.Windows.Forms.ToolStripMenuItem cmNew = new System.Windows.Forms.ToolStripMenuItem();
                                cmNew.Text = Properties.Resources.Menu_New;

                                var menuPANewFile = scm.Items.Add(Properties.Resources.Menu_NewFile) as System.Windows.Forms.ToolStripMenuItem;
                                menuPANewFile.Click += (o, args) => { flb.CallCommand("newfile", files); };

                                var menuPANewFolder = scm.Items.Add(Properties.Resources.Menu_NewFolder) as System.Windows.Forms.ToolStripMenuItem;
                                menuPANewFolder.Click += (o, args) => { flb.CallCommand("newfolder", files); };

                                var menuPANewNote = scm.Items.Add(Properties.Resources.Menu_NewNote) as System.Windows.Forms.ToolStripMenuItem;
                                menuPANewNote.Click += (o, args) => { flb.CallCommand("newnote", files); };
                                cmNew.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { menuPANewFile, menuPANewFolder, menuPANewNote });
                                scm.Items.Add(cmNew);
                            }
                        }

                        else if (objAdorn is ListBoxItem)
                        {
                            object objWidget = (objAdorn as ListBoxItem).Content;
                            var driveData = objWidget as DriveData;
                            if (driveData != null
                              && driveData.DI.DriveType.Equals(System.IO.DriveType.Fixed)
                              && driveData.DriveLetter != "C:"
                              && cHelperFiles.DirectoryExists(driveData.DrivePath))
                            {
                                if (driveData.IsMonitored())
                                {
                                    // stop monitoring drive
                                    var menuPAStopMonitoringDrive = scm.Items.Add(Properties.Resources.Menu_StopMonitoringDrive) as System.Windows.Forms.ToolStripMenuItem;
                                    scm.Items.Add(menuPAStopMonitoringDrive);
                                    menuPAStopMonitoringDrive.Click += (o, args) =>
                                    {
                                        driveData.StopAllWatchers();
                                        MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_MonitoringDriveStopped, driveData.DriveLetter);
                                    };
                                }
                                else
                                {
                                    // start monitoring drive
                                    var mi = scm.Items.Add(Properties.Resources.Menu_StartMonitoringDrive) as System.Windows.Forms.ToolStripMenuItem;
                                    scm.Items.Add(mi);
                                    mi.Click += (o, args) =>
                                    {
                                        driveData.StartWatching();
                                    };
                                }
                            }
                        }
                    }
                    else
                    {
                        // Several targets: when every item shares the first item's parent,
                        // SB.Folder is that parent and only the file names are passed. Otherwise
                        // the full paths are passed. Example: "D:\a\x.txt" and "D:\b\y.txt" make
                        // sameFolder false, keep SB.Folder at "D:\a" and add both full paths. Any
                        // exception here, including the one thrown for an empty parent, falls back
                        // to "c:\" and full paths.
                        string dirName;
                        bool sameFolder = true;
                        try
                        {
                            dirName = Path.GetDirectoryName(files[0]);

                            // A drive root such as "E:\" has no parent, so GetDirectoryName yields
                            // null and the throw sends it to the fallback below.
                            if (string.IsNullOrWhiteSpace(dirName))
                            {
                                throw new Exception("Context menu error; parent of " + files[0] + " is null");
                            }

                            SB.Folder = dirName;

                            foreach (string file in files)
                            {
                                var parent = Path.GetDirectoryName(file);
                                // The loop does not stop at the first mismatch; one differing
                                // parent is enough to switch to full paths.
                                if (!parent.Equals(dirName)) { sameFolder = false; }
                            }
                        }
                        catch (Exception ex)
                        {
                            sameFolder = false;
                            Log.Error("Context Menu", ex);
                            SB.Folder = "c:\\";
                        }

                        if (sameFolder)
                        {
                            foreach (string file in files) SB.MultiObjects.Add(Path.GetFileName(file));                      
                        }
                        else
                        {
                            string[] fc = new string[files.Count];
                            files.CopyTo(fc, 0);                           
                            SB.MultiObjects.AddRange(fc);
                        }

                        // Tag is the only custom item for multiple targets and is added whatever
                        // the targets are.
                        var menuPATag = scm.Items.Add(Properties.Resources.Menu_Tag) as System.Windows.Forms.ToolStripMenuItem;
                        scm.Items.Add(menuPATag);
                        menuPATag.Click += (o, args) => { flb.CallCommand("tag", files); };
                    }

                    // A "-" text makes the strip create a separator, dividing the custom items
                    // from what the shell adds.
                    scm.Items.Add("-");

                    // Runs before the shell executes a verb. Setting ExecuteShellCommand to false
                    // stops the shell's own action. Paste is always taken over: one target goes
                    // through ShellContextMenuPasteRun, several get an error. Delete is cancelled
                    // when the target is the panel's own folder. For file or search panels, the
                    // shell delete is replaced by graying the items and queuing a recycle job.
                    // Eject stops drive watchers and then lets the shell eject.
                    SB.BeforeShellCommand += (o, args) =>
                    {
                        switch (args.Verb)
                        {
                            case @"paste":
                                
                                if (files.Count > 1)
                                {
                                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_PastingIntoMultipleFolders, "");
                                }
                                else
                                {
                                    ShellContextMenuPasteRun((string)files[0]);
                                }
                                args.ExecuteShellCommand = false;
                                break;
                            case @"delete":
                                // The target equals the panel path only when the menu was opened
                                // on the panel background, so this stops the shell from deleting
                                // the folder being shown.
                                if (objAdorn is FilesListBox && files[0] == (objAdorn as FilesListBox).pPath?.path)
                                {
                                    MyEventAggregator.LogMessage2(Properties.Resources.MSG_E_CannotDeletePanel, "");
                                    args.ExecuteShellCommand = false;
                                    break;
                                }

                                // For other panel kinds, or with no FilesListBox, the shell's own
                                // delete runs unchanged.
                                if (flb != null && (flb.PanelContains == PanelContentTypes.FilesAndFolders ||flb.PanelContains == PanelContentTypes.SearchResults))
                                {
                                    args.ExecuteShellCommand = false;
                                    flb.MakeItemsGrayForDeletion(files);
                                    FileOperationsHelper.AddFiles(files, null, FileOperations.Recycle, flb);
                                }
                                break;
                            case @"eject":
                                // Watchers are stopped before the shell ejects so they no longer
                                // hold the drive; the verb itself is left to run.
                                DrivesManager.Instance.StopWatchersOn(files[0]);
                                break;
                        }
                    };
                    // Counted before showing, so a menu that fails inside ShowContextMenu is still
                    // counted.
                    contextMenuTimesOpen++;
                    SB.ShowContextMenu(P, scm);

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown to the user, then the method carries on to remove
                // the flash, so the highlight does not stay on screen.
                Log.Error(ex, "Shell Context menu Error");
                MyEventAggregator.LogException("Error invoking context menu for this item: " + ex.Message);
            }

                // Runs after the try whatever happened there; removal errors are only logged.
                if (objAdorn != null)
            {
                try
                {
                    tw?.AdornByFlashRemove();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error getting reference to window from shell context menu class" + objAdorn.ToString());
                }
            }
        }


        /// <summary>
        /// Builds a WPF menu from the shell IContextMenu for the items via MultiFileContextMenu,
        /// adds and adjusts the app's own entries, places it near the mouse and shows it. The first
        /// path is written to a debug temp file before the shell is touched. The file is removed on
        /// the success path, on the no-menu path and in every catch. Each exception type gets its
        /// own user message, setting change or telemetry, and nothing is rethrown.
        /// </summary>
        public static void OpenShellContextMenu1(StringCollection files, System.Drawing.Point P, FilesListBoxBase flbb, object objAdorn = null)
        {
            if (files?.Count > 0)
            {
                ShellContextMenuDebugger.WriteFile(files[0]);
            }
            // This test dereferences files, so a null collection throws here even though the ?.
            // above tolerated it.
            if (files.Count == 0)
            {
                return;
            }

            OCWinBase tw = null;
            if (objAdorn != null)
            {
                UIElement element = (UIElement)objAdorn;
                if (element != null)
                {
                    tw = Window.GetWindow(element) as OCWinBase;
                    // With the overlay setting on, a dialog-style overlay covers the window while
                    // the menu is open and Scm_Closed removes it; with it off, only the flash
                    // removal at the end runs.
                    if (Properties.Settings.Default.ShowOverlayOnShellContextMenu)
                    {
                        tw?.AdornDialog();
                    }
                }
            }
            else if (flbb != null)
            {
                tw = Window.GetWindow(flbb) as OCWinBase;
            }

            string path0 = string.Empty;
            try
            {
                contextMenuTimesOpen++;
                var iid_IContextMenu = new Guid("{000214e4-0000-0000-c000-000000000046}");
                IntPtr windowPointer = IntPtr.Zero;
                // The main window's native handle is given to the shell as the owner of the menu
                // and any windows its handlers open.
                windowPointer = new WindowInteropHelper(WindowManager.Instance).Handle;
                Vanara.PInvoke.Shell32.IContextMenu icm = null;

                try
                {
                    // Any exception from building the shell menu is swallowed, leaving icm null so
                    // the not-found or no-menu path below runs.
                    icm = MultiFileContextMenu.GetContextMenuForFiles(files, windowPointer);
                }
                catch { }

                if (icm != null)
                {
                    string[] filesArray = new string[files.Count];
                    files.CopyTo(filesArray, 0);

                    if (filesArray == null)
                    {
                        Telemetry.TrackException(new Exception("Arr in Contextmenu was null"));
                    }

                    // Turns the shell menu into a WPF menu; "c:\" is passed as the base folder
                    // here, where OpenShellContextMenuJAM passes SB.Folder.
                    var scm = Helpers.ShellContextMenu.GetContextMenuFromSB(icm, filesArray, "c:\\");
                    if (scm == null)
                    {
                        System.Windows.MessageBox.Show("Error opening context menu for this item. Please send email to support@filemanager.example with information on what might be special with clicked item so this could be fixed in the next days");
                    }

                    #region Custom context menu items
                    // Order matters: extra items are added, then existing shell entries are given
                    // the app's own behaviour, then the second set of items is added, so the
                    // replacement step does not touch the items added after it.
                    ShellContextMenuHelpers.AddAdditionalMenuItems(scm, flbb, files, objAdorn, tw);
                    ShellContextMenuHelpers.ReplaceMenuItemsFunctionality(scm, flbb, files, objAdorn, tw);
                    ShellContextMenuHelpers.AddAdditionalMenuItems2(scm, flbb, files, objAdorn, tw);

                    // Path list entries are locations rather than files in a panel, so delete, cut
                    // and copy are taken out of their menu.
                    if (flbb is PathListBox)
                    {
                        ShellContextMenuHelpers.RemoveCommandByVerb(scm,"delete");
                        ShellContextMenuHelpers.RemoveCommandByVerb(scm,"cut");
                        ShellContextMenuHelpers.RemoveCommandByVerb(scm,"copy");
                    }

                    #endregion

                    bool placed = false;

                    // The window may supply an element under the mouse as anchor; otherwise the
                    // menu is anchored to the window itself and opened at the mouse position.
                    if (tw != null)
                    {
                        FrameworkElement parent = tw.GetPopupAnchorOnMousePosition();
                        if (parent != null)
                        {
                            placed = true;
                            scm.PlacementTarget = parent;
                        }
                    }

                    if (!placed)
                    {
                        scm.PlacementTarget = tw;
                        scm.Placement = PlacementMode.Mouse;
                    }

                    // The Closed handler is hooked only when the overlay was shown, since its one
                    // job is to remove that overlay.
                    if (Properties.Settings.Default.ShowOverlayOnShellContextMenu)
                    {
                        scm.Closed += Scm_Closed;
                    }

                    scm.ShowMenu(false);
                    ShellContextMenuDebugger.RemoveTempFile();
                }
                else
                {
                    // No shell menu: a missing item becomes FileNotFoundException, handled by the
                    // catch below with the items-unavailable message, while an existing item only
                    // gets a no-menu notice.
                    if (!cHelperFiles.FileOrFolderExists(files[0]))
                    {
                        throw new FileNotFoundException();
                    }
                    else
                    {
                        ShellContextMenuDebugger.RemoveTempFile();
                        MyEventAggregator.LogError2("No context menu available for this item.", "");
                    }
                }
            }
            catch (ObjectDisposedException e)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                Telemetry.TrackException(e);
            }
            catch (FileNotFoundException ex)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_ItemsUnavailable, "");
                Log.Error(ex, "Shell Context menu Error");
            }
            catch (DirectoryNotFoundException ex)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_ItemsUnavailable, "");
                Log.Error(ex, "Shell Context menu Error");
            }
            catch (DivideByZeroException ex)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                Log.Error(ex, "Shell Context menu Error");

                if (Properties.Settings.Default.UseHardwareRendering)
                {
                    SimpleMessageBox mess = new SimpleMessageBox("Something is preventing Melratra from opening this context menu. <br/>If you have any Windows styling software, window manager, or gaming software that injects custom buttons, effects or fps counters into other programs, you will need to disable those or exclude OC from their settings for proper operation. For now OC will close to switch to software rendering. Start it again manually.", MessageBoxButton.OK, null);
                    Properties.Settings.Default.UseHardwareRendering = false;
                    Properties.Settings.Default.Save();
                    mess.ShowDialog();
                    WindowManager.Instance.TryClose();
                }
                else
                {
                    SimpleMessageBox mess = new SimpleMessageBox("Possibly one of the Windows shell extensions causes context menu to fail opening. <br/>For now OC will switch to software rendering in case some styling or gaming software is trying on inject its own elements into Melratra window.  Do you want to open forum page to help fixing this issue?", MessageBoxButton.YesNo, null);
                    bool? result = mess.ShowDialog();
                    if (result == true)
                    {
                        try
                        {
                            // When the page cannot be opened, an error with the same hint is
                            // logged instead.
                            System.Diagnostics.Process.Start("https://forum.example/context-menu");
                        }
                        catch
                        {
                            MyEventAggregator.LogError2("Bad Windows Context Menu extension prevents opening menu. See https://support.example/menufix", "");
                        }
                    }
                }
            }
            catch (ArithmeticException ex)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                Log.Error(ex, "Shell Context menu Error");
                cHelper.ShowMessageIfHardwareRenderingAndClose(ex);

                SimpleMessageBox mess = new SimpleMessageBox("One of the Windows shell extensions causes context menu to fail opening. <br/>Do you want to open forum page to help fixing this issue?", MessageBoxButton.YesNo, null);
                bool? result = mess.ShowDialog();
                if (result == true)
                {
                    try
                    {
                        System.Diagnostics.Process.Start("https://forum.example/context-menu");
                    }
                    catch
                    {
                        MyEventAggregator.LogError2("Bad Windows Context Menu extension prevents opening menu. Please contact support@filemanager.example","");
                    }
                }

                Telemetry.TrackException(ex);
                Telemetry.TrackException(new Exception("UseLayoutRounding is: " + Properties.Settings.Default.UseLayoutRounding.ToString()));
            }
            catch (System.NullReferenceException)
            {
                ShellContextMenuDebugger.RemoveTempFile();

                SimpleMessageBox mess = new SimpleMessageBox("Error opening context menu. If this keeps happening for all file types please contact to support@filemanager.example for instruction on how to find system context menu extension that is causing this error.", MessageBoxButton.OK, null);
                mess.ShowDialog();
            }
            catch (System.Runtime.InteropServices.SEHException ex)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                MyEventAggregator.LogException("External error - possibly caused by faulty Context Menu extension");
                if (!_shownOpenPage)
                {
                    _shownOpenPage = true;
                    SimpleMessageBox mess = new SimpleMessageBox("Possibly one of the external Context Menu extensions causes this context menu to fail opening. <br/>Do you want to open forum page with instructions to fix this issue?", MessageBoxButton.YesNo, null);
                    bool? result = mess.ShowDialog();
                    if (result == true)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("https://forum.example/context-menu");
                        }
                        catch
                        {
                            MyEventAggregator.LogError2("See https://support.example/menufix", "");
                        }
                    }

                    cHelper.GetLastCrashingError(Properties.Settings.Default.LastSessionStartDateTime, false);
                }
                Log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                // A "[|]" in the message gets a specific message about the pipe character in
                // names; any other text is shown with the exception message.
                if (ex.Message.Contains("[|]"))
                {
                    MyEventAggregator.LogException("Windows doesn't support files with \"|\" in names");
                }
                else
                {
                    MyEventAggregator.LogException("Error invoking context menu. " + ex.Message);
                }

                if (ex.Message.Contains("Illegal characters: ") && !string.IsNullOrEmpty(path0))
                {
                    Telemetry.TrackException(new Exception("Illegal name = " + path0));
                }
                // Illegal-character errors are kept out of telemetry; every other unexpected
                // exception is tracked.
                if (!ex.Message.Contains("Illegal characters: "))
                {
                    Telemetry.TrackException(ex);
                }
            }

            // When the overlay setting is on, Scm_Closed does the cleanup instead, so only the off
            // case is handled here.
            if (objAdorn != null && !Properties.Settings.Default.ShowOverlayOnShellContextMenu)
            {
                try
                {
                    tw?.AdornByFlashRemove();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error getting reference to window from shell context menu class" + objAdorn.ToString());
                }
            }


        }

        /// <summary>
        /// Detaches itself first, so it runs once per menu even though a new handler is attached
        /// every time a menu opens. It then removes the overlay from the window hosting the menu;
        /// tw?. makes this a no-op when no OCWinBase is found.
        /// </summary>
        private static void Scm_Closed(object sender, RoutedEventArgs e)
        {
            ((System.Windows.Controls.ContextMenu)sender).Closed -= Scm_Closed;
            OCWinBase tw = Window.GetWindow((DependencyObject)sender) as OCWinBase;
            tw?.AdornDialogRemove();
        }

        /// <summary>
        /// Same WPF menu, custom items, placement and error handling as OpenShellContextMenu1, but
        /// the IContextMenu comes from a ShellBrowser set up with the items. A parent that cannot
        /// be resolved falls back to the Desktop folder. The parent lookup retries with the 8.3
        /// short path on ArgumentException. An existing item with no menu shows nothing, and every
        /// unexpected exception, illegal names included, goes to telemetry.
        /// </summary>
        public static void OpenShellContextMenuJAM(StringCollection files, System.Drawing.Point P, FilesListBoxBase flbb, object objAdorn = null)
        {
            if (files?.Count > 0)
            {
                ShellContextMenuDebugger.WriteFile(files[0]);
            }
            if (files.Count == 0)
            {
                return;
            }

            OCWinBase tw = null;
            if (objAdorn != null)
            {
                UIElement element = (UIElement)objAdorn;
                if (element != null)
                {
                    tw = Window.GetWindow(element) as OCWinBase;
                    if (Properties.Settings.Default.ShowOverlayOnShellContextMenu)
                    {
                        tw?.AdornDialog();
                    }
                }
            }
            else if (flbb != null)
            {
                tw = Window.GetWindow(flbb) as OCWinBase;
            }

            string path0 = string.Empty;
            try
            {
                using (ShellBrowser SB = new ShellBrowser())
                {
                    bool sameFolder = true;
                    string dirName;
                    #region Set folder and multiobjects

                    try
                    {
                        #region Parent folder for the items
                        try
                        {
                            // GetDirectoryName throws ArgumentException for characters it rejects,
                            // so the lookup is retried on the 8.3 short form of the same path.
                            dirName = Path.GetDirectoryName(files[0]);
                        }
                        catch (System.ArgumentException)
                        {
                            dirName = Path.GetDirectoryName(cHelper.GetShort83Path(files[0]));
                        }
                        #endregion

                        // An empty or root parent, as for "E:\", makes the Desktop the folder;
                        // DoNotVerify returns its path without checking that it exists.
                        if (string.IsNullOrWhiteSpace(dirName))
                        {
                            var tempCurrentDir = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop, System.Environment.SpecialFolderOption.DoNotVerify);

                            dirName = tempCurrentDir;
                            SB.Folder = dirName;
                        }
                        else
                        {
                            SB.Folder = dirName;
                            // The same-folder test runs only for several items and stops at the
                            // first mismatch.
                            if (files.Count > 1)
                            {
                                foreach (string file in files)
                                {
                                    var parent = Path.GetDirectoryName(file);
                                    if (!parent.Equals(dirName)) { sameFolder = false; break; }
                                }
                            }
                        }
                    }
                    catch (System.IO.DirectoryNotFoundException ex)
                    {
                        var tempCurrentDir = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop, System.Environment.SpecialFolderOption.DoNotVerify);
                        SB.Folder = tempCurrentDir;
                        Log.Error(ex.Message);
                    }
                    catch (Exception ex)
                    {
                        Telemetry.TrackException(ex);
                        sameFolder = false;
                        Log.Error("Context Menu " + ex);
                        Log.Information("Item: " + files[0]);
                        Log.Information("Context Menu: " + ex.Message);
                        var tempCurrentDir = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop, System.Environment.SpecialFolderOption.DoNotVerify);
                        SB.Folder = tempCurrentDir;
                    }

                    if (files.Count == 1)
                    {
                        bool file = cHelperFiles.IsFile(files[0]);

                        // As in version 0, the Recycle Bin marker binds the special folder instead
                        // of a path.
                        if (files[0].Equals("%RecycleBin%")) SB.SpecialObject = ShellFolder.RecycleBin;
                        else SB.FullPath = files[0];
                    }
                    else
                    {
                        if (sameFolder)
                        {
                            // path0 ends up holding the item being added if Path.GetFileName
                            // throws, which the final catch reports for illegal-character errors.
                            foreach (string file in files) { path0 = file; SB.MultiObjects.Add(Path.GetFileName(file)); }
                        }
                        else
                        {
                            // Mixed parents: all full paths with the Desktop as folder. Example:
                            // "D:\a\x.txt" and "E:\y.txt" give SB.Folder = Desktop and both paths
                            // unchanged.
                            string[] fc = new string[files.Count];
                            files.CopyTo(fc, 0);
                            SB.MultiObjects.AddRange(fc);
                            var tempCurrentDir = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop, System.Environment.SpecialFolderOption.DoNotVerify);
                            SB.Folder = tempCurrentDir;
                        }
                    }
                    #endregion

                    contextMenuTimesOpen++;

                    #region Jam shell context menu
                    var iid_IContextMenu = new Guid("{000214e4-0000-0000-c000-000000000046}");

                    // The shell menu is asked for through the ShellBrowser, so it reflects the
                    // Folder, FullPath or MultiObjects set above.
                    Vanara.PInvoke.Shell32.IContextMenu icm = (Vanara.PInvoke.Shell32.IContextMenu)SB.GetUIObject(iid_IContextMenu);
                    if (icm != null)
                    {

                        string[] filesArray = new string[files.Count];
                        files.CopyTo(filesArray, 0);

                        if (filesArray == null)
                        {
                            Telemetry.TrackException(new Exception("Arr in Contextmenu was null"));
                        }

                        if (SB.Folder == null)
                        {
                            Telemetry.TrackException(new Exception("SB.Folder in Contextmenu was null"));
                        }
                        // SB.Folder is passed as the base folder, matching the folder the items
                        // were bound against.
                        var scm = Helpers.ShellContextMenu.GetContextMenuFromSB(icm, filesArray, SB.Folder);
                        if (scm == null)
                        {
                            System.Windows.MessageBox.Show("Error opening context menu for this item. Please send email to support@filemanager.example with information on what might be special with clicked item so this could be fixed in the next days");
                            Telemetry.TrackException(new Exception("Shell Context menu was null for " + SB.Folder));
                        }

                        #region Custom context menu items
                        ShellContextMenuHelpers.AddAdditionalMenuItems(scm, flbb, files, objAdorn, tw);
                        ShellContextMenuHelpers.ReplaceMenuItemsFunctionality(scm, flbb, files, objAdorn, tw);
                        ShellContextMenuHelpers.AddAdditionalMenuItems2(scm, flbb, files, objAdorn, tw);

                        if (flbb is PathListBox)
                        {
                            ShellContextMenuHelpers.RemoveCommandByVerb(scm, "delete");
                            ShellContextMenuHelpers.RemoveCommandByVerb(scm, "cut");
                            ShellContextMenuHelpers.RemoveCommandByVerb(scm, "copy");
                        }
                        #endregion


                        bool placed = false;

                        if (tw != null)
                        {
                            FrameworkElement parent = tw.GetPopupAnchorOnMousePosition();
                            if (parent != null)
                            {
                                placed = true;
                                scm.PlacementTarget = parent;
                            }
                        }
                        
                        if (!placed)
                        {
                            scm.PlacementTarget = tw;
                            scm.Placement = PlacementMode.Mouse;
                        }

                        if (Properties.Settings.Default.ShowOverlayOnShellContextMenu)
                        {
                            scm.Closed += Scm_Closed;
                        }

                        scm.ShowMenu(false);
                        ShellContextMenuDebugger.RemoveTempFile();
                    }
                    else
                    {
                        // No menu and no item on disk raise FileNotFoundException for the catch
                        // below; an existing item with no menu ends without any message.
                        if (!cHelperFiles.FileOrFolderExists(files[0]))
                        {
                            throw new FileNotFoundException();
                        }
                    }
                    #endregion


                }
            }
            catch (ObjectDisposedException e)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                Telemetry.TrackException(e);
            }
            catch (FileNotFoundException ex)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_ItemsUnavailable, "");
                Log.Error(ex, "Shell Context menu Error");
            }
            catch (DirectoryNotFoundException ex)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_ItemsUnavailable, "");
                Log.Error(ex, "Shell Context menu Error");
            }
            catch (DivideByZeroException ex)
            {
                // Same handling as in OpenShellContextMenu1: turn off hardware rendering and close
                // when it is on, otherwise offer the help page.
                ShellContextMenuDebugger.RemoveTempFile();
                Log.Error(ex, "Shell Context menu Error");

                if(Properties.Settings.Default.UseHardwareRendering)
                {
                    SimpleMessageBox mess = new SimpleMessageBox("Something is preventing Melratra from opening this context menu. <br/>If you have any Windows styling software, window manager, or gaming software that injects custom buttons, effects or fps counters into other programs, you will need to disable those or exclude OC from their settings for proper operation. For now OC will close to switch to software rendering. Start it again manually.", MessageBoxButton.OK, null);
                    Properties.Settings.Default.UseHardwareRendering = false;
                    Properties.Settings.Default.Save();
                    mess.ShowDialog();
                    WindowManager.Instance.TryClose();
                }
                else
                {
                    SimpleMessageBox mess = new SimpleMessageBox("Possibly one of the Windows shell extensions causes context menu to fail opening. <br/>For now OC will switch to software rendering in case some styling or gaming software is trying on inject its own elements into Melratra window.  Do you want to open forum page to help fixing this issue?", MessageBoxButton.YesNo, null);
                    bool? result = mess.ShowDialog();
                    if (result == true)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("https://forum.example/context-menu");
                        }
                        catch
                        {
                            MyEventAggregator.LogError2("Bad Windows Context Menu extension prevents opening menu. See https://support.example/menufix", "");
                        }
                    }
                }
            }
            catch (ArithmeticException ex)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                Log.Error(ex, "Shell Context menu Error");
                cHelper.ShowMessageIfHardwareRenderingAndClose(ex);

                SimpleMessageBox mess = new SimpleMessageBox("One of the Windows shell extensions causes context menu to fail opening. <br/>Do you want to open forum page to help fixing this issue?", MessageBoxButton.YesNo, null);
                bool? result = mess.ShowDialog();
                if (result == true)
                {
                    try
                    {
                        System.Diagnostics.Process.Start("https://forum.example/context-menu");
                    }
                    catch
                    {
                        MyEventAggregator.LogError2("Bad Windows Context Menu extension prevents opening menu. Please contact support@filemanager.example","");
                    }
                }
                
                Telemetry.TrackException(ex);
                Telemetry.TrackException(new Exception("UseLayoutRounding is: " + Properties.Settings.Default.UseLayoutRounding.ToString()));
            }
            catch (System.NullReferenceException)
            {
                ShellContextMenuDebugger.RemoveTempFile();

                SimpleMessageBox mess = new SimpleMessageBox("Error opening context menu. If this keeps happening for all file types please contact to support@filemanager.example for instruction on how to find system context menu extension that is causing this error.", MessageBoxButton.OK, null);
                mess.ShowDialog();
            }
            catch (System.Runtime.InteropServices.SEHException ex)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                MyEventAggregator.LogException("External error - possibly caused by faulty Context Menu extension");
                // One prompt per process, shared with OpenShellContextMenu1 through the static
                // flag.
                if (!_shownOpenPage)
                {                
                    _shownOpenPage = true;
                    SimpleMessageBox mess = new SimpleMessageBox("Possibly one of the external Context Menu extensions causes this context menu to fail opening. <br/>Do you want to open forum page with instructions to fix this issue?", MessageBoxButton.YesNo, null);
                    bool? result = mess.ShowDialog();
                    if (result == true)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("https://forum.example/context-menu");
                        }
                        catch
                        {
                            MyEventAggregator.LogError2("See https://support.example/menufix","");
                        }
                    }

                    cHelper.GetLastCrashingError(Properties.Settings.Default.LastSessionStartDateTime, false);
                }
                Log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                ShellContextMenuDebugger.RemoveTempFile();
                if (ex.Message.Contains("[|]"))
                {
                    MyEventAggregator.LogException("Windows doesn't support files with \"|\" in names");
                }
                else
                {
                    MyEventAggregator.LogException("Error invoking context menu for this item: " + ex.Message);
                }

                if (ex.Message.Contains("Illegal characters: ") && !string.IsNullOrEmpty(path0))
                {
                    Telemetry.TrackException(new Exception("Illegal name = " + path0));
                }

                // Unlike version 1, telemetry also receives illegal-character errors here, in
                // addition to the "Illegal name" entry above.
                Telemetry.TrackException(ex);
            }

            // Only the flash is removed here, and only with the overlay setting off; with it on,
            // the Closed handler removes the overlay.
            if (objAdorn != null)
            {
                try
                {
                    // With the overlay setting on, Scm_Closed removes the adorner when the menu
                    // closes.
                    if (!Properties.Settings.Default.ShowOverlayOnShellContextMenu) tw?.AdornByFlashRemove();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error getting reference to window from shell context menu class" + objAdorn.ToString());
                }
            }
        }

        /// <summary>
        /// Runs the drive item's default shell verb. The path is reduced to its root first, for
        /// example "E:\work\a.txt" to "E:\", so the verb applies to the drive and not the file.
        /// </summary>
        public static void BitlockerPrompt(string drive)
        {

            string shortDrive = Path.GetPathRoot(drive);


            using (ShellBrowser SB = new ShellBrowser(shortDrive))
            {
                SB.InvokeContextMenuCommand("default");
            }
        }


        /// <summary>
        /// Opens a menu for whatever a right-click hit, found by walking up from originalSource.
        /// Inside a FilesListBox, the panel works out the targets and adorned object. Inside a
        /// PathListBox the item content decides: PathData goes to that list's own method, DriveData
        /// to its drive path and ComputerData to its network path. A source that is not a
        /// DependencyObject throws on the cast.
        /// </summary>
        public static void Static_OpenContextMenu(object originalSource)
        {
            StringCollection scr = new StringCollection();
            object obj = new object();

            FilesListBox flb = cHelper.FindAncestor<FilesListBox>((DependencyObject)originalSource);
            if (flb != null)
            {
                // Both values are passed by ref, so the panel replaces the empty collection and
                // placeholder object with the actual targets and the element to adorn.
                flb.GetRightClickItems(originalSource, ref scr, ref obj);
                OpenShellContextMenu(scr, System.Windows.Forms.Control.MousePosition, flb, obj);
            }
            else
            {
                PathListBox plb = cHelper.FindAncestor<PathListBox>((DependencyObject)originalSource);
                if (plb != null)
                {
                    ListBoxItem clickedLBI = ItemsControl.ContainerFromElement(plb, originalSource as DependencyObject) as ListBoxItem;

                    if (clickedLBI != null)
                    {
                        PathData pd = clickedLBI.Content as PathData;
                        if (pd != null)
                        {
                            plb.OpenShellContextMenu(pd, System.Windows.Forms.Control.MousePosition, clickedLBI);
                        }
                        else
                        {
                            DriveData dd = clickedLBI.Content as DriveData;
                            if (dd != null)
                            {
                                // No panel is passed, so OpenShellContextMenu1 finds the window
                                // through clickedLBI instead.
                                OpenShellContextMenu(new StringCollection() { dd.DrivePath }, System.Windows.Forms.Control.MousePosition, null, clickedLBI);
                            }
                            else
                            {
                                ComputerData cd = clickedLBI.Content as ComputerData;
                                if (cd != null) { OpenShellContextMenu(new StringCollection() { cd.NetworkPath }, System.Windows.Forms.Control.MousePosition, null, clickedLBI); }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Starts a separate powershell.exe that resolves the item with Get-Item. It then opens the
        /// item's folder through the Shell.Application COM object and invokes the properties verb
        /// on the parsed item. Single quotes in the path are escaped for the single-quoted literal,
        /// so "it's.txt" becomes "it''s.txt". The process is started without waiting for it.
        /// </summary>
        public static void ShellContextMenuRunProperties(string filePath)
        {
            string command = "$item = (Get-Item '" + System.Management.Automation.Language.CodeGeneration.EscapeSingleQuotedStringContent(filePath) + "');$folder = (New-Object -ComObject Shell.Application).Namespace($item.DirectoryName);$file = $folder.ParseName($item.Name);$file.InvokeVerb('properties');";

            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "powershell.exe";
            // powershell.exe runs arguments it does not recognize as parameters as command text,
            // so the script block is executed as written.
            startInfo.Arguments = "Invoke-Command -ScriptBlock {" + command + "}";
            startInfo.WorkingDirectory = Path.GetDirectoryName(filePath);
            process.StartInfo = startInfo;
            process.Start();
        }


        /// <summary>
        /// Opens the Properties dialog through ShellExecuteEx. cbSize must be filled with the
        /// structure's size before the call. SEE_MASK_INVOKEIDLIST is the flag under which
        /// ShellExecuteEx accepts the properties verb.
        /// </summary>
        static void ShowProperties(string filepath)
        {
            Vanara.PInvoke.Shell32.SHELLEXECUTEINFO info = new Vanara.PInvoke.Shell32.SHELLEXECUTEINFO();
            info.cbSize = Marshal.SizeOf(info);
            info.lpVerb = @"properties";
            info.lpFile = filepath;
            info.nShellExecuteShow = Vanara.PInvoke.ShowWindowCommand.SW_SHOW;
            info.fMask = Vanara.PInvoke.Shell32.ShellExecuteMaskFlags.SEE_MASK_INVOKEIDLIST;
            Vanara.PInvoke.Shell32.ShellExecuteEx(ref info);
        }

        /// <summary>
        /// Runs the same properties script as ShellContextMenuRunProperties inside an in-process
        /// PowerShell instance. Invoke blocks until the script ends. A missing item makes Get-Item
        /// write a non-terminating error, which Invoke does not throw, so the catch only sees
        /// failures that stop the pipeline. Those are written to the console.
        /// </summary>
        public static void OpenFileProperties(string filePath)
        {
            using (PowerShell powerShell = PowerShell.Create())
            {
                string command = "$item = (Get-Item '" + System.Management.Automation.Language.CodeGeneration.EscapeSingleQuotedStringContent(filePath) + "');$folder = (New-Object -ComObject Shell.Application).Namespace($item.DirectoryName);$file = $folder.ParseName($item.Name);$file.InvokeVerb('properties');";
                // Add the script to be executed
                powerShell.AddScript(command);

                try
                {
                    // Execute the command
                    powerShell.Invoke();
                }
                catch (Exception ex)
                {
                    // Handle any errors
                    Console.WriteLine("Error occurred: " + ex.Message);
                }
            }
        }
         




    }
}
