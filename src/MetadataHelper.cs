/*
 * Reads one numeric metadata value for a file from shell column text and returns it as a long: a
 * pixel count for resolution, milliseconds for duration, or ticks for date taken. The requested
 * property and the file's general type together pick the branch, and each branch opens a Jam shell
 * browser on the path, reads one or two columns and parses the text. Any pairing of property and
 * type with no branch, and any text that fails to parse, falls through to 0. The date branch
 * relies on GeneralLongTimePattern, which is built from the current culture on first use and then
 * cached.
 */
using System;
using System.Globalization;

namespace Melratra
{
    internal static class MetadataHelper
    {
        public static long GetMetadataLong(string fullpath, GeneralFileTypes type, MetadataProps prop)
        {
            switch (prop)
            {
                // Photos and images read a single text column shaped like "W x H". Videos read
                // width and height from two separate columns of another property set.
                case MetadataProps.Resolution:

                    if (type == GeneralFileTypes.Photo || type == GeneralFileTypes.Image)
                    {
                        using (Jam.Shell.ShellBrowser def = new Jam.Shell.ShellBrowser(fullpath))
                        {

                            Guid idres = new Guid("6444048F-4C8B-11D1-8B70-080036B11A03");
                            string res = def.GetColumnText(new Jam.Shell.SHCOLUMNID(idres, 13));

                            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(RegexDimensionPattern);
                            System.Text.RegularExpressions.Match m = re.Match(res);
                            long w;
                            long h;
                            // Groups.Count is 3 because group 0 is the whole match and groups 1
                            // and 2 are the captures. For example, "1920 x 1080" gives 1920 * 1080
                            // = 2073600. Text without the spaces around the x does not match, so
                            // the method returns 0.
                            if (m.Success && m.Groups.Count == 3 && long.TryParse(m.Groups[1].Value, out w) && long.TryParse(m.Groups[2].Value, out h))
                            {
                                return w * h;
                            }
                        }
                    }
                    else if (type == GeneralFileTypes.Video)
                    {

                        using (Jam.Shell.ShellBrowser def = new Jam.Shell.ShellBrowser(fullpath))
                        {

                            Guid idres = new Guid("64440491-4C8B-11D1-8B70-080036B11A03");
                            string resw = def.GetColumnText(new Jam.Shell.SHCOLUMNID(idres, 3));
                            string resh = def.GetColumnText(new Jam.Shell.SHCOLUMNID(idres, 4));

                            long w;
                            long h;
                            // Both texts must parse as plain integers. An empty column, or text
                            // with a unit suffix, makes TryParse fail and the branch ends with 0.
                            if (long.TryParse(resw, out w) && long.TryParse(resh, out h))
                            {
                                return w * h;
                            }
                        }
                    }
                    break;

                case MetadataProps.Duration:

                    // Audio and Song use the predefined audio length column, while Video and Movie
                    // read a column from a different property set. Both are parsed the same way.
                    if (type == GeneralFileTypes.Audio || type == GeneralFileTypes.Song)
                    {
                        using (Jam.Shell.ShellBrowser def = new Jam.Shell.ShellBrowser(fullpath))
                        {
                            string length = def.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnAudioLength);
                            TimeSpan ts;
                            if (TimeSpan.TryParse(length, out ts))
                            {
                                // TryParse accepts text such as "00:03:25", which gives 205000.
                                // Any fractional millisecond is truncated by the cast to long.
                                return (long)ts.TotalMilliseconds;
                            }
                        }
                    }
                    else if (type == GeneralFileTypes.Video || type == GeneralFileTypes.Movie)
                    {
                        using (Jam.Shell.ShellBrowser def = new Jam.Shell.ShellBrowser(fullpath))
                        {
                            Guid idres = new Guid("64440490-4C8B-11D1-8B70-080036B11A03");
                            string length = def.GetColumnText(new Jam.Shell.SHCOLUMNID(idres, 3));
                            TimeSpan ts;
                            if (TimeSpan.TryParse(length, out ts))
                            {
                                return (long)ts.TotalMilliseconds;
                            }
                        }
                    }
                    break;

                case MetadataProps.DateTaken:
                    if (type == GeneralFileTypes.Photo)
                    {
                        using (Jam.Shell.ShellBrowser def = new Jam.Shell.ShellBrowser(fullpath))
                        {

                            Guid idres = new Guid("14B81DA1-0135-4D31-96D9-6CBFC9671A99");
                            string datestring = def.GetColumnText(new Jam.Shell.SHCOLUMNID(idres, 36867));
                            // The column text goes through
                            // cHelper.StripUnicodeCharactersFromString before either parse
                            // attempt.
                            datestring = cHelper.StripUnicodeCharactersFromString(datestring);

                            DateTime date;
                            CultureInfo enUS = CultureInfo.InvariantCulture;
                            DateTimeStyles styles = DateTimeStyles.None;
                            // Two attempts are made. The first is an exact parse against the
                            // cached short-date plus short-time pattern, using invariant
                            // formatting. The second is a general TryParse with the current
                            // culture. The first success returns Ticks.
                            if (DateTime.TryParseExact(datestring, GeneralLongTimePattern, enUS, styles, out date))
                            {
                                return date.Ticks;
                            }

                            if (DateTime.TryParse(datestring, out date))
                            {
                                return date.Ticks;
                            }
                        }
                    }
                    break;
            }

            // 0 stands for every unsupported pairing and every failed read, so a caller cannot
            // tell a missing value from a real zero.
            return 0;
        }
        /// <summary>
        /// A null value means the pattern has not been built yet. The getter fills it once and
        /// keeps it for the rest of the process.
        /// </summary>
        static string generalLongTimePattern;
        /// <summary>
        /// Matches two digit runs separated by exactly " x ", captured as groups 1 and 2.
        /// </summary>
        static string RegexDimensionPattern = @"(\d+) x (\d+)";
        internal static string GeneralLongTimePattern
        {
            get
            {
                // CurrentCulture belongs to the calling thread, so the first caller's culture
                // fixes the pattern for every later caller. Later culture changes are not picked
                // up.
                if (generalLongTimePattern == null)
                {
                    System.Globalization.DateTimeFormatInfo std = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
                    generalLongTimePattern = std.ShortDatePattern + " " + std.ShortTimePattern;
                }
                return generalLongTimePattern;
            }
        }
    }
}
