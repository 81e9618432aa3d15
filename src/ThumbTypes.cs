/*
 * Thumbnail kinds; ThumbOrIcon is zero, so it is the default choice.
 */
namespace Melratra
{
    public enum ThumbTypes
    {
        ThumbOrIcon,
        ThumbOnly,
        IconOnly,
        BiggerSizeOnly,
        ExistingThumbnailOnly
    }
}
