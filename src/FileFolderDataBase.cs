using Alphaleonis.Win32.Filesystem;
using LiteDB;
using Newtonsoft.Json;
using Melratra.Helpers;
using Melratra.Properties;
using Melratra.V4;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Melratra
{
	/// <summary>
	/// Keeps one file or folder entry for list views, caching derived values and filling slow ones
	/// from background tasks. With opt-in serialization, only IsFolder and FullPath go to JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class FileFolderDataBase : INotifyPropertyChanged
	{
		private string owner = string.Empty;
		protected FileSystemInfo fsi = null;
		protected bool? isFolder = null;
		protected string fullpath = null;
		private string fileNameWithoutExt = null;
		protected string _fileNameWithExt = null;
		protected string fileType = null;
		private IconExtractionStates IconExtractionState;
		private ImageSource icon = null;
		private string filetypeMeta = null;
		private string fileDateRelative = null;
		private bool showPath;
		private long FileSizeLongCashed = 0;
		private int ageDays = -1;
		private Visibility thumbnailVisible = System.Windows.Visibility.Collapsed;
		private string statusIconCached = string.Empty;
        private bool? isNetworkPath;
        private FolderSizeState folderSizeState = FolderSizeState.Unset;
		private long folderSizeLong;
		private ThumbStates thumbState = ThumbStates.Unknown;
		private ThumbStates thumbDesiredState;
		private string oneDriveStatusIcon = string.Empty;
		private BitmapSource thumb = null;
		private int thumbExtractAttemptNumber;
		private object metadata;
		private FileMetadata meta = null;
		protected CancellationTokenSource tokenSource = new CancellationTokenSource();
		internal string Short83name = null;
		private object bindingNotifier = null;
		private GeneralFileTypes generalFileType = GeneralFileTypes.Undetermined;
		private OneDriveStates _oneDriveIconState = OneDriveStates.Unset;
		private long resolution = -1;
		private long duration = -1;
		private long dateTaken = -1;

        public virtual FItemTypes ItemType => FItemTypes.FSI;

        public virtual FileSystemInfo FSI
		{
			get { return fsi; }
			set
			{
				fsi = value;
				OnPropertyChanged("FSI");
			}
		}

		[JsonProperty]
		public bool IsFolder
		{
			get
			{
				// Cached after the first read; ResetCashedFileProperties does not clear it.
				if (isFolder.HasValue) return isFolder.Value;
				try
				{
					if (FSI == null)
					{
						isFolder = cHelperFiles.DirectoryExists(FullPath); //this sucks as it adds an extra disk acces
					}
					else
					{
						isFolder = (FSI.Attributes & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory;//this sucks as it adds an extra disk acces
					}
				}
				catch (Exception)
				{ 
					// Any failure, including a null FSI making FullPath throw, is cached as a
					// folder. The value is then kept until the setter changes it.
					isFolder = true;
				}
				return isFolder == true;
			}

			set
			{
				isFolder = value;
			}
		}

		[JsonProperty]
		public virtual string FullPath
		{
			get
			{
				return FSI.FullName;
			}
			set
			{
				// Stores a FileInfo even for folders; IsFolder later decides by attributes. An
				// empty fileNameWithoutExt counts as not computed, so FileName recomputes. JSON
				// deserialization comes through this setter.
				FSI = new FileInfo(value); //This is a FileInfo, but will be used for both files and folders
				fileNameWithoutExt = string.Empty;
			}
		}

		public string ParentPath
		{
			get
			{
                try
                {
					//throws error for network UNC paths
					return Path.GetDirectoryName(FullPath);
				}
                catch
                {
					var pp = cHelperFiles.ExtractDir(FullPath);
					return (pp ?? FullPath);
				}
			}
		}

		public virtual string FileName
		{
			get
			{
				// Empty means not computed, so a name that is really empty is recomputed on every
				// read.
				if (string.IsNullOrEmpty(fileNameWithoutExt))
				{
					try
					{
						if (fsi != null)
						{
							if (IsFolder) fileNameWithoutExt = fsi.Name; 
							else fileNameWithoutExt = cHelperFiles.GetFileNameWithoutExtensionFromName(fsi.Name);
							return fileNameWithoutExt;
						}
					}
					catch (System.ArgumentException)
					{ 
						//can happen "Argument 'path' is empty or contains only white spaces."
					}

					if (IsFolder) fileNameWithoutExt = cHelperFiles.GetFileNameWithExtFromPath(FullPath); 
					else fileNameWithoutExt = cHelperFiles.GetFileNameWithoutExtensionFromName(FullPath);
				}
				return fileNameWithoutExt;
			}

		}

		public virtual string FileNameWithExt
		{
			get
			{
				if (_fileNameWithExt == null)
				{
					if (fsi != null)
					{
						try
						{
							_fileNameWithExt = fsi.Name;
						}
						catch  //Can throw if the name contains '?'  
						{
						}
					}

					if (_fileNameWithExt == null)
					{
						_fileNameWithExt =  cHelperFiles.GetFileNameWithExtFromPath(FullPath);
					}
				}
				return _fileNameWithExt;
			}
		}

		public string Extension
		{
			get
			{
				if (IsFolder) return string.Empty;

				if (FSI == null) return cHelperFiles.GetExtension(FullPath, true);
				return FSI.Extension;
			}
		}

		public string ExtensionNoDot
		{
			get
			{
				if (IsFolder) return "[DIR]";
				// Strips the dot: ".txt" gives "txt".
				if (Extension.Length > 0) return Extension.Substring(1);
				return string.Empty;
			}
		}

		public string FileType
		{
			get
			{
				if (fileType == null) //vastly more efficient, but proterbly not a good idea if filetype might change externally at a later date...
				{
					if (IsFolder)
					{
						fileType = "[DIR]";
					}
					else
					{
						fileType = cHelperFiles.GetExtensionLowerNoDot(FullPath);
					}
				}
				return fileType;

			}
			set
			{
				fileType = value;
			}

		}

		public string Owner
		{
			get 
			{
				if (string.IsNullOrEmpty(owner))
				{
					try
					{
                        owner = System.IO.File.GetAccessControl(FullPath).GetOwner(typeof(System.Security.Principal.NTAccount)).ToString();
						var i = owner.IndexOf('\\');
						if (i != -1 && owner.Substring(0, i) == Environment.MachineName)
						{
							owner = "." + owner.Substring(i);
						}
					}
					catch
					{
						// The no-access text is non-empty, so it is not retried until the owner is
						// cleared.
						owner = Properties.Resources.Watermark_NoAccess;
					}
				}
				return owner;
			}
			set
			{
				owner = value;
			}
		}

		public ImageSource Icon
		{
			get
			{
				// Runs on the first read with no icon, or after UpdateIcon sets TryAgain. Setting
				// Extracting stops later reads from starting a second task.
				if ((icon == default && IconExtractionState == IconExtractionStates.Unknown) ||
					 IconExtractionState == IconExtractionStates.TryAgain)
				{
                    if (string.IsNullOrEmpty(this.FullPath))
                        return null;

					if(IconsManager.IconBlacklist.ContainsKey(FileType)) 
					{
						IconExtractionState = IconExtractionStates.Invalid;
						return null;
					}

					IconExtractionState = IconExtractionStates.Extracting;
					// Set directly without notification, so the view has the type icon while the
					// shell icon arrives through the dispatcher.
					icon = IconsManager.GetImageForExtension(FileType); //this will also return a custom icon

					if (FileType == "2do" || FileType == "2dx") //two do icon cannot use bellow settings, so stop here
					{
						IconExtractionState = IconExtractionStates.ExtractedWithOverlay;
					}
					else
					{
						ExtractShellIcon();
					}
				}
				return icon;
			}

			set
			{
				if (icon != value)
				{
					icon = value;
					OnPropertyChanged("Icon");
				}
			}
		}

		private bool TrySetIconAndState(ImageSource _icon, IconExtractionStates _state)
		{
			// UpdateIcon may set TryAgain while this task runs. The stale result is then dropped,
			// and the next Icon read starts a new extraction.
			if (IconExtractionState == IconExtractionStates.TryAgain)  //Got invalidated from the outside
				return false;

			IconExtractionState = _state;
			
			//use a direct UI access outside the attached events...
			Application.Current?.Dispatcher?.BeginInvoke(new Action(() => Icon = _icon));
			return true;

		}

		private void ExtractShellIcon()
		{
            Task.Factory.StartNew(() =>
            {
				if (!IconsManager.IsOneOfCustomIcons(FileType) && FileType != "[DIR]") //Otherwise it will just return the restricted icons; Leave if custom icon
				{
					// The Icon getter has already set icon from the per-extension lookup, so this
					// per-file shell lookup only runs when that lookup gave nothing.
					if (icon == default)
					{
						// Longer paths only get the extension's icon, and they return before the
						// overlay pass.
						if (FullPath.Length > 259) // our Shell stuff can'tdeal with more...
						{
							TrySetIconAndState(cIcon2.GetShellIconAsBitmapSource(Extension, Shell32.FileAttributes.SmallIcon, false, true), IconExtractionStates.Extracted);
							return;
						}
						else
						{
							var _icon = cIcon2.GetShellIconAsBitmapSource(FullPath, Shell32.FileAttributes.SmallIcon, false, true);
							if (_icon != null)
							{
								if (IconsManager._cacheIcons)
									IconsManager.StoreIcon(FileType, _icon);

								if (TrySetIconAndState(_icon, IconExtractionStates.Extracted) == false)
									return; //Canceled

								FiletypeMeta = FileType; // this needs to be run after set IconExtractionState

							}
							else
							{
								// Later items of this type return null from Icon straight away; a
								// type already listed is left as is.
								IconsManager.IconBlacklist.TryAdd(FileType, true);
								IconExtractionState = IconExtractionStates.Invalid;
								return; //Invalid icon
							}
						}
					}
				}
				else if (IconsManager.IsOneOfCustomIcons(FileType) && IsNetworkPath == true)
				{
					//We need to TRY to see if we need the overlay
					var _icon = cIcon2.GetShellIconAsBitmapSource(FullPath, Shell32.FileAttributes.SmallIcon, false, true);
					if (_icon != null)
					{
						if (TrySetIconAndState(_icon, IconExtractionStates.ExtractedWithOverlay) == false)
							return; //Canceled
					}
				}

				// only continue here if we really needs the overlay
				if (IconExtractionState != IconExtractionStates.TryAgain) //Check if canceled
					IconExtractionState = IconExtractionStates.ExtractingWithOverlay;

				if (IsFolder)
				{
					ImageSource _icon = null;
					// A 3-character path is a drive root such as "C:\"; it skips the name lookup
					// and can only get the shell folder icon below.
					if(FullPath.Length != 3) // to avoid getting the Network icon for drives w/o labels, causing GetShellFolderIconAsBitmapSource
					{
                        try
                        {
							if (FavoritesSingleton.IsPathToPhoneRoot(this.FullPath)) // to give phone icon to mapped phone folders
                            {
								_icon = IconsManager.GetUnicodeSymbolAsBitmapImage("\uE8EA", MainSettings.Instance.PixelsPerDip);
							}
							else
							{
								_icon = IconsManager.GetImageForFolderName(FileName); // I have added the phone unicode symbol to this one as well
							}
                        }
                        catch (Exception)
                        {
                        }
					}


					if (_icon != null && IsNetworkPath == true)
					{
						if (TrySetIconAndState(_icon, IconExtractionStates.ExtractedWithOverlay) == false)
							return; //Canceled
					}
					else
					{
						// The last argument passes the inverse of ExtractAllFolderIcons.
						if (_icon == null && MainSettings.Instance.ShowIconOverlays)
						{
							_icon = cIcon2.GetShellFolderIconAsBitmapSource(FullPath, Shell32.FileAttributes.SmallIcon, true, !Settings.Default.ExtractAllFolderIcons);
						}

						if (_icon != null)
						{
							if (TrySetIconAndState(_icon, IconExtractionStates.ExtractedWithOverlay) == false)
								return; //Canceled
						}
					}
				}
				else if (IconsManager.IsOneOfCustomIcons(FileType) && IsCloudOnly) // OneDrive on cloud only, try to get the original icon
				{
					// If file is determined to be on the cloud, then get the original FileExt icon instead
					ImageSource _icon = cIcon2.GetShellIconAsBitmapSource(Extension, Shell32.FileAttributes.SmallIcon, false, true);
					if (_icon != null)
					{
						if (TrySetIconAndState(_icon, IconExtractionStates.Extracted) == false)
							return; //Canceled
					}
				}
				else if (IsNetworkPath != true) // files
				{
					ImageSource _icon = cIcon2.GetShellIconAsBitmapSource(FullPath, Shell32.FileAttributes.SmallIcon, true, IconsManager.IsOneOfCustomIcons(FileType));
					if (_icon != null)
					{
						if (TrySetIconAndState(_icon, IconExtractionStates.ExtractedWithOverlay) == false)
							return; //Canceled
					}
				}
				// Still ExtractingWithOverlay means no overlay icon was set and nothing
				// invalidated it.
				if (IconExtractionState == IconExtractionStates.ExtractingWithOverlay) //Check if canceled
					IconExtractionState = IconExtractionStates.Extracted;
			},
			tokenSource.Token,
			TaskCreationOptions.None,
			FactorySTA.MyStaIcon).ConfigureAwait(false);
		}



		public string FiletypeMeta
		{
			get
			{
				return filetypeMeta;
			}
			set
			{
				if (filetypeMeta != value)
				{
					filetypeMeta = value;
				}
			}
		}

		public virtual DateTime FileDate
		{
			get
			{
				//Throws Access denied on network files, if DateTime.MinValue.Ticks is set
				try //for efficiency, we don't test exsistans per file, so means we might get an exceptio here
				{
					if (FSI != null)
					{
						var date = FSI.LastWriteTime;

						//Access Denied results in: 1600-12-31T23:00:00; and ignoretime - results in: 1601-01-01T01:00:00
						if (date.Year < 1901) // To avoid Access denied network files causes "filters.IsDateRangeCategory()" to not work, [fsi  outer exception {"The specified time is not supported for this file system."}]
						{
							return DateTime.Now;
						}
						else
						{
							return FSI.LastWriteTime;
						}
					}
				}
				catch
				{
					return DateTime.Now;
				}
				return DateTime.Now;
			}
		}

		public DateTime FileDateCreated
		{
			get
			{
                try
                {
					if (FSI != null)
					{
						var date = FSI.CreationTime;
						if (date.Year < 1901)
						{
							return DateTime.Now;
						}
						else
						{
							return FSI.CreationTime;
						}
					}
				}
				catch
				{
					return DateTime.Now;
				}
				return DateTime.Now;
			}
		}

		public string FileDateRelative
		{
			get
			{
				if (fileDateRelative != null) return fileDateRelative;
				fileDateRelative = cHelper.ConvertToFileDateRelative(this.FileDate); //This will sometimes return the same as FileDate!
				return fileDateRelative;
			}
		}

		public void UpdateFileAge()
		{
			fileDateRelative = null;
			UpdateView(false);
		}

		public int AgeDays
		{
			get
			{
				if (ageDays == -1)
				{
					// Whole calendar days: a file written just before midnight yesterday gives 1
					// even when under a minute old. The value is never reset, and a fallback
					// FileDate gives 0.
					ageDays = (DateTime.Today - this.FileDate.Date).Days;
				}
				return ageDays;
			}
		}

		public bool ShowPath
		{
			get => showPath;
			set
			{
				if (showPath != value)
				{
					showPath = value;
					OnPropertyChanged("ShowPath");
				}
			}
		}

		public double FileSizeMB
		{
			get
			{
				if (FSI == null || FSI.EntryInfo == null) return 0;
				if (IsFolder) return 0;
				try //In case of root junction through \\?\Volume{
				{
					// Decimal megabytes: 5,242,880 bytes gives 5.24288 here and 5.0 in
					// FileSizeMiB.
					return (FSI.EntryInfo.FileSize / 1000000.0);
				}
				catch
				{
					return 0;
				}
			}
		}

		public double FileSizeMiB
		{
			get
			{
				if (FSI == null || FSI.EntryInfo == null) return 0.0;
				if (IsFolder) return 0.0;
				try //In case of root junction through \\?\Volume{
				{
					return (FSI.EntryInfo.FileSize / (1048576.0));
				}
				catch
				{
					return 0.0;
				}
			}
		}

		public long FileSizeLong
		{
			get
			{
				if (IsFolder) return 0;
				try //In case of root junction through \\?\Volume{
				{
					// Keeps the last known size when EntryInfo is missing; it starts at 0.
					if (FSI?.EntryInfo != null)
						FileSizeLongCashed = FSI.EntryInfo.FileSize;

					return FileSizeLongCashed;
				}
				catch
				{
					return 0;
				}
			}
		}

        public bool IsNetworkPath 
		{ 
			get 
			{
				if (isNetworkPath == null)
				{
					// Only a leading "\\" counts; a null path gives false, and the result is
					// cached.
					isNetworkPath = FullPath?.Length > 2 && FullPath.StartsWith(@"\\");
				}
				return (bool)isNetworkPath;
			} 
		}

		public FolderSizeState FolderSizeState
		{
			get => folderSizeState;
			set { folderSizeState = value; } //Internal only
		}

		public long FolderSizeLong
		{
			get
			{
				//Folder size needs to be cashed as GetFolderSize is slow when multuple calls are done over a network
				if (FolderSizeState >= FolderSizeState.Calculating)
				{
					return folderSizeLong;
				}
				else
				{
					if (Settings.Default.ShowFolderSize == false)
					{
						FolderSizeState = FolderSizeState.Skipped;
						return 0;
					}

					if (Settings.Default.ShowFolderSizeOnNetwork == false && IsNetworkPath)
					{
						FolderSizeState = FolderSizeState.Skipped;
						return 0;
					}

					if (IsFolder == false)
					{
						FolderSizeState = FolderSizeState.Skipped;
						return 0;
					}

					if (cHelper.SizeWord == string.Empty)
					{
						FolderSizeState = FolderSizeState.Skipped;
						return 0;
					}
					// Calculating is set before the task starts, so reads in the meantime return
					// the stored value, 0 at first.
					if (folderSizeState == FolderSizeState.Unset)
					{
						FolderSizeState = FolderSizeState.Calculating;
						GetFolderSizeLong();
					}
					return folderSizeLong;
				}
			}
			set
            {
				folderSizeLong = value;
				UpdateView(true);
				OnPropertyChanged("FolderSizeLong");
			}
		}

		private void GetFolderSizeLong()
		{
			Task.Factory.StartNew(() =>
			{
				try
				{
					using (var shellFolder = new Jam.Shell.ShellBrowser(FullPath))
                    {
						var text = shellFolder.GetInfoTip();                                
						if (cHelper.ParseFolderSize(text, out long size))
						{
							TrySetFolderSize2( size);
							return; // stop the thread here
						}
					}
				}
                catch
                {
				}			
				TrySetFolderSizeToNoValue();
			},
			tokenSource.Token,
			TaskCreationOptions.None,
			FactorySTA.MyStaFolderSize).ConfigureAwait(false);
        }

		//This does not invalidate, nor reevaluate, but sets it -typically in the GetFolderSize() - method
		private void TrySetFolderSize2(long size)
		{
			//use a direct UI access outside the attached events...
			Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
			{
				// The state is set before the value, so a getter read during the notification sees
				// a final state and starts nothing.
				FolderSizeState = FolderSizeState.Set;
				FolderSizeLong = size;
			}));
		}

		private void TrySetFolderSizeToNoValue()
		{
			//use a direct UI access outside the attached events...
			Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
			{
				FolderSizeState = FolderSizeState.NoValue;
				FolderSizeLong = 0;
			}));
		}

		public bool HasThumb256NoDir()
		{
			if (thumb == default || thumbDesiredState != ThumbStates.Thumb256NoDir)
				return false;

            return true;
        }

        public BitmapSource Thumb256NoDir
		{
			get
			{
				return GetThumb(ThumbStates.Thumb256NoDir); 
			}
		}

		public BitmapSource Thumb256
		{
			get
			{
				return GetThumb(ThumbStates.Thumb256); 
			}

		}

		public BitmapSource Thumb96
		{
			get
			{
				return GetThumb(ThumbStates.Thumb96);   //just return what is already there - the UI seems to change the size somewhere to 96*96
			}

		}

		private void AnnounceThumb(ThumbStates specs)
		{
			switch (specs)
			{
				// Used without changing thumbState, so the re-read follows whatever state the
				// caller left.
				case ThumbStates.Thumb256NoDir:
						OnPropertyChanged("Thumb256NoDir");
					break;
				case ThumbStates.Thumb256:
					OnPropertyChanged("Thumb256");
					break;
				case ThumbStates.Thumb96:
					OnPropertyChanged("Thumb96");
					break;
				default:
					break;
			}
		}

		private void AnnounceThumbOnDispatcher(ThumbStates specs)
		{
			Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
			{
				// thumbState is set on the UI thread just before notifying, so the binding's
				// re-read hits the fast path in GetThumb. This also happens when no thumb was
				// found, so the result, even null, sticks until the state is reset.
				thumbState = specs;
				switch (specs)
				{
					case ThumbStates.Thumb256NoDir:
						OnPropertyChanged("Thumb256NoDir");
						break;
					case ThumbStates.Thumb256:
						OnPropertyChanged("Thumb256");
						break;
					case ThumbStates.Thumb96:
						OnPropertyChanged("Thumb96");
						break;
					default:
						break;
				}
			}));
		}

		private BitmapSource GetThumb(ThumbStates sizeRequested)
		{
			if (thumbState == sizeRequested) // return asap
			{ 
				return thumb;
			}

			// Blacklisted types become Failed on every miss and skip straight to the type fallback
			// below.
			if (MainSettings.ThumbnailBlacklist != null && MainSettings.ThumbnailBlacklist.ContainsKey(FileType))
			{
				thumbState = ThumbStates.Failed;
			}

			// A repeat request for the size being extracted returns the current thumb. A different
			// size falls through, becomes the desired size and starts another extraction.
			if (thumbState == ThumbStates.Extracting && sizeRequested == thumbDesiredState) //Give new request that matched the latest requested asap
			{
				return thumb; //We will get called again, once it actually gets extracted
			}

			if (thumbState != ThumbStates.Failed && thumbState != ThumbStates.CloudSkipped)
			{
				thumbDesiredState = sizeRequested;

				if (IsCloudOnly && Settings.Default.GetCloudThumbs == false)
				{
					// CloudSkipped sticks, so later calls keep this placeholder.
					thumbState = ThumbStates.CloudSkipped;
					if (sizeRequested == ThumbStates.Thumb96 || sizeRequested == ThumbStates.Thumb256)   //we keep the cloud placeholder icon, so empties stay empty
						thumb = GetGenericThumb();
					else
						thumb = null;
					return thumb;
				}
				//Standard StandardThumbnail Process
				if (sizeRequested == ThumbStates.Thumb256NoDir && IsFolder) // We want the exact icon
				{
					// The state is set so later NoDir reads for this folder return null at once.
					thumbState = ThumbStates.Thumb256NoDir;
					thumb = null;
					return thumb;
				}

				thumbState = ThumbStates.Extracting;

				// Exact, case-sensitive match; other casings of Thumbs.db go through normal
				// extraction.
				if (FileNameWithExt?.Equals("Thumbs.db") == true)
				{
					thumbState = ThumbStates.NoneFound;
				}
				else
				{
					ExtractShellThumb2Thread(sizeRequested);
				}

				// Folders return before the per-type placeholder below.
				if (IsFolder)
				{
					thumb = FolderThumbRender.FolderThumbDefault; //special case, we render multple folder images, and show one a.t.a.
					return thumb;
				}

			}

			// Files get a per-type placeholder while extraction runs; folders returned earlier
			// with FolderThumbDefault.
			if (thumb == default)
			{
				thumb = GetCashedOrSavedThumbForType(sizeRequested);
			}

			return thumb;
		}


		private async void GetPDFThumbAsyncOLD(ThumbStates size)
		{
			try
			{
				var thumb = await PdfHelper.GetPdfPage0ImageAsync(FullPath).ConfigureAwait(true);
				this.thumb = thumb;
				if (thumb != default)
				{
					AnnounceThumbOnDispatcher(size);
				}
				else
					ExtractShellThumb2Thread(size);
			}
			catch { }
		}

		private void ExtractShellThumb2Thread(ThumbStates size)
		{ 
			Task.Factory.StartNew(() =>
			{
				// Same wait for touch scrolling only, in 100 ms steps.
				while (Blockers.IsTouchScrollingInProgress)
				{
					Thread.Sleep(100);
				}
				ExtractShellThumb2(size);
			}, 
			tokenSource.Token,
			TaskCreationOptions.None,
			FactorySTA.MyStaThumb).ConfigureAwait(false);
		}

		private void ExtractShellThumb2(ThumbStates size, bool forceGetNew = false) //Called each time the ChachedThumb is Null. Needs to store the current Thumb size!
		{
			try //Try to react to non existing on-network root folders;
			{
				cShellThumb._lastQueuedFileThumb = FullPath; //This is for debugging only
				bool foldersTimedOut = false;
				BitmapSource _thumb = null;
				FFDData ffdDbData;

				if (forceGetNew == false)
                {
					//Always store the date we took from frist encounter of the thumbsDB - id a MATCH, just use it
					ffdDbData = ThumbsDb.Instance.GetThumbFromDb(FullPath, size == ThumbStates.Thumb96 ? 96 : 256);
					if (ffdDbData != null && ffdDbData.Thumb != null)
                    {
						// A stored thumb is reused when its date is at most 30000 ticks (3 ms)
						// older than the file date. For example, a stored date 10,000 ticks older
						// matches; one 40,000 ticks older is treated as stale and deleted. A
						// stored date newer than the file always matches.
						if (ffdDbData.T >= FileDate.Ticks - 30000) // to prevent small file osciliations due to different precision on time recodding causes a non-match with the LiteDB consolidated date
                        {
							thumb = ffdDbData.Thumb;
							AnnounceThumbOnDispatcher(size);
							return;
                        }
						else
						{
							ThumbsDb.Instance.RemoveThumbFromDb(FullPath, size == ThumbStates.Thumb96 ? 96 : 256);
						}
					}
				}


				if (FileType == "max")
				{
					//For 3dsMax, first try to extract embedded thumbnail. This occurs in ~ 50 % of files
					_thumb = cShellThumb.GetThumbnailCropped(FullPath, 512);
				}
				else if ((FileType == "pdf" || FileType == "ai") && Settings.Default.UsePdfHandler == true && IsCloudOnly == false)
				{
					//Try to get using PDFTumbExtractor
					var meta = new FileMetadata();
					meta.GeneralFileType = GeneralFileTypes.Pdf;
					_thumb = PdfimumViewer.GetPdfThumbAndMeta(meta, FullPath, size == ThumbStates.Thumb96 ? 96 : 256);
					if (meta.HasAny)
					{
						// Full PDF metadata taken here is what lets ExtractMeta return true for
						// PDFs without reading them again.
						this.meta = meta;
						this.MetadataState = MetadataStates.Full;
					}
				}
                else if (FileType == "ico" && IsCloudOnly == false) //This extracts the highres thumb from ico-file
                {
					_thumb = ImageHelper.GetHighestResolutionIcon(FullPath);
				}
				else if (MainSettings.ThumbnailBlacklist != null && MainSettings.ThumbnailBlacklist.ContainsKey(FileType))
				{
				}
				else if (MainSettings.UseLocalThumbsDb == true)
				{
					// A link whose target cannot be resolved gets no thumb.
					if (this.fsi != null && this.fsi.EntryInfo.IsSymbolicLink)
					{
						var linkedPath = SymbolicLinkHelper.GetSymbolicLinkTarget(FullPath);
						if (linkedPath != null)
						{
							_thumb = cShellThumb.GetThumbnailNoCache(linkedPath, out foldersTimedOut, size == ThumbStates.Thumb96 ? 96 : 256, IsFolder);
						}
					}
					else
					{
						_thumb = cShellThumb.GetThumbnailNoCache(FullPath, out foldersTimedOut, size == ThumbStates.Thumb96 ? 96 : 256, IsFolder);
					}
					if (foldersTimedOut == true) // give it a couple of more services before we give up
					{
						_thumb = cShellThumb.GetThumbnail(FullPath, out foldersTimedOut, size == ThumbStates.Thumb96 ? 96 : 256, ThumbTypes.ThumbOnly);
					}
				}
				else
				{
					_thumb = cShellThumb.GetThumbnail(FullPath, out foldersTimedOut, size == ThumbStates.Thumb96 ? 96 : 256, ThumbTypes.ThumbOnly);
				}

				if (_thumb != default)
				{
					// Frozen so the bitmap made on this STA worker can be read by the UI thread.
					_thumb.Freeze();
					// Anything wider than 257 px is scaled to 96 or 256. For example, the 512 px
					// thumb requested for "max" files ends up at 256 for the larger sizes.
					if (_thumb.PixelWidth > 257) //This is not to save space in the database (it does, but that is a minor side effext) - but primarily for that they look better in our UI dues to less image processing - which gives a more size-uniform list indents
					{
						_thumb = ImageHelper.ResizeBitmap(_thumb, size == ThumbStates.Thumb96 ? 96 : 256);
					}
					thumb = _thumb;
					ThumbsDb.Instance.StoreThumbInDb(
						FullPath,
						_thumb,
						size == ThumbStates.Thumb96 ? 96 : 256,
						this.FileDate.Ticks,
						this.IsFolder);
				}
				else
				{
					thumbExtractAttemptNumber++;

					// A timeout queues another try only while fewer than four attempts have
					// failed. The counter is never reset, so it counts across sizes and later
					// requests.
					if (foldersTimedOut  && thumbExtractAttemptNumber < 4)  //it's better for folder overviews to try again, but still escape megative impacts in cloud
                    {
						thumbState = ThumbStates.Waiting; //Another thread is alreday initiated, so it won't try to trigger another of these
						QueueThumbExtracting(size, tokenSource);
						return; // we don't care about the rest, since it will be rerendered
					}
					else
					{
						// Thumb256NoDir gets no fallback and stays empty.
						if (size != ThumbStates.Thumb256NoDir) //we don't even want to sample a different thumb
                        {
							if (IsFolder == false)
							{
								if(IconsManager.IsOneOfCustomIcons(FileType))
                                {
									thumb = cShellThumb.GetThumbnail(FullPath, out bool foldersTimedout, size == ThumbStates.Thumb96 ? 96 : 256, ThumbTypes.IconOnly);
									if (thumb != null)
										ThumbsDb.Instance.StoreThumbInDb(
									FullPath, 
									thumb,
									size == ThumbStates.Thumb96 ? 96 : 256,
									FileDate.Ticks, false);
								}
								else
								{
									ffdDbData = ThumbsDb.Instance.GetThumbFromDb(FileType, size == ThumbStates.Thumb96 ? 96 : 256);
									if (ffdDbData != null && ffdDbData.Thumb != null)
									{
										thumb = ffdDbData.Thumb;
									}
									else
									{
										thumb = GetAnyThumnailFailsafe(size == ThumbStates.Thumb96 ? 96 : 256);
										if (thumb != null)
										{
											//Store all generic once, so we both can force them to load, but also to list the available meta-data items                               
											ThumbsDb.Instance.StoreThumbInDb(
											FileType, //The generic will be named after FileType
											thumb,
											size == ThumbStates.Thumb96 ? 96 : 256,
											FileDate.Ticks, false);

											ThumbsDb.StoreTypeIconInCache(FileType, thumb, size == ThumbStates.Thumb96);
										}
									}

								}
							}
							else if (MainSettings.UseLocalThumbsDb == false)
							{
								thumb = cShellThumb.GetThumbnail(FullPath, out bool ntimeout, size == ThumbStates.Thumb96 ? 96 : 256, ThumbTypes.ThumbOrIcon);
							}
						}
					}
				}

				AnnounceThumbOnDispatcher(size); //We use this instead of String / FullPath, since event get's called multiple times if there is multiple resolutions

			}
			catch (Exception)
			{
				// No announcement on failure, so the view keeps whatever thumb it had until it
				// reads again.
				this.thumbState = ThumbStates.Failed;
			}
		}


		/// <summary>
		/// The purpose is to give up one time only, so multi-threads can put less-pressure on same target folders,
		/// The 'assumption' is that one extraction thread will be able to populate full data in a matter of time...
		/// </summary>
		/// <param name="size"></param>
		/// <param name="tempToken"></param>
		/// <returns></returns>
		private async Task QueueThumbExtracting(ThumbStates size, CancellationTokenSource tempToken)
		{
			try
			{
				await Task.Delay(1000, tempToken.Token); //500 was not enough - we need this after we started to control the amounts of threads spawned...
				// Only a request still Waiting is restarted. Detaching resets Waiting to Unknown
				// and cancels the token, which makes the delay throw.
				if (thumbState == ThumbStates.Waiting)
				{
					Task.Factory.StartNew(() =>
					{
						ExtractShellThumb2(size);
					},
					tokenSource.Token,
					TaskCreationOptions.None,
					FactorySTA.MyStaThumb).ConfigureAwait(false);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Runs on the caller's thread, skips the database lookup and extracts 96 before 256.
		/// </summary>
		internal void RegenerateThumb()
		{
			ExtractShellThumb2(ThumbStates.Thumb96, true);
			ExtractShellThumb2(ThumbStates.Thumb256, true); 
		}

		internal BitmapSource GetAnyThumnailFailsafe(int size)
		{
			BitmapSource _thumb = cShellThumb.GetThumbnail(FullPath, out bool foldersTimedout, size, ThumbTypes.IconOnly);

			//...and last fallback, since we don't need to try for folders
			if (_thumb == default)
			{
				return GetGenericThumb();
			}
			return _thumb;
		}



		private BitmapSource GetGenericThumb()
		{
			if (IsFolder)
			{
				return FolderThumbRender.FolderThumbDefault;
			}
			else
			{
				return cIcon2.GetShellIconAsBitmapSource(Extension, Shell32.FileAttributes.LargeIcon, false, true);
			}
		}

		private BitmapSource GetCashedOrSavedThumbForType(ThumbStates sizeRequested)
		{
			//Ignore any thumbs if Folder
			if (sizeRequested == ThumbStates.Thumb256NoDir)
			{
				// Thumb256NoDir never gets a type placeholder.
				return null;
			}

			if (IconsManager.IsOneOfCustomIcons(FileType))
            {
				return null; // We want the custom icons, not a cashed typeThumb of the predefined icon that is shown if a custom icon is found
            }

			BitmapSource _thumb = null;
			_thumb = ThumbsDb.GetTypeIconFromCache(FileType, sizeRequested == ThumbStates.Thumb96);
			if (_thumb == default) //All fallbacks failed... 
			{
				_thumb = GetAnyThumnailFailsafe(sizeRequested == ThumbStates.Thumb96 ? 96 : 256);
				if (_thumb != null)
				{
					ThumbsDb.StoreTypeIconInCache(FileType, _thumb, sizeRequested == ThumbStates.Thumb96);
				}
			}
			return _thumb;
		}


		public Visibility ThumbnailVisible
		{
			get => thumbnailVisible;
			set
			{
				if (thumbnailVisible != value)
				{
					thumbnailVisible = value;
					OnPropertyChanged("ThumbnailVisible");

				}
			}
		}

		public object Metadata
		{
			get => metadata;
			set
			{
				if (metadata != value)
				{
					metadata = value;
					OnPropertyChanged("Metadata");
				}
			}
		}

		public MetadataStates MetadataState
        {
            get; set;
        }

        public FileMetadata Meta
        {
			get => meta;
			set => meta = value;
        }
                           
        /// <summary>
		/// If requestFullMeta == false, it will set the status to 'Single', otherwise to 'Full'
		/// States are: MetadataStates.[ Unknown, Extracting, Single, NoneFound, Full]
		/// </summary>
		/// <param name="requestFullMeta"></param>
		/// <returns></returns>
		public async Task<bool> ExtractMeta(bool requestFullMeta = false)
		{
            if (this.meta != null)
			{
				if (this.MetadataState == MetadataStates.Full && requestFullMeta == true)
				{
					return true; //Already gotten the full meta - stop here
                }
            }

			//Just in case the user gets lost, or the extraction is lagging
			if (MetadataState == MetadataStates.Extracting || MetadataState == MetadataStates.NoneFound)
				return false;

			if (IsFolder) return false;

			// Returns true without changing MetadataState.
			if (FileType == "pdf" && requestFullMeta == true) //Then we already have full data from the PDFRenderer :)
			{
				return true;
			}

			// Extracting is set before the network and cloud checks. Returning there leaves it
			// Extracting, so later calls return false at the check above until the state is reset,
			// for example when the last view detaches.
			MetadataState = MetadataStates.Extracting;

            if (Melratra.Properties.Settings.Default.ShowMetadataOnNetwork == false && IsNetworkPath == true && cHelperFiles.IsWSL(FullPath) == false)
            {
				return false;
            }

			if (IsCloudOnly == true)
				return false;




			try
			{
				// Polls every 50 ms until thumbnail extraction for this item leaves Extracting.
				while (thumbState == ThumbStates.Extracting)
				{
					await Task.Delay(50);
				}


				var isText = (GeneralFileType == GeneralFileTypes.Text);
				if (requestFullMeta == true && isText)
				{
					// Task.Factory.StartNew with an async lambda returns a Task<Task>. This await
					// finishes when the lambda reaches its first await, not when the text has been
					// read, so ExtractMeta returns true while the read and the state changes below
					// are still pending.
					await Task.Factory.StartNew(async () =>
					{
						try
						{
							string descString = null;
							if (FileType == "url")
							{
								descString = await cHelperFiles.ReadFileContentAsync(FullPath, 300, "URL=", "\r");
							}
							else if (FileType == "html" || FileType == "htm")
							{
								descString = await cHelperFiles.ReadFileContentAsync(FullPath, 1024, "description\" ", ">");
							}
							else
							{
								descString = await cHelperFiles.ReadFileContentAsync(FullPath, 300, "", "\r", true);
							}

							if (descString != null)
							{
								var meta = new FileMetadata();
								meta.Add("Text",
									new FileMetadataElement() { Text = descString, MinWidth = MainSettings.MetadataColumnWidth * 2, TextAlign = TextAlignment.Left, ShouldRenderAlone = true, Multiline = true });

								this.Meta = meta;
								// The view update is queued before the state becomes Full.
								Application.Current?.Dispatcher?.BeginInvoke(new Action(() => UpdateView(false))); 
								this.MetadataState = MetadataStates.Full;
							}
							else
							{
								this.MetadataState = MetadataStates.NoneFound;
							}
						}
						catch
						{
							this.MetadataState = MetadataStates.NoneFound;
						}
					},
					tokenSource.Token,
					TaskCreationOptions.None,
					FactorySTA.MyStaMetadata);
				}
				else if (isText)
				{
					//Do not show text column for text files (they open in Notepad anyway) unless we are in full-metanode after scrollUI has stopped
					this.MetadataState = MetadataStates.Single;
				}
				else
				{
					var _generalFileType = this.GeneralFileType; //To avoid cross-thread call
					await Task.Factory.StartNew(() => {

						// This task's thread sleeps until both scroll flags clear.
						while (Blockers.ScrollingInProgress || Blockers.IsTouchScrollingInProgress)
                        {
							Thread.Sleep(100);
                        }


						var meta = new FileMetadata();
						try
						{
							switch (_generalFileType)
							{
								case GeneralFileTypes.Image:
								case GeneralFileTypes.Photo:
									meta = MetadataHelperImage.GetMeta(FullPath, requestFullMeta);
									break;

								case GeneralFileTypes.Video:
								case GeneralFileTypes.Movie:
									MetadataHelperVideo.GetMeta(FullPath, meta, requestFullMeta);
									break;

								case GeneralFileTypes.Application:
								case GeneralFileTypes.Link:
								case GeneralFileTypes.Archive:
								case GeneralFileTypes.CAD:
									MetadataHelperOther.GetMeta(FullPath, meta, _generalFileType, requestFullMeta);
									break;

								case GeneralFileTypes.Document:
									MetadataHelperDocument.GetMeta(FullPath, meta, requestFullMeta);
									break;

								case GeneralFileTypes.Audio:
									MetadataHelperAudio.GetMeta(FullPath, meta, requestFullMeta);

									break;
								case GeneralFileTypes.Song:
								{

									var s = new Stopwatch();
									s.Start();
									MetadataHelperMP3.GetMeta(FullPath, meta, requestFullMeta);
									var ticks = s.ElapsedMilliseconds;
									s.Restart();
									var ticks2 = s.ElapsedMilliseconds;
									break;
								}

								case GeneralFileTypes.Pdf:
									meta = PdfimumViewer.GetPdfMeta(this.FullPath);
									break;
								case GeneralFileTypes.Message:
									MetadataHelperMsg.GetMeta(FullPath, this.FileType, meta, requestFullMeta);
									break;
							}
							// Image and PDF helpers replace meta with their result. If it is null,
							// the state stays Extracting.
							if (meta != null)
							{
								this.Meta = meta;
								this.MetadataState = requestFullMeta ? MetadataStates.Full : MetadataStates.Single;
						        
								Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
								{
									if (meta.HasAny) //Escape and update the listview content if we got any meta, otherwise we have already shown the corret meta columns
									{
										UpdateView(false);
									}
								}));
							}
						}
						catch
						{
							this.MetadataState = MetadataStates.Failed;
						}

					},
					tokenSource.Token, 
					TaskCreationOptions.None, 
					FactorySTA.MyStaMetadata).ConfigureAwait(false);
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// MemberwiseClone shares fsi, thumb, meta, the token source and the subscriber delegate
		/// with the original. Cancelling or cleaning up either one affects background work started
		/// by both.
		/// </summary>
		public FileFolderDataBase ShallowCopy()
		{
			return (FileFolderDataBase)this.MemberwiseClone();
		}

		public BitmapSource GetAlredyExtractedThumbnail()
		{
			return thumb;
		}

		public bool IsGrayedOut { get; set; }

		public bool IsHidden
		{
			get
			{
				// A null FSI or an attribute read error both count as hidden.
				if (FSI == null)
				{
					//Just return true
					return true;
				}

				try
				{
					var attributes = FSI.Attributes;

					if (attributes.IsSet(System.IO.FileAttributes.Hidden))
					{
						return true;
					}
				}
				catch
				{
					//Network error might cause error during extrraction
					return true;
				}
				return false;
			}
		}

		public object BindingNotifier
		{
			get => bindingNotifier;
			set
			{
				//exluded check, to make extra sure that the invalidation got through to the converters
				bindingNotifier = value;
			}
		}

		public void UpdateView(bool fullupdate = true)
		{
			if (fullupdate)
			{
				// A new object always differs, so converters bound to BindingNotifier re-evaluate;
				// the setter has no equality check.
				BindingNotifier = new object();
			}
			else
			{
				BindingNotifier = false; //We keep getting stack-overflow errors with Converters that use BindingOperations.TransferValue sequences
			}

			//Make sure we invalidate these converters /I know it's ugly...
			OnPropertyChanged("BindingNotifier");
		}

		public void UpdateIcon()
		{
			IconExtractionState = IconExtractionStates.TryAgain;
			OnPropertyChanged(nameof(Icon));
		}

		public void UpdateFile(string path = null)
		{
			if (path == null) path = FullPath;

			// Uses the cached IsFolder, which UpdateFile never re-reads, to choose DirectoryInfo
			// or FileInfo.
			if (IsFolder)
			{
				FSI = new DirectoryInfo(path);
			}
			else
			{
				FSI = new FileInfo(path);
			}

			ResetCashedFileProperties();

			BindingNotifier = new object();

			//Or just update all that is visisble 
			OnPropertyChanged("FileName");
			OnPropertyChanged("FileType");
			OnPropertyChanged("FileDate");
			OnPropertyChanged("BindingNotifier");

		}

		private void ResetCashedFileProperties()
		{
			// An extraction in flight keeps its state so its result is still announced. isFolder,
			// isNetworkPath, ageDays, resolution, duration, dateTaken, folder size and the cached
			// file size are not reset here.
			if (thumbState != ThumbStates.Extracting) //Give extration threads a chance...
			{
				thumbState = ThumbStates.Unknown;
			}
			fileType = null;
			MetadataState = MetadataStates.Unknown;
			_fileNameWithExt = null;
			fileNameWithoutExt = null;
			generalFileType = GeneralFileTypes.Undetermined;
			fileDateRelative = null;
			meta = null;
			statusIconCached = string.Empty;
			_oneDriveIconState = OneDriveStates.Unset;
			owner = string.Empty;

			UpdateIcon();
			// thumbState is now Unknown, so the binding's re-read starts a fresh extraction for
			// the last desired size.
			AnnounceThumb(thumbDesiredState);
		}

		public string StatusIconCached
		{
			get
			{
				try
				{
					if (string.IsNullOrEmpty(statusIconCached))
					{
						// An empty result is not cached and is recomputed on every read.
						statusIconCached = GetAttributesIcon((FileAttributesEx)FSI.Attributes);
					}
				}
				catch
				{ }
				return statusIconCached;
			}
		}

		private static string GetAttributesIcon(FileAttributesEx att)
		{
			string statusIcon = string.Empty;

			// A missing entry shows only its own glyph; the encrypted and reparse glyphs are
			// concatenated in that order.
			if (att.IsSet(FileAttributesEx.NotExist))
			{
				return "\uF140";
			}

			if (att.IsSet(FileAttributesEx.Encrypted)) { statusIcon += "\uE72E"; }
			if (att.IsSet(FileAttributesEx.ReparsePoint)) { statusIcon += "\uE71B"; }

			return statusIcon;
		}

		public string Status
		{
			get
			{
				if (Settings.Default.ShowFileAttributes == false)
				{
					return StatusIconCached;
				}
				else
				{
					//Only match OneDrive folders, since then we can use same thread invokation as foder size
					if (_oneDriveIconState == OneDriveStates.Unset)
                    {
						var inSharePoint = MainSettings.SharePointFolders.Any((mp) => FullPath.StartsWith(mp, StringComparison.OrdinalIgnoreCase));

						var oneDriveLocation = Settings.Default.OneDrivePath;
						// "OneDrive" matches case-sensitively anywhere in the path; the other
						// tests are case-insensitive prefixes.
						if ((FullPath.Contains("OneDrive") ||
							(!string.IsNullOrEmpty(oneDriveLocation) && FullPath.StartsWith(oneDriveLocation, StringComparison.OrdinalIgnoreCase)) || //Covers problem when onedrve is installed outside "users" directories
							 inSharePoint ||  //Sharepoint gets the status indicator as well
							(!string.IsNullOrEmpty(FavoritesSingleton.CrossDevicePath) && FullPath.StartsWith(FavoritesSingleton.CrossDevicePath, StringComparison.OrdinalIgnoreCase))) //For cross device symlinks
						 ) 
                        {
							GetOneDriveStateInThread();
						}
						else
						{
							_oneDriveIconState = OneDriveStates.NotOD;
							return StatusIconCached;
						}
					}

					if (oneDriveStatusIcon != string.Empty)
					{
						return StatusIconCached + oneDriveStatusIcon;
					}

					return StatusIconCached;
				}
			}
		}

		/// <summary>
		/// This is a non-time cosumming method to find deleted files
		/// </summary>
		public bool DoesNotExistFromFSI
		{
			get
            {
				if (fsi != null)
				{
					var att = (FileAttributesEx)FSI.Attributes;
					if (att.IsSet(FileAttributesEx.NotExist))
					{
						return true;
					}
				}
				return false;
			}
        }

		/// <summary>
		/// Flag to check we also track offline
		/// </summary>
		public bool IsCloudOnly
		{
			get
			{
				try
				{
					// A null FSI throws here and is caught, giving false.
					var att = (FileAttributesEx)FSI.Attributes;
					if (att.IsSet(FileAttributesEx.RecallOnDataAccess)) { return true; }
				}
				catch
				{ }
				return false;
			}
		}

		internal GeneralFileTypes GeneralFileType
		{
			get
			{
				try
				{
					if (generalFileType == GeneralFileTypes.Undetermined)
					{
						// Empty FileType returns Unknown without caching it.
						if (string.IsNullOrEmpty(FileType))
						{
							return GeneralFileTypes.Unknown;
						}
						else
						if (FileTypeHelper.GeneralFileTypesDict.TryGetValue(FileType, out generalFileType) == false)
						{
							generalFileType = GeneralFileTypes.Unknown;
						}
					}
				}
				catch
				{
					return GeneralFileTypes.Unknown;
				}
				return generalFileType;
			}
		}

		internal void ExtractShortName()
		{
			try
			{
				//Get Shorname (Alphaleonis supports "ShortPath" of path > 260)
				if (FullPath.Length > 248)
				{
					Short83name = Alphaleonis.Win32.Filesystem.Path.GetShort83Path(FullPath);
					// LastIndexOf -1 plus 1 keeps the whole string when there is no backslash.
					Short83name = Short83name.Substring(Short83name.LastIndexOf("\\") + 1);
				}
			}
			catch (Exception)
			{
				//ignored
			}
		}

		public string OneDriveStatusIcon 
		{ 
			get => oneDriveStatusIcon;
			// Gives a full view update instead of a change event for this property.
			set
			{
				oneDriveStatusIcon = value;
				UpdateView(true);
			} 
		}

		private void GetOneDriveStateInThread()
		{
			_oneDriveIconState = OneDriveStates.Extracting;
			try
			{
				Task.Factory.StartNew(() =>
				{
					try
					{
						var odIcon = ColumnExtractor.GetOneDriveIcon(FullPath);
						if (string.IsNullOrEmpty(odIcon) == false)
						{
							TrySetOneDriveStatus(odIcon);
						}
					}
					catch
					{
					}
				},
				tokenSource.Token,
				TaskCreationOptions.None,
				FactorySTA.MyStaFolderSize).ConfigureAwait(false);
			}
			catch { }
		}

		private void TrySetOneDriveStatus(string odIcon)
		{
			//use a direct UI access outside the attached events...
			Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
			{
				_oneDriveIconState = OneDriveStates.Set;
				OneDriveStatusIcon = odIcon;
			}));
		}

		public int ColorTag
		{
			get
			{
				var hasTag = DatabaseSingleton.Instance.Tags.TryGetValue(FullPath, out int colorTagInt);
				if (hasTag == false)
				{
					// int.MaxValue stands for no tag, so a stored tag equal to it looks untagged.
					return int.MaxValue;
				}
				return colorTagInt;
			}
		}

		public void Cleanup()
        {
			// The cancelled source stays in place. Any StartNew given its token before a new
			// subscriber replaces it (OnPropertyChangedAttached) is cancelled without running, so
			// reads after Cleanup show nothing until the item is bound again.
			tokenSource?.Cancel(); //If this is a new task, we might run a second task for this path simultaneously

			IconExtractionState = IconExtractionStates.Unknown;
			MetadataState = default;
			thumbState = ThumbStates.Unknown;
			FolderSizeState = FolderSizeState.Unset;

			thumb = null;
			icon = null;
		}

		#region PropertyChanged Event Handling

		private PropertyChangedEventHandler propertyChanged;

		/// <summary>
		/// An even that is fired when a PropertyChanged hendler is attached
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// First subscriber: a fresh token source. Last unsubscriber: cancel the source and
				// reset in-progress states so the work reruns on the next attach.
				var shouldActivate = propertyChanged == null;

				propertyChanged += value;

				var isActivated = propertyChanged != null;
				if (shouldActivate && isActivated)
				{
					OnPropertyChangedAttached();
				}
			}
			remove
			{
				var isActivated = propertyChanged != null;

				propertyChanged -= value;

				var shouldDeactivate = propertyChanged != null;
				if (isActivated && shouldDeactivate == false)
				{
					OnPropertyChangedDetached();
				}
			}
		}

		private void OnPropertyChangedAttached()
		{
			// Tasks already queued keep the old token and are not cancelled by this swap.
			tokenSource.Dispose();
			tokenSource = new CancellationTokenSource();
		}

		private void OnPropertyChangedDetached()
		{
			tokenSource.Cancel();
			// Icons with an overlay are kept as done. Other states go back to Unknown, but the
			// getter only re-extracts when icon is also null, which Cleanup provides.
			if (IconExtractionState != IconExtractionStates.ExtractedWithOverlay) IconExtractionState = IconExtractionStates.Unknown;
            if (MetadataState == MetadataStates.Extracting) MetadataState = MetadataStates.Unknown;
            if (thumbState == ThumbStates.Extracting || thumbState == ThumbStates.Waiting) thumbState = ThumbStates.Unknown;
			if (FolderSizeState == FolderSizeState.Calculating) FolderSizeState = FolderSizeState.Unset;
        }


		/// <summary>
		/// Will fire the the PropertyChangedEvent to update the UI if they are bound to this instance of FileFolderDataBase
		/// </summary>
		/// <param name="propertyName"></param>
		protected void OnPropertyChanged(string propertyName)
		{
		    propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		public long Resolution
		{ 
			get 
			{
				// A helper result of -1 is queried again on every read, on the calling thread.
				if (resolution == -1)
				{
					resolution = MetadataHelper.GetMetadataLong(this.FullPath, this.GeneralFileType, MetadataProps.Resolution);
				}
				return resolution;
			}
        }

		public long Duration
		{
            get
			{
				if (duration == -1)
				{
					duration = MetadataHelper.GetMetadataLong(this.FullPath, this.GeneralFileType, MetadataProps.Duration);
				}
				return duration;
			}
		}

		public long DateTaken
        {
            get
			{
				if (dateTaken == -1)
				{
					dateTaken = MetadataHelper.GetMetadataLong(this.FullPath, this.GeneralFileType, MetadataProps.DateTaken);
				}
				return dateTaken;
			}
        }


	}
}
