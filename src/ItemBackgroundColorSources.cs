/*
 * Background color source; None is zero, so the default is None.
 */
namespace Melratra
{
    public enum ItemBackgroundColorSources
    {
        None,
        Tag
    }
}
