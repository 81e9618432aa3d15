/*
 * Four resize modes; FitWithin is zero, so it is the default.
 */
namespace Melratra
{
    public enum ResizeModes
    {
        FitWithin,
        FixedWidth,
        FixedHeight,
        MinimumSize
    }
}
