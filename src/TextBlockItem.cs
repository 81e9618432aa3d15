namespace Melratra
{
    /// <summary>
    /// One run of text in a TextBlockGroup. strength picks the colour: 1 important (emphasised),
    /// 0 normal, -1 unimportant (dim).
    /// </summary>
    public class TextBlockItem
    {
        public string text;
        public int strength;

        public TextBlockItem(string text, int strength)
        {
            this.text = text;
            this.strength = strength;
        }
    }
}
