/*
 * Casing choice; Unchanged is zero, so an unset field holds Unchanged.
 */
namespace Melratra
{
    public enum Casings
    {
        Unchanged,
        Uppercase,
        Lowercase
    }
}
