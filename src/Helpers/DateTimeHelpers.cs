namespace Melratra.Helpers
{
    using Alphaleonis.Win32.Filesystem;
    using System;

    internal static class DateTimeHelpers
    {
        /// <summary>
        /// Checks if a date falls into the current or last week Monday - Sunday
        /// </summary>
        /// <param name="date">the date to be checked</param>
        internal static bool IsThisOrLastWeek(DateTime date)
        {
            //What day is it today?
            DateTime today = DateTime.Today;
            // Calculate the number of days since the date in question. This uses DateTime.Date to not take into account differences due to different times of day.
            // Will be a negative number if the date is in the future
            double DaysOld = (today - date.Date).TotalDays;
            if (DaysOld < 0)
            {
                //Not today or last week
                return false;
            }
            if (DaysOld <= 7)
            {
                //In our case, it doesn't matter if the difference is more or less than a week, we always count it as last week
                return true;
            }
            if (DaysOld >= 14)
            {
                //More than last week, right?
                return false;
            }
            // d counts the days since Monday, so Monday is 0 and Sunday 6. Example: on a Wednesday
            // d is 2, so dates up to 9 days old count, reaching back to last week's Monday.
            int d = (int)(today.DayOfWeek) - 1; //Monday 0 ... Sunday: 6
            if (d == -1)
            {
                // DayOfWeek.Sunday is 0, so Sunday becomes the last day of the week and not the
                // day before Monday.
                d = 6;
            }
            if (DaysOld <= 7 + d)
            {
                return true; //count the days the current week has passed
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the file dates for a given file. Won't set invalid dates (year 1600 or earlier)
        /// </summary>
        /// <param name="created">Date created</param>
        /// <param name="write">Date modified</param>
        /// <param name="accessed">Last accessed date</param>
        internal static void SetDates(FileInfo fi, DateTime created, DateTime write, DateTime accessed)
        {
            // Years up to 1600 are skipped because Windows file times start in 1601; a default
            // DateTime (year 1) leaves that date untouched.
            if (created.Year > 1600)
            {
                fi.CreationTime = created;
            }
            if (write.Year > 1600)
            {
                fi.LastWriteTime = write;
            }
            if (accessed.Year > 1600)
            {
                fi.LastAccessTime = accessed;
            }
        }

        /// <summary>
        /// Same as the FileInfo overload, for callers that only have a path.
        /// </summary>
        internal static void SetDates(string path, DateTime created, DateTime write, DateTime accessed)
        {
            FileInfo fi = new FileInfo(path);
            DateTimeHelpers.SetDates(fi, created, write, accessed);
        }
    }
}
