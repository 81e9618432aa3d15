// Stands in for Microsoft.WindowsAPICodePack.Taskbar. The program imports this namespace but calls
// nothing in it, so it holds one empty type, which is all a using line needs.
namespace Microsoft.WindowsAPICodePack.Taskbar
{
    internal static class TaskbarManager
    {
    }
}
