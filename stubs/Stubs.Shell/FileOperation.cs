// Stands in for MsdnMag.FileOperation (the IFileOperation wrapper from MSDN Magazine), which no
// registry here serves. Copy, move, rename, delete and new-item requests are queued on the shell's
// IFileOperation COM object and carried out, with the shell's dialogs, undo and conflict
// handling, by PerformOperations.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Vanara.Windows.Shell;
using IShellItem = Vanara.PInvoke.Shell32.IShellItem;

namespace MsdnMag
{
    /// <summary>IFileOperation::SetOperationFlags bits.</summary>
    [Flags]
    public enum FileOperationFlags : uint
    {
        FOF_SILENT = 0x0004,
        FOF_ALLOWUNDO = 0x0040,
        FOFX_NOMINIMIZEBOX = 0x01000000,
        FOFX_ADDUNDORECORD = 0x20000000,
    }

    /// <summary>A batch of shell file operations.</summary>
    public class FileOperation : IDisposable
    {
        private static readonly Guid CLSID_FileOperation = new Guid("3AD05575-8857-4850-9277-11B85BDB8E09");

        private IFileOperation operation;

        public FileOperation()
            : this(null, IntPtr.Zero)
        {
        }

        /// <summary>ownerWindow owns the shell's dialogs; the callers give no progressSink (null).</summary>
        public FileOperation(object progressSink, IntPtr ownerWindow)
        {
            operation = (IFileOperation)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_FileOperation, true));
            if (ownerWindow != IntPtr.Zero)
            {
                operation.SetOwnerWindow(ownerWindow);
            }
        }

        public void SetOperationFlags(FileOperationFlags flags)
        {
            operation.SetOperationFlags((uint)flags);
        }

        /// <summary>Queues a copy of source into destinationFolder, named newName (an empty name keeps the source's).</summary>
        public void CopyItem(string source, string destinationFolder, string newName)
        {
            operation.CopyItem(Item(source), Item(destinationFolder), NameOrNull(newName), IntPtr.Zero);
        }

        /// <summary>Queues a move of source into destinationFolder, named newName (an empty name keeps the source's).</summary>
        public void MoveItem(string source, string destinationFolder, string newName)
        {
            operation.MoveItem(Item(source), Item(destinationFolder), NameOrNull(newName), IntPtr.Zero);
        }

        public void RenameItem(string source, string newName)
        {
            operation.RenameItem(Item(source), newName, IntPtr.Zero);
        }

        public void DeleteItem(string source)
        {
            operation.DeleteItem(Item(source), IntPtr.Zero);
        }

        /// <summary>Queues a new file or folder (by its attributes) named name in folder.</summary>
        public void NewItem(string folder, string name, FileAttributes attributes)
        {
            operation.NewItem(Item(folder), (uint)attributes, name, null, IntPtr.Zero);
        }

        /// <summary>Carries out the queued operations; a failure or a cancel throws with the shell's HRESULT.</summary>
        public void PerformOperations()
        {
            operation.PerformOperations();
        }

        public void Dispose()
        {
            if (operation != null)
            {
                Marshal.ReleaseComObject(operation);
                operation = null;
            }
        }

        private static string NameOrNull(string name) => string.IsNullOrEmpty(name) ? null : name;

        /// <summary>
        /// The shell item of a path. A failure is thrown from the shell call itself, so its name is
        /// in the exception's stack trace (FileOperationsShell reads it there to report a path
        /// that is too long).
        /// </summary>
        private static IShellItem Item(string path)
        {
            Guid iid = typeof(IShellItem).GUID;
            return SHCreateItemFromParsingName(path, IntPtr.Zero, ref iid);
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern IShellItem SHCreateItemFromParsingName(string pszPath, IntPtr pbc, ref Guid riid);

        /// <summary>IFileOperation, declared up to PerformOperations; the slots the program does not use take plain pointers.</summary>
        [ComImport, Guid("947aab5f-0a5c-4c13-b4d6-4bf7836fc9f8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileOperation
        {
            uint Advise(IntPtr pfops);

            void Unadvise(uint dwCookie);

            void SetOperationFlags(uint dwOperationFlags);

            void SetProgressMessage([MarshalAs(UnmanagedType.LPWStr)] string pszMessage);

            void SetProgressDialog(IntPtr popd);

            void SetProperties(IntPtr pproparray);

            void SetOwnerWindow(IntPtr hwndOwner);

            void ApplyPropertiesToItem(IShellItem psiItem);

            void ApplyPropertiesToItems(IntPtr punkItems);

            void RenameItem(IShellItem psiItem, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName, IntPtr pfopsItem);

            void RenameItems(IntPtr pUnkItems, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName);

            void MoveItem(IShellItem psiItem, IShellItem psiDestinationFolder, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName, IntPtr pfopsItem);

            void MoveItems(IntPtr punkItems, IShellItem psiDestinationFolder);

            void CopyItem(IShellItem psiItem, IShellItem psiDestinationFolder, [MarshalAs(UnmanagedType.LPWStr)] string pszCopyName, IntPtr pfopsItem);

            void CopyItems(IntPtr punkItems, IShellItem psiDestinationFolder);

            void DeleteItem(IShellItem psiItem, IntPtr pfopsItem);

            void DeleteItems(IntPtr punkItems);

            void NewItem(IShellItem psiDestinationFolder, uint dwFileAttributes, [MarshalAs(UnmanagedType.LPWStr)] string pszName, [MarshalAs(UnmanagedType.LPWStr)] string pszTemplateName, IntPtr pfopsItem);

            void PerformOperations();
        }
    }
}
