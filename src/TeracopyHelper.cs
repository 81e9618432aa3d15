/*
 * Checks whether teracopy.exe is installed and starts it with an operation, one or more sources
 * and a destination. A single source goes on the command line. Several sources are written to a
 * temporary list file whose path is passed with a leading "*". With detailed logging on, it waits
 * for the process and logs its output. Otherwise it returns at once, and the list file is removed
 * when the process exits.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;


namespace Melratra
{
    class TeracopyHelper
    {
        /// <summary>
        /// Looks for the executable under the Program Files folder, then accepts any PATH entry
        /// containing "teracopy" in any case. In a 32-bit process, GetFolderPath returns the x86
        /// Program Files folder.
        /// </summary>
        internal static bool IsTeracopyInstalled()
        {
            string teraPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolderOption.DoNotVerify), "teracopy", "teracopy.exe");
            if (cHelperFiles.FileExists(teraPath))
            {
                return true;
            }
            string envPath = Environment.GetEnvironmentVariable("path").ToLower();
            if (envPath.Contains("teracopy"))
            {
                return true;
            }
            return false;
        }

        internal static void AddFiles(StringCollection list, string destination, string operation)
        {
            var s = new Process();
            var startInfo = new ProcessStartInfo();

            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            var workingDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolderOption.DoNotVerify),
                                                 "teracopy");
            // The working directory falls back to the temp folder when the install folder is
            // missing.
            if (cHelperFiles.DirectoryExists(workingDir))
            {
                startInfo.WorkingDirectory = workingDir;
            }
            else
            {
                startInfo.WorkingDirectory = Path.GetTempPath();
            }
            string teraExe = Path.Combine(workingDir, "teracopy.exe");
            // When the executable is not at the install path, only its bare name is given, and
            // Process.Start has to find it.
            startInfo.FileName = cHelperFiles.FileExists(teraExe) ? teraExe : "teracopy.exe";

            // The single-source branch has no try/catch, so a failure to start propagates to the
            // caller.
            if (list.Count == 1)
            {
                //trailing "\" is doubled so paths like "C:\" or a OneDrive root folder keep their closing quote

                startInfo.Arguments = operation + " \"" + DoubleTrailingBackslashes(@list[0])
                + "\" \"" + DoubleTrailingBackslashes(destination) + "\"";

                s.StartInfo = startInfo;
                if (Properties.Settings.Default.LogDetailedMessages)
                {
                    // Output is read only when both streams are redirected before Start. Standard
                    // output is read to the end before standard error.
                    s.StartInfo.RedirectStandardOutput = true;
                    s.StartInfo.RedirectStandardError = true;
                    s.Start();
                    string stdOutput = s.StandardOutput.ReadToEnd();
                    if (!string.IsNullOrEmpty(stdOutput))
                    {
                        Serilog.Log.Information(stdOutput);
                    }
                    string errOutput = s.StandardError.ReadToEnd();
                    if (!string.IsNullOrEmpty(errOutput))
                    {
                        MyEventAggregator.LogError2("TeraCopy: " + errOutput,"");
                        Serilog.Log.Information(errOutput);
                    }
                    s.WaitForExit();
                }
                else
                {
                    s.Start();
                }
            }
            else // multiple files
            {

                // The list file gets a random name in the temp folder, so parallel calls don't
                // share one.
                string fileTemp = Path.Combine(Path.GetTempPath(),
                    GetRandomTempName());

                try
                {
                    string[] array = new string[list.Count];
                    list.CopyTo(array, 0);

                    string multipleSourcesLines = String.Join(Environment.NewLine, array);

                    // The list file holds one path per line, in UTF-16.
                    File.WriteAllText(fileTemp, multipleSourcesLines, Encoding.Unicode);

                    startInfo.Arguments = operation + " *\"" + fileTemp + "\" \"" + DoubleTrailingBackslashes(destination) + "\"";

                    s.StartInfo = startInfo;
                    if (Properties.Settings.Default.LogDetailedMessages)
                    {
                        s.StartInfo.RedirectStandardOutput = true;
                        s.StartInfo.RedirectStandardError = true;
                        s.Start();
                        string stdOutput = s.StandardOutput.ReadToEnd();
                        if (!string.IsNullOrEmpty(stdOutput))
                        {
                            Serilog.Log.Information(stdOutput);
                        }
                        string errOutput = s.StandardError.ReadToEnd();
                        if (!string.IsNullOrEmpty(errOutput))
                        {
                            MyEventAggregator.LogError2("TeraCopy: " + errOutput,"");
                            Serilog.Log.Information(errOutput);
                        }
                        s.WaitForExit();
                        FileOperationsShell.RemoveTempFile(fileTemp);
                    }
                    else
                    {
                        // Exited fires only if EnableRaisingEvents is set before Start; the
                        // handler then deletes the list file.
                        s.EnableRaisingEvents = true;
                        s.Exited += (o, e) => FileOperationsShell.RemoveTempFile(fileTemp);
                        s.Start();
                    }

                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Error starting TeraCopy");
                    Telemetry.TrackException(ex);
                    // The list file is removed even when writing it or starting the process
                    // failed.
                    FileOperationsShell.RemoveTempFile(fileTemp);
                }

            }
        }

        /// <summary>
        /// Adds one backslash for each trailing one: "C:\" becomes "C:\\" and "D:\a\\" becomes
        /// "D:\a\\\\". A quote right after 2n backslashes is read as closing the argument, with n
        /// backslashes kept. Null and empty come back unchanged.
        /// </summary>
        private static string DoubleTrailingBackslashes(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            return path + new string('\\', path.Length - path.TrimEnd('\\').Length);
        }

        /// <summary>
        /// Prefixes a random name from Path.GetRandomFileName, e.g. "Teracopy" plus something like
        /// "x4k2bq1r.zpf".
        /// </summary>
        public static string GetRandomTempName()
        {
            return "Teracopy" + Path.GetRandomFileName();
        }
    }
}
