namespace Melratra
{
    /// <summary>
    /// How a file list shows its items.
    /// </summary>
    public enum ViewModeType
    {
        Content
    }
}
