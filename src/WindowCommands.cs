/*
 * Defines the window's routed commands as one shared set of static instances. Each is built once
 * with a display text, a name and this class as owner, and most also get one or more keyboard
 * shortcuts. The static constructor fills every property before the first access to any member of
 * the class, and the private setters stop other code from replacing them. Bindings and command
 * sources elsewhere refer to these same instances, so a handler receives a shortcut only when it
 * is bound to the exact object created here.
 */
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// The class has no access modifier, so it is internal. XAML and code in the same assembly can
    /// reach the commands, for example through x:Static, but other assemblies cannot.
    /// </summary>
    static class WindowCommands
    {
        /// <summary>
        /// Runs once, before the first read of any property, so all properties are set by then. If
        /// any constructor call here throws, the type fails to initialise and every later access to
        /// WindowCommands throws TypeInitializationException, which disables all commands at once.
        /// Each command must be assigned before its gestures are added, because the property is
        /// null until then.
        /// </summary>
        static WindowCommands()
        {
            // EjectCommand has no gesture, like several commands below. It can run only from a
            // command source such as a button or menu item, or from an explicit Execute call.
            EjectCommand = new RoutedUICommand("Ejects drive", "Eject drive",
                typeof(WindowCommands));

            NewTabCommand = new RoutedUICommand("Creates New Tab", "Create New Tab",
                typeof(WindowCommands));
            // WPF's CommandManager matches this gesture against key input only where a
            // CommandBinding for NewTabCommand lies on the focused element's route. Elsewhere,
            // Ctrl+T does nothing.
            NewTabCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control, "Ctrl+T"));

            // Key T serves three commands that differ only in their modifiers: Ctrl goes to
            // NewTabCommand, Ctrl+Shift to UndoCloseTabCommand and Ctrl+Shift+Alt to this command.
            // KeyGesture matching compares the whole modifier set, so Ctrl+Shift+T triggers only
            // UndoCloseTabCommand.
            NewTabFromClipboardCommand = new RoutedUICommand("Creates New Tab from clipboard path", "Create New Tab from clipboard path",
                typeof(WindowCommands));
            NewTabFromClipboardCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt, "Ctrl+Shift+Alt+T"));

            CloseTabCommand = new RoutedUICommand("Closes Current Tab", "Close Current Tab",
                typeof(WindowCommands));
            CloseTabCommand.InputGestures.Add(new KeyGesture(Key.W, ModifierKeys.Control, "Ctrl+W"));

            CloseOtherTabsCommand = new RoutedUICommand("Closes other Tabs", "Close other Tabs",
                typeof(WindowCommands));
            // W follows the same pattern as T: Ctrl alone goes to CloseTabCommand and
            // Ctrl+Shift+Alt to CloseOtherTabsCommand. Any new W shortcut needs a modifier set
            // that is not already taken.
            CloseOtherTabsCommand.InputGestures.Add(new KeyGesture(Key.W, ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt, "Ctrl+Shift+Alt+W"));

            UndoCloseTabCommand = new RoutedUICommand("Reopens closed Tab", "Reopen closed tab",
                typeof(WindowCommands));
            UndoCloseTabCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+T"));

            SelectNextTabCommand = new RoutedUICommand("Selects Next Tab", "Select Next Tab",
                typeof(WindowCommands));
            // Ctrl+Tab and Ctrl+Shift+Tab form a pair. Because the modifier sets differ, holding
            // Shift selects the previous tab instead of the next.
            SelectNextTabCommand.InputGestures.Add(new KeyGesture(Key.Tab, ModifierKeys.Control, "Ctrl+Tab"));

            SelectPreviousTabCommand = new RoutedUICommand("Selects Previous Tab", "Select Previous Tab",
                typeof(WindowCommands));
            SelectPreviousTabCommand.InputGestures.Add(new KeyGesture(Key.Tab, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+Tab"));

            OpenEditPathPanelCommand = new RoutedUICommand("Opens Path Edit Panel", "Open Path Edit Panel",
                typeof(WindowCommands));
            // Three gestures point at the same command. A MenuItem bound to a command shows the
            // display string of its first KeyGesture, which here is "Alt+D".
            OpenEditPathPanelCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Alt, "Alt+D"));
            OpenEditPathPanelCommand.InputGestures.Add(new KeyGesture(Key.L, ModifierKeys.Control, "Ctrl+L"));
            OpenEditPathPanelCommand.InputGestures.Add(new KeyGesture(Key.F4, ModifierKeys.None, "F4"));

            OpenParentDirCommand = new RoutedUICommand("Opens Parent folder", "Open Parent folder",
                typeof(WindowCommands));
            // Backspace without modifiers and Alt+Up both go to the parent folder. The display
            // strings are written by hand and are labels only; matching uses the Key and
            // ModifierKeys values.
            OpenParentDirCommand.InputGestures.Add(new KeyGesture(Key.Back, ModifierKeys.None, "Backspace"));
            OpenParentDirCommand.InputGestures.Add(new KeyGesture(Key.Up, ModifierKeys.Alt, "Alt+Up"));

            OpenPathPreviousCommand = new RoutedUICommand("Opens Previous Path from History", "Open Previous Path from History",
                typeof(WindowCommands));
            // Alt+Left and Alt+Right form the back and forward pair through path history. The
            // direction is carried by the arrow key, not by Shift as in the tab pair above.
            OpenPathPreviousCommand.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Alt, "Alt+Left"));

            OpenPathNextCommand = new RoutedUICommand("Opens Previous Path from History", "Open Previous Path from History",
                typeof(WindowCommands));
            OpenPathNextCommand.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Alt, "Alt+Right"));

            RefreshCommand = new RoutedUICommand("Refreshes panels content", "Refresh panels content",
                typeof(WindowCommands));
            // F5 alone and Ctrl+R both refresh. UpdateThemeCommand below also uses F5, but with
            // Ctrl+Shift+Alt, so the two do not clash.
            RefreshCommand.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.None, "F5"));
            RefreshCommand.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control, "Ctrl+R"));

            MoveWindowToCenterCommand = new RoutedUICommand("Moves window to center", "Move windoow to center",
                typeof(WindowCommands));
            MoveWindowToCenterCommand.InputGestures.Add(new KeyGesture(Key.F1, ModifierKeys.Shift, "Shift+F1"));

            // This command has no shortcut, like LoginNetworkCommand below. It is reached only
            // through command sources or code.
            UnlockBitlockerCommand = new RoutedUICommand("Unlocks Bitlocker", "Unlock Bitlocker",
                typeof(WindowCommands));

            LoginNetworkCommand = new RoutedUICommand("Log into network device", "Log into network device",
                typeof(WindowCommands));

            EscCommand = new RoutedUICommand("Closes filter/messages/...", "Closes filter/messages/...",
                typeof(WindowCommands));
            // Escape without modifiers is the only gesture on that key in this class. Every Escape
            // press that routing delivers to a binding therefore goes to this one command.
            EscCommand.InputGestures.Add(new KeyGesture(Key.Escape, ModifierKeys.None, "ESC"));

            TogglePathModeCommand = new RoutedUICommand("Toggle path mode", "Toggles path mode",
                typeof(WindowCommands));
            // Key.Oem3 is an OEM key whose character varies with the keyboard layout, so the
            // display text names a position rather than a character.
            TogglePathModeCommand.InputGestures.Add(new KeyGesture(Key.Oem3, ModifierKeys.None, "Key under Esc"));

            ToggleSidebarPaneCommand = new RoutedUICommand("Toggle sidebar pane", "Toggles sidebar pane",
                typeof(WindowCommands));

            TogglePreviewPaneCommand = new RoutedUICommand("Toggle preview pane", "Toggles preview pane",
                typeof(WindowCommands));

            OpenMessagePanelCommand = new RoutedUICommand("Open message panel", "Opens message panel",
                typeof(WindowCommands));
            // This uses the same OEM key as TogglePathModeCommand but adds Shift. Exact modifier
            // matching keeps the two commands apart.
            OpenMessagePanelCommand.InputGestures.Add(new KeyGesture(Key.Oem3, ModifierKeys.Shift, "Shift + Key under Esc"));

            UpdateThemeCommand = new RoutedUICommand("Update Theme", "Update Theme",
                typeof(WindowCommands));
            // This shares F5 with RefreshCommand, but only fires when all three modifiers are
            // held.
            UpdateThemeCommand.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt, "Ctrl+Shift+Alt+F5"));

            OpenCMDCommand = new RoutedUICommand("Open CMD", "Opens CMD",
                typeof(WindowCommands));
            // F10 alone and Ctrl+F10 below separate the plain and elevated console commands by the
            // Ctrl modifier only.
            OpenCMDCommand.InputGestures.Add(new KeyGesture(Key.F10, ModifierKeys.None, "F10"));

            OpenCMDElevatedCommand = new RoutedUICommand("Open CMD as Admin", "Opens CMD as Admin",
                typeof(WindowCommands));
            OpenCMDElevatedCommand.InputGestures.Add(new KeyGesture(Key.F10, ModifierKeys.Control, "Ctrl+F10"));

            ToggleHiddenCommand = new RoutedUICommand("Toggle hidden files", "Toggles hidden files",
                typeof(WindowCommands));
            ToggleHiddenCommand.InputGestures.Add(new KeyGesture(Key.H, ModifierKeys.Control, "Ctrl+H"));

            PreviewCommand = new RoutedUICommand("Preview", "Preview",
                typeof(WindowCommands));
            PreviewCommand.InputGestures.Add(new KeyGesture(Key.F6, ModifierKeys.None, "F6"));

            SearchCommand = new RoutedUICommand("Search", "Search",
                typeof(WindowCommands));
            // Ctrl+F here and Alt+F on FocusOtherBrowserCommand below share key F. Only the
            // modifier decides between searching and focusing the other browser.
            SearchCommand.InputGestures.Add(new KeyGesture(Key.F3, ModifierKeys.None, "F3"));
            SearchCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control, "Ctrl+F"));

            RestartAsAdminCommand = new RoutedUICommand("Restart as Admin", "Restarts as Admin",
                typeof(WindowCommands));
            RestartAsAdminCommand.InputGestures.Add(new KeyGesture(Key.F12, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+F12"));

            LocateFileCommand = new RoutedUICommand("Locate file", "Locates file",
                typeof(WindowCommands));

            FocusOtherBrowserCommand = new RoutedUICommand("Focus other browser", "Focuses other browser",
                typeof(WindowCommands));
            FocusOtherBrowserCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Alt, "Alt+F"));
            

            // This context-menu command has no gesture, and neither do the network and history
            // ones that follow. They are reached only from command sources or explicit Execute
            // calls.
            OpenDrivesContextMenuCommand = new RoutedUICommand("Open drives context menu", "Opens drives context menu",
    typeof(WindowCommands));

            OpenNetworksContextMenuCommand = new RoutedUICommand("Open network context menu", "Opens network context menu",
                typeof(WindowCommands));

            OpenHistoryContextMenuCommand = new RoutedUICommand("Open history context menu", "Opens history context menu",
                typeof(WindowCommands));
            MoveToOtherBrowserCommand = new RoutedUICommand("Move files to other browser", "Moves files to other browser",
                typeof(WindowCommands));
            // Alt+M and Alt+C pair the move and copy actions toward the other browser. Alt+C does
            // not collide with any Ctrl+C binding, because modifiers must match exactly.
            MoveToOtherBrowserCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Alt, "Alt+M"));
            
            CopyToOtherBrowserCommand = new RoutedUICommand("Copy files to other browser", "Copies files to other browser",
                typeof(WindowCommands));
            CopyToOtherBrowserCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Alt, "Alt+C"));

            OpenSortMenuCommand = new RoutedUICommand("Open sort menu", "Opens sort menu",
                typeof(WindowCommands));

            OpenViewMenuCommand = new RoutedUICommand("Open view menu", "Opens view menu",
                typeof(WindowCommands));

            OpenNewItemMenuCommand = new RoutedUICommand("Open New Item menu", "Opens New Item menu",
                typeof(WindowCommands));

            // FlyoutCommand and WindowMenuCommand below take all three constructor arguments on
            // one line and get no gestures.
            FlyoutCommand = new RoutedUICommand("Flyout control", "Flyout control", typeof(WindowCommands));

            WindowMenuCommand = new RoutedUICommand("Main menu", "Opens main menu", typeof(WindowCommands));

            NewWindowCommand = new RoutedUICommand("Open new window", "Opens new window", typeof(WindowCommands));
            // Ctrl+Shift+Alt is shared by four shortcuts in this class: the clipboard tab, closing
            // other tabs, theme update and this new-window command, each on a different key.
            NewWindowCommand.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt, "Ctrl+Shift+Alt+N"));

            ToggleSecondBrowserCommand = new RoutedUICommand("Toggle second browser", "Toggles second browser", typeof(WindowCommands));
            ToggleSecondBrowserCommand.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Alt, "Alt+G"));

            UndoCommand = new RoutedUICommand("Undo", "Undo", typeof(WindowCommands));
            // This UndoCommand is separate from ApplicationCommands.Undo. A binding must reference
            // WindowCommands.UndoCommand for Ctrl+Z to reach a handler through it.
            UndoCommand.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control, "Ctrl+Z"));

            // OpenIn1Command and OpenIn2Command differ only in name and text and have no gestures.
            // Handlers tell them apart by which instance they receive.
            OpenIn1Command = new RoutedUICommand("Open in Pane 1", "Open in Pane 1", typeof(WindowCommands));
            OpenIn2Command = new RoutedUICommand("Open in Pane 2", "Open in Pane 2", typeof(WindowCommands));
        }

        /// <summary>
        /// Each property is assigned exactly once, in the static constructor. Because the setter is
        /// private, code outside this class cannot swap the instance, so a binding made at any time
        /// refers to the same object.
        /// </summary>
        public static RoutedUICommand EjectCommand { get; private set; }

        public static RoutedUICommand NewTabCommand { get; private set; }
        public static RoutedUICommand NewTabFromClipboardCommand { get; private set; }
        public static RoutedUICommand CloseTabCommand { get; private set; }
        public static RoutedUICommand CloseOtherTabsCommand { get; private set; }
        public static RoutedUICommand UndoCloseTabCommand { get; private set; }
        public static RoutedUICommand SelectNextTabCommand { get; private set; }
        public static RoutedUICommand SelectPreviousTabCommand { get; private set; }

        public static RoutedUICommand OpenEditPathPanelCommand { get; private set; }
        public static RoutedUICommand OpenMessagePanelCommand { get; private set; }

        public static RoutedUICommand TogglePathModeCommand { get; private set; }

        public static RoutedUICommand ToggleSidebarPaneCommand { get; private set; }

        public static  RoutedUICommand TogglePreviewPaneCommand { get; private set; }

        public static RoutedUICommand OpenParentDirCommand { get; private set; }
        public static RoutedUICommand RefreshCommand { get; private set; }
        public static RoutedUICommand MoveWindowToCenterCommand { get; private set; }

        /// <summary>
        /// These two commands have no gestures. Their instances still serve as keys for
        /// CommandBindings and as Command values on buttons or menu items.
        /// </summary>
        public static RoutedUICommand UnlockBitlockerCommand { get; private set; }
        public static RoutedUICommand LoginNetworkCommand { get; private set; }
        public static RoutedUICommand EscCommand { get; private set; }
        public static RoutedUICommand OpenPathPreviousCommand { get; private set; }
        public static RoutedUICommand OpenPathNextCommand { get; private set; }
        public static RoutedUICommand UpdateThemeCommand { get; private set; }
        public static RoutedUICommand OpenCMDCommand { get; private set; }
        public static RoutedUICommand OpenCMDElevatedCommand { get; private set; }
        public static RoutedUICommand ToggleHiddenCommand { get; private set; }
        public static RoutedUICommand PreviewCommand { get; private set; }
        public static RoutedUICommand SearchCommand { get; private set; }
        public static RoutedUICommand RestartAsAdminCommand { get; private set; }
        public static RoutedUICommand LocateFileCommand { get; private set; }
        public static RoutedUICommand FocusOtherBrowserCommand { get; private set; }

        /// <summary>
        /// The drives, networks and history context-menu commands are grouped here, and none of
        /// them has a shortcut.
        /// </summary>
        public static RoutedUICommand OpenDrivesContextMenuCommand { get; private set; }
        public static RoutedUICommand OpenNetworksContextMenuCommand { get; private set; }
        public static RoutedUICommand OpenHistoryContextMenuCommand { get; private set; }

        public static RoutedUICommand CopyToOtherBrowserCommand { get; private set; }
        public static RoutedUICommand MoveToOtherBrowserCommand { get; private set; }

        public static RoutedUICommand OpenSortMenuCommand { get; private set; }
        public static RoutedUICommand OpenViewMenuCommand { get; private set; }
        public static RoutedUICommand OpenNewItemMenuCommand { get; private set; }

        public static RoutedUICommand NewWindowCommand { get; private set; }
        public static RoutedUICommand ToggleSecondBrowserCommand { get; private set; }
        public static RoutedUICommand UndoCommand { get; private set; }
        /// <summary>
        /// OpenIn2Command is assigned last in the constructor. The assignment order there has no
        /// effect on the order of these property declarations.
        /// </summary>
        public static RoutedUICommand OpenIn1Command { get; private set; }
        public static RoutedUICommand OpenIn2Command { get; private set; }

        public static RoutedUICommand FlyoutCommand { get; private set; }
        public static RoutedUICommand WindowMenuCommand { get; private set; }
    }
}
