/*
 * Two-button dialog. The close handler makes ShowDialog return true and the keep-running handler
 * makes it return false, so the caller branches on that result.
 */
using System.Windows;

namespace Melratra.Windows
{
    public partial class FilesOperationsInProgressWindow
    {
        public FilesOperationsInProgressWindow()
        {
            InitializeComponent();
        }

        private void Close_click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void KeepRunning_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
