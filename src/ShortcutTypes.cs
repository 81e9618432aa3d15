namespace Melratra
{
    /// <summary>
    /// What NewShortcutUC.CreateShortcutOrSoftHardLink creates: a .lnk shortcut, a hard link or a
    /// symbolic link.
    /// </summary>
    public enum ShortcutTypes
    {
        Shortcut,
        HardLink,
        SoftLink
    }
}
