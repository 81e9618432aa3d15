/*
 * Existence and kind; NotExist is zero, so an unset value means NotExist.
 */
namespace Melratra
{
    public enum FilesystemItemType
    {
        NotExist,
        File,
        Folder
    }
}
