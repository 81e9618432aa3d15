/*
 * Two trimming choices; End is zero, so it is the default.
 */
namespace Melratra
{
    public enum FileNameTrimming
    {
        End,
        Middle
    }
}
