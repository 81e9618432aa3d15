/*
 * Draws a file path in the width that layout offers, shortening it with "..." when it does not
 * fit, and shows the full path as a tooltip whenever it had to shorten. MeasureOverride stores the
 * offered width, and OnRender passes it with LongPathName to TrimToFit. TrimToFit returns a left
 * string, a right string and their measured width. The left part is drawn in an unimportant brush
 * and the file name after it in a primary brush. A left part of "alias" means the right string is
 * drawn alone in the primary brush. Changing LongPathName triggers both a new measure and a
 * redraw.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    public class PathTrimControl : FrameworkElement
    {
        /// <summary>
        /// Both brushes come from application resources at construction and are frozen in the
        /// constructor; OnRender looks them up again on every draw, so a swapped resource shows on
        /// the next render.
        /// </summary>
        Brush textcolor1 = (Brush)Application.Current.TryFindResource("TextUnimportantBrush");
        Brush textcolor2 = (Brush)Application.Current.TryFindResource("TextPrimaryBrush");
        /// <summary>
        /// Written by MeasureOverride and read by OnRender, so drawing always uses the constraint
        /// from the most recent measure pass.
        /// </summary>
        private double controlWidth;

        public PathTrimControl()
        {
            textcolor1.Freeze();
            textcolor2.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            textcolor1 = (Brush)Application.Current.TryFindResource("TextUnimportantBrush");
            textcolor2 = (Brush)Application.Current.TryFindResource("TextPrimaryBrush");

            if (string.IsNullOrWhiteSpace(LongPathName))
                return;

            double constraintwidth = this.controlWidth;
            double fontsize = Properties.Settings.Default.ItemFontSize;

            var line = TrimToFit(LongPathName, constraintwidth);

            // Both parts empty means nothing is left to show.
            if (line.Item1.Item1.Length == 0 && line.Item1.Item2.Length == 0)
                return;

            // The "alias" marker from TrimToFit means a single string, so it is centred and drawn
            // alone in the primary brush.
            if (line.Item1.Item1 == "alias")
            {
                var formattedTextx = new FormattedText(line.Item1.Item2, CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, textcolor2,
                    null, TextFormattingMode.Display);

                // Draw
                double vOffsetx = (this.ActualHeight - formattedTextx.Height) / 2;
                drawingContext.DrawText(formattedTextx, new System.Windows.Point(0, vOffsetx));
                return;
            }

            var formattedText1 = new FormattedText(line.Item1.Item1, CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, textcolor1,
                null, TextFormattingMode.Display);

            var formattedText2 = new FormattedText(line.Item1.Item2, CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, cHelper.TypefaceGlobal, fontsize, textcolor2,
                null, TextFormattingMode.Display);
            // Center vertically
            double vOffset = (this.ActualHeight - formattedText1.Height) / 2;
            // Draw
            drawingContext.DrawText(formattedText1, new System.Windows.Point(0, vOffset));
            // The file name starts where the directory text ends, and both parts share the
            // vertical offset computed from the first text's height.
            drawingContext.DrawText(formattedText2, new System.Windows.Point(formattedText1.Width, vOffset));
        }



        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);

            // Row height is the font size times 4/3; for example, a size of 12 gives 16.
            var item_height = Properties.Settings.Default.ItemFontSize * 1.3333333333333333;
            this.controlWidth = constraint.Width;

            // With an unbounded width the control asks for the full untrimmed width of the path;
            // otherwise it takes all the width offered.
            return new Size(double.IsInfinity(this.controlWidth) ? this.MeasureString("", LongPathName ?? "") : this.controlWidth, item_height);
        }

        /// <summary>
        /// Returns ((left text, right text), measured width); a null path yields ("", "?") with
        /// width 0.
        /// </summary>
        private Tuple<Tuple<string, string>, double> TrimToFit(string fullpath, double constraintwidth)
        {
            if (fullpath == null)
                return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>("", "?"), 0);

            // Don't bother if we have an alias
            if (fullpath.Length > 0)
                if (fullpath.Substring(0, 1) == "[")
                {
                    // Ellipsis out the middle of the name so it fits
                    string name2 = fullpath.Substring(1, fullpath.Length - 2);
                    name2 = SimpleEllipsis(name2, constraintwidth);
                    // A path starting with "[" is an alias: its first and last characters are
                    // dropped (for example, "[Home]" becomes "Home"), and it is shortened as one
                    // string.
                    return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>("alias", name2), this.MeasureString("", name2));
                }

            double x;
            string drive;
            string filename;
            string dir;
            string dir_part1;
            string dir_part2;

            // If GetFileName throws, the helper-split directory plus a backslash and the file name
            // are returned unshortened, with the constraint reported as their width.
            try { filename = Path.GetFileName(fullpath); } catch { return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>(cHelperFiles.ExtractDir(fullpath) + "\\", cHelperFiles.GetFileNameWithExtFromPath(fullpath)), constraintwidth); }

            dir = Path.GetDirectoryName(fullpath);
            // GetDirectoryName gives null for a root such as "C:\"; the file name is then empty,
            // so the whole path serves as the directory.
            if (dir == null)
            {
                if (string.IsNullOrWhiteSpace(filename))
                    dir = fullpath;
                else
                    dir = fullpath.Substring(0, fullpath.Length - filename.Length);

            }

            x = this.MeasureString(dir, filename);

            // Did it fit ok as-is?
            if (x < constraintwidth)
            {
                // The path fits as is, so the tooltip is cleared and the directory gets its
                // trailing separator before the file name.
                this.ToolTipDisable();
                dir = Path.AddTrailingDirectorySeparator(dir);
                return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>(dir, filename), x);  // Hit!
            }
            this.ToolTipEnable();

            // Ellipsis out the middle of the directory so the path fits
            if (dir.Length >= 3)
            {
                // The fixed prefix is kept while the middle is cut: "C:\..." keeps "C:\", and
                // other paths keep their first two characters.
                if (dir.Substring(1, 1).Equals(":"))
                    drive = dir.Substring(0, 3);
                else
                    drive = dir.Substring(0, 2);
            }
            else
                drive = dir;

            if (dir.Length > 3)
            {

                // When ShowFullPath is off or the space is under 100 wide, only the file name is
                // shown, shortened and returned as an alias.
                if (!Properties.Settings.Default.ShowFullPath || constraintwidth < 100)  // 100=arb
                {
                    this.ToolTipEnable();
                    filename = this.SimpleEllipsis(filename, constraintwidth);
                    return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>("alias", filename), this.MeasureString("", filename));
                }

                // The directory after the prefix is split in half; for "C:\abcdefgh", part1 is
                // "abcd" and part2 is "efgh", giving the first candidate "C:\abcd...efgh\".
                dir_part1 = dir.Substring(drive.Length, (dir.Length - drive.Length) / 2);
                dir_part2 = dir.Substring(dir_part1.Length + drive.Length);
                dir_part1 = dir_part1.Substring(0, dir_part1.Length);

                int iii = 0;
                do
                {
                    string candidate = String.Format("{0}{1}...{2}\\", drive, dir_part1, dir_part2);

                    x = this.MeasureString(candidate, filename);

                    if (x <= constraintwidth)
                    {
                        return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>(candidate, filename), x);
                    }

                    if (string.IsNullOrWhiteSpace(dir))
                        break;

                    iii++;
                    // The cuts alternate, starting with the first character of part2 and then the
                    // last character of part1: "C:\abcd...fgh\", then "C:\abc...fgh\", and so on
                    // until a candidate fits or both halves are empty.
                    if ((iii % 2) == 0)
                    {
                        if (dir_part1.Length > 0)
                            dir_part1 = dir_part1.Substring(0, dir_part1.Length - 1);
                    }
                    else
                    {
                        if (dir_part2.Length > 0)
                            dir_part2 = dir_part2.Substring(1);
                    }

                } while (dir_part1.Length != 0 || dir_part2.Length != 0);

                // When no middle cut fits, the prefix becomes something like "C:\..\" and the code
                // falls through to shortening the file name beside it.
                if (!string.IsNullOrWhiteSpace(dir))
                    drive += "..\\";
            }

            // Ellipsis out the filename so the file still fits
            string name = "";

            // Start with a filename the same size as the path (it did not fit), less 2 so it is not the same.
            // Size down with each iteration until we get a size which will fit.  (Biggest bucket = best result achievable quickly)

            for (int jj = filename.Length - 2; jj > 0; --jj)
            {
                // The search starts at length minus 2 and drops one character per step until
                // prefix plus name fits. If nothing fits, it ends at the first character plus
                // "...". For a name of two characters or fewer, the loop never runs and the name
                // stays empty.
                name = filename.Substring(0, jj) + "...";

                x = MeasureString(drive, name);

                if (x <= constraintwidth)
                    break;
            }

            // x is the width from the last measurement, which may still exceed the constraint.
            return new Tuple<Tuple<string, string>, double>(new Tuple<string, string>(drive, name), x);
        }

        /// <summary>
        /// Shortens one string on its own with the same loop as the file name above, clearing or
        /// setting the tooltip depending on whether shortening was needed.
        /// </summary>
        private string SimpleEllipsis(string filename, double constraintwidth)
        {
            double x = this.MeasureString("", filename);

            if (x <= constraintwidth)
            {
                this.ToolTipDisable();
                return filename;  // else give the whole thing
            }

            this.ToolTipEnable();

            string name = "";

            for (int jj = filename.Length - 2; jj > 0; --jj)
            {
                name = filename.Substring(0, jj) + "...";

                x = MeasureString("", name);

                if (x <= constraintwidth)
                    break;
            }
            return name;
        }


        /// <summary>
        /// Width of the two strings measured separately and added, using the global formatting
        /// mode; the brush does not affect the width.
        /// </summary>
        private double MeasureString(string str1, string str2)
        {
            double height = Properties.Settings.Default.ItemFontSize;

            if (str1 == null)
                str1 = "";

            var formattedText1 = new FormattedText(str1, CultureInfo.CurrentCulture,
                   FlowDirection.LeftToRight, cHelper.TypefaceGlobal, height, Brushes.Red,
                   null, MainSettings.TextFormattingModeGlobal);

            var formattedText2 = new FormattedText(str2, CultureInfo.CurrentCulture,
                   FlowDirection.LeftToRight, cHelper.TypefaceGlobal, height, Brushes.Red,
                   null, MainSettings.TextFormattingModeGlobal);

            return (formattedText1.Width + formattedText2.Width);
        }

        /// <summary>
        /// Width of the string in bold at the item font size, with null treated as empty.
        /// </summary>
        private double MeasureStringBold(string str)
        {
            double height = Properties.Settings.Default.ItemFontSize;

            if (str == null) str = "";

            var formattedText1 = new FormattedText(str, CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, cHelper.TypefaceGlobal, height, Brushes.Red,
                null, MainSettings.TextFormattingModeGlobal);

            formattedText1.SetFontWeight(FontWeights.Bold);

            return formattedText1.Width;
        }

        public string LongPathName
        {
            get { return (string)GetValue(LongPathNameProperty); }
            set { SetValue(LongPathNameProperty, value); }
        }

        /// <summary>
        /// Defaults to the empty string, which OnRender draws as nothing.
        /// </summary>
        public static readonly DependencyProperty LongPathNameProperty =
            DependencyProperty.Register("LongPathName", typeof(string), typeof(PathTrimControl),
            new UIPropertyMetadata("", OnFolderPathChanged));

        /// <summary>
        /// A redraw is requested, and a new measure too, since with unbounded width the measured
        /// size follows the path.
        /// </summary>
        private static void OnFolderPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            var uc = (PathTrimControl)o;
            uc.InvalidateMeasure();
            uc.InvalidateVisual();
        }

        void ToolTipEnable()
        {
            // The tooltip shows the untrimmed LongPathName.
            ToolTipService.SetToolTip(this, this.LongPathName);
        }

        void ToolTipDisable()
        {
            ToolTipService.SetToolTip(this, null);
        }

        /// <summary>
        /// A null string counts as fitting; otherwise it fits when its width at the item font size
        /// is no more than w.
        /// </summary>
        public bool CanStringFit(string str, double w)
        {
            if (str == null)
                return true;

            double height = Properties.Settings.Default.ItemFontSize;

            var formattedText1 = new FormattedText(str, CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, cHelper.TypefaceGlobal, height, Brushes.Black,
                null, MainSettings.TextFormattingModeGlobal);

            if (formattedText1.Width > w)
                return false;

            return true;
        }

        /// <summary>
        /// True only if every character is an ASCII digit; an empty string returns true.
        /// </summary>
        bool isInteger(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }
    }
}
