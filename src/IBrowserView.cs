namespace Melratra
{
    /// <summary>
    /// What every browser pane layout (LayoutVertical, LayoutHorizontal, LayoutClassic) offers to
    /// the browser managers: its view model and a way to put keyboard focus into its main list.
    /// </summary>
    public interface IBrowserView
    {
        /// <summary>
        /// The pane's view model, which is also its DataContext.
        /// </summary>
        BrowserVM GetBrowserVM();

        /// <summary>
        /// Focuses the pane's main files list and its first item.
        /// </summary>
        void FocusMainContentPane();
    }
}
