using System.Collections.Generic;

namespace Melratra
{
    /// <summary>
    /// Runs of text drawn as one line, each in its own strength, e.g. a name and a dim extension.
    /// IsShortened tells that the text was cut to fit.
    /// </summary>
    public class TextBlockGroup
    {
        public List<TextBlockItem> textList = new List<TextBlockItem>();

        public bool IsShortened { get; set; }
    }
}
