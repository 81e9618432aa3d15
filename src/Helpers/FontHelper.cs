/*
 * Decides whether a font family name is usable by requiring a normal, upright glyph typeface that
 * maps 'M', '.', '…' and '\\'. An empty name fails, and "Roboto Condensed" passes without any
 * lookup.
 */
using System.Windows;
using System.Windows.Media;

namespace Melratra.Helpers
{
    internal static class FontHelper
    {
        internal static bool IsFontValid(string font)
        {
            if (string.IsNullOrEmpty(font))
            {
                return false;
            }

            if (font == "Roboto Condensed")
            {
                return true;
            }

            var fontFamily = new FontFamily(font);
            try
            {
                var typeface = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                // Without a glyph typeface the characters cannot be checked, so the font is
                // rejected.
                if (!typeface.TryGetGlyphTypeface(out var glyph))
                {
                    return false;
                }

                // glyphIndex is overwritten by each lookup; only whether every character is mapped
                // matters.
                if (!glyph.CharacterToGlyphMap.TryGetValue('M', out var glyphIndex))
                {
                    return false;
                }

                if (!glyph.CharacterToGlyphMap.TryGetValue('.', out glyphIndex))
                {
                    return false;
                }

                if (!glyph.CharacterToGlyphMap.TryGetValue('…', out glyphIndex))
                {
                    return false;
                }

                if (!glyph.CharacterToGlyphMap.TryGetValue('\\', out glyphIndex))
                {
                    return false;
                }

                return true;
            }
            catch { }
            // Any exception thrown while building or querying the typeface ends here as false.
            return false;
        }
    }
}
