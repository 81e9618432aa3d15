/*
 * Popup content that shows a vertical list of buttons built at runtime and reports which one was
 * chosen. Init turns (caption, action) pairs into buttons. A click raises response with true, the
 * button's action string and the item given at construction, then closes the popup. The close
 * command raises false with "Cancel". ResetSubscriptions detaches every listener, so a reused
 * instance stops notifying old handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Melratra
{
    public partial class UserControlButtonHolder : UserControl
    {
        public delegate void PopupResponse(bool result, string action, string file);
        public event PopupResponse response;

        private Popup popupParent;

        /// <summary>
        /// Returned unchanged as the file argument on every button click.
        /// </summary>
        public string item = "";

        private List<Button> ButtonList = new List<Button>();

        public UserControlButtonHolder(Popup _popupParent, string _item = "")
        {
            this.popupParent = _popupParent;
            this.item = _item;
            InitializeComponent();
        }

        /// <summary>
        /// Leaves popupParent null, so clicks still raise response but close nothing.
        /// </summary>
        public UserControlButtonHolder()
        {
            InitializeComponent();
        }


        public void Init(List<Tuple<string, string>> buttons, string notice = "")
        {
            // Clearing first makes each Init replace the previous buttons instead of adding to
            // them; an empty list returns right after, leaving the panel empty and skipping the
            // notice.
            stackpanel.Children.Clear();

            if (buttons.Count == 0)
                return;

            foreach (Tuple<string, string> tp in buttons)
            {
                TextBlock tb = new TextBlock();
                tb.Text = tp.Item1;

                Button b = new Button();
                b.HorizontalAlignment = HorizontalAlignment.Stretch;
                b.Margin = new Thickness(2);
                b.Focusable = true;
                b.IsTabStop = true;
                b.Content = tb;
                // The Tag holds the action string that listeners get when this button is clicked.
                b.Tag = tp.Item2;

                // Any caption containing "soon" (case-sensitive), such as "Export (soon)", gives a
                // disabled, faded button.
                if (tp.Item1.Contains("soon"))
                {
                    b.IsEnabled = false;
                    b.Opacity = 0.5; //fade it a little
                }



                stackpanel.Children.Add(b);
            }

            if (!string.IsNullOrEmpty(notice))
            {
                TextBlock tb = new TextBlock();
                tb.TextWrapping = TextWrapping.Wrap;
                tb.Text = notice;
                tb.IsHitTestVisible = false; //so looks like label, not button
                stackpanel.Children.Add(tb);
            }
        }

        private void ButtonClickHandler(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = e.Source as FrameworkElement;
            // The cast expects the event source to be one of the buttons built in Init, whose Tag
            // always holds an action string.
            var button = (Button)element;

            if (response != null)
            {
                response(true, button.Tag.ToString(), this.item);
            }

            if (popupParent != null)
                popupParent.IsOpen = false;
        }


        public void ResetSubscriptions()
        {
            // Assigning null removes all subscribers at once.
            response = null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnCloseExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (response != null)
            {
                response(false, "Cancel", "");
            }

            if (popupParent != null)
                popupParent.IsOpen = false;
        }




        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
        }



    }
}
