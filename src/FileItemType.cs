/*
 * Item kinds; UNKNOWN is zero, so an unset value reads UNKNOWN.
 */
namespace Melratra
{
    public enum FileItemType
    {
        UNKNOWN,
        FILE,
        FOLDER_IN_FF,
        FOLDER_ACTIVE,
        FOLDER_PATH,
        FOLDER_FLB,
        Drive,
        MIXED
    }
}
