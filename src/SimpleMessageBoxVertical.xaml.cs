/*
 * Shows a modal message window like the OK/YesNo box, but the caller supplies the buttons or other
 * controls stacked in ButtonsSP. The constructor sets the title, the message and a copy command,
 * and SetElements must add at least one element before the content renders, because the first
 * child then gets focus. Escape closes with false and Return with true, unless a child has already
 * handled the key.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for SimpleMessageBoxVertical.xaml
    /// </summary>
    public partial class SimpleMessageBoxVertical : Window
    {
        public string messageShown = "";

        public SimpleMessageBoxVertical(string _message, string title = null)
        {
            InitializeComponent();
            // With no title, the title is the first 30 characters of the cleaned text, plus "..."
            // when the text is longer.
            if (string.IsNullOrEmpty(title))
            {
                var text = RichTextBlock.GetCleanDialogText(_message);
                Title = text.Substring(0, Math.Min(30, text.Length));
                if (text.Length > 30) Title += "...";
            }
            else
            {
                Title = title;
            }
            RichTextBlock.UpdateText(MessageTB, _message);
            messageShown = _message;
            CopyCommand = new RelayCommand((param) =>
            {
                ClipboardHelper.SetTextSafeReportLock(RichTextBlock.GetCleanDialogText(_message));
            });
            // Assigned after CopyCommand so the binding sees the command, which sends no change
            // notice.
            DataContext = this;
        }

        public void SetElements(List<FrameworkElement> elements)
        {
            foreach(var element in elements)
            {
                // Elements are added in list order, so the first one gets focus later.
                ButtonsSP.Children.Add(element);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Escape)
                {
                    DialogResult = false;
                    return;
                }
                else if (e.Key == Key.Return)
                {
                    DialogResult = true;
                }
            }
        }
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // With an empty ButtonsSP this index throws.
            ButtonsSP.Children[0].Focus();

        }

        public ICommand CopyCommand { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Centers on the owner only if one is set.
            if (Owner != null) WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
