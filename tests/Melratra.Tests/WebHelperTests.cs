using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// A pasted URL gives the name of the file it points at.
    /// </summary>
    public class WebHelperTests
    {
        [Fact]
        public void APastedUrlGivesTheFileNameItEndsIn()
        {
            Assert.Equal("my report.pdf", WebHelper.GetNameFromURL("\"https://example.com/files/my%20report.pdf?x=1\"\r\nsecond line"));
            Assert.Equal("", WebHelper.GetNameFromURL("https://example.com/"));
        }
    }
}
