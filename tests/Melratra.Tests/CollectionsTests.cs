/*
 * Drives the two observable collections as a pane fills them and checks what reaches
 * CollectionChanged and FindItem. The range calls are judged by the actions they raise, the
 * searchable list by lookups after each kind of change.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// The observable lists behind the panes: a whole folder listing reaches the view as one
    /// Reset, and the drives list finds an entry by its key.
    /// </summary>
    public class CollectionsTests
    {
        /// <summary>
        /// The smallest IIndexableItem, with a settable key so that a key change on an item already
        /// in the list can be tried.
        /// </summary>
        private class Keyed : IIndexableItem
        {
            public string IndexableKey { get; set; }
        }

        [Fact]
        public void ARangeArrivesAsOneReset()
        {
            var list = new RangeObservableCollection<string> { "old" };
            var events = new List<NotifyCollectionChangedAction>();
            list.CollectionChanged += (s, e) => events.Add(e.Action);

            list.AddRange(new[] { "a", "b" });
            list.ClearAndAddRange(new[] { "c", "d", "e" });

            // Even AddRange onto a list that already holds an item raises Reset rather than Add,
            // and ClearAndAddRange raises just one Reset for the clear and the fill together.
            Assert.Equal(new List<NotifyCollectionChangedAction> { NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Reset }, events);
            Assert.Equal(new[] { "c", "d", "e" }, list);
        }

        [Fact]
        public void FindItemFollowsRemovalsAndKeyChanges()
        {
            var list = new SearchableObservableCollection<Keyed>();
            var c = new Keyed { IndexableKey = @"C:\" };
            var d = new Keyed { IndexableKey = @"D:\" };
            list.Add(c);
            list.Add(d);
            Assert.Same(d, list.FindItem(@"D:\"));

            list.Remove(d);
            Assert.Null(list.FindItem(@"D:\"));

            var d2 = new Keyed { IndexableKey = @"D:\" };
            list.Add(d2);
            Assert.Same(d2, list.FindItem(@"D:\"));

            c.IndexableKey = @"E:\";
            Assert.Null(list.FindItem(@"C:\"));

            // After Clear, D:\ leads to the newly added item, so the lookup keeps nothing from
            // before the clear.
            list.Clear();
            var d3 = new Keyed { IndexableKey = @"D:\" };
            list.Add(d3);
            Assert.Same(d3, list.FindItem(@"D:\"));
        }
    }
}
