/*
 * Hosts a drop list user control whose layout comes from its XAML; this code only loads that
 * markup.
 */
using ModernWpf.Controls;
using System.Windows;
using System.Windows.Controls;


namespace Melratra {
    /// <summary>
    /// Interaction logic for DropListUserControl.xaml
    /// </summary>
    public partial class DropListUserControl : UserControl {
        public DropListUserControl() {
            InitializeComponent();
        }
    }
}
