using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melratra
{
    class PopupAction
    {
        /// <summary>
        /// With no action set, the popup returns focus to its caller.
        /// </summary>
        public PopupActions action = PopupActions.FocusCaller;
        public string fullPath;
    }

    class PopupHelper
    {
        /// <summary>
        /// For Hyperlinks - left aligns at mouse pointer, adjusts vertical closer to target
        /// </summary>
        public static CustomPopupPlacement[] popupFixLeftOffset(Size popupSize, Size targetSize, Point p)
        {
            //horizonral correction based ob mouse pos.
            p.X -= 30;

            //correct vertical
            p.Y = p.Y - (popupSize.Height) / 2 + targetSize.Height / 2;

            // The vertical shift centres the popup on the target. Example: popup 100 high and
            // target 20 high move Y up by 50 - 10 = 40.
            return new[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }

        /// <summary>
        /// Call for this in popup Placement method for perfect center alignment and accounting for windows inherent drop shadow.
        /// Used by MoreActions button and SaveButton.
        /// </summary>
        public static CustomPopupPlacement[] PopupFixCentered(Size popupSize, Size targetSize, Point p)
        {
            // ShadowThickness must exist in application resources as a Thickness, otherwise this
            // cast throws.
            var thickness = (Thickness)Application.Current.Resources["ShadowThickness"];
            // Half the difference between opposite shadow sides. Example: Top 2 and Bottom 10
            // shift the popup 4 down, so the visible body, not the shadow, is centred.
            double shadowbottomOffset = (thickness.Bottom - thickness.Top) / 2;
            double shadowrightOffset = (thickness.Right - thickness.Left) / 2;
            // Example: popup 200 wide, target 40 wide: X moves by -100 + 20 = -80, plus the shadow
            // offset.
            p.X = p.X - (popupSize.Width) / 2 + targetSize.Width / 2 + shadowrightOffset;
            p.Y = p.Y - (popupSize.Height) / 2 + targetSize.Height / 2 + shadowbottomOffset;

            return new[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }
    }
}
