/*
 * Checks DateTimeHelpers.IsThisOrLastWeek at its edges, worked out from today.
 */
using System;
using Melratra.Helpers;
using Xunit;

namespace Melratra.Tests
{
    public class DateTimeHelpersTests
    {
        [Fact]
        public void IsThisOrLastWeek_CountsTheDaysOfThisWeekOnTopOfTheLastSeven()
        {
            DateTime today = DateTime.Today;
            // Days since Monday: Sunday gives (0 + 6) % 7 = 6 and Monday 0, so 7 + sinceMonday
            // days back is last week's Monday.
            int sinceMonday = ((int)today.DayOfWeek + 6) % 7;

            Assert.True(DateTimeHelpers.IsThisOrLastWeek(today));
            Assert.True(DateTimeHelpers.IsThisOrLastWeek(today.AddDays(-7)));
            Assert.True(DateTimeHelpers.IsThisOrLastWeek(today.AddDays(-(7 + sinceMonday))));
            Assert.False(DateTimeHelpers.IsThisOrLastWeek(today.AddDays(-(8 + sinceMonday))));
            Assert.False(DateTimeHelpers.IsThisOrLastWeek(today.AddDays(1)));
        }
    }
}
