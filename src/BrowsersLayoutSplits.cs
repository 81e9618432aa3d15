/*
 * Three layout split choices; Horizontal is zero, so it is the default value.
 */
namespace Melratra
{
    public enum BrowsersLayoutSplits
    {
        Horizontal,
        Vertical,
        Classic
    }
}
