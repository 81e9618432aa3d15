/*
 * Shortcut targets; File is zero, so it is the default.
 */
namespace Melratra
{
    public enum ShortcutTargets
    {
        File,
        Panel
    }
}
