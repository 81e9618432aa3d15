/*
 * Three view kinds; List is zero, so it is the default.
 */
namespace Melratra
{
    public enum FileViewTypes
    {
        List,
        Grid,
        Rich
    }
}
