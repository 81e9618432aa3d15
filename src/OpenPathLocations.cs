/*
 * Thirteen destinations for opening a path; None is zero and thus the default, so an unset value
 * names no destination.
 */
namespace Melratra
{
    public enum OpenPathLocations
    {
        None,
        ActivePane,
        InactivePane,
        Pane1,
        Pane2,
        ActivePaneNewTab,
        ActivePaneNewTabAndSwitch,
        InactivePaneNewTab,
        Pane1NewTab,
        Pane2NewTab,
        BottomPane,
        BottomPaneNewTab,
        NewWindowActivePaneNewTab
    }
}
