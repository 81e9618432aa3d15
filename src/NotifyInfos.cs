namespace Melratra
{
    /// <summary>
    /// One shell change notification: the event and the paths of its items (Item2 only for
    /// renames; null for an item that has no path).
    /// </summary>
    public struct NotifyInfos
    {
        public NotifyInfos(ShellNotifications.SHCNE notification)
        {
            Notification = notification;
            Item1 = null;
            Item2 = null;
        }

        public ShellNotifications.SHCNE Notification { get; set; }

        public string Item1 { get; set; }

        public string Item2 { get; set; }
    }
}
