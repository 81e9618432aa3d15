using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// The tag popup: one dot per tag colour and a hollow dot that removes the tag. A click on a
    /// dot gives the files that tag (files that have it already lose it), asks the list to redraw
    /// them and closes the popup; Escape closes it without a change.
    /// </summary>
    public class UserControlTag : UserControl
    {
        private readonly Popup popupParent;
        private readonly StringCollection files;

        internal delegate void PopupResponse(bool result, PopupAction popupAction);
        internal event PopupResponse response;

        public UserControlTag(Popup _popupParent, StringCollection _files)
        {
            popupParent = _popupParent;
            files = _files;

            var panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.Margin = new Thickness(8);
            foreach (var ellipse in cHelper.CreateTagEllipses(32, true))
            {
                ellipse.MouseUp += Tag_MouseUp;
                panel.Children.Add(ellipse);
            }

            Content = panel;
            SetResourceReference(BackgroundProperty, "DialogBackgroundBrush");
            Focusable = true;
            PreviewKeyDown += UserControlTag_PreviewKeyDown;
            // Escape reaches PreviewKeyDown only while the popup has the keyboard focus here.
            Loaded += (s, e) => Focus();
        }

        private void Tag_MouseUp(object sender, MouseButtonEventArgs e)
        {
            short tag = short.Parse(((FrameworkElement)sender).Tag.ToString());
            cHelper.AssignTagToFiles(files, tag);

            var pa = new PopupAction();
            pa.action = PopupActions.Redraw;
            pa.fullPath = files[0];
            Close(true, pa);
        }

        private void UserControlTag_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                var pa = new PopupAction();
                pa.action = PopupActions.Nothing;
                Close(false, pa);
            }
        }

        private void Close(bool result, PopupAction pa)
        {
            response?.Invoke(result, pa);

            if (popupParent != null)
                popupParent.IsOpen = false;
        }
    }
}
