using System.Windows.Media.Imaging;

namespace Melratra
{
    /// <summary>
    /// One theme folder as the settings window lists it: the folder's name and path, and its
    /// thumbnail.png (null when there is none).
    /// </summary>
    public class ThemeData
    {
        public string ThemeName { get; set; }

        public string ThemePath { get; set; }

        public BitmapSource Thumbnail { get; set; }
    }
}
