// Stands in for Hardcodet.NotifyIcon.Wpf (namespace Hardcodet.Wpf.TaskbarNotification). The served
// H.NotifyIcon.Wpf maps the library's XML namespace (http://www.hardcodet.net/taskbar) to its own
// TaskbarIcon, which does the work; this adds the balloon calls and BalloonIcon under the names
// the program uses.
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        Info
    }

    public static class TaskbarIconBalloons
    {
        /// <summary>Shows the system's balloon (notification) at the tray icon.</summary>
        public static void ShowBalloonTip(this H.NotifyIcon.TaskbarIcon icon, string title, string message, BalloonIcon symbol)
        {
            icon.ShowNotification(title, message, symbol == BalloonIcon.Info ? NotificationIcon.Info : NotificationIcon.None);
        }

        /// <summary>Takes down the system's balloon, shown or waiting.</summary>
        public static void HideBalloonTip(this H.NotifyIcon.TaskbarIcon icon)
        {
            icon.ClearNotifications();
        }
    }
}
