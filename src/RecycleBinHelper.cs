/*
 * Builds a collection with one RecycledItemData per Recycle Bin item returned by Vanara. Each
 * entry holds the item's file-system path, its shell name and its deletion time in local time, and
 * each ShellItem is disposed once it has been read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Vanara.Extensions;
using Vanara.PInvoke;
using Vanara.Windows.Shell;

namespace Melratra
{
	class RecycleBinHelper {
		public static RangeObservableCollection<FileFolderDataBase> GetRecycledItems4() {
			Stopwatch sw = new Stopwatch();
			sw.Start();
			RangeObservableCollection<FileFolderDataBase> items = new RangeObservableCollection<FileFolderDataBase>();
			IEnumerable<ShellItem> recyc = RecycleBin.GetItems();
			foreach (ShellItem item in recyc) {
				string name = item.FileSystemPath;
				item.Properties.TryGetValue(Ole32.PROPERTYKEY.System.Recycle.DateDeleted, out System.Runtime.InteropServices.ComTypes.FILETIME? fileTime);
				// Items without a DateDeleted value get the current time, so they look as if just
				// deleted.
				DateTime dateTime = fileTime.HasValue ? fileTime.Value.ToDateTime().ToLocalTime() : DateTime.Now;
				string originalLocation = item.Name;
				RecycledItemData rid = new RecycledItemData(name, originalLocation, dateTime);
				items.Add(rid);
				item.Dispose();
			}
			return items;
		}

	}
}
