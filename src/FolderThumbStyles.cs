/*
 * Folder thumbnail layouts; Single is zero, so it is the default.
 */
namespace Melratra
{
    public enum FolderThumbStyles
    {
        Single,
        TwoVertical,
        TwoHorizontal,
        FourFill
    }
}
