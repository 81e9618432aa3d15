/*
 * Two WPF controls that show a file or folder name taken from a full path. Setting LongFileName or
 * LongFolderName runs a static change callback that derives FileName from the path. For .2do and
 * .2dx files, the callback hands over to OpenAsToDo, which reads the whole file into the text
 * block and tints the border of the enclosing ListBoxItem. FileNameControl3 measures text itself
 * with FormattedText in a fixed font and trims it one character at a time, adding a tooltip when
 * it trims. FileNameControl4 leaves layout to WPF and, after each size change, compares natural
 * and actual width to toggle a tooltip and a separate ellipsis glyph. Both can split a name into
 * digit and non-digit runs and set the digits in bold.
 */
namespace Melratra
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Alphaleonis.Win32.Filesystem;
    using ModernWpf.Controls;
    using Melratra.Properties;
    using Path = Alphaleonis.Win32.Filesystem.Path;

    /// <summary>
    /// Grid holding the name text block and a date text block bound to FileDateDate on the
    /// inherited DataContext; with no rows or columns defined, both children share the grid's
    /// single cell.
    /// </summary>
    public class FileNameControl3 : Grid
    {
        /// <summary>
        ///     Identifies the LongFolderName dependency property.
        /// </summary>
        public static readonly DependencyProperty LongFolderNameProperty = DependencyProperty.Register(
            name: "LongFolderName",
            propertyType: typeof(string),
            ownerType: typeof(FileNameControl3),
            typeMetadata: new UIPropertyMetadata(
                defaultValue: "",
                propertyChangedCallback: OnFolderPathChanged)
        );

        /// <summary>
        ///     Identifies the LongFileName dependency property.
        /// </summary>
        public static readonly DependencyProperty LongFileNameProperty = DependencyProperty.Register(
            name: "LongFileName",
            propertyType: typeof(string),
            ownerType: typeof(FileNameControl3),
            typeMetadata: new UIPropertyMetadata(
                defaultValue: "",
                propertyChangedCallback: OnPathChanged)
        );

        /// <summary>
        /// Set to true only by OpenAsToDo, after the file has been read and the border tinted;
        /// MeasureOverride2 then sizes to the text block's own desired size instead of the trimmed
        /// name.
        /// </summary>
        public bool isToDo;
        public TextBlock textBlock = new TextBlock();
        private bool isRestarted;
        private double MarginForFolderDate;
        private readonly Stopwatch sw1 = new Stopwatch();
        private bool completed = true;
        public TextBlock textBlockDate = new TextBlock();

        public FileNameControl3()
        {
            // WPF adds a trailing ellipsis when the text still overflows, on top of the manual
            // trimming done in GetTrimmedPath.
            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            // The path is resolved against the DataContext, so a date appears only when that
            // object exposes a FileDateDate property.
            var ToDateBinding = new Binding(path: "FileDateDate");
            textBlockDate.SetBinding(dp: TextBlock.TextProperty, binding: ToDateBinding);

            // With clipping off, children may draw past the grid's edges instead of being cut
            // there.
            ClipToBounds = false;
            Children.Add(textBlock);
            Children.Add(textBlockDate);
        }

        /// <summary>
        /// Measures the children, then sizes to the trimmed name rather than to the children, and
        /// rewrites the text block through Boldify as a side effect. An empty name gives a zero
        /// size, which also keeps Boldify from reading the first character of an empty string.
        /// </summary>
        protected Size MeasureOverride2(Size constraint)
        {
            // Runs first so that textBlock.DesiredSize is current for the to-do branch below.
            base.MeasureOverride(constraint);

            var fit = TrimToFit(FileName, constraint);
            if (fit.Item1.Length == 0)
                return new Size(width: 0, height: 0);

            //Avoid the ToDo issue of cutting off the first letter
            if (this.isToDo == true)
            {
                //Just ends up being zero height or we cant even get the height yet anbd we crash
                if (textBlock.DesiredSize.Height < 1)
                    return new Size(width: 0, height: 0);

                Size ToDoSize = new Size(width: this.textBlock.DesiredSize.Width, height: this.textBlock.DesiredSize.Height);
                return ToDoSize;
            }

            // The trimmed text, not FileName, goes to Boldify, so the digit runs shown are those
            // that survived trimming.
            Boldify(fit.Item1);
            return fit.Item2;
        }

        /// <summary>
        /// A null path counts as empty.
        /// </summary>
        private Tuple<string, Size> TrimToFit(string path, Size constraint)
        {
            if (path == null)
                path = "";

            // Returns the text to show and its measured size. Because the test is strictly
            // less-than, a name exactly as wide as the constraint goes on to GetTrimmedPath, which
            // returns it unchanged since CanStringFit accepts equal width.
            var desired = MeasureString(path);
            if (desired.Width < constraint.Width)
            {
                return new Tuple<string, Size>(path, desired);
            }

            path = GetTrimmedPath(
                width: constraint.Width,
                pathWithFileName: path
            );

            // Measured again so the returned size matches the shortened text with its trailing
            // dots.
            desired = MeasureString(path);
            return new Tuple<string, Size>(path, desired);
        }

        /// <summary>
        /// Uses a fixed Segoe UI face at Settings.Default.ItemFontSize in Display mode, the same
        /// setup as CanStringFit, so both agree on widths; the brush does not affect the size.
        /// </summary>
        private Size MeasureString(string str)
        {
            var fontSize = Settings.Default.ItemFontSize;
            var formattedText = new FormattedText(
                str,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                fontSize,
                Brushes.Red,
                null,
                TextFormattingMode.Display);
            return new Size(formattedText.Width, formattedText.Height);
        }

        public string LongFolderName
        {
            get => (string) GetValue(dp: LongFolderNameProperty);
            set => SetValue(dp: LongFolderNameProperty, value: value);
        }

        /// <summary>
        /// Shows the last path segment, or the whole path when that segment is blank; for a root
        /// such as C:\ the file-name part is empty, so C:\ is shown. Only FileName and the margin
        /// are set here; the text block is left as it is.
        /// </summary>
        private static void OnFolderPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var control = (FileNameControl3) o;
            control.FileName = Path.GetFileName(path: control.LongFolderName);
            if (string.IsNullOrWhiteSpace(value: control.FileName))
                control.FileName = control.LongFolderName;
            control.MarginForFolderDate = 45;
        }


        public string LongFileName
        {
            get => (string) GetValue(dp: LongFileNameProperty);
            set => SetValue(dp: LongFileNameProperty, value: value);
        }

        /// <summary>
        /// Display name derived from LongFileName or LongFolderName by the change callbacks; it is
        /// also the tooltip text when the name is trimmed.
        /// </summary>
        public string FileName { get; set; }

        public string ToDoContent { get; set; }

        /// <summary>
        /// Derives the display name: the name without its extension, else the extension alone (as
        /// for .gitignore, where the part before the dot is empty), else the raw path. For
        /// notes.2do the name becomes notes and the call goes to OpenAsToDo(false); notes.2dx goes
        /// to OpenAsToDo(true).
        /// </summary>
        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var control = (FileNameControl3) o;

            // The full path is shown first; below it is replaced with FileName, unless the file is
            // a to-do, in which case OpenAsToDo replaces it with the file contents once read.
            control.textBlock.Text = control.LongFileName;

            var ext = Path.GetExtension(path: control.LongFileName);
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path: control.LongFileName);
            if (!string.IsNullOrWhiteSpace(value: fileNameWithoutExtension))
                control.FileName = fileNameWithoutExtension;
            else if (!string.IsNullOrWhiteSpace(value: ext))
                control.FileName = ext;
            else
                control.FileName = control.LongFileName;

            var isToDo = false;
            // The comparison is case sensitive, so NOTES.2DO is treated as a plain name.
            if (ext != null)
                if (ext == ".2do" || ext == ".2dx")
                    isToDo = true;

            if (isToDo)
            {
                // Not awaited: the callback returns while the file is still being read.
                control.OpenAsToDo(ToDoX: ext == ".2dx");
                return;
            }
            else
            {
                control.textBlock.Text = control.FileName;
            }
        }

        /// <summary>
        /// Reads the whole file named by LongFileName as the displayed, wrapped text, then colours
        /// the border of the enclosing ListBoxItem, one fixed colour for .2dx and another for .2do.
        /// Any exception, such as a missing file or no ListBoxItem ancestor, ends the method at
        /// that point; text already set stays, and isToDo stays false.
        /// </summary>
        public async void OpenAsToDo(bool ToDoX)
        {
            try
            {
                this.textBlock.TextWrapping = TextWrapping.Wrap;

                using (var sr = new StreamReader(path: this.LongFileName))
                {
                    var text = await sr.ReadToEndAsync();
                    ToDoContent = text;
                    textBlock.Text = ToDoContent;
                }

                ListBoxItem container = cHelper.FindAncestor<ListBoxItem>(this);

                if (ToDoX)
                    container.BorderBrush = (SolidColorBrush) new BrushConverter().ConvertFrom("#ccd8d85b");
                else
                    container.BorderBrush = (SolidColorBrush) new BrushConverter().ConvertFrom("#ccfefe43");

                isToDo = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The tooltip carries the untrimmed FileName; GetTrimmedPath calls this only when the text
        /// must be cut.
        /// </summary>
        private void ToolTipEnable()
        {
            ToolTipService.SetToolTip(element: this, value: FileName);
        }

        private void ToolTipDisable()
        {
            ToolTipService.SetToolTip(element: this, value: null);
        }

        /// <summary>
        /// Drops one character at a time from the end until CanStringFit accepts the rest, then
        /// replaces the last two remaining characters with two dots. For example, if Holiday2019 is
        /// too wide and Holiday20 is the longest prefix that fits, the result is Holiday.. ; a
        /// remainder shorter than two characters is returned as it is. The method also switches the
        /// tooltip on or off.
        /// </summary>
        private string GetTrimmedPath(double width, string pathWithFileName)
        {
            if (pathWithFileName == "")
                return "";

            var canStringFit = CanStringFit(
                str: pathWithFileName,
                w: width
            );


            if (canStringFit)
            {
                ToolTipDisable();
                return pathWithFileName;
            }

            ToolTipEnable();

            // Each pass builds a new FormattedText, so the cost grows with the number of
            // characters removed.
            while (!CanStringFit(
                str: pathWithFileName,
                w: width
            )) pathWithFileName = pathWithFileName.Substring(0, pathWithFileName.Length - 1);

            if (pathWithFileName.Length < 2)
                return pathWithFileName;

            pathWithFileName = pathWithFileName.Substring(0, pathWithFileName.Length - 2) + "..";
            return pathWithFileName;
        }

        /// <summary>
        /// Null counts as fitting, and a width equal to w also fits; only a strictly wider string
        /// fails.
        /// </summary>
        public bool CanStringFit(string str, double w)
        {
            if (str == null)
                return true;

            var fontSize = Settings.Default.ItemFontSize;
            var fText = new FormattedText(
                str,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                fontSize,
                Brushes.Black,
                null,
                TextFormattingMode.Display);
            if (fText.Width > w)
                return false;

            return true;
        }

        /// <summary>
        /// Accepts only the ASCII digits 0 to 9, and returns true for an empty string because the
        /// loop never runs.
        /// </summary>
        private bool isInteger(string str)
        {
            foreach (var ch in str)
                if (ch < '0' || ch > '9')
                    return false;

            return true;
        }

        /// <summary>
        /// Rebuilds the text block content from fName. Names starting with _ or . are shown whole
        /// in italics, using FileName rather than the trimmed fName. Otherwise, the capturing group
        /// makes the split keep the digit runs, so IMG2024_05 becomes IMG, 2024, _ and 05, with
        /// empty pieces skipped; digit runs are set bold and one unit smaller than ItemFontSize.
        /// </summary>
        private void Boldify(string fName)
        {
            var targetFontSize = Settings.Default.ItemFontSize;

            // Needs a non-empty fName; MeasureOverride2 meets this by returning early on an empty
            // trimmed name.
            if (fName.Substring(startIndex: 0, length: 1) == "_" || fName.Substring(startIndex: 0, length: 1) == ".")
            {
                // Setting Text replaces any inlines left from an earlier call, so content does not
                // pile up.
                textBlock.Text = "";
                var italicText = new Italic();
                italicText.Inlines.Add(FileName);
                textBlock.Inlines.Add(italicText);
                return;
            }

            textBlock.Text = "";
            if (fName != null)
            {
                var textBlockContainer = new TextBlock();
                var results = Regex.Split(input: fName, pattern: @"([0-9]+)");
                foreach (var r in results)
                    if (!string.IsNullOrEmpty(value: r))
                    {
                        long le;
                        // A digit run too large for long, such as one of 20 digits, fails TryParse
                        // and stays in normal weight.
                        var result = long.TryParse(s: r, result: out le);
                        if (result)
                        {
                            var bold = new Bold();
                            bold.FontSize = targetFontSize - 1;
                            bold.Inlines.Add(r);
                            textBlockContainer.Inlines.Add(bold);
                        }
                        else
                        {
                            textBlockContainer.Inlines.Add(new Run(r));
                        }
                    }

                // The pieces sit in an inner TextBlock added as a single inline, so they are laid
                // out together as one element.
                textBlock.Inlines.Add(textBlockContainer);
            }
        }
    }

    /// <summary>
    /// DockPanel whose last child, the name text block, fills the space to the left of an optional
    /// ellipsis glyph docked on the right.
    /// </summary>
    public class FileNameControl4 : DockPanel
    {
        /// <summary>
        ///     Identifies the LongFolderName dependency property.
        /// </summary>
        public static readonly DependencyProperty LongFolderNameProperty = DependencyProperty.Register(
            name: "LongFolderName",
            propertyType: typeof(string),
            ownerType: typeof(FileNameControl4),
            typeMetadata: new UIPropertyMetadata(
                defaultValue: "",
                propertyChangedCallback: OnFolderPathChanged)
        );

        /// <summary>
        ///     Identifies the LongFileName dependency property.
        /// </summary>
        public static readonly DependencyProperty LongFileNameProperty = DependencyProperty.Register(
            name: "LongFileName",
            propertyType: typeof(string),
            ownerType: typeof(FileNameControl4),
            typeMetadata: new UIPropertyMetadata(
                defaultValue: "",
                propertyChangedCallback: OnPathChanged)
        );

        public TextBlock textBlock;
        public bool isToDo;
        /// <summary>
        /// Used only when BoldifyNumbers is on, because Boldify turns off TextTrimming and WPF's
        /// own ellipsis is then lost.
        /// </summary>
        private TextBlock textBlockEllipsis = new TextBlock();
        
        public FileNameControl4()
        {

            // With LastChildFill, the text block has to be added after the glyph to take the
            // remaining width.
            LastChildFill = true;
            SetDock(element: textBlockEllipsis, dock: Dock.Right);

            textBlock = new TextBlock();
            // A resource reference, so the colour follows later changes to TextPrimaryBrush.
            textBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");

            // Queued at ApplicationIdle priority, so the overflow check runs after pending layout
            // and input work rather than inside the size change.
            this.textBlock.SizeChanged += (a, b) =>
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    if (this.FileName == null)
                        return;

                    // Measuring with infinite space gives the natural width of the full name; an
                    // ActualWidth below that means the name is cut.
                    this.textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    var actualWidth = textBlock.DesiredSize.Width;

                    if (textBlock.ActualWidth < actualWidth) //indicates that full name will not fit
                    {
                        ToolTipService.SetToolTip(this.textBlock, this.FileName);
                        // The glyph is needed only when WPF trimming is off, as after Boldify;
                        // with CharacterEllipsis, WPF draws its own ellipsis.
                        if (this.textBlock.TextTrimming == TextTrimming.None)
                        {
                            this.textBlockEllipsis.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        ToolTipService.SetToolTip(this.textBlock, null);
                        this.textBlockEllipsis.Visibility = Visibility.Collapsed;
                    }
                }));
            };

            // The setting is read once here, so changing it later does not add or remove the glyph
            // on existing controls, while OnPathChanged reads it afresh on each path.
            if (Settings.Default.BoldifyNumbers)
            {
                textBlockEllipsis.Text = "⁞";
                textBlockEllipsis.Visibility = Visibility.Collapsed;
                Children.Add(textBlockEllipsis);
            }
            else
            {
                textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            }

            TextOptions.SetTextFormattingMode(textBlock, TextFormattingMode.Display);

            Children.Add(textBlock);
        }

        public string LongFolderName
        {
            get => (string) GetValue(dp: LongFolderNameProperty);
            set => SetValue(dp: LongFolderNameProperty, value: value);
        }

        /// <summary>
        /// Same name rule as FileNameControl3, but this version also writes the text block; if
        /// getting the file name throws, a fixed placeholder text is shown instead.
        /// </summary>
        private static void OnFolderPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var control = (FileNameControl4) o;
            try
            {
                control.FileName = Path.GetFileName(path: control.LongFolderName);
                if (string.IsNullOrWhiteSpace(value: control.FileName))
                    control.FileName = control.LongFolderName;

                control.textBlock.Text = control.FileName;
            }
            catch
            {
                control.FileName = "INVALID NAME";
                control.textBlock.Text = control.FileName;
            }
        }

        public string LongFileName
        {
            get => (string) GetValue(dp: LongFileNameProperty);
            set => SetValue(dp: LongFileNameProperty, value: value);
        }

        public string FileName { get; set; }

        public string ToDoContent { get; set; }

        /// <summary>
        /// Derives FileName as in FileNameControl3, appending the extension when ShowFileExtension
        /// is set: report.pdf shows as report.pdf with the setting on and as report with it off. If
        /// Path throws, the name comes from cHelperFiles.GetFileNameWithoutExtensionFromPath and
        /// the extension is treated as empty, so the file cannot count as a to-do.
        /// </summary>
        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var control = (FileNameControl4) o;
            string ext;
            string fileNameWithoutExtension;
            try
            {
                ext = Path.GetExtension(path: control.LongFileName);
                
                fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path: control.LongFileName);
            }
            catch (Exception ex)
            {
                fileNameWithoutExtension = cHelperFiles.GetFileNameWithoutExtensionFromPath(control.LongFileName);
                ext = "";
                //Just in case the odd .PIDLLIST_A
            }
            
            if (!string.IsNullOrWhiteSpace(value: fileNameWithoutExtension))
            {
                if (Settings.Default.ShowFileExtension)
                {
                    fileNameWithoutExtension += ext;
                }
                control.FileName = fileNameWithoutExtension;
            }
                
            else if (!string.IsNullOrWhiteSpace(value: ext))
                control.FileName = ext;
            else
                control.FileName = control.LongFileName;

            var isToDo = false;

            if (!string.IsNullOrWhiteSpace(value: ext)) //Some files dont have an extension which will cause a crash
                {
                    if (ext == ".2do" || ext == ".2dx")
                        isToDo = true;
                }


            if (isToDo)
            {

                control.OpenAsToDo(ext == ".2dx");
                return;
            }
            else
            {
                // Boldify reads the first character, so an empty name takes the plain-text path
                // instead.
                if(Settings.Default.BoldifyNumbers && control.FileName != "")
                    control.Boldify(control.FileName);
                else
                    control.textBlock.Text = control.FileName;
            }
        }

        public async void OpenAsToDo(bool ToDoX)
        {
            try
            {
                this.textBlock.TextWrapping = TextWrapping.Wrap;

                using (var sr = new StreamReader(path: this.LongFileName))
                {
                    var text = await sr.ReadToEndAsync();
                    ToDoContent = text;
                    textBlock.Text = ToDoContent;
                }

                ListBoxItem container = cHelper.FindAncestor<ListBoxItem>(this);

                if (ToDoX)
                {
                    container.BorderBrush = (SolidColorBrush)this.FindResource("ToDoCheckedBrush");
                }
                else
                {
                    container.BorderBrush = (SolidColorBrush)this.FindResource("ToDoBrush");
                }

                isToDo = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The same overflow check as the handler attached in the constructor, run at once rather
        /// than queued.
        /// </summary>
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //In a flat listview too many errors hen setting the tooltip
            if(this.FileName == null)
                return;

            this.textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var actualWidth = textBlock.DesiredSize.Width;

            if (textBlock.ActualWidth < actualWidth) //indicates that full name will not fit
            {
                ToolTipService.SetToolTip(this.textBlock, this.FileName);
                if (this.textBlock.TextTrimming == TextTrimming.None)
                {
                    this.textBlockEllipsis.Visibility = Visibility.Visible;
                }
            }
            else
            {
                ToolTipService.SetToolTip(this.textBlock, null);
                this.textBlockEllipsis.Visibility = Visibility.Collapsed;
            }
        }

        private bool isInteger(string str)
        {
            foreach (var ch in str)
                if (ch < '0' || ch > '9')
                    return false;

            return true;
        }

        /// <summary>
        /// Turning off trimming leaves the overflow cue to the ellipsis glyph shown by the
        /// size-change check. The split uses cHelper.NumbersRegex, and digit runs get bold weight
        /// at the normal size.
        /// </summary>
        private void Boldify(string fName)
        {
            this.textBlock.TextTrimming = TextTrimming.None;

            if (fName != null)
            {
                // Names with a leading _ or . show FileName whole in italics, as in
                // FileNameControl3.
                if (fName.Substring(startIndex: 0, length: 1) == "_" || fName.Substring(startIndex: 0, length: 1) == ".")
                {
                    textBlock.Text = "";
                    var italicText = new Italic();
                    italicText.Inlines.Add(FileName);
                    textBlock.Inlines.Add(italicText);
                    return;
                }

                var textBlockContainer = new TextBlock();
                var results = cHelper.NumbersRegex.Split(input: fName);
                foreach (var r in results)
                    if (!string.IsNullOrEmpty(value: r))
                    {
                        long le;
                        var result = long.TryParse(s: r, result: out le);
                        if (result)
                        {
                            var bold = new Run(r);
#pragma warning disable 612, 618
                            bold.FontWeight = FontWeights.Bold;
#pragma warning restore 612, 618

                            textBlockContainer.Inlines.Add(bold);
                        }
                        else
                        {
                            textBlockContainer.Inlines.Add(new Run(r));
                        }
                    }

                // Cleared first so that a repeated call replaces the earlier runs instead of
                // appending to them.
                textBlock.Inlines.Clear();
                textBlock.Inlines.Add(textBlockContainer);
            }
        }
    }
}
