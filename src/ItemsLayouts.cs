/*
 * Four item layouts; List is zero, so it is the default.
 */
namespace Melratra
{
    public enum ItemsLayouts
    {
        List,
        Grid,
        WrapPanel,
        DynamicList
    }
}
