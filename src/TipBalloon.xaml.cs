using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    /// <summary>
    /// A small tip shown in a popup next to the control it explains.
    /// </summary>
    public partial class TipBalloon : UserControl
    {
        public TipBalloon()
        {
            InitializeComponent();
        }

        public string TipText
        {
            get { return (string)GetValue(TipTextProperty); }
            set { SetValue(TipTextProperty, value); }
        }

        public static readonly DependencyProperty TipTextProperty =
            DependencyProperty.Register("TipText", typeof(string), typeof(TipBalloon), new PropertyMetadata(string.Empty));
    }
}
