using System.Windows;
using System.Windows.Controls;
using H.NotifyIcon;

namespace Melratra
{
    /// <summary>
    /// A message shown as a custom balloon at the tray icon. OK closes the balloon; otherwise the
    /// tray icon closes it when its time is up.
    /// </summary>
    public partial class BalloonTipUC : UserControl
    {
        private readonly TaskbarIcon _taskbarIcon;

        public BalloonTipUC(string message, TaskbarIcon taskbarIcon)
        {
            InitializeComponent();
            _taskbarIcon = taskbarIcon;
            MessageTextBlock.Text = message;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            _taskbarIcon?.CloseBalloon();
        }
    }
}
