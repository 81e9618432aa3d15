/*
 * Compresses the selected files and folders into a zip archive on a worker thread while the user
 * types the archive's name in the same window. Init waits on the semaphore held by WindowExtract,
 * sets the 7z library path to match the process bitness, then writes the archive under a random
 * temporary name in the output folder. When compression ends, WaitForFilenameAsync polls until
 * btnOK_Click stores a validated path in _fullpathFinal, renames the temporary file to it and
 * closes the window. _compressionState and cancellationTokenSource are shared by the worker, the
 * per-file handler and OnClosing.
 */
using Alphaleonis.Win32.Filesystem;
using Melratra;
using Melratra.Helpers;
using Serilog;
using SevenZip;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shell;
using System.Windows.Threading;

namespace Melratra
{
	/// <summary>
	/// Interaction logic for WindowCompress2.xaml
	/// </summary>
	public partial class WindowCompress2 : Window
	{
		#region Data fields

		private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
		private string _fullpathFinal;
		private string _outputPath;
		private string _tempName;

		private enum CompressionStates
		{
			None,
			Started,
			Finished,
			Cancelled
		}

		/// <summary>
		/// OnClosing reads this to decide whether to veto a close: Started covers both compression
		/// and the wait for a name.
		/// </summary>
		private CompressionStates _compressionState;

		private int _totalFiles;
		private int _finishedFiles;

		#endregion Data fields

		public WindowCompress2()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Returns without work when no output folder is given, or when the window is closed (token
		/// cancelled) during the semaphore wait. The UI setup runs on the caller's thread, and
		/// everything from the library path on runs on a new thread.
		/// </summary>
		public async void Init(
			StringCollection filesToArchive,
			string outputpath,
			string archiveName)
		{
			if (String.IsNullOrEmpty(outputpath))
			{
				return;
			}

			_outputPath = outputpath;

			try
			{
				await WindowExtract.semaphoreSlim7Zip.WaitAsync(cancellationTokenSource.Token);
			}
			catch (OperationCanceledException)
			{
				return;
			}

			if (cancellationTokenSource.IsCancellationRequested)
			{
				return;
			}

			string fullpath;
			string cd = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			if (Environment.Is64BitProcess)
			{
				fullpath = Path.Combine(cd, "7z64.dll");
			}
			else
			{
				fullpath = Path.Combine(cd, "7z.dll");
			}

			if (Melratra.Properties.Settings.Default.TaskbarDisplayEnabled)
			{
				try
				{
					this.TaskbarItemInfo = new TaskbarItemInfo();
					this.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
					this.TaskbarItemInfo.ProgressValue = 0.0; // 0%
				}
				catch (Exception) { }
			}

			if (_fullpathFinal != null)
			{
				Log.Information("Compressing archive " + _fullpathFinal);
			}
			else
			{
				this.StatusTXT.Text = this.Title = Properties.Resources.Archive_BuildingFilesList;
			}

			try
			{
				// Suggested name: a single item gives its name without extension
				// (C:\Docs\report.txt gives report). Several items give the folder of the first
				// one (C:\Docs\a.txt gives Docs), and a root-level first item yields an empty
				// name, leaving the box unchanged.
				if (filesToArchive.Count == 1)
				{
					FileNameTXT.Text = Path.GetFileNameWithoutExtension(filesToArchive[0]);
				}
				else
				{
					string parentFolderName = Path.GetFileName(Path.GetDirectoryName(filesToArchive[0]));
					if (!String.IsNullOrEmpty(parentFolderName))
					{
						FileNameTXT.Text = parentFolderName;
					}
				}

				FileNameTXT.SelectAll();
			}
			catch (Exception e)
			{
				Telemetry.TrackException(e);
			}

			Thread thread = new Thread(() =>
			{
				try
				{
					// If this fails, the semaphore is released and the window closed; the state is
					// still None, so OnClosing lets the close through.
					SevenZipBase.SetLibraryPath(fullpath);
				}
				catch (Exception ex1)
				{
					Telemetry.TrackException(ex1);
					MyEventAggregator.LogError2("Unable to set 7z library path. OC may not have not have access rights or 7z64.dll is missing", "");
					WindowExtract.semaphoreSlim7Zip.Release();
					Dispatcher.BeginInvoke(new Action(() => { this.Close(); }));
					return;
				}

				try
				{
					Random _random = new Random();
					int _rndvalue = _random.Next(int.MaxValue);
					// The random number makes a clash with an existing file unlikely, and
					// FileMode.Create would overwrite one.
					_tempName = Path.Combine(outputpath, "MelratraTempArchive" + _rndvalue.ToString() + ".zip"); ;

					using (System.IO.FileStream fs = new System.IO.FileStream(_tempName, System.IO.FileMode.Create))
					{
						SevenZipCompressor szc = new SevenZipCompressor();

						szc.CompressionMethod = CompressionMethod.Default;
						szc.CompressionLevel = CompressionLevel.Normal;
						szc.CompressionMode = CompressionMode.Create;
						szc.DirectoryStructure = true;
						szc.PreserveDirectoryRoot = false;
						szc.ArchiveFormat = OutArchiveFormat.Zip;
						szc.TempFolderPath = outputpath;
						szc.Compressing += cmp_Compressing;
						szc.FileCompressionStarted += cmp_FileCompressionStarted;

						// create dictionary with relative paths to archive
						var dict = new Dictionary<string, string>();

						// Single files go to the archive root under their own name; folders add
						// every file below them. Dictionary.Add throws on a repeated key, such as
						// two selected files named a.txt, and the catch below reports it.
						foreach (string p in filesToArchive)
						{
							if (cHelperFiles.IsFile(p))
							{
								dict.Add(Path.GetFileName(p), p);
							}
							else
							{
								AddFilesFromDirectoryToDictionary(dict, p);
							}
						}

						_totalFiles = dict.Count;

						// Checked once, after the list is built; returning here still passes
						// through finally, which releases the semaphore.
						if (cancellationTokenSource.IsCancellationRequested)
						{
							return;
						}

						_compressionState = CompressionStates.Started;
						szc.CompressFileDictionary(dict, fs);
					}
				}
				catch (Exception ex)
				{
					// Sets Cancelled before Close so that OnClosing does not veto this close.
					Dispatcher?.BeginInvoke(new Action(() =>
					{
						var mb = new SimpleMessageBox(ex.Message, MessageBoxButton.OK, Properties.Resources.Error);
						mb.ShowDialog();
						MyEventAggregator.LogError2(Properties.Resources.MSG_E_CompressError, archiveName);

						_compressionState = CompressionStates.Cancelled;
						Close();
					}));
					return;
				}
				finally
				{
					// Released before the name wait, so the next waiter on the semaphore is not
					// held up while the user types.
					WindowExtract.semaphoreSlim7Zip.Release();
				}

				// Background priority puts this after the per-file updates already queued at the
				// same priority, so 100 percent is shown last.
				Dispatcher?.BeginInvoke(new Action(() =>
				{
					this.StatusTXT.Text = Properties.Resources.Archive_Name;
					this.pb.Value = 100.0;

					if (Melratra.Properties.Settings.Default.TaskbarDisplayEnabled)
					{
						try
						{
							this.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
							this.TaskbarItemInfo.ProgressValue = 1.0; // 100%
						}
						catch (Exception) { }
					}

					// Not awaited; its continuations resume on the UI thread, so its state writes
					// and Close run there.
					WaitForFilenameAsync();

				}), DispatcherPriority.Background);
			});

			thread.IsBackground = false;
			thread.Start();
		}

		/// <summary>
		/// Keys are paths relative to the folder's parent, so the folder name is kept: for
		/// C:\Data\Photos, C:\Data\Photos\trip\a.jpg becomes Photos\trip\a.jpg. All subfolders are
		/// searched, and empty folders add nothing.
		/// </summary>
		private static void AddFilesFromDirectoryToDictionary(Dictionary<string, string> filesDictionary, string pathToDirectory)
		{
			var d = new DirectoryInfo(pathToDirectory);
			var files = d.GetFiles("*.*", System.IO.SearchOption.AllDirectories);

			foreach (var file in files)
			{
				filesDictionary.Add(file.FullName.Replace(d.Parent.FullName.TrimEnd('\\') + "\\", ""), file.FullName);
			}
		}

		private void cmp_CompressionFinished(object sender, EventArgs e) { }

		/// <summary>
		/// Polls every 300 ms. Once a name is set, the temporary archive is renamed and the state
		/// becomes Finished, with rename errors only logged. On cancellation, the temporary file is
		/// deleted and the state becomes Cancelled, so the final Close is not vetoed.
		/// </summary>
		private async Task WaitForFilenameAsync()
		{
			while (_fullpathFinal == null && !cancellationTokenSource.IsCancellationRequested)
			{
				await Task.Delay(300);
			}

			if (!cancellationTokenSource.IsCancellationRequested)
			{
				try
				{
					var res = cHelperFiles.Rename(_tempName, _fullpathFinal, preserveTime: false);
					Log.Error("Finished creating " + _fullpathFinal);
				}
				catch (Exception ex)
				{
					Log.Error("Error renaming temp file " + _tempName + " into " + _fullpathFinal + ". " + ex.TrimException());
					Telemetry.TrackException(ex);
				}
				_compressionState = CompressionStates.Finished;
			}
			else
			{
				DeleteTempFile();
				_compressionState = CompressionStates.Cancelled;
			}

			Close();
		}

		void DeleteTempFile()
		{
			try
			{
				File.Delete(_tempName);
			}
			catch (Exception ex)
			{
				MyEventAggregator.LogError2("Error deleting temp file " + _tempName + ". " + ex.TrimException(), "");
				Log.Error("Error deleting temp file " + _tempName + ". " + ex.TrimException());
			}
		}

		/// <summary>
		/// While Started, the close is vetoed and the token cancelled, which leaves the worker's
		/// error path or WaitForFilenameAsync to call Close again later. In any other state,
		/// cancelling also ends a pending semaphore wait in Init.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (_compressionState == CompressionStates.Started)
			{
				_compressionState = CompressionStates.Cancelled;
				this.cancellationTokenSource.Cancel();
				e.Cancel = true;
				this.StatusTXT.Text = this.Title = Properties.Resources.Archive_CancellingExtraction;
			}
			else
			{
				this.cancellationTokenSource.Cancel();
				base.OnClosing(e);
			}
		}

		/// <summary>
		/// Runs on the worker thread before each file, and e.Cancel asks the compressor to stop.
		/// The display shows the files done before this one, so with 4 files the calls show 0/4
		/// (0%), 1/4 (25%), 2/4 and 3/4.
		/// </summary>
		private void cmp_FileCompressionStarted(object sender, FileNameEventArgs e)
		{
			if (cancellationTokenSource.IsCancellationRequested)
			{
				e.Cancel = true;
			}

			this.Dispatcher?.BeginInvoke(new Action(
			() =>
			{
				if (_totalFiles == 0)
				{
					return;
				}

				double val = (double)_finishedFiles / (double)_totalFiles;
				this.pb.Value = val * 100.0;

				this.StatusTXT.Text = this.Title = String.Format(Properties.Resources.Archive_CompressingFileProgress, _finishedFiles, _totalFiles);

				if (Melratra.Properties.Settings.Default.TaskbarDisplayEnabled)
				{
					try
					{
						this.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
						this.TaskbarItemInfo.ProgressValue = val;
					}
					catch (Exception) { }
				}

				_finishedFiles++;
			}
			), DispatcherPriority.Background, Array.Empty<object>());
			return;
		}

		private void cmp_Compressing(object sender, ProgressEventArgs e) { return; }

		private void CancelBtn_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				this.DragMove();
			}
			catch { }
		}

		// User can leave the filename blank or enter invalid/duplicate filename in which cases the input is rejected
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// Blank input is ignored silently, as is a name that trimming empties; invalid
			// characters or an existing file or folder give a message. Setting _fullpathFinal is
			// what ends the wait in WaitForFilenameAsync, and the input controls are then hidden.
			if (String.IsNullOrWhiteSpace(FileNameTXT.Text))
			{
				return;
			}

			if (cHelperFiles.ContainsInvalidFilenameCharacters(FileNameTXT.Text))
			{
				StatusTXT2.Text = Properties.Resources.MSG_E_InvalidCharactersInName;
				return;
			}

			string filename = cHelperFiles.TrimInvalidNameEnding(FileNameTXT.Text);
			filename = cHelperFiles.TrimLeadingSpaceIfEnabled(filename);
			if (String.IsNullOrWhiteSpace(filename))
			{
				return;
			}

			string fp = Path.Combine(_outputPath, filename + ".zip");
			if (cHelperFiles.FileOrFolderExists(fp))
			{
				StatusTXT2.Text = Properties.Resources.MSG_E_FileAlreadyExists;
				return;
			}

			// ready to compress
			_fullpathFinal = fp;
			StatusTXT2.Text = _fullpathFinal;
			btnOK.Visibility = Visibility.Collapsed;
			FilenameInputDP.Visibility = Visibility.Collapsed;
		}

		private void ResetStatusTB()
		{
			StatusTXT2.Text = "...";
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			IntPtr hwnd = new WindowInteropHelper(this).EnsureHandle();
			if (hwnd != IntPtr.Zero)
			{
				MicaHelper.SetWindowLightOrDark(hwnd);
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			FileNameTXT.Focus();
		}
	}
}
