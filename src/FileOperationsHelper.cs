/*
 * Opens a list item the way activating it would. Shortcuts are resolved through the shell link
 * API, and a shortcut to an existing folder is handed back to the caller to navigate into. To-do
 * and archive types are routed to FilesListBox commands, and everything else is launched through a
 * ProcessStartInfo shaped by user settings and the modifier keys held. Ctrl opens a shell "open
 * with" or "run as" verb, and Ctrl+Shift on an executable prompts for arguments. AddFiles sends
 * copy and move jobs either to an external handler or to the shell implementation.
 * GetPathFromItemContentIfNotFile turns list content into a navigable path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using MessageBox = System.Windows.Forms.MessageBox;
using DragEventArgs = System.Windows.DragEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Alphaleonis.Win32.Filesystem;
using Microsoft.WindowsAPICodePack.Shell;
using Melratra.Properties;
using Microsoft.WindowsAPICodePack.Taskbar;


namespace Melratra
{
    class FileOperationsHelper
    {
        /// <summary>
        /// Returns a folder path only when a shortcut's target is an existing directory. In every
        /// other case it performs the open itself and returns null, including on failure, which is
        /// reported through MyEventAggregator.
        /// </summary>
        internal static String OpenFileOrReturnFolder(FileFolderDataBase f, DependencyObject owner)
        {

            String path = String.Empty;
            String filetype = String.Empty;
            String working = String.Empty;
            String arguments = String.Empty;
            // An empty verb leaves ProcessStartInfo on its default action; it becomes runas only
            // when the shortcut carries the run-as-administrator flag.
            String runas = String.Empty;

            // Set for exe shortcuts opened without Ctrl+Shift. The .lnk itself is then started,
            // Ctrl selects the runas context verb, and the log reports a program launch rather
            // than a file open.
            bool runAsAdmin = false;

            try
            {

                if (f.FileType.ToLower() == "lnk")
                {
                    filetype = "lnk";
                    try
                    {
                        // NoUIWithMsgPump resolves the link without showing shell dialogs when the
                        // target cannot be found directly.
                        using (Vanara.Windows.Shell.ShellLink lnk = new Vanara.Windows.Shell.ShellLink(f.FullPath, Vanara.Windows.Shell.LinkResolution.NoUIWithMsgPump))
                        {
                            string targetPath = Path.GetExtension(lnk.TargetPath);
                            // HasFlag with the combined mask is true only when both Ctrl and Shift
                            // are held. In that case an exe shortcut falls through to the else
                            // branch, so its target and arguments are available for the parameter
                            // prompt.
                            if (targetPath.Equals(".exe", StringComparison.OrdinalIgnoreCase) && 
                                !Keyboard.Modifiers.HasFlag(ModifierKeys.Control | ModifierKeys.Shift))
                            {
                                // The shortcut file is launched as it is, so the shell applies the
                                // link's own arguments, working directory and elevation flag.
                                path = f.FullPath;
                                runAsAdmin = true;

                            } else
                            {
                                path = Environment.ExpandEnvironmentVariables(lnk.TargetPath);
                                // For a target such as C:\Tools\app.EXE, GetExtension gives
                                // ".EXE", which becomes "exe"; a target with no extension leaves
                                // filetype empty.
                                filetype = Path.GetExtension(path);
                                if (filetype.Length > 1)
                                {
                                    if (filetype[0].Equals('.'))
                                    {
                                        filetype = filetype.Substring(1).ToLowerInvariant();
                                    }
                                }

                                // A shortcut pointing at a folder returns that folder so the
                                // caller navigates instead of launching.
                                if (!string.IsNullOrWhiteSpace(path) &&
                                !cHelperFiles.ContainsInvalidPathCharacters(path) &&
                                cHelperFiles.DirectoryExists(path))
                                {
                                    return path;
                                }

                                arguments = lnk.Arguments;
                                if (!string.IsNullOrWhiteSpace(lnk.WorkingDirectory))
                                {
                                    working = Environment.ExpandEnvironmentVariables(lnk.WorkingDirectory);
                                } else
                                {
                                    // When the link stores no working directory, the folder that
                                    // contains the .lnk is used.
                                    working = Path.GetDirectoryName(f.FullPath);
                                }
                                // A working directory that no longer exists is cleared, so the
                                // launcher later falls back to the target's own folder.
                                if (!string.IsNullOrWhiteSpace(working) && !cHelperFiles.DirectoryExists(working))
                                {
                                    working = string.Empty;
                                }
                                if (lnk.RunAsAdministrator)
                                {
                                    runas = "runas";
                                }
                            }
                        }
                    }

                    catch (System.IO.FileNotFoundException ex)
                    {
                        // A missing shortcut file ends the open with no further fallback.
                        MyEventAggregator.LogException(ex.TrimException());
                        return null;
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }

                    catch (Exception ex)
                    {
                        // The listed result codes are not reported. For every failure other than
                        // FileNotFoundException, path stays empty and the .lnk itself is opened
                        // below.
                        if (ex.HResult != -2147023436 &&  //stores
                            ex.HResult != -2147467259 &&  //settings
                            ex.HResult != -2147024883) //mail in outlook
                        {
                            Telemetry.TrackException(ex);
                            Serilog.Log.Error("Error resolving link for " + f.FullPath + ": " + ex.Message);
                        }
                    }
                }

                // Reached for non-shortcuts and for shortcuts that could not be resolved; the
                // item's own path and type are used.
                if (string.IsNullOrWhiteSpace(path))
                {
                    path = f.FullPath;
                    filetype = f.FileType;
                }

                //2DO - list
                if (filetype == "2do" || filetype == "2dx")
                {
                    // To-do list files are not launched but passed to the enclosing FilesListBox
                    // as its rename command.
                    var FLB = cHelper.FindAncestor<FilesListBox>(owner);
                    FLB.CallCommand("rename", path, owner);
                    return null;
                }

                // The extension is compared with a leading dot, ignoring case, against
                // ArchivesSupported; matching archives are opened inside the list instead of in an
                // external program.
                if (Settings.Default.HandleAllArchives &&
                 cHelperFiles.ArchivesSupported.Any(s => s.Equals("." + filetype, StringComparison.OrdinalIgnoreCase)))
                {
                    var FLB = cHelper.FindAncestor<FilesListBox>(owner);
                    FLB.CallCommand("openarchive", path, owner);
                    return null;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.Verb = runas;
                // Without a working folder from a shortcut, the launched file's own folder is
                // used.
                startInfo.WorkingDirectory = string.IsNullOrEmpty(working) ? Path.GetDirectoryName(path) : working;

                // Documents can be opened indirectly. OfficeFilesWorkaround picks the route: 4
                // uses explorer, 3 uses cmd start, 2 uses PowerShell with stderr captured, and any
                // other value uses PowerShell without capture.
                if (Settings.Default.OpenFilesThroughExplorer && FileTypeHelper.GetGeneralFileType(filetype) == GeneralFileTypes.Document)
                {
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.CreateNoWindow = true;
                    startInfo.UseShellExecute = true;

                    if (Settings.Default.OfficeFilesWorkaround == 4)
                    {
                        startInfo.FileName = "explorer.exe";
                        startInfo.Arguments = path;
                    }
                    else if (Settings.Default.OfficeFilesWorkaround == 3)
                    {


                        startInfo.FileName = "cmd.exe";

                        // Paths longer than 258 characters are swapped for their 8.3 short form
                        // before being placed on the command line.
                        var stringyPath = path.Length > 258 ? cHelper.GetShort83Path(path) : path;

                        // The empty quoted pair is needed because start treats its first quoted
                        // argument as a window title.
                        startInfo.Arguments = $"/C start \"\" \"{stringyPath}\"";


                    }
                    else
                    {
                        startInfo.FileName = "powershell.exe";
                        //PowerShell doesn't support > 260 filepaths. So we have to get short path name
                        var palpitation = EscapeForPowerShellLiteral(path.Length > 258 ? cHelper.GetShort83Path(path) : path);

                        // The path sits inside a single-quoted literal, where only quote
                        // characters need escaping.
                        startInfo.Arguments = $@"Invoke-Item -LiteralPath '{palpitation}'";
                        if (Settings.Default.OfficeFilesWorkaround == 2)
                        {
                            // Redirecting stderr requires UseShellExecute to be false; the
                            // captured text is read after Start further down.
                            startInfo.UseShellExecute = false;
                            startInfo.RedirectStandardError = true;

                        }


                    }

                }
                else
                {
                    if (FileTypeHelper.GetGeneralFileType(filetype) == GeneralFileTypes.Photo || FileTypeHelper.GetGeneralFileType(filetype) == GeneralFileTypes.Image)
                    {

                        // Photo and image types go to the Photos viewer only when it is the
                        // registered default for that extension. If that launch fails, the normal
                        // open below still runs.
                        if (HelperRegistry.IsMicrosoftPhotosDefault("." + filetype))
                        {
                            if (OpenWithPhotos(path))
                            {
                                return null; //do not continue to open with default app
                            }
                        }
                    }
                    startInfo.FileName = path;
                    startInfo.Arguments = arguments;
                }

                // With Ctrl+Shift an executable gets the argument prompt; any other type launches
                // nothing and the method ends returning null.
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control | ModifierKeys.Shift))
                {
                    if (filetype == "exe")
                    {
                        LaunchExeWithParams(path, arguments, owner);
                    }
                }
                else
                {
                    //open with
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        // Ctrl alone invokes a shell context-menu verb instead of starting a
                        // process: openas for ordinary files, runas for executables and exe
                        // shortcuts.
                        string mode = "openas";

                        if ((filetype == "exe") || runAsAdmin)
                        {
                            mode = "runas";
                        }
                        using (var shl = new Jam.Shell.ShellBrowser(path))
                        {
                            bool result = shl.InvokeContextMenuCommand(mode);
                        }
                            return null;
                    }

                    try
                    {
                        using Process proc = new Process();
                        proc.StartInfo = startInfo;
                        proc.Start();


                        // Only the capture route redirects stderr, so only it reads the stream;
                        // ReadToEnd blocks until PowerShell closes it.
                        if (Settings.Default.OpenFilesThroughExplorer &&
                            FileTypeHelper.GetGeneralFileType(filetype) == GeneralFileTypes.Document &&
                             Settings.Default.OfficeFilesWorkaround == 2)
                        {
                            string error = proc.StandardError.ReadToEnd();
                            proc.WaitForExit();
                            if (!string.IsNullOrEmpty(error))
                            {
                                // Pass the error message to LogError2
                                error = error.Replace("{", "_").Replace("}", "_");
                                MyEventAggregator.LogError2(error, "");
                                Serilog.Log.Error(error);
                                // When the path check can name a reason the file could not be
                                // opened, that reason is logged as a second message.
                                string reason = cHelperFiles.CheckPathOrReturnErrorForMsg(path);
                                if (!string.IsNullOrEmpty(reason))
                                {
                                    MyEventAggregator.LogError2(reason, "");
                                }
                                
                                return null;
                            }
                        }

                        // The confirmation text distinguishes program launches from opened files.
                        if (filetype == "exe" | runAsAdmin)
                        {
                            MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_ProgramLaunched, "");
                        }
                        else
                        {
                            MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_FileOpened, "");
                        }
                    }

                    catch (Exception ex) when (ex.Message.Contains("No application is associated") 
                                                 &&  filetype != "exe" && filetype =="lnk")
                    {
                        // When the shell reports no associated application, the "open with" dialog
                        // is shown instead.
                        using var shl = new Jam.Shell.ShellBrowser(path);
                        bool result = shl.InvokeContextMenuCommand("openas");


                    }

                    catch (Exception ex)
                    {
                        MyEventAggregator.LogException(ex.Message);
                        Serilog.Log.Error(ex, "Couldn't open file " + f.FullPath);
                    }

                    return null;
                }

            }
            catch (Exception ex)
            {

// Any failure in the steps above is tracked and shown as an operation-not-allowed error, and the
// method returns null.
Telemetry.TrackException(ex);
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_OperationNotAllowed, ex.TrimException());
            }

            return null;

        }

        /// <summary>
        /// Doubles each quote character, which is how a quote is written inside a PowerShell
        /// single-quoted string; for example, O'Brien.docx becomes O''Brien.docx. Null or empty
        /// input is returned unchanged.
        /// </summary>
        private static string EscapeForPowerShellLiteral(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            //PowerShell treats typographic single quotes like the apostrophe inside literal strings
            return value.Replace("'", "''")
                .Replace("\u2018", "\u2018\u2018")
                .Replace("\u2019", "\u2019\u2019")
                .Replace("\u201A", "\u201A\u201A")
                .Replace("\u201B", "\u201B\u201B");
        }

        /// <summary>
        /// Being async void, the caller does not wait for it. The dialog is prefilled with the
        /// shortcut's existing arguments, and only a confirmed dialog launches the executable.
        /// </summary>
        internal static async void LaunchExeWithParams(string exe, string existingArgs, DependencyObject owner)
        {

            await Task.Delay(500);

            var popup = new WindowTextInput(Properties.Resources.Popup_LaunchWithParams_Title, existingArgs);
            popup.Owner = Window.GetWindow(owner);


            bool? dialogResult = popup.ShowDialog();

            if (dialogResult == true)
            {
                try
                {
                    Process proc = new Process();

                    proc.StartInfo.FileName = exe;
                    proc.StartInfo.Arguments = popup.ResponseText;
                    // Start runs on a thread-pool task that is not awaited, so the success message
                    // is logged without waiting for the launch.
                    var task = Task.Run(() => { return proc.Start(); });

                    MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_ProgramLaunched, "");
                }
                catch (Exception ex)
                {
                    MyEventAggregator.LogException(ex.Message.ToString());
                }
            }
        }

        /// <summary>
        /// Maps list content to a navigable SharedPath. Folders, drives, network computers and
        /// phone entries yield their path; files, null and any other type yield null.
        /// </summary>
        public static SharedPath GetPathFromItemContentIfNotFile(object content)
        {
            if (content == null)
            {
                return null;
            }

            if (content is FileFolderDataBase item)
            {
                if (!item.IsFolder)
                {
                    return null;
                }

                return item == null ? null : new SharedPath(item.FullPath);
            }

            if (content is DriveData item2)
            {
                return item2 == null ? null : new SharedPath(item2.DrivePath);
            }

            if (content is ComputerData item3)
            {
                return item3 == null ? null : new SharedPath(item3.NetworkPath);
            }

            if (content is PhoneData item4)
            {
                return item4 == null ? null : new SharedPath(item4.FullPath);
            }
            return null;
        }

        /// <summary>
        /// Move and None record the destination in PathsSingleton as a recent destination. A
        /// non-default FileOperationHandler takes over only for those two operations and never for
        /// the %RecycleBin% target.
        /// </summary>
        public async static Task AddFiles(System.Collections.Specialized.StringCollection sc, string destination, FileOperations operation, FilesListBox FLB = null)
        {
            if (operation == FileOperations.None || operation == FileOperations.Move)
            {
                PathsSingleton.Instance.AddPath(destination, "Destination");
            }

            if (Settings.Default.FileOperationHandler != FileOperationHandler.Default)
            {
                if (operation == FileOperations.None || operation == FileOperations.Move)
                {
                    if (destination != "%RecycleBin%")
                    {
                        // The TeraCopy option applies only when TeracopyHelper reports it
                        // installed; otherwise control falls through to the shell implementation.
                        if (Settings.Default.FileOperationHandler == FileOperationHandler.TeraCopy && TeracopyHelper.IsTeracopyInstalled())
                        {
                            TeracopyHelper.AddFiles(sc, destination, operation.ToString());
                            return;
                        }
                        else if (Settings.Default.FileOperationHandler == FileOperationHandler.Taskmaster)
                        {
                            Settings.Default.ShowTaskmasterButton = true;
                            // sc[0] is read directly, so the collection must hold at least one
                            // path. The job is sent only if that path exists, yet the method
                            // returns either way and never falls back to the shell.
                            if (cHelperFiles.FileOrFolderExists(sc[0]))
                            {
                                await V4.TaskmasterConnector.SendJob(sc, destination, operation);
                            }

                            return;
                        }

                    }


                }
            }
                // Reached for the default handler, other operations, the recycle bin target, or an
                // external copier that is not installed.
                FileOperationsShell.AddFilesShell(sc, destination, operation, FLB);


        }



        /// <summary>
        /// Returns true once the ms-photos URI has been handed to the shell, and false when
        /// Process.Start throws so the caller can use the default application.
        /// </summary>
        private static bool OpenWithPhotos(string filePath)
        {
            try
            {
                string photosUri = $"ms-photos:viewer?fileName={filePath}";

                Process.Start(new ProcessStartInfo
                {
                    FileName = photosUri,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex.Message);
                return false;
            }
            return true;
        }


    }
}
