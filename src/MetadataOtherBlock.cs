/*
 * Draws one line of extra detail for executables and shortcuts, with Left at the start and Right
 * right-aligned, from a cMetadataOther bound through the MetadataOther property. UtilMetadataOther
 * fills Left from shell property columns: two columns joined by a space for exe files, one column
 * for lnk files.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Melratra.Properties;
using Jam.Shell;
namespace Melratra
{
    class MetadataOtherBlock : FrameworkElement
    {
        public static readonly DependencyProperty MetadataOtherProperty = DependencyProperty.Register(
            "MetadataOther",
            typeof(cMetadataOther),
            typeof(MetadataOtherBlock),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnMyDataChanged)));

        /// <summary>
        /// No height is set here; it stays unset until OnRender finds text, so an empty block takes
        /// no vertical space.
        /// </summary>
        public MetadataOtherBlock()
        {
            MinHeight = 0;
            MinWidth = 0;
            Binding binding = new Binding("MetadataOther");
            binding.Mode = BindingMode.OneWay;
            binding.AsyncState = true;
            VerticalAlignment = VerticalAlignment.Top;
            BindingOperations.SetBinding(this, MetadataOtherProperty, binding);
        }

        public cMetadataOther MetadataOther
        {
            get { return (cMetadataOther)GetValue(MetadataOtherProperty); }
            set { SetValue(MetadataOtherProperty, value); }
        }

        private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (MetadataOther == null)
            {
                return;
            }

            double availableWidth = ActualWidth;
            Brush textBrush = (Brush)Application.Current.TryFindResource("TextSecondaryBrush");
            textBrush.Freeze();
            double fontSize = Settings.Default.ItemFontSize;

            // When Left is null or whitespace, nothing is drawn and Height is not changed.
            if (string.IsNullOrWhiteSpace(MetadataOther.Left) && string.IsNullOrWhiteSpace(MetadataOther.Left))
            {
                return;
            }

            double lineHeight = Settings.Default.ItemFontSize * (4.0 / 3.0);
            // Setting Height during rendering sizes the block to one line, font size times 4/3,
            // once there is text to show.
            Height = lineHeight;

            FormattedText leftText = new FormattedText(MetadataOther.Left, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                cHelper.TypefaceGlobal, fontSize, textBrush, null, TextFormattingMode.Display);
            if (lineHeight < 1)
            {
                return;
            }
            drawingContext.DrawText(leftText, new Point(0, 0));

            FormattedText rightText = new FormattedText(MetadataOther.Right, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                cHelper.TypefaceGlobal, fontSize, textBrush, null, TextFormattingMode.Display);
            // Right ends 4 px short of the right edge.
            drawingContext.DrawText(rightText, new Point(availableWidth - rightText.Width - 4, 0));
        }
    }

    public class cMetadataOther
    {
        public string Left { get; set; }
        public string Right { get; set; }
    }

    static internal class UtilMetadataOther
    {
        /// <summary>
        /// Only lowercase exe and lnk, without a leading dot.
        /// </summary>
        static string[] MetadataSuportedFormatsArray = new string[] { "exe", "lnk" };

        static public bool isMetadataSupported(string FileType)
        {
            if (Array.IndexOf(MetadataSuportedFormatsArray, FileType) > -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Left and Right start empty so FormattedText never receives null; other file types return
        /// this empty object, and any shell error returns null.
        /// </summary>
        static public cMetadataOther GetMeta(string mypath, string filetype)
        {
            cMetadataOther meta = new cMetadataOther();
            meta.Left = "";
            meta.Right = "";

            try
            {
                using (var sh = new ShellBrowser(mypath))
                {
                    if (filetype == "exe")
                    {
                        string companyName = sh.GetColumnText(new SHCOLUMNID(new Guid("0CEF7D53-FA64-11D1-A203-0000F81FEDEE"), 7), false);
                        string productName = sh.GetColumnText(new SHCOLUMNID(new Guid("0CEF7D53-FA64-11D1-A203-0000F81FEDEE"), 4), false);

                        // The two values are joined with a space, so when both columns are empty
                        // Left becomes a single space, which the whitespace check in OnRender
                        // treats as empty.
                        meta.Left = companyName + " " + productName;
                    }
                    else if (filetype == "lnk")
                    {
                        string target = sh.GetColumnText(new SHCOLUMNID(new Guid("B9B4B3FC-2B51-4A42-B5D8-324146AFCF25"), 2), false);

                        meta.Left = target;
                    }
                }
            }
            catch
            {
                return null;
            }

            return meta;
        }
    }
}
