// Stands in for Vanara.PInvoke.Ole32 (the Ole32.dll part of the Vanara library), which no registry
// here serves: COM start-up on a thread, PROPERTYKEY with the named keys the program reads, and
// PROPVARIANT. Each member calls ole32.dll or propsys.dll.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class Ole32
    {
        private const string Lib = "ole32.dll";

        /// <summary>CoInitializeEx apartment models.</summary>
        [Flags]
        public enum COINIT : uint
        {
            COINIT_APARTMENTTHREADED = 0x2,
        }

        [DllImport(Lib)]
        public static extern HRESULT CoInitializeEx(IntPtr pvReserved, COINIT dwCoInit);

        [DllImport(Lib)]
        public static extern void CoUninitialize();

        /// <summary>A shell property key: a format id and a property id.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROPERTYKEY
        {
            private readonly Guid fmtid;
            private readonly uint pid;

            public PROPERTYKEY(Guid fmtid, uint pid)
            {
                this.fmtid = fmtid;
                this.pid = pid;
            }

            /// <summary>The canonical name ("System.Title"), or null for a key the system does not know.</summary>
            public string GetCanonicalName()
            {
                var key = this;
                return PSGetNameFromPropertyKey(in key, out string name).Succeeded ? name : null;
            }

            /// <summary>The canonical name, or the format id and property id for a key the system does not know.</summary>
            public override string ToString()
            {
                return GetCanonicalName() ?? fmtid.ToString("B") + " " + pid;
            }

            [DllImport("propsys.dll")]
            private static extern HRESULT PSGetNameFromPropertyKey(in PROPERTYKEY propkey, [MarshalAs(UnmanagedType.LPWStr)] out string ppszCanonicalName);

            /// <summary>The keys the program names, grouped as their canonical names are.</summary>
            public static class System
            {
                public static PROPERTYKEY Title => new PROPERTYKEY(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 2);

                public static class Audio
                {
                    public static PROPERTYKEY EncodingBitrate => new PROPERTYKEY(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 4);
                }

                public static class Media
                {
                    public static PROPERTYKEY Duration => new PROPERTYKEY(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 3);

                    public static PROPERTYKEY Year => new PROPERTYKEY(new Guid("56A3372E-CE9C-11D2-9F0E-006097C686F6"), 5);
                }

                public static class Music
                {
                    public static PROPERTYKEY AlbumID => new PROPERTYKEY(new Guid("56A3372E-CE9C-11D2-9F0E-006097C686F6"), 100);

                    public static PROPERTYKEY AlbumTitle => new PROPERTYKEY(new Guid("56A3372E-CE9C-11D2-9F0E-006097C686F6"), 4);

                    public static PROPERTYKEY BeatsPerMinute => new PROPERTYKEY(new Guid("56A3372E-CE9C-11D2-9F0E-006097C686F6"), 35);

                    public static PROPERTYKEY DisplayArtist => new PROPERTYKEY(new Guid("FD122953-FA93-4EF7-92C3-04C946B2F7C8"), 100);

                    public static PROPERTYKEY TrackNumber => new PROPERTYKEY(new Guid("56A3372E-CE9C-11D2-9F0E-006097C686F6"), 7);
                }

                public static class Recycle
                {
                    public static PROPERTYKEY DateDeleted => new PROPERTYKEY(new Guid("9B174B33-40FF-11D2-A27E-00C04FC30871"), 3);
                }
            }
        }

        /// <summary>
        /// A PROPVARIANT that a property store fills in. Dispose clears what it holds. The layout
        /// is the native one: the type at 0 and the value from offset 8 (24 bytes on 64-bit).
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public sealed class PROPVARIANT : IDisposable
        {
            private const ushort VT_EMPTY = 0;
            private const ushort VT_NULL = 1;
            private const ushort VT_FILETIME = 64;

            [FieldOffset(0)] private ushort vt;
            [FieldOffset(8)] private long value;
            // Gives the 64-bit size; the value's second pointer lives here.
            [FieldOffset(16)] private IntPtr value2;

            internal bool IsEmpty => vt == VT_EMPTY || vt == VT_NULL;

            /// <summary>
            /// The value as a .NET object: null when empty, a UTC DateTime for a FILETIME, otherwise
            /// what the system's VARIANT conversion gives (string, number, bool, array ...).
            /// </summary>
            internal object Value
            {
                get
                {
                    if (IsEmpty)
                    {
                        return null;
                    }

                    if (vt == VT_FILETIME)
                    {
                        return DateTime.FromFileTimeUtc(value);
                    }

                    // A VARIANT is 16 bytes on 32-bit and 24 on 64-bit.
                    IntPtr variant = Marshal.AllocCoTaskMem(32);
                    try
                    {
                        for (int i = 0; i < 32; i += 4)
                        {
                            Marshal.WriteInt32(variant, i, 0);
                        }

                        Marshal.ThrowExceptionForHR(PropVariantToVariant(this, variant));
                        try
                        {
                            return Marshal.GetObjectForNativeVariant(variant);
                        }
                        finally
                        {
                            VariantClear(variant);
                        }
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(variant);
                    }
                }
            }

            public void Dispose()
            {
                PropVariantClear(this);
            }

            [DllImport(Lib)]
            private static extern int PropVariantClear([In, Out] PROPVARIANT pvar);

            [DllImport("propsys.dll")]
            private static extern int PropVariantToVariant([In] PROPVARIANT pPropVar, IntPtr pVar);

            [DllImport("oleaut32.dll")]
            private static extern int VariantClear(IntPtr pvarg);
        }
    }
}
