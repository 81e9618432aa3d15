using System.Runtime.Remoting.Contexts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for FlyoutUC.xaml
    /// </summary>
    public partial class FlyoutUC : UserControl
    {
        public FlyoutUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ignored while pinned, so a pinned flyout keeps its current expanded state.
        /// </summary>
        internal void TryExpand()
        {
            if (!IsPinned)
            {
                IsExpanded = true;
            }
        }
        /// <summary>
        /// Same pin rule as TryExpand; a pinned flyout is never collapsed here.
        /// </summary>
        internal void TryCollapse()
        {
            if (!IsPinned)
            {
                IsExpanded = false;
            }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(FlyoutUC), new PropertyMetadata(OnIsExpandedChanged));


        /// <summary>
        /// Any change, whether expanding or collapsing, scrolls the recent list back to the top and
        /// shows or hides the flyout.
        /// The list is null-checked because this can fire before the template parts exist.
        /// </summary>
        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FlyoutUC item = (FlyoutUC)d;
            if (item != null)
            {
                item.recentDest?.FilesScrollViewer?.ScrollToTop();
                // The flyout shows only while expanded.
                item.Visibility = item.IsExpanded ? Visibility.Visible : Visibility.Collapsed;
            }
        }


        public bool IsPinned
        {
            get { return (bool)GetValue(IsPinnedProperty); }
            set { SetValue(IsPinnedProperty, value); }
        }

        public static readonly DependencyProperty IsPinnedProperty =
            DependencyProperty.Register("IsPinned", typeof(bool), typeof(FlyoutUC), new PropertyMetadata(OnIsPinnedChanged));

        private static void OnIsPinnedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void thisUC_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Main_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            //while options pane isn't shown, trigger the context menu from the other pane (left or right browser). Needs to be here, in outside pane area.
            JamShellContextMenu.Static_OpenContextMenu(e.OriginalSource);
        }
    }
}
