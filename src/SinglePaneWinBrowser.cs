/*
 * Implements IBrowserManager for a layout with only one browser pane, so every call goes to the
 * single LayoutClassic it is given. Operations that need a second pane do nothing, or return false
 * or null. Tab, history and navigation requests go through the layout's tab list.
 */
using System;

namespace Melratra
{
    internal class SinglePaneWinBrowser : IBrowserManager
    {
        private Views.LayoutClassic _layout;

        /// <summary>
        /// ocWindowProperties is accepted but not stored or used.
        /// </summary>
        public SinglePaneWinBrowser(OCWindowProperties ocWindowProperties, Views.LayoutClassic layout)
        {
            _layout  = layout;
            
        }

        /// <summary>
        /// The setter discards its value, so the current view is always the layout.
        /// </summary>
        public object CurrentBrowserView { get { return _layout; } set { } }
        public FilesListBox CurrentFLB { get { return _layout.columnsSingle.CurrentFilesListBox; } }
        public ColumnsUserControl CurrentBrowserViewColumns { get { return _layout.columns; } }
        public PathListBox CurrentBrowserViewTabs { get { return _layout.tabs; } }
        public ColumnsUserControlBase CurrentCUCB { get { return _layout.columnsSingle; } }

        public bool AreBothBrowsersVisible()
        {
            return false;   /* no-op */
        }

        public void CleanupLayouts()
        {
            _layout.CleanAll();
        }

        /// <summary>
        /// Closes only the selected tab, and only when the current path starts with the drive text,
        /// ignoring case; for example, drive "E:\" matches "e:\photos". Any exception thrown while
        /// reading the path, such as a null view model or path, is sent to telemetry.
        /// </summary>
        public void CloseTabsOfBrowsersContainingDrive(string drive)
        {
            try
            {
                string path = string.Empty;
                path = _layout.GetBrowserVM().CurrentPath.path;
                if (path.StartsWith(drive, StringComparison.OrdinalIgnoreCase))
                {
                    CurrentBrowserViewTabs.RemoveSelectedTab();
                }

            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
        }
        public void FocusOtherFolderPanel()
        {
            // no-op
        }

        public FilesListBox GetInactiveBrowserFlb()
        {
            return null;
        }
        public PathListBox GetTabsFromView(object view)
        {
            return _layout.tabs;
        }
        public PathListBox GetTabsFromOtherView(object originalSource)
        {
            return null;
        }

        public void RefreshAllViews()
        {
            // Each null-conditional call skips a column control that is not there, so a layout
            // with only one of the two still refreshes.
            _layout.columns?.RefreshPanels();
            _layout.columnsSingle?.RefreshPanel();

        }

        public void SaveTabs()
        {
            _layout.SaveTabs();
        }

        public void SuspendAllWatchers()
        {
            _layout.columns?.SuspendAllWatchers();
            _layout.columnsSingle?.SuspendAllWatchers();

        }

        public void ToggleSecondBrowser()
        {
            // no-op
        }

        public void UpdatePanelsForFileChanges()
        {
            _layout.columns?.UpdatePanelsForFileChanges();
            _layout.UpdateMainPanelForFileChanges();
        }

        /// <summary>
        /// Returns null when there is no tab list.
        /// </summary>
        public string GetPathFromHistory(int direction)
        {
            return (CurrentBrowserViewTabs)?.GetFromHistory(direction);
        }

        /// <summary>
        /// v is not used. With newTab the path opens in an added tab; otherwise it replaces the
        /// current tab's path.
        /// </summary>
        public void OpenInPane(int v, string fullPath, bool newTab)
        {
            if (newTab)
            {
                CurrentBrowserViewTabs?.AddTab(fullPath, false);
            }
            else
            {
                CurrentBrowserViewTabs.CurrentPath = new SharedPath(fullPath, false);
            }
        }

        public FilesListBox FLBFromBrowser(int n)
        {
            return null;
        }

        public void TogglePreview()
        {
            _layout.IsPreviewExpanded = !_layout.IsPreviewExpanded;
        }
    }
}
