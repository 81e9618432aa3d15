using System.Windows;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for PleaseWaitWindow.xaml
    /// </summary>
    public partial class PleaseWaitWindow : Window
    {
        /// <summary>
        /// Text and layout come entirely from the xaml: sized to its content and centred on screen.
        /// </summary>
        public PleaseWaitWindow()
        {
            InitializeComponent();
        }
    }
}
