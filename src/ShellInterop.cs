/*
 * Holds the shell, GDI and user32 signatures plus the small helpers that use them.
 * GetShellItemImage and GetThumbnailFromThumbnailCache each build a shell item from a parsing name
 * and ask COM for a GDI bitmap handle. They report the shell's HRESULT through hr, so a caller can
 * pass it to IsTimeout. HBitmapToBitmapSource takes ownership of each bitmap handle and deletes it
 * after copying. ToBitmapImage and HIconToBitmapSource only convert images that already exist. The
 * rest are raw declarations whose handles and pidls stay with the code that calls them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Melratra
{
    /// <summary>
    /// The Windows shell and GDI calls behind the thumbnail, icon and context menu classes:
    /// shell item images (IShellItemImageFactory), the thumbnail cache (IThumbnailCache), file
    /// icons (SHGetFileInfo, ExtractIconEx), shell folders and their context menus, and the
    /// conversion of GDI bitmaps and icons into WPF images.
    /// </summary>
    internal static class ShellInterop
    {
        #region Shell item images

        /// <summary>
        /// IShellItemImageFactory::GetImage flags.
        /// </summary>
        [Flags]
        internal enum SIIGBF
        {
            /// <summary>
            /// ResizeToFit is zero, so it applies whenever no other bit is set; bits combine with
            /// OR, e.g. ThumbnailOnly | InCacheOnly gives 0x18.
            /// </summary>
            ResizeToFit = 0x00,
            BiggerSizeOk = 0x01,
            IconOnly = 0x04,
            ThumbnailOnly = 0x08,
            InCacheOnly = 0x10,
            CropToSquare = 0x20,
        }

        /// <summary>
        /// Sequential layout matches the native SIZE. It is passed by value to GetImage and filled
        /// by ISharedBitmap.GetSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SIZE
        {
            public int cx;
            public int cy;

            public SIZE(int cx, int cy)
            {
                this.cx = cx;
                this.cy = cy;
            }
        }

        /// <summary>
        /// With an IUnknown-based ComImport interface, methods map to vtable slots in declaration
        /// order after IUnknown's three, so GetImage must stay first.
        /// </summary>
        [ComImport]
        [Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellItemImageFactory
        {
            /// <summary>
            /// PreserveSig returns the HRESULT instead of throwing, which is how failures reach the
            /// hr out parameter.
            /// </summary>
            [PreserveSig]
            int GetImage(SIZE size, SIIGBF flags, out IntPtr phbm);
        }

        internal static readonly Guid IID_IShellItem = new Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe");
        /// <summary>
        /// Equal to the Guid on IShellItemImageFactory; passing it as riid makes
        /// SHCreateItemFromParsingName return the factory directly.
        /// </summary>
        internal static readonly Guid IID_IShellItemImageFactory = new Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b");

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SHCreateItemFromParsingName(string pszPath, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        /// <summary>
        /// These HRESULTs exceed int's range, hence unchecked; as ints they are negative, so the hr
        /// &lt; 0 tests below treat them as failures.
        /// </summary>
        private const int E_PENDING = unchecked((int)0x8000000A);
        private const int HRESULT_ERROR_TIMEOUT = unchecked((int)0x800705B4);
        private const int WTS_E_EXTRACTIONTIMEDOUT = unchecked((int)0x8004B201);
        private const int WTS_E_EXTRACTIONPENDING = unchecked((int)0x8004B205);

        /// <summary>
        /// True for the results that mean the extraction did not finish in time (as folders on
        /// slow or cloud drives do), so that a later try may still succeed.
        /// </summary>
        internal static bool IsTimeout(int hr)
        {
            // For example, hr 0x8004B201 returns true, while S_OK (0) or a plain failure such as
            // E_FAIL returns false.
            return hr == E_PENDING || hr == HRESULT_ERROR_TIMEOUT || hr == WTS_E_EXTRACTIONTIMEDOUT || hr == WTS_E_EXTRACTIONPENDING;
        }

        /// <summary>
        /// The shell's image of the item at size x size pixels, as the flags ask for it. The item
        /// is created through the interface riid names and then asked for its image factory.
        /// Returns null when the shell gives none; hr holds the shell's result.
        /// </summary>
        internal static BitmapSource GetShellItemImage(string path, Guid riid, int size, SIIGBF flags, out int hr)
        {
            // Declared before the try so that finally can release the wrapper whichever step
            // fails.
            object item = null;
            try
            {
                hr = SHCreateItemFromParsingName(path, IntPtr.Zero, ref riid, out IntPtr ppv);
                if (hr < 0 || ppv == IntPtr.Zero)
                    return null;

                // The runtime wrapper takes its own reference, so releasing ppv drops the one
                // SHCreateItemFromParsingName handed out; the wrapper is then released in finally.
                item = Marshal.GetObjectForIUnknown(ppv);
                Marshal.Release(ppv);

                // The cast performs a QueryInterface on the wrapper for the factory interface.
                var factory = (IShellItemImageFactory)item;
                // Width and height are both size, so the shell fits the image into a square box,
                // e.g. 256 x 256.
                hr = factory.GetImage(new SIZE(size, size), flags, out IntPtr hbm);
                if (hr < 0 || hbm == IntPtr.Zero)
                    return null;

                // The handle is handed over here; HBitmapToBitmapSource deletes it, so it must not
                // be used again.
                return HBitmapToBitmapSource(hbm);
            }
            catch (COMException ex)
            {
                // The exception's ErrorCode is the HRESULT, so callers can still test it with
                // IsTimeout.
                hr = ex.ErrorCode;
                return null;
            }
            finally
            {
                if (item != null)
                    Marshal.ReleaseComObject(item);
            }
        }

        #endregion

        #region Thumbnail cache

        /// <summary>
        /// IThumbnailCache::GetThumbnail flags.
        /// </summary>
        [Flags]
        internal enum WTS_FLAGS
        {
            ExtractDoNotCache = 0x20,
            ScaleToRequestedSize = 0x40,
        }

        /// <summary>
        /// Methods are listed in vtable order; Detach is the only one called, but the four before
        /// it keep it at its slot.
        /// </summary>
        [ComImport]
        [Guid("091162a4-bc96-411f-aae8-c5122cd03363")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface ISharedBitmap
        {
            [PreserveSig]
            int GetSharedBitmap(out IntPtr phbm);

            [PreserveSig]
            int GetSize(out SIZE pSize);

            [PreserveSig]
            int GetFormat(out int pat);

            [PreserveSig]
            int InitializeBitmap(IntPtr hbm, int wtsAT);

            [PreserveSig]
            int Detach(out IntPtr phbm);
        }

        /// <summary>
        /// Declared up to GetThumbnail, the one method called.
        /// </summary>
        [ComImport]
        [Guid("F676C15D-596A-4ce2-8234-33996F445DB1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IThumbnailCache
        {
            /// <summary>
            /// pShellItem is a raw pointer, so the pointer from SHCreateItemFromParsingName passes
            /// without a wrapper; the output flags and thumbnail id are not wanted, hence
            /// IntPtr.Zero.
            /// </summary>
            [PreserveSig]
            int GetThumbnail(IntPtr pShellItem, uint cxyRequestedThumbSize, WTS_FLAGS flags, out ISharedBitmap ppvThumb, IntPtr pOutFlags, IntPtr pThumbnailID);
        }

        private static readonly Guid CLSID_LocalThumbnailCache = new Guid("50EF4544-AC9F-4A8E-B21B-8A26180DB13F");

        /// <summary>
        /// A thumbnail (never an icon) from the Windows thumbnail cache object, extracted with the
        /// given flags. Returns null when the item has none; hr holds the shell's result.
        /// </summary>
        internal static BitmapSource GetThumbnailFromThumbnailCache(string path, uint size, WTS_FLAGS flags, out int hr)
        {
            // Three resources are taken in turn; finally releases whichever were acquired, newest
            // first.
            IntPtr item = IntPtr.Zero;
            object cache = null;
            ISharedBitmap shared = null;
            try
            {
                Guid iid = IID_IShellItem;
                hr = SHCreateItemFromParsingName(path, IntPtr.Zero, ref iid, out item);
                if (hr < 0 || item == IntPtr.Zero)
                    return null;

                // Creating the type from the CLSID activates the COM object, as CoCreateInstance
                // would.
                cache = Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_LocalThumbnailCache));
                hr = ((IThumbnailCache)cache).GetThumbnail(item, size, flags, out shared, IntPtr.Zero, IntPtr.Zero);
                // Success with no bitmap also yields null.
                if (hr < 0 || shared == null)
                    return null;

                // Detach hands the bitmap over, so it can be deleted once converted.
                hr = shared.Detach(out IntPtr hbm);
                if (hr < 0 || hbm == IntPtr.Zero)
                    return null;

                return HBitmapToBitmapSource(hbm);
            }
            catch (COMException ex)
            {
                hr = ex.ErrorCode;
                return null;
            }
            finally
            {
                if (shared != null)
                    Marshal.ReleaseComObject(shared);
                if (cache != null)
                    Marshal.ReleaseComObject(cache);
                // item is a raw interface pointer, not a runtime wrapper, so it takes
                // Marshal.Release rather than ReleaseComObject.
                if (item != IntPtr.Zero)
                    Marshal.Release(item);
            }
        }

        #endregion

        #region GDI bitmaps and icons

        /// <summary>
        /// BITMAP, BITMAPINFOHEADER and DIBSECTION mirror the native layouts so that GetObject can
        /// fill a DIBSECTION in one call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAP
        {
            public int bmType;
            public int bmWidth;
            public int bmHeight;
            public int bmWidthBytes;
            public ushort bmPlanes;
            public ushort bmBitsPixel;
            public IntPtr bmBits;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAPINFOHEADER
        {
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DIBSECTION
        {
            public BITMAP dsBm;
            public BITMAPINFOHEADER dsBmih;
            public uint dsBitfields0;
            public uint dsBitfields1;
            public uint dsBitfields2;
            public IntPtr dshSection;
            public uint dsOffset;
        }

        /// <summary>
        /// GetObject returns the bytes written; it writes a whole DIBSECTION only for DIB sections,
        /// and for other bitmaps it writes just the BITMAP part.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetObjectW")]
        private static extern int GetObject(IntPtr hgdiobj, int cbBuffer, out DIBSECTION lpvObject);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// A frozen WPF copy of a GDI bitmap, which is deleted here. The shell hands 32-bit bitmaps
        /// with an alpha channel, which WPF's own conversion drops, so their bits are copied as
        /// they are (rows put top-down); a bitmap whose alpha is all zero has none and is read
        /// as opaque.
        /// </summary>
        internal static BitmapSource HBitmapToBitmapSource(IntPtr hbm)
        {
            try
            {
                int dsSize = Marshal.SizeOf(typeof(DIBSECTION));
                BitmapSource result;
                // The manual copy runs only for 32-bit DIB sections with bits in memory; anything
                // else goes to WPF's conversion below.
                if (GetObject(hbm, dsSize, out DIBSECTION ds) == dsSize && ds.dsBm.bmBitsPixel == 32 && ds.dsBm.bmBits != IntPtr.Zero)
                {
                    int width = ds.dsBm.bmWidth;
                    // Abs keeps the row count positive whatever the sign of bmHeight.
                    int height = Math.Abs(ds.dsBm.bmHeight);
                    // bmWidthBytes is the row size in bytes; at 32 bits per pixel it is width
                    // times 4, e.g. 100 pixels give 400.
                    int stride = ds.dsBm.bmWidthBytes;
                    byte[] pixels = new byte[stride * height];

                    // A positive biHeight marks a bottom-up DIB and a negative one a top-down DIB.
                    if (ds.dsBmih.biHeight > 0)
                    {
                        // Bottom-up: the first row in memory is the last row of the image.
                        for (int row = 0; row < height; row++)
                        {
                            // With height 3, output row 0 comes from memory row 2 and output row 2
                            // from memory row 0.
                            Marshal.Copy(ds.dsBm.bmBits + (height - 1 - row) * stride, pixels, row * stride, stride);
                        }
                    }
                    else
                    {
                        // Top-down rows already run in WPF's order, so one block copy suffices.
                        Marshal.Copy(ds.dsBm.bmBits, pixels, 0, pixels.Length);
                    }

                    bool hasAlpha = false;
                    // In BGRA order the fourth byte of each pixel is alpha, so the scan starts at
                    // offset 3 and steps by 4; it stops at the first nonzero alpha.
                    for (int i = 3; i < pixels.Length; i += 4)
                    {
                        if (pixels[i] != 0)
                        {
                            hasAlpha = true;
                            break;
                        }
                    }

                    // Pbgra32 reads the bits as premultiplied alpha. Bgr32 ignores the fourth
                    // byte, so an all-zero alpha shows opaque instead of invisible. At 96 dpi,
                    // pixels equal device-independent units.
                    result = BitmapSource.Create(width, height, 96, 96, hasAlpha ? PixelFormats.Pbgra32 : PixelFormats.Bgr32, null, pixels, stride);
                }
                else
                {
                    // The WPF conversion copies the pixels, so deleting the handle in finally
                    // leaves the result intact.
                    result = Imaging.CreateBitmapSourceFromHBitmap(hbm, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                // A frozen image can be read from threads other than the one that created it.
                result.Freeze();
                return result;
            }
            finally
            {
                // The handle is deleted on every path, including when Create or the conversion
                // throws.
                DeleteObject(hbm);
            }
        }

        /// <summary>
        /// A WPF copy of an icon, alpha channel kept. The icon stays the caller's to destroy.
        /// </summary>
        internal static BitmapSource HIconToBitmapSource(IntPtr hIcon)
        {
            // Unlike HBitmapToBitmapSource, this result is not frozen.
            return Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// A frozen BitmapImage of the same pixels, for the callers that keep BitmapImages.
        /// </summary>
        internal static BitmapImage ToBitmapImage(BitmapSource source)
        {
            // The PNG round trip in memory is lossless and keeps the alpha channel.
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (var ms = new MemoryStream())
            {
                encoder.Save(ms);
                // Rewinds the stream so the decoder reads the PNG from its start.
                ms.Position = 0;

                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image stays valid after
                // the using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        #endregion

        #region File icons

        internal const uint SHGFI_ICON = 0x000000100;
        /// <summary>
        /// With SHGFI_USEFILEATTRIBUTES, SHGetFileInfo takes the attributes passed in rather than
        /// reading the disk. For example, FILE_ATTRIBUTE_DIRECTORY yields a folder icon for a path
        /// that need not exist.
        /// </summary>
        internal const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
        internal const uint SHGFI_ADDOVERLAYS = 0x000000020;
        internal const uint SHGFI_OVERLAYINDEX = 0x000000040;
        internal const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        internal const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        /// <summary>
        /// Unicode marshalling with fixed lengths of 260 and 80 characters matches the wide
        /// SHFILEINFO; cbFileInfo takes Marshal.SizeOf of this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Returns the number of icons extracted; the arrays receive icon handles that belong to
        /// the caller.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern uint ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);

        #endregion

        #region Shell folders and context menus

        /// <summary>
        /// Declared up to GetUIObjectOf, the last slot called.
        /// </summary>
        [ComImport]
        [Guid("000214E6-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellFolder
        {
            /// <summary>
            /// The methods before GetUIObjectOf hold their vtable places, so their order must match
            /// the native interface.
            /// </summary>
            [PreserveSig]
            int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, IntPtr pchEaten, out IntPtr ppidl, IntPtr pdwAttributes);

            [PreserveSig]
            int EnumObjects(IntPtr hwnd, uint grfFlags, out IntPtr ppenumIDList);

            [PreserveSig]
            int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);

            [PreserveSig]
            int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

            [PreserveSig]
            int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);

            [PreserveSig]
            int CreateViewObject(IntPtr hwndOwner, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);

            [PreserveSig]
            int GetAttributesOf(uint cidl, IntPtr[] apidl, ref uint rgfInOut);

            /// <summary>
            /// SizeParamIndex 1 tells the marshaller to take the array length from cidl.
            /// </summary>
            [PreserveSig]
            int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] IntPtr[] apidl, ref Guid riid, IntPtr rgfReserved, [MarshalAs(UnmanagedType.Interface)] out object ppv);
        }

        internal static readonly Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");
        internal static readonly Guid IID_IContextMenu = new Guid("000214e4-0000-0000-c000-000000000046");

        [DllImport("shell32.dll")]
        internal static extern int SHGetDesktopFolder(out IShellFolder ppshf);

        /// <summary>
        /// The pidl returned is allocated by the shell and is released with ILFree.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

        /// <summary>
        /// ppidlLast points inside pidl rather than being a separate allocation, so only pidl
        /// itself is freed.
        /// </summary>
        [DllImport("shell32.dll")]
        internal static extern int SHBindToParent(IntPtr pidl, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv, out IntPtr ppidlLast);

        [DllImport("shell32.dll")]
        internal static extern IntPtr ILFindLastID(IntPtr pidl);

        [DllImport("shell32.dll")]
        internal static extern void ILFree(IntPtr pidl);

        [StructLayout(LayoutKind.Sequential)]
        internal struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Sequential layout matches the native CMINVOKECOMMANDINFOEX; cbSize is set to its
        /// marshalled size, and the W fields are read when CMIC_MASK_UNICODE is in fMask.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct CMINVOKECOMMANDINFOEX
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            public IntPtr lpVerb;
            public IntPtr lpParameters;
            public IntPtr lpDirectory;
            public int nShow;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr lpTitle;
            public IntPtr lpVerbW;
            public IntPtr lpParametersW;
            public IntPtr lpDirectoryW;
            public IntPtr lpTitleW;
            public POINT ptInvoke;
        }

        internal const uint CMF_NORMAL = 0x0;
        internal const uint CMIC_MASK_UNICODE = 0x4000;
        internal const int SW_SHOWNORMAL = 1;

        /// <summary>
        /// Declared up to InvokeCommand, the last slot called.
        /// </summary>
        [ComImport]
        [Guid("000214e4-0000-0000-c000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IContextMenu
        {
            /// <summary>
            /// On success, the code part of the returned HRESULT is the highest command offset used
            /// plus one.
            /// </summary>
            [PreserveSig]
            int QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);

            [PreserveSig]
            int InvokeCommand(ref CMINVOKECOMMANDINFOEX pici);
        }

        /// <summary>
        /// The empty popup menu is filled by QueryContextMenu and freed with DestroyMenu.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr CreatePopupMenu();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DestroyMenu(IntPtr hMenu);

        #endregion
    }
}
