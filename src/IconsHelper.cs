/*
 * Returns a 16×12 outline for a layout name: DualHorizontal adds a middle horizontal line,
 * DualVertical adds a middle vertical line, and any other name adds a line near the top.
 */
using System.Windows.Media;

namespace Melratra
{
    static class IconsHelper
    {
        public static Geometry GetIconGeometryForLayout(string layout)
        {
            if (layout == "DualHorizontal")
            {
                return Geometry.Parse("M0,0 16,0 16,12 0,12z M0,6 16,6");
            }
            else if (layout == "DualVertical")
            {
                return Geometry.Parse("M0,0 16,0 16,12 0,12z M8,0 8,12");
            }
            else
            {
                return Geometry.Parse("M0,0 16,0 16,12 0,12z M0,2 16,2");
            }

        }
    }
}
