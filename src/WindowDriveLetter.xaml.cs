/*
 * Offers the user every drive letter not currently in use as a button and returns the chosen one.
 * The constructor builds the buttons. One click handler on their container stores the letter in
 * SelectedLetter and closes the dialog with a true result, while Cancel or the window losing
 * keyboard focus closes it with false. Callers should read SelectedLetter only after a true
 * result.
 */
using Melratra.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;

namespace Melratra
{
    public partial class WindowDriveLetter : Window
    {
        public string SelectedLetter { get; set; }
        public WindowDriveLetter(string warningMsg = null)
        {
            InitializeComponent();

            // make a list of all available drive letters
            var driveLetters = new List<char> { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };
            // remove used drives
            var drives = DriveInfo.GetDrives();
            Console.WriteLine("Available drive letters:");
            // remove all drives that aren't available
            foreach (var drive in drives)
            {
                // A drive name such as "C:\" yields 'C'. Removing a letter that is already gone
                // does nothing, so repeated letters cause no harm.
                driveLetters.Remove(drive.Name[0]);
            }
            // create buttons for each letter
            foreach (var letter in driveLetters)
            {
                var btn = new Button();
                btn.Margin = new Thickness(0, 0, 1, 0);
                btn.Content = letter;
                // Because the button cannot take focus, clicking a letter does not move keyboard
                // focus onto it.
                btn.Focusable = false;
                DriveButtonsHolder.Children.Add(btn);
            }
            if (!string.IsNullOrEmpty(warningMsg))
            {
                WarningTxt.Text = warningMsg;
                WarningTxt.Visibility = Visibility.Visible;
            }
        }
        private void DriveButtonsHolder_Click(object sender, RoutedEventArgs e)
        {
            // Clicks from the generated buttons bubble up to this single handler, and
            // OriginalSource is the button that was clicked. Any other source is ignored.
            Button btn = e.OriginalSource as Button;
            if (btn != null)
            {
                SelectedLetter = btn.Content.ToString();
                this.DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Window_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = true;
            this.Focus();
            // Only a dialog with no result yet is closed as cancelled, so a letter already chosen
            // is not replaced by false.
            if (!this.DialogResult.HasValue)
            {
                this.DialogResult = false;
            }
        }
    }
}
