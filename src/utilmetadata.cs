using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Linq;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.Interop;
using Jam.Shell;
using System.Security.Policy;

namespace Melratra
{
    /// <summary>
    /// Reads photo metadata through the WPF decoder, using raw EXIF IFD paths as fallbacks, and
    /// reads GPS text from the Windows shell.
    /// </summary>
    static class UtilMetadata
    {
        /// <summary>
        /// Lower-case extensions without the dot, compared exactly and case-sensitively.
        /// </summary>
        static string[] MetadataSuportedFormatsArray = { "jpg", "tif", "tga", "cr2", "raw", "nef", "png", "bmp", "jpeg", "tiff" };

        public static Boolean isMetadataSupported(String FileType)
        {
            if (Array.IndexOf(MetadataSuportedFormatsArray, FileType) > -1)
                return true;

            return false;
        }

        public static object GetMetadataValue(BitmapMetadata bitmapMetadata, string metadataQuery)
        {
            if (bitmapMetadata == null)
                return null;

            // Callers pass the short name: "ISOSpeed" becomes "System.Photo.ISOSpeed".
            metadataQuery = "System.Photo." + metadataQuery;

            // ContainsQuery is checked first so that an absent item yields null.
            return bitmapMetadata.ContainsQuery(metadataQuery) ? bitmapMetadata.GetQuery(metadataQuery) : null;
        }

        public static T GetMetadataValue<T>(BitmapMetadata bitmapMetadata, string metadataQuery)
        {
            if (bitmapMetadata == null)
                return default(T);

            var value = GetMetadataValue(bitmapMetadata, metadataQuery);
            // Only an exact runtime type matches. A value stored as another numeric type returns
            // default(T), so a double read gives 0 both when the value is missing and when its
            // type differs.
            if (value != null && value.GetType() == typeof(T))
                return (T)value;

            return default(T);
        }

        public static string GetMetadataText(BitmapMetadata bitmapMetadata, string metadataQuery)
        {
            if (bitmapMetadata == null)
                return null;

            var value = GetMetadataValue(bitmapMetadata, metadataQuery);
            // Null only for null metadata. A missing item gives an empty string.
            return value == null ? string.Empty : value.ToString();
        }
        /// <summary>
        /// Takes the full query path unchanged, for raw IFD paths that have no System.Photo name.
        /// </summary>
        public static object GetMetadataValueGeneral(BitmapMetadata bitmapMetadata, string metadataQuery)
        {
            if (bitmapMetadata == null)
                return null;

            return bitmapMetadata.ContainsQuery(metadataQuery) ? bitmapMetadata.GetQuery(metadataQuery) : null;
        }

        /// <summary>
        /// Reads an unsigned rational number and converts it to the corresponding double value.
        /// The numerator occupies the lower 32 bits and the denominator, shifted 32 bits to the left.
        /// </summary>
        /// <param name="metadata">The metadata reader of a bitmap.</param>
        /// <param name="query">Metadata query specifying the location and type of the requested object.</param>
        /// <returns>The double value of the rational number or null if it was not defined.</returns>
        public static double? ReadUnsignedRational(this BitmapMetadata metadata, string query)
        {
            ulong? rawUnsignedRational = metadata.ReadULong(query);
            return rawUnsignedRational.HasValue
                ? ConvertToUnsignedRational(rawUnsignedRational.Value)
                : (double?)null;
        }

        /// <summary>
        /// Convert an 64-bit unsigned rational number to the corresponding double value.
        /// The numerator occupies the lower 32 bits and the denominator, shifted 32 bits to the left.
        /// </summary>
        /// <param name="value">The 64-Bit unsigned rational number which shall be converted.</param>
        /// <returns>The double value of the rational number.</returns>
        public static double ConvertToUnsignedRational(ulong value)
        {
            // Example: 0x0000000A00000001 has numerator 1 and denominator 10, giving 0.1. The
            // division is done in double, so a zero denominator gives Infinity or NaN rather than
            // an exception.
            return (value & 0xFFFFFFFF) / (double)((value & 0xFFFFFFFF00000000) >> 32);
        }

        /// <summary>
        /// Reads an <code>unsigned long</code> (64-Bit) from the <see cref="BitmapMetadata"/>.
        /// </summary>
        /// <param name="metadata">The metadata reader of a bitmap.</param>
        /// <param name="query">Metadata query specifying the location and type of the requested object.</param>
        ///<exception cref="InvalidCastException">Thrown if the result isn´t compatible with an unsigned long.</exception>
        /// <returns>The object at the specified query, or <c>null</c> if the query wasn’t understood, or that particular item didn’t exist.</returns>
        public static ulong? ReadULong(this BitmapMetadata metadata, string query)
        {
            return metadata == null ? null : (ulong?)metadata.ReadObject(query);
        }

        /// <summary>
        /// Gets the item at the specified query within the metadata information.
        /// </summary>
        /// <param name="metadata">The metadata reader of a bitmap.</param>
        /// <param name="query">Metadata query specifying the location and type of the requested object.</param>
        /// <returns>
        /// The object at the specified query, or <c>null</c> if the query wasn’t understood, or that particular item didn’t exist.
        /// </returns>
        private static object ReadObject(this BitmapMetadata metadata, string query)
        {
            if (metadata == null)
                return null;

            return metadata.ContainsQuery(query) ? metadata.GetQuery(query) : null;
        }

        /// <summary>
        /// Reads an signed rational number and converts it to the corresponding double value for displaying.
        /// The numerator occupies the lower 32 bits and the denominator, shifted 32 bits to the left.
        /// Will return empty string if it can not parse result
        /// </summary>
        /// <param name="metadata">The metadata reader of a bitmap.</param>
        /// <param name="query">Metadata query specifying the location and type of the requested object.</param>
        /// <returns>The text of the double value of the rational number, or an empty string if it was not defined.</returns>
        public static string ReadSignedRational(this BitmapMetadata metadata, string query)
        {
            if (metadata == null)
                return null;

            var rawSignedRational = metadata.ReadLong(query);
            // Example: a raw value of (2 << 32) | 28 gives 28 / 2 = 14.
            var value = rawSignedRational.HasValue
                ? (double?)(unchecked((int)(rawSignedRational.Value & 0xFFFFFFFF)) / (double)((rawSignedRational.Value & (long)0X7FFFFFFF00000000) >> 32))
                : null;
            // ToString uses the current culture, so 2.8 may come out as "2,8". Callers parse the
            // text back with Double.TryParse, which also uses the current culture.
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Reads an signed rational number and converts it to the corresponding double value.
        /// The numerator occupies the lower 32 bits and the denominator, shifted 32 bits to the left.
        /// Will return null if it can not parse result
        /// </summary>
        /// <param name="metadata">The metadata reader of a bitmap.</param>
        /// <param name="query">Metadata query specifying the location and type of the requested object.</param>
        /// <returns>The double value of the rational number or null if it was not defined.</returns>
        public static double? ReadSignedRationalAsDouble(this BitmapMetadata metadata, string query)
        {
            if (metadata == null)
                return null;

            var rawSignedRational = metadata.ReadLong(query);
            var value = rawSignedRational.HasValue
                ? (double?)(unchecked((int)(rawSignedRational.Value & 0xFFFFFFFF)) / (double)((rawSignedRational.Value & (long)0X7FFFFFFF00000000) >> 32))
                : null;
            return value;
        }

        /// <summary>
        /// Reads an <code>signed long</code> (64-Bit) from the <see cref="BitmapMetadata"/>.
        /// </summary>
        /// <param name="metadata">The metadata reader of a bitmap.</param>
        /// <param name="query">Metadata query specifying the location and type of the requested object.</param>
        ///<exception cref="InvalidCastException">Thrown if the result isn´t compatible with a signed long.</exception>
        /// <returns>The object at the specified query, or <c>null</c> if the query wasn’t understood, or that particular item didn’t exist.</returns>
        public static long? ReadLong(this BitmapMetadata metadata, string query)
        {
            return metadata == null ? null : (long?)metadata.ReadObject(query);
        }

        /// <summary>
        /// Never returns null. On any failure the returned object has isValid false, and
        /// MetadataBlock then draws nothing.
        /// </summary>
        public static cMetadataImage GetMeta(String mypath)
        {
            cMetadataImage info = new cMetadataImage();

            // Values are collected in locals and copied into info only at the end, so every early
            // exit returns a result with isValid false. colorSpace and DateTaken are the
            // exceptions, because they are set on info directly.
            String bridgeText = "";
            String ISO = "";
            String focalLength = "";
            String exposureBias = "";
            String exposure = "";
            String DPI = "";
            String Flash = "";
            String resolution = "";
            Boolean isValid = false;



            try
            {
                // A missing or locked file throws here, and the outer catch handles it.
                using (FileStream fileStream = System.IO.File.Open(mypath, FileMode.Open, FileAccess.Read))
                {
                    // With BitmapCacheOption.None, frame and metadata access reads from the
                    // stream, so every read stays inside this using block.
                    BitmapDecoder bitmapDecoder = BitmapDecoder.Create(fileStream, BitmapCreateOptions.None, BitmapCacheOption.None);

                    int iFrameCount = 0;

                    try
                    {

                        // Only the first frame is read, e.g. the first page of a multi-page TIFF.
                        BitmapFrame frame = bitmapDecoder.Frames[0];
                        BitmapMetadata bitmapMetadata = (BitmapMetadata)frame.Metadata; // "jpeg", "png", and "bmp" return null;

                        // Returning here also skips the GPS lookup below.
                        if (bitmapMetadata == null)
                            return info;

                        // GET FORMAT, EXIF DEPTH
                        try
                        {

                            PixelFormat pf = frame.Format;

                            // Three formats get short names. Any other format shows as its
                            // upper-cased format name.
                            if (pf == PixelFormats.Cmyk32)
                                info.colorSpace = "CMYK";

                            else if (pf == PixelFormats.Bgr24)
                                info.colorSpace = "RGB";

                            else if (pf == PixelFormats.Bgr32)
                                info.colorSpace = "RGB+A";

                            else
                                info.colorSpace = pf.ToString().ToUpper();

                            // Width first, e.g. "4000 x 3000".
                            resolution = frame.PixelWidth.ToString() + " x " + frame.PixelHeight.ToString();

                        }
                        catch (Exception e)
                        {
                            Telemetry.TrackException(e);
                            MessageBox.Show(e.ToString());
                        }

                        // GET ISO
                        try
                        {

                            // Each value below has its own try, so one failing query leaves the
                            // others readable. A raw IFD fallback query runs only when the
                            // System.Photo read left the value empty.
                            ISO = GetMetadataText(bitmapMetadata, "ISOSpeed");

                            if (!String.IsNullOrWhiteSpace(ISO))
                            {
                                ISO = "ISO " + ISO;
                                isValid = true;
                            }
                        }
                        catch
                        {
                            // eat
                        }
                        if (String.IsNullOrWhiteSpace(ISO))
                        {

                            try
                            {

                                // The fallback reads the raw EXIF path as a rational, and its text
                                // follows the current culture's number format.
                                var isoValue = bitmapMetadata.ReadSignedRational("/ifd/{ushort=34665}/{ushort=34855}");
                                if (!String.IsNullOrWhiteSpace(isoValue))
                                {
                                    ISO = "ISO " + isoValue;
                                    isValid = true;
                                }

                            }
                            catch
                            {
                                // eat
                            }
                        }


                        // GET SHUTTER

                        try
                        {

                            // A missing exposure time reads as 0 and shows as empty. Below 1 s the
                            // time shows as a reciprocal truncated to an integer, e.g. 0.125 →
                            // "1/8s". Otherwise it shows with one decimal, e.g. 2.5 → "2.5s".
                            var exposureTime = GetMetadataValue<double>(bitmapMetadata, "ExposureTime");
                            exposure = exposureTime == 0 ? "" : exposureTime < 1 ? string.Format("1/{0}s", (int)(1 / exposureTime)) : string.Format("{0:0.0}s", exposureTime);
                            // Reached whenever the read does not throw, including when the value
                            // is missing, so any image with metadata counts as valid from here on.
                            isValid = true;
                        }
                        catch
                        {
                            // eat
                        }
                        if (String.IsNullOrWhiteSpace(exposure))
                        {

                            try
                            {

                                // The boxed value must be a ulong for the cast below. Any other
                                // type throws, and the catch swallows it.
                                var exposureProgramValue = GetMetadataValueGeneral(bitmapMetadata, "/ifd/{ushort=34665}/{ushort=33434}");
                                if (exposureProgramValue != null)
                                {
                                    // This is the reciprocal of numerator / denominator, so a
                                    // stored 1/250 gives "1/250". The "#" format rounds to a whole
                                    // number, and this path adds no "s".
                                    double result = 1 / ConvertToUnsignedRational((ulong)exposureProgramValue);
                                    var ss = "1/" + result.ToString("#");

                                    if (!String.IsNullOrWhiteSpace(ss))
                                        exposure = ss;

                                    isValid = true;
                                }
                            }
                            catch
                            {
                                // eat 
                            }
                        }


                        // GET FSTOP
                        try
                        {

                            bridgeText = GetMetadataText(bitmapMetadata, "FNumber");
                            if (!string.IsNullOrWhiteSpace(bridgeText))
                            {
                                // Only this primary path adds the "F" prefix. The fallback below
                                // stores the number alone.
                                bridgeText = "F" + cHelper.FormatToXDecimals(bridgeText, 2);
                            }
                            // Set even when FNumber is absent.
                            isValid = true;
                        }
                        catch
                        {
                            // eat
                        }
                        if (String.IsNullOrWhiteSpace(bridgeText))
                        {

                            try
                            {

                                // The raw query checks that the value exists before the same path
                                // is read as a rational.
                                var fnumberValue = GetMetadataValueGeneral(bitmapMetadata, "/ifd/{ushort=34665}/{ushort=33437}");
                                if (fnumberValue != null)
                                {
                                    var fstopValue = bitmapMetadata.ReadSignedRational("/ifd/{ushort=34665}/{ushort=33437}");
                                    if (!string.IsNullOrWhiteSpace(fstopValue))
                                    {
                                        bridgeText = cHelper.FormatToXDecimals(fstopValue, 2);
                                    }

                                    isValid = true;
                                }
                            }
                            catch
                            {
                                // eat
                            }
                        }


                        // GET FOCAL LENGTH

                        try
                        {

                            focalLength = GetMetadataText(bitmapMetadata, "FocalLength");
                            if (!string.IsNullOrWhiteSpace(focalLength))
                            {
                                // Both paths append "mm" after formatting to one decimal.
                                focalLength = cHelper.FormatToXDecimals(focalLength, 1);
                                focalLength += "mm";
                                isValid = true;
                            }
                        }
                        catch
                        {
                            // eat
                        }
                        if (string.IsNullOrWhiteSpace(focalLength))
                        {

                            try
                            {

                                var readValue = bitmapMetadata.ReadSignedRational("/ifd/{ushort=34665}/{ushort=37386}");
                                if (!string.IsNullOrWhiteSpace(readValue))
                                {
                                    focalLength = cHelper.FormatToXDecimals(readValue, 1);
                                    focalLength += "mm";
                                    isValid = true;
                                }
                            }
                            catch
                            {
                                // eat
                            }
                        }


                        // GET EXP COMP
                        try
                        {
                            String readValue = GetMetadataText(bitmapMetadata, "ExposureBias");

                            Double bias = 0;
                            // A failed parse leaves 0, and zero bias counts as absent, so 0 EV is
                            // never stored.
                            Double.TryParse(readValue, out bias);

                            if (bias != 0)
                            {
                                // "0.##" keeps at most two decimals, e.g. -0.6667 → "-0.67".
                                exposureBias = bias.ToString("0.##");
                                isValid = true;
                            }

                        }
                        catch
                        {
                            // eat
                        }
                        if (String.IsNullOrWhiteSpace(exposureBias))
                        {

                            try
                            {

                                var readValue = bitmapMetadata.ReadSignedRational("/ifd/{ushort=34665}/{ushort=37380}");
                                if (!string.IsNullOrWhiteSpace(readValue))
                                {
                                    Double bias = 0;
                                    Double.TryParse(readValue, out bias);

                                    if (bias != 0)
                                    {
                                        exposureBias = bias.ToString("0.##");
                                        isValid = true;
                                    }
                                }
                            }
                            catch
                            {
                                // eat
                            }
                        }


                        // GET DPI SCREEN

                        try
                        {

                            // Only the vertical DPI is shown, as a whole number, e.g. 72 → "72
                            // DPI".
                            DPI = frame.DpiY.ToString("#") + " DPI";

                            Flash = GetMetadataText(bitmapMetadata, "Flash");


                            isValid = true;

                        }
                        catch
                        {
                            // eat
                        }

                        // GET DATE TAKEN

                        try
                        {

                            // BitmapMetadata.DateTaken is a string parsed with the current
                            // culture. The raw IFD fallback runs only when this throws, not when
                            // DateTaken is null.
                            if (bitmapMetadata.DateTaken != null)
                                info.DateTaken = DateTime.Parse((String)(bitmapMetadata.DateTaken));
                        }
                        catch (Exception)
                        {
                            try
                            {

                                DateTime dateTimeEntry;

                                // A missing entry gives null here, so ToString throws and the date
                                // stays unset.
                                var dateTakenValue = GetMetadataValueGeneral(bitmapMetadata, "/ifd/{ushort=306}");
                                TryParseExifDateString(dateTakenValue.ToString(), out dateTimeEntry);

                                info.DateTaken = dateTimeEntry;
                            }
                            catch
                            {
                                // eat
                            }
                        }

                        // FIN GET DATE TAKEN
                    }

                    catch
                    {
                        // eat
                    }
                }

                try
                {
                    var extension = Path.GetExtension(mypath).ToLower();
                    // Matches only ".jpg" after lower-casing, so ".jpeg" files get no GPS lookup.
                    // This runs after the file stream is closed.
                    if (extension == ".jpg")
                    {
                        using (var browser = new ShellBrowser(mypath))
                        {
                            cGPSInfo gps = new cGPSInfo();

                            // The other four properties are read only when latitude text exists.
                            gps.Latitude = browser.GetColumnText(new SHCOLUMNID(new Guid("8727CFFF-4868-4EC6-AD5B-81B98521D1AB"), 100), false);
                            if (!string.IsNullOrWhiteSpace(gps.Latitude))
                            {
                                gps.Longitude = browser.GetColumnText(new SHCOLUMNID(new Guid("C4C4DBB2-B593-466B-BBDA-D03D27D5E43A"), 100), false);

                                gps.Altitude = browser.GetColumnText(new SHCOLUMNID(new Guid("827EDB4F-5B73-44A7-891D-FDFFABEA35CA"), 100), false);
                                gps.LatNS = browser.GetColumnText(new SHCOLUMNID(new Guid("029C0252-5B86-46C7-ACA0-2769FFC8E3D4"), 100), false);
                                gps.LongEW = browser.GetColumnText(new SHCOLUMNID(new Guid("33DCF22B-28D5-464C-8035-1EE9EFD25278"), 100), false);
                                // GPSInfo is assigned only here, so a non-null GPSInfo means
                                // latitude text was found.
                                gps.IsValid = true;
                                info.GPSInfo = gps;
                            }
                        }
                    }
                }
                catch { }

                info.mm = focalLength;
                info.F = bridgeText;
                info.Shutter = exposure;
                info.ExpComp = exposureBias;
                info.ISO = ISO;
                info.DPI = DPI;
                info.isValid = isValid;
                info.flash = Flash;
                info.resolution = resolution;

                return info;
            }
            catch { }
            return info;
        }

        public static bool TryParseExifDateString(string format, out DateTime dateTime)
        {
            // Unset EXIF dates start with "0000". Those, and empty input, give DateTime.MinValue
            // and false.
            if (String.IsNullOrEmpty(format) || format.StartsWith("0000"))
            {
                dateTime = DateTime.MinValue;
                return false;
            }
            // Expects year:month:day hour:minute:second. Missing or non-numeric parts throw
            // instead of returning false, so callers wrap this call in a try.
            string[] dte = format.Split(':', ' ');

            int year = int.Parse(dte[0]);
            int month = int.Parse(dte[1]);
            int day = int.Parse(dte[2]);
            int hour = int.Parse(dte[3]);
            int minute = int.Parse(dte[4]);
            int second = int.Parse(dte[5]);
            // Out-of-range parts, such as month 13, throw ArgumentOutOfRangeException.
            dateTime = new DateTime(year, month, day, hour, minute, second);

            return true;

        }



    }
}
