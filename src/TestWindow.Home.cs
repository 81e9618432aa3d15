using System;
using System.Windows;

namespace Melratra
{
    public partial class TestWindow
    {
        /// <summary>
        /// Home: the columns go to the default folder, or to This PC when that is unset or gone.
        /// </summary>
        private void HomeMenu_Clicked(object sender, RoutedEventArgs e)
        {
            var home = cHelperFiles.GetDefaultFolderOrThisPC();
            CurrentPath = new Tuple<string, string>(home, home);
        }
    }
}
