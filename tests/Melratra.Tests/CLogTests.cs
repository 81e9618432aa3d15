using System;
using System.Linq;
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// The crash report lists the last 50 window messages, oldest first, a message repeated at
    /// once counted once. The ids used have no name, so each line reads "No Message for id".
    /// </summary>
    public class CLogTests
    {
        [Fact]
        public void TheReportListsTheLast50MessagesOldestFirst()
        {
            const int firstId = 0x7FFF0000;
            for (int i = 0; i < 53; i++)
            {
                cLog.MsgRingbuffer.Add(firstId + i);
            }
            cLog.MsgRingbuffer.Add(firstId + 52);

            string[] lines = cLog.GetTranslatedMsgRingBuffer().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(Enumerable.Range(3, 50).Select(i => "No Message for " + (uint)(firstId + i)), lines);
        }
    }
}
