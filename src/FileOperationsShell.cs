/*
 * Runs shell file operations (copy, move, recycle, permanent delete, rename, new folder) through a
 * FileOperation wrapper, so the platform's own progress, conflict and undo handling is used. Most
 * entry points get the last used window handle, start a foreground STA thread that creates a
 * dispatcher, queue one work item, run the message pump, and shut the pump down in a finally block
 * once the work item ends. After a successful move or delete, AddFilesShell updates tags,
 * favourites and thumbnails for the affected paths. On failure it maps exception types and HResult
 * values to user messages. A shared counter in MainSettings is raised around PerformOperations and
 * lowered on success or in the catch block. Temp folder and file removal try a direct delete first
 * and fall back to a silent shell delete.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Alphaleonis.Win32.Filesystem;
using MsdnMag;
using Melratra.Helpers;
using Vanara.Extensions;
using Path = Alphaleonis.Win32.Filesystem.Path;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using Directory = Alphaleonis.Win32.Filesystem.Directory;

namespace Melratra
{
    internal class FileOperationsShell
    {
        /// <summary>
        /// Wraps a raw window handle in the WinForms IWin32Window interface for APIs that take an
        /// owner window; it only stores the handle.
        /// </summary>
        public class HwndWrapperWin32 : System.Windows.Forms.IWin32Window
        {
            public HwndWrapperWin32(System.IntPtr handle)
            {
                Handle = handle;
            }

            public System.IntPtr Handle { get; }
        }

        /// <summary>
        /// Copies or moves one item, where newfile is the full target path. It is split into folder
        /// and file name, so the item can arrive under a new name. The method returns at once: the
        /// work happens on the "CopyOrMoveShell" thread, and errors are only logged, never
        /// returned.
        /// </summary>
        public static void CopyOrMoveFile(string oldfile, string newfile, bool isMove)
        {
            bool desktopMode = false;

            // Read on the calling thread before the worker starts, so the shell dialogs are owned
            // by the window in use when the call was made.
            var hwnd = WindowManager.Instance.GetLastUsedWindowHandle();

            // The shell operation runs on an STA thread with a running message pump. IsBackground
            // is false, so process exit waits for the operation to finish.
            var t = new System.Threading.Thread(() =>
            {
                var disp = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                // Queued before Dispatcher.Run, so it is the first item the pump executes once
                // started.
                disp.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var destinationfoldername = Path.GetDirectoryName(newfile);
                        var destinationfilename = Path.GetFileName(newfile);

                        using (var desktop = new MsdnMag.FileOperation(null, hwnd))
                        {
                            desktop.SetOperationFlags(
                                FileOperationFlags.FOF_ALLOWUNDO | FileOperationFlags.FOFX_NOMINIMIZEBOX |
                                FileOperationFlags.FOFX_ADDUNDORECORD);

                            if (isMove)
                                desktop.MoveItem(oldfile, destinationfoldername, destinationfilename);
                            else
                                desktop.CopyItem(oldfile, destinationfoldername, destinationfilename);
                            desktop.PerformOperations();
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception whose message contains this code is treated as a user
                        // cancel and logged as information rather than as an error.
                        if (ex.Message.Contains("0x80270000"))
                        {
                            MyEventAggregator.LogMessage2(Melratra.Properties.Resources.MSG_I_ShellFileOperationUserCancelled);
                        }
                        else
                        {
                            MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_ShellFileOperationFailed, ex.TrimException());
                        }
                    }
                    finally
                    {
                        // Shutdown at Background priority lets queued work finish first; then
                        // Dispatcher.Run returns and the thread ends.
                        disp.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Background);
                    }                    
                }));
                System.Windows.Threading.Dispatcher.Run();
            })
            {
                Name = "CopyOrMoveShell", IsBackground = false
            };
            // The apartment state has to be set before Start; after the thread has started it can
            // no longer be changed to STA.
            t.SetApartmentState(System.Threading.ApartmentState.STA);
            t.Start();
        }

        /// <summary>
        /// Queues every path in sc for one shell operation and returns before it finishes.
        /// destination is read only for Copy and Move, and callers pass null for deletes. When FLB
        /// is given, its items are un-grayed on failure. force true suppresses the detailed
        /// "Starting operation" log line.
        /// </summary>
        internal static void AddFilesShell(StringCollection sc, string destination, FileOperations operation, FilesListBox FLB = null, bool force = false)
        {
            var silent = false;
            // DeletePermSilent is also handled as a delete below; silent only chooses the quieter
            // flag set.
            if (operation == FileOperations.DeletePermSilent)
            {
                silent = true;
            }

            // Transform the legacy "Recycle Bin" virtual path into a the plain "Recycle" action,
            // so that downstream code doesn't need to handle a special place:
            if (!string.IsNullOrEmpty(destination) && destination.Equals("%RecycleBin%"))
            {
                // The match is exact and case-sensitive. For example, Copy with destination
                // "%RecycleBin%" becomes Recycle, so the items go to the Recycle Bin and
                // destination is no longer read.
                operation = FileOperations.Recycle;
            }

            //  Garbage collect before doing the file operation, so that no files from our
            //  file handling code are hanging around and preventing the file operation
            GC.Collect();

            // Taken on the caller's thread, before the worker thread exists.
            var hwnd = WindowManager.Instance.GetLastUsedWindowHandle();
            
            var t = new System.Threading.Thread(() =>
            {
                var disp = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                disp.BeginInvoke(new Action(() =>
                {
                    // Records that the counter increment before PerformOperations has happened and
                    // has not yet been undone, so the catch block decrements it once at most.
                    var transferCounted = false;
                    try
                    {
                        using (var desktop = new MsdnMag.FileOperation(null, hwnd))
                        {
                            // Skipped when force is set, which is how the silent temp-folder
                            // cleanup stays out of the detailed log.
                            if ((Properties.Settings.Default.LogDetailedMessages) && (!force))
                            {
                                Serilog.Log.Information(String.Format("Starting operation {0} on {1} files ", operation,sc.Count));
                            }

                            if (operation == FileOperations.Copy)
                            {
                                // The two branches differ only by FOFX_NOMINIMIZEBOX, which is
                                // added when the old-dialog setting is on; the Move branch below
                                // uses the same flags.
                                if (Properties.Settings.Default.UseOldFileOpDialogs) // for some reason showing the new skin together with previews causes occassional freeze
                                {
                                    desktop.SetOperationFlags(
                                        FileOperationFlags.FOF_ALLOWUNDO | FileOperationFlags.FOFX_NOMINIMIZEBOX |
                                        FileOperationFlags.FOFX_ADDUNDORECORD);
                                }
                                else
                                {
                                    desktop.SetOperationFlags(
                                        FileOperationFlags.FOF_ALLOWUNDO | FileOperationFlags.FOFX_ADDUNDORECORD);
                                }
                            }
                            else if (operation == FileOperations.Move)
                            {
                                if (Properties.Settings.Default.UseOldFileOpDialogs)
                                {
                                    desktop.SetOperationFlags(
                                        FileOperationFlags.FOF_ALLOWUNDO | FileOperationFlags.FOFX_NOMINIMIZEBOX |
                                        FileOperationFlags.FOFX_ADDUNDORECORD);
                                }
                                else
                                {
                                    desktop.SetOperationFlags(
                                        FileOperationFlags.FOF_ALLOWUNDO | FileOperationFlags.FOFX_ADDUNDORECORD);
                                }
                            }
                            else if (operation == FileOperations.Recycle || operation == FileOperations.DeletePerm || operation == FileOperations.DeletePermSilent)
                            {
                                // Builds the delete flags from raw values: one value set for
                                // Recycle and another for the permanent deletes, OR'ed with a
                                // four-value set when silent, or with a single other value
                                // otherwise. Copy and Move never reach this line.
                                var delFlags =(FileOperationFlags)((uint)( operation==FileOperations.Recycle ? (0x20000000 | 0x00080000) : 0x00004000) | (uint)(silent ? 0x00400000 | 0x00000400 | 0x00000010 | 0x00000004 : 0x200 ));
                                if (Properties.Settings.Default.UseOldFileOpDialogs)
                                {
                                    delFlags |= FileOperationFlags.FOFX_NOMINIMIZEBOX;
                                }

                                desktop.SetOperationFlags(delFlags);
                            }

                            var i = 0;
                            foreach (string str in sc)
                            {
                                i++;
                                // Copy and Move pass an empty new name, so each item keeps its own
                                // name in destination; UpdateTags and UpdateFavs rely on that.
                                if (operation == FileOperations.Copy)
                                {
                                    desktop.CopyItem(str, destination, string.Empty);
                                }
                                else if (operation == FileOperations.Move)
                                {
                                    desktop.MoveItem(str, destination, string.Empty);
                                }
                                else if (operation == FileOperations.Recycle || operation == FileOperations.DeletePerm || operation == FileOperations.DeletePermSilent)
                                {
                                    // Applies only when a single hidden path containing "Creating
                                    // temp files" is being recycled. It logs an error and returns
                                    // before any item is queued. The counter has not been raised
                                    // yet, and the finally block still shuts the pump down.
                                    if (sc.Count == 1 && str.Contains("Creating temp files") &&
                                        operation == FileOperations.Recycle)
                                    {
                                        var temp = new DirectoryInfo(str);
                                        if (temp.Attributes.HasFlag(FileAttributes.Hidden))
                                        {
                                            MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_PreventedDeletionOfTempFolder);
                                            return;
                                        }
                                    }

                                    // Whether this recycles or deletes permanently is decided only
                                    // by the flags set earlier; the queued call is the same in
                                    // both cases.
                                    desktop.DeleteItem(str);
                                }
                            }

                            // The shared counter covers only the PerformOperations call. The flag
                            // lets the catch block undo the increment if PerformOperations throws.
                            MainSettings.fileTransferInProgressCount++;
                            transferCounted = true;
                            desktop.PerformOperations();
                            MainSettings.fileTransferInProgressCount--;
                            transferCounted = false;

                            // The success message reports sc.Count, the number of requested items,
                            // not a count returned by the shell.
                            MyEventAggregator.LogMessage2(Melratra.Properties.Resources.MSG_I_ShellFileOperationCompleted, sc.Count.ToString());
                            Serilog.Log.Information(String.Format("Operation {0} on {1} files completed", operation, sc.Count));
                            // This bookkeeping runs only after PerformOperations returned without
                            // throwing. Copy leaves tags, favourites and thumbnails untouched.
                            if (operation == FileOperations.Move)
                            {
                                UpdateTags(sc, destination);
                                UpdateFavs(sc, destination);
                                DeleteThumbs(sc);
                            }
                            else if (operation == FileOperations.DeletePerm ||
                                     operation == FileOperations.DeletePermSilent ||
                                     operation == FileOperations.Recycle)
                            {
                                DeleteTags(sc);
                                DeleteThumbs(sc);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Filled only for a Win32Exception. Later it is read only in the not-found
                        // branch, for operations other than Copy and Move.
                        var message = string.Empty;
                        if (ex is System.ComponentModel.Win32Exception w32Ex)
                        {
                            message = $"Windows: {w32Ex.Message} ({w32Ex.NativeErrorCode})";
                            Telemetry.TrackException(w32Ex);
                            Serilog.Log.Error(message);
                        }
                        // The chain below is ordered and the first match wins, so the type checks
                        // come before the HResult checks. A Win32Exception is logged above and
                        // still goes through this chain.
                        if (ex is UnauthorizedAccessException)
                        {
                            MyEventAggregator.LogMessage2(Melratra.Properties.Resources.MSG_E_AccessDenied);
                        }
                        else if (ex is OutOfMemoryException)
                        {
                            MyEventAggregator.LogMessage2("Windows: Out of memory");
                        }
                        else if (ex.HResult == -2147023673 || ex.HResult == -2144927744 || ex.HResult == -2147024774)
                        {
                            if ((operation == FileOperations.Copy) || (operation == FileOperations.Move))
                            {
                                string destName;
                                if ((sc.Count > 0) && IsDestinationTooLong(destination,sc[0], out destName))
                                {
                                    MyEventAggregator.LogError2("Path too long for Explorer operation. Drag&Drop holding Alt and choose Copy/Move with Taskmaster");
                                }
                            }
                            Serilog.Log.Information(Melratra.Properties.Resources.MSG_I_ShellFileOperationUserCancelled);
                        }
                        else if (ex.HResult == -2147020503)
                        {
                            // From here on, most branches match one HResult and log a fixed text;
                            // the hex value quoted in a text comes from that text itself.
                            MyEventAggregator.LogError2("Operation failed. OneDrive files not synchronized properly (Error 0x80071129). Scandisk may be required");
                            
                        }
                        else if (ex.HResult == -2147221164 || ex.Message.Contains("0x80040154"))
                        {
                            // The check matches either the HResult or the code as text in the
                            // message, so an exception that carries the code only in its message
                            // text is also caught.
                            MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_ShellFileOperationFailedElevate);
                        }
                        else if (ex.HResult == -2147024894 || ex.Message.Contains("0x80070002"))
                        {
                            // For Copy or Move, this tells a missing destination folder apart from
                            // a missing source. An empty destination gets a dialog asking for a
                            // report. For deletes, the captured Win32 message is shown if there is
                            // one, otherwise a fixed text.
                            if ((operation == FileOperations.Copy) || (operation == FileOperations.Move))
                            {
                                if (!destination.DirectoryExists())
                                {
                                    if (string.IsNullOrEmpty(destination))
                                    {
                                        cHelper.ShowDialogOnMainThread("Destination path was empty. Please report how this happened and what was the intended destination.<br/>SUPPORT@filemanager.example");
                                    }
                                    else
                                    {
                                        MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_FolderDoesNotExist, destination);
                                    }
                                }
                                else
                                {
                                    MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_FileNotFound);
                                }
                            }
                            else
                            {
                                MyEventAggregator.LogError2(string.IsNullOrEmpty(message)
                                    ? "Windows reported an error 0x80070002 when OC asked it to perform requested operation"
                                    : message);
                            }

                        }
                        else if (ex.HResult == -2147024809)
                        {
                            MyEventAggregator.LogError2("Windows error 0x80070057");
                        }
                        else if (ex.HResult == -2147024873)
                        {
                            MyEventAggregator.LogError2("Data error. Recommended to run chkdsk /f on this disk");
                        }
                        else if (ex.HResult == -2147024413)
                        {
                            MyEventAggregator.LogError2("Device hardware error. Possibly cable issue or losing power");
                        }
                        else if (ex.HResult == -2147023901)
                        {
                            MyEventAggregator.LogError2("Operation aborted");
                        }
                        else if (ex.HResult == -2147024775)
                        {
                            MyEventAggregator.LogError2("Operation failed. Windows Explorer " + operation + " dialog reported error 0x80070079");
                        }
                        else if (ex.HResult == -2147023503)
                        {
                            MyEventAggregator.LogError2("The disk structure is unreadable");
                        }
                        else if (ex.HResult == -2147024463)
                        {
                            MyEventAggregator.LogError2("Disk error! Ensure it is receiving enough power and try replacing data cable");
                        }
                        else if (ex.HResult == -2147023779)
                        {
                            MyEventAggregator.LogError2("Operation failed! I/O device error (0x8007045d)");
                        }
                        else if (ex.HResult == -2146959339)
                        {
                            MyEventAggregator.LogError2("Operation failed! Unknown Windows error (0x80080015)");
                        }
                        else if (ex.HResult == -2147024629)
                        {
                            MyEventAggregator.LogError2("Operation failed! Windows: Invalid directory (0x8007010B)");
                        }
                        else if (ex.HResult == -2147418113)
                        {
                            MyEventAggregator.LogError2("Error! If you have programs 'Tabbles' or 'Confidential' it may cause this issue. Otherwise contact support");
                        }
                        else if (ex.ToString().Contains("SHCreateItemFromParsingName"))
                        {
                            MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_ShellFileOperationFailedPathTooLong);
                        }
                        else if (ex is FileNotFoundException)
                        {
                            MyEventAggregator.LogException(ex);
                        }
                        else if (ex.HResult.ToString().Contains("-2144927744"))
                        {
                            MyEventAggregator.LogException(ex);
                        }
                        else if (HelperRegistry.IsTabblesInstalled())
                        {
                            DispatcherHelper.RunOnMainThread(() =>
                            {

                                var MSG_FILEOPFAIL =
                                    "Operation failed!<br/>Programs <b>Tabbles</b> or <b>Confidential</b> are installed that modify Windows system 'FileOperation.dll'. You will need to uninstall those programs if you wish to use Melratra and other programs which rely on it to properly perform file operations.";

                                var sah = new SimpleMessageBox(MSG_FILEOPFAIL);

                                sah.ShowDialog();
                                Telemetry.TrackException(new Exception("Tabbles installed, message shown"));

                            });
                        }
                        else if (ex.HResult == -2147020504 || ex.HResult == -2147023504 ||
                                 ex.HResult == -2147024890 ||
                                 ex.HResult == -2147024865 || ex.HResult == 134246401 ||
                                 ex.HResult == -2147024881 ||
                                 ex.HResult == -2147024831 || ex.Message.Contains("E_FAIL"))
                        {
                            // For this list of codes, or a message containing "E_FAIL", the
                            // generic failure text is logged together with the trimmed exception.
                            MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_ShellFileOperationFailed, ex.TrimException());
                        }
                        else if (ex.Message.Contains("-2147024809") || ex is NotImplementedException)
                        {
                            // A message containing this decimal code as text, or a
                            // NotImplementedException, leads to a modal explanation on the main
                            // thread; nothing goes to telemetry here.
                            DispatcherHelper.RunOnMainThread(() =>
                            {

                                var msg =
                                    "Operation failed with an unknown error!<br/>Possible causes:<br/>- A program like 'Tabbles' or 'Confidential' is installed which modified Windows system 'FileOperation.dll' or one of essential Windows files related to copy/move dialogs.<br/>If you know which program is interfering with system file operations or know what else could be causing this, please report to support@filemanager.example";

                                var sah = new SimpleMessageBox(msg);

                                sah.ShowDialog();
                            });
                        }
                        else
                        {
                            // Any failure not matched above goes to telemetry and then to the
                            // generic failure message.
                            Telemetry.TrackException(ex);
                            MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_ShellFileOperationFailed, ex.TrimException());
                        }




                        // Runs for every failure, after the message chosen above. It goes through
                        // the main thread because the list box is a UI control.
                        if (FLB != null)
                        {
                            DispatcherHelper.RunOnMainThread(() =>
                            {
                                FLB.UnGrayItemsDeleteFailed(sc);
                            });
                        }

                        // The decrement happens only if the exception came from PerformOperations;
                        // a failure while queueing items never raised the counter.
                        if (transferCounted)
                        {
                            MainSettings.fileTransferInProgressCount--;
                        }

                        Serilog.Log.Error(String.Format("Operation {0} on {1} failed with message ",operation,sc.Count) + ex.Message);
                    }
                    finally
                    {
                        //send the signal to shut down
                        disp.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Background);
                    }
                    
                }));


                //start the message pump
                System.Windows.Threading.Dispatcher.Run();

                
            }) {IsBackground = false, Name = "File Operation " + operation.ToString()};
            // The apartment state must be set before Start, as in CopyOrMoveFile.
            t.SetApartmentState(System.Threading.ApartmentState.STA);
            t.Start();
        }

        /// <summary>
        /// For each moved item, the new path is destination plus the item's file name. For example,
        /// "D:\a\b.txt" moved to "E:\x" gives "E:\x\b.txt". Tags are rewritten for the item itself
        /// and for all paths below it, so a moved folder carries its contents' tags along.
        /// </summary>
        private static void UpdateTags(StringCollection sc, string destination)
        {
            foreach (string dirOrFile in sc)
            {
                string newPath = Path.Combine(destination, Path.GetFileName(dirOrFile));
                DatabaseSingleton.UpdateTagIfAvailable(dirOrFile, newPath);
                DatabaseSingleton.UpdateTagsOfAllChildren(dirOrFile, newPath);

            }
        }

        /// <summary>
        /// Removes the tags of each deleted path and of everything beneath it, which is needed for
        /// deleted folders.
        /// </summary>
        private static void DeleteTags(StringCollection sc)
        {
            foreach (string dirOrFile in sc)
            {
                DatabaseSingleton.DeleteTagsOfThisAndAllChildren(dirOrFile);
            }
        }

        /// <summary>
        /// Uses the same new-path rule as UpdateTags, applied to favourites; each entry keeps its
        /// file name under destination.
        /// </summary>
        private static void UpdateFavs(StringCollection sc, string destination)
        {
            foreach (string dirOrFile in sc)
            {
                string newPath = Path.Combine(destination, Path.GetFileName(dirOrFile));
                FavoritesSingleton.Instance.UpdateFavPath(dirOrFile, newPath);
            }
        }

        /// <summary>
        /// Clears cached thumbnails for each path and its children. It runs after both moves and
        /// deletes, because the old paths no longer exist.
        /// </summary>
        private static void DeleteThumbs(StringCollection sc)
        {
            foreach (string dirOrFile in sc)
            {
                ThumbnailManager.RemoveThumbsOfAllChildren(dirOrFile);
            }
        }

        /// <summary>
        /// Runs synchronously on the calling thread, with no owner window and no operation flags
        /// set. newNames, when given, is indexed in step with sc, so it needs at least as many
        /// entries as sc; null keeps the original names. Afterwards DirToDelete is removed, and the
        /// finished message is logged only if that removal reports success.
        /// </summary>
        public static void QueueTempFilesMove(StringCollection sc, string destination, StringCollection newNames,
            string DirToDelete)
        {
            var transferCounted = false;
            try
            {
                using (var desktop = new MsdnMag.FileOperation())
                {
                    var i = 0;
                    foreach (string str in sc)
                    {
                        // i is incremented after use, so the first item takes newNames[0].
                        desktop.MoveItem(str, destination, newNames == null ? string.Empty : newNames[i]);
                        i++;
                    }

                    MainSettings.fileTransferInProgressCount++;
                    transferCounted = true;

                    desktop.PerformOperations();

                    MainSettings.fileTransferInProgressCount--;
                    transferCounted = false;
                }
            }
            catch (System.Exception ex)
            {
                // Uses the same cancel detection as CopyOrMoveFile; any other failure is reported
                // as a drop-contents error.
                if (ex.Message.Contains("0x80270000"))
                {
                    MyEventAggregator.LogMessage2(Melratra.Properties.Resources.MSG_I_ShellFileOperationUserCancelled);
                }
                else
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_DropFileContentsError, ex.TrimException());
                }

                if (transferCounted)
                {
                    MainSettings.fileTransferInProgressCount--;
                }
            }

            // This runs whether or not the move succeeded, so the temp folder is removed in either
            // case.
            if (DirToDelete != null)
            {
                if (RemoveTempFolder(DirToDelete))
                {
                    MyEventAggregator.LogMessage2(Melratra.Properties.Resources.MSG_I_DropFileContentsFinished,
                        sc.Count.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true when the folder is already gone or the direct recursive delete succeeds. On
        /// any exception, it hands the folder to a silent permanent shell delete on its own thread
        /// and returns false, even if that delete later succeeds. force true keeps the cleanup out
        /// of the detailed log.
        /// </summary>
        internal static bool RemoveTempFolder(string dirToDelete)
        {
            var di = new DirectoryInfo(dirToDelete);
            if (!di.Exists)
            {
                return true;
            }

            try
            {
                // The Hidden attribute is cleared before the delete.
                di.Attributes &= ~FileAttributes.Hidden;
                di.Delete(true, true);

                return true;
            }
            catch (Exception)
            {
                AddFilesShell(new StringCollection() {dirToDelete}, null, FileOperations.DeletePermSilent, null, true);
            }
            return false;
        }

        /// <summary>
        /// Follows the same pattern as RemoveTempFolder for a single file. It reports the failure
        /// to telemetry first and passes force false, so the detailed start line can be logged.
        /// </summary>
        internal static bool RemoveTempFile(string fileToDelete)
        {
            var di = new FileInfo(fileToDelete);
            if (!di.Exists)
            {
                return true;
            }

            try
            {
                di.Delete(true);
                return true;
            }
            catch (Exception e)
            {
                Telemetry.TrackException(e);
                AddFilesShell(new StringCollection() { fileToDelete }, null, FileOperations.DeletePermSilent, null, false);
            }

            return false;
        }

        /// <summary>
        /// Estimates whether destination, a separator and the file name together exceed 247
        /// characters. For example, a 240-character destination with "report.docx" (11) gives 240 +
        /// 11 + 1 = 252 &gt; 247, so it returns true and destName is the combined path. An empty
        /// destination or any exception gives false with destName empty.
        /// </summary>
        private static bool IsDestinationTooLong(string destination, string file, out string destName)
        {
            destName = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(destination))
                {
                    return false;
                }

                string name = Path.GetFileName(file);

                if (destination.Length + name.Length + 1 > 247)
                {
                    destName = Path.Combine(destination, name);
                    return true;
                }
            }
            catch
            {
                // ignored
            }
            return false;
        }

        /// <summary>
        /// Checks, for each source folder, whether any entry below it would exceed 247 characters
        /// once re-rooted under destination. Sources that are files are skipped. Any exception
        /// gives false, so the caller can go on.
        /// </summary>
        private static bool IsDestinationTooLongAndOpItemAFolder(string destination, StringCollection sc)
        {

            if (string.IsNullOrEmpty(destination))
            {
                return false;
            }

            try
            {
                foreach (string s in sc)
                {
                    if (s.DirectoryExists())
                    {
                        // rootLen is the length of the folder's parent, so str.Length - rootLen is
                        // the part kept after the transfer. For s = "C:\data\pics", rootLen is 7;
                        // the entry "C:\data\pics\a.jpg" (18) leaves 11 for "\pics\a.jpg", and
                        // destination's length is added to that.
                        int rootLen = Path.GetDirectoryName(s).Length;

                        foreach (string str in Directory.EnumerateFileSystemEntries(s, DirectoryEnumerationOptions.ContinueOnException | DirectoryEnumerationOptions.Recursive | DirectoryEnumerationOptions.BasicSearch | DirectoryEnumerationOptions.LargeCache))
                        {
                            // while copying, source folders will retain their name and will be placed in destination
                            if ((str.Length - rootLen + destination.Length) > 247)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return false; // for safety, return false so drag&drop can continue if there was an exceptoion
                          // this means the FileOperationsShell PerformOperations will throw an exception once it encounters a file that is too long and it will get logged
        }

        /// <summary>
        /// Synchronous, with no owner window and no flags. It creates an item named name inside
        /// dest with Normal attributes. Exceptions reach the caller.
        /// </summary>
        internal static void MakeFolder(string dest, string name)
        {
            using (var desktop = new MsdnMag.FileOperation())
            {
                desktop.NewItem(dest, name, FileAttributes.Normal);
                desktop.PerformOperations();
            }
        }

        /// <summary>
        /// Uses the same STA thread and pump pattern as CopyOrMoveFile. RenameItem catches its own
        /// exceptions and its result is discarded, so the finally block is the only cleanup needed.
        /// </summary>
        internal static void RenameItemInThread(string old, string newfile)
        {
            var hwnd = WindowManager.Instance.GetLastUsedWindowHandle();

            var t = new System.Threading.Thread(() =>
            {
                var disp = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                disp.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        RenameItem(old, newfile, hwnd);
                    }
                    finally
                    {
                        //send the signal to shut down
                        disp.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Background);
                    }
                }));


                //start the message pump
                System.Windows.Threading.Dispatcher.Run();


            })
            { IsBackground = false, Name = "File Operation Rename" };
            t.SetApartmentState(System.Threading.ApartmentState.STA);
            t.Start();
            

        }

        /// <summary>
        /// Renames in place: only the file name of newFile is used, so its folder part is ignored
        /// and the item stays where it is. Returns true when the rename is done or was already
        /// done, and false on any exception. A FileNotFoundException is swallowed with no message.
        /// </summary>
        internal static bool RenameItem(string oldFile, string newFile, IntPtr hwnd)
        {
            try
            {
                // If the old path is gone and the new one exists, the rename counts as done, and
                // neither the shell nor the tags are touched.
                if (!oldFile.FileOrFolderExists() && newFile.FileOrFolderExists())
                {
                    return true; // a file system watcher probably started a rename thread
                }

                using (var desktop = new MsdnMag.FileOperation(null, hwnd))
                {
                    // FOF_SILENT suppresses progress UI for a single rename; the undo record is
                    // still added.
                    desktop.SetOperationFlags(FileOperationFlags.FOF_SILENT | FileOperationFlags.FOF_ALLOWUNDO |
                                      FileOperationFlags.FOFX_ADDUNDORECORD);

                    desktop.RenameItem(oldFile, Path.GetFileName(newFile));
                    desktop.PerformOperations();
                    // Runs on the main thread after the shell returns. It checks at that moment
                    // whether the new path is a file or a folder and passes the folder flag
                    // accordingly; if neither exists, nothing is updated.
                    DispatcherHelper.RunOnMainThread(() =>
                    {
                        Serilog.Log.Information("Explorer/Shell performed rename of " + oldFile + " into " +
                                                newFile);
                        if (newFile.FileExists())
                        {
                            RenameHelper.UpdateTagsAndPaths(oldFile, newFile);
                        }
                        else
                        if (newFile.DirectoryExists())
                        {
                            RenameHelper.UpdateTagsAndPaths(oldFile, newFile, true);
                        }

                    });
                    return true;
                }
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception ex)
            {
                // This HResult is reported as a cancel, but through the error log.
                if (ex.HResult == -2144927744)
                {
                    MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_I_ShellFileOperationUserCancelled);
                }
                else
                {
                    // The comparisons are exact and case-sensitive, so only these precise strings
                    // get an explanatory dialog. The error logging below runs in every case.
                    if (oldFile == Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify))
                    {
                        DispatcherHelper.RunOnMainThread(() =>
                        {
                            var sah = new SimpleMessageBox(
                                "[BOLDSTART]Windows doesn't allow renaming user's home folder.[BOLDEND]" +
                                Environment.NewLine + "The only way is to [BOLDSTART]create a new user account[BOLDEND] from Settings🡢Accounts." +
                                Environment.NewLine +
                                "Note that even if you make a new account, Windows [BOLDSTART]may still truncate your"+
                                " new name[BOLDEND] to 5 or 6 letters or add a number, so it's best to leave it alone. ");
                            sah.ShowDialog();
                        });
                    }
                    else if (oldFile == "C:\\Users" || oldFile == "C:\\Windows")
                    {
                        DispatcherHelper.RunOnMainThread(() =>
                        {
                            var sah = new SimpleMessageBox(
                                "Windows doesn't allow renaming system folders");
                            sah.ShowDialog();
                        });
                    }

                    // COM errors are shown to the user with their code and message, and telemetry
                    // receives both a wrapper exception and the original. Other exception types go
                    // to telemetry only, with no user message.
                    if (ex is COMException comEx)
                    {
                        MyEventAggregator.LogError2($"Windows error ({comEx.ErrorCode}): {comEx.Message}");
                        Telemetry.TrackException(
                            new Exception($"Windows error ({comEx.ErrorCode}): {comEx.Message}"));
                        Telemetry.TrackException(ex);
                    }
                    else
                    {
                        Telemetry.TrackException(ex);
                    }
                    
                }

            }

            return false;
        }
    }
}
