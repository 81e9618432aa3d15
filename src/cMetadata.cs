/*
 * Reads media metadata from shell column texts and reformats it for display. Each GetMeta opens a
 * ShellBrowser on the path and copies column texts into a plain metadata object. It returns null
 * if any shell call throws, and otherwise reformats fields. Lengths under one hour drop the hours
 * part. For video, the frame rate keeps its first token, the numeric FourCC becomes four
 * characters and large bitrates are shown in mbps. isMetadataSupported checks a file type against
 * the list of video formats.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melratra
{
    public class cMetadataMP3
    {
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Song { get; set; }
        public string Year { get; set; }
        public string Length { get; set; }
        public string Bitrate { get; set; }
    
        public string Number { get; set; }
    }

    internal static class UtilMetadataMP3
    {

        public static cMetadataMP3 GetMeta(string mypath)
        {
            cMetadataMP3 ret = new cMetadataMP3();
            try
            { 
                using (Jam.Shell.ShellBrowser shell = new Jam.Shell.ShellBrowser(mypath))
                {
                    ret.Artist = shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnSummaryAuthors, false);
                    ret.Album = shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnMusicAlbum, false);
                    ret.Song = shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnSummaryTitle, false);
                    ret.Year = shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnMusicYear, false);
                    ret.Length = shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnAudioLength, false);
                    ret.Bitrate = shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnAudioBitrate, false);
                    ret.Number = shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnMusicTitlenumber, false);
                }
            }
            catch
            {
                // Any shell failure discards the partly filled object; callers get null, which the
                // display blocks render as nothing.
                return null;
            }

            string format = "G";
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            // Lengths that parse as a TimeSpan and are under one hour become minutes:seconds, so
            // "00:03:25" becomes "03:25"; longer or unparseable text is kept as given.
            if (TimeSpan.TryParse(ret.Length, out var ts))
            {
                if (ts.Hours == 0)
                {
                    ret.Length = ts.ToString("mm\\:ss");
                }
            }

            return ret;
        }



    }


    public class cMetadataVideo
    {
        public string Resolution { get; set; } = string.Empty;
        public string Framerate { get; set; } = string.Empty;
        public string FourCC { get; set; } = string.Empty;
        public string Bitrate { get; set; } = string.Empty;
        public string Length { get; set; } = string.Empty;
        public string Compression { get; set; } = string.Empty;
    }

    internal static class UtilMetadataVideo
    {
        /// <summary>
        /// Entries are lowercase and have no leading dot.
        /// </summary>
        private static string[] MetadataSuportedFormatsArray = new string[] {
        "mp4",
        "avi",
        "mov",
        "wmv",
        "mpg",
        "mpeg",
        "3g2",
        "3gp",
        "mkv",
        "webm",
        "ogv"};

        /// <summary>
        /// Exact, case-sensitive match against the list, so "MP4" or ".mp4" is not supported.
        /// </summary>
        public static bool isMetadataSupported(string FileType)
        {
            if (Array.IndexOf(MetadataSuportedFormatsArray, FileType) > -1)
            {
                return true;
            }
            return false;
        }
        public static cMetadataVideo GetMeta(string mypath)
        {
            cMetadataVideo ret = new cMetadataVideo();
            ret.Resolution = "";
            ret.Framerate = "";
            ret.FourCC = "";
            ret.Bitrate = "";
            ret.Length = "";
            try
            {
                using (Jam.Shell.ShellBrowser shell = new Jam.Shell.ShellBrowser(mypath))
                {
                    // Width, height, bitrate, FourCC and frame rate are read with the same GUID
                    // and different numeric ids; length reuses the audio length column.
                    string ResX = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 3), false);
                    string ResY = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 4), false);
                    // Resolution is set only when the width text is non-blank, as "width x
                    // height"; otherwise it stays empty.
                    if (!string.IsNullOrWhiteSpace(ResX))
                    {
                        ret.Resolution = ResX + " x " + ResY;
                    }
                    ret.Bitrate = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 43), false);
                    ret.FourCC = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 44), false);
                    ret.Framerate = shell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 6), false);
                    ret.Length = shell.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnAudioLength, false);

                }
            }
            catch
            {
                return null;
            }




            var culture = System.Globalization.CultureInfo.InvariantCulture;
            if (TimeSpan.TryParse(ret.Length, out var ts))
            {
                if (ts.Hours == 0)
                {
                    ret.Length = ts.ToString("mm\\:ss");
                }
            }

            // Keeps only the text before the first space.
            if (ret.Framerate.Length > 0)
            {
                ret.Framerate = ret.Framerate.Split(' ').First();
            }
            if (!string.IsNullOrWhiteSpace(ret.FourCC))
            {
                // The value "20" is shown as RAW instead of being converted.
                if (ret.FourCC == "20")
                {
                    ret.FourCC = "RAW";
                }
                else
                {
                    // Any value other than "20" is parsed as a decimal integer and turned into
                    // four characters; text that doesn't parse is kept as the shell gave it.
                    if (UInt32.TryParse(ret.FourCC, out uint fourccValue))
                    {
                        ret.FourCC = FourCC(fourccValue);
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(ret.Bitrate))
            {
                // All non-digit characters are stripped, so "5,432kbps" gives 5432, then 5.432,
                // then "5.4mbps". Values up to 1000, and digit runs too large for an int (vv stays
                // 0), keep the shell text.
                var x = Regex.Replace(ret.Bitrate, "[^\\d]", "");
                int vv = 0;
                Int32.TryParse(x, out vv);
                if (vv > 1000)
                {
                    ret.Bitrate = ((double)vv / 1000.0).ToString("#.#") + "mbps";
                }
            }
            return ret;
        }
        // Extracts an RIFF FourCC value (also known as a Multimedia FourCC) 
        // as a string. 
        public static string FourCC(uint value)
        {
            var d = value;

            // The lowest byte becomes the first character, so 0x64636261 yields "abcd".
            string fourcc = new string((char)(value & 0xFF), 1) + // byte 0
                (char)((value & 0xFF00) >> 8) +              // byte 1
                (char)((value & 0xFF0000) >> 16) +           // byte 2
                (char)((value & 0xFF000000) >> 24);          // byte 3

            return fourcc;
        }
    }
}
