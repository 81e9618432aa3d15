namespace Melratra
{
    /// <summary>
    /// What the file list does after an editing popup (rename, new file, new folder...) closes.
    /// </summary>
    public enum PopupActions
    {
        Nothing,
        FocusCaller,
        FocusCommanderInOtherBrowserPane,
        OpenItem,
        Redraw,
        RefreshPane,
        RenameNext,
        RenamePrevious,
        SelectItem
    }
}
