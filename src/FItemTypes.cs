/*
 * Four item kinds; FSI is zero, so it is the default.
 */
namespace Melratra
{
    public enum FItemTypes
    {
        FSI,
        PathData,
        Recycled,
        Mod
    }
}
