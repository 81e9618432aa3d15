using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Melratra
{
    /// <summary>
    /// The program's context menu: a WPF ContextMenu that takes the application's ContextMenu
    /// style (a derived class would not pick up a style keyed on ContextMenu by itself) and opens
    /// itself through ShowMenu.
    /// </summary>
    public class AcrylicContextMenu : ContextMenu
    {
        public AcrylicContextMenu()
        {
            SetResourceReference(StyleProperty, typeof(ContextMenu));
        }

        /// <summary>
        /// Opens the menu at its Placement and PlacementTarget. With deferred, it opens only after
        /// the input being handled now is done: a menu shown from a drop handler would otherwise
        /// lose the mouse to the ending drag and close at once.
        /// </summary>
        public void ShowMenu(bool deferred = false)
        {
            if (deferred)
            {
                Dispatcher.BeginInvoke(new Action(() => IsOpen = true), DispatcherPriority.Input);
            }
            else
            {
                IsOpen = true;
            }
        }
    }
}
