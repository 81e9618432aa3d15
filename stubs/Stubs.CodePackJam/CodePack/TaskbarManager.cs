// Stands in for Microsoft.WindowsAPICodePack.Taskbar. The program imports this namespace
// (animatedsplashscreenwindow.xaml.cs, MainMenuHelper.cs, WindowHelp.xaml.cs,
// FileOperationsHelper.cs) but calls nothing in it, so TaskbarManager has no members here.
namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public sealed class TaskbarManager
    {
        private TaskbarManager()
        {
        }
    }
}
