/*
 * File or folder kind; File, not Unknown, is the zero default.
 */
namespace Melratra
{
    public enum FSITypes
    {
        File,
        Folder,
        Unknown
    }
}
