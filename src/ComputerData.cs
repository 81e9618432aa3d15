/*
 * Represents a network computer by name and IP, with a \\name network path. It caches the list of
 * the computer's shares after the first successful listing. A one-slot semaphore makes concurrent
 * share requests wait on each other, so they all see the same cached list. Name and IP changes
 * raise PropertyChanged. Subscribing to or dropping that event replaces or cancels a token source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Melratra.Properties;
using Vanara.Windows.Shell;

namespace Melratra;

public class ComputerData : DriveDataBase, INotifyPropertyChanged
{
	/// <summary>
	/// Full paths of the listed shares, given to InitMultipleWatchers; null until GetListOfShares
	/// finds at least one share.
	/// </summary>
	private string[] shares;

	/// <summary>
	/// Null means unknown. Update or a successful TryResolveName sets it true, and an exception
	/// inside Update sets it false.
	/// </summary>
	public bool? Exists;
	private List<FileFolderData> listOfShares = new List<FileFolderData>();
	private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
	private string _ip = string.Empty;
	private IPHostEntry iPHostEntry;
	private Uri _URI;
	/// <summary>
	/// Takes the host name and the first address in the list; any exception is swallowed, leaving
	/// the remaining fields unset.
	/// </summary>
	public ComputerData(IPHostEntry d)
	{
		try
		{
			iPHostEntry = d;
			ComputerName = iPHostEntry.HostName;
			if (d.AddressList.Length > 0)
				IP = d.AddressList[0].ToString();
			NetworkPath = "\\\\" + ComputerName;
		}
		catch
		{ }
	}

	private string _name;
	public void Update(IPHostEntry d)
	{
		try
		{
			iPHostEntry = d;
			ComputerName = d.HostName;
			if (d.AddressList.Length > 0)
			{
				// Prefers IPv4, and when there are several, the last IPv4 entry in the list wins.
				for (int i = 0; i < d.AddressList.Length; i++)
				{
					if (d.AddressList[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
					{
						IP = d.AddressList[i].ToString();
					}
				}
				if (string.IsNullOrEmpty(IP))
				{
					IP = d.AddressList[0].ToString();
				}
			}
			Exists = true;
		}
		catch
		{
			Exists = false;
		}
	}

	public string IP
	{
		get
		{
			// An empty value reads as "..."; the setter raises IP only when the value actually
			// changes.
			if (string.IsNullOrEmpty(_ip))
				return "...";
			return _ip;
		}
		set
		{
			if (_ip != value)
			{
				_ip = value;
				OnPropertyChanged("IP");
			}
		}
	}

	public Uri URI
	{
		get
		{
			if (_URI == null)
			{
				// Built from NetworkPath on first read and cached, so later changes to NetworkPath
				// do not change it.
				_URI = new Uri(NetworkPath);
			}
			return _URI;
		}
	}

	/// <summary>
	/// Strips leading backslashes, then compares case-insensitively against the full name or its
	/// part before the first dot, then against NetworkPath. For example, with name "pc1.lan", the
	/// input "\\PC1" becomes "PC1" and matches "pc1".
	/// </summary>
	public bool IsTheSameAs(string other)
	{
		if (string.IsNullOrWhiteSpace(other))
			return false;
		other = new string(other.SkipWhile(c => c == '\\').ToArray());
		if (!string.IsNullOrWhiteSpace(_name))
		{
			if (other.Equals(_name, StringComparison.OrdinalIgnoreCase))
				return true;
			var firstDot = _name.IndexOf('.');
			if (firstDot != -1)
			{
				var infraName = _name.Substring(0, firstDot);
				if (infraName.Equals(other, StringComparison.OrdinalIgnoreCase))
					return true;
			}
		}
		if (!string.IsNullOrWhiteSpace(NetworkPath))
		{
			var fromPath = "\\\\" + other;
			if (fromPath.Equals(NetworkPath, StringComparison.OrdinalIgnoreCase))
				return true;
			var firstDot = NetworkPath.IndexOf('.');
			if (firstDot != -1)
			{
				var infraName = NetworkPath.Substring(0, firstDot);
				if (infraName.Equals(fromPath, StringComparison.OrdinalIgnoreCase))
					return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Parses the input as a Uri and compares its host with URI's host, so "\\pc1\share" matches
	/// \\pc1. Inputs shorter than three characters, an unnamed computer and parse errors all give
	/// false.
	/// </summary>
	public bool IsTheSameComputerContaining(string other)
	{
		try
		{
			if (string.IsNullOrWhiteSpace(_name) || string.IsNullOrWhiteSpace(other))
				return false;
			if (other.Length < 3)
				return false;
			Uri otherUri = new Uri(other);
			if (URI.Host == otherUri.Host)
				return true;
		}
		catch
		{
		}
		return false;
	}
	public string NetworkPath { get; set; }

	public string ComputerName
	{
		get
		{
			return _name;
		}
		set
		{
			if (_name != value)
			{
				_name = value;
				OnPropertyChanged("ComputerName");
			}
		}
	}
	public ComputerData(string ipOrName)
	{
		// Input "\\srv" gives the name "srv" and the path "\\srv".
		var name = new string(ipOrName.SkipWhile(c => c == '\\').ToArray());
		ComputerName = name;
		NetworkPath = "\\\\" + name;
		if (!Exists.HasValue)
		{
			IP = "...";
		}
	}

	public async Task<List<FileFolderData>> GetListOfShares(Dispatcher dispatcher, bool loginPrompt, bool initWatcher = false)
	{
		await semaphoreSlim.WaitAsync().ConfigureAwait(true);

		// Lists only while the cache is empty; a failed or empty listing leaves it empty, so the
		// next call tries again.
		if (listOfShares.Count == 0)
		{
			cNetwork lNetwork = new cNetwork();
			try
			{
				// The share lookup runs on the thread pool, optionally with a login prompt.
				var result = await Task.Run(() => lNetwork.GetSharedDrives(NetworkPath, loginPrompt));
				if (result != null && result.Count > 0)
				{
					var _shares = new List<string>();
					foreach (ShareData shareData in result)
					{
						var f = new FileFolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo(shareData.FolderFullPath));
						f.FileType = "[SHARE]";
						listOfShares.Add(f);
						_shares.Add(shareData.FolderFullPath);
					}
					shares = _shares.ToArray();
				}
			}
			catch (TaskCanceledException)
			{ }
			catch
			{ }
		}

		//watch folder
		if (listOfShares.Count > 0 & initWatcher && BrowsersListening > 0 && !Settings.Default.UsePerPaneWatchers)
		{
			// Shared watchers start only when shares were found, watchers were requested, some
			// browser is listening, and per-pane watchers are off.
			InitMultipleWatchers(shares);
		}

		semaphoreSlim.Release();
		return listOfShares;
	}

	public async Task<List<FileFolderData>> GetListOfSharesThroughShell()
	{
		await semaphoreSlim.WaitAsync().ConfigureAwait(true);

		if (listOfShares.Count == 0)
		{
			try
			{
				using (var fld = new ShellFolder(NetworkPath))
				{
					foreach (var item in fld)
					{
						var f = new FileFolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo(item.FileSystemPath));
						f.FileType = "[SHARE]";
						listOfShares.Add(f);
					}
				}
			}
			catch (Exception ex)
			{
				Serilog.Log.Error("Listing shares for " + NetworkPath + " error: " + ex.Message);
			}
		}
		semaphoreSlim.Release();
		return listOfShares;
	}

	/// <summary>
	/// The first listener with no known shares triggers a listing that also starts watchers.
	/// Otherwise, unless per-pane watchers are on, watchers start or stop with the new state.
	/// </summary>
	protected override void BrowsersListeningStateChanged(bool newState)
	{
		if (shares == null && newState)
		{
			GetListOfShares(null, false, true);
		}
		else if (!Settings.Default.UsePerPaneWatchers)
		{
			if (newState)
			{
				InitMultipleWatchers(shares);
			}
			else
			{
				StopAllWatchers();
			}
		}
	}
	PropertyChangedEventHandler propertyChanged;
	/// <summary>
	/// Custom accessors detect the change from zero subscribers to some, and back to zero.
	/// </summary>
	public event PropertyChangedEventHandler PropertyChanged
	{
		add
		{
			bool wasAttached = propertyChanged != null;
			propertyChanged += value;
			bool isAttached = propertyChanged != null;

			if (!wasAttached & isAttached)
			{
				OnPropertyChangedAttached();
			}
		}

		remove
		{
			bool wasAttached = propertyChanged != null;
			propertyChanged -= value;
			bool isAttached = propertyChanged != null;

			if (wasAttached && !isAttached)
			{
				OnPropertyChangedDetached();
			}
		}
	}
	private void OnPropertyChangedAttached()
	{
		// The old source is disposed and a new one made on the first subscription; the last
		// unsubscription cancels it.
		tokenSource.Dispose();
		tokenSource = new CancellationTokenSource();
	}
	private void OnPropertyChangedDetached()
	{
		tokenSource.Cancel();
	}
	CancellationTokenSource tokenSource = new CancellationTokenSource();

	private void OnPropertyChanged(string propertyName)
	{
		propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	public bool IsFolder
	{
		get
		{
			return true;
		}
	}

	private ImageSource icon;
	public ImageSource Icon
	{
		get
		{
			if (icon == null)
			{
				// Looks the icon up by computer name, falls back to the "[network]" image, and
				// caches the result.
				icon = IconsManager.GetImageForFolderName(ComputerName);
				if (icon == null)
					icon = IconsManager.GetImageForFolderName("[network]");
			}
			return icon;
		}
	}

	/// <summary>
	/// Gives the reverse lookup two seconds. On success it sets name, IP, entry, path and Exists;
	/// errors are only logged, and being async void, callers cannot await it.
	/// </summary>
	internal async void TryResolveName(string ipStr)
	{
		try
		{
			var cts = new CancellationTokenSource();
			cts.CancelAfter(2000);
			var hostEntry = await NetworkHelper2.GetHostEntryWithTimeoutAsync(ipStr, cts.Token);
			if (hostEntry != null)
			{
				ComputerName = hostEntry.HostName;
				IP = ipStr;
				iPHostEntry = hostEntry;
				NetworkPath = "\\\\" + ComputerName;
				Exists = true;
			}
		}
		catch (Exception ex)
		{
			Serilog.Log.Error(ex.Message);
		}
	}
}
