using System;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using Xunit;

namespace Melratra.Tests
{
    public class ExtensionsTests
    {
        /// <summary>
        /// File dates come as FILETIME halves; a low half with its top bit set must not be taken
        /// as negative.
        /// </summary>
        [Fact]
        public void AFileTimeWithAHighLowWordGivesItsDate()
        {
            var time = new FILETIME { dwHighDateTime = 0x01D5F2A3, dwLowDateTime = unchecked((int)0x9C3B8000) };

            Assert.Equal(DateTime.FromFileTimeUtc(0x01D5F2A39C3B8000L), time.ToDateTime());
        }

        /// <summary>
        /// The rename suggestions collapse repeated separators and trim the ending.
        /// </summary>
        [Fact]
        public void RepeatedSeparatorsCollapseAndTheEndingIsTrimmed()
        {
            Assert.Equal("report-final_v2. draft", "report--final__v2..  draft_".RemoveDuplicateChars());
        }

        [Fact]
        public void SkipLastLeavesOutTheLastItems()
        {
            Assert.Equal(new[] { 1, 2 }, new[] { 1, 2, 3, 4 }.SkipLast(2));
            Assert.Empty(new[] { 1, 2 }.SkipLast(2));
        }
    }
}
