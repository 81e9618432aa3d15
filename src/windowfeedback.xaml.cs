/*
 * Feedback dialog sized to the height of its content. On OK it appends the configured e-mail to
 * non-empty text and closes with a positive result.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melratra {
    /// <summary>
    /// Interaction logic for WindowFeedback.xaml
    /// </summary>
    public partial class WindowFeedback : Window {
        public WindowFeedback() {
            InitializeComponent();
            this.SizeToContent = System.Windows.SizeToContent.Height;
            FeedbackTextBox.Focus();
        }
        public String ResponseText {
            get { return FeedbackTextBox.Text; }
            set { FeedbackTextBox.Text = value; }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e) {
            // An empty response is left empty rather than holding only the e-mail address.
            if (ResponseText != string.Empty) {
                ResponseText = ResponseText + "\n" + Melratra.Properties.Settings.Default.EMail;
            }
            this.DialogResult = true;
        }
    }
}
