using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// Back and forward through a pane's history. PathStore reads Settings, which Mono cannot load,
    /// so the list is filled as PathStore leaves it: newest first.
    /// </summary>
    public class PathHistoryTests
    {
        [Fact]
        public void BackAndForwardStopAtTheEndsOfTheHistory()
        {
            var history = new cPathHistory();
            history.PathList.AddRange(new[] { @"C:\c", @"C:\b", @"C:\a" });

            Assert.Equal(@"C:\b", history.PathGetPrevious());
            Assert.Equal(@"C:\a", history.PathGetPrevious());
            Assert.Equal(@"C:\a", history.PathGetPrevious());
            Assert.Equal(@"C:\b", history.PathGetNext());
            Assert.Equal(@"C:\c", history.PathGetNext());
            Assert.Equal(@"C:\c", history.PathGetNext());
        }
    }
}
