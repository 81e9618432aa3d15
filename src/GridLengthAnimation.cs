using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Melratra
{
    /// <summary>
    /// Animates a GridLength (a row height or column width) from From to To. Only the value is
    /// interpolated; the result takes the unit of To. Example: From 24 px, To 200 px, halfway
    /// gives 112 px.
    /// </summary>
    public class GridLengthAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));

        public GridLength From
        {
            get { return (GridLength)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public GridLength To
        {
            get { return (GridLength)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public override Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        /// <summary>
        /// Before the clock has a progress the animated property keeps its base value.
        /// </summary>
        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            if (animationClock.CurrentProgress == null)
            {
                return defaultOriginValue;
            }

            double progress = animationClock.CurrentProgress.Value;
            double from = From.Value;
            double to = To.Value;

            return new GridLength(from + (to - from) * progress, To.GridUnitType);
        }
    }
}
