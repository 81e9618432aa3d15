using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for FilterUserControl.xaml
    /// </summary>
    public partial class FilterUserControl : UserControl
    {
        /// <summary>
        /// The bar has no behaviour of its own here; the clear button has no handler wired up in
        /// this class.
        /// </summary>
        public FilterUserControl()
        {
            this.InitializeComponent();
        }
    }
}
