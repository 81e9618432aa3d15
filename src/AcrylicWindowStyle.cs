/*
 * Internal window style choice; Normal is zero, so it is the default.
 */
namespace Melratra
{
    internal enum AcrylicWindowStyle
    {
        Normal,
        NoIcon,
        None
    }
}
