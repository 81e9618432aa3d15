/*
 * A user control that exposes a slider's minimum, maximum, value, tick frequency and two text
 * labels as dependency properties, so each can be data-bound or styled. The only logic runs when
 * the number text box loses focus: typed text is parsed and, if it lies outside the range,
 * SliderValue is clamped to the nearest bound. Text that cannot be parsed is reset to "0".
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace Melratra
{
    /// <summary>
    /// Interaction logic for SliderWithEditableNumber.xaml
    /// </summary>
    public partial class SliderWithEditableNumber : UserControl
    {
        /// <summary>
        /// SliderMin and SliderMax both default to 0.0, so until they are set, any positive number
        /// typed into the box clamps to 0.
        /// </summary>
        public static readonly DependencyProperty SliderMinProperty =
            DependencyProperty.Register("SliderMin", typeof(double), typeof(SliderWithEditableNumber), new PropertyMetadata(0.0));
        public double SliderMin
        {
            get { return (double)GetValue(SliderMinProperty); }
            set { SetValue(SliderMinProperty, value); }
        }
        public static readonly DependencyProperty SliderMaxProperty =
            DependencyProperty.Register("SliderMax", typeof(double), typeof(SliderWithEditableNumber), new PropertyMetadata(0.0));
        public double SliderMax
        {
            get { return (double)GetValue(SliderMaxProperty); }
            set { SetValue(SliderMaxProperty, value); }
        }
        public static readonly DependencyProperty SliderValueProperty =
            DependencyProperty.Register("SliderValue", typeof(double), typeof(SliderWithEditableNumber), new PropertyMetadata(0.0));
        public double SliderValue
        {
            get { return (double)GetValue(SliderValueProperty); }
            set { SetValue(SliderValueProperty, value); }
        }
        public static readonly DependencyProperty SliderTextProperty =
            DependencyProperty.Register("SliderText", typeof(string), typeof(SliderWithEditableNumber), new PropertyMetadata(null));
        public string SliderText
        {
            get { return (string)GetValue(SliderTextProperty); }
            set { SetValue(SliderTextProperty, value); }
        }
        /// <summary>
        /// Tick frequency is an int, unlike the double value and bounds.
        /// </summary>
        public static readonly DependencyProperty SliderTickFrequencyProperty =
            DependencyProperty.Register("SliderTickFrequency", typeof(int), typeof(SliderWithEditableNumber), new PropertyMetadata((int)0));
        public int SliderTickFrequency
        {
            get { return (int)GetValue(SliderTickFrequencyProperty); }
            set { SetValue(SliderTickFrequencyProperty, value); }
        }
        public static readonly DependencyProperty SliderTextSecondaryProperty =
          DependencyProperty.Register("SliderTextSecondary", typeof(string), typeof(SliderWithEditableNumber), new PropertyMetadata(null));
        public string SliderTextSecondary
        {
            get { return (string)GetValue(SliderTextSecondaryProperty); }
            set { SetValue(SliderTextSecondaryProperty, value); }
        }

        public SliderWithEditableNumber()
        {
            this.InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Parses with the current culture. A number within the range leaves SliderValue untouched
        /// here. The text box text is not rewritten after clamping.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox tb = (TextBox)sender;
                if (double.TryParse(tb.Text, out double num))
                {
                    if (num < SliderMin)
                    {
                        SliderValue = SliderMin;
                    }
                    // The two checks are independent and run in order, so the max check wins when
                    // both fire: with min 10, max 5 and input 7, SliderValue becomes 10 and then
                    // 5.
                    if (num > SliderMax)
                    {
                        SliderValue = SliderMax;
                    }
                }
                else
                {
                    // Non-numeric input such as "abc" puts "0" in the box but does not change
                    // SliderValue.
                    tb.Text = "0";
                }
            }
            catch (Exception )
            {
            }
        }
    }

}
