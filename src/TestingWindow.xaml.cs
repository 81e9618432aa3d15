using System.Windows;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for TestingWindow.xaml
    /// </summary>
    public partial class TestingWindow : Window
    {
        /// <summary>
        /// The window's only content is the empty Grid in its XAML.
        /// </summary>
        public TestingWindow()
        {
            InitializeComponent();
        }
    }
}
