/*
 * Turns a shell IContextMenu into a WPF context menu that can run the shell's commands. A static
 * factory has the shell fill a native popup menu, then walks it recursively. Text items become
 * ContextMenuItem entries, and runs of separators collapse to one. Items on the settings exclusion
 * list are dropped unless Shift is held. Clicking a leaf item invokes the shell command by its
 * offset, then disposes the instance, which destroys the native menu and releases the COM object.
 * The static item-text list and id-to-verb dictionary are cleared on every build, so they describe
 * only the most recently built menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Vanara.InteropServices;
using Vanara.PInvoke;
using static Vanara.PInvoke.Macros;
using static Vanara.PInvoke.Shell32;
using static Vanara.PInvoke.User32;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using Separator = System.Windows.Controls.Separator;

namespace Melratra.Helpers;

/// <summary>
/// Owns the shell menu object and its native popup handle until disposed; the WPF items are added
/// to its own Items collection.
/// </summary>
public class ShellContextMenu : AcrylicContextMenu, IDisposable
{
	private IContextMenu cMenu;
	private SafeHMENU hMenu;
	/// <summary>
	/// Readable record of every enumerated item, with braces around submenu contents; rebuilt by
	/// GetContextMenuFromSB.
	/// </summary>
	internal static List<string> tempListOfAllMenuItems = new();
	private string _parentDir = string.Empty;
    /// <summary>
    /// Keyed by the native menu id (offset + 1), valued by the verb or, if there is none, the
    /// displayed header.
    /// </summary>
    private static Dictionary<int, string> commandDict = new();

    public ShellContextMenu(IContextMenu cMenu, SafeHMENU hMenu, IEnumerable<string> itemsPath, string? parentDir)
	{
		this.cMenu = cMenu;
		this.hMenu = hMenu;
		_parentDir = parentDir;
	}

	/// <summary>
	/// Runs a command by its canonical verb, passed as an ANSI string; errors are logged and
	/// reported, not rethrown, and the instance is not disposed.
	/// </summary>
	public void InvokeVerb(string verb)
	{
		if (string.IsNullOrEmpty(verb))
		{
			return;
		}

		try
		{
			CMINVOKECOMMANDINFOEX ici = new CMINVOKECOMMANDINFOEX();
			ici.lpVerb = new SafeResourceId(verb, System.Runtime.InteropServices.CharSet.Ansi);
			ici.nShow = ShowWindowCommand.SW_SHOWNORMAL;
			ici.cbSize = (uint)Marshal.SizeOf(ici);
			cMenu.InvokeCommand(ref ici);
		}
		catch (Exception e)
		{
			MyEventAggregator.LogError2(e.TrimException());
			Telemetry.TrackException(e);
		}
	}

	public void InvokeItem(int itemID)
	{
		if (itemID < 0)
		{
			return;
		}

		string commandVal = string.Empty;
		try
		{
			CMINVOKECOMMANDINFOEX ici = new CMINVOKECOMMANDINFOEX();
			// The command is named by its offset rather than a verb; menus were queried with
			// idCmdFirst 1, so the offset is the native id minus one, which is what ID stores.
			ici.lpVerb = MAKEINTRESOURCE(itemID);
			ici.nShow = ShowWindowCommand.SW_SHOWNORMAL;
			if (!string.IsNullOrEmpty(_parentDir))
			{
				// A trailing backslash is trimmed from the working directory passed to the
				// command, except for a drive root, which keeps it.
				string workDir = _parentDir.TrimEnd('\\');
				// Example: "C:\Temp\" becomes "C:\Temp", while "C:\" trims to "C:" and is restored
				// to "C:\".
				ici.lpDirectoryW = workDir.EndsWith(":") ? workDir + "\\" : workDir;
			}

			//Ctrl = extended flag, add shift for secondary verb
			ici.fMask = CMIC.CMIC_MASK_ASYNCOK;
			if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
			{
				ici.fMask |= CMIC.CMIC_MASK_CONTROL_DOWN;
			}

			if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
			{
				ici.fMask |= CMIC.CMIC_MASK_SHIFT_DOWN;
			}

			// The dictionary holds native ids, so the offset is shifted back: ID 4 looks up key 5.
			if (commandDict?.TryGetValue(itemID + 1, out commandVal) ?? false)
			{
				TelemetryCustom.AddMenuItemKey(commandVal);
			}

			// cbSize is filled from the struct's marshalled size just before the call.
			ici.cbSize = (uint)Marshal.SizeOf(ici);
			cMenu.InvokeCommand(ref ici);

			// Destroys the popup and releases the COM menu, so an instance serves one successful
			// item invocation.
			Dispose();
		}
		catch (Exception e)
		{
			MyEventAggregator.LogError2(e.TrimException());
			Telemetry.TrackException(new Exception($"Error invoking command {commandVal}. {e.Message}"));
			Serilog.Log.Error(e, "Error from InvokeItem");
		}
	}

    /// <summary>
    /// Builds a throwaway normal menu only so the verb can be invoked through it.
    /// </summary>
    internal static void CreateContextMenuAndInvokeVerb(IContextMenu menu, string verb)
	{
		var popupHandle = CreatePopupMenu();
		// Commands receive ids 1 to 32767, so each offset is its id minus one.
		menu.QueryContextMenu(popupHandle, 0, 1, 32767, CMF.CMF_NORMAL);
		var scm = new ShellContextMenu(menu, popupHandle, null, null);
		scm.InvokeVerb(verb);
	}

	internal static ShellContextMenu GetContextMenuFromSB(IContextMenu menu, string[] list, string parent)
	{
		var popupHandle = CreatePopupMenu();
		// Shift at build time asks for extended verbs and waits for cascading submenus; the same
		// key also disables exclusion filtering in EnumMenuItems.
		bool longLoad = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
		if (longLoad)
		{
			//requesting extended verbs and waiting for cascade menus
			menu.QueryContextMenu(popupHandle, 0, 1, 32767, CMF.CMF_EXTENDEDVERBS | CMF.CMF_SYNCCASCADEMENU);
		}
		else if (Melratra.Properties.Settings.Default.ShellContextMenuSyncCascadeMenu)
		{
			menu.QueryContextMenu(popupHandle, 0, 1, 32767, CMF.CMF_SYNCCASCADEMENU);
		}
		else
		{
			menu.QueryContextMenu(popupHandle, 0, 1, 32767, CMF.CMF_NORMAL);
		}

		var scm = new ShellContextMenu(menu, popupHandle, list, parent);
		// Static lists are reset here, before enumeration refills them.
		ShellContextMenu.tempListOfAllMenuItems.Clear();
		commandDict?.Clear();
		EnumMenuItems(scm, menu, popupHandle, scm.Items);
		if (Melratra.Properties.Settings.Default.FixFpu)
		{
			cHelper.FixFPU();
		}

		return scm;
	}

	private static void EnumMenuItems(ShellContextMenu scm, IContextMenu cMenu, HMENU hMenu, System.Windows.Controls.ItemCollection menuItemsResult)
	{
		int dwItemCount = GetMenuItemCount(hMenu);
		MENUITEMINFO mif = new MENUITEMINFO();
		mif.cbSize = (uint)Marshal.SizeOf(mif);
		mif.fMask = MenuItemInfoMask.MIIM_ID |
					MenuItemInfoMask.MIIM_FTYPE | MenuItemInfoMask.MIIM_STRING | MenuItemInfoMask.MIIM_BITMAP |
					MenuItemInfoMask.MIIM_SUBMENU;
		var blackList = MainSettings.Instance.ExcludedShellContextMenuItems;
		bool lastItemSeparator = false;
		bool longLoad = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
		// The loop reads by position, so mid is an index, not a command id.
		for (uint mid = 0; mid < dwItemCount; mid++)
		{
			ContextMenuItem? menuItem = new ContextMenuItem();

			// A fresh 512-character buffer per item; cch leaves one slot for the terminator.
			SafeCoTaskMemString buff = new SafeCoTaskMemString(512);
			mif.dwTypeData = (IntPtr)buff;
            mif.cch = (uint)(buff.Capacity - 1);

			var ret = GetMenuItemInfo(hMenu, mid, true, ref mif);
			if (!ret)
			{
				buff.Dispose();
				continue;
			}

			menuItem.Type2 = mif.fType;
			// Converts the native id to the shell offset used by InvokeItem and GetCommandString.
			menuItem.ID = (int)mif.wID - 1;
			if (menuItem.Type2 == MenuItemType.MFT_STRING)
			{
				// Plain label for matching the exclusion list: "(&X)" groups and every ampersand
				// are removed.
				string cleanup = Regex.Replace(mif.dwTypeData, "\\(&\\S*\\)|&", string.Empty);
				string header = mif.dwTypeData;
				// Underscores are doubled so WPF shows them literally, then "&" becomes WPF's
				// access-key marker: "Se&nd to" turns into "Se_nd to".
				header = header.Replace("_", "__");
				header = Regex.Replace(header, "\\(&\\S*\\)", string.Empty);
				header = header.Replace("&", "_");
				menuItem.Header = header;
				menuItem.CommandVerb = GetCommandString(cMenu, mif.wID - 1);
				GetInputGestureTextFrom(menuItem.CommandVerb, menuItem);

				if (!longLoad)
				{
					// Verbs match the exclusion list ignoring case; the cleaned label must match
					// an entry exactly.
					if ((!string.IsNullOrEmpty(menuItem.CommandVerb) && blackList.Any(
							x => x.Equals(menuItem.CommandVerb, StringComparison.OrdinalIgnoreCase))) ||
						(cleanup != null && blackList.Contains(cleanup)))
					{
						buff.Dispose();
						continue;
					}
				}
				else
				{
					// With Shift held, nothing is excluded except the copyaspath verb.
					if (!string.IsNullOrEmpty(menuItem.CommandVerb) && menuItem.CommandVerb == "copyaspath")
					{
						buff.Dispose();
						continue;
					}
				}

				tempListOfAllMenuItems.Add(mif.dwTypeData.ToString() +
				                           (string.IsNullOrEmpty(menuItem.CommandVerb)
					                           ? ""
					                           : $" [{menuItem.CommandVerb}]"));
				if (string.IsNullOrEmpty(menuItem.CommandVerb))
				{
					// TryAdd keeps the first value if an id repeats.
					commandDict?.TryAdd((int)mif.wID, menuItem.Header as string);
				}
				else
				{
					commandDict?.TryAdd((int)mif.wID, menuItem.CommandVerb);
				}

				if (mif.hbmpItem != HBITMAP.NULL)
				{
					try
					{
						// If the bitmap cannot be converted, the item is simply shown without an
						// icon.
						menuItem.IconBitmap = mif.hbmpItem.ToBitmapSource();
						var icon = new System.Windows.Controls.Image
						{
							Width = 16,
							Height = 16,
							Source = menuItem.IconBitmap
						};
						icon.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.LowQuality);
                        menuItem.Icon = icon;
					}
					catch (Exception)
					{
					}
				}
				else
				{
					// Without a shell bitmap, a local icon is looked up by verb and header.
					var localIcon =
						IconsManager.GetMenuItemIconAsImage(menuItem.CommandVerb, header);
					if (localIcon != null)
					{
						menuItem.Icon = localIcon;
					}
				}

				if (mif.hSubMenu != HMENU.NULL)
				{
					List<Win32ContextMenuItem> subMenus = new List<Win32ContextMenuItem>();
					try
					{
						(cMenu as IContextMenu2)?.HandleMenuMsg(0x0117, (IntPtr)mif.hSubMenu, new IntPtr(mid));
					}
					catch
					{
					}

					tempListOfAllMenuItems.Add("{");
                    var menuCountBefore = menuItem.Items.Count;
                    EnumMenuItems(scm, cMenu, mif.hSubMenu, menuItem.Items); //this is very slow
                    var menuCountAfter = menuItem.Items.Count;
                    // Counts what the recursion added, so an empty submenu can be detected.
                    var addedMenus = menuCountAfter - menuCountBefore;
					tempListOfAllMenuItems.Add("}");

					if (!longLoad)
					{
						try
						{
							// Send to, or any submenu that came back empty, gets a disabled hint
							// about Shift + right-click.
							if (menuItem.Header?.ToString() == "Se_nd to" || addedMenus == 0)
							{
								var ldMenu = new System.Windows.Controls.MenuItem();
								var ldPad = new TextBlock
								{
									FontSize = MainSettings.Instance.FontSize * 0.9,
									TextWrapping = TextWrapping.Wrap,
									Text = $"Shift + RightClick to force waiting{Environment.NewLine}for all slow menu items"
								};
								ldMenu.Header = ldPad;
								ldMenu.IsEnabled = false;
								menuItem.Items.Add(ldMenu);
							}
						}
						catch
						{
						}
					}
				}
				else
				{
					// Only items without a submenu get a command; the lambda captures this item
					// and the owning instance.
					menuItem.Command = new RelayCommand(x =>
					{
						InvokeShellMenuItem(scm, menuItem);
					});
				}

				menuItemsResult.Add(menuItem);
				lastItemSeparator = false;
			}
			else if (menuItem.Type2 == MenuItemType.MFT_SEPARATOR)
			{
				// Consecutive separators produce a single Separator.
				if (!lastItemSeparator)
				{
					menuItemsResult.Add(new Separator());
				}

				lastItemSeparator = true;
			}

			buff.Dispose();
		}
	}

	private static void InvokeShellMenuItem(ShellContextMenu scm, ContextMenuItem mi)
	{
		// Telemetry is recorded after invocation, for copy, cut and delete only.
		scm.InvokeItem(mi.ID);
		if (!string.IsNullOrEmpty(mi.CommandVerb))
		{
			if(mi.CommandVerb == "copy")
			{
				TelemetryCustom.IncrementKey("Copy-ContextMenu");
			}
			else if(mi.CommandVerb == "cut")
			{
				TelemetryCustom.IncrementKey("Cut-ContextMenu");
			}
			else if(mi.CommandVerb == "delete")
			{
				TelemetryCustom.IncrementKey("Delete-ContextMenu");
			}
		}
	}

	private static string GetCommandString(IContextMenu cMenu, uint offset, GCS flags = GCS.GCS_VERBW)
	{
		// Offsets above 5000 are not queried and yield null, as does any exception.
		if (offset > 5000)
		{
			return null;
		}

		SafeCoTaskMemString? verb = null;
		try
		{
            verb = new SafeCoTaskMemString(512);
			// The buffer length passed excludes the terminator slot.
			cMenu.GetCommandString(new IntPtr(offset), flags, IntPtr.Zero, (IntPtr)verb, (uint)(verb.Capacity - 1));
            return verb.ToString();
		}
		catch
		{
			return null;
		}
		finally
		{
			verb?.Dispose();
		}
	}

	#region IDisposable Support

	private bool disposedValue = false; // To detect redundant calls

	/// <summary>
	/// The same cleanup runs from Dispose and from the finalizer; disposedValue makes later calls
	/// do nothing.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!disposedValue)
		{
			if (hMenu != null)
			{
				DestroyMenu(hMenu);
				hMenu = null;
			}

			if (cMenu != null)
			{
				Marshal.ReleaseComObject(cMenu);
				cMenu = null;
			}

			disposedValue = true;
		}
	}

	~ShellContextMenu()
	{
		Dispose(false);
	}

	// This code added to correctly implement the disposable pattern.
	public void Dispose()
	{
		// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Sets display-only shortcut text for five known verbs; other verbs leave it unchanged.
	/// </summary>
	private static void GetInputGestureTextFrom(string verb, MenuItem mi)
	{
		if (string.IsNullOrEmpty(verb))
			return;

		switch (verb)
		{
			case "cut":
				mi.InputGestureText = ShortcutManager.GetLocalizedShortcut("CutFiles");
				break;
			case "copy":
				mi.InputGestureText = ShortcutManager.GetLocalizedShortcut("CopyFiles");
				break;
			case "paste":
				mi.InputGestureText = ShortcutManager.GetLocalizedShortcut("PasteFiles");
				break;
			case "delete":
				mi.InputGestureText = "Del";
				break;
			case "properties":
				mi.InputGestureText = ShortcutManager.GetLocalizedShortcut("FileProperties");
				break;
		}
	}

	#endregion
}

/// <summary>
/// Adds a stored bitmap source to the shell item, kept alongside the Image control used as the menu
/// icon.
/// </summary>
public class ContextMenuItem : Win32ContextMenuItem, IDisposable
{
	private System.Windows.Media.Imaging.BitmapSource? _Icon = null;
	public System.Windows.Media.Imaging.BitmapSource? IconBitmap
	{
		get => _Icon;
		set => _Icon = value;
	}

	public void Dispose()
	{
	}
}

/// <summary>
/// Holds the shell offset in ID, the canonical verb if any, and the native item type.
/// </summary>
public class Win32ContextMenuItem : MenuItem
{
	public int ID { get; set; }
	public string CommandVerb { get; set; }
	public MenuItemType Type2 { get; set; }
}
