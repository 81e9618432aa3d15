/*
 * Values are degrees: casting gives 90 for RLeft and 270 for RRight.
 */
namespace Melratra
{
    public enum RotateModes
    {
        R0 = 0,
        RLeft = 90,
        RRight = 270,
        R180 = 180,
    }
}
