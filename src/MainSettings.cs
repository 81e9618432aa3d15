/*
 * Keeps the program's display metrics, fonts, colours and file-filter lists in one shared instance
 * whose property changes reach WPF bindings through PropertyChanged. UpdateStaticSettings copies
 * persisted user settings into static flags and instance properties, builds the typefaces,
 * publishes font resources to Application.Current.Resources, measures key glyph widths through
 * UpdateGlyphTypeface, and finally calls Refresh to derive item height and metadata column width.
 * Hidden-file lists, watcher and context-menu exclusions, and file view designs are built from
 * text or disk on first read, then cached in fields. A cache is rebuilt only after its backing
 * text is assigned or a reset method nulls it. When the IsPro setting is off, most list texts
 * ignore the stored values and return fixed default strings.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using Brushes = System.Windows.Media.Brushes;
using ProgressBar = System.Windows.Controls.ProgressBar;

namespace Melratra
{
    /// <summary>
    /// Instance properties read and write the fields of Instance rather than this, so every
    /// accessor shares the singleton's state; most setters raise PropertyChanged only when the new
    /// value differs from the stored one.
    /// </summary>
    public sealed class MainSettings : INotifyPropertyChanged
    {
        public static string icontest = "SMBCFG";
        internal static bool CanAutoUpdate = true;
        internal ProgramReleases ProgramRelease;
        internal static SettingsDirs ProgramSettingsDir = SettingsDirs.Program;
        internal static bool IsBeta = false;
        public bool IsMemoryLeakChecking;
        internal ClosingStates ClosingState;

        public static DateTime programStartTime = DateTime.Now;
        /// <summary>
        /// These flags stay false until UpdateStaticSettings copies them from the persisted
        /// settings.
        /// </summary>
        public static bool ShowHiddenFiles, TreatDotFilesAsHidden, ShowSystemFiles, ShowTempFiles, UseLocalThumbsDb;
        /// <summary>
        /// Starts at 40 and is overwritten by Refresh with the measured width of a fixed sample
        /// string.
        /// </summary>
        public static double MetadataColumnWidth = 40;
        public static bool GetListOfFilesForThumbs = false;
        /// <summary>
        /// Overwritten from settings only when IsPro is set, so other users keep Single.
        /// </summary>
        public static FolderThumbStyles FolderThumbStyle = FolderThumbStyles.Single;
        double fontSizePanelTitle;
        public static System.Windows.Media.TextFormattingMode TextFormattingModeGlobal { get; set; } = System.Windows.Media.TextFormattingMode.Display;

        public static int fileTransferInProgressCount = 0;
        double currentFLBButtonsToolbarOffset;
        GlyphTypeface glyphTypeface;
        /// <summary>
        /// Filled by UpdateGlyphTypeface as the glyph's em-relative advance width times the font
        /// size, in device-independent units.
        /// </summary>
        public double MGlyphWidth, EllipsisGlyphWidth, PathSeparatorGlyphWidth;

        internal static FontFamily systemFontFamily;

        /// <summary>
        /// Caches for the FileViewDesign properties; null means "load on next read", which is how
        /// ReloadAllDefaultViews forces a reload.
        /// </summary>
        FileViewDesign fileViewDesignDefault,
                       fileViewDesignThumbnail,
                       fileViewDesignDefaultNameOnly,
                       fileViewDesignSearch,
                       fileViewDesignSearchPath,
                       fileViewDesignDefaultPath,
                       fileViewDesignDefaultTab;

        /// <summary>
        /// Null forces the matching static list property to rebuild from its text property on next
        /// read; the text setters reset these.
        /// </summary>
        static private List<string> hiddenFilesExtList;
        static private List<string> hiddenFilesPrefixList;
        static private List<string> hiddenFilesList;
        List<string> excludedWatcherKeywords;
        List<string> excludedShellContextMenuItems;

        /// <summary>
        /// Constructing this instance runs the instance field initializers, which read
        /// Application.Current.Resources and the persisted settings, so the class must first be
        /// touched after the WPF Application object exists.
        /// </summary>
        private static readonly MainSettings instance = new MainSettings();
        public DateTime lastupdate = new DateTime(2025, 6, 16);

        /// <summary>
        /// -1 is a sentinel meaning "not yet initialized"; the FontSize getter loads the persisted
        /// size the first time it sees a negative value.
        /// </summary>
        double fontSize = -1;
        /// <summary>
        /// Starts at 12 but is clamped to the 13–18 range as soon as it is assigned through
        /// FontSizeNormalized.
        /// </summary>
        double fontSizeNormalized = 12;
        double itemHeight = 15;
        double scrollbarWidth = 16;

        private System.Windows.Media.ImageSource windowBackground;

        FontFamily uiFontFamily = new FontFamily("Segoe UI");
        Typeface textTypeface = new Typeface("Segoe UI");
        Typeface textTypefaceSlim = new Typeface("Segoe UI Light");
        Typeface textTypefaceSymbol = new Typeface("Segoe MDL2 Assets");
        /// <summary>
        /// 96 DPI and one pixel per DIP describe 100% scaling; both are replaced through the DPI
        /// and PixelsPerDip setters.
        /// </summary>
        double dpi = 96, pixelsPerDip = 1;
        /// <summary>
        /// Read once at construction; a missing resource or one that is not a Brush leaves this
        /// null until UpdateColors assigns TextForegroundBrush.
        /// </summary>
        Brush textForegroundBrush = Application.Current.Resources["SystemControlForegroundBaseHighBrush"] as Brush;
        /// <summary>
        /// Parses a hex colour through BrushConverter as a starting value; UpdateColors later
        /// replaces it with the theme's brush.
        /// </summary>
        public Brush TextImportantBrush { get; set; } = new System.Windows.Media.BrushConverter().ConvertFrom("#3173d1") as SolidColorBrush;
        public Brush TextUnimportantBrush { get; set; } = new System.Windows.Media.BrushConverter().ConvertFrom("#506070") as SolidColorBrush;
        double mainPanelWidth = 500;

        SortingData defaultFilesSorting = new SortingData() { By = Melratra.Properties.Settings.Default.DefaultSortFilesBy, Dir = Melratra.Properties.Settings.Default.DefaultSortDirection, FTop = Melratra.Properties.Settings.Default.DefaultSortFoldersOnTop };
        /// <summary>
        /// AllowUnloadedEvent measures its ten-second window from this time.
        /// </summary>
        public DateTime LastSessionConnect = DateTime.Now;

        /// <summary>
        /// Runs after all static field initializers, including creation of instance. A
        /// FileNotFoundException while creating the font family is treated as a broken install: a
        /// message box, then process exit; any other exception is only sent to telemetry and
        /// startup continues.
        /// </summary>
        static MainSettings()
        {
            // Initialized empty so readers get an empty list rather than null until
            // UpdateSharePointFolders replaces it.
            SharePointFolders = new System.Collections.Generic.List<string>();

            try
            {
                FontFamily UIFont = new FontFamily("Segoe UI");
                // The same family object is stored under the "Silkscreen" resource key for XAML
                // lookups.
                Application.Current.Resources["Silkscreen"] = UIFont;
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("Incomplete installation. Please reinstall.");
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
        }

        /// <summary>
        /// Private, so the static field above holds the only instance.
        /// </summary>
        MainSettings()
        {
        }

        public static MainSettings Instance
        {
            get
            {
                return instance;
            }
        }

        public bool IsDesignView { get; set; }

        /// <summary>
        /// Set by Refresh as FontSize / 12, e.g. a font size of 15 gives 1.25.
        /// </summary>
        public double FontSizeMultiplier { get; set; }

        /// <summary>
        /// Re-applies all persisted display settings. Order matters: FontSize is assigned before
        /// the new typefaces exist, so the Refresh triggered by its setter still measures with the
        /// old typeface; the final Refresh recomputes ItemHeight with the new one.
        /// </summary>
        public static void UpdateStaticSettings()
        {
            // The executable folder is looked up once and cached in SettingsManager.
            if (string.IsNullOrEmpty(SettingsManager._cachedExeDir)) SettingsManager._cachedExeDir = SettingsManager.ExeFolder();

            ShowHiddenFiles = Melratra.Properties.Settings.Default.ShowHiddenFiles;
            TreatDotFilesAsHidden = Melratra.Properties.Settings.Default.TreatDotFilesAsHidden;
            ShowSystemFiles = Melratra.Properties.Settings.Default.ShowSystemFiles;
            ShowTempFiles = Melratra.Properties.Settings.Default.ShowTemporaryFiles;
            UseLocalThumbsDb = Melratra.Properties.Settings.Default.UseLocalThumbsDb;
            if (Melratra.Properties.Settings.Default.IsPro)
                FolderThumbStyle = Melratra.Properties.Settings.Default.FolderThumbStyle;
            // Goes through the FontSize setter, which clamps via FixFontSize, calls Refresh and
            // raises PropertyChanged only if the size actually changes.
            Instance.FontSize = Melratra.Properties.Settings.Default.ItemFontSize;
            IconsManager._cacheIcons = Melratra.Properties.Settings.Default.CacheIcons;

            //push renderer fonts to App's Resources:

            FontFamily ff;
            // 0 selects Display, 1 selects Ideal, and any other stored value leaves the previously
            // set mode untouched.
            switch (Melratra.Properties.Settings.Default.TextRenderMode)
            {
                case 0:
                    TextFormattingModeGlobal = System.Windows.Media.TextFormattingMode.Display;
                    break;

                case 1:
                    TextFormattingModeGlobal = System.Windows.Media.TextFormattingMode.Ideal;
                    break;

                default:
                    break;
            }

            // Zero is below the getter's threshold of 1, so the next FontSizePanelTitle read
            // recomputes it from the panel title style and the current FontSize.
            Instance.fontSizePanelTitle = 0;

            // A custom font is used only when one is named and IsPro is set; otherwise the static
            // systemFontFamily is used.
            if (!String.IsNullOrEmpty(Melratra.Properties.Settings.Default.Font) &&
                Melratra.Properties.Settings.Default.IsPro)
            {
                if (Melratra.Properties.Settings.Default.Font.Equals("Roboto Condensed"))
                {
                    FontFamily fontFamily = new FontFamily();
                    var tt = Path.Combine(SettingsManager.ExeFolder(), "Fonts");
                    var fonturl = "file:///" + tt.Replace('\\', '/') + "/#Roboto";
                    ff = new FontFamily(fonturl);
                }
                else
                    ff = new FontFamily(Melratra.Properties.Settings.Default.Font);
            }
            else
                ff = systemFontFamily;

            // A failure here is logged and sent to telemetry; assignments made before the failing
            // statement stay in effect and the rest keep their previous values.
            try
            {
                Instance.TextTypeface = new Typeface(ff, FontStyles.Normal,
                                                         FontWeights.Normal,
                                                         Melratra.Properties.Settings.Default.FontStretch);
                Instance.TextTypefaceSlim = new Typeface(ff, FontStyles.Normal,
                                                         FontWeights.Light,
                                                         Melratra.Properties.Settings.Default.FontStretch);

                Application.Current.Resources["ContentControlThemeFontFamily"] = ff;
                Instance.UIFontFamily = ff;

                // Boxed as double because resource consumers read this key as a double.
                Application.Current.Resources["ControlContentThemeFontSize"] = (double)Melratra.Properties.Settings.Default.ItemFontSize; //used for thumbnail view, atm
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                Log.Error(ex.Message);
            }

            // Called for its side effects on Instance (MyglyphTypeface and the three glyph
            // widths); the returned typeface and flag are not used here.
            UpdateGlyphTypeface(Instance.FontSize, out GlyphTypeface gt);

            // Recomputes item height, multiplier and metadata column width with the typefaces just
            // set.
            Instance.Refresh();
        }

        /// <summary>
        /// Resolves Instance.TextTypeface to a physical glyph typeface, falling back to a fixed
        /// list of families if that fails. Returns true when the configured typeface resolved and
        /// false when the fallback list was used. Stores the result in MyglyphTypeface and derives
        /// MGlyphWidth, EllipsisGlyphWidth and PathSeparatorGlyphWidth from it for the given size.
        /// </summary>
        internal static bool UpdateGlyphTypeface(double fontSize, out GlyphTypeface glyphTypeface)
        {
            bool missingFontFlag = true;

            Typeface typeface = Instance.TextTypeface;
            // TryGetGlyphTypeface fails when no installed or bundled font file matches the
            // typeface.
            if (!typeface.TryGetGlyphTypeface(out glyphTypeface))
            {
                // The error is logged only when the user actually named a font; an empty setting
                // simply falls through to the fallback list.
                if (!string.IsNullOrWhiteSpace(Melratra.Properties.Settings.Default.Font))
                    MyEventAggregator.LogError2("Font " + Properties.Settings.Default.Font + " failed to load", "");

                //overwrite with default fonts
                FontFamily font2 = new FontFamily("Segoe UI, Microsoft YaHei UI, Microsoft JhengHei UI, Yu Gothic UI, Malgun Gothic, Nirmala UI, Microsoft Sans Serif, Consolas, Lucida Console");
                // The comma-separated family string gives WPF an ordered fallback list to search
                // for each character.
                typeface = new Typeface(font2, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

                if (!typeface.TryGetGlyphTypeface(out glyphTypeface))
                {
                    Telemetry.TrackException(new Exception("Cannot even get the default fonts"));
                }

                // False tells the caller that the fallback list, not the configured font, is in
                // use.
                missingFontFlag = false;
            }

            Instance.MyglyphTypeface = glyphTypeface;

            ushort glyph;
            // AdvanceWidths are fractions of an em, so multiplying by the font size gives DIPs;
            // e.g. an advance of 0.86 at size 12 gives 10.32.
            if (glyphTypeface.CharacterToGlyphMap.TryGetValue('M', out glyph))
                Instance.MGlyphWidth = glyphTypeface.AdvanceWidths[glyph] * fontSize;
            else
            {
                // Gives a wide estimate, e.g. 12 × 2 × 12 = 288 at size 12, so width calculations
                // that use it err on the wide side.
                Instance.MGlyphWidth = 12.0 * 2 * fontSize;
                Serilog.Log.Error("Issue with font - even a character 'M' doesn't have a glyph defined");
            }

            ushort ellipsisGlyph;
            if (glyphTypeface.CharacterToGlyphMap.TryGetValue('…', out ellipsisGlyph))
                Instance.EllipsisGlyphWidth = glyphTypeface.AdvanceWidths[ellipsisGlyph] * fontSize;
            else
            {
                // Without an ellipsis glyph the 'M' width stands in.
                Instance.EllipsisGlyphWidth = Instance.MGlyphWidth;//wishful thinking
                Serilog.Log.Error("Issue with font - no Ellipsis glyph");
            }

            ushort pathSeparatorGlyph;
            if (glyphTypeface.CharacterToGlyphMap.TryGetValue('\\', out pathSeparatorGlyph))
                Instance.PathSeparatorGlyphWidth = glyphTypeface.AdvanceWidths[pathSeparatorGlyph] * fontSize;
            else
            {
                // Without a backslash glyph the 'M' width stands in as well.
                Instance.PathSeparatorGlyphWidth = Instance.MGlyphWidth;//wishful thinking
                Serilog.Log.Error("Issue with font - no path separator glyph");
            }

            return missingFontFlag;
        }

        /// <summary>
        /// Reads and writes go through the shared Instance field; the first read loads the
        /// persisted item font size.
        /// </summary>
        public double FontSize
        {
            get
            {
                // Only true while the -1 sentinel is still in place.
                if (fontSize < 0)
                {
                    FixFontSize(Melratra.Properties.Settings.Default.ItemFontSize); //this will only be evoked the first time
                }
                return Instance.fontSize;
            }
            set
            {
                // Assigning the current size does nothing, so no Refresh and no notification.
                if (Instance.fontSize != value)
                {
                    FixFontSize(value);
                    Refresh();

                    OnPropertyChanged("FontSize");
                }
            }
        }

        /// <summary>
        /// Values below 1, including zero and negatives, become 12. The panel title size is only
        /// ever raised here, never lowered, and FontSizeNormalized clamps its copy to 13–18; e.g. 9
        /// gives fontSize 9 with normalized 13, and 20 gives normalized 18.
        /// </summary>
        private void FixFontSize(double value)
        {
            if (value < 1)
                value = 12;
            Instance.fontSize = value;

            // Reading FontSizePanelTitle here may first derive it from the title style when it is
            // still below 1.
            if (Instance.FontSizePanelTitle < value) //BUT ONLY IF the font size is larger
                Instance.FontSizePanelTitle = value;

            Instance.FontSizeNormalized = value;
        }

        public double FontSizeNormalized
        {
            get
            {
                return Instance.fontSizeNormalized;
            }
            // Clamps to 13–18 before storing; the change check compares the unclamped value, so
            // assigning 10 when 13 is stored still stores 13 and raises PropertyChanged.
            set
            {
                if (Instance.fontSizeNormalized != value)
                {
                    if (value < 13)
                        value = 13;
                    else if (value > 18)
                        value = 18;

                    Instance.fontSizeNormalized = value;
                    OnPropertyChanged("FontSizeNormalized");
                }
            }
        }

        /// <summary>
        /// Values below 1 mean "not computed". The getter then reads the FontSize setter from the
        /// "FilesPanelTitle" style and takes the larger of it and the current font size, e.g. style
        /// 14 with font 11 gives 14, and font 16 gives 16.
        /// </summary>
        public double FontSizePanelTitle
        {
            get
            {
                if (fontSizePanelTitle < 1)//we need to make sure that when total fontSize of 6 is set, we have at least 10 acting as FontSizePanelTitle (or whatever the minimum is via style)
                {
                    try
                    {
                        var style = (Style)Application.Current.Resources["FilesPanelTitle"];
                        SetterBaseCollection col = style.Setters;
                        // A setter entry that is not a Setter, a missing resource, or a non-double
                        // value makes this block throw; the catch then falls back to FontSize.
                        Setter fontsize = col.Cast<Setter>().Where(x => x.Property.Name == "FontSize").FirstOrDefault();
                        if (fontsize == null)
                            fontSizePanelTitle = FontSize;
                        else
                            fontSizePanelTitle = Math.Max((double)fontsize.Value, fontSize);
                    }
                    catch (Exception ex)
                    {
                        Telemetry.TrackException(ex);
                        fontSizePanelTitle = FontSize;
                    }
                }
                return fontSizePanelTitle;
            }
            set
            {
                fontSizePanelTitle = value;
            }
        }

        /// <summary>
        /// Values below 1 are replaced by 15 before storing; a value that already matches is
        /// ignored.
        /// </summary>
        public double ItemHeight
        {
            get
            {
                return Instance.itemHeight;
            }
            set
            {
                if (Instance.itemHeight != value)
                {
                    if (value < 1)
                        value = 15;

                    Instance.itemHeight = value;
                    OnPropertyChanged("ItemHeight");
                }
            }
        }

        /// <summary>
        /// Stored without any range check; FileItemThickness reads it on every access.
        /// </summary>
        public double ScrollbarWidth
        {
            get
            {
                return Instance.scrollbarWidth;
            }
            set
            {
                if (Instance.scrollbarWidth != value)
                {
                    Instance.scrollbarWidth = value;
                    OnPropertyChanged("ScrollbarWidth");
                }
            }
        }

        /// <summary>
        /// Computed on each read from the "ListItemMargin" resource plus the configured padding,
        /// with the right edge also reserving scrollbar width plus 2; e.g. margin 4/4, padding 3,
        /// scrollbar 16 gives (7, 0, 25, 0). Changes to its inputs raise no notification for this
        /// property.
        /// </summary>
        public Thickness FileItemThickness
        {
            get
            {
                Thickness thickness = (Thickness)Application.Current.Resources["ListItemMargin"];
                return new Thickness(
                    thickness.Left + Melratra.Properties.Settings.Default.ListItemPadding,
                    0,
                    thickness.Right + Melratra.Properties.Settings.Default.ListItemPadding + Instance.scrollbarWidth + 2,
                    0);
            }
        }

        public double CurrentFLBButtonsToolbarOffset
        {
            get
            {
                return Instance.currentFLBButtonsToolbarOffset;
            }
            set
            {
                if (Instance.currentFLBButtonsToolbarOffset != value)
                {
                    Instance.currentFLBButtonsToolbarOffset = value;
                    OnPropertyChanged("CurrentFLBButtonsToolbarOffset");
                }
            }
        }

        /// <summary>
        /// ItemHeight is rounded up to whole units, e.g. a measured 15.96 becomes 16, and then
        /// passes through the ItemHeight setter's minimum of 1.
        /// </summary>
        public void Refresh()
        {
            Instance.ItemHeight = Math.Ceiling(FileRendererHelper.MeasureTextHeight(TextTypeface, FontSize));
            instance.FontSizeMultiplier = (instance.FontSize / 12);
            // Measured at size 12 in the slim typeface regardless of FontSize, so the column width
            // follows font and DPI changes but not the size setting.
            MetadataColumnWidth = FileRendererHelper.MeasureTextWidth("x4589×4589x", Instance.TextTypefaceSlim, Instance.PixelsPerDip, 12);
        }

        /// <summary>
        /// Replaces the text brushes from theme resources; a missing or non-Brush resource leaves
        /// the property null.
        /// </summary>
        public void UpdateColors()
        {
            Instance.TextForegroundBrush = Application.Current.Resources["TextPrimaryBrush"] as Brush;
            Instance.TextImportantBrush = Application.Current.Resources["TextImportantBrush"] as Brush;
            Instance.TextUnimportantBrush = Application.Current.Resources["TextUnimportantBrush"] as Brush;
        }

        /// <summary>
        /// The glyph typeface found by UpdateGlyphTypeface; it is null if even the fallback
        /// families could not be resolved.
        /// </summary>
        public GlyphTypeface MyglyphTypeface
        {
            get
            {
                return Instance.glyphTypeface;
            }
            set
            {
                if (Instance.glyphTypeface != value)
                {
                    Instance.glyphTypeface = value;
                    OnPropertyChanged("MyglyphTypeface");
                }
            }
        }

        public FontFamily UIFontFamily
        {
            get
            {
                return Instance.uiFontFamily;
            }
            set
            {
                if (Instance.uiFontFamily != value)
                {
                    Instance.uiFontFamily = value;
                    OnPropertyChanged("UIFontFamily");
                }
            }
        }

        public Typeface TextTypeface
        {
            get
            {
                return Instance.textTypeface;
            }
            set
            {
                if (Instance.textTypeface != value)
                {
                    Instance.textTypeface = value;
                    OnPropertyChanged("TextTypeface");
                }
            }
        }

        public Typeface TextTypefaceSlim
        {
            get
            {
                return Instance.textTypefaceSlim;
            }
            set
            {
                if (Instance.textTypefaceSlim != value)
                {
                    Instance.textTypefaceSlim = value;
                    OnPropertyChanged("TextTypefaceSlim");
                }
            }
        }

        public Typeface TextTypefaceSymbol
        {
            get { return Instance.textTypefaceSymbol; }
            set
            {
                if (Instance.textTypefaceSymbol != value)
                {
                    Instance.textTypefaceSymbol = value;
                    OnPropertyChanged("TextTypefaceSymbol");
                }
            }
        }

        /// <summary>
        /// Stored only; nothing in this class derives other values from it.
        /// </summary>
        public double DPI
        {
            get { return Instance.dpi; }
            set
            {
                if (Instance.dpi != value)
                {
                    Instance.dpi = value;
                    OnPropertyChanged("DPI");
                }
            }
        }

        /// <summary>
        /// Used by Refresh when measuring the metadata column width.
        /// </summary>
        public double PixelsPerDip
        {
            get { return Instance.pixelsPerDip; }
            set
            {
                if (Instance.pixelsPerDip != value)
                {
                    Instance.pixelsPerDip = value;
                    OnPropertyChanged("PixelsPerDip");
                }
            }
        }

        /// <summary>
        /// Unlike its neighbours this uses this object's field directly and raises no
        /// PropertyChanged, so bindings see a new brush only when they re-read it.
        /// </summary>
        public Brush TextForegroundBrush
        {
            get { return textForegroundBrush; }
            set
            {
                textForegroundBrush = value;
            }
        }

        public bool ShowIconOverlays { get; set; }

        public double MainPanelWidth
        {
            get
            {
                return Instance.mainPanelWidth;
            }
            set
            {
                if (Instance.mainPanelWidth != value)
                {
                    Instance.mainPanelWidth = value;
                    OnPropertyChanged("MainPanelWidth");
                }
            }
        }

        /// <summary>
        /// Builds a new object from the current settings on every read, so settings changes show at
        /// once and a caller mutating the result affects no one else.
        /// </summary>
        public SortingData DefaultFilesSorting
        {
            get
            {
                return new SortingData() { By = Melratra.Properties.Settings.Default.DefaultSortFilesBy, Dir = Melratra.Properties.Settings.Default.DefaultSortDirection, FTop = Melratra.Properties.Settings.Default.DefaultSortFoldersOnTop };
            }
        }

        /// <summary>
        /// Loads the design named in settings, then the one named "Default", then a generated
        /// design; the result is cached until ReloadAllDefaultViews clears it.
        /// </summary>
        public FileViewDesign FileViewDesignDefault
        {
            get
            {
                if (fileViewDesignDefault == null)
                {
                    var x = FileViewDesigner.LoadFileViewDesignByName(Melratra.Properties.Settings.Default.FileViewDefaultName);
                    if (x == null) //in-case the user deleted all XMLs and recreated settings file (would have been blank)
                    {
                        x = FileViewDesigner.LoadFileViewDesignByName("Default");
                        if (x == null) //still nothing, try create dummy xml
                            x = FileRendererHelper.CreateDummyFileViewDesign2();
                    }

                    fileViewDesignDefault = x;
                }
                return fileViewDesignDefault;
            }
        }

        /// <summary>
        /// Same fallback chain as the default view, using the "Thumbnail Grid" design as the second
        /// choice.
        /// </summary>
        public FileViewDesign FileViewDesignThumbnail
        {
            get
            {
                if (fileViewDesignThumbnail == null)
                {
                    var x = FileViewDesigner.LoadFileViewDesignByName(Melratra.Properties.Settings.Default.FileViewThumbnailName);
                    if(x == null)
                    {
                        x = FileViewDesigner.LoadFileViewDesignByName("Thumbnail Grid");
                        if (x == null)
                            x = FileRendererHelper.CreateDummyFileViewDesign2();
                    }

                    fileViewDesignThumbnail = x;
                }
                return fileViewDesignThumbnail;
            }
        }

        /// <summary>
        /// Loads by fixed name with a generated fallback; ReloadAllDefaultViews does not clear this
        /// cache.
        /// </summary>
        public FileViewDesign FileViewDesignDefaultNameOnly
        {
            get
            {
                if (fileViewDesignDefaultNameOnly == null)
                {
                    var x = FileViewDesigner.LoadFileViewDesignByName("Name Only");
                    if(x == null)
                        x = FileRendererHelper.CreateDummyFileViewDesign2();

                    fileViewDesignDefaultNameOnly = x;
                }
                return fileViewDesignDefaultNameOnly;
            }
        }

        /// <summary>
        /// Loads by fixed name with a generated fallback; cleared by ReloadAllDefaultViews.
        /// </summary>
        public FileViewDesign FileViewDesignSearch
        {
            get
            {
                if (fileViewDesignSearch == null)
                {
                    var x = FileViewDesigner.LoadFileViewDesignByName("Search");
                    if (x == null)
                        x = FileRendererHelper.CreateDummyFileViewDesign2();

                    fileViewDesignSearch = x;
                }
                return fileViewDesignSearch;
            }
        }
        /// <summary>
        /// Loads by fixed name with a generated fallback; ReloadAllDefaultViews does not clear this
        /// cache.
        /// </summary>
        public FileViewDesign FileViewDesignSearchPath
        {
            get
            {
                if (fileViewDesignSearchPath == null)
                {
                    var x = FileViewDesigner.LoadFileViewDesignByName("SearchPath");
                    if (x == null)
                        x = FileRendererHelper.CreateDummyFileViewDesign2();

                    fileViewDesignSearchPath = x;
                }
                return fileViewDesignSearchPath;
            }
        }

        /// <summary>
        /// Nulls five of the design caches so their next read loads from disk again; the name-only
        /// and search-path caches keep their current objects.
        /// </summary>
        public void ReloadAllDefaultViews()
        {
            fileViewDesignDefault =
            fileViewDesignDefaultPath =
            fileViewDesignDefaultTab =
            fileViewDesignSearch =
            fileViewDesignThumbnail = null;
        }

        /// <summary>
        /// Falls back to the favourites-style generated design rather than the generic one.
        /// </summary>
        public FileViewDesign FileViewDesignDefaultPath
        {
            get
            {
                if (fileViewDesignDefaultPath == null)
                {
                    var x = FileViewDesigner.LoadFileViewDesignByName("DefaultPath");
                    if (x == null)
                        x = FileRendererHelper.CreateDummyFileViewDesignFavorites();

                    fileViewDesignDefaultPath = x;
                }
                return fileViewDesignDefaultPath;
            }
        }

        /// <summary>
        /// Falls back to the tabs-style generated design.
        /// </summary>
        public FileViewDesign FileViewDesignDefaultTab
        {
            get
            {
                if (fileViewDesignDefaultTab == null)
                {
                    var x = FileViewDesigner.LoadFileViewDesignByName("DefaultTab");
                    if (x == null)
                        x = FileRendererHelper.CreateDummyFileViewDesignTabs();

                    fileViewDesignDefaultTab = x;
                }
                return fileViewDesignDefaultTab;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with this as sender; with a single instance that is always Instance.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Parses the extension CSV once and prefixes a dot where missing, e.g. "tmp,temp" becomes
        /// ".tmp" and ".temp". The cache lives until HiddenFilesExtListText is assigned.
        /// </summary>
        public static List<string> HiddenFilesExtList
        {
            get
            {
                if (hiddenFilesExtList == null)
                {
                    hiddenFilesExtList = cHelper.CsvToList(Instance.HiddenFilesExtListText);
                    for (int i = 0; i < hiddenFilesExtList.Count; i++)
                    {
                        if (!hiddenFilesExtList[i].StartsWith("."))
                            hiddenFilesExtList[i] = "." + hiddenFilesExtList[i];
                    }
                }
                return hiddenFilesExtList;
            }
        }

        /// <summary>
        /// Without IsPro the stored value is ignored and a fixed list is returned, yet the setter
        /// still writes to settings and clears the cache.
        /// </summary>
        public string HiddenFilesExtListText //unlimited length string
        {
            get
            {
                if (Melratra.Properties.Settings.Default.IsPro)
                    return Melratra.Properties.Settings.Default.HiddenFilesExtList;
                else
                    return "tmp,temp"; ;
            }
            set
            {
                Melratra.Properties.Settings.Default.HiddenFilesExtList = value;
                hiddenFilesExtList = null;
            }
        }

        /// <summary>
        /// Parsed once from HiddenFilesPrefixListText and cached until that property is assigned.
        /// </summary>
        public static List<string> HiddenFilesPrefixList
        {
            get
            {
                if (hiddenFilesPrefixList == null)
                {
                    hiddenFilesPrefixList = cHelper.CsvToList(Instance.HiddenFilesPrefixListText);
                }
                return hiddenFilesPrefixList;
            }
        }

        /// <summary>
        /// Without IsPro only the fixed prefix is returned, whatever is stored.
        /// </summary>
        public string HiddenFilesPrefixListText
        {
            get
            {
                if (Melratra.Properties.Settings.Default.IsPro)
                    return Melratra.Properties.Settings.Default.HiddenFilesPrefixList;
                else
                    return "~$";
            }
            set
            {
                Melratra.Properties.Settings.Default.HiddenFilesPrefixList = value;
                hiddenFilesPrefixList = null;
            }
        }

        /// <summary>
        /// Parsed once from HiddenFilesListText and cached until that property is assigned.
        /// </summary>
        public static List<string> HiddenFilesList
        {
            get
            {
                if (hiddenFilesList == null)
                {
                    hiddenFilesList = cHelper.CsvToList(Instance.HiddenFilesListText);
                }
                return hiddenFilesList;
            }
        }

        /// <summary>
        /// Without IsPro a fixed list of file and folder names is returned, whatever is stored.
        /// </summary>
        public string HiddenFilesListText
        {
            get
            {
                if (Melratra.Properties.Settings.Default.IsPro)
                    return Melratra.Properties.Settings.Default.HiddenFilesList;
                else
                    return "Thumbs.db,DumpStack.log,pagefile.sys,swapfile.sys,System Volume Information,$Recycle.Bin,desktop.ini"; ;
            }
            set
            {
                Melratra.Properties.Settings.Default.HiddenFilesList = value;
                hiddenFilesList = null;
            }
        }

        /// <summary>
        /// The stored value is used only when IsPro is set and it is non-empty; otherwise the fixed
        /// path keywords are returned.
        /// </summary>
        public string ExcludedWatcherKeywordsText
        {
            get
            {
                if (Melratra.Properties.Settings.Default.IsPro &&
                    !String.IsNullOrEmpty(Melratra.Properties.Settings.Default.ExcludedWatcherKeywords))
                    return Melratra.Properties.Settings.Default.ExcludedWatcherKeywords;
                else
                {
                    return "\\AppData\\,\\ProgramData\\,\\$RECYCLE.BIN,\\Prefetch\\,\\System Volume Information\\,.tmp"; ;//not a pro feature, but for backward compatibility keep premium here
                }
            }
            set
            {
                Melratra.Properties.Settings.Default.ExcludedWatcherKeywords = value;
                excludedWatcherKeywords = null;
            }
        }

        /// <summary>
        /// Built once from the keyword text with the user settings folder appended, so that folder
        /// is excluded as well. It is rebuilt after the text setter or
        /// ResetExcludedWatcherKeywords.
        /// </summary>
        public List<String> ExcludedWatcherKeywords
        {
            get
            {
                if (excludedWatcherKeywords == null)
                {
                    excludedWatcherKeywords = cHelper.CsvToList(ExcludedWatcherKeywordsText);
                    excludedWatcherKeywords.Add(SettingsManager.UserSettingsDir);
                }
                return excludedWatcherKeywords;
            }
        }

        /// <summary>
        /// Forces the next ExcludedWatcherKeywords read to rebuild, e.g. after UserSettingsDir
        /// changes.
        /// </summary>
        public void ResetExcludedWatcherKeywords()
        {
            excludedWatcherKeywords = null;
        }

        /// <summary>
        /// The stored value is used only when IsPro is set and it is non-empty; otherwise the fixed
        /// verb list is returned.
        /// </summary>
        public string ExcludedShellContextMenuItemsText
        {
            get
            {
                if (Melratra.Properties.Settings.Default.IsPro &&
                    !String.IsNullOrEmpty(Melratra.Properties.Settings.Default.ExcludedShellContextMenuItems))
                    return Melratra.Properties.Settings.Default.ExcludedShellContextMenuItems;
                else
                    return "windows.share,windows.modernshare,cast to device,pintostartscreen,pintohome,copyaspath,opencontaining"; ;//not a pro feature, but for backward compatibility keep premium here
            }
            set
            {
                //before saving ensure that we strip "&"
                if (!String.IsNullOrEmpty(value))
                    Melratra.Properties.Settings.Default.ExcludedShellContextMenuItems =
                        value.Replace("&", "");
                else
                    Melratra.Properties.Settings.Default.ExcludedShellContextMenuItems = value;
                // Null and empty values are stored unchanged; either way the parsed list is
                // rebuilt on next read.
                excludedShellContextMenuItems = null;
            }
        }

        /// <summary>
        /// Built from the text, with stray blank entries dropped and the formatted RegistryOpenIn
        /// entry appended; it is cached until the text setter or
        /// ResetExcludedShellContextMenuItems.
        /// </summary>
        public List<String> ExcludedShellContextMenuItems
        {
            get
            {
                if (excludedShellContextMenuItems == null)
                {
                    excludedShellContextMenuItems = cHelper.CsvToList(ExcludedShellContextMenuItemsText);
                    // List.Remove drops only the first match, so at most one empty and one
                    // single-space entry are removed.
                    excludedShellContextMenuItems.Remove(String.Empty);
                    excludedShellContextMenuItems.Remove(" ");
                    excludedShellContextMenuItems.Add(String.Format(Properties.ResourcesSettings.RegistryOpenIn, "Melratra"));
                    excludedShellContextMenuItems.Add(String.Format(Properties.ResourcesSettings.RegistryOpenIn, "Melratra"));
                }
                return excludedShellContextMenuItems;
            }
        }

        public void ResetExcludedShellContextMenuItems()
        {
            excludedShellContextMenuItems = null;
        }

        /// <summary>
        /// Null until PopulateThumbnailBlacklist runs; keys are file extensions and the bool value
        /// carries no meaning beyond presence.
        /// </summary>
        public static ConcurrentDictionary<string, bool> ThumbnailBlacklist { get; set; }

        /// <summary>
        /// In loose mode only extensions that FileTypeHelper accepts as blacklistable are added;
        /// otherwise every extension is. TryAdd ignores duplicates.
        /// </summary>
        public static void AddToThumbnailBlacklist(string ext)
        {
            if (Melratra.Properties.Settings.Default.ThumbBlacklistLoose == true)
            {
                if (FileTypeHelper.IsBlacklistable(ext))
                    ThumbnailBlacklist.TryAdd(ext, true);
            }
            else
                ThumbnailBlacklist.TryAdd(ext, true);
        }

        /// <summary>
        /// Replaces the whole dictionary. Without IsPro a fixed two-entry list is used; with IsPro
        /// an empty stored list is seeded with that default and written back to settings. Entries
        /// are split on commas without trimming, so "a, b" yields "a" and " b". Any exception is
        /// swallowed, leaving whatever was added so far.
        /// </summary>
        public static void PopulateThumbnailBlacklist()
        {
            ThumbnailBlacklist = new ConcurrentDictionary<string, bool>();
            try
            {
                string list = "2do,2dx";
                if (Melratra.Properties.Settings.Default.IsPro)
                {
                    if (string.IsNullOrEmpty(Melratra.Properties.Settings.Default.ThumbnailBlacklist))
                        Melratra.Properties.Settings.Default.ThumbnailBlacklist = list;
                    else
                        list = Melratra.Properties.Settings.Default.ThumbnailBlacklist;
                }
                var a = list.Split(',');
                foreach (var item in a)
                    ThumbnailBlacklist.TryAdd(item, true);
            }
            catch { }
        }

        /// <summary>
        /// True only once more than ten seconds have passed since LastSessionConnect; exactly 10.0
        /// seconds still returns false.
        /// </summary>
        public bool AllowUnloadedEvent()
        {
            TimeSpan diff = DateTime.Now - LastSessionConnect;
            if (diff.TotalSeconds > 10)
                return true;
            return false;
        }

        /// <summary>
        /// The setter is private, so only ReloadWindowBackground changes it.
        /// </summary>
        public ImageSource WindowBackground
        {
            get
            {
                return Instance.windowBackground;
            }
            private set
            {
                if (Instance.windowBackground != value)
                {
                    Instance.windowBackground = value;
                    OnPropertyChanged("WindowBackground");
                }
            }
        }

        /// <summary>
        /// Does nothing when the background image is disabled, leaving any earlier image in place.
        /// Searches for the theme's background.jpg, then the theme's background.png, then
        /// background.jpg in the general resources folder. If none exists it logs and returns; a
        /// null image or an exception also keeps the previous background.
        /// </summary>
        internal void ReloadWindowBackground()
        {
            if (Melratra.Properties.Settings.Default.WindowBackgroundImageEnabled)
            {
                try
                {
                    string fullpath = Path.Combine(ResourcesHelper.GetThemeResourcesDir(), "background.jpg"); //user defined
                    if (!cHelperFiles.FileExists(fullpath))
                        fullpath = Path.Combine(ResourcesHelper.GetThemeResourcesDir(), "background.png"); //user defined
                    if (!cHelperFiles.FileExists(fullpath))
                        fullpath = Path.Combine(ResourcesHelper.GetResourcesDir(), "background.jpg"); //default //probably this is the only one that MUST exist
                    if (!cHelperFiles.FileExists(fullpath))
                    {
                        Log.Error("Background.jpg not found in current theme's folder or in \\Resources");
                        return;
                    }

                    ImageSource img = ImageHelper.PngToImageSource(fullpath, true);
                    if (img != null)
                        WindowBackground = img;
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message + " when loading background");
                    Telemetry.TrackException(ex);
                }
            }
        }

        /// <summary>
        /// Replaced wholesale, never edited in place, by UpdateSharePointFolders.
        /// </summary>
        public static List<string> SharePointFolders;

        /// <summary>
        /// Swaps in the list of mount points that HelperRegistry reports; readers holding the old
        /// list keep it.
        /// </summary>
        public static void UpdateSharePointFolders()
        {
            SharePointFolders = HelperRegistry.GetAllMountPoints();
        }
    }
}
