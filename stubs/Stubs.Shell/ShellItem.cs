// Stands in for ShellItem, ShellFolder and RecycleBin of Vanara.Windows.Shell (the Vanara shell
// library), which no registry here serves. They wrap the shell's IShellItem: names, paths,
// attributes, the property store, folder enumeration and the folder's view object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Vanara.PInvoke;
using static Vanara.PInvoke.Shell32;

namespace Vanara.Windows.Shell
{
    /// <summary>An item of the shell namespace: a file, a folder or a virtual item.</summary>
    public class ShellItem : IDisposable
    {
        private IShellItem item;
        private ShellItemPropertyStore properties;

        /// <summary>The item for a path or other parsing name.</summary>
        public ShellItem(string parsingName)
            : this(Create(parsingName))
        {
        }

        internal ShellItem(IShellItem item)
        {
            this.item = item ?? throw new ArgumentNullException(nameof(item));
        }

        /// <summary>The shell's own interface for this item.</summary>
        public IShellItem IShellItem => item ?? throw new ObjectDisposedException(nameof(ShellItem));

        /// <summary>The name the shell shows for the item.</summary>
        public string Name => GetDisplayName(SIGDN.SIGDN_NORMALDISPLAY);

        /// <summary>The item's file system path, or null when it has none.</summary>
        public string FileSystemPath => GetDisplayName(SIGDN.SIGDN_FILESYSPATH);

        /// <summary>Information on the file or folder at the item's path, or null when it has none.</summary>
        public FileInfo FileInfo => FileSystemPath is string path ? new FileInfo(path) : null;

        public bool IsFolder => IShellItem.GetAttributes(SFGAO.SFGAO_FOLDER).HasFlag(SFGAO.SFGAO_FOLDER);

        /// <summary>The item's property store, opened on first use.</summary>
        public ShellItemPropertyStore Properties => properties ?? (properties = new ShellItemPropertyStore((IShellItem2)IShellItem));

        public void Dispose()
        {
            properties?.Dispose();
            properties = null;
            if (item != null)
            {
                Marshal.ReleaseComObject(item);
                item = null;
            }
        }

        private string GetDisplayName(SIGDN form)
        {
            return IShellItem.GetDisplayName(form, out string name) >= 0 ? name : null;
        }

        internal static IShellItem Create(string parsingName)
        {
            var hr = SHCreateItemFromParsingName(parsingName, null, typeof(IShellItem).GUID, out object o);
            Marshal.ThrowExceptionForHR((int)hr);
            return (IShellItem)o;
        }
    }

    /// <summary>A shell folder: its children and its view object.</summary>
    public class ShellFolder : ShellItem, IEnumerable<ShellItem>
    {
        private static readonly Guid BHID_SFObject = new Guid("3981E224-F559-11D3-8E3A-00C04F6837D5");
        private static readonly Guid BHID_EnumItems = new Guid("94F60519-2850-4924-AA5A-D15E84868039");

        public ShellFolder(string parsingName)
            : base(parsingName)
        {
        }

        public ShellFolder(KNOWNFOLDERID knownFolder)
            : base(SHGetKnownFolderItem(KnownFolderGuid(knownFolder), 0, IntPtr.Zero, typeof(IShellItem).GUID))
        {
        }

        /// <summary>The folder's view object asked for by interface, e.g. its IShellView.</summary>
        public T GetViewObject<T>() where T : class
        {
            var folder = (IShellFolder)IShellItem.BindToHandler(null, BHID_SFObject, typeof(IShellFolder).GUID);
            try
            {
                return (T)folder.CreateViewObject(HWND.NULL, typeof(T).GUID);
            }
            finally
            {
                Marshal.ReleaseComObject(folder);
            }
        }

        /// <summary>The folder's children, as the shell lists them.</summary>
        public IEnumerator<ShellItem> GetEnumerator()
        {
            var items = (IEnumShellItems)IShellItem.BindToHandler(null, BHID_EnumItems, typeof(IEnumShellItems).GUID);
            try
            {
                while (items.Next(1, out IShellItem child, out uint fetched) == 0 && fetched == 1)
                {
                    yield return new ShellItem(child);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(items);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The Recycle Bin.</summary>
    public static class RecycleBin
    {
        /// <summary>The items in the Recycle Bin of every drive.</summary>
        public static IEnumerable<ShellItem> GetItems()
        {
            using (var bin = new ShellFolder(KNOWNFOLDERID.FOLDERID_RecycleBinFolder))
            {
                foreach (var item in bin)
                {
                    yield return item;
                }
            }
        }
    }
}
