/*
 * Implements IBrowserManager for a single-panel view backed by one ColumnsUserControlSingle2.
 * Members about the current view, panel or list box return that control or its flb. Members about
 * a second browser, tabs, columns or other panes return false or null, or do nothing. Setting
 * CurrentBrowserView and calling GetTabsFromView throw NotImplementedException.
 */
using System;

namespace Melratra {
    class QuickWinBrowser : IBrowserManager {
        public QuickWinBrowser(OCWindowProperties ocWindowProperties, ColumnsUserControlSingle2 cucs2) {
            _cucs2 = cucs2;
        }
        private ColumnsUserControlSingle2 _cucs2;
        public object CurrentBrowserView {
            // The view can be read but not replaced; the setter throws.
            get => _cucs2;
            set => throw new NotImplementedException();
        }

        public FilesListBox CurrentFLB
        {
            get => _cucs2.flb;
        }

        public ColumnsUserControl CurrentBrowserViewColumns
        {
            get => null;
        }
        public PathListBox CurrentBrowserViewTabs
        {
            get => null;
        }
        public ColumnsUserControlBase CurrentCUCB
        {
            get => _cucs2;
        }

        public bool AreBothBrowsersVisible() {
            return false;
        }

        public void CleanupLayouts() {
            _cucs2.CleanAll();
        }

        public void CloseTabsOfBrowsersContainingDrive(string drive) {
        }

        public void FocusOtherFolderPanel() {
        }

        public FilesListBox GetInactiveBrowserFlb() {
            return null;
        }

        public PathListBox GetTabsFromOtherView(object originalSource) {
            return null;
        }

        public PathListBox GetTabsFromView(object view) {
            throw new NotImplementedException();
        }

        public void RefreshAllViews() {
            // The null-conditional calls make these methods no-ops when no panel was supplied.
            _cucs2?.RefreshPanel();
        }

        public void SaveTabs() {
            // Only a non-null path is written, so the previously saved QWinLastPath survives when
            // the panel has no current path.
            if (_cucs2?.CurrentPath?.path != null) {
                Melratra.Properties.Settings.Default.QWinLastPath = _cucs2.CurrentPath.path;
            }
        }

        public void SuspendAllWatchers() {
            _cucs2?.SuspendAllWatchers();
        }

        public void ToggleSecondBrowser() {
        }

        public void UpdatePanelsForFileChanges() {
            // Nothing happens if the panel or its list box is null.
            _cucs2?.flb?.FSWBufferFlush();
        }

        public string GetPathFromHistory(int direction) {
            // Returns null when there is no panel; direction is passed through unchanged.
            return _cucs2?.GetPathFromHistory(direction);
        }

        public void OpenInPane(int v, string fullPath, bool newTab) {
        }

        public FilesListBox FLBFromBrowser(int n) {
            return null;
        }

		public void TogglePreview() {

		}
	}
}
