using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    public partial class FilesListControl
    {
        /// <summary>
        /// Shows the entries in the list. vCnt stays above zero while it runs, so OpenPath starts
        /// no other listing meanwhile.
        /// </summary>
        private async Task DoIndexing(IEnumerable<FileSystemInfo> entries)
        {
            Interlocked.Increment(ref vCnt);
            try
            {
                var list = entries.ToList();
                await Dispatcher.InvokeAsync(() =>
                {
                    Items.ClearAndAddRange(list);
                    itemsControl.ItemsSource = Items;
                });
            }
            finally
            {
                Interlocked.Decrement(ref vCnt);
            }
        }

        /// <summary>
        /// Lists the entries of folder that match filter, a pattern such as "*abc*", or all of
        /// them when filter is null. The folder is read on a pool thread.
        /// </summary>
        private Task DoIndexing(DirectoryInfo folder, string filter)
        {
            return Task.Run(() => DoIndexing(folder.EnumerateFileSystemInfos(filter ?? "*")));
        }

        /// <summary>
        /// A size in the form Windows shows it, e.g. "1.45 GB".
        /// </summary>
        private static string ByteToString(long bytes)
        {
            var text = new StringBuilder(32);
            StrFormatByteSizeW(bytes, text, text.Capacity);
            return text.ToString();
        }

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr StrFormatByteSizeW(long qdw, StringBuilder pszBuf, int cchBuf);

        /// <summary>
        /// An entry of the This PC list: the root of a drive or share, shown with its display
        /// name. Alphaleonis's DriveInfo is no FileSystemInfo, so inside this control this one
        /// takes its name, and volumes share one list with folders and files.
        /// </summary>
        private sealed class DriveInfo : FileSystemInfo
        {
            private string displayName;

            public DriveInfo(string root)
            {
                FullPath = OriginalPath = root;
            }

            public override string Name => FullPath;

            public override bool Exists => Directory.Exists(FullPath);

            public override void Delete()
            {
                throw new NotSupportedException("A drive or share is not deleted from the This PC list.");
            }

            public void UpdateDisplayName(string name)
            {
                displayName = name;
            }

            public override string ToString()
            {
                return string.IsNullOrEmpty(displayName) ? FullPath : FullPath + " " + displayName;
            }
        }
    }
}
