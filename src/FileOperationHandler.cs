/*
 * Handler choices for file operations; Default is zero, so it is the unset value.
 */
namespace Melratra
{
    public enum FileOperationHandler
    {
        Default,
        TeraCopy,
        Taskmaster
    }
}
