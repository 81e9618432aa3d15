/*
 * Holds one DriveData in the MyDrive dependency property, so a drive can be set on or bound to
 * this control from XAML.
 */
using Alphaleonis.Win32.Filesystem;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for DriveDetailsUserControl.xaml
    /// </summary>
    public partial class DriveDetailsUserControl : UserControl
    {
        /// <summary>
        /// The default is null until a drive is set. Bindings write through SetValue directly
        /// rather than the CLR wrapper, so any logic added to the setter below would be skipped.
        /// </summary>
        public static readonly DependencyProperty MyDriveProperty =
            DependencyProperty.Register("MyDrive", typeof(DriveData), typeof(DriveDetailsUserControl),
                new FrameworkPropertyMetadata((DriveData)default));
        public DriveData MyDrive
        {
            set => SetValue(MyDriveProperty, value);
            get => (DriveData)GetValue(MyDriveProperty);
        }

        public DriveDetailsUserControl()
        {
            this.InitializeComponent();
        }

    }

}
