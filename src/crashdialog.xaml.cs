/*
 * Shows a crash dialog with a prompt asking the user for their last steps, how many days have
 * passed since the last update, and a trimmed error message. AddReport and AddException store text
 * with the dialog, and the exception text is tagged with the number of the chosen prompt.
 */
using System;
using System.ComponentModel;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TaskmasterLib;


namespace Melratra {
    /// <summary>
    /// Interaction logic for CrashDialog.xaml
    /// </summary>
    public partial class CrashDialog : Window {
        private int questionNr;
        private string report = "";
        private string exception = "";

        public CrashDialog(string s) {
            InitializeComponent();
            Random rnd = new Random();
            questionNr = rnd.Next(1, 2);
            switch (questionNr) {
                case 1:
                    QuestionAB.Text = "A window error occured. Please write your last steps to help me fix this crash in the next few days.";
                    break;
                case 2:
                    QuestionAB.Text = "Window rendering crash. Please assist with fixing the issue by writing your last action/click so it could be fixed in the next update (3-4 days)";
                    break;
                case 3:
                    QuestionAB.Text = "Something was not anticipated and resulted in a crash. Please share how it happened.";
                    break;
                case 4:
                    QuestionAB.Text = "How can I reproduce this error?";
                    break;
                default:
                    break;
            }
            // Days since lastupdate are rounded, so 9.6 days shows as 10 and turns the text red;
            // anything that rounds to 9 or less keeps the normal wording.
            double x = Math.Round((DateTime.Now - MainSettings.Instance.lastupdate).TotalDays);
            if (x > 9) {
                DaysSinceUpdate.Foreground = System.Windows.Media.Brushes.Red;
                DaysSinceUpdate.Text = string.Format("This is an old version ({0} days old). Please update.", x);
            } else {
                DaysSinceUpdate.Text = string.Format("This version is {0} days old. Check for an update, or help fix the issue by providing the steps.", x);
            }

            errorMessage.Text = cHelper.GetTrimmedErrorMessage(s);
            ResponseTextBox.Focus();
        }
        /// <summary>
        /// Reads and writes the response box directly, so it always reflects what the user typed.
        /// </summary>
        public String ResponseText {
            get { return ResponseTextBox.Text; }
            set { ResponseTextBox.Text = value; }
        }

        public void AddReport(string s) {
            report = s;
        }
        public void AddException(string s) {
            exception = s;
            // The prompt number is appended so that a stored exception records which question the
            // user saw.
            exception += Environment.NewLine + "Question: " + questionNr.ToString();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e) {
            // Closes without setting DialogResult; the typed text stays readable through
            // ResponseText.
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
        }
    }
}
