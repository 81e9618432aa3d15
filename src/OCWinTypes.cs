namespace Melratra
{
    /// <summary>
    /// Dual is first, so it is the default window type.
    /// </summary>
    public enum OCWinTypes
    {
        Dual,
        Single,
        QuickWin
    }
}
