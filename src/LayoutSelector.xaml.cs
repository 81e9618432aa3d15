/*
 * A layout picker with three radio buttons: single classic, dual vertical and dual horizontal.
 * SetSelection checks the button that matches a window type and split, then arms a flag. After
 * that, a user's check closes the Popup that hosts the control. The two getters turn the checked
 * button back into a window type and a browser split.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for LayoutSelector.xaml
    /// </summary>
    public partial class LayoutSelector : UserControl
    {

        /// <summary>
        /// Holds the properties passed to the last SetSelection(OCWindowProperties) call. The
        /// overload that takes a type and a split leaves it unchanged.
        /// </summary>
        internal OCWindowProperties _props; 
        public LayoutSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stays false until the first SetSelection call, so checks made before that call are
        /// ignored by LayoutRadio_Checked.
        /// </summary>
        private bool _isInitialChecked;

        public void SetSelection(OCWindowProperties props)
        { 
            // The flag is still false during the first call, so checking a button here does not
            // close the popup. On later calls the flag is already true.
            SetSelection(props.WinType, props.browsersLayoutSplit);
            _props = props;
        }

        public void SetSelection(OCWinTypes t, BrowsersLayoutSplits s)
        {
            // A single window ignores the split value.
            if (t == OCWinTypes.Single)
            {
                SingleClassic.IsChecked = true;
            }
            else if (s == BrowsersLayoutSplits.Vertical)
            {
                DualVertical.IsChecked = true;
            }
            else
            {
                DualHorizontal.IsChecked = true;
            }

            _isInitialChecked = true;
        }

        public OCWinTypes GetOCWinTypes()
        {
            if (SingleClassic.IsChecked==true)
            {
                return OCWinTypes.Single;
            }

            return OCWinTypes.Dual;
        }

        public BrowsersLayoutSplits GetBrowsersLayoutSplits()
        {
            // For a single window there is no split choice on screen, so the application's default
            // browser layout setting is returned.
            if (SingleClassic.IsChecked==true)
            {
                return Properties.Settings.Default.DefaultBrowserLayout;
            }

            if (DualVertical.IsChecked==true)
            {
                return BrowsersLayoutSplits.Vertical;
            }

            return BrowsersLayoutSplits.Horizontal;
        }

        private void LayoutRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (!_isInitialChecked)
            {
                return;
            }

            if (sender is RadioButton rb)
            {
                var root = cHelper.GetRoot(this);
                // The popup is found as the logical parent of the root element returned by
                // cHelper.GetRoot. When the control is not hosted in a Popup, nothing is closed.
                if (LogicalTreeHelper.GetParent(root) is Popup popup)
                {
                    popup.IsOpen = false;
                }
            }
        }
    }

}
