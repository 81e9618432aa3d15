/*
 * One modifier key each; Control is zero, so it is the default.
 */
namespace Melratra
{
    public enum ModifierKeysSingle
    {
        Control,
        Shift,
        Alt
    }
}
