/*
 * Builds drag-and-drop cursors at run time. A label is chosen from the drag kind and the file
 * names, then drawn beside an arrow in a WPF visual. The visual is rendered to a bitmap and passed
 * through PNG into a System.Drawing bitmap to get an icon handle. user32 then turns that handle
 * into a cursor with its hotspot at the arrow tip, which is wrapped for WPF.
 */
using System.Resources;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melratra.Properties;

namespace Melratra {
	public class CursorHelper {
		
		#region Overhead

		/// <summary>
		/// Wraps the handle returned by CreateIconIndirect so that CursorInteropHelper.Create can
		/// take it as a SafeHandle.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		private class SafeCursorHandle : SafeHandleZeroOrMinusOneIsInvalid {

			#region Overhead

			public SafeCursorHandle() : base(true) {
			}

			protected override bool ReleaseHandle() {
				return true;
			}

			#endregion

		}

		#endregion

		#region Drag cursors

		/// <summary>
		/// The cursor of a drag: an arrow with a label saying what a drop does and what is
		/// dragged ("Copy", the first name and "+N" for the others). screenScale and dpi size it
		/// for the screen under the drag.
		/// </summary>
		public static Cursor CreateCursor(CursorDragType dragType, StringCollection files, double screenScale, double dpi) {
			string operation;
			switch (dragType) {
				case CursorDragType.Copy: operation = Resources.CursorCopy; break;
				case CursorDragType.Move: operation = Resources.CursorMove + " " + Resources.CursorMoveExtra; break;
				case CursorDragType.Open: operation = Resources.CursorOpen; break;
				case CursorDragType.More: operation = Resources.CursorMore; break;
				// Any other drag type leaves operation null, so the label shows only the names.
				default: operation = null; break;
			}
			// The trailing backslash is trimmed so a folder path still yields its name, e.g.
			// "C:\Docs\" gives "Docs". For "C:\" the trim leaves "C:", GetFileName returns empty,
			// and the next line falls back to "C:\".
			string text = files == null || files.Count == 0 ? string.Empty : Path.GetFileName(files[0].TrimEnd('\\'));
			if (string.IsNullOrEmpty(text) && files != null && files.Count > 0) text = files[0];
			// With three files named a, b and c, the text becomes "a  +2".
			if (files != null && files.Count > 1) text += "  +" + (files.Count - 1);
			return CreateCursorText(string.IsNullOrWhiteSpace(operation) ? text : operation.Trim() + Environment.NewLine + text, screenScale, dpi);
		}

		/// <summary>
		/// An arrow cursor with text (one or more lines) on a dark label below and right of it.
		/// </summary>
		public static Cursor CreateCursorText(string text, double screenScale, double dpi) {
			// A zero or negative scale falls back to 1, and the same applies to the pixels-per-dip
			// value below.
			double scale = screenScale > 0 ? screenScale : 1;
			var typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
			var formatted = new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 12 * scale, Brushes.White, dpi > 0 ? dpi : 1);
			// Text wider than 300 scaled units is cut with an ellipsis.
			formatted.MaxTextWidth = 300 * scale;
			formatted.Trimming = TextTrimming.CharacterEllipsis;

			// At scale 1 the label starts at (12.6, 18), below and to the right of the arrow tip.
			double arrow = 18 * scale, padding = 4 * scale;
			var labelOrigin = new Point(arrow * 0.7, arrow);
			var visual = new DrawingVisual();
			using (var dc = visual.RenderOpen()) {
				// The arrow path spans 11 by 18 units. The clone is a modifiable copy, so it can
				// take the scale transform.
				var geometry = Geometry.Parse("M0,0 L0,16 L4,12 L7,18 L9,17 L6,11 L11,11 Z").Clone();
				geometry.Transform = new ScaleTransform(scale, scale);
				dc.DrawGeometry(Brushes.White, new Pen(Brushes.Black, 1), geometry);
				// Empty text draws the arrow alone, with no label.
				if (formatted.Text.Length > 0) {
					var label = new Rect(labelOrigin, new Size(formatted.WidthIncludingTrailingWhitespace + 2 * padding, formatted.Height + 2 * padding));
					dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb(220, 32, 32, 32)), null, label, 3 * scale, 3 * scale);
					dc.DrawText(formatted, new Point(label.X + padding, label.Y + padding));
				}
			}

			var bounds = visual.ContentBounds;
			// The size is the drawn content plus a 2-pixel margin, at least 1 on each side. At 96
			// DPI one unit is one pixel, so the scale alone sets the size.
			int width = (int)Math.Ceiling(Math.Max(bounds.Right, 1)) + 2, height = (int)Math.Ceiling(Math.Max(bounds.Bottom, 1)) + 2;
			var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(visual);
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			using (var stream = new MemoryStream()) {
				encoder.Save(stream);
				stream.Position = 0;
				// The PNG round trip converts the WPF bitmap into a System.Drawing bitmap, because
				// GetHicon is available only there.
				using (var drawingBitmap = new System.Drawing.Bitmap(stream)) {
					IntPtr icon = drawingBitmap.GetHicon();
					var info = new IconInfo();
					// GetIconInfo creates mask and color bitmaps that the caller owns, which is
					// why both are deleted after the cursor is built.
					GetIconInfo(icon, ref info);
					// Setting fIcon to false makes CreateIconIndirect build a cursor that uses the
					// hotspot, here placed near the arrow tip.
					info.fIcon = false;
					info.xHotspot = 1;
					info.yHotspot = 1;
					var cursorHandle = CreateIconIndirect(ref info);
					ShellInterop.DeleteObject(info.hbmMask);
					ShellInterop.DeleteObject(info.hbmColor);
					// CreateIconIndirect keeps its own copies of the bitmaps, so the temporary
					// icon can be destroyed here.
					cIcon2.DestroyIcon(icon);
					return CursorInteropHelper.Create(cursorHandle);
				}
			}
		}

		/// <summary>
		/// The field order and types match Win32 ICONINFO. A bool marshals as a 4-byte BOOL.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct IconInfo {
			public bool fIcon;
			public int xHotspot;
			public int yHotspot;
			public IntPtr hbmMask;
			public IntPtr hbmColor;
		}

		[DllImport("user32.dll")]
		private static extern bool GetIconInfo(IntPtr hIcon, ref IconInfo pIconInfo);

		[DllImport("user32.dll")]
		private static extern SafeCursorHandle CreateIconIndirect(ref IconInfo icon);

		#endregion

	}

}
