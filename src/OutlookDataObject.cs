/*
 * Reads dropped virtual files through two views of one drop object: the WPF view lists the item
 * names and the COM view fetches each item's contents by index. GetData(format) either maps the
 * descriptor records to names or asks the per-index GetData once for each listed item. The
 * per-index call lets the source deliver a stream, a storage or a memory block, copies the data
 * into a MemoryStream, and then releases the medium. Every result is a memory copy, so nothing
 * returned depends on the drop's native memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;

namespace Melratra
{
    /// <summary>
    /// Reads the virtual files of a drop (mails and attachments from Outlook, items of other
    /// programs): their names from FileGroupDescriptor(W), and the contents of each from
    /// FileContents, which WPF's own data object cannot give by index. Contents that come as a
    /// stream, a memory block or a structured storage (a mail) are all returned as bytes.
    /// </summary>
    internal class OutlookDataObject
    {
        private readonly System.Windows.IDataObject data;
        /// <summary>
        /// The same object as data, seen as the COM interface, which can ask for one item by index.
        /// </summary>
        private readonly System.Runtime.InteropServices.ComTypes.IDataObject comData;

        public OutlookDataObject(System.Windows.IDataObject data)
        {
            this.data = data;
            // The cast throws InvalidCastException if the drop object does not implement the COM
            // interface.
            comData = (System.Runtime.InteropServices.ComTypes.IDataObject)data;
        }

        /// <summary>
        /// For "FileGroupDescriptor" and "FileGroupDescriptorW", the names of the dropped items
        /// (string[]); for "FileContents", the contents of every item in that order
        /// (MemoryStream[]); any other format as the drop gives it.
        /// </summary>
        public object GetData(string format)
        {
            switch (format)
            {
                case "FileGroupDescriptor":
                case "FileGroupDescriptorW":
                    return ReadDescriptors(format).Select(d => d.FileName).ToArray();
                case "FileContents":
                    // The Unicode descriptor is preferred when present. Its record count is the
                    // number of FileContents indices; for example, three attachments give indices
                    // 0, 1 and 2.
                    string descriptorFormat = data.GetDataPresent("FileGroupDescriptorW") ? "FileGroupDescriptorW" : "FileGroupDescriptor";
                    int count = ReadDescriptors(descriptorFormat).Count();
                    var contents = new MemoryStream[count];
                    // Each index is a separate COM request. If any one fails, the exception
                    // propagates and no array is returned.
                    for (int i = 0; i < count; i++)
                    {
                        contents[i] = GetData(format, i);
                    }
                    return contents;
                default:
                    return data.GetData(format);
            }
        }

        /// <summary>
        /// The data of the format for the item at index, such as the contents of the index-th
        /// dropped file for "FileContents".
        /// </summary>
        public MemoryStream GetData(string format, int index)
        {
            // Registered clipboard format ids lie above short.MaxValue, so the unchecked cast
            // keeps their 16 bits as a negative short instead of overflowing.
            var formatEtc = new FORMATETC
            {
                cfFormat = unchecked((short)DataFormats.GetDataFormat(format).Id),
                dwAspect = DVASPECT.DVASPECT_CONTENT,
                lindex = index,
                ptd = IntPtr.Zero,
                tymed = TYMED.TYMED_ISTREAM | TYMED.TYMED_ISTORAGE | TYMED.TYMED_HGLOBAL
            };

            // A failing HRESULT is thrown here, before the try block, so nothing needs releasing.
            comData.GetData(ref formatEtc, out STGMEDIUM medium);
            try
            {
                // The branch follows the medium the source actually chose, not the ones requested.
                switch (medium.tymed)
                {
                    case TYMED.TYMED_ISTREAM:
                        return ReadStream(medium.unionmember);
                    case TYMED.TYMED_ISTORAGE:
                        return ReadStorage(medium.unionmember);
                    case TYMED.TYMED_HGLOBAL:
                        return ReadHGlobal(medium.unionmember);
                    default:
                        throw new NotSupportedException("Dropped contents came as " + medium.tymed);
                }
            }
            finally
            {
                // The medium is freed only after its contents have been copied out.
                ReleaseStgMedium(ref medium);
            }
        }

        private System.Collections.Generic.IEnumerable<FileDescriptorReader.FileDescriptor> ReadDescriptors(string format)
        {
            // WPF hands the descriptor format over as a MemoryStream, and FileDescriptorReader
            // parses it into records.
            return FileDescriptorReader.Read((MemoryStream)data.GetData(format));
        }

        private static MemoryStream ReadStream(IntPtr pStream)
        {
            var stream = (IStream)Marshal.GetObjectForIUnknown(pStream);
            // IStream.Read reports its byte count through a native pointer, so four bytes are
            // allocated to receive it.
            IntPtr pRead = Marshal.AllocCoTaskMem(sizeof(int));
            try
            {
                var result = new MemoryStream();
                byte[] buffer = new byte[81920];
                while (true)
                {
                    stream.Read(buffer, buffer.Length, pRead);
                    int read = Marshal.ReadInt32(pRead);
                    // A read of zero bytes marks the end of the stream.
                    if (read <= 0)
                        break;
                    result.Write(buffer, 0, read);
                }
                // The stream is rewound so the caller reads from the first byte.
                result.Position = 0;
                return result;
            }
            finally
            {
                Marshal.FreeCoTaskMem(pRead);
                // Releasing the wrapper drops only this reference; the medium itself is freed
                // later by ReleaseStgMedium.
                Marshal.ReleaseComObject(stream);
            }
        }

        /// <summary>
        /// A structured storage (such as a mail) is copied into a compound file in memory, whose
        /// bytes are the .msg file.
        /// </summary>
        private static MemoryStream ReadStorage(IntPtr pStorage)
        {
            var source = (IStorage)Marshal.GetObjectForIUnknown(pStorage);
            ILockBytes lockBytes = null;
            IStorage copy = null;
            try
            {
                // A zero handle makes the function allocate new memory, and true frees that memory
                // when lockBytes is released.
                Marshal.ThrowExceptionForHR(CreateILockBytesOnHGlobal(IntPtr.Zero, true, out lockBytes));
                Marshal.ThrowExceptionForHR(StgCreateDocfileOnILockBytes(lockBytes, STGM_CREATE | STGM_READWRITE | STGM_SHARE_EXCLUSIVE, 0, out copy));
                // With no exclusions, every stream and substorage is copied. Commit then writes
                // the copy into the lock bytes so that Stat and ReadAt see it.
                source.CopyTo(0, IntPtr.Zero, IntPtr.Zero, copy);
                copy.Commit(0);

                // Stat supplies the size of the compound file; the no-name flag avoids allocating
                // a name string.
                lockBytes.Stat(out System.Runtime.InteropServices.ComTypes.STATSTG stat, STATFLAG_NONAME);
                byte[] bytes = new byte[stat.cbSize];
                lockBytes.ReadAt(0, bytes, bytes.Length, IntPtr.Zero);
                return new MemoryStream(bytes);
            }
            finally
            {
                // The copy is released before the lock bytes that hold it.
                if (copy != null)
                    Marshal.ReleaseComObject(copy);
                if (lockBytes != null)
                    Marshal.ReleaseComObject(lockBytes);
                Marshal.ReleaseComObject(source);
            }
        }

        private static MemoryStream ReadHGlobal(IntPtr hGlobal)
        {
            // The size of a global block can exceed the size that was requested, so trailing bytes
            // may follow the real data.
            int size = (int)GlobalSize(hGlobal).ToUInt64();
            // Locking yields the pointer to the block, and the finally block unlocks it even if
            // the copy fails.
            IntPtr pData = GlobalLock(hGlobal);
            try
            {
                byte[] bytes = new byte[size];
                Marshal.Copy(pData, bytes, 0, size);
                return new MemoryStream(bytes);
            }
            finally
            {
                GlobalUnlock(hGlobal);
            }
        }

        /// <summary>
        /// Mode flags for the in-memory docfile: create it, open it for reading and writing, and
        /// allow no sharing.
        /// </summary>
        private const uint STGM_CREATE = 0x00001000;
        private const uint STGM_READWRITE = 0x00000002;
        private const uint STGM_SHARE_EXCLUSIVE = 0x00000010;
        /// <summary>
        /// Keeps Stat from returning the element name.
        /// </summary>
        private const int STATFLAG_NONAME = 1;

        /// <summary>
        /// Declared up to Commit, the last slot called.
        /// </summary>
        [ComImport]
        [Guid("0000000B-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IStorage
        {
            /// <summary>
            /// Calls go by vtable position, so these declarations must keep the interface's order,
            /// including the slots never called.
            /// </summary>
            void CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, uint grfMode, uint reserved1, uint reserved2, out IntPtr ppstm);

            void OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, uint grfMode, uint reserved2, out IntPtr ppstm);

            void CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, uint grfMode, uint reserved1, uint reserved2, out IntPtr ppstg);

            void OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr pstgPriority, uint grfMode, IntPtr snbExclude, uint reserved, out IntPtr ppstg);

            void CopyTo(uint ciidExclude, IntPtr rgiidExclude, IntPtr snbExclude, IStorage pstgDest);

            void MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgDest, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, uint grfFlags);

            void Commit(uint grfCommitFlags);
        }

        /// <summary>
        /// Declared up to Stat, the last slot called.
        /// </summary>
        [ComImport]
        [Guid("0000000A-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ILockBytes
        {
            /// <summary>
            /// ReadAt fills the managed array, whose length is given by cb, the third parameter.
            /// </summary>
            void ReadAt(long ulOffset, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pv, int cb, IntPtr pcbRead);

            void WriteAt(long ulOffset, IntPtr pv, int cb, IntPtr pcbWritten);

            void Flush();

            void SetSize(long cb);

            void LockRegion(long libOffset, long cb, int dwLockType);

            void UnlockRegion(long libOffset, long cb, int dwLockType);

            void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag);
        }

        /// <summary>
        /// Returns an HRESULT, which the caller turns into an exception with ThrowExceptionForHR.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern int CreateILockBytesOnHGlobal(IntPtr hGlobal, [MarshalAs(UnmanagedType.Bool)] bool fDeleteOnRelease, out ILockBytes ppLkbyt);

        [DllImport("ole32.dll")]
        private static extern int StgCreateDocfileOnILockBytes(ILockBytes plkbyt, uint grfMode, uint reserved, out IStorage ppstgOpen);

        /// <summary>
        /// Frees whatever the medium holds, according to its tymed.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);

        [DllImport("kernel32.dll")]
        private static extern UIntPtr GlobalSize(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalUnlock(IntPtr hMem);
    }
}
