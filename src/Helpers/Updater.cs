/*
 * Checks for, downloads and launches application updates in a way chosen by
 * MainSettings.Instance.ProgramRelease. Updater.CheckForNewerVersion compares against the latest
 * published version and then either prompts on old betas, logs an update notice at most once a
 * day, or stays quiet. UpdaterClickOnce drives the ClickOnce deployment API on a background task.
 * UpdaterPortable downloads a zip and runs an embedded PowerShell script, downloads an MSI and
 * starts msiexec, or starts a separate updater executable. The UpdateToVersionAhead user setting
 * is shared between these paths: it forces notices every time and adds /latest to the updater's
 * arguments.
 */
using Melratra.Properties;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace Melratra.Helpers
{
	internal class Updater
	{
		/// <summary>
		/// Returns true when an update was found and handled: the aged-beta dialog was shown, or a
		/// standalone or installed build passed the LicHelper check, whether or not the daily
		/// notice appeared. It returns false when auto-update is off, no version is reported,
		/// LicHelper.CheckIfPir() is true, or the release is ClickOnce or any other kind.
		/// </summary>
		internal static async Task<bool> CheckForNewerVersion()
		{
			if (!MainSettings.CanAutoUpdate)
				return false;

			string? newversion = await cHelper.GetLatestVersionNumber(false);

            if (!String.IsNullOrEmpty(newversion))
            {
                if (MainSettings.IsBeta)
                {
                    // Betas get the dialog only when lastupdate is at least 10 days old. For
                    // example, 12 days ago prompts, while 3 days falls through to the normal
                    // notice path. The result is true whatever the user answers.
                    if (DateTime.Now - MainSettings.Instance.lastupdate >= TimeSpan.FromDays(10))
                    {
                        string str = "This beta version is over 10 days old.<br/>Do you want to install the lastest update now?";
                        SimpleMessageBox msg = new(str, MessageBoxButton.YesNo, null);
                        bool? result = msg.ShowDialog();
                        if (result == true)
                        {
                            WindowManager.Instance?.TryUpdate(true);
                        }
                        return true;
                    }
                }

                // Falls back to "0" when the entry assembly or its version is unavailable, so the
                // notice reads, for example, " (0 -> 2.5.1)".
                String myversion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0";

                string updateMessage = $" ({myversion} -> {newversion})";

                if (MainSettings.Instance.ProgramRelease == ProgramReleases.StandAlone || MainSettings.Instance.ProgramRelease == ProgramReleases.Installed)
                {
                    if (LicHelper.CheckIfPir())
                        return false;

                    if (ShouldShowUpdateMessage())
                        MyEventAggregator.LogError2(Resources.MSG_I_UpdateAvailableForPortableVersion + updateMessage, "");
                    return true;
                }
                if (MainSettings.Instance.ProgramRelease == ProgramReleases.ClickOnce)
                {
                    MyEventAggregator.LogException("Update available. Please get Portable version instead from https://updates.example");
                }
                else
                {
                    if (ShouldShowUpdateMessage())
                        MyEventAggregator.LogError2(Resources.MSG_I_UpdateAvailableForStoreVersion, "");
                }
            }
			return false;
		}

        /// <summary>
        /// Allows one notice per calendar day: the first call on a new date stamps LastUpdateCheck
        /// with today and returns true, and later calls that day return false. UpdateToVersionAhead
        /// makes every call return true, and any settings exception yields false.
        /// </summary>
        private static bool ShouldShowUpdateMessage()
        {
            try
            {
                if (Melratra.Properties.Settings.Default.LastUpdateCheck.Date != DateTime.Now.Date
                    || Melratra.Properties.Settings.Default.UpdateToVersionAhead)
                {
                    Melratra.Properties.Settings.Default.LastUpdateCheck = DateTime.Now.Date;
                    return true;
                }
            }
            catch { }
            return false;
        }
	}

	internal class UpdaterClickOnce
	{
		/// <summary>
		/// Starts the ClickOnce check on a thread-pool task and returns false at once. The task's
		/// bool result is never observed, so progress reaches the user only through the messages
		/// raised inside the task.
		/// </summary>
		internal static bool Update(WindowManager wm)
		{
#pragma warning disable CS4014
			Task.Run(() =>
			{
				System.Deployment.Application.UpdateCheckInfo? info = null;
				if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
				{
					Telemetry.TrackEvent("Update", new System.Collections.Generic.Dictionary<string, string>() { { "ClickOnce", "Getting update" } });
					System.Deployment.Application.ApplicationDeployment ad;
					ad = System.Deployment.Application.ApplicationDeployment.CurrentDeployment;
					MyEventAggregator.InfoMessage("Verifying update...");
					try
					{
						// Each listed failure of the detailed check is reported and logged, then
						// ends the task. info is read only after this call succeeds.
						info = ad.CheckForDetailedUpdate();
					}
					catch (System.Deployment.Application.DeploymentDownloadException dde)
					{
						MyEventAggregator.LogException("Download error. No network connection?");
						Serilog.Log.Error(dde.ToString());
						return false;
					}
					catch (System.Deployment.Application.InvalidDeploymentException ide)
					{
						MyEventAggregator.LogException("Error: " + ide.Message.ToString());
						Serilog.Log.Error(ide.ToString());
						return false;
					}
					catch (InvalidOperationException ioe)
					{
						MyEventAggregator.LogException("Error: " + ioe.Message.ToString());
						Serilog.Log.Error(ioe.ToString());
						return false;
					}

					if (info.UpdateAvailable)
					{
						MyEventAggregator.InfoMessage("Update available. Updating...");
						try
						{
							// When Update returns true, the window manager is asked to close; a
							// failure to close is only logged.
							if (ad.Update())
							{
								Log.Information("Updated clickonce; restarting...");
								try
								{
									wm.TryClose();
                                }
                                catch (Exception ex)
								{
									Log.Error(ex, "Error restarting ClickOnce after update");
								}
							}
							else
								Log.Information("Didn't update");
						}
						catch (System.Deployment.Application.DeploymentDownloadException dde)
						{
							MyEventAggregator.LogException("Error: " + dde.Message.ToString());
							Serilog.Log.Error(dde.ToString());
						}
						return false;
					}
					else
						return true;
                }
				else
					return false;
			});
#pragma warning restore CS4014
			return false;
		}
	}

	internal class UpdaterPortable
	{
		/// <summary>
		/// Downloads the zip for the version reported by cHelper.GetLatestVersionNumber, forwarding
		/// getVerAhead to it. The file name is built as Melratra + version + .zip, so version 2.5.1
		/// gives Melratra2.5.1.zip. It returns false for an empty version or any download error,
		/// which is also reported and sent to telemetry.
		/// </summary>
		private async Task<bool> DownloadUpdate(String destination, bool getVerAhead)
		{
			MyEventAggregator.LogMessage2(Resources.MSG_I_UpdateDownloading, "");

			var newversion = await cHelper.GetLatestVersionNumber(getVerAhead);
			if (string.IsNullOrEmpty(newversion))
				return false;

			var downloadLink = "https://updates.example/Melratra" + newversion + ".zip";

			try
			{
				using (System.Net.WebClient client = new System.Net.WebClient())
				{
					await client.DownloadFileTaskAsync(downloadLink, destination);
				}
				Telemetry.TrackEvent("Update", new System.Collections.Generic.Dictionary<string, string>() { { "Portable", "Downloaded" } });
			}
			catch (Exception ex)
			{
                MyEventAggregator.LogMessage2(Resources.MSG_E_UpdateDownloadError, ex.Message);
                Log.Error(ex, "Update download error");
				Telemetry.TrackEvent("Update", new System.Collections.Generic.Dictionary<string, string>() { { "Portable", "Failed" + ex.Message } });

				return false;
			}
			return true;
		}

		/// <summary>
		/// Launches melratraupdater.exe from the program folder without waiting for it. Installed
		/// builds set the runas verb, and UpdateToVersionAhead passes /latest. A start failure goes
		/// to telemetry and gives false.
		/// </summary>
		internal bool StartMelratraUpdater()
		{
			try
			{
				string updaterPath = Path.Combine(ResourcesHelper.ProgramDir, "melratraupdater.exe");
				ProcessStartInfo startInfo = new();
				startInfo.FileName = updaterPath;
				if (MainSettings.Instance.ProgramRelease == ProgramReleases.Installed)
				{
					startInfo.Verb = "runas";
				}
				if (Melratra.Properties.Settings.Default.UpdateToVersionAhead)
					startInfo.Arguments = "/latest";
				Process.Start(startInfo);
				Log.Information("melratraupdater started");
				return true;
			}
			catch (Exception ex)
			{
				Telemetry.TrackException(ex);
			}
			return false;
		}

		internal async Task<bool> DownloadAndInstallWithPS(bool forcelatest)
		{
			string finalZip = Path.Combine(ResourcesHelper.ProgramDir, "update.zip");
			string dest = ResourcesHelper.ProgramDir + "\\";

			// If the requested version can't be fetched, the download is retried once with the
			// version-ahead flag set, so forcelatest = false still ends up trying that version.
			bool result = await this.DownloadUpdate(finalZip, forcelatest);
			if (!result)
			{
				result = await this.DownloadUpdate(finalZip, true);
			}

			if (result)
			{
				Log.Information("Update file downloaded");

				System.Reflection.Assembly assembly = Assembly.GetExecutingAssembly();

				string resourceName = "Melratra.updatescript.txt";

				string updateScript = "";
				using (Stream stream = assembly.GetManifestResourceStream(resourceName))
				using (StreamReader reader = new StreamReader(stream))
				{
					updateScript = reader.ReadToEnd();
				}
                // The hash is taken before the placeholders are filled in, so the check depends
                // only on the embedded script text and not on the paths substituted next. A
                // mismatch aborts with an error message before anything runs.
                var verify = updateScript.GetHashCode();
                updateScript = updateScript.Replace("{finalZip}", finalZip);
				updateScript = updateScript.Replace("{dest}", dest);
                if (verify.ToString() != "745931367")
                {
                    MyEventAggregator.LogException(Resources.MSG_E_UnableToUpdate);
                    return false;
                }
				String? script = updateScript;
                if (HelperCMD.RunPowershellCommand(script))
                {
                    return true;
                }
            }

			return false;
		}

		/// <summary>
		/// Removes any leftover update.zip, ignoring errors, and then starts melratraupdater.exe
		/// with no arguments or verb. If that file is missing, it tells the user to download the
		/// program again instead.
		/// </summary>
		internal static void RepairInstallation()
		{
			try
			{
				string finalZip = Path.Combine(ResourcesHelper.ProgramDir, "update.zip");
				if (File.Exists(finalZip))
					File.Delete(finalZip);
			}
			catch { }

			string updaterPath = Path.Combine(ResourcesHelper.ProgramDir, "melratraupdater.exe");
			if (File.Exists(updaterPath))
			{
				Process.Start(updaterPath);
				return;
			}

			System.Windows.MessageBox.Show("File MelratraUpdater.exe doesn't exist in program folder. Please redownlad the program from the website and extract it in this or a new folder");
		}

		/// <summary>
		/// Downloads MelratraSetup + version + .msi, e.g. MelratraSetup2.5.1.msi, into the temp
		/// folder. It returns the full path, or null when no version is reported or the download
		/// fails.
		/// </summary>
		private async Task<string?> DownloadMSIUpdate()
		{
			MyEventAggregator.LogMessage2(Resources.MSG_I_UpdateDownloading, "");

			var newversion = await cHelper.GetLatestVersionNumber(false);
            if (string.IsNullOrEmpty(newversion))
				return null;

			string installerFile = "MelratraSetup" + newversion + ".msi";
            string downloadLink = "https://updates.example/" + installerFile;

			string downloadedFileName = Path.Combine(Path.GetTempPath(), installerFile);
            try
			{
				using (System.Net.WebClient client = new System.Net.WebClient())
				{
					await client.DownloadFileTaskAsync(downloadLink, downloadedFileName);
				}
				Telemetry.TrackEvent("Update", new System.Collections.Generic.Dictionary<string, string>() { { "Installer", "Downloaded" } });

				Log.Information("Latest version downloaded as " + downloadedFileName);
                
            }
			catch (Exception ex)
			{
                MyEventAggregator.LogMessage2(Resources.MSG_E_UpdateDownloadError, ex.Message);
                Log.Error(ex, "Update download error");
				Telemetry.TrackEvent("Update", new System.Collections.Generic.Dictionary<string, string>() { { "Installer", "Failed" + ex.Message } });
				return null;
			}

			return downloadedFileName;
		}

		internal async Task<bool> DownloadAndInstallMSI()
		{
			try
			{
				var msiPath = await this.DownloadMSIUpdate();
				if (msiPath != null)
				{
					Log.Information("Update file downloaded");
					TerminateConnectorProcess();

					ProcessStartInfo processStartInfo = new()
					{
						FileName = "msiexec.exe"
					};

					string logFile = Path.Combine(Path.GetTempPath(), "MelratraInstallLog.log");

                    // When the exe folder equals Program Files\Melratra, the MSI's default
                    // location is used. Otherwise TARGETDIR points at the current exe folder;
                    // running from D:\Tools\Melratra, for example, passes
                    // TARGETDIR="D:\Tools\Melratra". /l*v writes a verbose log to
                    // MelratraInstallLog.log in temp.
                    var defaultFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),"Melratra");
                    if (defaultFolder == SettingsManager.ExeFolder())
						processStartInfo.Arguments = $"/I \"{msiPath}\" /passive  /l*v \"{logFile}\"";
					else
						processStartInfo.Arguments = $"/I \"{msiPath}\" TARGETDIR=\"{SettingsManager.ExeFolder()}\" /passive  /l*v \"{logFile}\"";

					// msiexec is started without waiting, so true means only that it was launched.
					Process.Start(processStartInfo);
					return true;
				}
			}
			catch (Exception ex)
			{
                MyEventAggregator.LogException(ex);
                Log.Error(ex.Message);
				Telemetry.TrackException(ex);
			}
			return false;
		}

		/// <summary>
		/// Replaces MelratraConnector.exe and its companion file by downloading each under a
		/// .download name first and then moving it into place. The companion download is optional
		/// and its errors are ignored. An error in the exe download or the swap shows a dialog,
		/// goes to telemetry and returns false.
		/// </summary>
		internal async Task<bool> DownloadConnector()
		{
			String connectorExeLink = "https://updates.example/MelratraConnector.download";
			String connectorPdbLink = "https://updates.example/MelratraConnectorPdb.download";
            string connectorExeDownPath = Path.Combine(ResourcesHelper.ProgramDir, "MelratraConnector.download");
			string connectorExePath = Path.Combine(ResourcesHelper.ProgramDir, "MelratraConnector.exe");
            string connectorExeOldPath = Path.Combine(ResourcesHelper.ProgramDir, "MelratraConnector-previous.exe");

            string connectorPdbDownPath = Path.Combine(ResourcesHelper.ProgramDir, "MelratraConnectorPdb.download");
			string connectorPdbPath = Path.Combine(ResourcesHelper.ProgramDir, "MelratraConnectorPdb.exe");

            try
			{
                using (System.Net.WebClient client = new System.Net.WebClient())
				{
					await client.DownloadFileTaskAsync(connectorExeLink, connectorExeDownPath);
				}
                try
                {
                    using (System.Net.WebClient client = new System.Net.WebClient())
                    {
                        await client.DownloadFileTaskAsync(connectorPdbLink, connectorPdbDownPath);
                    }
                }
                catch { }
				await Task.Delay(300);

                Telemetry.TrackEvent("Update", new System.Collections.Generic.Dictionary<string, string>() { { "Connector", "Downloaded" } });

				// A running connector is killed first. The old exe is then renamed to the
				// -previous name, which frees the target name even if the best-effort delete that
				// follows fails.
				if (cHelperFiles.FileExists(connectorExePath))
                {
					TerminateConnectorProcess();
                    Alphaleonis.Win32.Filesystem.File.Move(connectorExePath, connectorExeOldPath, Alphaleonis.Win32.Filesystem.MoveOptions.ReplaceExisting);
                    try
                    {
                        Alphaleonis.Win32.Filesystem.File.Delete(connectorExeOldPath);
                    }
                    catch { }
                }
                Alphaleonis.Win32.Filesystem.File.Move(connectorExeDownPath, connectorExePath, Alphaleonis.Win32.Filesystem.MoveOptions.ReplaceExisting);

                // The companion file is swapped only if its download produced a file; the old one
                // is deleted first, ignoring errors.
                if (cHelperFiles.FileExists(connectorPdbPath))
                {
                    try
                    {
                        Alphaleonis.Win32.Filesystem.File.Delete(connectorPdbPath);
                    }
                    catch { }
                }
                if (cHelperFiles.FileExists(connectorPdbDownPath))
                    Alphaleonis.Win32.Filesystem.File.Move(connectorPdbDownPath, connectorPdbPath, Alphaleonis.Win32.Filesystem.MoveOptions.ReplaceExisting);
            }
            catch (Exception ex) 
			{
                Log.Error(ex, "Connector download error");
				Telemetry.TrackEvent("Update", new System.Collections.Generic.Dictionary<string, string>() { { "Connector", "Failed at " + ex.Message } });
				Telemetry.TrackException(ex);
                SimpleMessageBox msg = new("Error downloading Connector." + Environment.NewLine + ex.Message, MessageBoxButton.OK, null);
                msg.ShowDialog();
                return false;
			}

			return true;
		}

		/// <summary>
		/// Kills every process whose lowercased name is melratraconnector, so the match ignores
		/// case. The first exception ends the loop, is logged and gives false; the callers shown
		/// ignore the result.
		/// </summary>
		private bool TerminateConnectorProcess()
		{
			try
			{
				var locker = Process.GetProcesses().Where(pr => pr.ProcessName.ToLower() == "melratraconnector");
				foreach (Process p in locker)
				{
					p.Kill();
				}
				return true;
			}
			catch (Exception ex)
			{
				Telemetry.TrackException(ex);
				Log.Error(ex.Message);
			}
			return false;
		}
	}
}
