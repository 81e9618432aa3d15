/*
 * Fetches one icon from a Windows shell system image list by index and converts it to a frozen WPF
 * BitmapSource. GetSystemIcon chooses the jumbo or the system-small list and asks shell32 for it
 * through the COM IImageList interface declared here. It then pulls an icon handle out with
 * GetIcon, wraps the handle in a System.Drawing Icon for conversion, and finally passes the handle
 * to cIcon2.DestroyIcon. The private structs exist only so that the interface signatures marshal
 * with the native layout.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace Melratra.Helpers
{
    internal class SystemIconsHelper
    {
        /// <summary>
        /// Indexes of the shell image lists accepted by SHGetImageList. GetSystemIcon uses only
        /// SHIL_JUMBO and SHIL_SYSSMALL, and SHIL_LAST equals SHIL_JUMBO as the highest index.
        /// </summary>
        public const int SHIL_LARGE = 0;
        public const int SHIL_SMALL = 1;
        public const int SHIL_EXTRALARGE = 2;
        public const int SHIL_SYSSMALL = 3;
        public const int SHIL_JUMBO = 4;
        public const int SHIL_LAST = 4;

        /// <summary>
        /// Interface IDs passed as riid. GetSystemIcon tries IID_IImageList2 first and falls back
        /// to IID_IImageList, which matches the Guid attribute on IImageList below.
        /// </summary>
        public const string IID_IImageList = "46EB5926-582E-4017-9FDF-E8998DAA0950";
        public const string IID_IImageList2 = "192B9D83-50FC-457B-90A0-2B82A8B5DAE1";

        /// <summary>
        /// These two flags are OR-ed for GetIcon, so the flags value passed is 1 | 32 = 33.
        /// </summary>
        public const int ILD_TRANSPARENT = 1;
        public const int ILD_IMAGE = 32;

        /// <summary>
        /// The function is bound by its export ordinal #727 instead of by name.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "#727")]
        private static extern int SHGetImageList(
            int iImageList,
            ref Guid riid,
            ref IImageList ppv
        );

        /// <summary>
        /// Mirrors the native draw-parameters layout field for field. It is referenced only by the
        /// Draw signature, so its field order matters for marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct IMAGELISTDRAWPARAMS
        {
            public int cbSize;
            public IntPtr himl;
            public int i;
            public IntPtr hdcDst;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int xBitmap;
            public int yBitmap;
            public int rgbBk;
            public int rgbFg;
            public int fStyle;
            public int dwRop;
            public int fState;
            public int Frame;
            public int crEffect;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct POINT
        {
            private readonly int x;
            private readonly int y;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct IMAGEINFO
        {
            public IntPtr hbmImage;
            public IntPtr hbmMask;
            public int Unused1;
            public int Unused2;
            public RECT rcImage;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// The method order must match the native vtable exactly, so members can't be reordered,
        /// removed or inserted, even though GetSystemIcon calls only GetIcon. PreserveSig makes
        /// each call return the raw HRESULT instead of throwing.
        /// </summary>
        [ComImport]
        [Guid("46EB5926-582E-4017-9FDF-E8998DAA0950")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IImageList
        {
            [PreserveSig]
            int Add(IntPtr hbmImage, IntPtr hbmMask, ref int pi);

            [PreserveSig]
            int ReplaceIcon(int i, IntPtr hicon, ref int pi);

            [PreserveSig]
            int SetOverlayImage(int iImage, int iOverlay);

            [PreserveSig]
            int Replace(int i, IntPtr hbmImage, IntPtr hbmMask);

            [PreserveSig]
            int AddMasked(IntPtr hbmImage, int crMask, ref int pi);

            [PreserveSig]
            int Draw(ref IMAGELISTDRAWPARAMS pimldp);

            [PreserveSig]
            int Remove(int i);

            [PreserveSig]
            int GetIcon(int i, int flags, ref IntPtr picon);

            [PreserveSig]
            int GetImageInfo(int i, ref IMAGEINFO pImageInfo);

            [PreserveSig]
            int Copy(int iDst, IImageList punkSrc, int iSrc, int uFlags);

            [PreserveSig]
            int Merge(
                int i1,
                IImageList punk2,
                int i2,
                int dx,
                int dy,
                ref Guid riid,
                ref IntPtr ppv
            );

            [PreserveSig]
            int Clone(ref Guid riid, ref IntPtr ppv);

            [PreserveSig]
            int GetImageRect(int i, ref RECT prc);

            [PreserveSig]
            int GetIconSize(ref int cx, ref int cy);

            [PreserveSig]
            int SetIconSize(int cx, int cy);

            [PreserveSig]
            int GetImageCount(ref int pi);

            [PreserveSig]
            int SetImageCount(int uNewCount);

            [PreserveSig]
            int SetBkColor(int clrBk, ref int pclr);

            [PreserveSig]
            int GetBkColor(ref int pclr);

            [PreserveSig]
            int BeginDrag(int iTrack, int dxHotspot, int dyHotspot);

            [PreserveSig]
            int EndDrag();

            [PreserveSig]
            int DragEnter(IntPtr hwndLock, int x, int y);

            [PreserveSig]
            int DragLeave(IntPtr hwndLock);

            [PreserveSig]
            int DragMove(int x, int y);

            [PreserveSig]
            int SetDragCursorImage(ref IImageList punk, int iDrag, int dxHotspot, int dyHotspot);

            [PreserveSig]
            int DragShowNolock(int fShow);

            [PreserveSig]
            int GetDragImage(ref POINT ppt, ref POINT pptHotspot, ref Guid riid, ref IntPtr ppv);

            [PreserveSig]
            int GetItemFlags(int i, ref int dwFlags);

            [PreserveSig]
            int GetOverlayImage(int iOverlay, ref int piIndex);
        };

        /// <summary>
        /// Returns null when the image list can't be obtained, when GetIcon yields no handle, or
        /// when any conversion step throws. When large is true it reads the jumbo list, otherwise
        /// the system-small list; for example, GetSystemIcon(3, false) reads index 3 of
        /// SHIL_SYSSMALL.
        /// </summary>
        public static BitmapSource GetSystemIcon(int index, bool large)
        {
            int param = large ? SHIL_JUMBO : SHIL_SYSSMALL;
            IImageList? imageList = null;
            Guid iid = new(IID_IImageList2);
            try
            {
                // The returned HRESULT is discarded, so only a thrown exception leads to the retry
                // with the plain IImageList IID.
                _ = SHGetImageList(param, ref iid, ref imageList);
            }
            catch (Exception)
            {
                try
                {
                    iid = new Guid(IID_IImageList);
                    _ = SHGetImageList(param, ref iid, ref imageList);
                }
                catch (Exception)
                {
                    Serilog.Log.Error(
                        string.Format("Error getting default icon {0} from Windows", index)
                    );
                    return null;
                }
            }

            nint iconHandle = IntPtr.Zero;
            try
            {
                // The HRESULT is ignored here as well; success is judged only by whether the
                // handle was filled in.
                imageList.GetIcon(index, ILD_TRANSPARENT | ILD_IMAGE, ref iconHandle);

                if (iconHandle == IntPtr.Zero)
                {
                    return null;
                }

                BitmapSource bitmapSource;
                // The Icon wrapper is disposed right after conversion, and the raw handle is still
                // passed on separately in the finally block.
                using (Icon icon = Icon.FromHandle(iconHandle))
                {
                    bitmapSource = icon.ToBitmapSource();
                }

                // Freezing makes the bitmap immutable, so WPF can use it from threads other than
                // the one that created it.
                if (bitmapSource.CanFreeze)
                {
                    bitmapSource.Freeze();
                }

                return bitmapSource;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Runs on every exit from the try, including the null returns and exceptions. It
                // is also reached with IntPtr.Zero when GetIcon produced no handle.
                cIcon2.DestroyIcon(iconHandle);
            }
        }
    }
}
