
/*
 * Measures text for a WPF file list and fits file names, paths and sizes into column widths as
 * TextBlockGroup segments. Each segment has a strength of -1 (dimmed), 0 (normal) or 1
 * (highlighted). Paths go from PathToGroup or FilePathToGroup into TrimToFit2, which gets
 * per-character advance widths from GetCharacterWidths and passes those arrays to
 * FormatTextWithEllipsisInTheMiddle or FormatTextWithEllipsis, so shortening subtracts array
 * entries instead of measuring again. GetFormattedTextGroup joins a group's segments into one
 * FormattedText and colours each segment's character range by its strength, while
 * FileSizeConverter builds such groups for byte counts. Font size, typefaces, the cached glyph
 * typeface, brushes and the ellipsis and separator glyph widths come from MainSettings.Instance,
 * and display options come from Properties.Settings.Default.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;


namespace Melratra {
    class FileRendererHelper {

        /// <summary>
        /// Width below which TrimToFit2, when not forced to keep the full path, drops the directory
        /// part and returns only the file name.
        /// </summary>
        private static readonly int MIN_WIDTH_BEFORE_SHOWING_FILENAME_ONLY = 70;
        /// <summary>
        /// Measures line height for a typeface and size from a fixed sample with tall and
        /// descending letters, so the result does not depend on the text that is drawn later.
        /// </summary>
        public static double MeasureTextHeight(Typeface TextTypeface, double FontSize) {
            var formattedText = new FormattedText(
            "Mjqkhl",
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            TextTypeface,
            FontSize,
            Brushes.Black,
            null,
            MainSettings.TextFormattingModeGlobal,
            MainSettings.Instance.PixelsPerDip);

            // Height plus OverhangAfter gives the distance from the top of the layout box to the
            // bottom of the ink.
            double height2 = formattedText.Height + formattedText.OverhangAfter;
        
            double descent = height2 - formattedText.Extent;

            // With padding below 1, half a unit is added before rounding up, which gives tight
            // rows extra room: a measured 15.6 becomes 17 here, but 16 when padding is 1 or more.
            if (Properties.Settings.Default.ListItemPadding < 1)
            {
                return Math.Ceiling(height2 + 0.5);
            }
            else
            {
                return Math.Ceiling(height2);
            }

        }
        /// <summary>
        /// Measures the unwrapped width of text with a typeface, size and pixels-per-DIP chosen by
        /// the caller; unlike MeasureStringWidthSlow, it has no guard for empty text.
        /// </summary>
        public static double MeasureTextWidth(string text, Typeface TextTypeface, double pixelsPerDip, double  FontSize) {

            var formattedText = new FormattedText(
            text,
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            TextTypeface,
            FontSize,
            Brushes.Black,
            null,
            MainSettings.TextFormattingModeGlobal,
            pixelsPerDip);
            return formattedText.Width;

        }

        public static double MeasureTextWidthIncludeMultiplier(string text, Typeface TextTypeface, double pixelsPerDip) {

            var formattedText = new FormattedText(
            text,
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            TextTypeface,
            MainSettings.Instance.FontSize,
            Brushes.Black,
            null,
            MainSettings.TextFormattingModeGlobal,
            pixelsPerDip);
            // Scales the width measured at the current font size to its width at size 12 and
            // rounds up: 50 units at size 15 gives 50 * 12 / 15 = 40, and 51 units gives 40.8,
            // which rounds up to 41.
            return Math.Ceiling( formattedText.Width *12 / MainSettings.Instance.FontSize );

        }


        /// <summary>
        /// Null or whitespace-only input returns 0 without building a FormattedText; other text is
        /// measured with the global typeface at the given size.
        /// </summary>
        public static double MeasureStringWidthSlow(string str, double FontSize, double pixelsPerDip) {
            if (string.IsNullOrWhiteSpace(str)) { return 0; };
            var formattedText = new FormattedText(
                            str,
                            CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            MainSettings.Instance.TextTypeface,
                            FontSize,
                            Brushes.Black,
                            null,
                            MainSettings.TextFormattingModeGlobal,
                            pixelsPerDip);
            return formattedText.Width;
        }

        /// <summary>
        /// Measures the full FormattedText and returns its width and line height;
        /// GetCharacterWidths falls back to this when its glyph-table loop throws. Null or
        /// whitespace input gives a 0 by 0 size.
        /// </summary>
        public static Size MeasureStringSlow(string str, double FontSize, double pixelsPerDip) {
            if (string.IsNullOrWhiteSpace(str)) { return new Size(0, 0); };
            var formattedText = new FormattedText(
                str,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                MainSettings.Instance.TextTypeface,
                FontSize,
                Brushes.Black,
                null,
                MainSettings.TextFormattingModeGlobal,
                pixelsPerDip);
            return new Size(formattedText.Width, formattedText.Height);
        }
        /// <summary>
        /// Builds a name group in which the name is dimmed when the entry is grayed out or hidden
        /// and normal otherwise; the extension, when shown, is always dimmed.
        /// </summary>
        public static TextBlockGroup FileNameConverter(FileFolderDataBase ffd, bool showExt) {
            var tbg = new TextBlockGroup();
            if (ffd.IsGrayedOut || ffd.IsHidden) {
                tbg.textList.Add(new TextBlockItem( ffd.FileName,-1));
            } else {
                tbg.textList.Add(new TextBlockItem(ffd.FileName,0));
            }
            if (showExt) {
                // The zero-width space adds no visible width but gives text layout a break point
                // between name and extension. It counts as one character of the extension segment,
                // so colour ranges computed from segment lengths stay aligned.
                tbg.textList.Add(new TextBlockItem("\u200B" + ffd.Extension,-1));
            }

            return tbg;
        }
        /// <summary>
        /// Works like the other overload, but the caller supplies the name and extension text, for
        /// example strings already shortened by TrimToFitName, while the grayed-out and hidden
        /// flags still come from ffd.
        /// </summary>
        public static TextBlockGroup FileNameConverter(FileFolderDataBase ffd, string fileName, string extension, bool showExt) {
            var tbg = new TextBlockGroup();
            if (ffd.IsGrayedOut || ffd.IsHidden) {
                tbg.textList.Add(new TextBlockItem(fileName,-1));
            } else {
                tbg.textList.Add(new TextBlockItem(fileName,0));
            }
            if (showExt) {
                tbg.textList.Add(new TextBlockItem("\u200B" + extension,-1));
            }
            return tbg;
        }
        /// <summary>
        /// Uses a single normal-strength space instead of an empty list, so GetFormattedTextGroup
        /// has one character to lay out.
        /// </summary>
        public static TextBlockGroup CreateBlankTextGroup() {
            var tbg = new TextBlockGroup();
            tbg.textList.Add(new TextBlockItem(" ",0));
            return tbg;
        }
        /// <summary>
        /// Fits a full path to a width and always forces the directory part, whatever the
        /// ShowFullPath setting is.
        /// </summary>
        public static TextBlockGroup PathToGroup(string path, double width) {
            var tbg = new TextBlockGroup();
            var res = TrimToFit2(path, width, true);

            
            // An empty directory part means TrimToFit2 returned a bare name or the "?"
            // placeholder, so one normal segment is enough.
            if (string.IsNullOrEmpty(res.Item2)) {
                tbg.textList.Add(new TextBlockItem(res.Item1,0));
            } else {
                // The dimmed directory part is added only when the width exceeds 70 scaled by the
                // font size multiplier; narrower cells show just the file name, even though
                // TrimToFit2 produced a directory part.
                if (width > 70 * MainSettings.Instance.FontSizeMultiplier) {
                    tbg.textList.Add(new TextBlockItem(res.Item1, -1));
                }
                tbg.textList.Add(new TextBlockItem(res.Item2,0));
                // The ellipsis forms are shorter than the text they replace, so a combined length
                // below the path length marks the group as shortened: if "C:\Users\a\b.txt" (16
                // characters) gives "C:\…\" and "b.txt", the total is 10.
                if(res.Item1.Length + res.Item2.Length < path.Length) {
                    tbg.IsShortened = true;
                }

            }


            return tbg;
        }

        /// <summary>
        /// A non-blank alias replaces the path entirely and flags the group as shortened. Otherwise
        /// TrimToFit2 runs without forcing, so the ShowFullPath setting decides whether a directory
        /// part appears.
        /// </summary>
        public static TextBlockGroup FilePathToGroup(PathData ffd, double width) {
            var tbg = new TextBlockGroup();

            if (!string.IsNullOrWhiteSpace( ffd.Alias )) {
                tbg.textList.Add(new TextBlockItem(ffd.Alias,0));
                tbg.IsShortened = true;
                return tbg;
            }
            var res = TrimToFit2(ffd.FullPath, width);
            // The directory part is added dimmed even when it is empty, so this branch always
            // produces two segments.
            tbg.textList.Add(new TextBlockItem(res.Item1,-1));
            tbg.textList.Add(new TextBlockItem(res.Item2,0));
            if (res.Item1.Length + res.Item2.Length < ffd.FullPath.Length) {
                tbg.IsShortened = true;
            }

            return tbg;

        }

        /// <summary>
        /// Cuts characters from the end until the text plus an ellipsis fits, using the caller's
        /// per-character widths in ar (one entry per character of text) and total size, so nothing
        /// is measured again. Example: six characters of width 10, ellipsis width 8 and a limit of
        /// 45 give 68, then 58, 48 and 38 after three removals, which yields "abc…".
        /// </summary>
        public static string FormatTextWithEllipsis(string text, double[] ar, Size size, double constraintWidth, bool isPath = false) {
            if (string.IsNullOrWhiteSpace(text) || constraintWidth < 1) {
                return string.Empty;
            }
            var textWidth = size.Width;

            textWidth += MainSettings.Instance.EllipsisGlyphWidth;

            // A path result also ends with a separator after the ellipsis, so that separator's
            // width is reserved too.
            if (isPath) {
                textWidth += MainSettings.Instance.PathSeparatorGlyphWidth;
            }
            var textLastIndex = ar.Length - 1;
            // For paths, the first three characters, such as "C:\", are never removed.
            var minIndex = isPath ? 3 : 0;
            while (textWidth > constraintWidth && textLastIndex >= minIndex) {
                textWidth -= ar[textLastIndex];
                textLastIndex--;
            }
            // When a path is cut back to its root, the method returns an empty string, and callers
            // treat that as failure and use their own fallback. Plain text that cannot fit at all
            // leaves textLastIndex at -1 and yields just the ellipsis.
            if (textLastIndex <= minIndex) {
                if (isPath) {
                    return string.Empty;
                }
            }
            if (!isPath) {
                return text.Substring(0, textLastIndex + 1) + "…";
            } else {
                return text.Substring(0, textLastIndex + 1) + "…\\";
            }
        }

        /// <summary>
        /// Measures the text at the current font size and shortens it only when the measured width
        /// exceeds the limit; empty or whitespace text, or a limit below 1, returns an empty
        /// string.
        /// </summary>
        public static string FormatTextWithEllipsisInTheMiddle(string text, double constraintWidth, bool isPath = false) {
            if (string.IsNullOrWhiteSpace(text) || constraintWidth < 1) {
                return string.Empty;
            }
            var ar = new double[text.Length];
            var size = GetCharacterWidths(text, MainSettings.Instance.FontSize, ref ar);
            if (size.Width <= constraintWidth) {
                return text;
            } else {
                return FormatTextWithEllipsisInTheMiddle(text, ar, size, constraintWidth, isPath);
            }
        }
        /// <summary>
        /// Shortens text by replacing a middle run of characters with an ellipsis, working only
        /// from the width array and size from GetCharacterWidths. An empty return means no
        /// shortened form fitted, and TrimToFit2 and TrimToFitName then fall back to other forms.
        /// </summary>
        public static string FormatTextWithEllipsisInTheMiddle(string text, double[] ar, Size size, double constraintWidth, bool isPath = false) {
            var minIndex = isPath ? 3 : 0;
            // Texts of 7 characters or fewer (10 for paths) are too short to split in the middle,
            // so they are trimmed at the end instead.
            if (text.Length <= 7 + minIndex) {
                return FormatTextWithEllipsis(text, ar, size, constraintWidth, isPath);
            }

            var textWidth = size.Width;

            if (isPath) {
                // A trailing separator is taken out of the width total and the array goes through
                // SkipLast; the separator is added back after the result is built.
                if (text.Last().Equals( '\\')) {
                    ar = ar.SkipLast().ToArray();
                    textWidth -= MainSettings.Instance.PathSeparatorGlyphWidth;
                }
            }

            // The cut starts at the middle, moved right for short texts so the head keeps at least
            // 4 characters (7 for paths): an 8-character name gives textMid 4, which is raised to
            // 5, so the head starts as 4 characters.
            var textMid = text.Length / 2;
            if (textMid < 5 + minIndex && text.Length > 5 + minIndex) {
                textMid = 5 + minIndex;
            }
            // The kept text is text[0, textFirstIndex), then the ellipsis, then
            // text[textLastIndex, end). At this point textWidth still counts every character, and
            // it is reduced as the cut widens.
            int textFirstIndex = textMid - 1;
            int textLastIndex = textMid + 1;
            var it = 0;

            textWidth += MainSettings.Instance.EllipsisGlyphWidth;
            var minIndex2 = isPath ? 3 : 0;
            // Each pass widens the cut by one character until the estimate fits, or until the head
            // is down to the root for paths or is empty otherwise.
            while (textWidth > constraintWidth && textFirstIndex > minIndex2) {

                var LastRemainCount = ar.Length - textLastIndex;
                // When fewer than 4 characters remain after the cut, the tail is folded into the
                // head by swapping each tail width for the width of the next head character, so
                // the ellipsis moves to the end. With "abcdefghij", the first pass gives
                // "abcd…hij"; the second pass folds the 3-character tail into a head of "abcdefg"
                // and then drops one character, which leaves "abcdef…".
                if (LastRemainCount < 4) {
                    for (int i = 0; i < LastRemainCount; i++) {
                        textWidth = textWidth + ar[textFirstIndex + i + 1] - ar[ar.Length - 1 - i];
                    }
                    textFirstIndex += LastRemainCount;
                    textLastIndex = ar.Length;
                }
                it++;
                // While the head is longer than 4 characters (7 for paths) and a tail remains, the
                // cut alternates sides: even passes shorten the head and odd passes shorten the
                // tail. Otherwise the cut grows only on the side that still has room.
                if (textFirstIndex > 4 + minIndex && textLastIndex < ar.Length) {

                    if (it % 2 == 0) {
                        textFirstIndex--;
                        textWidth -= ar[textFirstIndex];
                    } else {
                        textLastIndex++;
                        if (textLastIndex < ar.Length) {
                            textWidth -= ar[textLastIndex];
                        }
                    }
                } else if (textLastIndex < ar.Length) {
                    textLastIndex++;
                    if (textLastIndex < ar.Length - 1) {
                        textWidth -= ar[textLastIndex];
                    }

                } else {
                    textFirstIndex--;
                    textWidth -= ar[textFirstIndex];

                }
            }
            // If the estimate is still too wide after the loop, the method returns empty so the
            // caller can fall back.
            if (textWidth > constraintWidth) {
                return string.Empty;
            }
            var resText = text.Substring(0, textFirstIndex) + "…" + (textLastIndex < ar.Length ? text.Substring(textLastIndex) : "");

            // Path results always end with a separator, which restores the one removed above or
            // adds one after a bare ellipsis.
            if (isPath) {
                if (!resText.Last().Equals( '\\')) {
                    resText += "\\";
                }
            }

            return resText;
        }

        /// <summary>
        /// Splits a path into a directory part and a file name, shortens them to fit a width and
        /// returns them as Item1 and Item2 for the group builders. Without forceFullPath, the
        /// ShowFullPath setting decides whether a directory part is kept; null or whitespace input
        /// gives ("", "?").
        /// </summary>
        public static Tuple<string, string> TrimToFit2(string fullpath, double constraintwidth, bool forceFullPath = false) {

            if (fullpath == null || string.IsNullOrWhiteSpace(fullpath)) {
                return new Tuple<string, string>("", "?");
            }

            // A string without a backslash is treated as a bare name and returned whole, so
            // "abcd" gives "abcd".
            if(fullpath.Length > 0 && fullpath.IndexOf("\\") == -1) {
                var newPath = fullpath;
                return new Tuple<string, string>("", newPath);
            }

            var rootFull = "";
            // When the file name from cHelperFiles is empty, the whole path is treated as the
            // directory part below.
            var fileName = cHelperFiles.GetFileNameWithExtFromPath(fullpath);
            // With full paths off, only the file name is returned, unshortened, or the whole path
            // when no file name was found.
            if (!Properties.Settings.Default.ShowFullPath && !forceFullPath) {
                if (string.IsNullOrWhiteSpace(fileName)) {
                    return new Tuple<string, string>("", fullpath);
                }
                return new Tuple<string, string>("", fileName);
            } else {
                string rest;

                if (string.IsNullOrWhiteSpace(fileName)) {
                    rest = fullpath;
                } else {
                    rest = fullpath.Substring(0, fullpath.Length - fileName.Length);
                }

                // The directory part always ends with a separator, so the middle-ellipsis step can
                // treat its last character as that separator.
                rest = Alphaleonis.Win32.Filesystem.Path.AddTrailingDirectorySeparator(rest);
                // The per-character widths of both parts are kept, so later shortening subtracts
                // entries instead of measuring again.
                double[] ar = new double[rest.Length];
                var restSize = GetCharacterWidths(rest, MainSettings.Instance.FontSize, ref ar);
                var arFile = new double[fileName.Length];
                var fileSize = GetCharacterWidths(fileName, MainSettings.Instance.FontSize, ref arFile);
                double totalTextWidth;
                if (Properties.Settings.Default.ShowFullPath || forceFullPath) {
                    totalTextWidth = restSize.Width + fileSize.Width;
                } else {
                    totalTextWidth = fileSize.Width;
                }

                // When both parts fit, they are returned unchanged.
                if (totalTextWidth < constraintwidth) {
                    return new Tuple<string, string>(rest, fileName);
                }


                // The root kept for fallbacks is "C:\" when the second character is a colon and
                // the first two characters, such as a "\\" prefix, otherwise; a directory part
                // under 4 characters is its own root.
                if (rest.Length >= 4) {
                    if (rest.Substring(1, 1).Equals(@":")) {
                        //path has a root 
                        rootFull = rest.Substring(0, 3);
                    } else {
                        rootFull = rest.Substring(0, 2);
                    }
                } else {
                    rootFull = rest;
                }

                if (rest.Length > 2) {

                    // Without forcing, a width below MIN_WIDTH_BEFORE_SHOWING_FILENAME_ONLY
                    // returns only the file name, cut at the end when it is still too wide.
                    if (!forceFullPath) {
                        if (!Properties.Settings.Default.ShowFullPath || constraintwidth < MIN_WIDTH_BEFORE_SHOWING_FILENAME_ONLY) {
                            if (fileSize.Width > constraintwidth) {
                                fileName = FormatTextWithEllipsis(fileName, arFile, fileSize, constraintwidth);
                            }
                            return new Tuple<string, string>("", fileName);
                        }
                    }

                    // The directory part gets whatever width the full file name leaves, and the
                    // file name itself is never shortened on this branch.
                    double widthAvbl = constraintwidth - fileSize.Width;

                    string middleTextShortened = FormatTextWithEllipsisInTheMiddle(rest, ar, restSize, widthAvbl, true);

                    if (!string.IsNullOrEmpty(middleTextShortened)) {
                        return new Tuple<string, string>(middleTextShortened, fileName);
                    }

                    // When no middle-shortened form fits, the fallback is the root followed by
                    // "…\", for example "C:\…\", or the root alone when the directory part is only
                    // the root.
                    var rootWithEllipsis = rootFull == rest ? rootFull : rootFull + "…\\";
                    return new Tuple<string, string>(rootWithEllipsis, fileName);
                } else {
                    // A directory part of 2 characters or fewer is returned as it is.
                    return new Tuple<string, string>(rest, fileName);
                }
            }

        }

        /// <summary>
        /// Fits a name and extension into a width by shortening only the name. Both strings must be
        /// non-null; when both are whitespace, the result is ("", "?"), and in every other case ext
        /// is returned unchanged.
        /// </summary>
        public static Tuple<string, string> TrimToFitName(string name0, string ext, double constraintwidth,bool showext) {

            if (string.IsNullOrWhiteSpace(name0) && string.IsNullOrWhiteSpace(ext)) {
                return new Tuple<string, string>("", "?");
            }
            var ar = new double[name0.Length];
            var name0Size = GetCharacterWidths(name0, MainSettings.Instance.FontSize, ref ar);
            var arExt = new double[ext.Length];
            var extSize = GetCharacterWidths(ext, MainSettings.Instance.FontSize, ref arExt);
            double totalTextWidth;

            if (showext) {
                totalTextWidth = name0Size.Width + extSize.Width;
            } else {
                totalTextWidth = name0Size.Width;
            }

            // If the name, plus the extension when it is shown, fits, both are returned unchanged.
            if (totalTextWidth < constraintwidth) {
                return new Tuple<string, string>(name0, ext);
            }

            
            if (name0.Length > 2) {
                double widthAvbl;
                if (showext) {
                    widthAvbl = constraintwidth - extSize.Width;
                } else {
                    widthAvbl = constraintwidth;
                }
                // Shortening happens only for names over 2 characters, only when a positive budget
                // is left after the shown extension, and only when the extension measures narrower
                // than the name; otherwise the full name is returned.
                if (widthAvbl > 0 && extSize.Width < name0Size.Width) {
                    string middleTextShortened = FormatTextWithEllipsisInTheMiddle(name0, ar, name0Size, widthAvbl);

                    // The middle ellipsis is tried first. If no fitting form is found and the
                    // extension is shown, the name is cut at the end instead, which can shrink it
                    // to a lone ellipsis; with the extension hidden, the untouched name is
                    // returned.
                    if (!string.IsNullOrEmpty(middleTextShortened)) {
                        return new Tuple<string, string>(middleTextShortened, ext);
                    }

                    if (showext) {
                        string middleTextShortened2 = FormatTextWithEllipsis(name0, ar, name0Size, widthAvbl);
                        return new Tuple<string, string>(middleTextShortened2, ext);
                    }
                }
            }



            return new Tuple<string, string>(name0, ext);
        }






        /// <summary>
        /// Sums glyph advance widths from the font's tables and writes each character's width into
        /// array, which must hold at least text.Length entries. The returned Size holds the total
        /// width and the largest advance height; advances are in em units, so a 0.55 advance at
        /// font size 12 gives 6.6.
        /// </summary>
        public static Size GetCharacterWidths(string text, double fontSize, ref double[] array) {
            var glyphTypeface = MainSettings.Instance.MyglyphTypeface;

            // The glyph typeface is cached on MainSettings.Instance; when it is not set yet,
            // UpdateGlyphTypeface supplies one for this call.
            if (glyphTypeface == null) {
                MainSettings.UpdateGlyphTypeface(fontSize, out glyphTypeface);
            }


            double totalWidth = 0;
            double maxWidth = 0;
            double advanceWidth0;
            double advanceHeight0 = 1d;
            try {
                for (int n = 0; n < text.Length; n++) {
                    ushort glyphIndex;

                    if (glyphTypeface.CharacterToGlyphMap.TryGetValue(text[n], out glyphIndex)) {
                        advanceWidth0 = glyphTypeface.AdvanceWidths[glyphIndex] * fontSize;
                        advanceHeight0 = glyphTypeface.AdvanceHeights[glyphIndex] * fontSize;
                    } else {
                        // Characters missing from the font take MGlyphWidth, and advanceHeight0
                        // keeps its previous value, which starts at 1.
                        advanceWidth0 = MainSettings.Instance.MGlyphWidth;
                    }
                    if (advanceHeight0 > maxWidth) {
                        maxWidth = advanceHeight0;
                    }

                    totalWidth += advanceWidth0;
                    array[n] = advanceWidth0;
                }
            } catch {
                return MeasureStringSlow(text, fontSize, MainSettings.Instance.PixelsPerDip);
            }
            return new Size(totalWidth, maxWidth);
        }
        /// <summary>
        /// Measures from the glyph tables like GetCharacterWidths, but without per-character output
        /// or fallback: a character missing from CharacterToGlyphMap makes the indexer throw to the
        /// caller. It also stores the glyph typeface from TextTypeface in the cache when that is
        /// unset.
        /// </summary>
        public static Size MeasureText(string text, double fontSize) {
            var glyphTypeface = MainSettings.Instance.MyglyphTypeface;
            if (glyphTypeface == null) {
                MainSettings.Instance.TextTypeface.TryGetGlyphTypeface(out glyphTypeface);
                MainSettings.Instance.MyglyphTypeface = glyphTypeface;
            }
            double totalWidth = 0;
            double maxWidth = 0;
            for (int n = 0; n < text.Length; n++) {
                ushort glyphIndex = glyphTypeface.CharacterToGlyphMap[text[n]];
                double width = glyphTypeface.AdvanceWidths[glyphIndex] * fontSize;
                double lineheight = glyphTypeface.AdvanceHeights[glyphIndex] * fontSize;
                if (lineheight > maxWidth) {
                    maxWidth = lineheight;
                }
                totalWidth += width;
            }
            return new Size(totalWidth, maxWidth);
        }

        public static int GetDecimalPartOfNumber(double number) {
            // Returns the fractional part as whole thousandths, truncated, using decimal
            // arithmetic: 12.3456 gives 0.3456 * 1000 = 345.6, which is cast to 345, and negative
            // input gives a negative result.
            return (int)((decimal)number % 1m * 1000);//3 decimal places
        }

        /// <summary>
        /// Turns a byte count into a TextBlockGroup whose segment strengths drive colouring,
        /// following the FileSizeFormat and UseMebibytes settings. A zero size with a folder state
        /// other than Set shows a placeholder instead: "..." while requested or calculating, "⦸"
        /// for no value, and null for any other state, which callers must handle. A nonzero size is
        /// formatted whatever the state.
        /// </summary>
        public static TextBlockGroup FileSizeConverter(long fileSizeLong,
            FolderSizeState folderSizeState = FolderSizeState.Set) {
            var tbg = new TextBlockGroup();

            if (fileSizeLong == 0 && folderSizeState != FolderSizeState.Set) {
                if (folderSizeState == FolderSizeState.Requested || folderSizeState == FolderSizeState.Calculating) {
                    tbg.textList.Add(new TextBlockItem("...",-1));
                } else if (folderSizeState == FolderSizeState.NoValue) {
                    tbg.textList.Add(new TextBlockItem("⦸",-1));
                } else {
                    return null;
                }
                return tbg;
            }

            RenderParams renderParams = new RenderParams();
            renderParams.StringFormat = "N1";

            bool useMebibytes = Properties.Settings.Default.UseMebibytes;
            switch (Properties.Settings.Default.FileSizeFormat) {
                case FileSizeFormats.MB:
                    double fileSizeDouble;

                    if (useMebibytes) {
                        // The MB format divides by 1024² with mebibytes on and by 1000² otherwise.
                        fileSizeDouble = (double)fileSizeLong / (1024L * 1024L);
                    } else {
                        fileSizeDouble = (double)fileSizeLong / (1000L * 1000L);
                    }

                    // Below 1 MB, the output is a normal "0" followed by the dimmed three-decimal
                    // remainder: 500,000 bytes in decimal units is 0.5, and "0.500" without its
                    // first character gives ".500".
                    if (fileSizeDouble < 1) {
                        tbg.textList.Add(new TextBlockItem("0",0));

                        tbg.textList.Add(new TextBlockItem(fileSizeDouble.ToString("N3").Substring(1),-1));


                    } else if (fileSizeDouble >= 1000) {
                        // From 1000 MB up, the thousands are highlighted, the rest of the grouped
                        // integer is normal and three decimals are dimmed. For example,
                        // 1,234,567,890 decimal bytes is 1234.56789 MB, which gives "1", then
                        // "1,234" without its first character (",234"), then ".567" in en-US
                        // formatting.
                        var megabytes = Math.Truncate(fileSizeDouble / 1000);
                        var numText = megabytes.ToString("N0");
                        var item = new TextBlockItem(numText, 1);
                        tbg.textList.Add(item);
                        var numText2 = Math.Truncate(fileSizeDouble).ToString("N0").Substring(numText.Length);
                        item = new TextBlockItem(numText2, 0);
                        tbg.textList.Add(item);

                        NumberFormatInfo fmt = CultureInfo.CurrentCulture.NumberFormat;
                        string numText3 = fmt.NumberDecimalSeparator + GetDecimalPartOfNumber(fileSizeDouble).ToString( "000");
                        item = new TextBlockItem(numText3, -1);
                        tbg.textList.Add(item);
                    } else {

                        // Between 1 and 1000 MB, the ungrouped integer part is normal and the
                        // three decimals are dimmed, so 12.3456 gives "12" and ".345".
                        string numText = Math.Truncate(fileSizeDouble).ToString();
                        tbg.textList.Add(new TextBlockItem(numText, 0));


                        NumberFormatInfo fmt = CultureInfo.CurrentCulture.NumberFormat;
                        string numText2 = fmt.NumberDecimalSeparator + GetDecimalPartOfNumber(fileSizeDouble).ToString("000");
                        tbg.textList.Add(new TextBlockItem(numText2, -1));


                    }

                    break;
                case FileSizeFormats.B:
                    // The B format splits the digit string into groups of three separated by
                    // U+2008 punctuation spaces, with lower groups dimmed more: 1234567890 gives a
                    // highlighted "1", a normal "234", then dimmed "567" and "890 B". Any digits
                    // beyond the billions stay in the first group.
                    string fileText = fileSizeLong.ToString();
                    if (fileText.Length > 9) {
                        string numText = fileText.Substring(0, fileText.Length - 9);
                        tbg.textList.Add(new TextBlockItem(numText + "\u2008", 1));
                        fileText = fileText.Substring(numText.Length);
                    }
                    if (fileText.Length > 6) {
                        string numText = fileText.Substring(0, fileText.Length - 6);
                        tbg.textList.Add(new TextBlockItem(numText + "\u2008", 0));
                        fileText = fileText.Substring(numText.Length);
                    }
                    if (fileText.Length > 3) {
                        string numText = fileText.Substring(0, fileText.Length - 3);
                        tbg.textList.Add(new TextBlockItem(numText + "\u2008", -1));
                        fileText = fileText.Substring(numText.Length);
                    }
                    tbg.textList.Add(new TextBlockItem(fileText + "\u2008B", -1));
                    break;
                case FileSizeFormats.NumberOnly:
                    // NumberOnly shows the integer with the culture's grouping and no unit.
                    var culture = CultureInfo.CurrentCulture;
                    var sizeText = fileSizeLong.ToString("N0", culture);
                    tbg.textList.Add(new TextBlockItem(sizeText, 0));

                    break;
                default:
                    // The default format picks the largest unit the size reaches, shows one
                    // decimal and puts a thin space before the localized unit name. B and KB are
                    // dimmed and GB and TB are highlighted: 1,500,000 bytes in decimal units gives
                    // 1.5 MB at normal strength.
                    if (useMebibytes) {
                        if (fileSizeLong < 1024) {
                            tbg.textList.Add(new TextBlockItem(fileSizeLong.ToString() + "\u2009" + Properties.Resources.SizeB,-1));
                        } else if (fileSizeLong < 1024L * 1024L) {
                            tbg.textList.Add(new TextBlockItem(((double)fileSizeLong / 1024).ToString(renderParams.StringFormat) + "\u2009" + Properties.Resources.SizeKB,-1));
                        } else if (fileSizeLong < 1024L * 1024L * 1024L) {
                            tbg.textList.Add(new TextBlockItem(((double)fileSizeLong / (1024L * 1024L)).ToString(renderParams.StringFormat) + "\u2009" + Properties.Resources.SizeMB,0));
                        } else if (fileSizeLong < 1024L * 1024L * 1024L * 1024L) {
                            tbg.textList.Add(new TextBlockItem(((double)fileSizeLong / (1024L * 1024L * 1024L)).ToString(renderParams.StringFormat) + "\u2009" + Properties.Resources.SizeGB,+1));
                        } else {
                            tbg.textList.Add(new TextBlockItem(((double)fileSizeLong / (1024L * 1024L * 1024L * 1024L)).ToString(renderParams.StringFormat) + "\u2009" + Properties.Resources.SizeTB,+1));
                        }
                    } else {
                        if (fileSizeLong < 1000) {
                            tbg.textList.Add(new TextBlockItem(fileSizeLong.ToString() + "\u2009" + Properties.Resources.SizeB,-1));
                        } else if (fileSizeLong < 1000L * 1000L) {
                            tbg.textList.Add(new TextBlockItem(((double)fileSizeLong / 1000).ToString(renderParams.StringFormat) + "\u2009" + Properties.Resources.SizeKB,-1));
                        } else if (fileSizeLong < 1000L * 1000L * 1000L) {
                            tbg.textList.Add(new TextBlockItem(((double)fileSizeLong / (1000L * 1000L)).ToString(renderParams.StringFormat) + "\u2009" + Properties.Resources.SizeMB,0));
                        } else if (fileSizeLong < 1000L * 1000L * 1000L * 1000L) {
                            tbg.textList.Add(new TextBlockItem(((double)fileSizeLong / (1000L * 1000L * 1000L)).ToString(renderParams.StringFormat) + "\u2009" + Properties.Resources.SizeGB,1));
                        } else {
                            tbg.textList.Add(new TextBlockItem(((double)fileSizeLong / (1000L * 1000L * 1000L * 1000L)).ToString(renderParams.StringFormat) + "\u2009" + Properties.Resources.SizeTB,1));
                        }
                    }
                    break;
            }

            return tbg;
        }

        /// <summary>
        /// Joins the group's segments into one FormattedText in the global typeface, colours each
        /// segment's character range by its strength, and sizes and trims the text for a column
        /// cell. Strength 1 is highlighted only when ColorizeLargeFileSize is on, and strength 0
        /// keeps the default foreground.
        /// </summary>
        public static FormattedText GetFormattedTextGroup(
        TextBlockGroup g,
        DrawingContext dc,
        RenderParams renderParams,
        double pixelsPerDip,
        double width = -1,
        double height = -1) {


            string fill = string.Empty;

            foreach(var i in g.textList) {
                fill += i.text;
            }


            var formattedText = new FormattedText(
                fill,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                MainSettings.Instance.TextTypeface,
                MainSettings.Instance.FontSize,
                MainSettings.Instance.TextForegroundBrush,
                null,
                MainSettings.TextFormattingModeGlobal,
                pixelsPerDip);

            var lineIndex = 0;

            foreach(var item in g.textList) {

                if(item.strength == 1 && Properties.Settings.Default.ColorizeLargeFileSize) {
                    formattedText.SetForegroundBrush(MainSettings.Instance.TextImportantBrush, lineIndex, item.text.Length);
                } else if (item.strength == -1) {
                    formattedText.SetForegroundBrush(MainSettings.Instance.TextUnimportantBrush, lineIndex, item.text.Length);
                }

                lineIndex += item.text.Length;

            }


            // If this instance is a header in the file view, the wrapping width is the column width. Else, the width will be
            // manually set from the callee.
            if (width < 0) {
                // A column width below 10 is raised to 10.
                width = Math.Max(renderParams.Width, 10d);
            }



            // When a height is given, the text may use up to FileNameMaxLines lines (at least 1)
            // within that height; without one, it stays on a single line.
            if (height != -1) {
                formattedText.MaxTextHeight = height;
                formattedText.MaxLineCount = Math.Max(1, Properties.Settings.Default.FileNameMaxLines);
            } else {
                formattedText.MaxLineCount = 1;
            }
            
            



            formattedText.Trimming = TextTrimming.CharacterEllipsis;
            formattedText.TextAlignment = renderParams.TextAlign;
            // The unconstrained single-line Width is read before MaxTextWidth is set, because
            // after that Width reflects the constrained layout and could no longer show that the
            // text overflowed.
            if (width < formattedText.Width) {
                g.IsShortened = true;
            }
            formattedText.MaxTextWidth = width;
            return formattedText;

        }

        /// <summary>
        /// Joins and colours segments like the other overload, but for free-standing text: strength
        /// 1 is always highlighted, the text stays on one line, and there is no width limit or
        /// trimming.
        /// </summary>
        public static FormattedText GetFormattedTextGroup(
        TextBlockGroup g,
        double pixelsPerDip
       ) {


            string fill = string.Empty;

            foreach (var i in g.textList) {
                fill += i.text;
            }


            var formattedText = new FormattedText(
                fill,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                MainSettings.Instance.TextTypeface,
                MainSettings.Instance.FontSize,
                MainSettings.Instance.TextForegroundBrush,
                null,
                MainSettings.TextFormattingModeGlobal,
                pixelsPerDip);

            var lineIndex = 0;

            foreach (var item in g.textList) {

                if (item.strength == 1) {
                    formattedText.SetForegroundBrush(MainSettings.Instance.TextImportantBrush, lineIndex, item.text.Length);
                } else if (item.strength == -1) {
                    formattedText.SetForegroundBrush(MainSettings.Instance.TextUnimportantBrush, lineIndex, item.text.Length);
                }

                lineIndex += item.text.Length;

            }



            formattedText.MaxLineCount = 1;


            formattedText.Trimming = TextTrimming.None;
            return formattedText;

        }

        /// <summary>
        /// Builds a FormattedText for comparing rendering settings. Tests 0 and 1 use the stored
        /// pixels-per-DIP, 2 and 3 use a fixed 1, and even and odd numbers pick Display and Ideal
        /// mode; 4 uses Display with the visual's own DPI, and any other value uses Ideal with it.
        /// When isDebug is set, a fixed Latin and CJK sample comes before addedText.
        /// </summary>
        public static FormattedText GetFormattedTextTest(
        DrawingContext dc,
        Visual visual,
        int test, string addedText, bool isDebug = true) {
            string res = isDebug ? "The Quick Brown Fox Jumps Over Lazy Dog. 示例测试文本" + addedText : addedText;

            FormattedText formattedText;
            switch (test) {
                case 0:
                    formattedText = new FormattedText(
                        res,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                       Melratra.MainSettings.Instance.TextTypeface,
                        Melratra.MainSettings.Instance.FontSize,
                        Melratra.MainSettings.Instance.TextForegroundBrush,
                        null,
                        TextFormattingMode.Display,
                        Melratra.MainSettings.Instance.PixelsPerDip
                        );
                    break;
                case 1:
                    formattedText = new FormattedText(
                        res,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                      Melratra.MainSettings.Instance.TextTypeface,
                        Melratra.MainSettings.Instance.FontSize,
                        Melratra.MainSettings.Instance.TextForegroundBrush,
                        null,
                        TextFormattingMode.Ideal,
                        Melratra.MainSettings.Instance.PixelsPerDip
                        );
                    break;
                case 2:
                    formattedText = new FormattedText(
                        res,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                      Melratra.MainSettings.Instance.TextTypeface,
                        Melratra.MainSettings.Instance.FontSize,
                        Melratra.MainSettings.Instance.TextForegroundBrush,
                        null,
                        TextFormattingMode.Display,
                        1
                        );
                    break;
                case 3:
                    formattedText = new FormattedText(
                        res,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                      Melratra.MainSettings.Instance.TextTypeface,
                        Melratra.MainSettings.Instance.FontSize,
                        Melratra.MainSettings.Instance.TextForegroundBrush,
                        null,
                        TextFormattingMode.Ideal,
                        1
                        );
                    break;
                case 4:
                    formattedText = new FormattedText(
                        res,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                      Melratra.MainSettings.Instance.TextTypeface,
                        Melratra.MainSettings.Instance.FontSize,
                        Melratra.MainSettings.Instance.TextForegroundBrush,
                        null,
                        TextFormattingMode.Display,
                        VisualTreeHelper.GetDpi(visual).PixelsPerDip
                        );
                    break;
                default:
                    formattedText = new FormattedText(
                        res,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                      Melratra.MainSettings.Instance.TextTypeface,
                        Melratra.MainSettings.Instance.FontSize,
                        Melratra.MainSettings.Instance.TextForegroundBrush,
                        null,
                        TextFormattingMode.Ideal,
                        VisualTreeHelper.GetDpi(visual).PixelsPerDip
                        );
                    break;
            }


            
            return formattedText;

        }

        /// <summary>
        /// Builds the default list layout with Name, Size, Extension and DateTime switched on, each
        /// with its own alignment, minimum width, padding and removal order; the date uses the
        /// yyyy-MM-dd format.
        /// </summary>
        public static FileViewDesign CreateDummyFileViewDesign2() {
            var fileViewDesign = new FileViewDesign();
            fileViewDesign.ItemWidth = double.NaN;
            fileViewDesign.ItemHeight = -1;
            fileViewDesign.Add(new RenderParams() { RenderElement = RenderElements.Name, IsON = true, TextAlign = TextAlignment.Left, MinWidth = 200.0, Padding = 20d });
            fileViewDesign.Add(new RenderParams() { RenderElement = RenderElements.Size, IsON = true, ElementAlign = HorizontalAlignment.Right, MinWidth = 75.0, TextAlign = TextAlignment.Right, RemovalOrder = 1, Padding = 16d });
            fileViewDesign.Add(new RenderParams() { RenderElement = RenderElements.Extension, IsON = true, ElementAlign = HorizontalAlignment.Left, MinWidth = 40.0, TextAlign = TextAlignment.Left, RemovalOrder = 3, Padding = 9d });
            fileViewDesign.Add(new RenderParams() { RenderElement = RenderElements.DateTime, IsON = true, ElementAlign = HorizontalAlignment.Right, MinWidth = 100.0, TextAlign = TextAlignment.Right, StringFormat = "yyyy-MM-dd", MarkImportant = new Tuple<int, int>(8, 2), MarkUnimportant = new Tuple<int, int>(0, 4), RemovalOrder = 2, Padding = 9 });

            // UpdateReferences runs once, after every element has been added.
            fileViewDesign.UpdateReferences();
            return fileViewDesign;
        }
        /// <summary>
        /// Builds the default layout named DefaultPath: Name is on with a minimum width of 20, and
        /// Size, Extension and DateTime are present but switched off.
        /// </summary>
        public static FileViewDesign CreateDummyFileViewDesignFavorites() {
            var fileViewDesign = new FileViewDesign();
            fileViewDesign.ViewName = "DefaultPath";
            fileViewDesign.ItemWidth = double.NaN;
            fileViewDesign.ItemHeight = -1;
            fileViewDesign.Add(new RenderParams() { RenderElement = RenderElements.Name, IsON = true, TextAlign = TextAlignment.Left, MinWidth = 20, Padding = 20d });
            fileViewDesign.Add(new RenderParams() { RenderElement = RenderElements.Size, IsON = false });
            fileViewDesign.Add(new RenderParams() { RenderElement = RenderElements.Extension, IsON = false });
            fileViewDesign.Add(new RenderParams() { RenderElement = RenderElements.DateTime, IsON = false });
            fileViewDesign.UpdateReferences();
            return fileViewDesign;
        }

        /// <summary>
        /// Builds the default layout named DefaultTab, which holds only a Name element.
        /// </summary>
        public static FileViewDesign CreateDummyFileViewDesignTabs() {
            var fileViewDesign = new FileViewDesign();
            fileViewDesign.ViewName = "DefaultTab";
            fileViewDesign.ItemWidth = double.NaN;
            fileViewDesign.ItemHeight = -1;
            fileViewDesign.Add(new RenderParams() { RenderElement = RenderElements.Name, IsON = true, TextAlign = TextAlignment.Left, MinWidth = 20, Padding = 20d });
            fileViewDesign.UpdateReferences();
            return fileViewDesign;
        }
    }
}
