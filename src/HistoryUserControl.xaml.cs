/*
 * Code-behind for the history pane. A right-click opens the shell context menu for the element
 * actually under the mouse, and a left double-click on a header toggles the Expander that contains
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for HistoryUserControl.xaml
    /// </summary>
    public partial class HistoryUserControl : UserControl
    {
        public HistoryUserControl()
        {
            InitializeComponent();
        }

        private void Main_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            
                JamShellContextMenu.Static_OpenContextMenu(e.OriginalSource); 
        }
        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                // The nearest Expander above the header is flipped between open and closed; if
                // there is none, nothing happens.
                var focusedExpander = cHelper.FindAncestor<Expander>((DependencyObject)sender);

                if (focusedExpander != null)
                    focusedExpander.IsExpanded = !focusedExpander.IsExpanded;
            }
        }
    }
}
