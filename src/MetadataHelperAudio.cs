/*
 * Fills a FileMetadata with audio details for display, in two variants that share the same shape.
 * Each sets the general type to Audio and reads the length first. When only a summary is
 * requested, it adds just a right-aligned "Length" element and returns; otherwise it also adds
 * sample rate, sample size, channels, format and bitrate. GetMeta copies raw shell column text
 * through a Jam shell browser and stores each column id on the element. GetMeta2 reads named
 * property keys through a Vanara shell item, adds units to the numbers and records the key in
 * ColumnFormat. Both swallow any exception, so the metadata object can end up partly filled.
 */
using Melratra;
using Melratra.Helpers;

namespace Melratra
{
    class MetadataHelperAudio
    {

        public static void GetMeta(string path, FileMetadata fileMetadata, bool requestFullMeta)
        {
            try
            {
                fileMetadata.GeneralFileType = GeneralFileTypes.Audio;

                using (Jam.Shell.ShellBrowser def = new Jam.Shell.ShellBrowser(path))
                {
                    string length = def.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnAudioLength);
                    System.TimeSpan ts;
                    // If the text does not parse as a TimeSpan, length keeps the raw column text
                    // unchanged.
                    if (System.TimeSpan.TryParse(length, out ts))
                    {
                        // The length takes one of three forms. For example, 0.4 s gives "<1", a
                        // hair space and the localized short-second suffix; 3 min 25 s gives
                        // "3:25"; and 1 h 2 min 5 s gives "1:02:05".
                        if (ts.TotalSeconds < 1)
                        {
                            length = "<1\u200A" + Melratra.Properties.Resources.AgeSecondShort;
                        }
                        else if (ts.Hours == 0)
                        {
                            length = ts.ToString(@"m\:ss");
                        }
                        else
                        {
                            length = ts.ToString(@"h\:mm\:ss");
                        }
                    }

                    // The summary element carries no SHCOLUMNID, and nothing beyond the length is
                    // read from the shell on this path.
                    if (!requestFullMeta)
                    {
                        fileMetadata.Add("Length", new FileMetadataElement()
                        {
                            Text = length,
                            MinWidth = MainSettings.MetadataColumnWidth * 1,
                            TextAlign = System.Windows.TextAlignment.Right
                        });
                        return;
                    }

                    fileMetadata.Add("Length", new FileMetadataElement()
                    {
                        Text = length,
                        MinWidth = MainSettings.MetadataColumnWidth * 1,
                        TextAlign = System.Windows.TextAlignment.Right,
                        SHCOLUMNID = Jam.Shell.SHCOLUMNID.ShellColumnAudioLength
                    });
                    // These columns are shown as the shell's own text with no conversion. Each id
                    // is built once and used both to read the column and as the element's
                    // SHCOLUMNID.
                    var idSampleRate = new Jam.Shell.SHCOLUMNID(new System.Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 5);
                    fileMetadata.Add("SampleRate", new FileMetadataElement()
                    {
                        Text = def.GetColumnText(idSampleRate),
                        MinWidth = MainSettings.MetadataColumnWidth * 1,
                        TextAlign = System.Windows.TextAlignment.Right,
                        SHCOLUMNID = idSampleRate
                    });
                    var idSampleSize = new Jam.Shell.SHCOLUMNID(new System.Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 6);
                    fileMetadata.Add("SampleSize", new FileMetadataElement()
                    {
                        Text = def.GetColumnText(idSampleSize),
                        MinWidth = MainSettings.MetadataColumnWidth * 1,
                        TextAlign = System.Windows.TextAlignment.Right,
                        SHCOLUMNID = idSampleSize
                    });
                    var idChannels = new Jam.Shell.SHCOLUMNID(new System.Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 7);
                    fileMetadata.Add("Channels", new FileMetadataElement()
                    {
                        Text = def.GetColumnText(idChannels),
                        MinWidth = MainSettings.MetadataColumnWidth * 1,
                        TextAlign = System.Windows.TextAlignment.Right,
                        SHCOLUMNID = idChannels
                    });
                    var idFormat = new Jam.Shell.SHCOLUMNID(new System.Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 10);
                    fileMetadata.Add("Format", new FileMetadataElement()
                    {
                        Text = def.GetColumnText(idFormat),
                        MinWidth = MainSettings.MetadataColumnWidth * 1,
                        TextAlign = System.Windows.TextAlignment.Right,
                        SHCOLUMNID = idFormat
                    });
                    var idBitrate = new Jam.Shell.SHCOLUMNID(new System.Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 4);
                    fileMetadata.Add("Bitrate", new FileMetadataElement()
                    {
                        Text = def.GetColumnText(idBitrate),
                        MinWidth = MainSettings.MetadataColumnWidth * 1,
                        TextAlign = System.Windows.TextAlignment.Right,
                        SHCOLUMNID = idBitrate
                    });
                }
            }
            catch { }
        }
        /// <summary>
        /// Has the same contract as GetMeta, but reads through Vanara and ColumnsHelper. Numbers
        /// are turned into text with units instead of being copied from the shell.
        /// </summary>
        public static void GetMeta2(string path, FileMetadata fileMetadata, bool requestFullMeta)
        {
            try
            {
                fileMetadata.GeneralFileType = GeneralFileTypes.Audio;
                using (Vanara.Windows.Shell.ShellItem item = new Vanara.Windows.Shell.ShellItem(path))
                {
                    string length = ColumnsHelper.GetColumnOfFile(item, "System.Media.Duration");
                    // A null duration becomes an empty string, so the Length element never gets
                    // null text. A non-empty value goes through
                    // ColumnsHelper.LengthToHumanReadable.
                    if (string.IsNullOrEmpty(length))
                    {
                        length = string.Empty;
                    }
                    else
                    {
                        length = ColumnsHelper.LengthToHumanReadable(length);
                    }

                    if (!requestFullMeta)
                    {
                        fileMetadata.Add("Length", new FileMetadataElement()
                        {
                            Text = length,
                            MinWidth = MainSettings.MetadataColumnWidth * 1,
                            TextAlign = System.Windows.TextAlignment.Right,
                            ColumnFormat = "System.Media.Duration"
                        });
                        return;
                    }

                    // The full Length element carries both ColumnFormat and the Jam audio length
                    // SHCOLUMNID. The summary element carries only ColumnFormat.
                    fileMetadata.Add("Length", new FileMetadataElement()
                    {
                        Text = length,
                        MinWidth = MainSettings.MetadataColumnWidth * 1,
                        TextAlign = System.Windows.TextAlignment.Right,
                        SHCOLUMNID = Jam.Shell.SHCOLUMNID.ShellColumnAudioLength,
                        ColumnFormat = "System.Media.Duration"
                    });

                    // Each number is followed by a hair space (U+200A) and its unit. For example,
                    // 44100 becomes "44100", a hair space, then "Hz".
                    uint sampleRate = ColumnsHelper.GetColumnOfFileAsNumber(item, "System.Audio.SampleRate");
                    fileMetadata.Add("SampleRate", new FileMetadataElement()
                    {
                        Text = sampleRate.ToString() + "\u200AHz",
                        MinWidth = MainSettings.MetadataColumnWidth * 1,
                        TextAlign = System.Windows.TextAlignment.Right,
                        ColumnFormat = "System.Audio.SampleRate"
                    });
                    uint sampleSize = ColumnsHelper.GetColumnOfFileAsNumber(item, "System.Audio.SampleSize");
                    fileMetadata.Add("SampleSize", new FileMetadataElement()
                    {
                        Text = sampleSize.ToString() + "\u200Abit",
                        MinWidth = MainSettings.MetadataColumnWidth * 1,
                        TextAlign = System.Windows.TextAlignment.Right,
                        ColumnFormat = "System.Audio.SampleSize"
                    });
                    // The channel count is read as text and shown as returned, with no unit.
                    string channels = ColumnsHelper.GetColumnOfFile(item, "System.Audio.ChannelCount");
                    fileMetadata.Add("Channels", new FileMetadataElement()
                    {
                        Text = channels,
                        MinWidth = MainSettings.MetadataColumnWidth * 1,
                        TextAlign = System.Windows.TextAlignment.Right,
                        ColumnFormat = "System.Audio.ChannelCount"
                    });
                    // The raw bitrate number is formatted by ColumnsHelper.BitrateToHuman, not
                    // here.
                    uint bitrate = ColumnsHelper.GetColumnOfFileAsNumber(item, "System.Audio.EncodingBitrate");
                    fileMetadata.Add("Bitrate", new FileMetadataElement()
                    {
                        Text = ColumnsHelper.BitrateToHuman(bitrate),
                        MinWidth = MainSettings.MetadataColumnWidth * 1,
                        TextAlign = System.Windows.TextAlignment.Right,
                        ColumnFormat = "System.Audio.EncodingBitrate"
                    });
                    // The format value is passed through VideoCompressionHelper.GetCodecFromGuid
                    // to get the display text.
                    string format = ColumnsHelper.GetColumnOfFile(item, "System.Audio.Format");
                    fileMetadata.Add("Format", new FileMetadataElement()
                    {
                        Text = Helpers.VideoCompressionHelper.GetCodecFromGuid(format),
                        MinWidth = MainSettings.MetadataColumnWidth * 1,
                        TextAlign = System.Windows.TextAlignment.Right,
                        ColumnFormat = "System.Audio.Format"
                    });
                }
            }
            catch { }
        }
    }
}
