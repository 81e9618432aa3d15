/*
 * Fills a FileMetadata collection with song entries for one audio file, and offers three
 * alternative ways to do it. GetMeta asks a Jam.Shell ShellBrowser for column text by SHCOLUMNID.
 * GetMeta2 reads named shell properties through ColumnsHelper on a Vanara ShellItem. GetMeta3 only
 * registers entries that carry property keys and then hands the collection to
 * ColumnsHelper.GetFileMetadata. Each method sets the general type to Song first, and the two
 * reading versions stop after the short column entries when full metadata is not requested.
 * Exceptions are swallowed, so callers get whatever entries were added before a failure.
 */
using Jam.Shell;
using Melratra.Properties;
using System;
using System.Windows;
using Vanara.Windows.Shell;

namespace Melratra
{
    internal class MetadataHelperMP3
    {
        /// <summary>
        /// Reads the song through ShellBrowser column text and formats some values locally;
        /// duplicate keys, if any, depend on how FileMetadata.Add handles them.
        /// </summary>
        public static void GetMeta(string path, FileMetadata fileMetadata, bool requestFullMeta)
        {
            try
            {
                // Set before the browser is opened, so the type is Song even when opening or
                // reading throws.
                fileMetadata.GeneralFileType = GeneralFileTypes.Song;
                using (var browser = new ShellBrowser(path))
                {
                    // Number is added only when the column has text, and gets a "#" prefix (e.g.
                    // "7" becomes "#7"); its 0.48 width pairs with Length's 0.52 to fill one
                    // column width.
                    string number = browser.GetColumnText(SHCOLUMNID.ShellColumnMusicTitlenumber, false);
                    if (!String.IsNullOrEmpty(number))
                        fileMetadata.Add("Number", new FileMetadataElement {Text = "#" + number, MinWidth = MainSettings.MetadataColumnWidth * 0.48, TextAlign = TextAlignment.Right, SHCOLUMNID = SHCOLUMNID.ShellColumnMusicTitlenumber});

                    string length = browser.GetColumnText(SHCOLUMNID.ShellColumnAudioLength, false);
                    TimeSpan timeSpan;
                    // On a parse failure the raw column text is kept unchanged and still shown as
                    // Length.
                    if (TimeSpan.TryParse(length, out timeSpan))
                    {
                        // Examples: "00:00:00.5" gives "<1" plus a hair space and the short
                        // seconds resource; "00:03:05" gives "3:05"; "01:02:03" keeps hours as
                        // "1:02:03".
                        if (timeSpan.TotalSeconds < 1)
                            length = "<1\u200A" + Resources.AgeSecondShort;
                        else if (timeSpan.Hours == 0)
                            length = timeSpan.ToString("m\\:ss");
                        else
                            length = timeSpan.ToString("h\\:mm\\:ss");
                    }
                    fileMetadata.Add("Length", new FileMetadataElement {Text = length, MinWidth = MainSettings.MetadataColumnWidth * 0.52, TextAlign = TextAlignment.Right, SHCOLUMNID = SHCOLUMNID.ShellColumnAudioLength});

                    // Short mode ends here, with at most Number and Length added.
                    if (!requestFullMeta)
                        return;

                    // Two no-break spaces are always prefixed, even when the author text is empty,
                    // so the entry is never an empty string.
                    fileMetadata.Add("Artist", new FileMetadataElement {Text = "\u00A0\u00A0" + browser.GetColumnText(SHCOLUMNID.ShellColumnSummaryAuthors, false), MinWidth = MainSettings.MetadataColumnWidth * 2, TextAlign = TextAlignment.Left, SHCOLUMNID = SHCOLUMNID.ShellColumnSummaryAuthors});

                    string album = browser.GetColumnText(SHCOLUMNID.ShellColumnMusicAlbum, false);
                    fileMetadata.Add("Album", new FileMetadataElement {Text = album, MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Left, ShouldRenderAlone = false, SHCOLUMNID = SHCOLUMNID.ShellColumnMusicAlbum});

                    string year = browser.GetColumnText(SHCOLUMNID.ShellColumnMusicYear, false);
                    fileMetadata.Add("Year", new FileMetadataElement {Text = year, MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Left, ShouldRenderAlone = false, SHCOLUMNID = SHCOLUMNID.ShellColumnMusicYear});

                    string song = browser.GetColumnText(SHCOLUMNID.ShellColumnSummaryTitle, false);
                    fileMetadata.Add("Song", new FileMetadataElement {Text = song, MinWidth = MainSettings.MetadataColumnWidth * 2, TextAlign = TextAlignment.Left, ShouldRenderAlone = false, SHCOLUMNID = SHCOLUMNID.ShellColumnSummaryTitle});

                    string bitrate = browser.GetColumnText(SHCOLUMNID.ShellColumnAudioBitrate, false);
                    fileMetadata.Add("Bitrate", new FileMetadataElement {Text = bitrate, MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Left, ShouldRenderAlone = false, SHCOLUMNID = SHCOLUMNID.ShellColumnAudioBitrate});

                    // Combines the four values read above into one line; empty album, year or
                    // bitrate parts drop out with their separators. Example: album "X", year
                    // "1999", song "S", bitrate "320kbps" gives "X (1999) - S [320kbps]"; with
                    // only the song it is just "S".
                    fileMetadata.Add("SongDetails", new FileMetadataElement {Text = (String.IsNullOrEmpty(album) ? "" : album + " ") + (String.IsNullOrEmpty(year) ? "" : "(" + year + ") - ") + (song) + (String.IsNullOrEmpty(bitrate) ? "" : " [" + bitrate + "]"), MinWidth = MainSettings.MetadataColumnWidth * 2, TextAlign = TextAlignment.Left, ShowInPreviewPane = false});

                    // Built from a fixed GUID and index, then reused as both the read key and the
                    // element's SHCOLUMNID.
                    SHCOLUMNID SHCOLUMNID_BPM = new SHCOLUMNID(new Guid("56A3372E-CE9C-11D2-9F0E-006097C686F6"), 35);
                    fileMetadata.Add("BPM", new FileMetadataElement {Text = browser.GetColumnText(SHCOLUMNID_BPM, false), MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Left, SHCOLUMNID = SHCOLUMNID_BPM});
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the song through named shell properties via ColumnsHelper, keeping the same entry
        /// keys as GetMeta but storing the property name in ColumnFormat.
        /// </summary>
        public static void GetMeta2(string path, FileMetadata fileMetadata, bool requestFullMeta)
        {
            try
            {
                fileMetadata.GeneralFileType = GeneralFileTypes.Song;
                using (var shellItem = new ShellItem(path))
                {
                    // The track number comes back as a uint and is always added with the "#"
                    // prefix, unlike GetMeta, which skips an empty number.
                    uint number = ColumnsHelper.GetColumnOfFileAsNumber(shellItem, "System.Music.TrackNumber");
                    fileMetadata.Add("Number", new FileMetadataElement {Text = "#" + number, MinWidth = MainSettings.MetadataColumnWidth * 0.48, TextAlign = TextAlignment.Right, SHCOLUMNID = SHCOLUMNID.ShellColumnMusicTitlenumber, ColumnFormat = "System.Music.TrackNumber"});

                    string length = ColumnsHelper.GetColumnOfFile(shellItem, "System.Media.Duration");
                    // An empty duration stays empty; otherwise ColumnsHelper.LengthToHumanReadable
                    // formats it.
                    if (String.IsNullOrEmpty(length))
                        length = String.Empty;
                    else
                        length = ColumnsHelper.LengthToHumanReadable(length);

                    // Both branches add Length, but only the full-mode entry also sets SHCOLUMNID.
                    if (!requestFullMeta)
                    {
                        fileMetadata.Add("Length", new FileMetadataElement {Text = length, MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Right, ColumnFormat = "System.Media.Duration"});
                        return;
                    }

                    fileMetadata.Add("Length", new FileMetadataElement {Text = length, MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Right, SHCOLUMNID = SHCOLUMNID.ShellColumnAudioLength, ColumnFormat = "System.Media.Duration"});

                    string artist = ColumnsHelper.GetColumnOfFile(shellItem, "System.Music.DisplayArtist");
                    fileMetadata.Add("Artist", new FileMetadataElement {Text = "\u00A0\u00A0" + artist, MinWidth = MainSettings.MetadataColumnWidth * 2, TextAlign = TextAlignment.Left, SHCOLUMNID = SHCOLUMNID.ShellColumnSummaryAuthors, ColumnFormat = "System.Music.DisplayArtist"});

                    string album = ColumnsHelper.GetColumnOfFile(shellItem, "System.Music.AlbumTitle");
                    fileMetadata.Add("Album", new FileMetadataElement {Text = album, MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Left, ShouldRenderAlone = false, SHCOLUMNID = SHCOLUMNID.ShellColumnMusicAlbum, ColumnFormat = "System.Music.AlbumTitle"});

                    // Year is read as a number and shown through uint.ToString.
                    uint year = ColumnsHelper.GetColumnOfFileAsNumber(shellItem, "System.Media.Year");
                    fileMetadata.Add("Year", new FileMetadataElement {Text = year.ToString(), MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Left, ShouldRenderAlone = false, SHCOLUMNID = SHCOLUMNID.ShellColumnMusicYear, ColumnFormat = "System.Media.Year"});

                    string song = ColumnsHelper.GetColumnOfFile(shellItem, "System.Title");
                    fileMetadata.Add("Song", new FileMetadataElement {Text = song, MinWidth = MainSettings.MetadataColumnWidth * 2, TextAlign = TextAlignment.Left, ShouldRenderAlone = false, SHCOLUMNID = SHCOLUMNID.ShellColumnSummaryTitle, ColumnFormat = "System.Title"});

                    // Bitrate is read as a number and formatted by ColumnsHelper.BitrateToHuman;
                    // it is right-aligned here, unlike the left-aligned bitrate in GetMeta.
                    uint bitrate = ColumnsHelper.GetColumnOfFileAsNumber(shellItem, "System.Audio.EncodingBitrate");
                    fileMetadata.Add("Bitrate", new FileMetadataElement {Text = ColumnsHelper.BitrateToHuman(bitrate), MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Right, ColumnFormat = "System.Audio.EncodingBitrate"});

                    // SongDetails here is the AlbumID property text with the two no-break-space
                    // prefix, and is three column widths wide, rather than the composed line used
                    // in GetMeta.
                    string details = ColumnsHelper.GetColumnOfFile(shellItem, "System.Music.AlbumID");
                    fileMetadata.Add("SongDetails", new FileMetadataElement {Text = "\u00A0\u00A0" + details, MinWidth = MainSettings.MetadataColumnWidth * 3, TextAlign = TextAlignment.Left, ShowInPreviewPane = false, ColumnFormat = "System.Music.AlbumID"});

                    string bpm = ColumnsHelper.GetColumnOfFile(shellItem, "System.Music.BeatsPerMinute");
                    fileMetadata.Add("BPM", new FileMetadataElement {Text = bpm, MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Left, ColumnFormat = "System.Music.BeatsPerMinute"});
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Registers all nine song entries with a PropertyKey and a ColumnFormat but no Text, in
        /// both modes, then passes the collection to ColumnsHelper.GetFileMetadata along with the
        /// shell item.
        /// </summary>
        public static void GetMeta3(string path, FileMetadata fileMetadata, bool requestFullMeta)
        {
            try
            {
                fileMetadata.GeneralFileType = GeneralFileTypes.Song;
                using (var shellItem = new ShellItem(path))
                {
                    // The entries must exist before the GetFileMetadata call below, since that
                    // call receives this same collection.
                    fileMetadata.Add("Number", new FileMetadataElement {MinWidth = MainSettings.MetadataColumnWidth * 0.48, TextAlign = TextAlignment.Right, ColumnFormat = "System.Music.TrackNumber", PropertyKey = Vanara.PInvoke.Ole32.PROPERTYKEY.System.Music.TrackNumber});
                    fileMetadata.Add("Length", new FileMetadataElement {MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Right, ColumnFormat = "System.Media.Duration", PropertyKey = Vanara.PInvoke.Ole32.PROPERTYKEY.System.Media.Duration});
                    fileMetadata.Add("Artist", new FileMetadataElement {MinWidth = MainSettings.MetadataColumnWidth * 2, TextAlign = TextAlignment.Left, ColumnFormat = "System.Music.DisplayArtist", PropertyKey = Vanara.PInvoke.Ole32.PROPERTYKEY.System.Music.DisplayArtist});
                    fileMetadata.Add("Album", new FileMetadataElement {MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Left, ShouldRenderAlone = false, ColumnFormat = "System.Music.AlbumTitle", PropertyKey = Vanara.PInvoke.Ole32.PROPERTYKEY.System.Music.AlbumTitle});
                    fileMetadata.Add("Year", new FileMetadataElement {MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Left, ShouldRenderAlone = false, ColumnFormat = "System.Media.Year", PropertyKey = Vanara.PInvoke.Ole32.PROPERTYKEY.System.Media.Year});
                    fileMetadata.Add("Song", new FileMetadataElement {MinWidth = MainSettings.MetadataColumnWidth * 2, TextAlign = TextAlignment.Left, ShouldRenderAlone = false, ColumnFormat = "System.Title", PropertyKey = Vanara.PInvoke.Ole32.PROPERTYKEY.System.Title});
                    fileMetadata.Add("Bitrate", new FileMetadataElement {MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Right, ColumnFormat = "System.Audio.EncodingBitrate", PropertyKey = Vanara.PInvoke.Ole32.PROPERTYKEY.System.Audio.EncodingBitrate});
                    fileMetadata.Add("SongDetails", new FileMetadataElement {MinWidth = MainSettings.MetadataColumnWidth * 3, TextAlign = TextAlignment.Left, ShowInPreviewPane = false, ColumnFormat = "System.Music.AlbumID", PropertyKey = Vanara.PInvoke.Ole32.PROPERTYKEY.System.Music.AlbumID});
                    fileMetadata.Add("BPM", new FileMetadataElement {MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Left, ColumnFormat = "System.Music.BeatsPerMinute", PropertyKey = Vanara.PInvoke.Ole32.PROPERTYKEY.System.Music.BeatsPerMinute});

                    // Runs inside the using block, so the shell item is still open while
                    // ColumnsHelper.GetFileMetadata uses it.
                    ColumnsHelper.GetFileMetadata(shellItem, fileMetadata);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
