/*
 * Describes one file-row layout: a list of RenderParams, one per field such as name, size or date,
 * plus icon and thumbnail settings. It persists through XML or JSON, while the cached field
 * references and layout flags are left out of both. UpdateReferences must run after FileLine1 is
 * filled or replaced, because UpdateVisibilities reads those references. UpdateVisibilities
 * measures sample text to set minimum widths, hides the fields that rank lowest in RemovalOrder
 * when space runs out, and gives the Name field whatever is left. UpdatePositions then assigns X
 * positions, and PositionsUpdated is raised. The last width is remembered so that repeated calls
 * with the same width do nothing until ForceUpdate or TempExpand clears it.
 */
using Jam;
using Jam.Shell;
using LiteDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using System.Xml.Serialization;
using Vanara;
using Microsoft.Win32;
using Melratra.Properties;

namespace Melratra
{
    [Serializable]
    public class FileViewDesign
    {
        public string ViewName { get; set; } = "";
        public FileViewTypes FileViewType;
        public HorizontalAlignment ItemHorizontalAlignment = HorizontalAlignment.Stretch;
        public double ItemWidth = 100;
        public double ItemHeight = -1;

        /// <summary>
        /// Order matters twice: UpdatePositions lays fields out in this order, and the
        /// Name-then-Metadata adjacency check depends on it.
        /// </summary>
        public List<RenderParams> FileLine1 = new List<RenderParams>();
        public RenderParamsImage IconParams = new RenderParamsImage();
        public RenderParamsImage ThumbParams = new RenderParamsImage();

        /// <summary>
        /// Shortcuts into FileLine1, set by UpdateReferences; each one stays null when its element
        /// is absent.
        /// </summary>
        [XmlIgnore][JsonIgnore] public RenderParams TextRenderBlockName;
        [XmlIgnore][JsonIgnore] public RenderParams TextRenderBlockExtension;
        [XmlIgnore][JsonIgnore] public RenderParams TextRenderBlockDateTime;
        [XmlIgnore][JsonIgnore] public RenderParams TextRenderBlockDateTimeCreated;
        [XmlIgnore][JsonIgnore] public RenderParams TextRenderBlockSize;
        [XmlIgnore][JsonIgnore] public RenderParams TextRenderBlockTime;
        [XmlIgnore][JsonIgnore] public RenderParams TextRenderBlockAge;
        [XmlIgnore][JsonIgnore] public RenderParams TextRenderBlockAttributes;
        [XmlIgnore][JsonIgnore] public RenderParams TextRenderBlockOwner;
        [XmlIgnore][JsonIgnore] public RenderParams TextRenderBlockParent;
        [XmlIgnore][JsonIgnore] public RenderParams TextRenderBlockMetadata;

        [XmlIgnore][JsonIgnore] public bool isInitalized;

        [XmlIgnore][JsonIgnore] public bool isDesignView;

        [XmlIgnore][JsonIgnore] public bool isClipping;
        /// <summary>
        /// True only when Metadata comes directly after Name in FileLine1 and is currently shown.
        /// </summary>
        [XmlIgnore][JsonIgnore] public bool canNameBeExtendedOverMeta;

        /// <summary>
        /// When set, UpdateVisibilities shows only Name across the full width.
        /// </summary>
        [XmlIgnore][JsonIgnore] public bool temporaryExpandNames;
        [XmlIgnore][JsonIgnore] public bool isInNavPane;

        /// <summary>
        /// Builds a new RenderParams for each line item, so the clone's list holds different
        /// instances from this one. ItemWidth, GridThumbWidth, ThumbStretch and the ignored flags
        /// are not copied and keep their defaults.
        /// </summary>
        public FileViewDesign GetClone()
        {
            var cl = new FileViewDesign();
            List<RenderParams> tmpRenderElem = new List<RenderParams>();

            foreach (var item in FileLine1)
            {
                RenderParams tmpItem = new RenderParams();

                cHelper.PropertyCopier<RenderParams, RenderParams>.Copy(item, tmpItem);
                tmpRenderElem.Add(tmpItem);
            }

            cl.FileLine1 = tmpRenderElem;

            cl.ViewName = ViewName;
            cl.ItemHeight = ItemHeight;
            cl.ItemHorizontalAlignment = ItemHorizontalAlignment;
            cl.FileViewType = FileViewType;

            cHelper.PropertyCopier<RenderParamsImage, RenderParamsImage>.Copy(IconParams, cl.IconParams);
            cHelper.PropertyCopier<RenderParamsImage, RenderParamsImage>.Copy(ThumbParams, cl.ThumbParams);

            cl.DynamicHeight = DynamicHeight;

            // Points the clone's shortcut fields at its own list items instead of at this
            // instance's items.
            cl.UpdateReferences();

            return cl;
        }

        /// <summary>
        /// List.Find returns the first match or null, so a duplicate element type after the first
        /// is never referenced here.
        /// </summary>
        public void UpdateReferences()
        {
            TextRenderBlockName = FileLine1.Find(x => x.RenderElement == RenderElements.Name);
            TextRenderBlockExtension = FileLine1.Find(x => x.RenderElement == RenderElements.Extension);
            TextRenderBlockDateTime = FileLine1.Find(x => x.RenderElement == RenderElements.DateTime);
            TextRenderBlockDateTimeCreated = FileLine1.Find(x => x.RenderElement == RenderElements.DateTimeCreated);
            TextRenderBlockSize = FileLine1.Find(x => x.RenderElement == RenderElements.Size);
            TextRenderBlockAge = FileLine1.Find(x => x.RenderElement == RenderElements.Age);
            TextRenderBlockTime = FileLine1.Find(x => x.RenderElement == RenderElements.Time);
            TextRenderBlockAttributes = FileLine1.Find(x => x.RenderElement == RenderElements.Attributes);
            TextRenderBlockOwner = FileLine1.Find(x => x.RenderElement == RenderElements.Owner);
            TextRenderBlockParent = FileLine1.Find(x => x.RenderElement == RenderElements.Parent);
            TextRenderBlockMetadata = FileLine1.Find(x => x.RenderElement == RenderElements.Metadata);
            isInitalized = true;
        }

        public void Add(RenderParams item)
        {
            FileLine1.Add(item);
        }

        public bool DynamicHeight;
        /// <summary>
        /// Calculates which elements should be hidden and updates FileParams: ShouldRender and finally Width.
        /// </summary>
        public void ForceUpdate()
        {
            // previousWidth is stored after the scrollbar deduction, so ScrollbarWidth + 2 is
            // added back here for UpdateVisibilities to remove again. With 500 stored and a
            // scrollbar of 17, 519 is passed and 500 is used. Clearing previousWidth first defeats
            // the unchanged-width shortcut.
            double tPrev = previousWidth;
            previousWidth = 0;
            UpdateVisibilities(tPrev > 0 ? tPrev + MainSettings.Instance.ScrollbarWidth + 2 : tPrev, PixelsPerDip);
        }
        /// <summary>
        /// Usable width from the last completed layout, kept after the scrollbar deduction; 0 means
        /// no layout has happened yet.
        /// </summary>
        double previousWidth = 0;
        public double PixelsPerDip = 1;
        /// <summary>
        /// Calculates which elements should be hidden and updates FileParams: ShouldRender and finally Width.
        /// </summary>
        public bool UpdateVisibilities(double totalWidth, double pixelsPerDip)
        {
            // Returns false only when layout is skipped because the width is unchanged. A negative
            // width after the deduction returns true without touching anything.
            totalWidth -= MainSettings.Instance.ScrollbarWidth + 2;
            if (totalWidth < 0) return true;
            PixelsPerDip = pixelsPerDip;

            // Name-only mode hides every element and needs a Name element in FileLine1.
            if (temporaryExpandNames)
            {
                for (int i = 0; i < FileLine1.Count(); i++) FileLine1[i].ShouldRender = false;
                RenderParams expName = FileLine1.Find(x => x.RenderElement == RenderElements.Name);
                expName.ShouldRender = true;
                expName.Width = totalWidth;

                UpdatePositions(totalWidth);
                PositionsUpdated?.Invoke();
                previousWidth = totalWidth;
                return true;
            }

            // The unchanged-width shortcut is bypassed in design view so that edits to the
            // elements take effect at once.
            if (previousWidth == totalWidth && !isDesignView && !MainSettings.Instance.IsDesignView) return false;

            // Minimum widths are measured on a fixed sample date, so column sizes do not depend on
            // the files listed. Both date formats use the invariant culture.
            DateTime dt = new DateTime(2022, 2, 28, 23, 44, 44);
            string txt = string.IsNullOrEmpty(TextRenderBlockDateTime?.StringFormat) ?
                            dt.ToString(Settings.Default.DateFormat, System.Globalization.CultureInfo.InvariantCulture) :
                            dt.ToString(TextRenderBlockDateTime.StringFormat, System.Globalization.CultureInfo.InvariantCulture);
            TextRenderBlockDateTime.MinWidth = FileRendererHelper.MeasureTextWidthIncludeMultiplier(txt, MainSettings.Instance.TextTypeface, PixelsPerDip) + 4;


            txt = string.IsNullOrEmpty(TextRenderBlockDateTimeCreated?.StringFormat) ?
                            dt.ToString(Settings.Default.DateFormat, System.Globalization.CultureInfo.InvariantCulture) :
                            dt.ToString(TextRenderBlockDateTimeCreated.StringFormat, System.Globalization.CultureInfo.InvariantCulture);
            if (TextRenderBlockDateTimeCreated != null) 
                TextRenderBlockDateTimeCreated.MinWidth = FileRendererHelper.MeasureTextWidthIncludeMultiplier(txt, MainSettings.Instance.TextTypeface, PixelsPerDip) + 4;
             

            // Unlike the date fields, the time sample is formatted with the current culture and
            // rounded to one decimal.
            txt = string.IsNullOrEmpty(TextRenderBlockTime?.StringFormat) ? 
                dt.ToString(Settings.Default.TimeFormat) : dt.ToString(TextRenderBlockTime.StringFormat);
            if (TextRenderBlockTime != null) 
                TextRenderBlockTime.MinWidth = Math.Round(FileRendererHelper.MeasureTextWidthIncludeMultiplier(txt, 
                    MainSettings.Instance.TextTypeface, PixelsPerDip) + 4, 1);

            // The Age width comes from the relative text for a fixed offset before now, plus a
            // 2-unit margin.
            string timeAge = cHelper.ConvertToFileDateRelative(DateTime.Now - new TimeSpan(9, 48, 0));
            TextRenderBlockAge.MinWidth = FileRendererHelper.MeasureTextWidthIncludeMultiplier(timeAge,
                MainSettings.Instance.TextTypeface, PixelsPerDip) + 2;

            // Attributes are sized from a fixed sample string rather than from real file
            // attributes.
            TextRenderBlockAttributes.MinWidth = FileRendererHelper.MeasureTextWidthIncludeMultiplier("darhst",
                MainSettings.Instance.TextTypeface, PixelsPerDip) + 2;

            if (TextRenderBlockSize != null)
            {
                // Each size format is sized from a wide sample number in that format; the default
                // case adds the localized GiB suffix.
                switch (Settings.Default.FileSizeFormat)
                {
                    case FileSizeFormats.MB:
                        TextRenderBlockSize.MinWidth = FileRendererHelper.MeasureTextWidthIncludeMultiplier("288,888.888", 
                            MainSettings.Instance.TextTypeface, PixelsPerDip) + 4;
                        break;
                    case FileSizeFormats.B:
                        TextRenderBlockSize.MinWidth = FileRendererHelper.MeasureTextWidthIncludeMultiplier("88.666.888.999.B", 
                            MainSettings.Instance.TextTypeface, PixelsPerDip) + 6;
                        break;

                    case FileSizeFormats.NumberOnly:
                        TextRenderBlockSize.MinWidth = FileRendererHelper.MeasureTextWidthIncludeMultiplier("88,666,888,999", 
                            MainSettings.Instance.TextTypeface, PixelsPerDip) + 6;
                        break;

                    default:
                        TextRenderBlockSize.MinWidth = FileRendererHelper.MeasureTextWidthIncludeMultiplier("888.90 " + Resources.SizeGiB, 
                            MainSettings.Instance.TextTypeface, PixelsPerDip) + 6;
                        break;
                }
                TextRenderBlockSize.MinWidth = Math.Round(TextRenderBlockSize.MinWidth, 1);
            }

            isClipping = false;
            // Name is the element that takes the spare width; the code after this expects it to be
            // in FileLine1.
            RenderParams expanded = FileLine1.Find(x => x.RenderElement == RenderElements.Name);
            double multiplier = MainSettings.Instance.FontSizeMultiplier;
            // Name padding is subtracted unscaled here, while other elements scale padding by the
            // multiplier below.
            double widthAvailForExpand = totalWidth - expanded.MinWidth * multiplier - expanded.Padding;
            if (!expanded.IsON) widthAvailForExpand = totalWidth;

            // Sorts by RemovalOrder descending, so elements with higher RemovalOrder claim space
            // first and the lowest ones are hidden first.
            List<RenderParams> removalOrder =
                FileLine1.OrderBy(o => o.RemovalOrder).Reverse().ToList();

            // Check limits and hide elements if not enough space
            double tw = 0, newWidth = widthAvailForExpand;
            int visibleCount = 1;

            for (int i = 0; i < removalOrder.Count(); i++)
            {
                if (!removalOrder[i].IsON) { removalOrder[i].ShouldRender = false; continue; }
                if (removalOrder[i].RenderElement == RenderElements.Name) continue;
                // Example: usable width 500, Name MinWidth 200 and multiplier 1 leave 300.
                // Elements of 100, 150 and 80 give running totals of 100, 250 and 330, so the
                // third is hidden, isClipping is set, and newWidth ends at 50.
                double eleWidth = (removalOrder[i].MinWidth + removalOrder[i].Padding) * multiplier;
                tw += eleWidth;
                // tw also counts hidden elements, so a narrower element later in the order is
                // hidden as well once one has failed.
                if (tw < widthAvailForExpand)
                {
                    newWidth -= eleWidth;
                    visibleCount++;
                }
                removalOrder[i].ShouldRender = (tw < widthAvailForExpand);
                if (!removalOrder[i].ShouldRender) isClipping = true;
            }

            // Render name
            if (expanded.IsON) expanded.ShouldRender = true;
            // Name gets its minimum plus the unclaimed space; in the example above, 200 + 50 =
            // 250, filling 500 together with 100 and 150.
            expanded.Width = expanded.MinWidth * multiplier + newWidth;

            // visibleCount starts at 1 for Name, so 1 means no other element is shown.
            if (visibleCount == 1) expanded.Width += MainSettings.Instance.ScrollbarWidth + 2; // add scrollbar width
            // Name never drops below 32 units, even when that pushes the row past totalWidth.
            if (expanded.Width < 32) expanded.Width = 32;

            UpdatePositions(totalWidth);
            // In grid view Name is cut back to end at totalWidth, but never below 32.
            if (FileViewType == FileViewTypes.Grid)
            {
                // Clip if element sticks out
                if (expanded.Position.X + expanded.Width > totalWidth) expanded.Width = Math.Max(32,totalWidth - expanded.Position.X);
            }

            PositionsUpdated?.Invoke();
            previousWidth = totalWidth;
            return true;
        }

        /// <summary>
        /// Left-aligned elements fill from 0 rightward, right-aligned ones from totalWidth
        /// leftward, and centered ones continue the left run without padding. With totalWidth 500,
        /// a right-aligned element of width 100 and no padding is placed at 400.
        /// </summary>
        private void UpdatePositions(double totalWidth)
        {
            // Calc positions
            double posX_Left = 0, posX_Right = totalWidth;

            for (int i = 0; i < FileLine1.Count(); i++)
            {
                if (!FileLine1[i].ShouldRender) continue;
                double eleWidth = FileLine1[i].MinWidth * MainSettings.Instance.FontSizeMultiplier;
                double pad = FileLine1[i].Padding * MainSettings.Instance.FontSizeMultiplier;

                // Name keeps the Width computed by UpdateVisibilities and uses unscaled padding,
                // matching the subtraction made there.
                if (FileLine1[i].RenderElement == RenderElements.Name)
                {
                    eleWidth = FileLine1[i].Width;
                    pad = FileLine1[i].Padding;
                }


                if (FileLine1[i].ElementAlign == HorizontalAlignment.Left)
                {
                    // Right-aligned text puts the padding after the element; any other alignment
                    // puts it before.
                    if (FileLine1[i].TextAlign == TextAlignment.Right)
                    {
                        FileLine1[i].Position = new Point(posX_Left, 0);
                    }
                    else
                    {
                        FileLine1[i].Position = new Point(posX_Left + pad, 0);
                    }
                    posX_Left += eleWidth + pad;
                }

                if (FileLine1[i].ElementAlign == HorizontalAlignment.Right)
                {
                    FileLine1[i].Position = new Point(posX_Right - eleWidth - pad, 0);
                    posX_Right -= eleWidth + pad;
                }

                if (FileLine1[i].ElementAlign == HorizontalAlignment.Center)
                {
                    FileLine1[i].Position = new Point(posX_Left, 0);
                    posX_Left += eleWidth;
                }

                if (FileLine1[i].RenderElement != RenderElements.Name)
                {
                    FileLine1[i].Width = eleWidth;
                }
            }

            int idxName = FileLine1.FindIndex(x => x.RenderElement == RenderElements.Name);
            int idxMeta = FileLine1.FindIndex(x => x.RenderElement == RenderElements.Metadata);
            // Metadata must come right after Name in the list and be shown.
            canNameBeExtendedOverMeta = idxMeta != -1 && idxName != -1 && idxMeta == idxName + 1 && TextRenderBlockMetadata.ShouldRender;
        }

        public delegate void Notify();  // delegate
        public delegate void NotifyTempExpand();  // delegate
        public event Notify PositionsUpdated;  // event
        public event NotifyTempExpand TempExpandEvent;

        /// <summary>
        /// Recomputes layout immediately with the new mode and notifies listeners only after
        /// positions are final.
        /// </summary>
        internal void TempExpand(bool b)
        {
            temporaryExpandNames = b;
            ForceUpdate();
            TempExpandEvent?.Invoke();
        }

        public double GridThumbWidth = 96;
        public Stretch ThumbStretch = Stretch.Uniform;
    }

    [Serializable]
    public class RenderParamsImage
    {
        public Point ImgPos { get; set; }
        public Size ImgSize { get; set; }
        public bool IsON { get; set; }
        public bool IsAbsolute { get; set; }
    }

    [Serializable]
    public class RenderParams : INotifyPropertyChanged
    {
        /// <summary>
        /// The enum is written to JSON by name instead of by number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public RenderElements RenderElement
        {
            get { return _renderElement; }
            set
            {
                _renderElement = value;
                OnPropertyChanged("RenderElement");
            }
        }

        public bool IsON
        {
            get { return _isON; }
            set
            {
                _isON = value;
                OnPropertyChanged("IsON");
            }
        }
        public HorizontalAlignment ElementAlign
        {
            get { return _ElementAlign; }
            set
            {
                _ElementAlign = value;
                OnPropertyChanged("ElementAlign");
            }
        }
        public double MinWidth
        {
            get { return _MinWidth; }
            set
            {
                _MinWidth = value;
                OnPropertyChanged("MinWidth");
            }
        }
        public double Padding
        {
            get { return _Padding; }
            set
            {
                _Padding = value;
                OnPropertyChanged("Padding");
            }
        }        
        public TextAlignment TextAlign
        {
            get { return _TextAlign; }
            set
            {
                _TextAlign = value;
                OnPropertyChanged("TextAlign");
            }
        }
        public string StringFormat
        {
            get { return _stringFormat; }
            set
            {
                _stringFormat = value;
                OnPropertyChanged("StringFormat");
            }
        }
        public Tuple<int, int> MarkImportant
        {
            get { return _MarkImportant; }
            set
            {
                _MarkImportant = value;
                OnPropertyChanged("MarkImportant");
            }
        }
        /// <summary>
        /// A plain field, so changing it raises no PropertyChanged.
        /// </summary>
        public Tuple<int, int> MarkUnimportant = new Tuple<int, int>(-1, -1);
        public double RemovalOrder
        {
            get { return _RemovalOrder; }
            set
            {
                _RemovalOrder = value;
                OnPropertyChanged("RemovalOrder");
            }
        }


        [XmlIgnore, JsonIgnore] private RenderElements _renderElement;
        [XmlIgnore, JsonIgnore] private bool _isON;
        [XmlIgnore, JsonIgnore] private HorizontalAlignment _ElementAlign;
        /// <summary>
        /// Defaults used when a stored layout omits a value: MinWidth 100, RemovalOrder 100 and
        /// right-aligned text.
        /// </summary>
        [XmlIgnore, JsonIgnore] private double _MinWidth = 100;
        [XmlIgnore, JsonIgnore] private double _Padding = 0;
        [XmlIgnore, JsonIgnore] private TextAlignment _TextAlign = TextAlignment.Right;
        [XmlIgnore, JsonIgnore] private string _stringFormat = string.Empty;
        [XmlIgnore, JsonIgnore] private Tuple<int, int> _MarkImportant = new Tuple<int, int>(-1, -1);
        [XmlIgnore, JsonIgnore] private double _RemovalOrder = 100;

        /// <summary>
        /// Position, Width and ShouldRender are layout results recomputed by FileViewDesign and are
        /// not persisted.
        /// </summary>
        [XmlIgnore, JsonIgnore] public Point Position = new Point(-1, 0);
        [XmlIgnore, JsonIgnore] public double Width = 150;

        [XmlIgnore, JsonIgnore] public bool ShouldRender = true;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each property setter calls this with its own name, so bindings refresh even when the
        /// value is unchanged.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
