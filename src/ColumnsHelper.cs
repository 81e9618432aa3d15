/*
 * Reads Windows Shell property values for files through Vanara's wrappers and turns some of them
 * into display text. A static table maps canonical property names to property keys, so the
 * name-based readers (GetPropertyKey, GetColumnOfFile, GetColumnOfFileAsNumber) first resolve a
 * name to a key and then query the item's property store. Several methods walk every key in a
 * file's store and join the formatted lines, each with its per-key timing, into one string.
 * GetFileProperties and GetFileMetadata instead open a store limited to a given key set and format
 * each value through its property description. The ToHuman helpers turn durations and bit rates
 * into short strings with a hair space before the unit.
 */
using System.Collections.Generic;
using Vanara.Windows.Shell;
using Vanara.PInvoke;
using System;
using static Vanara.PInvoke.PropSys;
using System.Linq;
using System.Diagnostics;
using System.Collections;
using static Vanara.PInvoke.Ole32;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using static Vanara.PInvoke.Shell32;
using static Vanara.PInvoke.Kernel32;

namespace Melratra
{
    /// <summary>
    /// Stateless static helpers; the only shared state is the read-only name-to-key table, which is
    /// built once when the class is first used.
    /// </summary>
    class ColumnsHelper
    {
        #region column guids
        /// <summary>
        /// Format IDs: each one is paired with a numeric property ID in the table below to form a
        /// PROPERTYKEY, so one GUID appears with many different IDs.
        /// </summary>
        static private readonly Guid GuidGeneral = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9");
        static private readonly Guid GuidVideo = new Guid("64440491-4c8b-11d1-8b70-080036b11a03");
        static private readonly Guid GuidAudio = new Guid("64440490-4c8b-11d1-8b70-080036b11a03");
        static private readonly Guid GuidAudio2 = new Guid("2579E5D0-1116-4084-BD9A-9B4F7CB4DF5E");
        static private readonly Guid GuidMedia = new Guid("64440492-4C8B-11D1-8B70-080036B11A03");
        static private readonly Guid GuidMedia2 = new Guid("6444048F-4C8B-11D1-8B70-080036B11A03");
        static private readonly Guid GuidMedia3 = new Guid("56A3372E-CE9C-11D2-9F0E-006097C686F6");
        static private readonly Guid GuidMusic = new Guid("FD122953-FA93-4EF7-92C3-04C946B2F7C8");



        /// <summary>
        /// Keyed by canonical property name with the default ordinal, case-sensitive comparer, so a
        /// lookup must match case exactly. Adding a name that is already present makes the
        /// initializer throw the first time the class is used, which breaks every member.
        /// </summary>
        static Dictionary<string, ColumnData> ColumnsDict = new Dictionary<string, ColumnData>() {

                { "System.Title",  new ColumnData(GuidGeneral, 2, "Title", "string")
                },
                { "System.Video.StreamName",  new ColumnData(GuidVideo , 2, "Video Stream Name", "string")
                },
                { "System.Video.FrameWidth",  new ColumnData(GuidVideo, 3, "Video Frame Width", "string")
                },
                { "System.Video.FrameHeight", new ColumnData(GuidVideo, 4, "Video Frame Height", "string")
                },
                {"System.Video.FrameRate", new ColumnData(GuidVideo, 6 , "Video Frame Rate", "string")
                },
                {"System.Video.EncodingBitrate", new ColumnData(GuidVideo, 8, "Video Encoding Bitrate", "string")
                },
                {"System.Video.SampleSize", new ColumnData(GuidVideo, 9, "Video Sample Size", "string")
                },
                {"System.Video.Compression", new ColumnData(GuidVideo, 10, "Video Compression", "string")
                },
                {"System.Video.StreamNumber", new ColumnData(GuidVideo, 11 , "Video Stream Number", "string")
                },
                {"System.Video.TotalBitrate", new ColumnData(GuidVideo, 43 , "Video Total Bitrate", "string")
                },
                {"System.Video.FourCC", new ColumnData(GuidVideo, 44, "Video Four CC", "string")
                },
                { "System.Video.IsStereo", new ColumnData(GuidVideo, 98, "Video Is Stereo", "string")
                }, 
                { "System.Video.Orientation", new ColumnData(GuidVideo, 99, "Video Orientation", "string")
                },
                {"System.Video.IsSpherical", new ColumnData(GuidVideo, 100 , "Video Is Spherical", "string")
                },
                // audio
                { "System.Audio.Format", new ColumnData(GuidAudio, 2, "Audio Format", "Indicates the format of the audio file.")},
                { "System.Media.Duration", new ColumnData(GuidAudio, 3, "Media Duration",  "UInt64", "Represents the actual play time of a media file and is measured in 100ns units, not milliseconds")},
                { "System.Audio.EncodingBitrate", new ColumnData(GuidAudio, 4, "Audio Encoding Bitrate", "UInt32"  , "Indicates the average data rate in Hertz (Hz) for the audio file in bits per second.")},
                { "System.Audio.SampleRate", new ColumnData(GuidAudio, 5,  "Audio Sample Rate",  "UInt32", "Indicates the sample rate for the audio file in samples per second.")},
                { "System.Audio.SampleSize", new ColumnData(GuidAudio, 6, "Audio Sample Size", "UInt32" , "Indicates the sample size for the audio file in bits per sample.")},
                { "System.Audio.ChannelCount", new ColumnData(GuidAudio, 7, "Audio Channel Count", "UInt32"  )},
                { "System.Audio.StreamNumber", new ColumnData(GuidAudio, 8, "Audio Stream Number", "UInt16"  )},
                { "System.Audio.StreamName", new ColumnData(GuidAudio, 9, "Audio Stream Name", "string")},
                { "System.Audio.Compression", new ColumnData(GuidAudio, 10, "Audio Compression", "string")},
                { "System.Audio.IsVariableBitRate", new ColumnData(GuidAudio, 100, "IsVariableBitRate","bool", "Indicates whether the audio file had a variable or constant bit rate.")},
                { "System.Media.EpisodeNumber", new ColumnData(GuidMedia, 100, "EpisodeNumber", "UInt32"  )},
                { "System.Media.SeasonNumber", new ColumnData(GuidMedia, 101, "SeasonNumber", "UInt32" )},
                { "System.Media.SeriesName", new ColumnData(GuidMedia, 42, "SeriesName", "string"  )},
                { "System.Media.SubTitle", new ColumnData(GuidMedia3, 38, "SubTitle", "string")},
                { "System.Media.Year", new ColumnData(GuidMedia3, 5, "Year", "UInt32"  )},
                { "System.Media.FrameCount", new ColumnData(GuidMedia2, 12, "FrameCount" , "UInt32"  )},
               { "System.Audio.PeakValue", new ColumnData(GuidAudio2, 100, "PeakValue" , "string"  )},
               // music
               { "System.Music.Artist", new ColumnData(GuidMedia3, 2, "Music Artist" , "string")},
               { "System.Music.AlbumTitle", new ColumnData(GuidMedia3, 4, "Music Album Title" , "string")},
               { "System.Music.TrackNumber", new ColumnData(GuidMedia3, 7, "Music Track Number" , "UInt32")},
               { "System.Music.Genre", new ColumnData(GuidMedia3, 11, "Music Genre", "string")},
               { "System.Music.Lyrics", new ColumnData(GuidMedia3, 12, "Music Lyrics", "string")},
               { "System.Music.AlbumArtist", new ColumnData(GuidMedia3, 13,"Music Album Artist" , "string")},
               { "System.Music.Composer", new ColumnData(GuidMedia3, 19, "Music Composer" , "string")},
               { "System.Music.BeatsPerMinute", new ColumnData(GuidMedia3, 35, "Music Beats Per Minute", "string")},
               { "System.Music.Conductor", new ColumnData(GuidMedia3, 36, "Music Conductor" , "string" )},
               { "System.Music.Mood", new ColumnData(GuidMedia3, 39, "Music Mood" , "string")},
               
               {"System.Music.AlbumID", new ColumnData(GuidMedia3, 100 , "Music Album Id", "string", "concatenation of System.Music.AlbumArtist and System.Music.AlbumTitle."       )},

                {"System.Music.DisplayArtist",  new ColumnData(GuidMusic, 100 , "Music Album Id", "string", "representation of the album artist for a specific music file based upon System.Music.AlbumArtist, System.Music.Artist, and System.Music.IsCompilation information.") 

                }

            };
        #endregion column guids

        /// <summary>
        /// Table entry holding a property key and a display label; GetFileMetadata also reads a
        /// Text member on entries and writes into it.
        /// </summary>
        internal class ColumnData
        {
            /// <summary>
            /// Builds the key from the format ID and property ID; for example GuidVideo with 3
            /// gives the key stored under System.Video.FrameWidth.
            /// </summary>
            public ColumnData(Guid guid, uint id, string description, string type = "string", string text = "")
            {
                this.PropertyKey = new PROPERTYKEY(guid, id);
                this.Description = description;
            }

            /// <summary>
            /// Used when a key has already been built.
            /// </summary>
            public ColumnData(PROPERTYKEY propertyKey, string description)
            {
                this.PropertyKey = propertyKey;
                this.Description = description;
            }

            /// <summary>
            /// The key used against IPropertyStore and ShellItem property lookups; a PROPERTYKEY is
            /// compared by format ID plus property ID.
            /// </summary>
            public PROPERTYKEY PropertyKey { get; set; }
            public string Description { get; set; }


        }


        /// <summary>
        /// Prints every property of one fixed sample file to the console, showing the raw value and
        /// the formatted string side by side.
        /// </summary>
        public static void PrintPropertiesOfSampleFile()
        {
            // Fixed path: if the file is missing, the ShellItem constructor's exception leaves
            // this method, because only per-property errors are caught below.
            string filePath = @"C:\Users\jsmith\Downloads\IMG_4942.mp4";

            using (var item = new ShellItem(filePath))
            {
                using (var propStore = item.Properties)
                {
                    foreach (var kvp in propStore)
                    {
                        try
                        {
                            var key = kvp.Key;
                            // A null raw value is printed as N/A rather than throwing on ToString.
                            string value = kvp.Value?.ToString() ?? "N/A";
                            string stringValue = item.Properties.GetPropertyString(key);

                            if (stringValue != null)
                            {
                                // Strips leading left-to-right and right-to-left marks, which the
                                // shell's formatted strings can start with, so the printed text
                                // begins with a visible character.
                                stringValue = stringValue.TrimStart(new[] { '\u200E', '\u200F' });
                            }

                            Console.WriteLine($"Property [{key}]: {value} | {stringValue}");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error retrieving property: " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns one line per property that has a non-empty formatted value, joined with
        /// newlines, and each line carries how long that property took to read. On a failure
        /// outside the loop it returns the exception message in place of the property lines.
        /// </summary>
        public static string GetAllProperties(string filePath)
        {
            try
            {
                List<string> metaDataProps = new List<string>();

                using (var item = new ShellItem(filePath))
                {
                    var propStore = item.Properties;
                    // Must be set before the keys are enumerated so that slow-to-compute
                    // properties are included in the store.
                    propStore.IncludeSlow = true;

                    foreach (var key in propStore.Keys)
                    {
                        try
                        {
                            // A fresh stopwatch per key times only that key's raw read and
                            // formatting, so the milliseconds on one line never include time spent
                            // on earlier keys.
                            var timer = new Stopwatch();
                            timer.Start();
                            var value = propStore[key];

                            string stringValue = propStore.GetPropertyString(key);
                            // Properties with no display string are dropped entirely, so the
                            // output lists only what the shell can show.
                            if(string.IsNullOrEmpty(stringValue))
                            {
                                continue;
                            }

                            if (stringValue != null)
                            {
                                stringValue = stringValue.TrimStart(new[] { '\u200E', '\u200F' });
                            }

                            metaDataProps.Add($"Property [{key}]: {value} | {stringValue} ({timer.ElapsedMilliseconds} ms)");
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }

                // With no surviving properties the join yields an empty string.
                string allProperties = string.Join(Environment.NewLine, metaDataProps.ToArray());
                return allProperties;
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Same output shape as GetAllProperties but built on raw COM calls: it creates an
        /// IShellItem2 from the parsing name, enumerates the store's keys and prints each raw
        /// value. Every error is swallowed, so the result holds whatever lines were collected
        /// before a failure, possibly an empty string.
        /// </summary>
        public static string GetAllProperties3(string filePath)
        {
            List<string> metaDataProps = new List<string>();
            try
            {
                IShellItem2 item = null;
                IPropertyStore propStore = null;
                try
                {
                    // Get shell item and property store
                    var hr = Shell32.SHCreateItemFromParsingName(filePath, null, typeof(IShellItem2).GUID, out object o);
                    // A non-success HRESULT ends the attempt; the throw is caught below and the
                    // method returns an empty result.
                    if (hr != HRESULT.S_OK) throw new Exception("Failed to create IShellItem2.");
                    item = (IShellItem2)o;

                    // Flag 0 asks for the default property store.
                    propStore = item.GetPropertyStore(0, typeof(IPropertyStore).GUID);
                    if (hr != HRESULT.S_OK) throw new Exception("Failed to get IPropertyStore.");

                    var keys = propStore.EnumKeys();
                    foreach (var key in keys)
                    {
                        try
                        {
                            var timer = new Stopwatch();
                            timer.Start();

                            var value = propStore.GetValue(key);

                            // Keys whose raw value comes back null are skipped.
                            if (value == null) continue;

                            metaDataProps.Add($"Property [{key}]: {value?.ToString()}  ({timer.ElapsedMilliseconds} ms)");
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // Releases the COM references in the reverse order of acquisition; the null
                    // checks cover failures that happen before either object was obtained.
                    if (propStore != null) Marshal.ReleaseComObject(propStore);
                    if (item != null) Marshal.ReleaseComObject(item);

                }
            }
            catch
            {
            }

            string allProperties = string.Join(Environment.NewLine, metaDataProps.ToArray());
            return allProperties;
        }



        /// <summary>
        /// Formats each System property for display through its property description and joins the
        /// results with newlines. Each kept key adds two lines: one labelled with the key and
        /// timing, and one holding only the formatted value.
        /// </summary>
        public static string GetAllProperties4(string filePath)
        {
            List<string> metaDataProps = new List<string>();
            
                IPropertyStore propStore = null;

            GETPROPERTYSTOREFLAGS flags = GETPROPERTYSTOREFLAGS.GPS_DEFAULT;

            using (var file = new ShellItem(filePath))
            {
                try
                {
                    // Reaches the underlying COM interface of the Vanara ShellItem so that
                    // GetPropertyStore can be called with explicit flags.
                    var shellItem = (IShellItem2)file.IShellItem;
                    propStore = shellItem.GetPropertyStore(flags, typeof(IPropertyStore).GUID);

                    var keys = propStore.EnumKeys();

                    foreach (var key in keys)
                    {
                        // Skips the thumbnail stream key, because reading it is slow.
                        if (key.ToString() == "System.ThumbnailStream")  // this takes way too much time
                            continue;

                        // Only keys whose string form starts with System are processed; all other
                        // keys are skipped.
                        if (!key.ToString().StartsWith("System"))
                            continue;

                        if (key.ToString() == "Vanara.PInvoke.Ole32.PROPERTYKEY")
                            continue;

                        var timer = new Stopwatch();
                        timer.Start();

                        try
                        {
                            // The PROPVARIANT is disposed on every path, including the continue
                            // below, because the using blocks unwind before the loop moves on.
                            using (var value = new PROPVARIANT())
                            {
                                propStore.GetValue(key, value);

                                using (var description = PropertyDescription.Create(key))
                                {
                                    // With no registered description the value is null and the key
                                    // is skipped by the check that follows.
                                    string stringValue = description?.FormatForDisplay(value);

                                    if(string.IsNullOrEmpty(stringValue))
                                    {
                                        continue;
                                    }

                                    metaDataProps.Add($"Property [{key}]: {stringValue}  ({timer.ElapsedMilliseconds} ms)");
                                    metaDataProps.Add(stringValue);
                                }
                            }
                        } catch(Exception ex)
                        {
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // Only the store is released here; the ShellItem is disposed by the enclosing
                    // using.
                    if (propStore != null) Marshal.ReleaseComObject(propStore);

                }
            }

            string allProperties = string.Join(Environment.NewLine, metaDataProps.ToArray());
            return allProperties;
        }

        /// <summary>
        /// Returns formatted display strings in the same order as the requested keys, one entry per
        /// key, and an entry is null when the key has no property description. properties must not
        /// be null, since its Count is read before the try. If any step throws, the list holds only
        /// the values gathered before the failure and so can be shorter than the key list.
        /// </summary>
        public static IList<object> GetFileProperties(ShellItem folderItem, List<PROPERTYKEY> properties)
        {

            List<object> propertyValues = new List<object>(capacity: properties.Count);
            GETPROPERTYSTOREFLAGS flags = GETPROPERTYSTOREFLAGS.GPS_DEFAULT;

            IPropertyStore propStore = null;


            try
            {
                var keys = properties.ToArray();

                var shellItem = (IShellItem2)folderItem.IShellItem;
                // Asks the shell for a store restricted to exactly these keys, which avoids
                // loading every property of the item.
                propStore = shellItem.GetPropertyStoreForKeys(keys, (uint)properties.Count, flags, typeof(IPropertyStore).GUID);

                foreach (var key in properties)
                {
                    var propertyKey = key;
                    using (var propVariant = new PROPVARIANT())
                    {
                        // The value is read into the PROPVARIANT and then formatted by the
                        // description, so the result is the same text the shell would display.
                        propStore.GetValue(propertyKey, propVariant);

                        using (var description = PropertyDescription.Create(propertyKey))
                        {
                            string columnValue = description?.FormatForDisplay(propVariant);

                            propertyValues.Add(columnValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (propStore != null) Marshal.ReleaseComObject(propStore);
            }

            return propertyValues;
        }


        /// <summary>
        /// Fills each entry's Text in fileMetadata.metaEntry with the formatted value of that
        /// entry's key, changing the entries in place and returning nothing. On a failure, entries
        /// handled before it keep their new text and the rest keep their old text.
        /// </summary>
        public static void GetFileMetadata(ShellItem folderItem, FileMetadata fileMetadata)
        {
            GETPROPERTYSTOREFLAGS flags = GETPROPERTYSTOREFLAGS.GPS_DEFAULT;

            IPropertyStore propStore = null;


            try
            {

                var keys = fileMetadata.metaEntry.Select(x => x.Value.PropertyKey).ToArray();
                // The count passed to GetPropertyStoreForKeys must match the number of keys in the
                // array, so both are taken from the same collection.
                var keyCount = fileMetadata.metaEntry.Count();

                var shellItem = (IShellItem2)folderItem.IShellItem;
                propStore = shellItem.GetPropertyStoreForKeys(keys, (uint)keyCount, flags, typeof(IPropertyStore).GUID);

                foreach (var kvp in fileMetadata.metaEntry)
                {
                   
                    using (var propVariant = new PROPVARIANT())
                    {
                        var x = kvp.Value;
                        var propertyKey = x.PropertyKey;

                        propStore.GetValue(propertyKey, propVariant);

                        using (var description = PropertyDescription.Create(propertyKey))
                        {
                            var columnValue = description?.FormatForDisplay(propVariant);
                            // A key with no description sets Text to null.
                            x.Text = columnValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (propStore != null) Marshal.ReleaseComObject(propStore);
            }
        }



        /// <summary>
        /// Reads one property by format ID string and property ID. The GUID string must parse,
        /// otherwise the Guid constructor throws FormatException. It returns N/A when the key has
        /// no registered description, and otherwise whatever string the store formats, which can be
        /// null.
        /// </summary>
        public static String GetColumnOfFile(string filePath, string guid, uint id)
        {
            using (var item = new ShellItem(filePath))
            {
                var key = new PROPERTYKEY(new Guid(guid), id);

                ShellItemPropertyStore s = item.Properties;

                var p=PropertyStore.GetPropertyDescription(key);

                // The string is read before the description check, so any exception from reading
                // it still propagates even for keys that have no description.
                string ret = s.GetPropertyString(key);

                if (p == null)
                {
                    return "N/A";
                }

                return ret;
            }

        }

        /// <summary>
        /// Resolves a canonical name through the table; a name not found returns
        /// default(PROPERTYKEY).
        /// </summary>
        public static PROPERTYKEY GetPropertyKey(string key)
        {
            bool x=ColumnsDict.TryGetValue(key, out ColumnData cd);

            if (x == false)
                return default;

            return cd.PropertyKey;
        }
        /// <summary>
        /// Looks up a canonical name in the table and returns the property as text: the raw value
        /// if it is already a string, otherwise the shell's formatted string. It returns null both
        /// for a name missing from the table and for a property the item does not have.
        /// </summary>
        public static string GetColumnOfFile(ShellItem shellItem , string column)
        {
            bool x = ColumnsDict.TryGetValue(column, out ColumnData cd);

            if (x == false)
                return null;

            PROPERTYKEY key = cd.PropertyKey;

            bool s = shellItem.Properties.TryGetValue(key,out object c);

            if(s == true)
            {
                string stringValue = c as string;
                if (stringValue != null)
                {
                    return stringValue;
                }

                string stringValue2 = shellItem.Properties.GetPropertyString(key);
                return stringValue2;
            } else
            {
                return null;
            }

            
        }



        /// <summary>
        /// Returns the property as an unsigned number when the raw value is an int or a uint, and 0
        /// for an unknown name, a missing property or any other type. An int is cast without a
        /// check, so -1 would become 4294967295.
        /// </summary>
        public static uint GetColumnOfFileAsNumber(ShellItem shellItem, string column)
        {
            bool x = ColumnsDict.TryGetValue(column, out ColumnData cd);

            if (x == false)
                return 0;

            PROPERTYKEY key = cd.PropertyKey;

            bool s = shellItem.Properties.TryGetValue(key, out object c);

            if (s == true && c is int y)
            {
                var v = (uint)y;
                return v; 
            }


                // When TryGetValue fails, c does not hold a uint, so this test fails and the
                // method falls through to 0.
                if (c is uint value)
            {
                var v = (uint)value;
                return v;
            }

            return 0;
         

        }


        /// <summary>
        /// Maps a uint property value to a one-character string: 1, 2 and 3 each get their own
        /// character, and every other value, including 4 and 10, gets the default one. A missing
        /// property or a value that is not a uint gives an empty string.
        /// </summary>
        public static String GetColumnOfFile2(string filePath, string guid, uint id)
        {
            using (var item = new ShellItem(filePath))
            {
                var key = new PROPERTYKEY(new Guid(guid), id);

                if (item.Properties.TryGetValue(key, out object c))
                {
                    if (c is uint value)
                    {
                        string metadataText = "";

                        switch (value)
                        {
                            case 1:
                                metadataText = "\uE753";
                                break;
                            case 2:
                                metadataText = "\uE73E";
                                break;
                            case 3:
                                metadataText = "\uE840";
                                break;
                            case 4:
                                metadataText = "\uE895";
                                break;
                            case 10:
                                metadataText = "\uE895";
                                break;
                            default:
                                metadataText = "\uE895";
                                break;
                        }

                        return metadataText;
                    }

                }
            }
            return "";
        }

        #region ToHuman

        /// <summary>
        /// Formats a length in milliseconds. For example 500 gives less-than-one plus the short
        /// seconds label, 75000 gives 1:15, and 3725000 gives 1:02:05.
        /// </summary>
        static internal string LengthToHumanReadable(int length)
        {
            string metadataText = "";

            TimeSpan t = TimeSpan.FromMilliseconds(length);

            // TotalSeconds is used here so that any length under one second, including 0, takes
            // the short-label branch.
            if (t.TotalSeconds < 1)
            {
                metadataText = "<1\u200A" + Properties.Resources.AgeSecondShort;
            }
            else if (t.Hours == 0)
            {
                metadataText = $@"{t:m\:ss}";
            }
            else
            {
                metadataText = $@"{t:h\:mm\:ss}";

            }

            return metadataText;
        }
        /// <summary>
        /// Same formatting for text that TimeSpan.TryParse accepts; for example 00:01:15 becomes
        /// 1:15. Text that does not parse is returned unchanged.
        /// </summary>
        static internal string LengthToHumanReadable(string length)
        {
           if(TimeSpan.TryParse(length, out TimeSpan t))
            {   
                if (t.TotalSeconds < 1)
                {
                    length = "<1\u200A" + Properties.Resources.AgeSecondShort;
                }
                else if (t.Hours == 0)
                {
                    length = $@"{t:m\:ss}";
                }
                else
                {
                    length = $@"{t:h\:mm\:ss}";

                }
            }

            return length;
        }

        /// <summary>
        /// Formats bits per second. For example 6000000 gives 6 mbps, 1500000 gives 1.5 mbps,
        /// 128000 gives 128 kbps and 500 gives 0.5 kbps, each with a hair space before the unit; 0
        /// gives an empty string.
        /// </summary>
        static internal string BitrateToHuman(uint b)
        {
            if (b == 0)
                return "";

            // The comparisons are strict, so exactly 5000000 falls to the next branch and shows 5,
            // and exactly 1000000 shows as 1000 kbps.
            if (b > 5000000)
                return (b / 1000000.0).ToString("#") + "\u200Ambps";

            if (b > 1000000)
                return (b / 1000000.0).ToString("#.#") + "\u200Ambps";

            if (b > 100000)
                return (b / 1000.0).ToString("#") + "\u200Akbps";

            // The 0.# pattern keeps a leading zero, so values under 1000 show as 0.x instead of an
            // empty number.
            return (b / 1000.0).ToString("0.#") + "\u200Akbps";
        }

  

        #endregion

    }
}
