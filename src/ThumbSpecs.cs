/*
 * Thumbnail specs; Unset is zero, so a new value means Unset.
 */
namespace Melratra
{
    public enum ThumbSpecs
    {
        Unset,
        Thumb96,
        Thumb256,
        Thumb256NoDir
    }
}
