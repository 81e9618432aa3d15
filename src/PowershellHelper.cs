/*
 * Runs PowerShell script text in one of three ways. Run uses an in-process PowerShell instance
 * through Invoke-Command and prints each result to the console. Run2 uses a freshly opened
 * runspace and returns the results as text. Run3 starts a separate powershell.exe with redirected
 * streams and echoes its lines to the console. The methods share no state, so each call stands
 * alone.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;

namespace Melratra {
    class PowershellHelper {
        /// <summary>
        /// The text becomes a ScriptBlock passed to Invoke-Command, so it runs in the instance's
        /// default runspace; null pipeline entries are skipped when printing.
        /// </summary>
        internal static void Run(string script) {
			using (PowerShell ps = PowerShell.Create()) {
				ps.AddCommand("Invoke-Command");
				ps.AddParameter("ScriptBlock", ScriptBlock.Create(script));
				Collection<PSObject> results = ps.Invoke();
				foreach (PSObject obj in results) {
					if (obj != null) {
						Console.WriteLine(obj.ToString());
					}
				}
			}
		}
        /// <summary>
        /// Returns one line per result, in pipeline order. If Invoke throws, the exception details
        /// appear in a message box and an empty string is returned instead of partial output.
        /// </summary>
        internal static string Run2(string scriptText) {
            Runspace runspace = RunspaceFactory.CreateRunspace();
            runspace.Open();
            PowerShell pipeline = PowerShell.Create();
            pipeline.Runspace = runspace;
            pipeline.AddScript(scriptText);
            Collection<PSObject> results = null;
            try {
                results = pipeline.Invoke();
            }catch(System.Exception ex) {
                System.Windows.MessageBox.Show(ex.InnerException + " - "+ex.Message + " - "+ ex.Source + " - "+ex.StackTrace + " - "+ ex.TargetSite + " - " + ex.Data);
                return "";
            }
            runspace.Close();
            StringBuilder stringBuilder = new StringBuilder();
            foreach (PSObject obj in results) {
                // Convert.ToString gives an empty string for a null entry, so a null result still
                // adds an empty line.
                stringBuilder.AppendLine(Convert.ToString(obj));
            }
            return stringBuilder.ToString();
        }
        internal static void Run3(string script, string workingDirectory) {
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "powershell.exe";
            // The script is wrapped in braces, so "dir" becomes "Invoke-Command -scriptblock
            // {dir}". -EncodedCommand expects Base64 of UTF-16LE text, which Encoding.Unicode
            // produces, so quotes in the script need no command-line escaping.
            string command = "Invoke-Command -scriptblock {" + script + "}";
            startInfo.Arguments = "-EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(command));
            startInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
            startInfo.StandardErrorEncoding = System.Text.Encoding.UTF8;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            // Stream redirection requires UseShellExecute to be false.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WorkingDirectory = workingDirectory;

            process.StartInfo = startInfo;
            process.Start();
            StringBuilder output = new StringBuilder();
            StringBuilder outputerr = new StringBuilder();
            // Handlers are attached before BeginOutputReadLine and BeginErrorReadLine start the
            // async reads, and they run on pool threads. Error lines go into both builders, so
            // output holds stdout and stderr interleaved. At end of stream e.Data is null, and
            // AppendLine then adds only a newline.
            process.OutputDataReceived += (sender, e) => {
                          output.AppendLine(e.Data);
				Console.WriteLine(e.Data);
                      };
            process.ErrorDataReceived += (sender, e) => {
                output.AppendLine(e.Data);
                outputerr.AppendLine(e.Data);
				Console.WriteLine(e.Data);
			};
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // With no timeout this blocks until the process exits and the async readers reach end
            // of stream.
            process.WaitForExit();

        }
    }
}
