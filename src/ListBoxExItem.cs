/*
 * A list item container that adds drag feedback and adjusts mouse capture. A left press releases
 * any capture the parent selector holds. When a drag enters over an executable, or over a shortcut
 * that resolves to one, the item sets a custom Open cursor that shows the file name.
 * isCursorOverriden records that this item set the cursor, so that drag leave clears only a cursor
 * it set itself.
 */
using Jam;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Melratra
{
    public class ListBoxExItem : ListBoxItem
    {
        private bool isCursorOverriden = false;
        private Selector ParentSelector
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as Selector; }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // The capture is released only while the left button is still down after base
            // handling.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                ParentSelector?.ReleaseMouseCapture();
            }
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);

            if (Content is FileFolderData fileData)
            {
                // && binds tighter than ||, so the shortcut check applies only to lnk files, while
                // exe files and other executable extensions qualify directly.
                if (fileData.FileType == "exe" || FileTypeHelper.IsExtensionExecutable(fileData.FileType) || fileData.FileType == "lnk" && cHelperFiles.GetExecutableFromLnk(fileData.FullPath, false) != null)
                {
                    // Screen scale and DPI are passed so the cursor image matches the monitor
                    // under the item.
                    double screenScale = HelperUI.GetScreenScaleFromElementPosition(Window.GetWindow(this), this);
                    double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
                    var dataCursor = CursorHelper.CreateCursor(CursorDragType.Open, new StringCollection() { fileData.FileNameWithExt }, screenScale, dpi);
                    Mouse.OverrideCursor = dataCursor;
                    isCursorOverriden = true;
                }
            }
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);

            if(isCursorOverriden)
            {
                Mouse.OverrideCursor = null;
            }
            // The flag is reset on every leave, so the next drag enter starts fresh.
            isCursorOverriden = false;
        }
    }
}
