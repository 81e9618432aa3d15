/*
 * Holds the metadata fields shown for one file and lays them out across a given width. Callers
 * fill FileMetadata with Add, in display order, and then call GetAsList or
 * GetAsListSecondImportant with the pixel width they have. Both layout methods write Pos and Width
 * straight onto the FileMetadataElement objects and return those same objects, so the last layout
 * run decides what any holder of an element sees. FileMetadataElement also resolves a column
 * display name through a static cache that every instance shares.
 */
using Jam.Shell;
using System;
using System.Collections.Generic;
using System.Windows;
using Vanara.PInvoke;

namespace Melratra
{
    public class FileMetadata 
    {
        public GeneralFileTypes GeneralFileType = GeneralFileTypes.Unknown;

        /// <summary>
        /// Entries keep the order they were added in, and a key may appear more than once; the
        /// layout methods read only the values, by index.
        /// </summary>
        internal List<KeyValuePair<string, FileMetadataElement>> metaEntry = new List<KeyValuePair<string, FileMetadataElement>>();

        /// <summary>
        /// Returns 0 when there are no entries or the first entry has blank text; otherwise it
        /// returns the measured text width plus an 8-unit margin.
        /// </summary>
        public double GetWidthOfFirst()
        {
            if (metaEntry.Count == 0) return 0;
            if (string.IsNullOrWhiteSpace(metaEntry[0].Value.Text)) return 0;
            return cHelper.MeasureString(metaEntry[0].Value.Text).Width + 8;
        }

        public bool HasAny { get { return metaEntry.Count > 0; } }

        public void Add(string key, FileMetadataElement value)
        {
            metaEntry.Add(new KeyValuePair<string, FileMetadataElement>(key, value));
        }

        /// <summary>
        /// Places ShouldRenderAlone entries left to right at MinWidth times the font size
        /// multiplier and stops at the first one that no longer fits. With width 300, multiplier 1
        /// and widths 100, 120, 150, the third entry would end at 370, so two entries are returned
        /// and the last one stretches to 300 - 100 = 200.
        /// </summary>
        public List<FileMetadataElement> GetAsList(double availWidth)
        {
            // Returns null here when there are no entries, but an empty list when entries exist
            // and none fit.
            if (metaEntry.Count == 0) return null;
            List<FileMetadataElement> res = new List<FileMetadataElement>();

            double pos = 0;
            for (int i = 0; i < metaEntry.Count; i++)
            {
                FileMetadataElement el = metaEntry[i].Value;
                if (!el.ShouldRenderAlone) continue;
                if (el.MinWidth * MainSettings.Instance.FontSizeMultiplier + pos > availWidth)
                {
                    break;
                }
                el.Pos = pos;
                el.Width = el.MinWidth * MainSettings.Instance.FontSizeMultiplier;
                pos += el.MinWidth * MainSettings.Instance.FontSizeMultiplier;
                res.Add(el);
            }
            if (res.Count > 0)
            {
                // The last placed entry takes the rest of the row when it is right aligned, or
                // when fewer than three entries were placed.
                if (res[res.Count - 1].TextAlign == TextAlignment.Right || res.Count < 3)
                {
                    res[res.Count - 1].Width = availWidth - res[res.Count - 1].Pos;
                }
            }
            return res;
        }

        /// <summary>
        /// Uses unscaled MinWidth and ignores ShouldRenderAlone. The entry at index 2 is anchored
        /// at the right edge by shrinking availWidth, so later entries must fit before it. With
        /// width 400 and four entries of 100, the entries sit at 0, 100 and 300, then the fourth
        /// sits at 200 with width 300 - 200 = 100.
        /// </summary>
        public List<FileMetadataElement> GetAsListSecondImportant(double availWidth)
        {
            if (metaEntry.Count == 0) return null;
            List<FileMetadataElement> res = new List<FileMetadataElement>();

            double pos = 0;
            for (int i = 0; i < metaEntry.Count; i++)
            {
                FileMetadataElement el = metaEntry[i].Value;
                // The fit test runs before index 2 shrinks availWidth, so the right-anchored entry
                // is tested against the full remaining width.
                if (el.MinWidth + pos > availWidth)
                {
                    break;
                }
                if (i == 2) { availWidth -= el.MinWidth; el.Pos = availWidth; }
                else { el.Pos = pos; pos += el.MinWidth; }
                el.Width = el.MinWidth;
                res.Add(el);
            }
            // With exactly two or three entries all keep MinWidth; otherwise the last one stretches.
            if (res.Count > 0 && res.Count != 2 && res.Count != 3) res[res.Count - 1].Width = availWidth - res[res.Count - 1].Pos;
            return res;
        }
    }

    public class FileMetadataElement
    {
        /// <summary>
        /// Looks up the static cache by the column id's string form; on a miss it asks a
        /// ShellBrowser opened on filepath for the column text and caches it. Any exception gives
        /// an empty string.
        /// </summary>
        public string GetMetadataColumnName(string filepath)
        {
            try
            {
                if (MetadataColumnNameDict.TryGetValue(SHCOLUMNID.ToString(), out string res))
                    return res;

                using (var shellBrowser = new ShellBrowser(filepath))
                {
                    string columnName = shellBrowser.GetColumnText(SHCOLUMNID, true);
                    // TryAdd does not throw when the key is already present; the first stored name
                    // stays in place.
                    MetadataColumnNameDict.TryAdd(SHCOLUMNID.ToString(), columnName);

                    return columnName;
                }
            }
            catch (Exception ex)
            {

            }
            return string.Empty;
        }

        public string GetMetadataColumnNameNEW(string filepath)
        {
            try
            {
                if (MetadataColumnNameDict.TryGetValue(PropertyKey.ToString(), out string res))
                    return res;
                else
                {
                    res = PropertyKey.GetCanonicalName();
                }
            }
            catch (Exception ex)
            {

            }
            return string.Empty;
        }

        /// <summary>
        /// Static and shared by all elements, so a name cached for one file is returned for every
        /// later file with the same column id.
        /// </summary>
        public static Dictionary<string, string> MetadataColumnNameDict = new Dictionary<string, string>();

        public string Text { get; set; }
        public double MinWidth { get; set; }
        public TextAlignment TextAlign { get; set; }
        /// <summary>
        /// When false, GetAsList skips the element; GetAsListSecondImportant places it anyway.
        /// </summary>
        public bool ShouldRenderAlone { get; set; } = true;
        /// <summary>
        /// Pos and Width are output values, written by the FileMetadata layout methods.
        /// </summary>
        public double Pos { get; set; }
        public double Width { get; set; }
        public bool Multiline { get; set; }
        public bool ShowInPreviewPane { get; set; } = true;

        public SHCOLUMNID SHCOLUMNID { get; set; }
        public Ole32.PROPERTYKEY PropertyKey { get; set; }
        public string ColumnFormat { get; set; }
    }
}
