/*
 * Shows a modal message window whose text goes through RichTextBlock and whose buttons are either
 * OK or Yes/No. The constructor builds the title, the message, the visible button row and a copy
 * command, then makes the window its own binding source. Key handling closes the dialog through
 * DialogResult: Escape gives false, Return gives true, and with Yes/No the first letter of each
 * localized button caption picks that answer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for SimpleMessageBox.xaml
    /// </summary>
    public partial class SimpleMessageBox : Window
    {
        public string messageShown = "";

        /// <summary>
        /// Kept for the key handler and for focusing Yes once the content has rendered.
        /// </summary>
        private MessageBoxButton buttons;

        public SimpleMessageBox(string _message, MessageBoxButton messageBoxButton = MessageBoxButton.OK, string title = null)
        {
            buttons = messageBoxButton;
            InitializeComponent();
            // Without a title, the cleaned message text is used. For example, a 45-character text
            // becomes its first 30 characters plus "...".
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
            if(messageBoxButton == MessageBoxButton.YesNo)
            {
                ButtonsYesNo.Visibility = Visibility.Visible;
                // Prefixing "_" makes each caption's first letter its access key, but only when
                // both resource captions start with different letters.
                if(buttons == MessageBoxButton.YesNo && Properties.Resources.Button_Yes[0] != Properties.Resources.Button_No[0] && char.IsLetter(Properties.Resources.Button_Yes[0]) && char.IsLetter(Properties.Resources.Button_No[0]))
                {
                    var bcontent = BtnYes.Content.ToString();
                    BtnYes.Content = "_" + bcontent;
                    bcontent = BtnNo.Content.ToString();
                    BtnNo.Content = "_" + bcontent;
                }
            }
            else
            {
                ButtonsOK.Visibility = Visibility.Visible;
            }
            messageShown = _message;
            // Copies the cleaned text, not the raw message passed to the constructor.
            CopyCommand = new RelayCommand((param) =>
            {
                ClipboardHelper.SetTextSafeReportLock(RichTextBlock.GetCleanDialogText(_message));
            });
            // Set last: CopyCommand raises no change notice, so bindings must see it already
            // assigned.
            DataContext = this;
        }

        private void ButtonYesClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ButtonNoClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // With any modifier held, such as Shift+Y, no key here is handled.
            if (!e.Handled && Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Escape)
                {
                    // There is no return here, but Escape fails both following tests, so nothing
                    // else runs.
                    DialogResult = false;
                }
                // For Key.A to Key.Z, the key name is the single upper-case letter, which is
                // compared with each caption's first character.
                if (buttons == MessageBoxButton.YesNo && Properties.Resources.Button_Yes[0] != Properties.Resources.Button_No[0] && e.Key >= Key.A && e.Key <= Key.Z)
                {
                    if (char.ToUpperInvariant(Properties.Resources.Button_Yes[0]) == char.ToUpperInvariant(e.Key.ToString()[0]))
                    {
                        DialogResult = true;
                        return;
                    }else if (char.ToUpperInvariant(Properties.Resources.Button_No[0]) == char.ToUpperInvariant(e.Key.ToString()[0]))
                    {
                        DialogResult = false;
                        return;
                    }
                }else if(e.Key == Key.Return)
                {
                    DialogResult = true;
                }
            }
        }
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // Focusing Yes makes it the control that first gets key input in Yes/No mode.
            if(buttons == MessageBoxButton.YesNo) BtnYes.Focus();
        }

        public ICommand CopyCommand { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Centering applies only when an owner was set before the window is shown.
            if (Owner != null) WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
