/*
 * A prompt that shows a message and prefilled text. It preselects the part of the text before the
 * first '.' and closes with DialogResult true on OK or Return. It closes with false on Cancel, or
 * when it loses keyboard focus before a result was set. Callers read ResponseText.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
    public partial class WindowTextInput : Window
    {
        public WindowTextInput(string Message, string Text)
        {
            InitializeComponent();

            ResponseTextBox.Text = Text;
            MessageTextBlock.Text = Message;

            // Select only the name part of the text / path
            var sepIndex = ResponseTextBox.Text.IndexOf('.');
            // For "report.final.txt", '.' is at index 6, so "report" is selected. With "notes"
            // there is no dot and all the text is selected. A leading dot gives index 0, which
            // makes an empty selection.
            if (sepIndex != -1)
            {
                ResponseTextBox.Select(0, sepIndex);
            }
            else ResponseTextBox.SelectAll();
           
            ResponseTextBox.Focus();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            e.Handled = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        public string ResponseText
        {
            get { return ResponseTextBox.Text; }
            set { ResponseTextBox.Text = value; }
        }

        private void OKBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = true;
            e.Handled = true;
        }

        private void ResponseTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Return in the box accepts the dialog, just as the OK button does.
            if (e.Key == Key.Return)
            { this.DialogResult = true; }
        }

        private void Window_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = true;
            this.Focus();
            // Checking HasValue first keeps a true result that OK or Return already set from being
            // overwritten by false.
            if (!this.DialogResult.HasValue)
            {
                this.DialogResult = false;
            }
        }
    }
}
