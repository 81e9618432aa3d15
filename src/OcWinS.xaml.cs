using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// The single-pane browser window: one LayoutClassic (tabs, folder columns, files and
    /// preview) beside a sidebar of drives and favorites. The sidebar is shown at the window's
    /// saved width or hidden, and the splitter beside it sets the width.
    /// </summary>
    public partial class OcWinS : OCWinBase
    {
        public OcWinS(string windowname)
        {
            InitBaseWindowStyle(windowname);
            InitializeComponent();
            OCWinType = OCWinTypes.Single;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            SidebarSetFromSettings();
            SetCustomIconPath();
        }

        /// <summary>
        /// The pane is built after the first render, as in OCWindow; its tabs are stored under the
        /// window name with "1", the name of the first pane of the two-pane window, so switching
        /// between the two window types keeps the tabs.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            var layout = new Views.LayoutClassic(_ocWindowProperties.Name + "1", _ocWindowProperties.layout1Properties);
            layout.GetBrowserVM().IsActiveBrowser = true;
            _browsers = new SinglePaneWinBrowser(_ocWindowProperties, layout);
            _windowCommandCenter = new WindowCommandCenter(this, _browsers);

            PanelCenter.Content = layout;
            BindToCurrentPath(layout.GetBrowserVM());

            _messageControl = messageControl;
            CreatePopupAnchor();
            MainGrid.Children.Add(PopupAnchor);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    layout.FocusMainContentPane();
                }
                catch { }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void OcWinS_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                MainGrid.Margin = (Thickness)Application.Current.Resources["WindowPaddingMaximized"];
            }
            else if (WindowState == WindowState.Normal)
            {
                MainGrid.Margin = (Thickness)Application.Current.Resources["WindowPadding"];
            }
        }

        protected override void SaveStateChild()
        {
            if (_ocWindowProperties != null)
            {
                _ocWindowProperties.IsSidebarExpanded = SidebarColumn.ActualWidth > 0;
            }
        }

        internal override void RefreshEverythingChild()
        {
            pathlistbox?.RefreshIcons();
        }

        internal override void CleanupChild()
        {
            pathlistbox?.CleanAll();
            driveslistbox?.CleanAll();
            try
            {
                if (messageControl != null)
                {
                    UnregisterName("messageControl");
                }
                messageControl = null;
                if (pathlistbox != null)
                {
                    UnregisterName("pathlistbox");
                }
                pathlistbox = null;
                if (driveslistbox != null)
                {
                    UnregisterName("driveslistbox");
                }
                driveslistbox = null;
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
        }

        /// <summary>
        /// Shows the sidebar at the window's saved width, or hides it.
        /// </summary>
        private void SidebarSetFromSettings()
        {
            if (_ocWindowProperties != null && _ocWindowProperties.IsSidebarExpanded)
            {
                SidebarColumn.Width = new GridLength(_ocWindowProperties.SidebarExpandedWidth, GridUnitType.Pixel);
            }
            else
            {
                SidebarColumn.Width = new GridLength(0, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// A width dragged open is remembered for this window and as the default for new ones.
        /// </summary>
        private void SidebarGridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (_ocWindowProperties != null && SidebarColumn.ActualWidth > 0)
            {
                Properties.Settings.Default.SidebarExpandedWidth = SidebarColumn.ActualWidth;
                _ocWindowProperties.SidebarExpandedWidth = SidebarColumn.ActualWidth;
                _ocWindowProperties.IsSidebarExpanded = true;
            }
        }

        /// <summary>
        /// Errors are swallowed, including the case where the window has no properties.
        /// </summary>
        public void ToggleSidebarCommand_executed(Object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                _ocWindowProperties.IsSidebarExpanded = !_ocWindowProperties.IsSidebarExpanded;
                SidebarSetFromSettings();
            }
            catch { }
        }
    }
}
