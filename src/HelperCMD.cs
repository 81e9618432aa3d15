/*
 * Launches an external shell in a given folder: cmd.exe, Windows PowerShell, PowerShell 7, Windows
 * Terminal, a user-configured executable, or WSL. OpenCommandLine is the entry point. It ignores
 * empty paths, sends paths that cHelperFiles.IsWSL accepts to OpenWSL, and passes all others to
 * OpenCMD with the shell chosen in settings. Argument templates come from application settings,
 * where the $CurrentPath token is replaced by the folder. A shell is started with the runas verb
 * when the caller asks for elevation or when either Ctrl key is held at launch. Launch failures
 * are caught and reported through MyEventAggregator.LogError2 instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.Management.Automation;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Melratra.Properties;
using Serilog;

namespace Melratra
{
    class HelperCMD
    {
        /// <summary>
        /// Each case builds its own start info. Disposing the Process right after Start only
        /// releases the handle; the launched shell keeps running. A shell value not listed falls to
        /// default and does nothing.
        /// </summary>
        internal static void OpenCMD(string path, CommandShells shellToOpen, bool elevated = false)
        {
            switch (shellToOpen)
            {

                case CommandShells.PowerShell:
                    try
                    {
                        ProcessStartInfo shell = new ProcessStartInfo()
                        {
                            FileName = "powershell.exe",

                        };
                        // Reading the keyboard here lets a Ctrl+click elevate even when the caller
                        // passes elevated as false. If the start fails or the elevation prompt is
                        // declined, the exception lands in the catch below.
                        if (elevated || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            shell.Verb = "Runas";
                        }

                        // Only the $CurrentPath token is replaced, and no quotes are added, so the
                        // template itself must quote it for folders with spaces. For example, with
                        // the folder C:\My Files, a template containing "$CurrentPath" in quotes
                        // becomes "C:\My Files".
                        string arguments = Melratra.Properties.Settings.Default.PowershellArguments.Replace(@"$CurrentPath", path);
                        shell.Arguments = arguments;

                        using (Process p = new Process())
                        {
                            p.StartInfo = shell;
                            p.Start();
                        }
                    }
                    catch (Exception)
                    {
                        // The error message is filled with the shell type stored in settings, not
                        // with the shellToOpen argument.
                        MyEventAggregator.LogError2(Resources.MSG_E_CommandShellOpenFail, Melratra.Properties.Settings.Default.CommandShell.ToString());
                    }
                    break;

                // Works like the PowerShell case, with the same PowershellArguments template, but
                // starts pwsh.exe and also writes the exception message to the Serilog log.
                case CommandShells.PowerShell7:
                    try
                    {
                        ProcessStartInfo shell = new ProcessStartInfo()
                        {
                            FileName = "pwsh.exe",

                        };
                        if (elevated || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            shell.Verb = "Runas";
                        }

                        string arguments = Melratra.Properties.Settings.Default.PowershellArguments.Replace(@"$CurrentPath", path);
                        shell.Arguments = arguments;

                        using (Process p = new Process())
                        {
                            p.StartInfo = shell;
                            p.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message);
                        MyEventAggregator.LogError2(Resources.MSG_E_CommandShellOpenFail, Melratra.Properties.Settings.Default.CommandShell.ToString());
                    }
                    break;
                case CommandShells.CMD:
                    try
                    {
                        using (Process p = new Process())
                        {

                            p.StartInfo.FileName = "cmd.exe";
                            if (elevated || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                p.StartInfo.Verb = "runas";
                            }
                            // /k keeps the window open after cd runs, and the quotes keep paths
                            // with spaces together. WorkingDirectory also starts the process in
                            // the folder, which covers a folder on another drive, where cd without
                            // /d would not switch drives.
                            p.StartInfo.Arguments = "/k cd \"" + path.ToString() + "\"";
                            p.StartInfo.WorkingDirectory = path.ToString();
                            p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                            p.Start();
                        }

                    }
                    catch
                    {

                        MyEventAggregator.LogError2(Resources.MSG_E_CommandShellOpenFail, Melratra.Properties.Settings.Default.CommandShell.ToString());
                    }
                    break;

                case CommandShells.Terminal:
                    try
                    {
                        ProcessStartInfo shell = new ProcessStartInfo()
                        {
                            FileName = "wt.exe",

                        };
                        if (elevated || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            shell.Verb = "Runas";
                        }

                        // By default the path is wrapped in quotes. A three-character path such as
                        // C:\ is inserted without quotes, so no backslash sits directly before a
                        // closing quote. A one-character path drops all arguments, so wt.exe opens
                        // with its own defaults.
                        string arguments= Melratra.Properties.Settings.Default.TerminalArguments.Replace(@"$CurrentPath", "\"" + path + "\"");
                        if (path.Length == 3)
                        {
                            arguments = Melratra.Properties.Settings.Default.TerminalArguments.Replace(@"$CurrentPath", path ?? "");
                        }
                        else if (path.Length == 1)
                        {
                            arguments = "";
                        }
                        shell.Arguments = arguments;

                        using (Process p = new Process())
                        {
                            p.StartInfo = shell;
                            p.Start();
                        }
                    }
                    catch
                    {
                        MyEventAggregator.LogError2(Resources.MSG_E_CommandShellOpenFail, Melratra.Properties.Settings.Default.CommandShell.ToString());
                    }
                    break;


                case CommandShells.Custom:
                    try
                    {
                        // An empty setting shows a message box, and break leaves the switch
                        // without starting anything.
                        if (string.IsNullOrEmpty(Melratra.Properties.Settings.Default.CustomShellArguments))
                        {
                            System.Windows.MessageBox.Show("Custom path shell is not defined in Settings");
                            break;
                        }
                            using (Process p = new Process())
                        {
                            // The setting must contain ".exe" somewhere, in any letter case.
                            // Otherwise the exception thrown below goes to the catch, which sends
                            // both it and the setting's text to telemetry.
                            int offset = Melratra.Properties.Settings.Default.CustomShellArguments.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                            if (offset == -1)
                            {
                                throw new Exception(Melratra.Properties.Settings.Default.CustomShellArguments + " not pointing to .exe");
                            }
                            if (elevated || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                p.StartInfo.Verb = "runas";
                            }

                            // Splits the setting into the executable path and the argument string.
                            // For example, "C:\Tools\sh.exe" in quotes followed by --login
                            // $CurrentPath gives C:\Tools\sh.exe and "--login $CurrentPath". If
                            // the regex does not match, null comes back and reading Item1 throws
                            // into the catch.
                            var split= ExtractExePathAndArgs(Melratra.Properties.Settings.Default.CustomShellArguments);
                            p.StartInfo.FileName = split.Item1;
                            // Quotes may be stored in settings as the XML entity &quot;, so they
                            // are turned back into real quotes first.
                            var customArguments = split.Item2.Replace(@"&quot;", @""""); 
                            // The folder is inserted in quotes, and any doubled quotes are then
                            // collapsed to one. So a template that already quotes $CurrentPath
                            // first becomes ""C:\x"" and then "C:\x", while an unquoted token ends
                            // up as "C:\x".
                            customArguments= customArguments.Replace(@"$CurrentPath", "\"" + path + "\"").Replace(@"""""",@""""); 
                            p.StartInfo.Arguments = customArguments;
                            p.StartInfo.WorkingDirectory = path.ToString();
                            p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                            p.Start();
                        }

                    }
                    catch (Exception ex)
                    {
                        // Besides the exception itself, the raw custom command line is sent to
                        // telemetry as a second exception.
                        Telemetry.TrackException(ex);
                        Telemetry.TrackException(new Exception("Properties.Settings.Default.CustomShellArguments: " + Properties.Settings.Default.CustomShellArguments));

                        MyEventAggregator.LogError2(Resources.MSG_E_CommandShellOpenFail, Melratra.Properties.Settings.Default.CommandShell.ToString());
                    }
                    break;


                default:

                    break;

            }

        }

        /// <summary>
        /// The path group is the shortest run of non-quote characters ending in .exe, optionally
        /// inside quotes. Whatever follows, trimmed, becomes the argument string. An unquoted path
        /// with spaces still splits at the first .exe, so C:\Program Files\x.exe -a gives
        /// "C:\Program Files\x.exe" and "-a". With no .exe present, it returns null.
        /// </summary>
        public static Tuple<string, string> ExtractExePathAndArgs(string commandLine)
        {
            

            Regex regex = new Regex("^\"?(?<path>[^\"]+?\\.exe)\"?(?<args>.*)", RegexOptions.IgnoreCase);
            Match m = regex.Match(commandLine);
            if (m.Success)
            {
                string path = m.Groups["path"].Value;
                string args = m.Groups["args"].Value.Trim();
                return new Tuple<string, string>(path, args);
            }
            return null;
        }
        /// <summary>
        /// The command follows -command as given, without extra quoting. The method returns true as
        /// soon as the process starts, without waiting for it or reading its exit code; any start
        /// failure returns false.
        /// </summary>
        internal static bool RunPowershellCommand(string command)
        {
            try
            {
                ProcessStartInfo shell = new ProcessStartInfo()
                {
                    FileName = "powershell.exe",

                };

                string arguments = command;
                shell.Arguments = " -command " + command;

                using (Process p = new Process())
                {
                    p.StartInfo = shell;
                    p.Start();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A \\wsl.localhost\&lt;distro&gt;\... or \\wsl$\&lt;distro&gt;\... path selects that
        /// distro and turns the rest into a Linux path. A drive path is mapped under /mnt.
        /// </summary>
        internal static void OpenWSL(string path, bool elevated = false)
        {
            try
            {
                string distroName = null;
                string linuxPath = string.Empty;
                // Group 2 is the distro name and group 4 is the rest after its backslash. For
                // example, \\wsl$\Ubuntu\home\me gives distro Ubuntu and the Linux path /home/me
                // once backslashes are flipped. With no rest, group 4 is empty and the path
                // becomes /.
                string pattern = @"^\\\\(wsl\.localhost|wsl\$)\\([^\\]+)(\\(.*))?$";
                distroName = null;

                Match match = Regex.Match(path, pattern);

                if (match.Success)
                {                    
                        distroName = match.Groups[2].Value;
                        linuxPath = "/" +  match.Groups[4].Value;
                    }
                else
                {
                    // A drive path longer than four characters, such as D:\src\app, becomes
                    // /mnt/d/src/app. Shorter ones such as D:\ stay as given and only have their
                    // backslashes flipped, giving D:/.
                    if (path.Length > 4 && path[1] == ':')
                    {
                        path = "/mnt/" + path[0].ToString().ToLower() + path.Substring(2);
                    }
                    linuxPath = path;
                }
                linuxPath = linuxPath.Replace('\\', '/');

                // Without a distro name, no -d switch is passed, so wsl opens its default distro.
                string wslDistro = string.IsNullOrEmpty(distroName) ? "" : " -d " + distroName;
                
                // For example, this yields --cd "/home/me" -d Ubuntu.
                string arguments = $"--cd \"{linuxPath}\"{wslDistro}";

                ProcessStartInfo shell = new ProcessStartInfo()
                {
                    FileName = "wsl",
                  

                };
                if (elevated || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    shell.Verb = "Runas";
                }
                shell.Arguments = arguments;

                using (Process p = new Process())
                {
                    p.StartInfo = shell;
                    p.Start();
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                MyEventAggregator.LogError2(Resources.MSG_E_CommandShellOpenFail, Melratra.Properties.Settings.Default.CommandShell.ToString());
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// A null or empty path returns without opening anything or reporting an error.
        /// </summary>
        internal static void OpenCommandLine(string path, bool elevated = false)
        {
            if (string.IsNullOrEmpty(path)) {
                return;
            }

            if (cHelperFiles.IsWSL(path))
            {
                OpenWSL(path, elevated);
                return;
            }

            OpenCMD(path, Properties.Settings.Default.CommandShell, elevated);
        }
    }
}
