/*
 * Size display formats; Var is zero, so it is the default.
 */
namespace Melratra
{
    public enum FileSizeFormats
    {
        Var,
        MB,
        B,
        NumberOnly
    }
}
