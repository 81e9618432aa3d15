/*
 * Draws a single line of audio properties for a list item from a cMetadataAudio bound through the
 * MetadataAudio dependency property. UtilMetadataAudio decides by extension whether such metadata
 * applies and fills the object with shell property column text. OnRender places the values at
 * fixed, font-scaled offsets with length right-aligned, and drops trailing fields that would run
 * into the length.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Melratra.Properties;

namespace Melratra
{
    class MetadataAudioBlock : FrameworkElement
    {
        /// <summary>
        /// AffectsRender makes every new value trigger OnRender.
        /// </summary>
        public static readonly DependencyProperty MetadataAudioProperty = DependencyProperty.Register(
            "MetadataAudio",
            typeof(cMetadataAudio),
            typeof(MetadataAudioBlock),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnMyDataChanged)));

        /// <summary>
        /// Binds MetadataAudio one way to the same-named property of the DataContext and fixes the
        /// height at one line, font size times 4/3, so font size 12 gives 16.
        /// </summary>
        public MetadataAudioBlock()
        {
            MinHeight = 0;
            MinWidth = 0;
            Binding binding = new Binding("MetadataAudio");
            binding.Mode = BindingMode.OneWay;
            binding.AsyncState = true;
            Height = Settings.Default.ItemFontSize * (4.0 / 3.0);
            VerticalAlignment = VerticalAlignment.Top;
            BindingOperations.SetBinding(this, MetadataAudioProperty, binding);
        }

        public cMetadataAudio MetadataAudio
        {
            get { return (cMetadataAudio)GetValue(MetadataAudioProperty); }
            set { SetValue(MetadataAudioProperty, value); }
        }

        private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// All fields share the global typeface and Display text formatting.
        /// </summary>
        private static FormattedText CreateText(string text, double fontSize, Brush brush)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                cHelper.TypefaceGlobal, fontSize, brush, null, TextFormattingMode.Display);
        }

        /// <summary>
        /// Field starts advance 50 units per 10 points of font size; at size 12 the scale is 1.2,
        /// so fields start at 0, 60, 120 and 180.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (MetadataAudio == null)
            {
                return;
            }

            double column = 0;
            Brush textBrush = (Brush)Application.Current.TryFindResource("TextSecondaryBrush");
            // TextSecondaryBrush must resolve to a brush; it is frozen before drawing.
            textBrush.Freeze();
            double fontSize = Settings.Default.ItemFontSize;
            double scale = fontSize / 10;
            double availableWidth = ActualWidth;

            FormattedText sampleRate = CreateText(MetadataAudio.SampleRate, fontSize, textBrush);
            drawingContext.DrawText(sampleRate, new Point(column, 0));
            column += 50 * scale;

            FormattedText sampleSize = CreateText(MetadataAudio.SampleSize, fontSize, textBrush);
            drawingContext.DrawText(sampleSize, new Point(column, 0));

            //length is right aligned
            FormattedText length = CreateText(MetadataAudio.Length, fontSize, textBrush);
            // Length is created before channels and bitrate so its width can be reserved: each
            // later field is drawn only if it ends more than 10 px before where the length begins.
            drawingContext.DrawText(length, new Point(availableWidth - length.Width - 4, 0));
            column += 50 * scale;

            FormattedText channels = CreateText(MetadataAudio.Channels, fontSize, textBrush);
            if (column + channels.Width + length.Width + 10 < availableWidth)
            {
                drawingContext.DrawText(channels, new Point(column, 0));
            }
            else
            {
                // Once channels does not fit, bitrate is not drawn either.
                return;
            }
            column += 50 * scale;

            FormattedText bitrate = CreateText(MetadataAudio.Bitrate, fontSize, textBrush);
            if (column + bitrate.Width + length.Width + 10 < availableWidth)
            {
                drawingContext.DrawText(bitrate, new Point(column, 0));
            }
        }
    }

    /// <summary>
    /// Values are display strings as formatted by the shell and drawn as-is; Format is filled but
    /// never drawn by MetadataAudioBlock.
    /// </summary>
    public class cMetadataAudio
    {
        public string Format { get; set; }
        public string SampleRate { get; set; }
        public string SampleSize { get; set; }
        public string Bitrate { get; set; }
        public string Channels { get; set; }
        public string Length { get; set; }
    }

    static internal class UtilMetadataAudio
    {
        /// <summary>
        /// Lookup is exact and case-sensitive without a leading dot, so callers pass lowercase
        /// extensions such as "flac".
        /// </summary>
        static string[] MetadataSuportedFormatsArray = new string[] { "wav", "aac", "wma", "flac", "ogg", "aiff", "m4a" };

        static public bool isMetadataSupported(string FileType)
        {
            if (Array.IndexOf(MetadataSuportedFormatsArray, FileType) > -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each field is the display text of a shell property column. Any exception returns null
        /// rather than a partly filled object.
        /// </summary>
        static public cMetadataAudio GetMeta(string mypath)
        {

            cMetadataAudio returnValue = new cMetadataAudio();
            try
            {
                using (var sh = new Jam.Shell.ShellBrowser(mypath))
                {


                    returnValue.Channels = sh.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 7), false);
                    returnValue.Format = sh.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 10), false);
                    returnValue.SampleRate = sh.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 5), false);
                    returnValue.SampleSize = sh.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 6), false);
                    returnValue.Bitrate = sh.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 4), false);
                    var x = sh.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 44), false);
                    returnValue.Length = sh.GetColumnText(Jam.Shell.SHCOLUMNID.ShellColumnAudioLength,false);


                }
            }
            catch
            {
                return null;
            }

            return returnValue;
        }

    }
}
