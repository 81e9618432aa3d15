/*
 * Renders a small HTML-like markup string into a WPF TextBlock's inlines. UpdateText wraps the
 * text in a div, turns lowercase tags and bracketed markers into uppercase tags, escapes
 * ampersands and parses the result as XML. ParseText then walks the tree recursively, mapping tags
 * to Bold, Italic, Underline, Hyperlink, LineBreak and Run inlines. When parsing fails, plain text
 * from GetCleanDialogText is shown and the failure is reported with the current language.
 * CheckIfValid applies the same div wrapping and parse, without the replacements.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;

namespace Melratra
{
    class RichTextBlock
    {
        /// <summary>
        /// Tag names are compared with the uppercased element name, so matching in ParseText
        /// ignores case.
        /// </summary>
        private const String ElementA = "A";
        private const String ElementB = "B";
        private const String ElementBr = "BR";
        private const String ElementEm = "EM";
        private const String ElementI = "I";
        private const String ElementP = "P";
        private const String ElementStrong = "STRONG";
        private const String ElementU = "U";
        private const String ElementUl = "UL";
        private const String ElementLi = "LI";
        private const String ElementDiv = "DIV";

        internal static void UpdateText(TextBlock TB, string text)
        {
            // The div wrapper gives XElement.Parse a single root, so plain text or several
            // top-level nodes still parse.
            string decoratedText = string.Format("<div>{0}</div>", text);

            // Ampersands are escaped last, so the tags produced above are untouched. A literal &
            // becomes text, while an input &amp; turns into &amp;amp; and shows as &amp;.
            decoratedText = decoratedText.Replace("<br/>", "<BR/>").Replace("<b>", "<B>").Replace("</b>", "</B>")
                .Replace("[NOVA VRSTICA]", "<BR/>")
                .Replace("[NEWLINE]", "<BR/>")
                .Replace("[BOLDSTART]", "<B>")
                .Replace("[BOLDEND]", "</B>")
                .Replace("[BOLD]", "<B>")
                .Replace("[/BOLD]", "</B>")
            .Replace("[ÚJSOR]", "<BR/>")
            .Replace("[FÉLKÖVÉR]", "<B>")
            .Replace("[NUOVA LINEA]", "<BR/>")
            .Replace("[NOVA LINHA]", "<BR/>")
            .Replace("[DÒNG MỚI]", "<BR/>")
            .Replace("[YENİ SATIR]", "<BR/>")
            .Replace("[KALIN]", "</B>")
            .Replace("[NEGRITO]", "</B>")
            .Replace("[KREPKI ZAČETEK]", "<B>")
            
            
            .Replace("&", "&amp;");

            TB.Inlines.Clear();

            try
            {
                XElement element = XElement.Parse(decoratedText);
                ParseText(TB.Inlines, element);
            }
            catch (Exception ex)
            {
                // The fallback drops all formatting and shows the text with markers stripped.
                TB.Text = GetCleanDialogText(text);

                string Jezik = $"{Properties.Settings.Default.Language}/{System.Threading.Thread.CurrentThread.CurrentUICulture.ToString()}";
                Telemetry.TrackException(new Exception("Wrong string in " + Jezik + Environment.NewLine + text + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace));
            }
        }

        /// <summary>
        /// Removes bold tags and markers and turns line breaks into spaces. Markers not listed here
        /// stay in the text.
        /// </summary>
        internal static string GetCleanDialogText(string text)
        {
           return text.Replace("<br/>", " ").Replace("<b>", "").Replace("</b>", "").Replace("<BR/>", " ").Replace("<B>", "").Replace("</B>", "")
                .Replace("[YENİ SATIR]", " ")
                .Replace("[KALIN]", "")
                .Replace("[NEGRITO]", "")
                .Replace("[NEWLINE]", " ")
                .Replace("[BOLDSTART]", "")
                .Replace("[BOLDEND]", "")
            .Replace("[ÚJSOR]", " ")
            .Replace("[FÉLKÖVÉR]", "")
            .Replace("[NUOVA LINEA]", " ")
            .Replace("[NOVA LINHA]", " ")
            .Replace("[DÒNG MỚI]", " ")
                ;
        }

        /// <summary>
        /// Formatting tags add a wrapper inline and their children go inside it, so
        /// &lt;B&gt;a&lt;I&gt;b&lt;/I&gt;&lt;/B&gt; gives Bold(Run a, Italic(Run b)). BR and LI add
        /// to the parent, and unmatched tags such as DIV pass their children to the parent.
        /// Attributes are not read.
        /// </summary>
        private static void ParseText(InlineCollection inlines, XElement element)
        {
            if (element == null) return;

            InlineCollection ic = inlines;

            switch (element.Name.ToString().ToUpper())
            {
                case ElementA:
                    Hyperlink hyperlink = new Hyperlink();
                    inlines.Add(hyperlink);
                    ic = hyperlink.Inlines;
                    break;
                case ElementB:
                case ElementStrong:
                    Bold boldText = new Bold();
                    inlines.Add(boldText);
                    ic = boldText.Inlines;
                    break;
                case ElementI:
                case ElementEm:
                    Italic italicText = new Italic();
                    inlines.Add(italicText);
                    ic = italicText.Inlines;
                    break;
                case ElementU:
                    Underline underlineText = new Underline();
                    inlines.Add(underlineText);
                    ic = underlineText.Inlines;
                    break;
                case ElementBr:
                    inlines.Add(new LineBreak());
                    break;
                case ElementLi:
                    inlines.Add(new LineBreak());
                    inlines.Add(new Run() { Text = " • " });
                    break;
            }

            foreach (XNode node in element.Nodes())
            {
                XText text = node as XText;
                if (text != null)
                {
                    ic.Add(new Run() { Text = text.Value });
                }
                else
                {
                    // Nodes that are neither text nor elements, such as comments, cast to null and
                    // are skipped by the null check above.
                    ParseText(ic, node as XElement);
                }
            }

            // P appends its line break after all of its content.
            if (element.Name.ToString().ToUpper() == ElementP)
            {
                ic.Add(new LineBreak());
            }
        }

        /// <summary>
        /// Only the wrapped XML parse is tested, without UpdateText's marker replacements or
        /// ampersand escaping. Text containing a bare &amp; therefore fails here even though
        /// UpdateText renders it.
        /// </summary>
        internal static bool CheckIfValid(string text)
        {
            try
            {
                string decoratedText = string.Format("<div>{0}</div>", text);
                XElement element = XElement.Parse(decoratedText);
                return true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("Error parsing: " + text + Environment.NewLine + ex.Message);
            }
            return false;
        }
    }
}
