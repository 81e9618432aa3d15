/*
 * Folder size progress states; Unset is zero, the default for new values.
 */
namespace Melratra
{
    public enum FolderSizeState
    {
        Unset,
        Calculating,
        Skipped,
        NoValue,
        Set,
        Requested
    }
}
