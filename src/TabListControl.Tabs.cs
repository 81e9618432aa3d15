using System;

namespace Melratra
{
    public partial class TabListControl
    {
        /// <summary>
        /// Takes the tab out of the list; a tab that is not in it, or null, changes nothing.
        /// </summary>
        private void Remove(Tuple<string, string> tab)
        {
            TabListBox.Items.Remove(tab);
        }

        /// <summary>
        /// Shows the tabs again as they now are.
        /// </summary>
        private void UpdateView()
        {
            TabListBox.Items.Refresh();
        }
    }
}
