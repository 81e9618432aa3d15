using System.Windows;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for WindowHelpFileAge.xaml
    /// </summary>
    public partial class WindowHelpFileAge : Window
    {
        /// <summary>
        /// Only loads the XAML; this window has no other logic.
        /// </summary>
        public WindowHelpFileAge() => InitializeComponent();
    }
}
