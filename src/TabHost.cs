using System.Windows.Controls;

namespace Melratra
{
    /// <summary>
    /// Hosts tabs: the TabControl that TestWindow.xaml places under this name.
    /// </summary>
    public class TabHost : TabControl
    {
    }
}
