using System.Windows.Controls;

namespace Sqrd1aceMf2hUwL6V89
{
    /// <summary>
    /// Hosts tabs: the TabControl that TestWindow.xaml places under this name.
    /// </summary>
    public class TabHost : TabControl
    {
    }
}
