/*
 * Decodes an image's first frame with WPF's BitmapDecoder and builds a FileMetadata of display
 * strings. Resolution, colour space and DPI come from the frame itself. When the frame has
 * BitmapMetadata, focal length, shutter, aperture, ISO, exposure compensation, flash and date
 * taken come from that metadata. Most camera values are tried first through a named UtilMetadata
 * lookup and then, if that gives nothing, through a raw metadata query path, and are formatted
 * with units before being added. Try/catch blocks discard errors at several levels, so a failure
 * returns whatever was added so far. GetTotalResolution repeats the decoding to return width times
 * height.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;

namespace Melratra
{
    internal class MetadataHelperImage
    {
        /// <summary>
        /// Always returns a non-null FileMetadata typed as Image. A path that does not exist gives
        /// one with no elements.
        /// </summary>
        public static FileMetadata GetMeta(string path, bool requestFull)
        {
            FileMetadata result = new FileMetadata();
            result.GeneralFileType = GeneralFileTypes.Image;
            cMetadataImage meta = new cMetadataImage();

            if (!cHelperFiles.FileExists(path))
            {
                return result;
            }

            try
            {
                    // The file is opened read-only with FileShare.ReadWrite, so a file another
                    // process holds open for writing can still be read. With
                    // BitmapCacheOption.None the frame reads its data from the stream on demand,
                    // so every frame and metadata access must happen inside this using block.
                    using (Stream imageStreamSource = Alphaleonis.Win32.Filesystem.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        BitmapDecoder decoder = BitmapDecoder.Create(imageStreamSource, BitmapCreateOptions.None, BitmapCacheOption.None);
                        try
                        {

                            // Only the first frame is used for multi-frame formats. A file with no
                            // frames throws here, and the inner catch leaves the result with only
                            // its type set.
                            var currentFrame = decoder.Frames[0];
                            // Uses the multiplication sign with no spaces, for example
                            // "4000×3000".
                            meta.resolution = currentFrame.PixelWidth.ToString() + "×" + currentFrame.PixelHeight.ToString();
                            if (!requestFull)
                            {
                                result.Add(nameof(meta.resolution), new FileMetadataElement()
                                {
                                    Text = meta.resolution,
                                    MinWidth = MainSettings.MetadataColumnWidth * 1,
                                    TextAlign = System.Windows.TextAlignment.Right
                                });
                            }

                            result.Add(nameof(meta.resolution), new FileMetadataElement()
                            {
                                Text = meta.resolution,
                                MinWidth = MainSettings.MetadataColumnWidth * 1,
                                TextAlign = System.Windows.TextAlignment.Center
                            });

                            //Shows the colorspace.Since we’re working with digital images, it is easy to translate(i.e. convert) between the different colorspaces
                            var format = currentFrame.Format;
                            // Cmyk32 is shown as "CMYK". Other formats use their upper-cased
                            // PixelFormat name, for example "BGR24". The default format becomes an
                            // empty string.
                            if (format == System.Windows.Media.PixelFormats.Cmyk32) meta.colorSpace = "CMYK";
                            else meta.colorSpace = format.ToString().ToUpper();
                            if (meta.colorSpace.Equals("DEFAULT")) meta.colorSpace = string.Empty;

                            //Shows the current resolution of the image.When printing an image that is larger or smaller than the defined resolution in pixels / inch(PPI), the image is scaled to fit the paper size specified
                            meta.DPI = currentFrame.DpiY.ToString("# DPI");

                            // The colour space text starts with two no-break spaces.
                            result.Add("color space", new FileMetadataElement()
                            {
                                Text = "\u00A0\u00A0" + meta.colorSpace,
                                MinWidth = MainSettings.MetadataColumnWidth,
                                TextAlign = System.Windows.TextAlignment.Right
                            });

                            // DPI comes from DpiY only, formatted with "# DPI". For example, 300.0
                            // gives "300 DPI", while 0 gives " DPI" because # prints no digit for
                            // zero.
                            result.Add("dpi", new FileMetadataElement()
                            {
                                Text = meta.DPI,
                                MinWidth = MainSettings.MetadataColumnWidth * 1,
                                TextAlign = System.Windows.TextAlignment.Right
                            });

                            // If the frame has no metadata, the whole camera block is skipped and
                            // no camera elements are added. A metadata object that is not
                            // BitmapMetadata makes the cast throw, and the inner catch handles it.
                            var currentMeta = (BitmapMetadata)currentFrame.Metadata;
                            if (currentMeta != null)
                            {
                                // ISO
                                meta.ISO = UtilMetadata.GetMetadataText(currentMeta, "ISOSpeed");
                                if (!string.IsNullOrWhiteSpace(meta.ISO)) meta.ISO = "ISO " + meta.ISO;
                                string text = UtilMetadata.GetMetadataValueGeneral(currentMeta, @"/ifd/{ushort=34665}/{ushort=34855}")?.ToString();
                                // When the raw query has text, it replaces the named lookup, so
                                // the raw value wins if both exist.
                                if (!string.IsNullOrWhiteSpace(text)) meta.ISO = "ISO " + text;

                                // Shutter
                                try
                                {
                                    double metaExposureTime = UtilMetadata.GetMetadataValue<double>(currentMeta, "ExposureTime");
                                    // Zero clears the shutter text so the raw-query fallback below
                                    // runs. Values under 1 s become a truncated reciprocal, so 0.5
                                    // gives "1/", a hair space and "2". Longer exposures such as
                                    // 2.5 give "2.5", a hair space and "s".
                                    if (metaExposureTime == 0) meta.Shutter = null;
                                    else if (metaExposureTime < 1)
                                        meta.Shutter = string.Format("1/\u200A{0}", (Int32)(1.0 / metaExposureTime));
                                    else
                                        meta.Shutter = string.Format("{0:0.0}\u200As", metaExposureTime);
                                }
                                catch (Exception) { }
                                if (string.IsNullOrWhiteSpace(meta.Shutter))
                                {
                                    try
                                    {
                                        var metavalue = UtilMetadata.GetMetadataValueGeneral(currentMeta, @"/ifd/{ushort=34665}/{ushort=33434}");
                                        if (metavalue != null)
                                        {
                                            // The unboxing cast needs the raw value to be a boxed
                                            // ulong; any other type throws and the shutter stays
                                            // empty. Rationals above 1 are shown in seconds, and
                                            // others as a reciprocal rounded by the "#" format.
                                            var rational = UtilMetadata.ConvertToUnsignedRational((ulong)metavalue);
                                            if (rational > 1)
                                            {
                                                meta.Shutter = rational.ToString() + "\u200As";
                                            }
                                            else
                                            {
                                                meta.Shutter = "1/\u200A" + (1 / rational).ToString("#");
                                            }
                                        }
                                    }
                                    catch (Exception) { }
                                }

                                // F
                                meta.F = UtilMetadata.GetMetadataText(currentMeta, "FNumber");
                                // The aperture is shown to two decimals through
                                // cHelper.FormatToXDecimals. Unlike the shutter and focal length
                                // steps, this section is not wrapped in its own try. An exception
                                // here therefore reaches the inner catch, and none of the camera
                                // elements below are added.
                                if (!string.IsNullOrWhiteSpace(meta.F)) meta.F = "F " + cHelper.FormatToXDecimals(meta.F, 2);
                                if (string.IsNullOrWhiteSpace(meta.F))
                                {
                                    var metavalue = UtilMetadata.GetMetadataValueGeneral(currentMeta, @"/ifd/{ushort=34665}/{ushort=33437}");
                                    if (metavalue != null)
                                    {
                                        text = UtilMetadata.ReadSignedRational(currentMeta, @"/ifd/{ushort=34665}/{ushort=33437}");
                                        if (!string.IsNullOrWhiteSpace(text)) meta.F = "F " + cHelper.FormatToXDecimals(text, 2);
                                    }
                                }

                                // FocalLength
                                try
                                {
                                    meta.mm = UtilMetadata.GetMetadataText(currentMeta, "FocalLength");
                                    // Focal length uses one decimal followed by " mm". If the
                                    // named lookup is blank, the same formatting is applied to the
                                    // signed rational read from the raw path.
                                    if (!string.IsNullOrWhiteSpace(meta.mm)) meta.mm = cHelper.FormatToXDecimals(meta.mm, 1) + " mm";
                                }
                                catch { }
                                if (string.IsNullOrWhiteSpace(meta.mm))
                                {
                                    text = UtilMetadata.ReadSignedRational(currentMeta, @"/ifd/{ushort=34665}/{ushort=37386}");
                                    if (!string.IsNullOrWhiteSpace(text)) meta.mm = cHelper.FormatToXDecimals(text, 1) + " mm";
                                }

                                // Exposure Compensation
                                string ExposureBiasValue = UtilMetadata.GetMetadataText(currentMeta, "ExposureBias");
                                // Zero and unparsable text add nothing. For example, "-0.7" gives
                                // "-0.7 EV", and "0.333333" gives "0.33 EV" through the "0.##"
                                // format.
                                if (!string.IsNullOrEmpty(ExposureBiasValue) && ExposureBiasValue != "0")
                                {
                                    double num = 0;
                                    double.TryParse(ExposureBiasValue, out num);
                                    if (num != 0) meta.ExpComp = num.ToString("0.##") + " EV";
                                }
                                if (string.IsNullOrWhiteSpace(meta.ExpComp))
                                {
                                    text = UtilMetadata.ReadSignedRational(currentMeta, @"/ifd/{ushort=34665}/{ushort=37380}");
                                    if (!string.IsNullOrWhiteSpace(text) && text != "0")
                                    {
                                        double num = 0;
                                        double.TryParse(text, out num);
                                        // The fallback value gets no " EV" suffix, and values of
                                        // 10 or more are ignored.
                                        if (num != 0 && num < 10) meta.ExpComp = num.ToString("0.##");
                                    }
                                };

                                // Other
                                meta.flash = UtilMetadata.GetMetadataText(currentMeta, "Flash");

                                DateTime dtaken = DateTime.MinValue;
                                bool success = false;
                                // Date taken is tried first through BitmapMetadata.DateTaken with
                                // DateTime.TryParse, then through the raw query and
                                // UtilMetadata.TryParseExifDateString. DateTime.MinValue stays as
                                // the "no date" marker when both attempts fail.
                                if (currentMeta?.DateTaken != null)
                                {
                                    success = DateTime.TryParse(currentMeta.DateTaken, out dtaken);
                                }
                                if (!success)
                                {
                                    try
                                    {
                                        var dateTakenString = UtilMetadata.GetMetadataValueGeneral(currentMeta, @"/ifd/{ushort=306}");
                                        if (dateTakenString != null) success = UtilMetadata.TryParseExifDateString(dateTakenString.ToString(), out dtaken);
                                    }
                                    catch { }
                                }
                                if (success)
                                {
                                    meta.DateTaken = dtaken;
                                }

                                // These six camera elements are added even when their text is null
                                // or empty. Only the Date element below is conditional.
                                result.Add("focal length", new FileMetadataElement()
                                {
                                    Text = meta.mm,
                                    MinWidth = MainSettings.MetadataColumnWidth * 1,
                                    TextAlign = System.Windows.TextAlignment.Right
                                });

                                result.Add("Shutter", new FileMetadataElement()
                                {
                                    Text = meta.Shutter,
                                    MinWidth = MainSettings.MetadataColumnWidth * 1,
                                    TextAlign = System.Windows.TextAlignment.Right
                                });

                                result.Add("f", new FileMetadataElement()
                                {
                                    Text = meta.F,
                                    MinWidth = MainSettings.MetadataColumnWidth * 1,
                                    TextAlign = System.Windows.TextAlignment.Right
                                });

                                result.Add("ISO", new FileMetadataElement()
                                {
                                    Text = meta.ISO,
                                    MinWidth = MainSettings.MetadataColumnWidth * 1,
                                    TextAlign = System.Windows.TextAlignment.Right
                                });

                                result.Add("Exposure compensation", new FileMetadataElement()
                                {
                                    Text = meta.ExpComp,
                                    MinWidth = MainSettings.MetadataColumnWidth * 0.5,
                                    TextAlign = System.Windows.TextAlignment.Right
                                });

                                result.Add("Flash", new FileMetadataElement()
                                {
                                    Text = (string.IsNullOrWhiteSpace(meta.flash) || meta.flash.Equals("0") || meta.flash.Equals("16")) ? "" : ("⭍ " + meta.flash),
                                    MinWidth = MainSettings.MetadataColumnWidth * 0.5,
                                    TextAlign = System.Windows.TextAlignment.Right
                                });

                                // Date Taken
                                if (meta.DateTaken != DateTime.MinValue)
                                {
                                    // Uses the user's date and time format settings with
                                    // InvariantCulture, so any month or day names come out in
                                    // English.
                                    result.Add("Date", new FileMetadataElement()
                                    {
                                        Text = meta.DateTaken.ToString(
                                            Properties.Settings.Default.DateFormat + " " + Properties.Settings.Default.TimeFormat,
                                            CultureInfo.InvariantCulture),
                                        MinWidth = MainSettings.MetadataColumnWidth * 2,
                                        TextAlign = System.Windows.TextAlignment.Right
                                    });
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Returning inside the using block disposes the stream before the caller gets
                    // the result.
                    return result;
            }
            catch
            {

            }
            return result;
        }

        /// <summary>
        /// There is no existence check and no outer catch here. Failures to open the file or create
        /// the decoder propagate to the caller, and only a failure reading the frame returns 0. The
        /// product is computed in int before being widened to long.
        /// </summary>
        internal static long GetTotalResolution(string fullpath)
        {
            using (Stream imageStreamSource = Alphaleonis.Win32.Filesystem.File.Open(fullpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(imageStreamSource, BitmapCreateOptions.None, BitmapCacheOption.None);
                try
                {
                    var currentFrame = decoder.Frames[0];
                    return currentFrame.PixelWidth * currentFrame.PixelHeight;
                }
                catch (Exception) { }
                return 0;
            }
        }
    }
}
