/*
 * Builds and shows a context menu for the history pane, placed to the right of the element that
 * was clicked. It has two entries. One empties the shared history collection in PathsSingleton.
 * The other turns off the ShowHistoryInSidebar setting and posts an information message.
 */
using Melratra.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melratra
{
    class HistoryHelper
    {
        public static void CreateMenu(object caller)
        {
            AcrylicContextMenu addToFavoriteMenu = new AcrylicContextMenu();
            // caller must be a UIElement, or this cast throws InvalidCastException.
            addToFavoriteMenu.PlacementTarget = (UIElement)caller;
            addToFavoriteMenu.Placement = PlacementMode.Right;
            addToFavoriteMenu.FixMenuAlignment();

            MenuItem miClear = new MenuItem();
            miClear.Header = Resources.Menu_Clear;
            miClear.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uEA99");

            miClear.Click += (a, b) =>
            {
                PathsSingleton.Instance.HistoryCollection.Clear();
            };

            addToFavoriteMenu.Items.Add(miClear);

         
            MenuItem miRemoveHistory = new MenuItem();
            miRemoveHistory.Header = Resources.Menu_RemoveHistory;
            miRemoveHistory.Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE7B3");

            miRemoveHistory.Click += (a, b) =>
            {
                Settings.Default.ShowHistoryInSidebar = false;
                MyEventAggregator.LogMessage2(Resources.MSG_I_HistoryPaneRemoved,"");
            };
            
            addToFavoriteMenu.Items.Add(miRemoveHistory);
            addToFavoriteMenu.ShowMenu();

        }

        
    }
}
