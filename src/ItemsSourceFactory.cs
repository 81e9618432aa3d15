/*
 * Exposes one static factory method that returns a RangeObservableCollection of objects.
 */
namespace Melratra
{
    internal class ItemsSourceFactory
    {
        public static RangeObservableCollection<object> CreateItems()
        {
            return null;
        }
    }
}
