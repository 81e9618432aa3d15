/*
 * Connects an application window's routed WPF commands to handlers that act on the window and on
 * the browser panes it hosts. The constructor builds one CommandBinding per command, attaches a
 * handler to each, and adds it to the window's CommandBindings; Cleanup later removes each of
 * these bindings from that collection. Most handlers do no work of their own. They find the
 * current files list, tab strip or view through the browser manager at the moment the command
 * fires, then forward a short command string, a path or a parameter. Navigation handlers assign a
 * new SharedPath to CurrentPath, which writes straight through to the window. Several handlers
 * also count telemetry keys, read or flip persisted settings, or build context menus on the spot.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alphaleonis.Win32.Filesystem;
using Melratra.V4;
using Melratra.Views;
using Serilog;

namespace Melratra
{
    /// <summary>
    /// Keeps each binding in its own field so that Cleanup can remove exactly the objects the
    /// constructor added to the window. The window and the browser manager passed in are the only
    /// per-instance collaborators; everything else is reached through static helpers and
    /// singletons.
    /// </summary>
    internal class WindowCommandCenter
    {
        /// <summary>
        /// Each field is null until the constructor assigns it, and each one is filled there.
        /// Cleanup passes the same instances back to CommandBindings.Remove, so replacing a binding
        /// after construction would leave the earlier object registered on the window.
        /// </summary>
        private CommandBinding moveWindowToCenterCommand_binding = null;
        private CommandBinding renameCommand_binding = null;
        private CommandBinding newFolderCommand_binding = null;
        private CommandBinding newFileCommand_binding = null;
        private CommandBinding openEditPathPanelCommand_binding = null;
        private CommandBinding openParentDirCommand_binding = null;
        private CommandBinding openPathPreviousCommand_binding = null;
        private CommandBinding openPathNextCommand_binding = null;
        private CommandBinding copyFilesCommand_binding = null;
        private CommandBinding copyPathCommand_binding = null;
        private CommandBinding copyFolderPathCommand_binding = null;
        private CommandBinding cutFilesCommand_binding = null;
        private CommandBinding pasteFilesCommand_binding = null;
        private CommandBinding pasteAsShortcutsCommand_binding = null;
        private CommandBinding filePropertiesCommand_binding = null;
        private CommandBinding refreshCommand_binding = null;
        private CommandBinding fileViewChangeCommand_binding = null;
        private CommandBinding newTabCommand_binding = null;
        private CommandBinding newTabFromClipboardCommand_binding = null;
        private CommandBinding closeTabCommand_binding = null;
        private CommandBinding closeOtherTabsCommand_binding = null;
        private CommandBinding undoCloseTabCommand_binding = null;
        private CommandBinding selectNextTabCommand_binding = null;
        private CommandBinding selectPreviousTabCommand_binding = null;
        private CommandBinding ejectCommand_binding = null;
        private CommandBinding unlockBitlockerCommand_binding = null;
        private CommandBinding loginNetworkCommand_binding = null;
        private CommandBinding togglePathModeCommand_binding = null;
        private CommandBinding toggleSidebarPaneCommand_binding = null;
        private CommandBinding togglePreviewPaneCommand_binding = null;
        private CommandBinding openMessagePanelCommand_binding = null;
        private CommandBinding openContextMenuCommand_binding = null;
        private CommandBinding duplicateCommand_binding = null;
        private CommandBinding newNoteCommand_binding = null;
        private CommandBinding openCMDCommand_binding = null;
        private CommandBinding openCMDElevatedCommand_binding = null;
        private CommandBinding toggleHiddenCommand_binding = null;
        private CommandBinding previewCommand_binding = null;
        private CommandBinding tagCommand_binding = null;
        private CommandBinding searchCommand_binding = null;
        private CommandBinding restartAsAdminCommand_binding = null;
        private CommandBinding focusOtherBrowserCommand_binding = null;
        private CommandBinding openDrivesContextMenuCommand_binding = null;
        private CommandBinding openNetworksContextMenuCommand_binding = null;
        private CommandBinding openHistoryContextMenuCommand_binding = null;
        private CommandBinding copyToOtherBrowserCommand_binding = null;
        private CommandBinding moveToOtherBrowserCommand_binding = null;
        private CommandBinding openSortMenuCommand_binding = null;
        private CommandBinding openViewMenuCommand_binding = null;
        private CommandBinding openNewItemMenuCommand_binding = null;
        private CommandBinding flyoutCommand_binding = null;
        private CommandBinding newWindowCommand_binding = null;
        private CommandBinding toggleSecondBrowserCommand_binding = null;
        private CommandBinding runScriptCommand_binding = null;
        private CommandBinding undoCommand_binding = null;
        private CommandBinding openInPane1_binding = null;
        private CommandBinding openInPane2_binding = null;
        private CommandBinding windowMenu_binding = null;
        /// <summary>
        /// Kept internal so other code can reach the routed command behind the new-tab binding; the
        /// constructor assigns it from WindowCommands.NewTabCommand before building that binding.
        /// </summary>
        internal RoutedUICommand newTabCommand;
        /// <summary>
        /// The window whose CommandBindings receive every binding; handlers also use it for its
        /// dispatcher, CurrentPath, refresh and panel methods.
        /// </summary>
        private readonly OCWinBase _window;
        /// <summary>
        /// Gives access to the current files list, tab strips, history and the second browser.
        /// Handlers reach it with null-conditional calls, so a null manager makes most of them do
        /// nothing.
        /// </summary>
        private readonly IBrowserManager _browsers;

        /// <summary>
        /// Win32 lookup of a top-level window by class name and/or title; RunShellUndo passes a
        /// class name with a null title.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Win32 asynchronous message post; the handlers here send with SendMessage instead.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Win32 call returning the desktop shell's window handle; RunShellUndo uses it when no
        /// window of the class it looks for is found.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetShellWindow();

        /// <summary>
        /// Win32 synchronous message send, which returns only after the target window has processed
        /// the message.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// The standard WM_COMMAND message number, used as the Msg argument of SendMessage in
        /// RunShellUndo.
        /// </summary>
        private const int WM_COMMAND = 0x0111;

        /// <summary>
        /// Win32 ShellExecute; the return value is an HINSTANCE-style code in which any value above
        /// 32 signals success.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// Proxy for the window's current path. Assigning a new SharedPath here is the way every
        /// handler in this class navigates, since the value lives on the window.
        /// </summary>
        private SharedPath CurrentPath
        {
            get { return _window.CurrentPath; }
            set { _window.CurrentPath = value; }
        }

        /// <summary>
        /// A field initializer, so it is already set when the constructor body runs and builds the
        /// refresh binding from it; UnlockBitlockerCommand_binding_Executed also executes it
        /// directly.
        /// </summary>
        RoutedUICommand refreshCommand = WindowCommands.RefreshCommand;

        /// <summary>
        /// Both arguments are stored before any binding is made, because the handlers attached
        /// below dereference them when a command fires. Each block follows the same order: create
        /// the binding, attach CanExecute and Executed, then add it to the window so WPF command
        /// routing can find it.
        /// </summary>
        internal WindowCommandCenter(OCWinBase win, IBrowserManager brow)
        {
            _window = win;
            _browsers = brow;

            // WindowCommands and FilesCommands are cast to RoutedUICommand here; the binding wraps
            // that command, and the Executed handler runs when the command is raised within the
            // window.
            RoutedUICommand cmdMoveWindowToCenter = (RoutedUICommand)WindowCommands.MoveWindowToCenterCommand;
            moveWindowToCenterCommand_binding = new CommandBinding(cmdMoveWindowToCenter);
            moveWindowToCenterCommand_binding.Executed += moveWindowToCenterCommand_binding_Executed;
            _window.CommandBindings.Add(moveWindowToCenterCommand_binding);

            // App_CanExecute is attached to nearly every binding and always answers true, so these
            // commands stay enabled whatever the selection or focus; each handler checks its own
            // preconditions.
            RoutedUICommand cmdRename = (RoutedUICommand)FilesCommands.RenameCommand;
            renameCommand_binding = new CommandBinding(cmdRename);
            renameCommand_binding.CanExecute += App_CanExecute;
            renameCommand_binding.Executed += RenameCommand_Executed;
            _window.CommandBindings.Add(renameCommand_binding);

            RoutedUICommand cmdNewFolder = (RoutedUICommand)FilesCommands.NewFolderCommand;
            newFolderCommand_binding = new CommandBinding(cmdNewFolder);
            newFolderCommand_binding.CanExecute += App_CanExecute;
            newFolderCommand_binding.Executed += NewFolderCommand_Executed;
            _window.CommandBindings.Add(newFolderCommand_binding);

            RoutedUICommand cmdNewFile = (RoutedUICommand)FilesCommands.NewFileCommand;
            newFileCommand_binding = new CommandBinding(cmdNewFile);
            newFileCommand_binding.CanExecute += App_CanExecute;
            newFileCommand_binding.Executed += NewFileCommand_Executed;
            _window.CommandBindings.Add(newFileCommand_binding);

            RoutedUICommand cmdOpenEditPath = (RoutedUICommand)WindowCommands.OpenEditPathPanelCommand;
            openEditPathPanelCommand_binding = new CommandBinding(cmdOpenEditPath);
            openEditPathPanelCommand_binding.CanExecute += App_CanExecute;
            openEditPathPanelCommand_binding.Executed += OpenEditPathPanelCommand_binding_Executed;
            _window.CommandBindings.Add(openEditPathPanelCommand_binding);

            RoutedUICommand cmdOpenPathUp = (RoutedUICommand)WindowCommands.OpenParentDirCommand;
            openParentDirCommand_binding = new CommandBinding(cmdOpenPathUp);
            openParentDirCommand_binding.CanExecute += App_CanExecute;
            openParentDirCommand_binding.Executed += openParentDirCommand_binding_Executed;
            _window.CommandBindings.Add(openParentDirCommand_binding);

            RoutedUICommand cmdOpenPathPrevious = (RoutedUICommand)WindowCommands.OpenPathPreviousCommand;
            openPathPreviousCommand_binding = new CommandBinding(cmdOpenPathPrevious);
            openPathPreviousCommand_binding.CanExecute += App_CanExecute;
            openPathPreviousCommand_binding.Executed += openPathPreviousCommand_binding_Executed;
            _window.CommandBindings.Add(openPathPreviousCommand_binding);

            RoutedUICommand cmdOpenPathNext = (RoutedUICommand)WindowCommands.OpenPathNextCommand;
            openPathNextCommand_binding = new CommandBinding(cmdOpenPathNext);
            openPathNextCommand_binding.CanExecute += App_CanExecute;
            openPathNextCommand_binding.Executed += openPathNextCommand_binding_Executed;
            _window.CommandBindings.Add(openPathNextCommand_binding);

            RoutedUICommand cmdCopy = (RoutedUICommand)FilesCommands.CopyFilesCommand;
            copyFilesCommand_binding = new CommandBinding(cmdCopy);
            copyFilesCommand_binding.CanExecute += App_CanExecute;
            copyFilesCommand_binding.Executed += copyFileCommand_binding_Executed;
            _window.CommandBindings.Add(copyFilesCommand_binding);

            RoutedUICommand cmdCopyPath = (RoutedUICommand)FilesCommands.CopyPathCommand;
            copyPathCommand_binding = new CommandBinding(cmdCopyPath);
            copyPathCommand_binding.CanExecute += App_CanExecute;
            copyPathCommand_binding.Executed += copyPathCommand_binding_Executed;
            _window.CommandBindings.Add(copyPathCommand_binding);

            RoutedUICommand cmdCopyFolderPath = (RoutedUICommand)FilesCommands.CopyFolderPathCommand;
            copyFolderPathCommand_binding = new CommandBinding(cmdCopyFolderPath);
            copyFolderPathCommand_binding.CanExecute += App_CanExecute;
            copyFolderPathCommand_binding.Executed += copyFolderPathCommand_binding_Executed;
            _window.CommandBindings.Add(copyFolderPathCommand_binding);

            RoutedUICommand cmdCut = (RoutedUICommand)FilesCommands.CutFilesCommand;
            cutFilesCommand_binding = new CommandBinding(cmdCut);
            cutFilesCommand_binding.CanExecute += App_CanExecute;
            cutFilesCommand_binding.Executed += cutFileCommand_binding_Executed;
            _window.CommandBindings.Add(cutFilesCommand_binding);

            RoutedUICommand cmdPaste = (RoutedUICommand)FilesCommands.PasteFilesCommand;
            pasteFilesCommand_binding = new CommandBinding(cmdPaste);
            pasteFilesCommand_binding.CanExecute += App_CanExecute;
            pasteFilesCommand_binding.Executed += pasteFileCommand_binding_Executed;
            _window.CommandBindings.Add(pasteFilesCommand_binding);

            RoutedUICommand cmdPasteAsShortcuts = (RoutedUICommand)FilesCommands.PasteAsShortcutsCommand;
            pasteAsShortcutsCommand_binding = new CommandBinding(cmdPasteAsShortcuts);
            pasteAsShortcutsCommand_binding.CanExecute += App_CanExecute;
            pasteAsShortcutsCommand_binding.Executed += pasteAsShortcutsCommand_binding_Executed;
            _window.CommandBindings.Add(pasteAsShortcutsCommand_binding);

            RoutedUICommand cmdProperties = (RoutedUICommand)FilesCommands.FilePropertiesCommand;
            filePropertiesCommand_binding = new CommandBinding(cmdProperties);
            filePropertiesCommand_binding.CanExecute += App_CanExecute;
            filePropertiesCommand_binding.Executed += filePropertiesCommand_Executed;
            _window.CommandBindings.Add(filePropertiesCommand_binding);

            // Reuses the refreshCommand field instead of reading WindowCommands again, so the
            // binding wraps the same object that UnlockBitlockerCommand_binding_Executed executes.
            refreshCommand_binding = new CommandBinding(refreshCommand);
            refreshCommand_binding.CanExecute += App_CanExecute;
            refreshCommand_binding.Executed += refreshCommand_binding_Executed;
            _window.CommandBindings.Add(refreshCommand_binding);

            RoutedUICommand fileViewChange = (RoutedUICommand)FilesCommands.FileViewChangeCommand;
            fileViewChangeCommand_binding = new CommandBinding(fileViewChange);
            fileViewChangeCommand_binding.CanExecute += App_CanExecute;
            fileViewChangeCommand_binding.Executed += FileViewChangeCommand_binding_Executed;
            _window.CommandBindings.Add(fileViewChangeCommand_binding);

            // Stored in the internal field before the binding is built, so outside code and the
            // binding refer to the same command instance.
            newTabCommand = WindowCommands.NewTabCommand;
            newTabCommand_binding = new CommandBinding(newTabCommand);
            newTabCommand_binding.CanExecute += App_CanExecute;
            newTabCommand_binding.Executed += NewTabCommand_binding_Executed;
            _window.CommandBindings.Add(newTabCommand_binding);

            RoutedUICommand newTabFromClipboard = WindowCommands.NewTabFromClipboardCommand;
            newTabFromClipboardCommand_binding = new CommandBinding(newTabFromClipboard);
            newTabFromClipboardCommand_binding.CanExecute += App_CanExecute;
            newTabFromClipboardCommand_binding.Executed += NewTabFromClipboardCommand_Executed;
            _window.CommandBindings.Add(newTabFromClipboardCommand_binding);

            RoutedUICommand closeTab = WindowCommands.CloseTabCommand;
            closeTabCommand_binding = new CommandBinding(closeTab);
            closeTabCommand_binding.CanExecute += App_CanExecute;
            closeTabCommand_binding.Executed += CloseTabCommand_binding_Executed;
            _window.CommandBindings.Add(closeTabCommand_binding);

            RoutedUICommand cmdCloseOtherTabs = WindowCommands.CloseOtherTabsCommand;
            closeOtherTabsCommand_binding = new CommandBinding(cmdCloseOtherTabs);
            closeOtherTabsCommand_binding.CanExecute += App_CanExecute;
            closeOtherTabsCommand_binding.Executed += CloseOtherTabsCommand_binding_Executed;
            _window.CommandBindings.Add(closeOtherTabsCommand_binding);

            RoutedUICommand undoCloseTab = WindowCommands.UndoCloseTabCommand;
            undoCloseTabCommand_binding = new CommandBinding(undoCloseTab);
            undoCloseTabCommand_binding.CanExecute += App_CanExecute;
            undoCloseTabCommand_binding.Executed += UndoCloseTabCommand_binding_Executed;
            _window.CommandBindings.Add(undoCloseTabCommand_binding);

            RoutedUICommand selectNextTab = WindowCommands.SelectNextTabCommand;
            selectNextTabCommand_binding = new CommandBinding(selectNextTab);
            selectNextTabCommand_binding.CanExecute += App_CanExecute;
            selectNextTabCommand_binding.Executed += SelectNextTabCommand_binding_Executed;
            _window.CommandBindings.Add(selectNextTabCommand_binding);

            RoutedUICommand selectPreviousTab = WindowCommands.SelectPreviousTabCommand;
            selectPreviousTabCommand_binding = new CommandBinding(selectPreviousTab);
            selectPreviousTabCommand_binding.CanExecute += App_CanExecute;
            selectPreviousTabCommand_binding.Executed += SelectPreviousTabCommand_binding_Executed;
            _window.CommandBindings.Add(selectPreviousTabCommand_binding);

            RoutedUICommand cmdEject = WindowCommands.EjectCommand;
            ejectCommand_binding = new CommandBinding(cmdEject);
            ejectCommand_binding.CanExecute += App_CanExecute;
            ejectCommand_binding.Executed += EjectCommand_Executed;
            _window.CommandBindings.Add(ejectCommand_binding);

            RoutedUICommand cmdUnlockBitlocker = WindowCommands.UnlockBitlockerCommand;
            unlockBitlockerCommand_binding = new CommandBinding(cmdUnlockBitlocker);
            unlockBitlockerCommand_binding.CanExecute += App_CanExecute;
            unlockBitlockerCommand_binding.Executed += UnlockBitlockerCommand_binding_Executed;
            _window.CommandBindings.Add(unlockBitlockerCommand_binding);

            RoutedUICommand cmdLogInNetwork = WindowCommands.LoginNetworkCommand;
            loginNetworkCommand_binding = new CommandBinding(cmdLogInNetwork);
            loginNetworkCommand_binding.CanExecute += App_CanExecute;
            loginNetworkCommand_binding.Executed += LoginNetworkCommand_binding_Executed;
            _window.CommandBindings.Add(loginNetworkCommand_binding);

            RoutedUICommand cmdModeColumns = WindowCommands.TogglePathModeCommand;
            togglePathModeCommand_binding = new CommandBinding(cmdModeColumns);
            togglePathModeCommand_binding.CanExecute += App_CanExecute;
            togglePathModeCommand_binding.Executed += TogglePathModeCommand_Executed;
            _window.CommandBindings.Add(togglePathModeCommand_binding);

            RoutedUICommand cmdToggleSidebar = WindowCommands.ToggleSidebarPaneCommand;
            toggleSidebarPaneCommand_binding = new CommandBinding(cmdToggleSidebar);
            toggleSidebarPaneCommand_binding.CanExecute += App_CanExecute;
            toggleSidebarPaneCommand_binding.Executed += ToggleSidebarPaneCommand_Executed;
            _window.CommandBindings.Add(toggleSidebarPaneCommand_binding);

            RoutedUICommand togglePreviewSidebar = WindowCommands.TogglePreviewPaneCommand;
            togglePreviewPaneCommand_binding = new CommandBinding(togglePreviewSidebar);
            togglePreviewPaneCommand_binding.CanExecute += App_CanExecute;
            togglePreviewPaneCommand_binding.Executed += TogglePreviewPaneCommand_Executed;
            _window.CommandBindings.Add(togglePreviewPaneCommand_binding);

            RoutedUICommand openMessagePanel = WindowCommands.OpenMessagePanelCommand;
            openMessagePanelCommand_binding = new CommandBinding(openMessagePanel);
            openMessagePanelCommand_binding.CanExecute += App_CanExecute;
            openMessagePanelCommand_binding.Executed += OpenMessagePanelCommand_Executed;
            _window.CommandBindings.Add(openMessagePanelCommand_binding);

            RoutedUICommand openContextMenu = FilesCommands.OpenContextMenuCommand;
            openContextMenuCommand_binding = new CommandBinding(openContextMenu);
            openContextMenuCommand_binding.CanExecute += App_CanExecute;
            openContextMenuCommand_binding.Executed += openContextMenuCommand_binding_Executed;
            _window.CommandBindings.Add(openContextMenuCommand_binding);

            RoutedUICommand duplicate = FilesCommands.DuplicateCommand;
            duplicateCommand_binding = new CommandBinding(duplicate);
            duplicateCommand_binding.CanExecute += App_CanExecute;
            duplicateCommand_binding.Executed += DuplicateCommand_Executed;
            _window.CommandBindings.Add(duplicateCommand_binding);

            RoutedUICommand newNote = FilesCommands.NewNoteCommand;
            newNoteCommand_binding = new CommandBinding(newNote);
            newNoteCommand_binding.CanExecute += App_CanExecute;
            newNoteCommand_binding.Executed += newNoteCommand_Executed;
            _window.CommandBindings.Add(newNoteCommand_binding);
            
            RoutedUICommand openCMD = WindowCommands.OpenCMDCommand;
            openCMDCommand_binding = new CommandBinding(openCMD);
            openCMDCommand_binding.CanExecute += App_CanExecute;
            openCMDCommand_binding.Executed += openCMDCommand_Executed;
            _window.CommandBindings.Add(openCMDCommand_binding);

            // The elevated variant shares openCMDCommand_Executed, which opens the shell as admin
            // for it.
            RoutedUICommand openCMDElevated = WindowCommands.OpenCMDElevatedCommand;
            openCMDElevatedCommand_binding = new CommandBinding(openCMDElevated);
            openCMDElevatedCommand_binding.CanExecute += App_CanExecute;
            openCMDElevatedCommand_binding.Executed += openCMDCommand_Executed;
            _window.CommandBindings.Add(openCMDElevatedCommand_binding);

            RoutedUICommand toggleHidden = WindowCommands.ToggleHiddenCommand;
            toggleHiddenCommand_binding = new CommandBinding(toggleHidden);
            toggleHiddenCommand_binding.CanExecute += App_CanExecute;
            toggleHiddenCommand_binding.Executed += toggleHiddenCommand_Executed;
            _window.CommandBindings.Add(toggleHiddenCommand_binding);

            RoutedUICommand preview = WindowCommands.PreviewCommand;
            previewCommand_binding = new CommandBinding(preview);
            previewCommand_binding.CanExecute += App_CanExecute;
            previewCommand_binding.Executed += previewCommand_Executed;
            _window.CommandBindings.Add(previewCommand_binding);

            RoutedUICommand tag = FilesCommands.TagCommand;
            tagCommand_binding = new CommandBinding(tag);
            tagCommand_binding.CanExecute += App_CanExecute;
            tagCommand_binding.Executed += tagCommand_Executed;
            _window.CommandBindings.Add(tagCommand_binding);

            RoutedUICommand cmdSearch = WindowCommands.SearchCommand;
            searchCommand_binding = new CommandBinding(cmdSearch);
            searchCommand_binding.CanExecute += App_CanExecute;
            searchCommand_binding.Executed += searchCommand_Executed;
            _window.CommandBindings.Add(searchCommand_binding);

            RoutedUICommand cmdRestartAsAdmin = WindowCommands.RestartAsAdminCommand;
            restartAsAdminCommand_binding = new CommandBinding(cmdRestartAsAdmin);
            restartAsAdminCommand_binding.CanExecute += App_CanExecute;
            restartAsAdminCommand_binding.Executed += restartAsAdminCommand_binding_Executed;
            _window.CommandBindings.Add(restartAsAdminCommand_binding);

            RoutedUICommand cmdFocusOtherBrowser = WindowCommands.FocusOtherBrowserCommand;
            focusOtherBrowserCommand_binding = new CommandBinding(cmdFocusOtherBrowser);
            focusOtherBrowserCommand_binding.CanExecute += App_CanExecute;
            focusOtherBrowserCommand_binding.Executed += focusOtherBrowserCommand_binding_Executed;
            _window.CommandBindings.Add(focusOtherBrowserCommand_binding);

            RoutedUICommand openDetailsContextMenu = WindowCommands.OpenDrivesContextMenuCommand;
            openDrivesContextMenuCommand_binding = new CommandBinding(openDetailsContextMenu);
            openDrivesContextMenuCommand_binding.CanExecute += App_CanExecute;
            openDrivesContextMenuCommand_binding.Executed += openDrivesContextMenuCommand_binding_Executed;
            _window.CommandBindings.Add(openDrivesContextMenuCommand_binding);

            RoutedUICommand openNetworksContextMenu = WindowCommands.OpenNetworksContextMenuCommand;
            openNetworksContextMenuCommand_binding = new CommandBinding(openNetworksContextMenu);
            openNetworksContextMenuCommand_binding.CanExecute += App_CanExecute;
            openNetworksContextMenuCommand_binding.Executed += openNetworksContextMenuCommand_binding_Executed;
            _window.CommandBindings.Add(openNetworksContextMenuCommand_binding);

            RoutedUICommand openHistoryContextMenu = WindowCommands.OpenHistoryContextMenuCommand;
            openHistoryContextMenuCommand_binding = new CommandBinding(openHistoryContextMenu);
            openHistoryContextMenuCommand_binding.CanExecute += App_CanExecute;
            openHistoryContextMenuCommand_binding.Executed += openHistoryContextMenuCommand_binding_Executed;
            _window.CommandBindings.Add(openHistoryContextMenuCommand_binding);

            RoutedUICommand moveToOtherBrowser = WindowCommands.MoveToOtherBrowserCommand;
            moveToOtherBrowserCommand_binding = new CommandBinding(moveToOtherBrowser);
            moveToOtherBrowserCommand_binding.CanExecute += App_CanExecute;
            moveToOtherBrowserCommand_binding.Executed += moveToOtherBrowserCommand_binding_Executed;
            _window.CommandBindings.Add(moveToOtherBrowserCommand_binding);

            RoutedUICommand copyToOtherBrowser = WindowCommands.CopyToOtherBrowserCommand;
            copyToOtherBrowserCommand_binding = new CommandBinding(copyToOtherBrowser);
            copyToOtherBrowserCommand_binding.CanExecute += App_CanExecute;
            copyToOtherBrowserCommand_binding.Executed += copyToOtherBrowserCommand_binding_Executed;
            _window.CommandBindings.Add(copyToOtherBrowserCommand_binding);

            RoutedUICommand openSortMenuMenu = WindowCommands.OpenSortMenuCommand;
            openSortMenuCommand_binding = new CommandBinding(openSortMenuMenu);
            openSortMenuCommand_binding.CanExecute += App_CanExecute;
            openSortMenuCommand_binding.Executed += openSortMenuCommand_binding_Executed;
            _window.CommandBindings.Add(openSortMenuCommand_binding);

            RoutedUICommand openViewMenuMenu = WindowCommands.OpenViewMenuCommand;
            openViewMenuCommand_binding = new CommandBinding(openViewMenuMenu);
            openViewMenuCommand_binding.CanExecute += App_CanExecute;
            openViewMenuCommand_binding.Executed += openViewMenuCommand_binding_Executed;
            _window.CommandBindings.Add(openViewMenuCommand_binding);

            RoutedUICommand openNewItemMenuMenu = WindowCommands.OpenNewItemMenuCommand;
            openNewItemMenuCommand_binding = new CommandBinding(openNewItemMenuMenu);
            openNewItemMenuCommand_binding.CanExecute += App_CanExecute;
            openNewItemMenuCommand_binding.Executed += openNewItemMenuCommand_binding_Executed;
            _window.CommandBindings.Add(openNewItemMenuCommand_binding);

            RoutedUICommand flyoutCommand = WindowCommands.FlyoutCommand;
            flyoutCommand_binding = new CommandBinding(flyoutCommand);
            flyoutCommand_binding.CanExecute += App_CanExecute;
            flyoutCommand_binding.Executed += flyoutCommand_binding_Executed;
            _window.CommandBindings.Add(flyoutCommand_binding);

            RoutedUICommand newWindowCommand = WindowCommands.NewWindowCommand;
            newWindowCommand_binding = new CommandBinding(newWindowCommand);
            newWindowCommand_binding.CanExecute += App_CanExecute;
            newWindowCommand_binding.Executed += newWindowCommand_binding_Executed;
            _window.CommandBindings.Add(newWindowCommand_binding);

            RoutedUICommand toggleSecondBrowserCommand = WindowCommands.ToggleSecondBrowserCommand;
            toggleSecondBrowserCommand_binding = new CommandBinding(toggleSecondBrowserCommand);
            toggleSecondBrowserCommand_binding.CanExecute += App_CanExecute;
            toggleSecondBrowserCommand_binding.Executed += toggleSecondBrowserCommand_binding_Executed;
            _window.CommandBindings.Add(toggleSecondBrowserCommand_binding);

            RoutedUICommand cmdRunScript = FilesCommands.RunScriptCommand;
            runScriptCommand_binding = new CommandBinding(cmdRunScript);
            runScriptCommand_binding.CanExecute += App_CanExecute;
            runScriptCommand_binding.Executed += runScriptCommand_binding_Executed;
            _window.CommandBindings.Add(runScriptCommand_binding);

            // This binding, like the two pane bindings that follow, gets only an Executed handler
            // and no App_CanExecute.
            undoCommand_binding = new CommandBinding(WindowCommands.UndoCommand);
            undoCommand_binding.Executed += undoCommand_binding_Executed;
            _window.CommandBindings.Add(undoCommand_binding);


            openInPane1_binding = new CommandBinding(WindowCommands.OpenIn1Command);
            openInPane1_binding.Executed += openInPane1_binding_Executed;
            _window.CommandBindings.Add(openInPane1_binding);

            openInPane2_binding = new CommandBinding(WindowCommands.OpenIn2Command);
            openInPane2_binding.Executed += openInPane2_binding_Executed;
            _window.CommandBindings.Add(openInPane2_binding);

            // The window menu binding is added last; Cleanup removes it last as well.
            RoutedUICommand windowMenuCmd = WindowCommands.WindowMenuCommand;
            windowMenu_binding = new CommandBinding(windowMenuCmd);
            windowMenu_binding.CanExecute += App_CanExecute;
            windowMenu_binding.Executed += windowMenu_binding_Executed;
            _window.CommandBindings.Add(windowMenu_binding);
        }

        /// <summary>
        /// Builds a fresh main menu on each invocation, passing the element that raised the command
        /// and the window so the menu can be placed and scoped to it.
        /// </summary>
        private void windowMenu_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var mainMenu = new MainMenuHelper();
            mainMenu.CreateMainMenu(e.OriginalSource,_window);
        }

        /// <summary>
        /// Both the window and its browser set are reached with null-conditional calls, so the
        /// toggle is skipped when either is missing.
        /// </summary>
        private void TogglePreviewPaneCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _window?._browsers?.TogglePreview();
        }

        /// <summary>
        /// The sidebar toggle lives on the concrete window types, so the handler type-tests the
        /// window; any other window type ignores the command.
        /// </summary>
        private void ToggleSidebarPaneCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_window is OCWindow oow)
                oow.ToggleSidebarCommand_executed(sender, e);
            else if (_window is OcWinS ows)
                ows.ToggleSidebarCommand_executed(sender, e);
        }

        /// <summary>
        /// Opens the command parameter's location in pane 1. The type tests run in a fixed order:
        /// list item, network computer, drive, then phone. The first match supplies its path
        /// property and returns, and a null or unrecognised parameter does nothing.
        /// </summary>
        private void openInPane1_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null)
            {
                FileFolderDataBase f = e.Parameter as FileFolderDataBase;
                if (f != null) { _browsers?.OpenInPane(1, f.FullPath,false); return; }
            }
            if (e.Parameter != null)
            {
                ComputerData c = e.Parameter as ComputerData;
                if (c != null) { _browsers?.OpenInPane(1, c.NetworkPath,false); return; }
            }
            if (e.Parameter != null)
            {
                DriveData d = e.Parameter as DriveData;
                if (d != null) { _browsers?.OpenInPane(1, d.DrivePath, false); return; }
            }
            if (e.Parameter != null)
            {
                PhoneData pd = e.Parameter as PhoneData;
                if (pd != null) { _browsers?.OpenInPane(1, pd.FullPath, false); return; }
            }
        }

        /// <summary>
        /// Same dispatch as the pane-1 handler but targets pane 2; for example, a DriveData
        /// parameter sends its DrivePath to OpenInPane(2, ...).
        /// </summary>
        private void openInPane2_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null)
            {
                FileFolderDataBase f = e.Parameter as FileFolderDataBase;
                if (f != null) { _browsers?.OpenInPane(2, f.FullPath,false);return; }
            }
            if (e.Parameter != null)
            {
                ComputerData c = e.Parameter as ComputerData;
                if (c != null) { _browsers?.OpenInPane(2, c.NetworkPath, false); return; }
            }
            if (e.Parameter != null)
            {
                DriveData d = e.Parameter as DriveData;
                if (d != null) { _browsers?.OpenInPane(2, d.DrivePath, false); return; }
            }
            if (e.Parameter != null)
            {
                PhoneData pd = e.Parameter as PhoneData;
                if (pd != null) { _browsers?.OpenInPane(2, pd.FullPath, false); return; }
            }
            
        }

        /// <summary>
        /// Opens the window's message control when both the window and the control exist.
        /// </summary>
        private void OpenMessagePanelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _window?._messageControl?.Open();
        }

        /// <summary>
        /// The undo behaviour depends on the FileOperationHandler setting. With Taskmaster
        /// selected, a Yes/No dialog asks first and only a true result sends the "TaskmasterShow"
        /// instruction. Every other setting just logs the MSG_I_Undo message with an empty detail
        /// string.
        /// </summary>
        private void undoCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SimpleMessageBox messageBox;
            switch (Properties.Settings.Default.FileOperationHandler)
            {
                case FileOperationHandler.Taskmaster:
                    messageBox = new SimpleMessageBox(Properties.Resources.DLG_YN_UndoOperationTaskmaster, MessageBoxButton.YesNo);
                    Nullable<bool> result = messageBox.ShowDialog();
                    if (result == true) { TaskmasterConnector.SendInstruction("TaskmasterShow"); }
                    break;
                default:
                    MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_Undo, ""); break;
            }
        }

        /// <summary>
        /// Static, so it needs no instance. It first asks the shell to run the "undo" verb with no
        /// file. It then sends a WM_COMMAND to an Explorer-class window, or to the shell window
        /// when none is found. Results are written only to the console.
        /// </summary>
        internal static void RunShellUndo()
        {
            // A null file with operation "undo" and show-command 1 (normal window), using no owner
            // window and no parameters or working directory.
            IntPtr result = ShellExecute(IntPtr.Zero, "undo", null, null, null, 1);

            // Casts the returned handle to int and applies the ShellExecute rule: values of 32 or
            // less are error codes.
            if (result.ToInt32() > 32)
            {
                Console.WriteLine("Undo command executed successfully.");
            }
            else
            {
                Console.WriteLine("Failed to execute undo command.");
            }

            // Find the File Explorer window (optional, but helps target the correct window)
            int FCIDM_SHELLDRIVEFIRST = 28699;
            IntPtr explorerHandle = FindWindow("CabinetWClass", null); // Class name for File Explorer window
            // If FindWindow finds no window of that class it returns IntPtr.Zero; the shell window
            // is then used as the target instead.
            if (explorerHandle == IntPtr.Zero)
            {
                explorerHandle = GetShellWindow();
            }

            // Check if the window handle is valid
            if (explorerHandle != IntPtr.Zero)
            {
                // Send the WM_COMMAND message
                SendMessage(explorerHandle, WM_COMMAND, (IntPtr)FCIDM_SHELLDRIVEFIRST, IntPtr.Zero);

                Console.WriteLine("Undo command sent.");
            }
            else
            {
                Console.WriteLine("Explorer window not found.");
            }


        }


        /// <summary>
        /// Shows or hides the second browser pane through the browser manager.
        /// </summary>
        private void toggleSecondBrowserCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _browsers?.ToggleSecondBrowser();
        }

        /// <summary>
        /// Detaches the bindings the constructor attached to the window, so a later window-level
        /// command no longer reaches this object. The refresh binding's handlers are unhooked
        /// first; every binding is then removed from the window's CommandBindings in the order it
        /// was added.
        /// </summary>
        internal void Cleanup()
        {
            // Unhooks App_CanExecute and the refresh handler from the refresh binding before it is
            // removed from the window.
            refreshCommand_binding.CanExecute -= App_CanExecute;
            refreshCommand_binding.Executed -= refreshCommand_binding_Executed;

            _window.CommandBindings.Remove(moveWindowToCenterCommand_binding);
            _window.CommandBindings.Remove(renameCommand_binding);
            _window.CommandBindings.Remove(newFolderCommand_binding);
            _window.CommandBindings.Remove(newFileCommand_binding);
            _window.CommandBindings.Remove(openEditPathPanelCommand_binding);
            _window.CommandBindings.Remove(openParentDirCommand_binding);
            _window.CommandBindings.Remove(openPathPreviousCommand_binding);
            _window.CommandBindings.Remove(openPathNextCommand_binding);
            _window.CommandBindings.Remove(copyFilesCommand_binding);
            _window.CommandBindings.Remove(copyPathCommand_binding);
            _window.CommandBindings.Remove(copyFolderPathCommand_binding);
            _window.CommandBindings.Remove(cutFilesCommand_binding);
            _window.CommandBindings.Remove(pasteFilesCommand_binding);
            _window.CommandBindings.Remove(pasteAsShortcutsCommand_binding);
            _window.CommandBindings.Remove(filePropertiesCommand_binding);
            _window.CommandBindings.Remove(refreshCommand_binding);
            _window.CommandBindings.Remove(fileViewChangeCommand_binding);
            _window.CommandBindings.Remove(newTabCommand_binding);
            _window.CommandBindings.Remove(newTabFromClipboardCommand_binding);
            _window.CommandBindings.Remove(closeTabCommand_binding);
            _window.CommandBindings.Remove(closeOtherTabsCommand_binding);
            _window.CommandBindings.Remove(undoCloseTabCommand_binding);
            _window.CommandBindings.Remove(selectNextTabCommand_binding);
            _window.CommandBindings.Remove(selectPreviousTabCommand_binding);
            _window.CommandBindings.Remove(ejectCommand_binding);
            _window.CommandBindings.Remove(unlockBitlockerCommand_binding);
            _window.CommandBindings.Remove(loginNetworkCommand_binding);
            _window.CommandBindings.Remove(togglePathModeCommand_binding);
            _window.CommandBindings.Remove(toggleSidebarPaneCommand_binding);
            _window.CommandBindings.Remove(togglePreviewPaneCommand_binding);
            _window.CommandBindings.Remove(openMessagePanelCommand_binding);
            _window.CommandBindings.Remove(openContextMenuCommand_binding);
            _window.CommandBindings.Remove(duplicateCommand_binding);
            _window.CommandBindings.Remove(newNoteCommand_binding);
            _window.CommandBindings.Remove(openCMDCommand_binding);
            _window.CommandBindings.Remove(openCMDElevatedCommand_binding);
            _window.CommandBindings.Remove(toggleHiddenCommand_binding);
            _window.CommandBindings.Remove(previewCommand_binding);
            _window.CommandBindings.Remove(tagCommand_binding);
            _window.CommandBindings.Remove(searchCommand_binding);
            _window.CommandBindings.Remove(restartAsAdminCommand_binding);
            _window.CommandBindings.Remove(focusOtherBrowserCommand_binding);
            _window.CommandBindings.Remove(openDrivesContextMenuCommand_binding);
            _window.CommandBindings.Remove(openNetworksContextMenuCommand_binding);
            _window.CommandBindings.Remove(openHistoryContextMenuCommand_binding);
            _window.CommandBindings.Remove(moveToOtherBrowserCommand_binding);
            _window.CommandBindings.Remove(copyToOtherBrowserCommand_binding);
            _window.CommandBindings.Remove(openSortMenuCommand_binding);
            _window.CommandBindings.Remove(openViewMenuCommand_binding);
            _window.CommandBindings.Remove(openNewItemMenuCommand_binding);
            _window.CommandBindings.Remove(flyoutCommand_binding);
            _window.CommandBindings.Remove(newWindowCommand_binding);
            _window.CommandBindings.Remove(toggleSecondBrowserCommand_binding);
            _window.CommandBindings.Remove(runScriptCommand_binding);
            _window.CommandBindings.Remove(undoCommand_binding);
            _window.CommandBindings.Remove(openInPane1_binding);
            _window.CommandBindings.Remove(openInPane2_binding);
            _window.CommandBindings.Remove(windowMenu_binding);
        }

        /// <summary>
        /// Shared CanExecute for nearly every binding: it always sets CanExecute to true and leaves
        /// Handled unchanged.
        /// </summary>
        private void App_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        // Commands

        private void moveWindowToCenterCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Dispatcher.Invoke runs the reset synchronously on the window's UI thread, so this
            // handler returns only after the position has been reset.
            _window.Dispatcher.Invoke(new System.Action(() =>
            {
                HelperWindow.ResetWindowPositionToMain(_window);
            }));
        }

        /// <summary>
        /// Delegates the refresh to the window.
        /// </summary>
        private void refreshCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _window.RefreshEverything();
        }

        /// <summary>
        /// Flips the persisted flag, then updates the static settings copy before refreshing, so
        /// the views read the new value when they reload. Each of the three steps runs once per
        /// invocation, so two presses restore the original state.
        /// </summary>
        private void toggleHiddenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Properties.Settings.Default.ShowHiddenFiles = !Properties.Settings.Default.ShowHiddenFiles;
            MainSettings.UpdateStaticSettings();
            _browsers?.RefreshAllViews();
        }

        /// <summary>
        /// Uses the element holding keyboard focus, not the command's source, as the anchor for the
        /// shell context menu.
        /// </summary>
        private void openContextMenuCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var element = Keyboard.FocusedElement;
            JamShellContextMenu.Static_OpenContextMenu(element);
        }

        /// <summary>
        /// Telemetry counts a Button source as "Rename-Button" and any other source as
        /// "Rename-Shortcut". The rename itself is delegated to the current files list box as the
        /// "rename" command string.
        /// </summary>
        private void RenameCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
                TelemetryCustom.IncrementKey("Rename-Button");
            else
                TelemetryCustom.IncrementKey("Rename-Shortcut");
            _browsers?.CurrentFLB?.CallCommand("rename");

        }

        /// <summary>
        /// Sends "duplicate" to the current files list box; nothing happens when there is none.
        /// </summary>
        private void DuplicateCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _browsers?.CurrentFLB?.CallCommand("duplicate");
        }

        /// <summary>
        /// When the command was raised by a FilesListBox itself (the new-item menu), that list box
        /// gets "newfolder", which may differ from the current one when two browsers are shown.
        /// Otherwise the current list box receives it, with a Button versus shortcut telemetry
        /// split.
        /// </summary>
        private void NewFolderCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource is FilesListBox flb)
            {
                TelemetryCustom.IncrementKey("NewFolder-NewMenu");
                flb.CallCommand("newfolder");
            }
            else
            {
                if (e.OriginalSource is Button)
                    TelemetryCustom.IncrementKey("NewFolder-Button");
                else
                    TelemetryCustom.IncrementKey("NewFolder-Shortcut");
                _browsers?.CurrentFLB?.CallCommand("newfolder");
            }
        }

        /// <summary>
        /// Same routing as NewFolderCommand_Executed with the "newfile" command and NewFile
        /// telemetry keys.
        /// </summary>
        private void NewFileCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource is FilesListBox flb)
            {
                TelemetryCustom.IncrementKey("NewFile-NewMenu");
                flb.CallCommand("newfile");
            }
            else
            {
                if (e.OriginalSource is Button)
                    TelemetryCustom.IncrementKey("NewFile-Button");
                else
                    TelemetryCustom.IncrementKey("NewFile-Shortcut");
                _browsers?.CurrentFLB?.CallCommand("newfile");
            }
        }

        /// <summary>
        /// Same routing as NewFolderCommand_Executed with the "newnote" command and NewNote
        /// telemetry keys.
        /// </summary>
        private void newNoteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource is FilesListBox flb)
            {
                TelemetryCustom.IncrementKey("NewNote-NewMenu");
                flb.CallCommand("newnote");
            }
            else
            {
                if (e.OriginalSource is Button)
                    TelemetryCustom.IncrementKey("NewNote-Button");
                else
                    TelemetryCustom.IncrementKey("NewNote-Shortcut");
                _browsers?.CurrentFLB?.CallCommand("newnote");
            }
        }

        /// <summary>
        /// The command parameter is expected to be an element inside a ColumnsUserControl. If the
        /// cast or the ancestor search throws, the exception is recorded and OpenPathEdit is called
        /// with null.
        /// </summary>
        private void OpenEditPathPanelCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var cucl = cHelper.FindAncestor<ColumnsUserControl>((DependencyObject)e.Parameter);
                _window.OpenPathEdit(cucl);
                return;
            }
            catch (Exception exc)
            {
                Telemetry.TrackException(exc);
                _window.OpenPathEdit(null);
            }
        }

        /// <summary>
        /// Takes the focused element within the sender's focus scope and looks for an enclosing
        /// FilesListBox.
        /// </summary>
        private void openParentDirCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var focusedElement = FocusManager.GetFocusedElement(sender as DependencyObject);
            FilesListBox flb = cHelper.FindAncestor<FilesListBox>((DependencyObject)focusedElement);
            if (flb != null)
            {
                // While the list box has typed filter text, the command acts as backspace on that
                // filter. For example, with filter "abc" a "\b" is passed to FilterByLetter and no
                // navigation happens.
                if (!String.IsNullOrEmpty(flb.FilterText))
                {
                    flb.FilterByLetter("\b");
                    return;
                }
            }

            // Counted only when the command navigates, not when it edits the filter.
            TelemetryCustom.IncrementKey("NavUp-All");
            // With no current path there is nothing to go up from, so the command does nothing.
            if (_window.CurrentPath != null)
            {
                string path = cHelperFiles.GetParent(_window.CurrentPath.path);
                // When GetParent returns the path unchanged, the command navigates to "\\" instead
                // of reloading the same folder; PopulateViewMenu also treats "\\" as a special
                // location.
                if (path == _window.CurrentPath.path)
                {
                    path = "\\";
                }
                // The folder being left is passed as the second SharedPath argument, the same
                // two-argument form used when a previous-path step lands on the parent.
                _window.CurrentPath = new SharedPath(path, _window.CurrentPath.path);
            }
        }

        /// <summary>
        /// Counts the event, then uses the same OpenPathPrevious that outside callers can invoke
        /// directly.
        /// </summary>
        private void openPathPreviousCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TelemetryCustom.IncrementKey("NavBack-All");
            OpenPathPrevious();
        }

        /// <summary>
        /// Counts the event, then uses the same OpenPathNext that outside callers can invoke
        /// directly.
        /// </summary>
        private void openPathNextCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TelemetryCustom.IncrementKey("NavForward-All");
            OpenPathNext();
        }

        /// <summary>
        /// Steps one entry back in the browser history. A null result, or a null browser manager,
        /// leaves the current path unchanged.
        /// </summary>
        internal void OpenPathPrevious()
        {
            string path = _browsers?.GetPathFromHistory(-1);
            if (path != null)
            {
                try
                {
                    // If the history entry equals the current folder's parent, navigation uses the
                    // same (parent, current) form as going up. For example, from C:\a\b with
                    // history entry C:\a it builds SharedPath("C:\a", "C:\a\b").
                    string parent = cHelperFiles.GetParent(CurrentPath.path);
                    if (parent != CurrentPath.path && parent == path)
                    {
                        CurrentPath = new SharedPath(parent, CurrentPath.path);
                        return;
                    }
                }
                catch { }
                // Any other history entry is opened with the single-path constructor and false as
                // its second argument.
                CurrentPath = new SharedPath(path, false);
            }
        }

        /// <summary>
        /// Steps one entry forward in history; unlike OpenPathPrevious, it never checks for a
        /// parent relationship.
        /// </summary>
        internal void OpenPathNext()
        {
            string path = _browsers?.GetPathFromHistory(1);
            if (path != null)
            {
                CurrentPath = new SharedPath(path, false);
            }
        }

        /// <summary>
        /// The tab handlers below all work on the tab strip of the current browser view and do
        /// nothing when the manager or the strip is null.
        /// </summary>
        private void SelectPreviousTabCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _browsers?.CurrentBrowserViewTabs?.SelectedPreviousTab();
        }

        private void SelectNextTabCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _browsers?.CurrentBrowserViewTabs?.SelectedNextTab();
        }

        private void CloseTabCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _browsers?.CurrentBrowserViewTabs?.RemoveSelectedTab();
        }

        private void CloseOtherTabsCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _browsers?.CurrentBrowserViewTabs?.RemoveOtherTabs();
        }

        /// <summary>
        /// Delegates reopening of the most recently closed tab to the current tab strip.
        /// </summary>
        private void UndoCloseTabCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _browsers?.CurrentBrowserViewTabs?.UndoCloseTab();
        }

        /// <summary>
        /// Decides where a new tab goes and with which parameter. A string parameter beginning with
        /// "#" and longer than 2 characters becomes a path override without the "#": "#D:\x" gives
        /// "D:\x", while "#a" is ignored.
        /// </summary>
        private void NewTabCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string pathOverride = string.Empty;
            if (e.Parameter != null)
            {
                var v = e.Parameter as string;
                if (v != null)
                {
                    // The length test means a "#" followed by a single character is not treated as
                    // an override and goes through the normal path.
                    if (v.Length > 2 && v.Substring(0, 1).Equals("#"))
                    {
                        pathOverride = v.Substring(1);
                    }
                }
            }

            // ALT Key added to shortcut, the tab would get added on the other browser
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
            {
                // With Alt held, the other view's tab strip receives the raw parameter, "#" prefix
                // included. If no other view's strip is found, no tab is added anywhere.
                var PathListBoxs = _browsers?.GetTabsFromOtherView(e.OriginalSource);
                if (PathListBoxs != null)
                {
                    PathListBoxs.AddTabCommand.Execute(e.Parameter);
                    return;
                }

            }
            else
            {
                // Without Alt, an override path is also opened in the other view rather than the
                // current one.
                if (pathOverride != string.Empty)
                {
                    PathListBox PathListBoxs = null;
                    // When the command came from a PathListBox, the other view is looked up
                    // relative to the current browser view rather than from the source element.
                    if (e.OriginalSource is PathListBox)
                    {
                        PathListBoxs = _browsers?.GetTabsFromOtherView(_browsers.CurrentBrowserView);
                    }
                    else
                    {
                        PathListBoxs = _browsers?.GetTabsFromOtherView(e.OriginalSource);
                    }
                    if (PathListBoxs != null && pathOverride != string.Empty)
                    {
                        PathListBoxs.AddTabCommand.Execute(pathOverride);
                        return;
                    }
                    PathListBoxs.AddTabCommand.Execute(e.Parameter);
                    return;
                }
                // No override and no Alt: the current view's tab strip adds a tab with the
                // unmodified parameter, which may be null.
                _browsers?.CurrentBrowserViewTabs?.AddTabCommand.Execute(e.Parameter);
                return;
            }
        }

        /// <summary>
        /// Delegates to the current tab strip's clipboard command, which receives null as its
        /// parameter.
        /// </summary>
        private void NewTabFromClipboardCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _browsers?.CurrentBrowserViewTabs?.AddClipboardPathCommand.Execute(null);
        }

        /// <summary>
        /// The telemetry split is Button source versus anything else. The shell "cut" verb runs
        /// only when the current list has a selection; its result goes to TwoMessages together with
        /// the success and error resources.
        /// </summary>
        private void cutFileCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is Button)
                TelemetryCustom.IncrementKey("Cut-Button");
            else
                TelemetryCustom.IncrementKey("Cut-Shortcut");
            if (_browsers?.CurrentFLB?.SelectedItems.Count > 0)
                MyEventAggregator.TwoMessages(JamShellContextMenu.ShellContextMenuCommandRun(_browsers?.CurrentFLB, "cut"), Properties.Resources.MSG_I_ClipboardCut, Properties.Resources.MSG_E_ClipboardErrorShell);

        }

        /// <summary>
        /// Same flow as cut, using the shell "copy" verb and the copy message resources.
        /// </summary>
        private void copyFileCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is Button)
                TelemetryCustom.IncrementKey("Copy-Button");
            else
                TelemetryCustom.IncrementKey("Copy-Shortcut");
            if (_browsers?.CurrentFLB?.SelectedItems.Count > 0)
                MyEventAggregator.TwoMessages(JamShellContextMenu.ShellContextMenuCommandRun(_browsers?.CurrentFLB, "copy"), Properties.Resources.MSG_I_ClipboardCopy, Properties.Resources.MSG_E_ClipboardErrorShell);
        }

        /// <summary>
        /// With a selection, every selected item's path goes to the clipboard as text. With no
        /// selection the current folder's path is used instead. In both cases the CopyPathFormat
        /// setting decides the text format.
        /// </summary>
        private void copyPathCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_browsers?.CurrentFLB?.SelectedItems.Count > 0)
            {
                var selectedPathsFiles = cHelper.GetSelectedFilesAsStringCollection(_browsers?.CurrentFLB);
                ClipboardHelper.ClipboardSetPathsAsTextSafe(selectedPathsFiles, Properties.Settings.Default.CopyPathFormat);

            }
            else
            {
                // With neither a selection nor a current path there is nothing to copy.
                if (CurrentPath == null)
                    return;
                StringCollection sc = new System.Collections.Specialized.StringCollection() { CurrentPath.path };
                ClipboardHelper.ClipboardSetPathsAsTextSafe(sc, Properties.Settings.Default.CopyPathFormat);
            }

        }

        /// <summary>
        /// Always copies the folder currently open, never the selection, using the same text format
        /// setting as the copy-path command.
        /// </summary>
        private void copyFolderPathCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CurrentPath == null)
                return;
            StringCollection sc = new System.Collections.Specialized.StringCollection() { CurrentPath.path };
            ClipboardHelper.ClipboardSetPathsAsTextSafe(sc, Properties.Settings.Default.CopyPathFormat);
        }

        /// <summary>
        /// Pastes into the current folder; a null current path ends the command before the
        /// clipboard is read.
        /// </summary>
        private void pasteFileCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CurrentPath == null)
                return;

            // When the clipboard holds no file list, its text or image is first offered for saving
            // as a new item in the current folder.
            if (!Clipboard.ContainsFileDropList())
            {
                // Success requires both a true result and a non-empty new name; otherwise control
                // falls through to the ordinary shell paste below.
                if (ClipboardHelper.PasteClipboardTextOrImageInFolder(CurrentPath?.path, out string newFilename, _browsers.CurrentFLB) && !String.IsNullOrEmpty(newFilename))
                {
                    //File or Folder
                    string nPath = Path.Combine(CurrentPath.path, newFilename);
                    // Only a created file triggers navigation: the same folder is reopened with
                    // the new file as the second SharedPath argument. A created folder just
                    // returns.
                    if (cHelperFiles.FileExists(nPath))
                    {
                        //File
                        CurrentPath = new SharedPath(CurrentPath.path, nPath);
                    }
                    return;
                }
            }
            // Telemetry is counted only on the shell paste path, not when text or an image was
            // saved.
            if (e.OriginalSource != null && e.OriginalSource is Button)
                TelemetryCustom.IncrementKey("Paste-Button");
            else
                TelemetryCustom.IncrementKey("Paste-Shortcut");

            // The actual file paste is done by the shell context menu on the current list box.
            JamShellContextMenu.ShellContextMenuPasteRunOnFLB(_browsers?.CurrentFLB);
        }

        /// <summary>
        /// Creates a shortcut in the current folder for each path on the clipboard's file list; a
        /// null current path ends the command first.
        /// </summary>
        private void pasteAsShortcutsCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CurrentPath == null)
                return;

            StringCollection files = null;
            FileOperations op;
            // The retrying clipboard read fills the file list and an operation value; shortcuts
            // are created only when it succeeds with at least one file.
            var retVal = ClipboardHelper.GetFileDropListWithRetries(out files, out op);
            if (retVal && files != null && files.Count > 0)
            {
                foreach (var file in files)
                {
                    // Each file has its own try block, so one failure is logged and reported while
                    // the remaining shortcuts are still created.
                    try
                    {
                        string createdName;
                        NewShortcutUC.CreateShortcutOrSoftHardLink(file, CurrentPath.path, null, ShortcutTypes.Shortcut, out createdName);
                    }
                    catch (Exception ex)
                    {
                        MyEventAggregator.LogException(ex);
                        Log.Error(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Queues a copy of items into the folder shown by the inactive browser. The target must be
        /// non-null with a non-empty path of a directory that exists, otherwise nothing happens.
        /// </summary>
        private void copyToOtherBrowserCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                FilesListBox flb = _browsers?.GetInactiveBrowserFlb();
                if (flb != null && flb.pPath != null && !string.IsNullOrEmpty(flb.pPath.path) && cHelperFiles.DirectoryExists(flb.pPath.path))
                {
                    StringCollection sc;
                    // A null parameter means "use the current list's selection"; any other
                    // parameter is read as a StringCollection of paths.
                    if (e.Parameter == null)
                        sc = cHelper.GetSelectedFilesAsStringCollection(_browsers.CurrentFLB);
                    else
                        sc = e.Parameter as StringCollection;

                    // An empty collection ends the command without queuing work or logging.
                    if (sc.Count == 0)
                        return;

                    // AddFiles receives the sources, the destination folder and the Copy
                    // operation; the message afterwards reports the item count and both folders.
                    FileOperationsHelper.AddFiles(sc, flb.pPath.path, FileOperations.Copy);
                    MyEventAggregator.LogMessage2(string.Format(Properties.Resources.MSG_I_CopyingItemsBetweenBrowsers, sc.Count, MyEventAggregator.CleanMessage(_browsers.CurrentFLB?.pPath?.path), MyEventAggregator.CleanMessage(flb?.pPath?.path)), "");
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Copy to other Browser error");
                Telemetry.TrackException(exc);
            }
        }

        /// <summary>
        /// Same flow as the copy handler but queues a Move. It also adds its own extra error
        /// report, which includes the item count.
        /// </summary>
        private void moveToOtherBrowserCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Starts as an empty collection rather than null so the catch block below can always
            // read sc.Count.
            StringCollection sc = new StringCollection();
            try
            {

                FilesListBox flb = _browsers?.GetInactiveBrowserFlb();
                if (flb != null && flb.pPath != null && !string.IsNullOrEmpty(flb.pPath.path) && cHelperFiles.DirectoryExists(flb.pPath.path))
                {
                    if (e.Parameter == null)
                        sc = cHelper.GetSelectedFilesAsStringCollection(_browsers.CurrentFLB);
                    else
                        sc = e.Parameter as StringCollection;

                    if (sc.Count == 0)
                        return;

                    FileOperationsHelper.AddFiles(sc, flb.pPath.path, FileOperations.Move);
                    // The status message has its own try, so a failure while formatting it after
                    // the move was queued does not reach the outer error reporting.
                    try
                    {
                        MyEventAggregator.LogMessage2(string.Format(Properties.Resources.MSG_I_MovingItemsBetweenBrowsers, sc.Count, MyEventAggregator.CleanMessage(_browsers.CurrentFLB?.pPath?.path), MyEventAggregator.CleanMessage(flb?.pPath?.path)), "");
                    }
                    catch { }
                }
            }
            catch (Exception exc)
            {
                // The second tracked exception carries the move message resource, the item count
                // and the source folder path for context.
                Telemetry.TrackException(exc);
                Telemetry.TrackException(new Exception($"{Properties.Resources.MSG_I_MovingItemsBetweenBrowsers},{sc.Count},{_browsers.CurrentFLB?.pPath?.path}"));
                Log.Error(exc, "Move to other Browser error");
            }
        }

        /// <summary>
        /// Moves focus to the other browser's folder panel.
        /// </summary>
        private void focusOtherBrowserCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _browsers?.FocusOtherFolderPanel();
        }

        /// <summary>
        /// Sends "viewchange" to the current files list box when there is one.
        /// </summary>
        private void FileViewChangeCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _browsers.CurrentFLB?.CallCommand("viewchange");
        }

        /// <summary>
        /// The menu is anchored below the element that raised the command, so that source must be a
        /// FrameworkElement. View items are added only when a current files list exists; otherwise
        /// an empty menu is still shown and counted.
        /// </summary>
        private void openViewMenuCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AcrylicContextMenu menu = new AcrylicContextMenu();
            menu.PlacementTarget = (FrameworkElement)e.OriginalSource;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.FixMenuAlignment();

            if (_browsers.CurrentFLB != null)
                PopulateViewMenu(menu, _browsers.CurrentFLB);

            menu.ShowMenu();
            TelemetryCustom.IncrementKey("View-MenuOpened");

        }
        /// <summary>
        /// Same anchoring as the view menu; the new-item entries come from ShellContextMenuHelpers
        /// when a current files list exists.
        /// </summary>
        private void openNewItemMenuCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AcrylicContextMenu menu = new AcrylicContextMenu();
            menu.PlacementTarget = (FrameworkElement)e.OriginalSource;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.FixMenuAlignment();

            if (_browsers.CurrentFLB != null)
                ShellContextMenuHelpers.CreateNewItemMenu(menu, _browsers?.CurrentFLB);

            menu.ShowMenu();
            TelemetryCustom.IncrementKey("NewItem-MenuOpened");
        }

        /// <summary>
        /// Fills a menu with one item per file view design, each bound to the list's SetViewCommand
        /// with the design name as parameter. Built-in designs come first in a fixed order,
        /// followed by user-made ones, then Edit (except at "\\") and Cancel.
        /// </summary>
        internal static void PopulateViewMenu(ContextMenu menu, FilesListBox flb)
        {
            // Opens the menu where you can chose a different File View design, or edit/create new ones
            List<string> savedfileViewDesigns = FileViewDesigner.GetSavedFileViewDesignsListOfNames();
            // A null list from the designer means no designs were found; an error is logged and
            // the menu is left as it was.
            if (savedfileViewDesigns == null)
            {
                MyEventAggregator.LogError2("No File View configurations found in Resources folder. Make sure you extract all files", "");
                return;
            }
            // If I add new File View design, the branding also needs to be added here because branding has no access to user's File View designs
            var knownFileViews = new List<string> { "Name Only", "Default", "Detailed", "Thumbs+Details", "Adaptive", "Thumbnail Grid", "Powershell" };
            // Keeps only the built-in names that exist among the saved designs and removes them
            // from the saved list, leaving saved with only the user's own designs. The index moves
            // forward only when an item is kept, because RemoveAt shifts the remaining items down.
            for (int i = 0; i < knownFileViews.Count();)
            {
                if (savedfileViewDesigns.Contains(knownFileViews[i]))
                {
                    savedfileViewDesigns.Remove(knownFileViews[i]);
                    i++;
                }
                else
                {
                    knownFileViews.RemoveAt(i);
                }
            }

            // Example: saved {Default, Detailed, MyView} gives known [Default, Detailed] and saved
            // [MyView]; after AddRange the list is [Default, Detailed, MyView].
            if (savedfileViewDesigns?.Count > 0)
                knownFileViews.AddRange(savedfileViewDesigns);

            // At "\\" the list is replaced by two fixed designs; the saved list is not changed,
            // and it still drives the separator test below.
            if (flb.pPath?.path == "\\")
            {
                knownFileViews = new List<string> { "Default", "Thumbnail Grid" };
            }
            int count = 0;
            foreach (var v in knownFileViews)
            {
                // Puts a separator just before the first user design. In the example, 3 - 1 = 2,
                // so it goes before MyView. With no user designs the test only matches after the
                // last item, so no separator is added inside the loop.
                if (count == knownFileViews.Count - savedfileViewDesigns.Count)
                    menu.Items.Add(new Separator());

                MenuItem fvdi = new MenuItem();
                fvdi.Command = flb.SetViewCommand;
                fvdi.CommandParameter = v;
                menu.Items.Add(fvdi);

                // Derives the preview resource key from the name without spaces or plus signs,
                // e.g. "Thumbs+Details" becomes "FileViewExampleThumbsDetails".
                string cleanV = v.Replace(" ", "").Replace("+", "");
                object designExists = Application.Current.TryFindResource("FileViewExample" + cleanV);
                // If the resource exists, a Control using that template becomes the header;
                // otherwise the plain design name is shown.
                if (designExists != null)
                {
                    Control cb = new Control();
                    cb.FontSize = 10;
                    cb.Template = (ControlTemplate)Application.Current.FindResource("FileViewExample" + cleanV);

                    fvdi.Header = cb;
                }
                else
                {
                    fvdi.Header = v;
                }
                count++;
            }
            // Always separates the design items from the Edit and Cancel items.
            menu.Items.Add(new Separator());

            // The Edit entry is left out at "\\", where only the two fixed designs are offered.
            if (flb.pPath?.path != "\\")
            {
                MenuItem fvdedit = new MenuItem();
                fvdedit.Header = Properties.Resources.EditFileViews;
                fvdedit.Command = flb.SetViewCommand;
                fvdedit.CommandParameter = "Edit";

                menu.Items.Add(fvdedit);
            }

            // Cancel has no command attached.
            MenuItem fvdc = new MenuItem();
            fvdc.Header = Properties.Resources.Button_Cancel;
            menu.Items.Add(fvdc);
        }

        /// <summary>
        /// Builds the sort menu below the source element. Each item sends a sort key string such as
        /// "NameAsc" to the current list's ChangeSortingCommand; with no current list, the items
        /// get a null command.
        /// </summary>
        private void openSortMenuCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AcrylicContextMenu menu = new AcrylicContextMenu();
            menu.PlacementTarget = (FrameworkElement)e.OriginalSource;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.FixMenuAlignment();

            MenuItem sortByNameAsc = new MenuItem();
            sortByNameAsc.Header = Properties.Resources.Menu_SortByName_Ascending;
            sortByNameAsc.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortByNameAsc.CommandParameter = "NameAsc";
            menu.Items.Add(sortByNameAsc);

            MenuItem sortByNameDesc = new MenuItem();
            sortByNameDesc.Header = Properties.Resources.Menu_SortByName_Decending;
            sortByNameDesc.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortByNameDesc.CommandParameter = "NameDesc";
            menu.Items.Add(sortByNameDesc);

            MenuItem sortByTypeAsc = new MenuItem();
            sortByTypeAsc.Header = Properties.Resources.Menu_SortByType_Ascending;
            sortByTypeAsc.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortByTypeAsc.CommandParameter = "TypeAsc";
            menu.Items.Add(sortByTypeAsc);

            MenuItem sortByTypeDesc = new MenuItem();
            sortByTypeDesc.Header = Properties.Resources.Menu_SortByType_Decending;
            sortByTypeDesc.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortByTypeDesc.CommandParameter = "TypeDesc";
            menu.Items.Add(sortByTypeDesc);

            MenuItem sortByDateDesc = new MenuItem();
            sortByDateDesc.Header = Properties.Resources.Menu_SortByDate_NewestFirst;
            sortByDateDesc.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortByDateDesc.CommandParameter = "DateDesc";
            menu.Items.Add(sortByDateDesc);

            MenuItem sortByDateAsc = new MenuItem();
            sortByDateAsc.Header = Properties.Resources.Menu_SortByDate_OldestFirst;
            sortByDateAsc.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortByDateAsc.CommandParameter = "DateAsc";
            menu.Items.Add(sortByDateAsc);

            MenuItem sortByDateCreatedDesc = new MenuItem();
            sortByDateCreatedDesc.Header = Properties.Resources.Menu_SortByDateCreated_NewestFirst;
            sortByDateCreatedDesc.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortByDateCreatedDesc.CommandParameter = "DateCreatedDesc";
            menu.Items.Add(sortByDateCreatedDesc);

            MenuItem sortByDateCreatedAsc = new MenuItem();
            sortByDateCreatedAsc.Header = Properties.Resources.Menu_SortByDateCreated_OldestFirst;
            sortByDateCreatedAsc.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortByDateCreatedAsc.CommandParameter = "DateCreatedAsc";
            menu.Items.Add(sortByDateCreatedAsc);

            MenuItem sortBySizeAsc = new MenuItem();
            // The size items are marked with " *", and their tooltip repeats a longer resource
            // text without its first line.
            sortBySizeAsc.Header = Properties.Resources.Menu_SortBySize_SmallestFirst + " *";
            sortBySizeAsc.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortBySizeAsc.CommandParameter = "SizeAsc";
            // For a text "A\nB", IndexOf returns 1 and the tooltip becomes "B". A text without a
            // newline returns -1, and the item gets no tooltip.
            int firstline = Properties.Resources.SortBySize_SmallestFirst.IndexOf("\n");
            if (firstline > -1)
                sortBySizeAsc.ToolTip = Properties.Resources.SortBySize_SmallestFirst.Substring(firstline + 1); // We remove the first line as it already exists as sortBySizeAsc.Header
            // A zero initial delay shows the tooltip at once, and the horizontal offset of 50
            // moves it to the side of the item.
            ToolTipService.SetInitialShowDelay(sortBySizeAsc, 0);
            ToolTipService.SetHorizontalOffset(sortBySizeAsc, 50);

            menu.Items.Add(sortBySizeAsc);

            MenuItem sortBySizeDesc = new MenuItem();
            sortBySizeDesc.Header = Properties.Resources.Menu_SortBySize_LargestFirst + " *";
            sortBySizeDesc.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortBySizeDesc.CommandParameter = "SizeDesc";
            int firstline2 = Properties.Resources.SortBySize_LargestFirst.IndexOf("\n");
            if (firstline2 > -1)
                sortBySizeDesc.ToolTip = Properties.Resources.SortBySize_LargestFirst.Substring(firstline2 + 1); // We remove the first line as it already exists as sortBySizeDesc.Header
            ToolTipService.SetInitialShowDelay(sortBySizeDesc, 0);
            ToolTipService.SetHorizontalOffset(sortBySizeDesc, 50);

            menu.Items.Add(sortBySizeDesc);

            // Separates the common sort keys from the tag, resolution, duration and date-taken
            // sorts below.
            menu.Items.Add(new Separator());

            MenuItem sortByColorTag = new MenuItem();
            sortByColorTag.Header = Properties.Resources.Menu_SortByColorTag;
            sortByColorTag.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortByColorTag.CommandParameter = "ColorTagAsc";
            menu.Items.Add(sortByColorTag);

            MenuItem sortByResolution = new MenuItem();
            sortByResolution.Header = Properties.Resources.Menu_SortByResolution_LargestFirst;
            sortByResolution.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortByResolution.CommandParameter = "ResolutionDesc";
            menu.Items.Add(sortByResolution);

            MenuItem sortByDuration = new MenuItem();
            sortByDuration.Header = Properties.Resources.Menu_SortByDuration_LongestFirst;
            sortByDuration.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortByDuration.CommandParameter = "DurationDesc";
            menu.Items.Add(sortByDuration);

            MenuItem sortByDateTaken = new MenuItem();
            sortByDateTaken.Header = Properties.Resources.Menu_SortByDateTaken_NewestFirst;
            sortByDateTaken.Command = _browsers.CurrentFLB?.ChangeSortingCommand;
            sortByDateTaken.CommandParameter = "DateTakenDesc";
            menu.Items.Add(sortByDateTaken);

            // The menu is shown once every item has been added, and the opening is counted in
            // telemetry.
            menu.ShowMenu();
            TelemetryCustom.IncrementKey("Sort-MenuOpened");
        }

        /// <summary>
        /// Runs the shell "properties" verb on the current list's selection, and only when
        /// something is selected.
        /// </summary>
        private void filePropertiesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_browsers?.CurrentFLB?.SelectedItems.Count > 0)
                JamShellContextMenu.ShellContextMenuCommandRun(_browsers?.CurrentFLB, "properties");
        }

        /// <summary>
        /// Accepts a DriveData, using its DrivePath, or a plain string path; any other parameter
        /// type is ignored.
        /// </summary>
        private void EjectCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dd = e.Parameter as DriveData;
            if (dd != null)
            {
                EjectDrive(dd.DrivePath);
                return;
            }
            var ddd = e.Parameter as string;
            if (ddd != null)
            {
                EjectDrive(ddd);
                return;
            }
        }

        /// <summary>
        /// async void, so callers do not wait for it. It logs the request, stops drive watchers,
        /// closes tabs when the current path contains the drive text, waits for listing to finish,
        /// and then removes a substituted drive or asks the shell to eject it.
        /// </summary>
        public async void EjectDrive(string drive)
        {
            MyEventAggregator.LogMessage2(Melratra.Properties.Resources.MSG_I_EjectingDrive, drive);

            // Watchers on the drive are stopped first, before the tab closing and the eject that
            // follow.
            DrivesManager.Instance.StopWatchersOn(drive);

            // A plain substring test: with drive "E:" any current path containing "E:" closes the
            // tabs of browsers showing that drive.
            if (CurrentPath?.path != null && CurrentPath.path != null && CurrentPath.path.Contains(drive))
            {
                _browsers?.CloseTabsOfBrowsersContainingDrive(drive);
            }
            // Polls every 500 ms while a listing is running. Awaiting keeps the UI thread free,
            // and there is no time limit.
            while (Blockers.ListingInProgress)
            {
                await Task.Delay(500);
            }

            // The DriveInfo is used only to learn whether the drive is a DOS device substitute.
            // The reference is then cleared and full collections forced before the eject.
            bool isSubsted = false;
            var d = new Alphaleonis.Win32.Filesystem.DriveInfo(drive);
            isSubsted = d.IsDosDeviceSubstitute;
            d = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();      // required to actually release!
            GC.WaitForFullGCComplete();

            // A substituted drive is removed with the subst helper instead of the shell eject
            // verb.
            if (isSubsted)
            {
                cHelperFiles.SubstDelete(drive);
            }
            else
            {
                // The shell eject runs through the window's dispatcher, on the window's UI thread,
                // for a one-item collection holding the drive path.
                _window.Dispatcher.Invoke(() => { JamShellContextMenu.ShellContextMenuCommandRun(new StringCollection() { drive }, "eject"); });
            }
        }

        /// <summary>
        /// Finds the path from the columns control that encloses the command source, trying the
        /// multi-column control before the single-column one. A blank path ends the command.
        /// </summary>
        private async void UnlockBitlockerCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string path = string.Empty;
            ColumnsUserControl cucl = cHelper.FindAncestor<ColumnsUserControl>((DependencyObject)e.OriginalSource);
            if (cucl != null)
            {
                path = cucl.CurrentPath?.path;
            }
            else
            {
                ColumnsUserControlSingle cucls = cHelper.FindAncestor<ColumnsUserControlSingle>((DependencyObject)e.OriginalSource);
                if (cucls != null)
                {
                    path = cucls.CurrentPath?.path;
                }
            }
            if (string.IsNullOrWhiteSpace(path))
                return;
            JamShellContextMenu.BitlockerPrompt(path);

            // After the prompt, the handler waits one second, then polls each second until
            // keyboard focus is back inside the window, and only then refreshes.
            await Task.Delay(1000);
            while (!_window.IsKeyboardFocusWithin)
            {
                await Task.Delay(1000);
            }
            // Executes the refresh command with this object as parameter and no target, so WPF
            // routes it from the focused element up to the window's refresh binding.
            refreshCommand.Execute(this, null);

            // Runs after the refresh, asking the drive manager to reinitialise the drive that
            // holds the unlocked path.
            DrivesManager.Instance.ReinitChangesForDriveWithPath(path);
        }

        /// <summary>
        /// Finds the files list box enclosing the command source and asks it to log in; nothing
        /// happens when there is none.
        /// </summary>
        private void LoginNetworkCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string path = string.Empty;
            FilesListBox flb = cHelper.FindAncestor<FilesListBox>((DependencyObject)e.OriginalSource);
            if (flb != null)
                flb.LogIn();
        }

        /// <summary>
        /// Forwards both the sender and the event arguments to the window, which shows the script
        /// menu.
        /// </summary>
        private void runScriptCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _window.ShowRunScriptMenu(sender, e);
        }

        /// <summary>
        /// Only the vertical and classic layouts have a columns mode; any other current view
        /// ignores the command.
        /// </summary>
        private void TogglePathModeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var u = _browsers?.CurrentBrowserView;
            if (u is LayoutVertical lv)
            {
                lv.ToggleColumnsMode();
            }
            else if (u is LayoutClassic lc)
            {
                lc.ToggleColumnsMode();
            }
        }

        /// <summary>
        /// Sends "tag" to the current files list box.
        /// </summary>
        private void tagCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _browsers?.CurrentFLB?.CallCommand("tag");
        }

        /// <summary>
        /// Shared by the normal and elevated bindings. Comparing e.Command with the elevated
        /// command selects admin mode, and the current list's folder path, which may be null, is
        /// passed as the starting directory.
        /// </summary>
        private void openCMDCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            {
                var path = _browsers?.CurrentFLB?.pPath?.path;
                HelperCMD.OpenCommandLine(path, e.Command == WindowCommands.OpenCMDElevatedCommand);
            }

        }

        /// <summary>
        /// Toggles the preview only when the selected item of the current columns control is a
        /// FileFolderData, passing along that control's current files list box.
        /// </summary>
        private void previewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var f = _browsers?.CurrentCUCB?.SelectedFile;
            var fss = f as FileFolderData;
            if (fss != null)
            {
                var flbb = _browsers?.CurrentCUCB?.CurrentFilesListBox;
                PreviewWindowManager.Instance.PreviewToggle(fss, flbb);
            }
        }

        /// <summary>
        /// A null current path logs an invalid-path error. Otherwise a new search window opens on
        /// the current folder each time the command runs.
        /// </summary>
        private void searchCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CurrentPath == null)
            {
                MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_InvalidPath, String.Empty);
                return;
            }
            var winSearch = new WindowSearch(CurrentPath?.path, _window);
            // The window manager instance is set as owner of the search window, not this command
            // center's window.
            winSearch.Owner = WindowManager.Instance;
            winSearch.Show();
        }

        /// <summary>
        /// Restart needs a Yes in the warning dialog. The closing state is set before TryClose so
        /// it is already in place when the close runs.
        /// </summary>
        private void restartAsAdminCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var messageBox = new SimpleMessageBox(Properties.Resources.DLG_YN_RestartAsAdmin, MessageBoxButton.YesNo, Properties.Resources.Warning);
            Nullable<bool> result = messageBox.ShowDialog();
            if (result == true)
            {
                MainSettings.Instance.ClosingState = ClosingStates.RestartAsAdmin;
                WindowManager.Instance.TryClose();


            }
        }

        /// <summary>
        /// Delegates to the window manager's new-window command with a null parameter.
        /// </summary>
        private void newWindowCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            WindowManager.Instance.NewWindowCommand.Execute(null);
        }

        /// <summary>
        /// The drives menu is built by DrivesExtras from the command source and this window.
        /// </summary>
        private void openDrivesContextMenuCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DrivesExtras.CreateMenu(e.OriginalSource, _window);
        }

        private void openNetworksContextMenuCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is passed as a NetworksListBox and becomes null if it is of any other
            // type.
            NetworksListBox.CreateMenu(e.OriginalSource, e.Parameter as NetworksListBox, _window);
        }

        private void openHistoryContextMenuCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The history menu is built from the command source alone.
            HistoryHelper.CreateMenu(e.OriginalSource);
        }

        /// <summary>
        /// Only an OCWindow has a flyout. The parameter is unboxed as a bool that decides the value
        /// passed to FlyoutShow.
        /// </summary>
        private void flyoutCommand_binding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_window is OCWindow ocW)
            {
                ocW.FlyoutShow((bool)e.Parameter);
            }
        }
    }
}
