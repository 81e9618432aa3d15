// Stands in for ShellLink and LinkResolution of Vanara.Windows.Shell (the Vanara shell library),
// which no registry here serves. A shortcut (.lnk) is read and written through the shell's
// ShellLink COM object (IShellLinkW with IPersistFile).
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Vanara.Windows.Shell
{
    /// <summary>How a shortcut is resolved when it is opened (IShellLink::Resolve flags).</summary>
    [Flags]
    public enum LinkResolution : uint
    {
        /// <summary>No dialog is shown; messages are pumped while the shell searches.</summary>
        NoUIWithMsgPump = 0x101,
    }

    /// <summary>A shortcut file.</summary>
    public class ShellLink : IDisposable
    {
        private static readonly Guid CLSID_ShellLink = new Guid("00021401-0000-0000-C000-000000000046");
        private const int STGM_READ = 0;
        private const uint SLDF_RUNAS_USER = 0x00002000;

        private IShellLinkW link;

        /// <summary>Opens the shortcut at linkFile without resolving it.</summary>
        public ShellLink(string linkFile)
        {
            link = NewLink();
            ((IPersistFile)link).Load(linkFile, STGM_READ);
        }

        /// <summary>Opens the shortcut at linkFile and resolves its target.</summary>
        public ShellLink(string linkFile, LinkResolution resolution)
            : this(linkFile)
        {
            link.Resolve(IntPtr.Zero, (uint)resolution);
        }

        /// <summary>The path the shortcut points at.</summary>
        public string TargetPath
        {
            get
            {
                var sb = new StringBuilder(32767);
                link.GetPath(sb, sb.Capacity, IntPtr.Zero, 0);
                return sb.ToString();
            }
        }

        /// <summary>The command-line arguments the shortcut passes.</summary>
        public string Arguments
        {
            get
            {
                var sb = new StringBuilder(32767);
                link.GetArguments(sb, sb.Capacity);
                return sb.ToString();
            }
        }

        /// <summary>The folder the target is started in.</summary>
        public string WorkingDirectory
        {
            get
            {
                var sb = new StringBuilder(32767);
                link.GetWorkingDirectory(sb, sb.Capacity);
                return sb.ToString();
            }
        }

        /// <summary>Whether the shortcut starts its target as administrator.</summary>
        public bool RunAsAdministrator => (((IShellLinkDataList)link).GetFlags() & SLDF_RUNAS_USER) != 0;

        /// <summary>Writes a shortcut file at linkFile pointing at target; null values are left unset.</summary>
        public static void Create(string linkFile, string target, string description, string workingDirectory, string arguments)
        {
            var link = NewLink();
            try
            {
                link.SetPath(target);
                if (description != null)
                {
                    link.SetDescription(description);
                }

                if (workingDirectory != null)
                {
                    link.SetWorkingDirectory(workingDirectory);
                }

                if (arguments != null)
                {
                    link.SetArguments(arguments);
                }

                ((IPersistFile)link).Save(linkFile, true);
            }
            finally
            {
                Marshal.ReleaseComObject(link);
            }
        }

        public void Dispose()
        {
            if (link != null)
            {
                Marshal.ReleaseComObject(link);
                link = null;
            }
        }

        private static IShellLinkW NewLink()
        {
            return (IShellLinkW)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_ShellLink, true));
        }

        /// <summary>IShellLinkW, declared up to SetPath; the slots the program does not use take plain pointers.</summary>
        [ComImport, Guid("000214f9-0000-0000-c000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);

            void GetIDList(out IntPtr ppidl);

            void SetIDList(IntPtr pidl);

            void GetDescription(IntPtr pszName, int cch);

            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);

            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);

            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);

            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);

            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);

            void GetHotkey(out ushort pwHotkey);

            void SetHotkey(ushort wHotkey);

            void GetShowCmd(out int piShowCmd);

            void SetShowCmd(int iShowCmd);

            void GetIconLocation(IntPtr pszIconPath, int cch, out int piIcon);

            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);

            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);

            void Resolve(IntPtr hwnd, uint fFlags);

            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }

        /// <summary>IShellLinkDataList, declared up to GetFlags.</summary>
        [ComImport, Guid("45e2b4ae-b1c3-11d0-b92f-00a0c90312e1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellLinkDataList
        {
            void AddDataBlock(IntPtr pDataBlock);

            void CopyDataBlock(uint dwSig, out IntPtr ppDataBlock);

            void RemoveDataBlock(uint dwSig);

            uint GetFlags();
        }
    }
}
