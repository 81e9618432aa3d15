/*
 * Resolves where the program keeps its settings, then reads and writes JSON settings files there.
 * AllSettingsDir is chosen once from MainSettings.ProgramSettingsDir: the user profile, local app
 * data, or the entry assembly's folder. UserSettingsDir adds a "Settings" subfolder, and every
 * file path getter builds on it, so the first path request creates both folders or ends the
 * process. The async load and save methods share one SemaphoreSlim, so within this process only
 * one of them touches a file at a time. They retry a few times before logging, sending telemetry
 * and giving up, while SaveToFileTransacted writes through a kernel transaction with a plain-write
 * fallback.
 */
using Alphaleonis.Win32.Filesystem;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Melratra.Properties;
using Path = Alphaleonis.Win32.Filesystem.Path;
using File = Alphaleonis.Win32.Filesystem.File;
using Directory = Alphaleonis.Win32.Filesystem.Directory;

namespace Melratra
{
	internal static class SettingsManager
	{
		/// <summary>
		/// Bare file names; each is combined with UserSettingsDir by the path properties below.
		/// </summary>
		public static string portableSettingsFileName = "MelratraV3.json";
		static string portableSettingsBackupFileName = "MelratraV3Backup.json";
		static string portableSettingsPreviousFileName = "MelratraV3Previous.json";
		static string FavoritesFile = "Favorites.json";
		static string HistoryFile = "History.json";
		static string DestinationsFile = "Destinations.json";
		static string ShortcutsFile = "Shortcuts.json";
		static string ScriptExecutorsFile = "ScriptExecutors.json";
		/// <summary>
		/// Created once per process, so FavoritesBackupFileFullPath names a backup file unique to
		/// this run.
		/// </summary>
		static string SessionGuid = Guid.NewGuid().ToString();

		/// <summary>
		/// Cache for AllSettingsDir; it stays empty until the first get finishes resolving it.
		/// </summary>
		static string allSettingsDir;
		public static string AllSettingsDir
		{
			get
			{
				// The choice is made only on first access, so later changes to
				// MainSettings.ProgramSettingsDir do not move a folder that is already resolved.
				if (string.IsNullOrEmpty(allSettingsDir))
				{
					string allSettingsDir2;
					if (MainSettings.ProgramSettingsDir == SettingsDirs.User)
					{
						allSettingsDir2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), "Melratra");
					}
					else if (MainSettings.ProgramSettingsDir == SettingsDirs.AppData)
					{
						allSettingsDir2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Melratra");
					}
					else
					{
						// Any other setting uses the folder of the entry assembly, so settings sit
						// beside the program.
						allSettingsDir2 = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
					}

					if (!cHelperFiles.DirectoryExists(allSettingsDir2))
					{
						try
						{
							// Creation is skipped for paths containing this literal; the path is
							// still cached and returned as though it existed.
							if (!allSettingsDir2.Contains("Visual Studio"))
							{
								Directory.CreateDirectory(allSettingsDir2);
							}
						}
						catch (Exception ex)
						{
							// Failure to create the folder is fatal: the user sees a message and
							// the process exits with code 0 once the dialog closes. The
							// stand-alone release running from Program Files gets a dedicated
							// resource message, and only the generic branch sends telemetry.
							string textFailedToCreateDirectory = "";
							if (MainSettings.Instance.ProgramRelease == ProgramReleases.StandAlone && cHelperFiles.IsInProgramFiles(allSettingsDir2))
							{
								textFailedToCreateDirectory = Resources.DLG_E_RunningFromProgramFiles;
							}
							else
							{
								textFailedToCreateDirectory = "The program couldn't create settings folder " + Environment.NewLine + allSettingsDir2 +
									Environment.NewLine + Environment.NewLine + "Does it have write access?" +
									Environment.NewLine + Environment.NewLine + "Make sure the program is not in a system folder and that the current user has write access for " +
									Environment.NewLine + Path.GetDirectoryName(allSettingsDir2) + Environment.NewLine + Environment.NewLine +
									"Please move the program folder to a location where it will have write access and start it again.";

								Telemetry.TrackException(ex);
								// Flushed before Environment.Exit below, so buffered telemetry has
								// a chance to be sent before the process ends.
								Telemetry.Flush();
							}

							var messageBox = new SimpleMessageBox(textFailedToCreateDirectory, MessageBoxButton.OK, Resources.Error);
							messageBox.ShowDialog();

							Environment.Exit(0);
						}
					}

					// Cached only after the checks; on a creation failure the process has already
					// exited, so a failed path is never stored.
					allSettingsDir = allSettingsDir2;
				}
				return allSettingsDir;
			}
		}

		static string userSettingsDir;
		public static string UserSettingsDir
		{
			get
			{
				if (string.IsNullOrEmpty(userSettingsDir))
				{

					// Cached before creation is tried, but a failure exits the process, so a
					// cached value always names a folder that exists, was created, or was skipped
					// by the literal check.
					userSettingsDir = Path.Combine(AllSettingsDir, "Settings");

					if (!cHelperFiles.DirectoryExists(userSettingsDir))
					{
						try
						{
							if (!userSettingsDir.Contains("Visual Studio"))
							{

								Directory.CreateDirectory(userSettingsDir);

							}
						}
						catch (Exception)
						{
							string textFailedToCreateDirectory = "";
							// Same fatal handling as AllSettingsDir, except that no telemetry is
							// sent and the generic message ends with a support contact line.
							if (MainSettings.Instance.ProgramRelease == ProgramReleases.StandAlone && cHelperFiles.IsInProgramFiles(userSettingsDir))
							{
								textFailedToCreateDirectory = Resources.DLG_E_RunningFromProgramFiles;
							}
							else
							{
								textFailedToCreateDirectory = "The program couldn't create folder " + Environment.NewLine + userSettingsDir +
									Environment.NewLine + Environment.NewLine + "Make sure the program is not in a system folder and that the current user has write access for " +
									Environment.NewLine + Environment.NewLine + Path.GetDirectoryName(allSettingsDir) + Environment.NewLine + Environment.NewLine +
									"Please move the program folder to a location where it will have write access and start it again.";

								textFailedToCreateDirectory += Environment.NewLine + Environment.NewLine + "If you still have issues, contact support@helpdesk.example";
							}

							var messageBox = new SimpleMessageBox(textFailedToCreateDirectory, MessageBoxButton.OK, Resources.Error);
							messageBox.ShowDialog();

							Environment.Exit(0);
						}
					}
				}

				return userSettingsDir;
			}
		}

		/// <summary>
		/// Returns exactly UserSettingsDir.
		/// </summary>
		public static string PortableSettingsDir
		{
			get
			{
				return UserSettingsDir;
			}
		}

		public static string PortableSettingsFullPath => Path.Combine(UserSettingsDir, portableSettingsFileName);

		public static string PortableSettingsBackupFullPath { get => System.IO.Path.Combine(UserSettingsDir, portableSettingsBackupFileName); }

		public static string PortableSettingsPreviousFullPath { get => System.IO.Path.Combine(UserSettingsDir, portableSettingsPreviousFileName); }
		/// <summary>
		/// Builds a new name on every get, stamped with local time to the second, so reads within
		/// the same second give the same path and later reads give different ones.
		/// </summary>
		public static string PortableSettingsBackupTemporary
		{
			get
			{
				string fileTemp = "SettingsCorrupted-" + DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss") + ".json";
				return System.IO.Path.Combine(UserSettingsDir, fileTemp);
			}
		}

		/// <summary>
		/// Copies the main settings file to SettingsUpgradeBackup&lt;version&gt;.json; for example,
		/// version "3.1" gives SettingsUpgradeBackup3.1.json. The copy refuses to overwrite and
		/// AlreadyExistsException is swallowed, so the first backup for a version is kept and later
		/// calls do nothing. Other failures, such as a missing settings file, are logged and
		/// reported, never thrown.
		/// </summary>
		public static void SettingsUpgradeBackup(string version)
		{
			try
			{
				string fileTemp = "SettingsUpgradeBackup" + version + ".json";
				string filenamebackup = System.IO.Path.Combine(UserSettingsDir, fileTemp);
				File.Copy(PortableSettingsFullPath, filenamebackup, false);
			}
			catch (Alphaleonis.Win32.Filesystem.AlreadyExistsException)
			{ }
			catch (Exception exc)
			{
				Log.Error("Settings Upgrade Backup failed with message: " + exc.Message);
				Telemetry.TrackException(exc);
			}
		}

		public static string FavoritesFileFullPath
		{
			get => Path.Combine(UserSettingsDir, FavoritesFile);
		}

		public static string FavoritesBackupFileFullPath
		{
			get => Path.Combine(UserSettingsDir, "Favorites-" + SessionGuid + ".backup.json");
		}

		public static string HistoryFullPath
		{
			get => Path.Combine(UserSettingsDir, HistoryFile);
		}

		public static string DestinationsFullPath
		{
			get => Path.Combine(UserSettingsDir, DestinationsFile);
		}

		public static string ShortcutsFullPath
		{
			get => Path.Combine(UserSettingsDir, ShortcutsFile);
		}
		public static string ScriptExecutorsFullPath
		{
			get => Path.Combine(UserSettingsDir, ScriptExecutorsFile);
		}

		/// <summary>
		/// file is a bare name and ".json" is appended; for example, "Main" gives Main.json in the
		/// settings folder.
		/// </summary>
		public static string GetWindowSettingsFullPath(string file)
		{
			return Path.Combine(UserSettingsDir, file + ".json");
		}

		/// <summary>
		/// For example, windowName "Main" gives TabsMain.json.
		/// </summary>
		public static string GetTabsSettingsFullPath(string windowName)
		{
			return Path.Combine(UserSettingsDir, "Tabs" + windowName + ".json");
		}

		public static string TagsFullPath => Path.Combine(UserSettingsDir, "Tags.json");

		/// <summary>
		/// The database paths below are computed on first call and cached. UserSettingsDir never
		/// changes once resolved, so the cached value equals a fresh one.
		/// </summary>
		private static string dbSettingsFullPath = null;
		public static string GetDbSettingsFullPath()
		{
			if (dbSettingsFullPath == null)
				dbSettingsFullPath = Path.Combine(UserSettingsDir, "Tags.db");
			return dbSettingsFullPath;
		}
		private static string dbSettingsTmpFullPath = null;
		public static string GetDbSettingsTmpFullPath()
		{
			if (dbSettingsTmpFullPath == null)
				dbSettingsTmpFullPath = Path.Combine(UserSettingsDir, "Tags.tmp");
			return dbSettingsTmpFullPath;
		}
		private static string dbSettingsBackupFullPath = null;
		public static string GetDbSettingsBackupFullPath()
		{
			if (dbSettingsBackupFullPath == null)
				dbSettingsBackupFullPath = Path.Combine(UserSettingsDir, "Tags.backup");
			return dbSettingsBackupFullPath;
		}

		private static string folderViewDBFullPath = null;
		public static string GetFolderViewDBFullPath()
		{
			if (folderViewDBFullPath == null)
				folderViewDBFullPath = Path.Combine(UserSettingsDir, "FolderView.db");
			return folderViewDBFullPath;
		}

		private static string thumbsDbFullPath = null;
		public static string GetThumbsDbFullPath()
		{
			if (thumbsDbFullPath == null)
				thumbsDbFullPath = Path.Combine(UserSettingsDir, "Thumbnails.db");
			return thumbsDbFullPath;
		}

		/// <summary>
		/// Unlike the getters above, this recomputes the path on every call.
		/// </summary>
		public static string GetPathsDBFullPath()
		{
			return Path.Combine(UserSettingsDir, "PathsTemp1.db");
		}

		/// <summary>
		/// A single permit shared by LoadFromFileAsync and both SaveToFileAsync methods, whatever
		/// file they target. SemaphoreSlim is not reentrant, so a method holding the permit must
		/// not call another of these methods.
		/// </summary>
		private static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

		/// <summary>
		/// Appends the PathData list stored in filePath to collection. A missing file is only
		/// logged, and the permit is taken after that check. Read and parse errors are logged and
		/// swallowed with no retry, and a file holding JSON null adds nothing. ConfigureAwait(true)
		/// resumes on the captured context, so AddRange runs on the caller's context, such as the
		/// UI thread.
		/// </summary>
		public static async Task LoadFromFileAsync(string filePath, FilesObservableCollection collection)
		{
			if (!cHelperFiles.FileExists(filePath))
			{
				Log.Error(filePath + " does't exist");
				return;
			}

			await semaphoreSlim.WaitAsync().ConfigureAwait(true);
			string json;
			try
			{
				using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan))
				using (var reader = new StreamReader(stream))
				{
					var text = await reader.ReadToEndAsync().ConfigureAwait(true);
					json = text;
				}

				var pathesDeserialized = JsonConvert.DeserializeObject<List<PathData>>(json);

				if (pathesDeserialized == null)
					return;

				collection.AddRange(pathesDeserialized);
			}
			catch (Exception exc)
			{
				Log.Error(exc, "Could not load collection of paths from file " + filePath + " " + exc.Message);
			}
			finally
			{
				semaphoreSlim.Release();
			}

		}

		/// <summary>
		/// Merges a string-to-int map from filePath into collection and reports success, counting a
		/// missing file as success. Each attempt takes and releases the permit. A failed attempt
		/// waits one second outside the permit and retries, so up to four attempts are made
		/// (currentRetry 0 to 3) before giving up.
		/// </summary>
		public static async Task<bool> LoadFromFileAsync(string filePath, ConcurrentDictionary<string, int> collection)
		{
			if (!cHelperFiles.FileExists(filePath))
			{
				Log.Error(filePath + " does't exist");
				return true;
			}

			int currentRetry = 0;
			while (true)
			{
				await semaphoreSlim.WaitAsync().ConfigureAwait(true);
				string json;
				try
				{
					// FileShare.None keeps other handles from opening the file while it is read.
					using (var stream = new FileStream(filePath, FileMode.Open,
											 FileAccess.Read,
											 FileShare.None,
											 4096,
											 FileOptions.None))
					using (var reader = new StreamReader(stream))
					{
						json = reader.ReadToEnd();
					}

					var pathesDeserialized = JsonConvert.DeserializeObject<Dictionary<string, int>>(json);

					// A file holding JSON null returns false; the finally block still releases the
					// permit.
					if (pathesDeserialized == null)
						return false;

					foreach (var path in pathesDeserialized)
					{
						// TryAdd keeps values already in collection, so existing keys win over the
						// file.
						collection.TryAdd(path.Key, path.Value);
					}
					break;
				}
				catch (UnauthorizedAccessException ex)
				{
					// Access denied is reported and not retried.
					Telemetry.TrackException(ex);
					Telemetry.TrackException(new Exception("UAE in LoadFromFile from folder " + filePath));
					return false;
				}
				catch (Exception exc)
				{
					Log.Error(exc, $"Could not load collection of paths from file {filePath} (attempt {currentRetry})");
					if (currentRetry > 2)
					{
						Telemetry.TrackException(exc);
						Telemetry.TrackException(new Exception("Ex in LoadFromFile from folder " + filePath));
						// A truncated file, detected by the parser's "Unterminated string"
						// message, is moved aside so the next load starts without it. The load
						// then counts as success.
						if (exc.Message.Contains("Unterminated string"))
						{
							RecoverFile(filePath);
							return true;
						}
						return false;
					}
					currentRetry++;
				}
				finally
				{
					semaphoreSlim.Release();
				}
				// Reached only after a failed attempt; the success path breaks out before this
				// delay.
				await Task.Delay(1000);
			}

			return true;
		}

		/// <summary>
		/// Copies path to a "&lt;timestamp to milliseconds&gt; recover.json" file in the same
		/// folder, then deletes the original. The copy does not overwrite, and if it fails the
		/// original is left in place and only telemetry records the failure.
		/// </summary>
		static bool RecoverFile(string path)
		{
			try
			{
				string filenamebackup = Path.Combine(Path.GetDirectoryName(path), DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss.fff") + " recover.json");
				File.Copy(path, filenamebackup);
				File.Delete(path);
				return true;
			}
			catch (Exception ex)
			{
				Telemetry.TrackException(ex);
			}
			return false;
		}

		/// <summary>
		/// Serialises collection as indented JSON and writes it to filePath, optionally after
		/// copying the current file to a timestamped "backup.json" beside it. If the backup fails
		/// on a full disk, the user is asked whether to retry, unless the program is terminating.
		/// Any other backup failure, or a declined retry, is reported and the save goes on without
		/// a backup.
		/// </summary>
		public static async Task SaveToFileAsync(string filePath, object collection, bool backupfirst = false)
		{
			string tempfile = "";
			bool backupsuccess = false;
			while (true)
			{
				if (backupfirst)
				{
					try
					{
						tempfile = System.IO.Path.Combine(Path.GetDirectoryName(filePath), DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss.fff") + " backup.json");
						if (cHelperFiles.FileExists(filePath))
						{
							File.Copy(filePath, tempfile);
						}
						backupsuccess = true;
					}
					catch (Exception ex)
					{
						if (cHelper.IsDiskFull(ex) && !WindowManager.isTerminating)
						{
							var messageBox = new SimpleMessageBox(Properties.Resources.DLG_DiskFull_RetrySavingSettings, MessageBoxButton.YesNo);
							if (messageBox.ShowDialog() == true)
							{
								// Retry
								continue;
							}
						}

						Telemetry.TrackException(ex);
					}
				}
				break;
			}

			// Serialised once, outside the permit and the retry loop, so every retry writes
			// identical text.
			var fav = JsonConvert.SerializeObject(collection, Newtonsoft.Json.Formatting.Indented);
			int currentRetry = 0;
			while (true)
			{
				await semaphoreSlim.WaitAsync().ConfigureAwait(true);
				try
				{
					if (!cHelperFiles.DirectoryExists(Path.GetDirectoryName(filePath)))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(filePath));
					}

					// FileMode.Create truncates the file first, so a failure mid-write can leave
					// it partial; the backup is deleted only after the write completes.
					using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan))
					using (var sw = new StreamWriter(stream))
					{
						await sw.WriteAsync(fav).ConfigureAwait(true);
					}

					// The backup is removed once the new file is written; a failed delete is
					// ignored and leaves it on disk.
					try
					{
						if (backupfirst)
						{
							File.Delete(tempfile);
						}
					}
					catch { }
					break;
				}
				catch (UnauthorizedAccessException ex)
				{
					Log.Error(ex.Message);
					MyEventAggregator.LogError2("Cannot save paths. Access denied to {0}", Path.GetDirectoryName(filePath));
					// Access denied retries at once with no delay, for up to four attempts.
					if (currentRetry > 2)
						break;
					currentRetry++;
					continue;
				}
				catch (Exception exc)
				{
					string textException = Extensions.TrimException(exc);
					if (exc is IOException)
					{
						// An IOException with free space left is retried with a hint about
						// blocking software. Without free space the save stops at once.
						if (cHelperFiles.IsThereFreeSpaceOnSettingsDrive())
						{
							textException += " Make sure synchronization or security sofware are not blocking access.";
						}
						else
						{
							MyEventAggregator.LogError2("Not enough space on disk to save settings", "");
							break;
						}
					}

					MyEventAggregator.LogError2(textException, "");

					if (exc is NotSupportedException)
					{
						Telemetry.TrackException(new Exception("Not supported path: " + filePath));
					}

					Log.Error(exc, "Could not save collection of paths to file " + filePath);
					// On the fourth general failure, a background STA thread logs what is locking
					// the file and, if a backup was taken, copies it back over filePath. The
					// method then returns without throwing.
					if (currentRetry > 2)
					{
						System.Threading.Thread thr = new System.Threading.Thread(() =>
						{
							cHelperFiles.LogWhatIsLockingSettings(filePath, true, true);

							if (backupfirst && backupsuccess)
							{
								try
								{
									File.Copy(tempfile, filePath, true);
								}
								catch (Exception ex)
								{
									Telemetry.TrackException(ex);
								}
							}
						});
						thr.Name = "CheckForLocking";
						thr.IsBackground = true;
						// The apartment must be set before Start, or SetApartmentState throws.
						thr.SetApartmentState(System.Threading.ApartmentState.STA);
						thr.Start();
						Telemetry.TrackException(exc);
						break;
					}
					currentRetry++;
				}
				finally
				{
					semaphoreSlim.Release();
				}
			}
		}

		/// <summary>
		/// Same retry and error handling as SaveToFileAsync, but the write is delegated to
		/// cHelperFiles.WriteAllTextWithBackupAsync. It passes FavoritesBackupFileFullPath as the
		/// backup path when useSessionGuidBackup is true and null otherwise, and after the last
		/// failure it only logs the locking process, with no restore.
		/// </summary>
		public static async Task SaveToFileAsync2(string filePath, object collection, bool useSessionGuidBackup)
		{
			var fav = JsonConvert.SerializeObject(collection, Formatting.Indented);
			int currentRetry = 0;
			while (true)
			{
				await semaphoreSlim.WaitAsync().ConfigureAwait(true);
				try
				{
					if (!cHelperFiles.DirectoryExists(Path.GetDirectoryName(filePath)))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(filePath));
					}

					if (useSessionGuidBackup)
					{
						await cHelperFiles.WriteAllTextWithBackupAsync(fav, filePath, SettingsManager.FavoritesBackupFileFullPath);
					}
					else
					{
						await cHelperFiles.WriteAllTextWithBackupAsync(fav, filePath, null);
					}
					break;
				}
				catch (UnauthorizedAccessException ex)
				{
					Log.Error(ex.Message);
					MyEventAggregator.LogError2("Cannot save paths. Access denied to {0}", Path.GetDirectoryName(filePath));
					if (currentRetry > 2)
						break;
					currentRetry++;
					continue;
				}
				catch (Exception exc)
				{
					string textException = Extensions.TrimException(exc);
					if (exc is IOException)
					{
						if (cHelperFiles.IsThereFreeSpaceOnSettingsDrive())
						{
							textException += Environment.NewLine + "Make sure synchronization or security sofware are not blocking access.";
						}
						else
						{
							MyEventAggregator.LogError2("Not enough space on disk to save settings", "");
							break;
						}
					}

					MyEventAggregator.LogError2(textException, "");

					if (exc is NotSupportedException)
					{
						Telemetry.TrackException(new Exception("Not supported path: " + filePath));
					}

					Log.Error(exc, "Could not save collection of paths to file " + filePath);
					if (currentRetry > 2)
					{
						System.Threading.Thread thr = new System.Threading.Thread(() =>
						{
							cHelperFiles.LogWhatIsLockingSettings(filePath, true, true);
						});
						thr.Name = "CheckForLocking";
						thr.IsBackground = true;
						thr.SetApartmentState(System.Threading.ApartmentState.STA);
						thr.Start();
						Telemetry.TrackException(exc);
						break;
					}
					currentRetry++;
				}
				finally
				{
					semaphoreSlim.Release();
				}
			}
		}

		public static void TryRestoreTags()
		{
		}

		/// <summary>
		/// Writes collection as indented JSON to filePath inside a kernel transaction that commits
		/// as one unit. If that throws, the text is written directly instead, with up to two
		/// attempts. Errors are reported through the event aggregator and the log, never thrown.
		/// </summary>
		public static void SaveToFileTransacted(String filePath, object collection)
		{
			var fav = JsonConvert.SerializeObject(collection, Newtonsoft.Json.Formatting.Indented);
			try
			{
				KernelTransaction transaction = new KernelTransaction();
				File.WriteAllTextTransacted(transaction, filePath, fav);
				transaction.Commit();
			}
			catch (Exception)
			{
				//This code ensures Melratra settings file is saved when there are some issues with the filesystem transactions

				//We are just making a fallback to old file approach. File might be hijacked for a bit, but that's the tradeoff.

				for (int i = 0; i <= 1; i++)
				{
					try
					{
						// FileShare.None holds the file exclusively while writing, and
						// FileMode.Create truncates it first.
						using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.None))
						using (var writer = new StreamWriter(stream))
						{
							writer.Write(fav);
						}
						break;
					}
					catch (UnauthorizedAccessException)
					{
						// Permission errors are reported on each attempt and retried without the
						// lock check or the delay.
						MyEventAggregator.LogError2("Error with writing permissions on " + filePath, "");
						continue;
					}
					catch (Exception ex)
					{
						if (i == 0)
						{
							// Only the first general failure logs the locking process and waits
							// 100 ms before the second attempt.
							cHelperFiles.LogWhatIsLockingSettings(filePath, true, true);

							System.Threading.Thread.Sleep(100);
						}

						// A missing folder gets its own message, since the session then cannot be
						// saved at that path.
						if (ex is DirectoryNotFoundException)
						{
							MyEventAggregator.LogException("Program can't find the Settings folder anymore and won't be able to save the session. Please report what happened.");
						}
						else
						{
							MyEventAggregator.LogError2(ex.Message, "");
							Log.Error(ex, "Could not save " + filePath + ". " + ex.Message);
						}

						continue;
					}
				}
			}
		}

		internal static string _cachedExeDir = string.Empty;
		/// <summary>
		/// This function returns the exact path of Melratra.exe.
		/// </summary>
		/// <returns>Path of Melratra.exe</returns>
		internal static string ExePath()
		{
			// Uses the executing assembly, whereas AllSettingsDir uses the entry assembly.
			return System.Reflection.Assembly.GetExecutingAssembly().Location;
		}

		/// <summary>
		/// This function returns the folder containing the Melratra.exe.
		/// </summary>
		/// <returns></returns>
		internal static string ExeFolder()
		{
			return System.IO.Path.GetDirectoryName(ExePath());
		}

		/// <summary>
		/// Reads a name-to-Shortcut map from filePath. Returns null when the file is missing, when
		/// reading or parsing fails, or when the file holds JSON null. It does not take the shared
		/// permit.
		/// </summary>
		public static async Task<Dictionary<string, Shortcut>> LoadShortcutsFileAsync(string filePath)
		{
			if (!cHelperFiles.FileExists(filePath))
			{
				Log.Error(filePath + " does't exist");
				return null;
			}

			try
			{
				string json;
				using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan))
				using (var reader = new StreamReader(stream))
				{
					var text = await reader.ReadToEndAsync().ConfigureAwait(true);
					json = text;
				}

				var shortcutsDeserialized = JsonConvert.DeserializeObject<Dictionary<string, Shortcut>>(json);
				return shortcutsDeserialized;
			}
			catch (Exception exc)
			{
				Log.Error(exc, "Could not load collection of paths from file " + filePath + " " + exc.Message);
			}

			return null;
		}

		/// <summary>
		/// Looks for the main settings file at the fixed user-profile location, whatever
		/// ProgramSettingsDir is set to. Any exception gives false after telemetry.
		/// </summary>
		internal static bool DoesSettingsExistInUserFolder()
		{
			string filePath;
			try
			{
				filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), "Melratra", "Settings", "MelratraV3.json");
				return cHelperFiles.FileExists(filePath);
			}
			catch (Exception exc)
			{
				Telemetry.TrackException(exc);
				return false;
			}
		}
		/// <summary>
		/// Copies the Settings folder from the user-profile location into the Settings folder under
		/// AllSettingsDir, with overwriting enabled. Reading AllSettingsDir here resolves the
		/// target first and may create it or exit. On failure the user is told to copy the folder
		/// by hand after closing the program, and false is returned.
		/// </summary>
		internal static bool ImportAllSettingsFromUserFolder()
		{
			try
			{
				string oldSettings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), "Melratra");
				Directory.Copy(Path.Combine(oldSettings, "Settings"), Path.Combine(SettingsManager.AllSettingsDir, "Settings"), true);
				return true;
			}
			catch (Exception exc)
			{
				Telemetry.TrackException(exc);

				string message = "Import failed" + Environment.NewLine +
					Extensions.TrimException(exc) +
					"After closing program from system tray, you can manually copy Settings folder from " +
					SettingsManager.AllSettingsDir + " to the downloaded program folder";
				var messageBox = new SimpleMessageBox(message, MessageBoxButton.OK);
				messageBox.ShowDialog();

				return false;
			}
		}
	}
}
