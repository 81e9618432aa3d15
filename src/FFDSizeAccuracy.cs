/*
 * Size accuracy levels; Accurate is zero, so it is the default value.
 */
namespace Melratra
{
    public enum FFDSizeAccuracy
    {
        Accurate,
        Estimate,
        Over
    }
}
