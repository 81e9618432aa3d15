/*
 * Actions after binding; None is zero, so by default nothing is requested.
 */
namespace Melratra
{
    public enum PostBindActions
    {
        None,
        FocusLast,
        FocusFirst,
        FocusFirstInVertical,
        ClearSelection,
        AddToSelection,
        Refresh,
        SelectFirst
    }
}
