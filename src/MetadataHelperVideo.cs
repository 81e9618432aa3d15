/*
 * Reads video properties for one file, adds display entries to a FileMetadata collection and
 * returns them as a cMetadataVideo, or null when reading throws. GetMeta uses ShellBrowser column
 * text and parses strings; GetMeta2 reads typed numbers and names through ColumnsHelper on a
 * ShellItem. Both add only the length entry in short mode and return early, skipping the
 * formatting that follows the try block. In full mode raw values are read inside the try and
 * normalized after it (framerate, FourCC, bitrate). Each then adds entries whose keys are shared
 * by both methods, with FourCC packed into text by FourCC.
 */
using Jam.Shell;
using Melratra.Helpers;
using System;
using System.Linq;
using System.Windows;
using Vanara.Windows.Shell;

namespace Melratra
{
    internal class MetadataHelperVideo
    {
        /// <summary>
        /// Column ids are created before the try so the entries added after it can reuse them.
        /// </summary>
        public static cMetadataVideo GetMeta(string path, FileMetadata fileMetadata, bool requestFull)
        {
            var metaVideo = new cMetadataVideo();
            SHCOLUMNID SHCOLUMNID_Width = new SHCOLUMNID(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 3);
            SHCOLUMNID SHCOLUMNID_Bitrate = new SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 43);
            SHCOLUMNID SHCOLUMNID_FourCC = new SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 44);
            SHCOLUMNID SHCOLUMNID_FrameRate = new SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 6);
            SHCOLUMNID SHCOLUMNID_Compression = new SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 10);
            try
            {
                fileMetadata.GeneralFileType = GeneralFileTypes.Video;
                using (var browser = new ShellBrowser(path))
                {
                    // This column supplies the length text. It is cleared when empty or when its
                    // first ':' is past position 4: "01:23:45" has it at 2 and is formatted, while
                    // a text with its first colon at position 5 or later is dropped.
                    metaVideo.Length = browser.GetColumnText(SHCOLUMNID_Width, false);
                    if (string.IsNullOrEmpty(metaVideo.Length) || metaVideo.Length.IndexOf(':') > 4)
                        metaVideo.Length = string.Empty;
                    else
                        metaVideo.Length = ColumnsHelper.LengthToHumanReadable(metaVideo.Length);

                    if (!requestFull)
                    {
                        fileMetadata.Add("length", new FileMetadataElement {Text = metaVideo.Length, MinWidth = MainSettings.MetadataColumnWidth, TextAlign = TextAlignment.Right, SHCOLUMNID = SHCOLUMNID_Width});
                        return metaVideo;
                    }

                    var vidWidth = browser.GetColumnText(new SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 3), false); //ID_VIDEO_WIDTH
                    var vidHeight = browser.GetColumnText(new SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 4), false); //ID_VIDEO_HEIGHT
                    // Only the width is checked, so a width of "1920" with an empty height still
                    // gives "1920×".
                    if (!string.IsNullOrWhiteSpace(vidWidth))
                        metaVideo.Resolution = (vidWidth + "×" + vidHeight);

                    metaVideo.Bitrate = browser.GetColumnText(SHCOLUMNID_Bitrate, false);
                    metaVideo.FourCC = browser.GetColumnText(SHCOLUMNID_FourCC, false);
                    metaVideo.Framerate = browser.GetColumnText(SHCOLUMNID_FrameRate, false);

                    var Compression = browser.GetColumnText(SHCOLUMNID_Compression, false);
                    // Compression is resolved only when there is no FourCC text, so at most one of
                    // the two codec fields is filled from here.
                    if (!string.IsNullOrEmpty(Compression) && string.IsNullOrEmpty(metaVideo.FourCC))
                        metaVideo.Compression = VideoCompressionHelper.GetCodecFromGuid(Compression);
                }
            }
            catch
            {
                // A failure discards the partial object; entries already added to fileMetadata
                // stay.
                return null;
            }

            // Keeps the text before the first regular space, e.g. "25 frames" becomes "25".
            if (metaVideo.Framerate.Length > 0)
                metaVideo.Framerate = metaVideo.Framerate.Split(' ').First();

            if (!string.IsNullOrWhiteSpace(metaVideo.FourCC))
            {
                // The text "20" is shown as "RAW"; other numeric text is unpacked into four
                // characters by FourCC, and non-numeric text is left as read.
                if (metaVideo.FourCC == "20")
                    metaVideo.FourCC = "RAW";
                else if (UInt32.TryParse(metaVideo.FourCC, out uint fourccValue))
                    metaVideo.FourCC = FourCC(fourccValue);
            }

            if (!string.IsNullOrWhiteSpace(metaVideo.Bitrate))
            {
                // All non-digits are stripped before parsing, e.g. "1,411kbps" becomes "1411";
                // this treats the number as kbps.
                string bitrate = System.Text.RegularExpressions.Regex.Replace(metaVideo.Bitrate, "[^\\d]", "");
                if (bitrate == "0")
                    metaVideo.Bitrate = "";
                else
                {
                    int bitrateInt = 0;
                    int.TryParse(bitrate, out bitrateInt);
                    // Traces: 6000 gives "6" mbps, 1411 gives "1.4" mbps, 800 gives "800" kbps,
                    // each unit joined with a hair space.
                    if (bitrateInt > 5000)
                        metaVideo.Bitrate = (((double) bitrateInt) / 1000).ToString("#") + "\u200Ambps";
                    else if (bitrateInt > 1000)
                        metaVideo.Bitrate = (((double) bitrateInt) / 1000).ToString("#.#") + "\u200Ambps";
                    else
                        metaVideo.Bitrate = bitrateInt.ToString("#") + "\u200Akbps";
                }
            }

            fileMetadata.Add("resolution", new FileMetadataElement {Text = metaVideo.Resolution, MinWidth = MainSettings.MetadataColumnWidth * 1, TextAlign = TextAlignment.Center});
            fileMetadata.Add("length", new FileMetadataElement {Text = metaVideo.Length, MinWidth = MainSettings.MetadataColumnWidth, TextAlign = TextAlignment.Right, SHCOLUMNID = SHCOLUMNID_Width});
            fileMetadata.Add("Framerate", new FileMetadataElement {Text = metaVideo.Framerate, MinWidth = MainSettings.MetadataColumnWidth, TextAlign = TextAlignment.Right, SHCOLUMNID = SHCOLUMNID_FrameRate});
            // Exactly one of FourCC and Compression is added, chosen by whether Compression has
            // text.
            if (string.IsNullOrWhiteSpace(metaVideo.Compression))
                fileMetadata.Add("FourCC", new FileMetadataElement {Text = metaVideo.FourCC, MinWidth = MainSettings.MetadataColumnWidth, TextAlign = TextAlignment.Right, SHCOLUMNID = SHCOLUMNID_FourCC});
            if (!string.IsNullOrWhiteSpace(metaVideo.Compression))
                fileMetadata.Add("Compression", new FileMetadataElement {Text = metaVideo.Compression, MinWidth = MainSettings.MetadataColumnWidth, TextAlign = TextAlignment.Right, SHCOLUMNID = SHCOLUMNID_Compression});

            fileMetadata.Add("Bitrate", new FileMetadataElement {Text = metaVideo.Bitrate, MinWidth = MainSettings.MetadataColumnWidth, TextAlign = TextAlignment.Right, SHCOLUMNID = SHCOLUMNID_Bitrate});
            return metaVideo;
        }

        /// <summary>
        /// Same result shape as GetMeta, but values come as typed numbers through ColumnsHelper, so
        /// bitrate is in bits per second and framerate in thousandths.
        /// </summary>
        public static cMetadataVideo GetMeta2(string path, FileMetadata fileMetadata, bool requestFull)
        {
            var metaVideo = new cMetadataVideo();
            try
            {
                fileMetadata.GeneralFileType = GeneralFileTypes.Video;
                using (var shellItem = new ShellItem(path))
                {
                    string length = ColumnsHelper.GetColumnOfFile(shellItem, "System.Media.Duration");
                    if (String.IsNullOrEmpty(length))
                        metaVideo.Length = String.Empty;
                    else
                        metaVideo.Length = ColumnsHelper.LengthToHumanReadable(length);

                    if (!requestFull)
                    {
                        fileMetadata.Add("length", new FileMetadataElement {Text = metaVideo.Length, MinWidth = MainSettings.MetadataColumnWidth, TextAlign = TextAlignment.Right, ColumnFormat = "System.Media.Duration"});
                        return metaVideo;
                    }

                    uint vidWidth = ColumnsHelper.GetColumnOfFileAsNumber(shellItem, "System.Video.FrameWidth");
                    uint vidHeight = ColumnsHelper.GetColumnOfFileAsNumber(shellItem, "System.Video.FrameHeight");
                    // Resolution is set only for a non-zero width; the height is not checked.
                    if (vidWidth > 0)
                        metaVideo.Resolution = (vidWidth + "×" + vidHeight);

                    uint bitrate = ColumnsHelper.GetColumnOfFileAsNumber(shellItem, "System.Video.TotalBitrate");
                    // Traces: 6,000,000 gives "6" mbps, 1,500,000 gives "1.5" mbps, 320,000 gives
                    // 320 by integer division and then "320" kbps.
                    if (bitrate == 0)
                        metaVideo.Bitrate = "";
                    else if (bitrate > 5000000)
                        metaVideo.Bitrate = (((double) bitrate) / 1000000).ToString("#") + "\u200Ambps";
                    else if (bitrate > 1000000)
                        metaVideo.Bitrate = (((double) bitrate) / 1000000).ToString("#.#") + "\u200Ambps";
                    else
                        metaVideo.Bitrate = (bitrate / 1000).ToString("#") + "\u200Akbps";

                    uint fourCC = ColumnsHelper.GetColumnOfFileAsNumber(shellItem, "System.Video.FourCC");
                    if (fourCC > 0)
                    {
                        // 20 is shown as "RAW"; any other non-zero value goes through FourCC, and
                        // zero leaves the field unset.
                        if (fourCC == 20)
                            metaVideo.FourCC = "RAW";
                        else
                            metaVideo.FourCC = FourCC(fourCC);
                    }

                    uint framerate = ColumnsHelper.GetColumnOfFileAsNumber(shellItem, "System.Video.FrameRate");
                    if (framerate > 0)
                    {
                        // Example: 29970 gives 29.97 and "29.97fps", and 30000 gives a whole 30
                        // and "30fps". The unit is joined with a hair space, which the Split(' ')
                        // below does not split on.
                        double framerateCalc = (((double) framerate) / 1000);
                        metaVideo.Framerate = ((framerateCalc % 1 == 0 ? framerateCalc.ToString("0") : framerateCalc.ToString("0.##")) + "\u200Afps");
                    }

                    string Compression = ColumnsHelper.GetColumnOfFile(shellItem, "System.Video.Compression");
                    if (!string.IsNullOrEmpty(Compression) && string.IsNullOrEmpty(metaVideo.FourCC))
                        metaVideo.Compression = VideoCompressionHelper.GetCodecFromGuid(Compression);
                }
            }
            catch (Exception)
            {
                return null;
            }

            // With the hair-space formatting above, this split finds no regular space and leaves
            // the value whole.
            if (metaVideo.Framerate.Length > 0)
                metaVideo.Framerate = metaVideo.Framerate.Split(' ').First();

            fileMetadata.Add("resolution", new FileMetadataElement {Text = metaVideo.Resolution, MinWidth = MainSettings.MetadataColumnWidth * 1, TextAlign = TextAlignment.Center});
            fileMetadata.Add("length", new FileMetadataElement {Text = metaVideo.Length, MinWidth = MainSettings.MetadataColumnWidth, TextAlign = TextAlignment.Right, ColumnFormat = "System.Media.Duration"});
            fileMetadata.Add("Framerate", new FileMetadataElement {Text = metaVideo.Framerate, MinWidth = MainSettings.MetadataColumnWidth, TextAlign = TextAlignment.Right, ColumnFormat = "System.Media.FrameRate"});
            // As in GetMeta, the Compression text decides whether the FourCC entry or the
            // Compression entry is added.
            if (string.IsNullOrWhiteSpace(metaVideo.Compression))
                fileMetadata.Add("FourCC", new FileMetadataElement {Text = metaVideo.FourCC, MinWidth = MainSettings.MetadataColumnWidth, TextAlign = TextAlignment.Right, ColumnFormat = "System.Media.FourCC"});
            if (!string.IsNullOrWhiteSpace(metaVideo.Compression))
                fileMetadata.Add("Compression", new FileMetadataElement {Text = metaVideo.Compression, MinWidth = MainSettings.MetadataColumnWidth, TextAlign = TextAlignment.Right, ColumnFormat = "System.Media.Compression"});

            fileMetadata.Add("Bitrate", new FileMetadataElement {Text = metaVideo.Bitrate, MinWidth = MainSettings.MetadataColumnWidth, TextAlign = TextAlignment.Right, ColumnFormat = "System.Media.TotalBitrate"});
            return metaVideo;
        }

        /// <summary>
        /// Unpacks a 32-bit value into four characters, lowest byte first, using masks 0xFF,
        /// 0xFF00, 0xFF0000 and 0xFF000000 with matching shifts. Example: 0x34363248 gives 'H',
        /// '2', '6', '4', so "H264".
        /// </summary>
        public static string FourCC(uint value)
        {
            string fourcc = new string(new char[]
            {
                (char)(value & 255U),
                (char)((value & 65280U) >> 8),
                (char)((value & 16711680U) >> 16),
                (char)((value & 4278190080U) >> 24)
            });
            return fourcc;
        }
    }
}
