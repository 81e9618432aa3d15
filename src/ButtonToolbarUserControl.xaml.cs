/*
 * A toolbar user control that publishes its measured width into the shared MainSettings singleton
 * on every layout measure pass. It also turns its bound CurrentPath into the IsRegularFolder flag,
 * which is false for the root, computer names, WSL roots and the recycle bin.
 */
using Melratra;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for ButtonToolbarUserControl.xaml
    /// </summary>
    public partial class ButtonToolbarUserControl : UserControl
    {
        public ButtonToolbarUserControl()
        {
            InitializeComponent();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The base measure result is returned unchanged; the override only observes the
            // desired width.
            Size size = base.MeasureOverride(constraint);
            // NaN and negative widths are clamped to 0, so the shared offset is always a
            // non-negative number. For example, NaN becomes 0 and 120.5 stays 120.5.
            double actualWidth = double.IsNaN(size.Width) ? 0 : size.Width;
            if (actualWidth < 0)
            {
                actualWidth = 0;
            }

            // This is written on every measure pass, so the setting always holds the most recent
            // measured width; if several instances exist, the last one measured wins.
            MainSettings.Instance.CurrentFLBButtonsToolbarOffset = actualWidth;

            return size;
        }

        internal SharedPath CurrentPath
        {
            get { return (SharedPath)GetValue(CurrentPathProperty); }
            set { SetValue(CurrentPathProperty, value); }
        }

        public static readonly DependencyProperty CurrentPathProperty =
            DependencyProperty.Register("CurrentPath", typeof(SharedPath), typeof(ButtonToolbarUserControl), new PropertyMetadata(OnCurrentPathChanged));

        private static void OnCurrentPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ButtonToolbarUserControl thisControl = (ButtonToolbarUserControl)d;
            SharedPath path = (e.NewValue) as SharedPath;
            // Examples: null or a SharedPath with a null path gives false; "\" gives false;
            // "%RecycleBin%" gives false; a path that cHelperFiles reports as a computer name or
            // WSL root gives false; any other path string gives true.
            if(path != null && path.path!=null && path.path != @"\" && !cHelperFiles.IsComputerName(path.path) && !cHelperFiles.IsWSLRoot(path.path) && path.path != "%RecycleBin%")
                thisControl.IsRegularFolder = true;
            else
                thisControl.IsRegularFolder = false;
        }


        public bool IsRegularFolder
        {
            get { return (bool)GetValue(IsRegularFolderProperty); }
            set { SetValue(IsRegularFolderProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so the control reports a non-regular folder until a CurrentPath with
        /// a qualifying path is assigned.
        /// </summary>
        public static readonly DependencyProperty IsRegularFolderProperty =
            DependencyProperty.Register("IsRegularFolder", typeof(bool), typeof(ButtonToolbarUserControl), new PropertyMetadata(false));

    }
}
