namespace Melratra
{
    /// <summary>
    /// Dual is first, so it is the default window type. Multipanel and Browser are other names
    /// for Dual, the multi-pane browser window: OCWindow never sets its type, so it keeps this
    /// zero value, and a saved Dual window is recreated as an OCWindow.
    /// </summary>
    public enum OCWinTypes
    {
        Dual,
        Single,
        QuickWin,
        Multipanel = Dual,
        Browser = Dual
    }
}
