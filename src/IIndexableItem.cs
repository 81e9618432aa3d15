/*
 * Implementers expose IndexableKey, a string that callers can both read and write.
 */
namespace Melratra
{
    public interface IIndexableItem
    {
        string IndexableKey { get; set; }
    }
}
