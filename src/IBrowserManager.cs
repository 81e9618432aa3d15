/*
 * Contract for whatever holds the browser panes. It exposes the current view and that view's files
 * list, columns and tabs. It also offers toggling, focusing, refreshing, tab saving and watcher
 * suspension across panes. CurrentBrowserView is typed object, so GetTabsFromView and
 * GetTabsFromOtherView accept any object and must resolve the pane themselves.
 */
using System.Windows.Controls;

namespace Melratra
{
    public interface IBrowserManager
    {
        void ToggleSecondBrowser ();
        void TogglePreview ();
        void RefreshAllViews ();

        object CurrentBrowserView { get; set; }
        FilesListBox CurrentFLB { get; }
        FilesListBox GetInactiveBrowserFlb ();
        ColumnsUserControl CurrentBrowserViewColumns { get; }
        PathListBox CurrentBrowserViewTabs { get; }
        ColumnsUserControlBase CurrentCUCB { get; }
        PathListBox GetTabsFromView (object view);
        PathListBox GetTabsFromOtherView (object originalSource);
        void FocusOtherFolderPanel ();
        void CloseTabsOfBrowsersContainingDrive (string drive);
        void CleanupLayouts ();
        void SuspendAllWatchers ();
        void SaveTabs ();
        void UpdatePanelsForFileChanges ();
        bool AreBothBrowsersVisible ();
        string GetPathFromHistory (int direction);
        void OpenInPane (int v, string fullPath, bool newtab = false);
        FilesListBox FLBFromBrowser (int n);
    }
}
