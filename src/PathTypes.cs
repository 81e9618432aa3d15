/*
 * Path list kinds; Undefined is zero, so it is the default.
 */
namespace Melratra
{
    public enum PathTypes
    {
        Undefined,
        Favorites,
        Tabs,
        Drives,
        PathEditList,
        History,
        Droplist,
        RecentDestinations,
        Composite
    }
}
