/*
 * Hosts a preview control in a window that is hidden rather than closed, so one instance can be
 * reused until Terminate allows a real close. On closing, it clears the preview, returns focus to
 * the file list it came from and saves the window placement under the preview key, which
 * OnSourceInitialized restores. Then it hides. Key handling forwards Up and Down to that list's
 * selection and runs shell copy or cut on its selected items, so files can be browsed and acted on
 * without leaving the preview.
 */
using Melratra.Helpers;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using TextBox = System.Windows.Controls.TextBox;

namespace Melratra
{
    public partial class WindowPreview : Window
    {
        /// <summary>
        /// Set for the duration of OnClosing.
        /// </summary>
        internal bool isInOnClosing = false;
        internal bool preventClose = true;
        public delegate void ClosingEvent(bool result);
        public event ClosingEvent ClosingResponse;

        public WindowPreview()
        {
            // The background is taken from an application resource before InitializeComponent. If
            // the resource is missing or is not a brush, the result is null.
            var backgroundBrush = System.Windows.Application.Current.Resources["MainBackgroundBrush"] as System.Windows.Media.Brush;
            this.Background = backgroundBrush;

            InitializeComponent();

            previewControl.IsInWindow = true;

            // SFP is set up only outside the two store releases, and only when it is enabled in
            // settings.
            if (MainSettings.Instance.ProgramRelease != ProgramReleases.StoreFree && MainSettings.Instance.ProgramRelease != ProgramReleases.StorePro)
            {
                if (Properties.Settings.Default.EnableSFP)
                {
                    previewControl.InitSFP();
                }
            }
        }

        public void Terminate()
        {
            preventClose = false;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            isInOnClosing = true;

            // The close is cancelled unless Terminate cleared preventClose. The cleanup below runs
            // either way, so a real close also clears the preview and saves the placement.
            e.Cancel = preventClose; //we always want to hide, unless we do explicit terminate
            // The preview is cleared only when the holder has content. The list gets focus back on
            // its selected file, and the link is dropped so that later key presses in OnKeyUp are
            // ignored.
            if (PreviewControlHolder.Children.Count > 0)
            {
                previewControl.Clear(true);
                if (previewControl.FLBParent != null)
                {
                    previewControl.FLBParent.FocusSelectedFile(false);
                }

                previewControl.FLBParent = null;
            }

            // Placement is saved only while the window is visible, so closing an already hidden
            // window keeps the last saved position.
            if (this.Visibility == Visibility.Visible)
            {
                WindowsPlacementManager.Save(this, "preview");
            }

            Hide();
            isInOnClosing = false;
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape and Space both go through Close, which OnClosing turns into a hide.
            if (e.Key == Key.Escape || e.Key == Key.Space)
            {
                e.Handled = true;
                Close();
            }
        }

        protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyUp(e);

            // There is nothing to navigate without a parent list, for example after closing
            // dropped it or Window_Closed cleared previewControl.
            if (previewControl == null || previewControl.FLBParent == null)
            {
                return;
            }

            if (e.Key == Key.Down)
            {
                previewControl.FLBParent.SelectedIndex++;
                return;
            }

            // Down raises the parent list's index. Up lowers it only when it is above zero, so the
            // index never goes below the first item.
            if (e.Key == Key.Up && previewControl.FLBParent.SelectedIndex > 0)
            {
                previewControl.FLBParent.SelectedIndex--;
                return;
            }

            // Modifiers must be exactly Control, so for example Ctrl+Shift+C does nothing here.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                var textbox = e.OriginalSource as TextBox;
                //if we have selected text in textbox, we allow copy...
                if (textbox != null)
                {
                    // Selected text in a text box keeps the normal text copy instead of the shell
                    // command.
                    if (textbox.SelectionLength > 0)
                    {
                        return;
                    }
                }

                /* CTRL+C */
                if (e.Key == Key.C)
                {
                    if (previewControl.FLBParent?.SelectedItems.Count > 0)
                    {
                        // Runs the shell context menu copy verb on the list's selection.
                        // TwoMessages shows the info or the error message depending on the result.
                        MyEventAggregator.TwoMessages(
                            JamShellContextMenu.ShellContextMenuCommandRun(previewControl.FLBParent, "copy"),
                            Properties.Resources.MSG_I_ClipboardCopy,
                            Properties.Resources.MSG_E_ClipboardErrorShell
                            );
                    }
                    return;
                }

                /* CTRL+X */
                if (e.Key == Key.X)
                {
                    if (previewControl.FLBParent?.SelectedItems.Count > 0)
                    {
                        // The same as copy, but with the cut verb and its own info message.
                        MyEventAggregator.TwoMessages(
                            JamShellContextMenu.ShellContextMenuCommandRun(previewControl.FLBParent, "cut"),
                            Properties.Resources.MSG_I_ClipboardCut,
                            Properties.Resources.MSG_E_ClipboardErrorShell
                            );
                    }

                    return;
                }

            }
        }

        /* TITLEBAR BEHAVIOUR HERE*/

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // EnsureHandle creates the native window if needed, so the theme can be applied before
            // the placement is restored.
            var hwnd = new WindowInteropHelper(this).EnsureHandle();
            if (hwnd != IntPtr.Zero)
            {
                MicaHelper.SetWindowLightOrDark(hwnd);
            }

            WindowsPlacementManager.Restore(this, "preview");
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // When the window really closes, after Terminate, this removes the name from the
            // window's name scope and drops the field, which OnKeyUp checks for null.
            if (previewControl != null)
            {
                UnregisterName("previewControl");
            }

            previewControl = null;
        }

        private void TitleDraggable_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click on the title area toggles maximize, and a single press drags the
            // window.
            if (e.ClickCount == 2)
            {
                if (WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                }
                else
                {
                    WindowState = WindowState.Maximized;
                }
            }
            else
            {
                try
                {
                    // DragMove throws when the left button is no longer down; that case is
                    // ignored.
                    DragMove();
                }
                catch
                {
                    //not much to do here, if user releases commander explorer jsut acts as always on top for a while...
                }
            }
        }
    }
}
