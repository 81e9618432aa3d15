/*
 * Builds a context menu of the script files under the scripts directory, and runs a chosen script
 * against the file panes' current folders and selections. RunScript picks a shell from the
 * script's first line and replaces $Sel-style placeholders using cmd, PowerShell or bash quoting.
 * It then feeds the text to a process on a worker thread and logs that process's output.
 * RunScript2 finds a ScriptExecutor by header tag or extension, passes pane state through
 * environment variables and starts that executor on the script file itself. The executor list is a
 * static cache, filled on first use from a JSON settings file or from built-in defaults that are
 * then saved back to it.
 */
using Newtonsoft.Json;
using Alphaleonis.Win32.Filesystem;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace Melratra
{
    /// <summary>
    /// Has only static members, so the menu counter and the executor cache are shared by every
    /// caller in the process.
    /// </summary>
    class RunScriptHelper
    {
        /// <summary>
        /// Backing field for DefaultScriptIcon; it stays null until the property first builds the
        /// image.
        /// </summary>
        internal static BitmapImage defaultScriptIcon = null;
        /// <summary>
        /// Counts the script entries added to the menu being built, across all subfolder levels, so
        /// the free-tier limit spans the whole menu tree.
        /// </summary>
        static int n = 0;

        internal static BitmapImage DefaultScriptIcon
        {
            get
            {
                if (defaultScriptIcon == null)
                {
                    // Built once, then reused for every script item that has no .png of its own.
                    defaultScriptIcon = new BitmapImage();
                    defaultScriptIcon.BeginInit();
                    defaultScriptIcon.UriSource = new Uri("pack://application:,,,/Melratra;component/Images/script.png", UriKind.Absolute);
                    // OnLoad reads the whole image during EndInit, so no stream to the resource
                    // stays open afterwards.
                    defaultScriptIcon.CacheOption = BitmapCacheOption.OnLoad;
                    defaultScriptIcon.EndInit();
                    // Freezing makes the image read-only, so one instance can be the Source of
                    // many Image controls and can be used from any thread.
                    defaultScriptIcon.Freeze();
                }
                return defaultScriptIcon;
            }
        }

        internal static void CreateRunScriptContextMenu(OCWinBase oCWinBase, FrameworkElement button)
        {
            var cMenu = new ContextMenu();
            // Ties the menu to the clicked button and opens it directly below it.
            cMenu.PlacementTarget = button;
            cMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            var openScriptsMenu = new MenuItem();
            openScriptsMenu.Header = Melratra.Properties.Resources.Menu_ScriptsOpen;
            // Opens the scripts directory in a new tab of the owning window; the null-conditionals
            // make it do nothing when there is no window or command.
            openScriptsMenu.Command = new RelayCommand(x => {
                oCWinBase?.newTabCommand?.Execute(ResourcesHelper.ScriptsDir, oCWinBase);
            });

            cMenu.Items.Add(openScriptsMenu);
            cMenu.Items.Add(new Separator());

            try
            {
                var scriptFolder = ResourcesHelper.ScriptsDir;
                // Reset before listing, so the limit of enabled items counts from the first script
                // of this menu rather than carrying over from an earlier one.
                n = 0;
                GetScripts(scriptFolder, cMenu.Items, oCWinBase);
                // The menu is opened only when listing succeeded; an exception while reading
                // folders skips this and is logged below.
                cMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                MyEventAggregator.LogException(ex);
                Telemetry.TrackException(ex);
            }
            // Loads the executor cache when the menu is shown, even if listing failed, so
            // RunScript2 has it ready.
            InitScriptExecutors();
        }

        internal static void GetScripts(string folder, ItemCollection itemCollection, OCWinBase oCWinBase)
        {
            // Only the top level is listed here; subfolders are handled by the recursive call
            // below, so each folder level builds its own submenu. Both lists are sorted by full
            // path.
            var files = Alphaleonis.Win32.Filesystem.Directory.GetFiles(folder, "*.*", SearchOption.TopDirectoryOnly).OrderBy(f => f);
            var subfolders = Alphaleonis.Win32.Filesystem.Directory.GetDirectories(folder).OrderBy(f => f);

            // Subfolders are handled before files, so they appear above this folder's scripts and
            // their scripts take the lower values of n.
            foreach (var dir in subfolders)
            {
                var menu = new MenuItem();
                // Leading underscores are dropped for display only, e.g. "_Tools" shows as
                // "Tools".
                menu.Header = Alphaleonis.Win32.Filesystem.Path.GetFileName(dir).TrimStart('_');
                GetScripts(dir, menu.Items, oCWinBase);
                // A submenu is added only if it got at least one item, so a folder with no
                // listable scripts anywhere below it does not appear.
                if (menu.Items.Count > 0)
                {
                    // Check if there is an icon for this folder
                    var pngFile = dir + ".png";
                    // A folder's icon is a .png named after the folder and placed beside it in the
                    // parent, e.g. folder Git uses Git.png. It is found by a case-insensitive
                    // substring search over the parent's listing.
                    var isImageForFolderAvailable = files.Any(s => s.IndexOf(pngFile, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (isImageForFolderAvailable)
                    {
                        var iconFilePath = Path.Combine(folder, pngFile);
                        // When no image control comes back, the submenu stays without an icon
                        // rather than falling back to the default.
                        var imageControl = IconsManager.GetImagePathAsImageControl(iconFilePath);
                        if (imageControl != null)
                        {
                            menu.Icon = imageControl;
                        }
                    }
                    else
                    {
                        // The fallback folder icon is sized to 16 by 16 to match menu icon size.
                        var img = new Image();
                        img.Source = IconsManager.FolderIconDefault;
                        img.Width = 16;
                        img.Height = 16;
                        menu.Icon = img;
                    }
                    itemCollection.Add(menu);
                }
            }
            foreach (var fullpath in files)
            {
                // Lowercased so that e.g. ".PNG" or ".EXE" files are excluded as well.
                var extension = Path.GetExtension(fullpath).ToLower();
                switch (extension)
                {
                    // Icon images, these two extensions and executables are never offered as
                    // scripts; every other file becomes a menu item.
                    case ".png":
                    case ".2do":
                    case ".2dx":
                    case ".exe":
                        break;
                    default:
                        // Counted before the limit check below, so disabled items also advance n.
                        n++;
                        var menu = new MenuItem();
                        var fname = string.Empty;
                        // The comparison is case-sensitive, so only an exact ".txt" hides its
                        // extension: "_backup.txt" shows as "backup" while "notes.TXT" keeps its
                        // full name.
                        if (Path.GetExtension(fullpath) == ".txt")
                        {
                            fname = Path.GetFileNameWithoutExtension(fullpath);
                        }
                        else
                        {
                            fname = Path.GetFileName(fullpath);
                        }
                        menu.Header = fname.TrimStart('_');
                        // Without the Pro setting, only the first 8 scripts in traversal order
                        // stay enabled. Example: a subfolder with 5 scripts and a root folder with
                        // 6 gives n values 1–5 and 6–11, so the root's 4th, 5th and 6th scripts
                        // are disabled.
                        if (!Melratra.Properties.Settings.Default.IsPro && n > 8) // Show just first 8 scripts in menu
                        {
                            // Locked scripts stay visible with a "[PRO] " prefix but cannot be
                            // clicked.
                            menu.Header = "[PRO] " + menu.Header?.ToString();
                            menu.IsEnabled = false;
                        }
                        // The window's RunScriptCommand receives the script path through
                        // CommandParameter.
                        menu.Command = oCWinBase?.RunScriptCommand;
                        menu.CommandParameter = Path.Combine(folder, fullpath);

                        // Check if there is an icon for this script
                        var iconFileExists = false;
                        // A script's icon is a .png with the same base name in the same folder,
                        // e.g. deploy.ps1 uses deploy.png. Errors while building the name are
                        // swallowed, so the script then gets the default icon.
                        var pngFile = string.Empty;
                        try
                        {
                            pngFile = Path.GetFileNameWithoutExtension(fullpath) + ".png";
                            iconFileExists = files.Any(s => s.IndexOf(pngFile, StringComparison.OrdinalIgnoreCase) >= 0);
                        }
                        catch
                        {
                        }
                        if (iconFileExists)
                        {
                            string iconFilePath = Path.Combine(folder, pngFile);
                            var imageControl = IconsManager.GetImagePathAsImageControl(iconFilePath);
                            if (imageControl != null)
                            {
                                menu.Icon = imageControl;
                            }
                        }
                        else
                        {
                            var img = new Image();
                            // The shared frozen image is reused here instead of decoding a new one
                            // for each item.
                            img.Source = DefaultScriptIcon;
                            img.Width = 16;
                            img.Height = 16;
                            menu.Icon = img;
                        }

                        itemCollection.Add(menu);
                        break;
                }
            }
        }

        internal static void FixPermissions(string dir)
        {
            // Three commands chained with &&, so each runs only if the one before it succeeded.
            // TAKEOWN takes ownership recursively and answers its prompts with yes; ICACLS grants
            // Users full control on the whole tree, then /Reset replaces explicit entries with
            // inherited ones (/Q quiet, /C continue on errors).
            var cmds = "TAKEOWN /f %DIRECTORY_NAME% /r /d y && ICACLS %DIRECTORY_NAME% /grant Users:F /t && ICACLS %DIRECTORY_NAME% /T /Q /C /Reset";
            // Each occurrence of the placeholder becomes the folder in double quotes, so paths
            // with spaces stay one argument.
            cmds = cmds.Replace("%DIRECTORY_NAME%", "\"" + dir + "\"");
            // Runs elevated and is not waited for; this method returns as soon as the command has
            // started.
            RunCommandsAsOne(cmds, true);
        }


        internal static void RunScript(string scriptPath, FilesListBox flbActive, FilesListBox flbInactive)
        {            
            try
            {
                var scriptText = string.Empty;
                // FileShare.Read lets other programs keep reading the script while it is open
                // here.
                using (FileStream SourceStream = new FileStream(scriptPath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 4096, useAsync: false))
                {
                    using (StreamReader SR = new StreamReader(SourceStream))
                    {
                        scriptText = SR.ReadToEnd();
                    }
                }
                // Whitespace-only text counts as empty: the user is told and nothing runs.
                if (string.IsNullOrWhiteSpace(scriptText))
                {
                    var m = new SimpleMessageBox("Script file is empty." + Environment.NewLine + "Nothing to execute.", MessageBoxButton.OK);
                    m.ShowDialog();
                    return;
                }

                // Created here but used only by the two PowerShell paths; the PowerShell 7 path
                // sets its FileName later, on the worker thread.
                var psi = new System.Diagnostics.ProcessStartInfo();
                // The shell comes only from the script's first line, with CMD as the fallback.
                var exec = GetCommadExecutorV1(scriptText);

                var scriptTextParsed = string.Empty;

                var selected = flbActive.SelectedItems;

                // Every selection token begins with "$Sel", so this one search also covers
                // $SelMultiple, $SelNoQuotes and $SelectedFiles. With no selection or no token,
                // the script is parsed once, and marker strings stand in for any selection
                // placeholders.
                if (selected.Count == 0 || scriptText.IndexOf("$Sel") == -1) // not selection, files, etc.
                {
                    if (exec == CommandShells.CMD)
                    {
                        // The marker strings land wherever $Sel or $SelMultiple appear, so a
                        // missing selection shows up in the confirmation text and in the command
                        // itself.
                        scriptTextParsed = ParseRuleScriptFile(scriptText, "NO_FILE_SELECTED", "NO_FILES_SELECTED", flbActive?.pPath?.path, flbInactive?.pPath?.path);
                    }
                    else if (exec == CommandShells.PowerShell || exec == CommandShells.PowerShell7)
                    {
                        scriptTextParsed = ParseRuleScriptFilePS(scriptText, "NO_FILE_SELECTED", "NO_FILES_SELECTED", flbActive?.pPath?.path, flbInactive?.pPath?.path);
                    }
                    else if (exec == CommandShells.Terminal)
                    {
                        scriptTextParsed = ParseRuleScriptFileSh(scriptText, "NO_FILE_SELECTED", "NO_FILES_SELECTED", flbActive?.pPath?.path, flbInactive?.pPath?.path);
                    }
                }
                else if (scriptText.IndexOf("$SelMultiple") != -1 || scriptText.IndexOf("$SelectedFiles") != -1) // multilple files
                {
                    // Each path is quoted the way the target shell expects: bash single quotes
                    // with '\'' escapes, PowerShell single quotes with doubled apostrophes, cmd
                    // double quotes. Example for cmd: "C:\a.txt" "C:\b.txt".
                    var text = exec == CommandShells.Terminal ? SelectionToStringOfPathsSh(selected) : SelectionToStringOfPaths(selected, (exec == CommandShells.PowerShell || exec == CommandShells.PowerShell7));
                    if (exec == CommandShells.CMD)
                    {
                        scriptTextParsed = ParseRuleScriptFile(scriptText, "WHEN_SelMultiple_IS_USED_Sel_IS_IGNORED", text, flbActive?.pPath?.path, flbInactive?.pPath?.path);
                    }
                    else if (exec == CommandShells.PowerShell || exec == CommandShells.PowerShell7)
                    {
                        scriptTextParsed = ParseRuleScriptFilePS(scriptText, "WHEN_SelMultiple_IS_USED_Sel_IS_IGNORED", text, flbActive?.pPath?.path, flbInactive?.pPath?.path);
                    }
                    else if (exec == CommandShells.Terminal)
                    {
                        scriptTextParsed = ParseRuleScriptFileSh(scriptText, "WHEN_SelMultiple_IS_USED_Sel_IS_IGNORED", text, flbActive?.pPath?.path, flbInactive?.pPath?.path);
                    }
                }
                else if (scriptText.IndexOf("$Sel") != -1 || scriptText.IndexOf("$SelNoQuotes") != -1) // single file
                {
                    // Do it n-times for each selected file, generate many copies of the script changing file path
                    var sb = new StringBuilder();
                    // Items that are not FileFolderDataBase are skipped. Three selected files
                    // produce three substituted copies of the script, joined by newlines and run
                    // one after another.
                    foreach (var item in selected)
                    {
                        var fi = item as FileFolderDataBase;
                        if (fi != null)
                        {
                            if (exec == CommandShells.CMD)
                            {
                                sb.AppendLine(ParseRuleScriptFile(scriptText, fi.FullPath, "WHEN_Sel_IS_USED_SelMultiple_IS_IGNORED", flbActive?.pPath?.path, flbInactive?.pPath?.path));
                            }
                            else if (exec == CommandShells.PowerShell || exec == CommandShells.PowerShell7)
                            {
                                sb.AppendLine(ParseRuleScriptFilePS(scriptText, fi.FullPath, "WHEN_Sel_IS_USED_SelMultiple_IS_IGNORED", flbActive?.pPath?.path, flbInactive?.pPath?.path));
                            }
                            else if (exec == CommandShells.Terminal)
                            {
                                sb.AppendLine(ParseRuleScriptFileSh(scriptText, fi.FullPath, "WHEN_Sel_IS_USED_SelMultiple_IS_IGNORED", flbActive?.pPath?.path, flbInactive?.pPath?.path));
                            }
                        }
                    }
                    scriptTextParsed = sb.ToString();
                }

                // The dialog shows the substituted text before the PowerShell variable blocks are
                // prepended, so those blocks are never shown.
                if (Melratra.Properties.Settings.Default.ShowScriptRunConfirmationDialog)
                {
                    // ask for confiormation
                    SimpleMessageBox m = new SimpleMessageBox("Confirm executing script in" + Environment.NewLine + flbActive?.pPath?.path + Environment.NewLine + scriptTextParsed, MessageBoxButton.YesNo);
                    var r = m.ShowDialog();
                    // ShowDialog returns a nullable bool, so closing the dialog (null) cancels
                    // just like No (false).
                    if (r != true)
                    {
                        return;
                    }
                }

                if (exec == CommandShells.PowerShell)
                {
                    // PowerShell 5 scripts get the selection as $SelectedFiles. The inactive
                    // pane's block is prepended afterwards, so it ends up first in the text.
                    scriptTextParsed = SelectionAsVariable(selected, "SelectedFiles") + Environment.NewLine + scriptTextParsed;
                    var selectedInactive = flbInactive?.SelectedItems;
                    if (selectedInactive != null && selectedInactive.Count > 0)
                    {
                        scriptTextParsed = SelectionAsVariable(selectedInactive, "SelectedFilesInactiveBrowser") + Environment.NewLine + scriptTextParsed;
                    }
                }
                else if (exec == CommandShells.PowerShell7)
                {
                    // PowerShell 7 scripts get the $OC-prefixed variable block instead of the two
                    // blocks above.
                    scriptTextParsed = GetVariablesBlock(selected, flbActive?.pPath?.path, flbInactive?.SelectedItems, flbInactive?.pPath?.path) + Environment.NewLine + scriptTextParsed;
                }

                // Read on the calling thread before the worker starts; a null pane path throws
                // here and is logged by the outer catch.
                var workdir = flbActive.pPath.path;
                // The Run* methods below wait for the child process to exit, so they run on their
                // own thread. Exceptions on that thread never reach the outer catch, hence the
                // catch inside.
                System.Threading.Thread thread = new Thread(() =>
                {
                    try
                    {
                        if (exec == CommandShells.CMD)
                        {
                            // cmd receives the script one line at a time on standard input rather
                            // than as a file.
                            RunCommandsByLine("cmd.exe", "/k", scriptTextParsed, workdir);
                        }
                        else if (exec == CommandShells.PowerShell)
                        {
                            RunCommandsPS(scriptTextParsed, workdir, psi);
                        }
                        else if (exec == CommandShells.PowerShell7)
                        {
                            // RunCommandsPS falls back to powershell.exe only when FileName is
                            // empty, so setting it here selects PowerShell 7.
                            psi.FileName = "pwsh.exe";
                            RunCommandsPS(scriptTextParsed, workdir, psi);
                        }
                        else if (exec == CommandShells.Terminal)
                        {
                            // wsl started without arguments reads the commands from standard
                            // input; the final false means it runs without elevation.
                            RunCommandsByLine("wsl", "", scriptTextParsed, workdir, false);
                        }

                    }
                    catch (Exception ex)
                    {
                        MyEventAggregator.LogError2(ex.TrimException(), "");
                    }
                });
                thread.Start();
            }
            catch (Exception ex)
            {
                MyEventAggregator.LogError2(ex.TrimException(), "");
                Telemetry.TrackException(ex);
            }
        }

        internal static void RunScript2(string scriptPath, FilesListBox flbActive, FilesListBox flbInactive)
        {
            try
            {
                var scriptText = string.Empty;
                using (FileStream sourceStream = new FileStream(scriptPath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 4096, useAsync: false))
                {
                    using (StreamReader sr = new StreamReader(sourceStream))
                    {
                        scriptText = sr.ReadToEnd();
                    }
                }
                if (string.IsNullOrWhiteSpace(scriptText))
                {
                    var m = new SimpleMessageBox("Script file is empty." + Environment.NewLine + "Nothing to execute.", MessageBoxButton.OK);
                    m.ShowDialog();
                    return;
                }

                // Prepare variables that can be used inside scripts
                var psi = new System.Diagnostics.ProcessStartInfo();
                // Selections and pane folders reach the script as environment variables of the
                // child process, not as text substituted into the script.
                PrepareEnvVariables(psi, cHelper.GetSelectedFilesAsString(flbActive), flbActive?.pPath?.path, cHelper.GetSelectedFilesAsString(flbInactive), flbInactive?.pPath?.path);

                // A header tag on the first line takes precedence over the file extension; a null
                // result means no executor matches, and the script is not run.
                ScriptExecutor executor = GetScriptExecutor(scriptPath, scriptText);
                if (executor == null)
                {
                    var m_nosup = "Command executor is not set up for this file type. \r\n"
                        + "Look at \\\\Settings\\\\ScriptExecutors.json\r\n"
                        + "(restart program after modifying)\r\n"
                        + "This new scripting system is still in beta so not all use-cases are covered.\r\n"
                        + "Contact support@vendor.example or find developer on Discord channel to explain your particual use-case\r\n"
                        + "                        ";
                    var m = new SimpleMessageBox(m_nosup, MessageBoxButton.OK);
                    m.ShowDialog();
                    return;
                }

                if (Melratra.Properties.Settings.Default.ShowScriptRunConfirmationDialog)
                {
                    // ask for confiormation
                    SimpleMessageBox m = new SimpleMessageBox("<B>Confirm</B> executing script in" + Environment.NewLine + flbActive?.pPath?.path 
                        + Environment.NewLine + "<B>Run with:</B> " + executor?.Executable
                        + Environment.NewLine + "<B>Arguments:</B> " + executor.Arguments.Replace("SCRIPT_PATH", scriptPath)
                        + Environment.NewLine + "<B>Script:</B> " + Environment.NewLine + scriptText, MessageBoxButton.YesNo);
                    var r = m.ShowDialog();
                    if (r != true)
                    {
                        return;
                    }
                }

                var workdir = flbActive.pPath.path;
                // Starts the process and returns without waiting, so calling this on the UI thread
                // does not block it.
                RunScriptInShell(executor, scriptPath, workdir, psi);
            }
            catch (Exception ex)
            {
                MyEventAggregator.LogError2(ex.TrimException(), "");
                Telemetry.TrackException(ex);
            }
        }

        private static void RunScriptInShell(ScriptExecutor scriptExecutor, string scriptFullPath, string workingDirectory, ProcessStartInfo psi)
        {
            using (Process process = new Process())
            {
                psi.FileName = scriptExecutor.Executable;
                // SCRIPT_PATH in the configured arguments is replaced by the script's full path,
                // e.g. /K "SCRIPT_PATH" becomes /K "C:\Scripts\a.bat".
                psi.Arguments = scriptExecutor.Arguments.Replace("SCRIPT_PATH", scriptFullPath) ?? "";

                psi.WorkingDirectory = workingDirectory;
                // With UseShellExecute false, the environment variables set in psi are passed to
                // the child process.
                psi.UseShellExecute = false;

                // Disposing the Process object at the end of the using releases only the handle;
                // the started program keeps running.
                process.StartInfo = psi;
                process.Start();
            }//using
        }

        /// <summary>
        /// Joins the selected paths with spaces into one argument list. PowerShell paths get single
        /// quotes with doubled apostrophes, cmd paths get double quotes; an empty selection gives
        /// an empty string.
        /// </summary>
        private static string SelectionToStringOfPaths(System.Collections.IList selected, bool isPowershell)
        {
            List<string> list = new List<string>();
            foreach (var item in selected)
            {
                var fi = item as FileFolderDataBase;
                if (fi != null)
                {
                    if (isPowershell)
                    {
                        list.Add("'" + GetWithDoubleAppostrophe(fi.FullPath) + "'");
                    }
                    else
                    {
                        list.Add("\"" + fi.FullPath + "\"");
                    }
                }
            }
            var fileList = String.Join(" ", list);
            return fileList;
        }
        /// <summary>
        /// Produces a PowerShell single-quoted here-string assignment with one path per line;
        /// here-string content is literal, so paths need no escaping. Example: $SelectedFiles = @'
        /// then C:\a.txt and C:\b.txt on their own lines, then '@.
        /// </summary>
        private static string SelectionAsVariable(System.Collections.IList selected, string variable)
        {
            var list = new List<string>();
            foreach (var item in selected)
            {
                var fi = item as FileFolderDataBase;
                if (fi != null)
                {
                    list.Add(fi.FullPath);
                }
            }
            var fileList = String.Join(Environment.NewLine, list);
            // The newline before '@ is required, because PowerShell ends a here-string only at a
            // line that starts with '@.
            fileList = "$" + variable + " = @'" + Environment.NewLine + fileList + Environment.NewLine + "'@";
            return fileList;
        }

        /// <summary>
        /// Returns variable block to embed in script as powershell native variables
        /// </summary>
        private static string GetVariablesBlock(System.Collections.IList selList, string currentDir, System.Collections.IList selList2, string currentDir2)
        {
            var sb = new StringBuilder();
            // The selected paths become one newline-separated here-string, not an array; scripts
            // split it themselves if needed.
            sb.AppendLine("$OCSelectedFiles = @'" + Environment.NewLine + string.Join(Environment.NewLine, selList.OfType<FileFolderDataBase>().Select(f => f.FullPath)) + Environment.NewLine + "'@;");
            // A single-quoted PowerShell string doubles apostrophes, so it's becomes it''s.
            sb.AppendLine("$OCCurrentDir = '" + currentDir.Replace("'", "''") + "';");
            // The inactive pane's blocks are added only when a list or a non-empty folder is
            // available; scripts should not assume those variables exist.
            if (selList2 != null)
            {
                sb.AppendLine("$OCSelectedFilesInactiveBrowser = @'" + Environment.NewLine + string.Join(Environment.NewLine, selList2.OfType<FileFolderDataBase>().Select(f => f.FullPath)) + Environment.NewLine + "'@;");
            }
            if (!string.IsNullOrEmpty(currentDir2))
            {
                sb.AppendLine("$OCCurrentDirInactiveBrowser = '" + currentDir2.Replace("'", "''") + "';");
 
            }
            return sb.ToString();
        }

        /// <summary>
        /// Passes pane state to the child process; the inactive-pane variables are added only when
        /// non-empty. EnvironmentVariables.Add throws on a duplicate name, so this must be called
        /// once on a fresh ProcessStartInfo.
        /// </summary>
        private static void PrepareEnvVariables(ProcessStartInfo psi, string fileList, string currentDir, string fileListOP, string currentDirOP)
        {
            psi.EnvironmentVariables.Add("SELECTED_FILES", fileList);
            psi.EnvironmentVariables.Add("CURRENT_DIR", currentDir);
            if (!string.IsNullOrEmpty(fileListOP))
            {
                psi.EnvironmentVariables.Add("SELECTED_FILES_INACTIVE", fileListOP);
            }
            if (!string.IsNullOrEmpty(currentDirOP))
            {
                psi.EnvironmentVariables.Add("CURRENT_DIR_INACTIVE", currentDirOP);
            }
            psi.EnvironmentVariables.Add("OC_SETTINGS_DIR", SettingsManager.UserSettingsDir);
            psi.EnvironmentVariables.Add("OC_SCRIPTS_DIR", ResourcesHelper.ScriptsDir);
        }

        /// <summary>
        /// Only spaces are removed and letters are lowercased, so "# PS 7" becomes "#ps7" and
        /// selects PowerShell 7. A tab, extra text or an unknown tag on the first line falls back
        /// to CMD.
        /// </summary>
        private static CommandShells GetCommadExecutorV1(string scriptText)
        {
            var firstLine = string.Empty;
            using (StringReader reader = new StringReader(scriptText))
            {
                firstLine = reader.ReadLine();
            }
            if (string.IsNullOrWhiteSpace(firstLine))
            {
                return CommandShells.CMD;
            }
            firstLine = firstLine.Replace(" ", "");

            if (string.IsNullOrWhiteSpace(firstLine)) {
                return CommandShells.CMD;
            }

            switch (firstLine.ToLower())
            {
                case "#ps":
                case "#powershell":
                case "#pwsh":
                    return CommandShells.PowerShell;
                case "#ps7":
                    return CommandShells.PowerShell7;
                case "#wsl":
                case "#bash":
                case "#!/bin/bash":
                    return CommandShells.Terminal;
                default:
                    return CommandShells.CMD;
            }
        }

        private static void RunCommandsPS(string script, string workingDirectory, ProcessStartInfo psi)
        {
            // The marker is found anywhere in the script text, even inside a comment, and switches
            // to a visible window that is not waited on.
            bool redirectOutputMode = !script.Contains("#RUNEXTERNAL");
            using (Process process = new Process())
            {
                if (string.IsNullOrEmpty(psi.FileName)) { psi.FileName = "powershell.exe"; }
                psi.WorkingDirectory = workingDirectory;
                psi.UseShellExecute = false;
                if (redirectOutputMode)
                {
                    // Hidden mode wraps the whole script in one Invoke-Command script block,
                    // passed as a single quoted -Command argument, with output captured for the
                    // log.
                    psi.Arguments = "-WindowStyle Hidden -NoProfile -Command " + GetCommandLineArgumentQuoted("Invoke-Command -ScriptBlock {" + Environment.NewLine + script + Environment.NewLine + "}");
                    psi.StandardOutputEncoding = Encoding.UTF8; ;
                    psi.StandardErrorEncoding = Encoding.UTF8; ;
                    psi.RedirectStandardInput = true;
                    psi.RedirectStandardOutput = true;
                    psi.RedirectStandardError = true;
                    psi.CreateNoWindow = true;
                }
                else
                {
                    // -NoExit keeps the PowerShell window open after the script, so the user can
                    // read its output there; nothing is captured or logged in this mode.
                    psi.Arguments = "-NoExit -NoProfile -Command " + GetCommandLineArgumentQuoted("Invoke-Command -ScriptBlock {" + Environment.NewLine + script + Environment.NewLine + "}");
                }

                process.StartInfo = psi;
                process.Start();
                if (redirectOutputMode)
                {
                    var output = new StringBuilder();
                    var outputerr = new StringBuilder();
                    // Error lines go into both buffers, so the log keeps stdout and stderr in one
                    // stream while the error check below sees stderr alone.
                    process.OutputDataReceived += (sender, e) => output.AppendLine(e.Data);
                    process.ErrorDataReceived += (sender, e) => { output.AppendLine(e.Data); outputerr.AppendLine(e.Data); };

                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    process.WaitForExit();
                    Serilog.Log.Information(output.ToString());
                    // Each stream ends with an event whose Data is null, which appends only a
                    // newline (2 characters). So a length under 3 means nothing was written to
                    // stderr.
                    if (outputerr.Length < 3)
                    {
                        MyEventAggregator.LogMessage2("Script finished. Output in SystemTray > OC icon > Open Log", "");
                    }
                    else
                    {
                        MyEventAggregator.LogErrorWithBrackets(outputerr.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Starts the shell hidden, writes the script to its standard input line by line, waits for
        /// it to exit, then logs the output and reports success or errors. It blocks the caller
        /// until the shell exits.
        /// </summary>
        internal static void RunCommandsByLine(string filename, string args, string cmdLines, string workingDirectory = "", bool elevated = false)
        {
            var process = new Process();

            var startInfo = new ProcessStartInfo();
            startInfo.FileName = filename;
            startInfo.Arguments = args;

            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.StandardErrorEncoding = Encoding.UTF8;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WorkingDirectory = workingDirectory;
            if (elevated)
            {
                startInfo.Verb = "runas";
            }

            process.StartInfo = startInfo;
            process.Start();


            var output = new StringBuilder();
            var outputerr = new StringBuilder();
            process.OutputDataReceived += (sender, e) => output.AppendLine(e.Data);
            process.ErrorDataReceived += (sender, e) => { output.AppendLine(e.Data); outputerr.AppendLine(e.Data); };

            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Disposing the writer closes standard input, which gives the shell end-of-input after
            // the last line, so the wait below can finish.
            using (StreamWriter standardInputWriter = process.StandardInput)
            {
                using (StringReader reader = new StringReader(cmdLines))
                {
                    string commandLine = null;
                    while ((commandLine = reader.ReadLine()) != null)
                    {
                        // Blank lines are skipped; so are lines whose first character is "#",
                        // including header tags like #bash. An indented "#" line is still sent.
                        if (string.IsNullOrWhiteSpace(commandLine))
                        {
                            continue;
                        }
                        if (commandLine.StartsWith("#"))
                        {
                            continue;
                        }
                        if (filename == "wsl")
                        {
                            // WriteLine would end each line with CR LF on Windows; bash would
                            // treat the CR as part of the command, so only LF is written.
                            standardInputWriter.Write(commandLine + "\n");
                        }
                        else
                        {
                            standardInputWriter.WriteLine(commandLine);
                        }
                    }
                }
            }

            // Blocks until the shell exits; RunScript calls this from a worker thread for that
            // reason.
            process.WaitForExit();
            Log.Information(output.ToString());
            if (outputerr.Length < 3)
            {
                if (filename == "wsl")
                {
                    MyEventAggregator.LogMessage2("Script finished.", "");
                }
                else
                {
                    MyEventAggregator.LogMessage2("Script finished. Output in SystemTray > OC icon > Open Log", "");
                }
            }
            else
            {
                MyEventAggregator.LogErrorWithBrackets(outputerr.ToString());
            }
        }

        private static void RunCommandsOLD(string cmds, string workingDirectory = "", CommandShells shell = CommandShells.CMD)
        {
            var process = new Process();

            var startInfo = new ProcessStartInfo();
            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.StandardErrorEncoding = Encoding.UTF8;

            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WorkingDirectory = workingDirectory;

            process.StartInfo = startInfo;
            process.Start();

            var output = new StringBuilder();
            var outputerr = new StringBuilder();
            process.OutputDataReceived += (sender, e) => output.AppendLine(e.Data);
            process.ErrorDataReceived += (sender, e) => { output.AppendLine(e.Data); outputerr.AppendLine(e.Data); };

            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            if (startInfo.Arguments.StartsWith("cmd"))
            {
                using (StreamWriter standardInputWriter = process.StandardInput)
                {
                    using (StringReader reader = new StringReader(cmds))
                    {
                        string commandLine = null;
                        while ((commandLine = reader.ReadLine()) != null)
                        {
                            if (commandLine.StartsWith("#"))
                            {
                                continue;
                            }
                            standardInputWriter.WriteLine(commandLine);
                        }
                    }
                }
            }

            process.WaitForExit();
            Log.Information(output.ToString());
            if (outputerr.Length < 3)
            {
                MyEventAggregator.LogMessage2("Script finished. Output in SystemTray > OC icon > Open Log", "");
            }
            else
            {
                MyEventAggregator.LogErrorWithBrackets(outputerr.ToString());
            }
        }

        private static string ParseRuleScriptFile(string script, string file, string fileslist, string flb1, string flb2)
        {
            // Empty values become visible marker text instead of empty quotes in the command.
            if (string.IsNullOrWhiteSpace(file))
            {
                file = "MISSING_FILENAME";
            }
            if (string.IsNullOrWhiteSpace(flb1))
            {
                flb1 = "ACTIVE_PANE_PATH_EMPTY";
            }
            if (string.IsNullOrWhiteSpace(flb2))
            {
                flb2 = "INACTIVE_PANE_PATH_EMPTY_OR_COLLAPSED";
            }

            // Longer tokens are replaced before their prefixes, because replacing "$Sel" first
            // would turn "$SelNoQuotes" into a quoted path followed by "NoQuotes". The same holds
            // for $CurrentDir, $OpDir and $SelMultiple. Example: with C:\Work as the active pane
            // folder, $CurrentDir becomes "C:\Work" and $CurrentDirNoQuotes becomes C:\Work.
            var allText = script
                .Replace("$SelNoQuotes", file ?? "")
                .Replace("$CurrentDirNoQuotes", flb1 ?? "")
                .Replace("$CurrentFolderNoQuotes", flb1 ?? "")
                .Replace("$OpDirNoQuotes", flb2 ?? "")
                .Replace("$OpFolderNoQuotes", flb2 ?? "")
                .Replace("$SelMultiple", fileslist)
                .Replace("$Sel", "\"" + file + "\"")
                .Replace("$CurrentDir", "\"" + flb1 + "\"")
                .Replace("$CurrentFolder", "\"" + flb1 + "\"")
                .Replace("$OpDir", "\"" + flb2 + "\"")
                .Replace("$OpFolder", "\"" + flb2 + "\"");
            return allText;
        }

        private static string ParseRuleScriptFilePS(string script, string file, string fileslist, string flb1, string flb2)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                file = "MISSING_FILENAME";
            }
            if (string.IsNullOrWhiteSpace(flb1))
            {
                flb1 = "ACTIVE_PANE_PATH_EMPTY";
            }
            if (string.IsNullOrWhiteSpace(flb2))
            {
                flb2 = "INACTIVE_PANE_PATH_EMPTY_OR_COLLAPSED";
            }

            // Same token order as the cmd variant, but values are escaped for PowerShell single
            // quotes; the NoQuotes forms are escaped without the enclosing quotes.
            var allText = script
                .Replace("$SelNoQuotes", GetWithDoubleAppostrophe(file))
                .Replace("$CurrentDirNoQuotes", GetWithDoubleAppostrophe(flb1))
                .Replace("$CurrentFolderNoQuotes", GetWithDoubleAppostrophe(flb1))
                .Replace("$OpDirNoQuotes", GetWithDoubleAppostrophe(flb2))
                .Replace("$OpFolderNoQuotes", GetWithDoubleAppostrophe(flb2))
                .Replace("$SelMultiple", fileslist)
                .Replace("$CurrentDir", "'" + GetWithDoubleAppostrophe(flb1) + "'")
                .Replace("$CurrentFolder", "'" + GetWithDoubleAppostrophe(flb1) + "'")
                .Replace("$OpDir", "'" + GetWithDoubleAppostrophe(flb2) + "'")
                .Replace("$OpFolder", "'" + GetWithDoubleAppostrophe(flb2) + "'");
            // $SelectedFiles names the variable prepended by RunScript; replacing $Sel inside it
            // would break that name, so $Sel is left unreplaced whenever it is present.
            if (!allText.Contains("$SelectedFiles"))
            {
                // only applySel if variable $SelectedFiles was not used
                allText = allText.Replace("$Sel", "'" + GetWithDoubleAppostrophe(file) + "'");
            }

            return allText;
        }
        /// <summary>
        /// Doubles apostrophes for a PowerShell single-quoted string; a null value becomes a
        /// visible marker instead of throwing.
        /// </summary>
        private static string GetWithDoubleAppostrophe(string text)
        {
            if (text == null)
            {
                return "ITEM_NOT_FOUND";
            }
            return text.Replace("'", "''");
        }

        /// <summary>
        /// Quotes the text as one command-line argument by the Windows rules: backslashes before a
        /// quote or the end are doubled and each quote is escaped, so the program reads the text
        /// unchanged. Example: say "a b" becomes "say \"a b\"".
        /// </summary>
        private static string GetCommandLineArgumentQuoted(string text)
        {
            // Each run of backslashes before a quote is doubled and the quote escaped, e.g. a\"b
            // becomes a\\\"b, so it parses back as a\"b.
            string escaped = Regex.Replace(text, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they cannot escape the closing quote that is
            // added next, e.g. C:\dir\ becomes "C:\dir\\".
            escaped = Regex.Replace(escaped, @"(\\+)\z", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// POSIX single quoting: each apostrophe closes the quote, adds an escaped one and reopens,
        /// so it's becomes 'it'\''s'; null gives ''.
        /// </summary>
        private static string GetShellSingleQuoted(string text)
        {
            return "'" + (text ?? "").Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Joins the selected paths as single-quoted bash words separated by spaces; an empty
        /// selection gives an empty string.
        /// </summary>
        private static string SelectionToStringOfPathsSh(System.Collections.IList selected)
        {
            var list = new List<string>();
            foreach (var item in selected)
            {
                var fi = item as FileFolderDataBase;
                if (fi != null)
                {
                    list.Add(GetShellSingleQuoted(fi.FullPath));
                }
            }
            return String.Join(" ", list);
        }

        private static string ParseRuleScriptFileSh(string script, string file, string fileslist, string flb1, string flb2)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                file = "MISSING_FILENAME";
            }
            if (string.IsNullOrWhiteSpace(flb1))
            {
                flb1 = "ACTIVE_PANE_PATH_EMPTY";
            }
            if (string.IsNullOrWhiteSpace(flb2))
            {
                flb2 = "INACTIVE_PANE_PATH_EMPTY_OR_COLLAPSED";
            }

            // NoQuotes values go in raw; the quoted forms use bash single quotes.
            var values = new Dictionary<string, string>
            {
                { "$SelNoQuotes", file },
                { "$CurrentDirNoQuotes", flb1 },
                { "$CurrentFolderNoQuotes", flb1 },
                { "$OpDirNoQuotes", flb2 },
                { "$OpFolderNoQuotes", flb2 },
                { "$SelMultiple", fileslist ?? "" },
                { "$Sel", GetShellSingleQuoted(file) },
                { "$CurrentDir", GetShellSingleQuoted(flb1) },
                { "$CurrentFolder", GetShellSingleQuoted(flb1) },
                { "$OpDir", GetShellSingleQuoted(flb2) },
                { "$OpFolder", GetShellSingleQuoted(flb2) }
            };
            // A single regex pass: each alternative is tried in order, so longer names such as
            // SelNoQuotes win over Sel. Inserted values are not scanned again, so a path
            // containing "$OpDir" stays literal.
            return Regex.Replace(script,
                @"\$(SelNoQuotes|CurrentDirNoQuotes|CurrentFolderNoQuotes|OpDirNoQuotes|OpFolderNoQuotes|SelMultiple|Sel|CurrentDir|CurrentFolder|OpDir|OpFolder)",
                m => values[m.Value]);
        }


        /// <summary>
        /// Runs the whole command line in one cmd /c and does not wait for it.
        /// </summary>
        private static void RunCommandsAsOne(string commands, bool elevated)
        {
            var process = new Process();

            var startInfo = new ProcessStartInfo();
            startInfo.FileName = "cmd.exe";
            startInfo.Arguments = "/c \"" + commands + "\"";

            // Shell execution is needed so the runas verb can raise an elevation prompt.
            startInfo.UseShellExecute = true;
            startInfo.CreateNoWindow = true;
            if (elevated)
            {
                startInfo.Verb = "runas";
            }
            process.StartInfo = startInfo;
            process.Start();
        }

        /// <summary>
        /// Warns the user with a blocking message, records the event, then starts an elevated
        /// permission reset on the executable's folder.
        /// </summary>
        internal static void FixSettingsDir()
        {
            MessageBox.Show("There is an issue with Settings folder permissions. Program will now require admin permission to fix it");
            Telemetry.TrackException(new Exception("Fixing settings dir"));
            try
            {
                FixPermissions(SettingsManager.ExeFolder());
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                MyEventAggregator.LogError2(ex.Message, "");
            }
        }


        /// <summary>
        /// Shared executor cache, filled by InitScriptExecutors; the list order decides which entry
        /// wins when several match.
        /// </summary>
        public static List<ScriptExecutor> ScriptExecutorsList = new List<ScriptExecutor>();

        public static ScriptExecutor GetScriptExecutor(string scriptPath, string scriptText)
        {
            InitScriptExecutors();

            // First we must look if executor is override in header
            var firstLine = string.Empty;
            using (StringReader reader = new StringReader(scriptText))
            {
                firstLine = reader.ReadLine();
            }
            // The whole first line, with spaces removed, must equal a tag (case-insensitive), so
            // "# ps7" matches a tag of #PS7 but "#PS7 extra" matches nothing.
            if (!string.IsNullOrWhiteSpace(firstLine))
            {
                var tag = firstLine;
                tag = tag.Replace(" ", "");
                foreach (var item in ScriptExecutorsList)
                {
                    if (item.HeaderTagsList.Any(ext => string.Equals(ext, tag, StringComparison.OrdinalIgnoreCase)))
                    {
                        return item;
                    }
                }
            }
            // By extension
            var sExtension = Path.GetExtension(scriptPath);
            sExtension = sExtension.TrimStart('.');
            foreach (var item in ScriptExecutorsList)
            {
                if (item.ExtensionsList?.Any(ext => string.Equals(ext, sExtension, StringComparison.OrdinalIgnoreCase)) == true)
                {
                    return item;
                }
            }

            return null;
        }

        private static void InitScriptExecutors()
        {
            // Only an empty cache triggers loading, so later calls cost nothing. A file that
            // deserializes to an empty list is loaded again on the next call.
            if (ScriptExecutorsList.Count == 0)
            {
                var list = LoadExecutors();
                // A list read from the file replaces the defaults completely.
                if (list != null)
                {
                    ScriptExecutorsList = list;
                    return;
                }
                // Defaults: .ps1, .py and .bat are matched by extension, while the pwsh and wt
                // entries respond only to header tags.
                ScriptExecutorsList.Add(new ScriptExecutor() { Executable = "powershell.exe", HeaderTags = "#PS", Extensions = "ps1", Arguments = "-NoExit -NoProfile -File \"SCRIPT_PATH\"" });
                ScriptExecutorsList.Add(new ScriptExecutor() { Executable = "pwsh.exe", HeaderTags = "#PS7,#PWSH", Arguments = "-NoExit -NoProfile -File \"SCRIPT_PATH\"" });
                ScriptExecutorsList.Add(new ScriptExecutor() { Executable = "wt.exe", HeaderTags = "#WT", Arguments = "powershell -NoExit -File \"SCRIPT_PATH\"" });
                ScriptExecutorsList.Add(new ScriptExecutor() { Executable = "python.exe", HeaderTags = "#PY,#PYTHON", Extensions = "py", Arguments = "\"SCRIPT_PATH\"" });
                ScriptExecutorsList.Add(new ScriptExecutor() { Executable = "cmd.exe", HeaderTags = "#CMD", Extensions = "bat", Arguments = "/K \"SCRIPT_PATH\"" });
                // The defaults are written out, so the file can be edited. This also replaces a
                // file that was missing or could not be parsed.
                SaveExecutorsJsonFile(SettingsManager.ScriptExecutorsFullPath);
            }
        }

        /// <summary>
        /// Returns null when the file is missing, fails to read or parse (the error is logged), or
        /// contains JSON null.
        /// </summary>
        private static List<ScriptExecutor> LoadExecutors()
        {
            try
            {
                var jsonfile = SettingsManager.ScriptExecutorsFullPath;
                if (cHelperFiles.FileExists(jsonfile))
                {
                    string json = Alphaleonis.Win32.Filesystem.File.ReadAllText(jsonfile);
                    var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ScriptExecutor>>(json);
                    return list;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            return null;
        }

        private static void SaveExecutorsJsonFile(string filePath)
        {
            // Indented JSON keeps the saved file readable for editing by hand.
            string json = JsonConvert.SerializeObject(ScriptExecutorsList, Formatting.Indented);
            Alphaleonis.Win32.Filesystem.File.WriteAllText(filePath, json);
        }

    }
}
