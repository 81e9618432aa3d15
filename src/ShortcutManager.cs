/*
 * Manages named keyboard shortcuts: a built-in default table, optionally overlaid with the user's
 * saved file, is stored in ShortcutsDict and then bound to WPF routed commands as input gestures.
 * Init rebuilds ShortcutsDict from the defaults, merges the file when UseCustomShortcuts is set,
 * and then calls UpdateAllRoutedUICommands. Until Init runs, ShortcutsDict is empty, so Matches
 * returns false and GetLocalizedShortcut echoes names back. LoadBaseAndUpdatedShortcuts builds the
 * same merged table as a separate dictionary. Matches, GetLocalizedShortcut and
 * GetLocalizedKeyString read the table to test key presses and build display text, and
 * TranslateKey turns letter strings into Key values.
 */
using Melratra.Windows;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Melratra
{
    internal static class ShortcutManager
    {
        #region Init/Save/Shutdown
        /// <summary>
        /// Returns a fresh default table merged with the saved file regardless of
        /// UseCustomShortcuts and leaves ShortcutsDict untouched, so a caller gets its own merged
        /// set.
        /// </summary>
        internal static async Task<Dictionary<string, Shortcut>> LoadBaseAndUpdatedShortcuts()
        {
            var tempDict = new Dictionary<string, Shortcut>();

            // On a failure the error is tracked and shown in a message box. Whatever tempDict
            // holds at that point is returned: the empty dictionary, the defaults, or the defaults
            // partly overlaid if the merge threw midway.
            try
            {
                tempDict = GetDefaultShortcutsAsDict();

                var loadedShortcuts = await LoadShortcuts();
                UpdateShortcuts(tempDict, loadedShortcuts);
            }
            catch (Exception e)
            {
                Telemetry.TrackException(e);
                System.Windows.MessageBox.Show(e.TrimException());
            }

            return tempDict;
        }

        /// <summary>
        /// Being async void, it cannot be awaited by callers. The command bindings at the end run
        /// only after the awaited file load completes, and exceptions are caught here because
        /// nothing above could observe them.
        /// </summary>
        public static async void Init()
        {
            try
            {
                // Clear empties the old dictionary object before the field is pointed at a fresh
                // default table, so code still holding the old reference sees it empty.
                ShortcutsDict.Clear();
                ShortcutsDict = GetDefaultShortcutsAsDict();

                // Without custom shortcuts the saved file is not read at all, and the defaults are
                // bound as they stand.
                if (Properties.Settings.Default.UseCustomShortcuts)
                {
                    var loadedShortcuts = await LoadShortcuts();
                    UpdateShortcuts(ShortcutsDict, loadedShortcuts);
                }

                // Runs in both modes, so the commands carry the gestures of the table just built.
                UpdateAllRoutedUICommands();
            }
            catch (Exception e)
            {
                Telemetry.TrackException(e);
                System.Windows.MessageBox.Show(e.TrimException());
            }
        }

        private static async Task<Dictionary<string, Shortcut>> LoadShortcuts()
        {
            var json = await SettingsManager.LoadShortcutsFileAsync(SettingsManager.ShortcutsFullPath);
            return json;
        }

        /// <summary>
        /// Writes ShortcutsDict as currently held, including any user edits, to the shortcuts file
        /// path.
        /// </summary>
        internal static void SaveShortcuts()
        {
            SettingsManager.SaveToFileAsync(SettingsManager.ShortcutsFullPath, ShortcutsDict, true);
        }

        /// <summary>
        /// Overlays loaded entries onto the defaults by name. Names absent from the defaults are
        /// dropped, and default names absent from the file keep their default entry. The loaded
        /// Shortcut object replaces the default one whole, so its Target and Description come from
        /// the file too. Example: a file entry NewFile with Ctrl+Alt+N replaces the default Ctrl+N
        /// entry, while its OriginalKeyGesture stays Ctrl+N.
        /// </summary>
        private static void UpdateShortcuts(Dictionary<string, Shortcut> origShortcuts, Dictionary<string, Shortcut> loadedShortcuts)
        {
            // A null result from the loader leaves the defaults unchanged.
            if (loadedShortcuts != null)
            {
                // Validate and update origShortcuts with loadedShortcuts
                foreach (var shortcut in loadedShortcuts)
                {
                    if (origShortcuts.ContainsKey(shortcut.Key))
                    {
                        // Copied before the replacement because the loaded object carries no
                        // default gesture of its own, and UpdateRoutedUICommand falls back to it
                        // when a combination is rejected.
                        shortcut.Value.OriginalKeyGesture = origShortcuts[shortcut.Key].OriginalKeyGesture;

                        origShortcuts[shortcut.Key] = shortcut.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Rebinds each named shortcut to its routed command; a name missing from ShortcutsDict
        /// leaves that command's gestures as they were. Some names differ from the command they
        /// drive, such as ToggleColumns for TogglePathModeCommand, EditPath for
        /// OpenEditPathPanelCommand and ToggleNotifications for OpenMessagePanelCommand. DebugInfo
        /// and QuickTag are not bound to any command here.
        /// </summary>
        internal static void UpdateAllRoutedUICommands()
        {
            if (ShortcutsDict.TryGetValue("NewFolder", out var shortcut))
                UpdateRoutedUICommand(FilesCommands.NewFolderCommand, shortcut);

            if (ShortcutsDict.TryGetValue("NewFile", out shortcut))
                UpdateRoutedUICommand(FilesCommands.NewFileCommand, shortcut);

            if (ShortcutsDict.TryGetValue("NewNote", out shortcut))
                UpdateRoutedUICommand(FilesCommands.NewNoteCommand, shortcut);

            if (ShortcutsDict.TryGetValue("CopyFiles", out shortcut))
                UpdateRoutedUICommand(FilesCommands.CopyFilesCommand, shortcut);

            if (ShortcutsDict.TryGetValue("CutFiles", out shortcut))
                UpdateRoutedUICommand(FilesCommands.CutFilesCommand, shortcut);

            if (ShortcutsDict.TryGetValue("PasteFiles", out shortcut))
                UpdateRoutedUICommand(FilesCommands.PasteFilesCommand, shortcut);

            if (ShortcutsDict.TryGetValue("Rename", out shortcut))
                UpdateRoutedUICommand(FilesCommands.RenameCommand, shortcut);

            if (ShortcutsDict.TryGetValue("Duplicate", out shortcut))
                UpdateRoutedUICommand(FilesCommands.DuplicateCommand, shortcut);

            if (ShortcutsDict.TryGetValue("FileProperties", out shortcut))
                UpdateRoutedUICommand(FilesCommands.FilePropertiesCommand, shortcut);

            if (ShortcutsDict.TryGetValue("OpenContextMenu", out shortcut))
                UpdateRoutedUICommand(FilesCommands.OpenContextMenuCommand, shortcut);

            if (ShortcutsDict.TryGetValue("CopyPath", out shortcut))
                UpdateRoutedUICommand(FilesCommands.CopyPathCommand, shortcut);

            if (ShortcutsDict.TryGetValue("CopyFolderPath", out shortcut))
                UpdateRoutedUICommand(FilesCommands.CopyFolderPathCommand, shortcut);

            if (ShortcutsDict.TryGetValue("Tag", out shortcut))
                UpdateRoutedUICommand(FilesCommands.TagCommand, shortcut);

            if (ShortcutsDict.TryGetValue("NewTab", out shortcut))
                UpdateRoutedUICommand(WindowCommands.NewTabCommand, shortcut);

            if (ShortcutsDict.TryGetValue("NewTabFromClipboard", out shortcut))
                UpdateRoutedUICommand(WindowCommands.NewTabFromClipboardCommand, shortcut);

            if (ShortcutsDict.TryGetValue("CloseTab", out shortcut))
                UpdateRoutedUICommand(WindowCommands.CloseTabCommand, shortcut);

            if (ShortcutsDict.TryGetValue("CloseOtherTabs", out shortcut))
                UpdateRoutedUICommand(WindowCommands.CloseOtherTabsCommand, shortcut);

            if (ShortcutsDict.TryGetValue("UndoCloseTab", out shortcut))
                UpdateRoutedUICommand(WindowCommands.UndoCloseTabCommand, shortcut);

            if (ShortcutsDict.TryGetValue("EditPath", out shortcut))
                UpdateRoutedUICommand(WindowCommands.OpenEditPathPanelCommand, shortcut);

            if (ShortcutsDict.TryGetValue("ToggleColumns", out shortcut))
                UpdateRoutedUICommand(WindowCommands.TogglePathModeCommand, shortcut);

            if (ShortcutsDict.TryGetValue("ToggleNotifications", out shortcut))
                UpdateRoutedUICommand(WindowCommands.OpenMessagePanelCommand, shortcut);

            if (ShortcutsDict.TryGetValue("ToggleSidebarPane", out shortcut))
                UpdateRoutedUICommand(WindowCommands.ToggleSidebarPaneCommand, shortcut);

            if (ShortcutsDict.TryGetValue("TogglePreviewPane", out shortcut))
                UpdateRoutedUICommand(WindowCommands.TogglePreviewPaneCommand, shortcut);

            if (ShortcutsDict.TryGetValue("OpenParentDir", out shortcut))
                UpdateRoutedUICommand(WindowCommands.OpenParentDirCommand, shortcut);

            if (ShortcutsDict.TryGetValue("Refresh", out shortcut))
                UpdateRoutedUICommand(WindowCommands.RefreshCommand, shortcut);

            if (ShortcutsDict.TryGetValue("MoveWindowToCenter", out shortcut))
                UpdateRoutedUICommand(WindowCommands.MoveWindowToCenterCommand, shortcut);

            if (ShortcutsDict.TryGetValue("OpenCMD", out shortcut))
                UpdateRoutedUICommand(WindowCommands.OpenCMDCommand, shortcut);

            if (ShortcutsDict.TryGetValue("OpenCMDElevated", out shortcut))
                UpdateRoutedUICommand(WindowCommands.OpenCMDElevatedCommand, shortcut);

            if (ShortcutsDict.TryGetValue("ToggleHidden", out shortcut))
                UpdateRoutedUICommand(WindowCommands.ToggleHiddenCommand, shortcut);

            if (ShortcutsDict.TryGetValue("Search", out shortcut))
                UpdateRoutedUICommand(WindowCommands.SearchCommand, shortcut);

            if (ShortcutsDict.TryGetValue("FocusOtherBrowser", out shortcut))
                UpdateRoutedUICommand(WindowCommands.FocusOtherBrowserCommand, shortcut);

            if (ShortcutsDict.TryGetValue("CopyToOtherBrowser", out shortcut))
                UpdateRoutedUICommand(WindowCommands.CopyToOtherBrowserCommand, shortcut);

            if (ShortcutsDict.TryGetValue("MoveToOtherBrowser", out shortcut))
                UpdateRoutedUICommand(WindowCommands.MoveToOtherBrowserCommand, shortcut);

            if (ShortcutsDict.TryGetValue("NewWindow", out shortcut))
                UpdateRoutedUICommand(WindowCommands.NewWindowCommand, shortcut);

            if (ShortcutsDict.TryGetValue("ToggleSecondBrowser", out shortcut))
                UpdateRoutedUICommand(WindowCommands.ToggleSecondBrowserCommand, shortcut);

            // Any exception from binding PreviewCommand is swallowed, so the extra gestures below
            // are still added.
            try
            {
                if (ShortcutsDict.TryGetValue("PreviewCommand", out shortcut))
                    UpdateRoutedUICommand(WindowCommands.PreviewCommand, shortcut);
            }
            catch (Exception) { }

            #region Original gestures
            // These extra gestures are added after the bindings above because
            // UpdateRoutedUICommand clears each command's gestures first; added earlier, they
            // would be wiped. This group applies in both modes.
            FilesCommands.FilePropertiesCommand.InputGestures.Add(new KeyGesture(Key.Return, ModifierKeys.Alt, "Alt+Enter"));
            WindowCommands.OpenParentDirCommand.InputGestures.Add(new KeyGesture(Key.Up, ModifierKeys.Alt, "Alt+Up"));
            FilesCommands.CopyFilesCommand.InputGestures.Add(new KeyGesture(Key.Insert, ModifierKeys.Control, "Ctrl+Insert"));
            FilesCommands.PasteFilesCommand.InputGestures.Add(new KeyGesture(Key.Insert, ModifierKeys.Shift, "Shift+Insert"));

            // With custom shortcuts these alternates are skipped, so a user's reassignment is not
            // joined by the default extras. Example: with defaults, Refresh answers to F5 from its
            // binding, Ctrl+R from here and the browser refresh key below.
            if (!Properties.Settings.Default.UseCustomShortcuts)
            {
                WindowCommands.OpenEditPathPanelCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Alt, "Alt+D"));
                WindowCommands.OpenEditPathPanelCommand.InputGestures.Add(new KeyGesture(Key.L, ModifierKeys.Control, "Ctrl+L"));
                WindowCommands.OpenEditPathPanelCommand.InputGestures.Add(new KeyGesture(Key.F4, ModifierKeys.None, "F4"));
                WindowCommands.RefreshCommand.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control, "Ctrl+R"));
                WindowCommands.PreviewCommand.InputGestures.Add(new KeyGesture(Key.F6, ModifierKeys.None, "F6"));
                WindowCommands.SearchCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control, "Ctrl+F"));
            }

            // Browser back, forward, refresh and search keys are plain keys with no modifiers and
            // are added in both modes.
            WindowCommands.OpenPathPreviousCommand.InputGestures.Add(new KeyGesture(Key.BrowserBack));
            WindowCommands.OpenPathNextCommand.InputGestures.Add(new KeyGesture(Key.BrowserForward));
            WindowCommands.RefreshCommand.InputGestures.Add(new KeyGesture(Key.BrowserRefresh));
            WindowCommands.SearchCommand.InputGestures.Add(new KeyGesture(Key.BrowserSearch));
            #endregion
        }

        /// <summary>
        /// Replaces all of the command's gestures with the shortcut's single key combination; a
        /// disabled shortcut leaves the command with no gestures at all.
        /// </summary>
        private static void UpdateRoutedUICommand(RoutedUICommand com, Shortcut shortcut)
        {
            com.InputGestures.Clear();
            if (shortcut.Enabled)
            {
                // KeyGesture rejects some combinations with NotSupportedException, such as a
                // letter or digit key with no modifier or with only Shift. The command then falls
                // back to the default gesture in OriginalKeyGesture, and the reset is logged.
                try
                {
                    com.InputGestures.Add(new KeyGesture(shortcut.Key, shortcut.Modifiers));
                }
                catch (NotSupportedException)
                {
                    com.InputGestures.Add(shortcut.OriginalKeyGesture);
                    MyEventAggregator.LogError2($"Shortcut for \"{com.Name}\" was reset to original state (KeyGesture was not valid)", "");
                }
            }
        }

        /// <summary>
        /// Builds new Shortcut objects on every call, so each caller gets its own table and can
        /// change it without affecting another. Descriptions come from the localized resources,
        /// except the fixed DebugInfo text.
        /// </summary>
        private static Dictionary<string, Shortcut> GetDefaultShortcutsAsDict()
        {
            var dict = new Dictionary<string, Shortcut>
            {
                { "NewFolder", new Shortcut { Key = Key.N, Modifiers = ModifierKeys.Control | ModifierKeys.Shift, Target = ShortcutTargets.File, Description = Properties.Resources.NewFolder_TT } },
                { "NewFile", new Shortcut { Key = Key.N, Modifiers = ModifierKeys.Control, Target = ShortcutTargets.File, Description = Properties.Resources.NewFile_TT } },
                { "NewNote", new Shortcut { Key = Key.N, Modifiers = ModifierKeys.Alt, Target = ShortcutTargets.File, Description = Properties.Resources.NewNote_TT } },
                { "NewWindow", new Shortcut { Key = Key.N, Modifiers = ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift, Target = ShortcutTargets.Panel, Description = Properties.Resources.NewWindow_TT } },
                { "CopyFiles", new Shortcut { Key = Key.C, Modifiers = ModifierKeys.Control, Target = ShortcutTargets.File, Description = Properties.Resources.ClipboardCopy_TT } },
                { "CutFiles", new Shortcut { Key = Key.X, Modifiers = ModifierKeys.Control, Target = ShortcutTargets.File, Description = Properties.Resources.ClipboardCut_TT } },
                { "PasteFiles", new Shortcut { Key = Key.V, Modifiers = ModifierKeys.Control, Target = ShortcutTargets.File, Description = Properties.Resources.ClipboardPaste_TT } },
                { "CopyToOtherBrowser", new Shortcut { Key = Key.C, Modifiers = ModifierKeys.Alt, Target = ShortcutTargets.Panel, Description = Properties.Resources.Menu_CopyToOtherBrowser } },
                { "MoveToOtherBrowser", new Shortcut { Key = Key.M, Modifiers = ModifierKeys.Alt, Target = ShortcutTargets.Panel, Description = Properties.Resources.Menu_MoveToOtherBrowser } },
                { "CopyPath", new Shortcut { Key = Key.C, Modifiers = ModifierKeys.Control | ModifierKeys.Shift, Target = ShortcutTargets.File, Description = Properties.Resources.CopyPath_TT } },
                { "CopyFolderPath", new Shortcut { Key = Key.C, Modifiers = ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.CopyFolderPath } },
                { "Rename", new Shortcut { Key = Key.F2, Modifiers = ModifierKeys.None, Target = ShortcutTargets.File, Description = Properties.Resources.Rename_TT } },
                { "Duplicate", new Shortcut { Key = Key.D, Modifiers = ModifierKeys.Control, Target = ShortcutTargets.File, Description = Properties.ResourcesShortcuts.Duplicate } },
                { "FileProperties", new Shortcut { Key = Key.I, Modifiers = ModifierKeys.Control, Target = ShortcutTargets.File, Description = Properties.ResourcesShortcuts.FileProperties } },
                { "DebugInfo", new Shortcut { Key = Key.I, Modifiers = ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift, Target = ShortcutTargets.File, Description = "Dialog for debugging purposes" } },
                { "OpenContextMenu", new Shortcut { Key = Key.F10, Modifiers = ModifierKeys.Shift, Target = ShortcutTargets.File, Description = Properties.ResourcesShortcuts.OpenContextMenu } },
                { "Tag", new Shortcut { Key = Key.T, Modifiers = ModifierKeys.Alt | ModifierKeys.Control, Target = ShortcutTargets.File, Description = Properties.ResourcesShortcuts.Tag } },
                { "QuickTag", new Shortcut { Key = Key.Multiply, Modifiers = ModifierKeys.None, Target = ShortcutTargets.File, Description = Properties.ResourcesShortcuts.QuickTag } },
                { "NewTab", new Shortcut { Key = Key.T, Modifiers = ModifierKeys.Control, Target = ShortcutTargets.Panel, Description = Properties.Resources.NewTab_TT } },
                { "NewTabFromClipboard", new Shortcut { Key = Key.T, Modifiers = ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.NewTabFromClipboard } },
                { "CloseTab", new Shortcut { Key = Key.W, Modifiers = ModifierKeys.Control, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.CloseTab } },
                { "CloseOtherTabs", new Shortcut { Key = Key.W, Modifiers = ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift, Target = ShortcutTargets.Panel, Description = Properties.Resources.Menu_CloseOtherTabs } },
                { "UndoCloseTab", new Shortcut { Key = Key.T, Modifiers = ModifierKeys.Control | ModifierKeys.Shift, Target = ShortcutTargets.Panel, Description = Properties.Resources.Menu_UndoCloseTab } },
                { "EditPath", new Shortcut { Key = Key.D, Modifiers = ModifierKeys.Alt, Target = ShortcutTargets.Panel, Description = Properties.Resources.EditPath_TT } },
                { "ToggleColumns", new Shortcut { Key = Key.Oem3, Modifiers = ModifierKeys.None, Target = ShortcutTargets.Panel, Description = Properties.Resources.ColumnsToggle_TT } },
                { "ToggleNotifications", new Shortcut { Key = Key.Oem3, Modifiers = ModifierKeys.Shift, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.ToggleNotifications } },
                { "ToggleSidebarPane", new Shortcut { Key = Key.S, Modifiers = ModifierKeys.Alt, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.ToggleSidebarPane } },
                { "TogglePreviewPane", new Shortcut { Key = Key.P, Modifiers = ModifierKeys.Alt, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.TogglePreviewPane } },
                { "OpenParentDir", new Shortcut { Key = Key.Back, Modifiers = ModifierKeys.None, Target = ShortcutTargets.Panel, Description = Properties.Resources.NavigateUp_TT } },
                { "Refresh", new Shortcut { Key = Key.F5, Modifiers = ModifierKeys.None, Target = ShortcutTargets.Panel, Description = Properties.Resources.RefreshContent_TT } },
                { "MoveWindowToCenter", new Shortcut { Key = Key.F1, Modifiers = ModifierKeys.Shift, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.MoveWindowToCenter } },
                { "OpenCMD", new Shortcut { Key = Key.F10, Modifiers = ModifierKeys.None, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.OpenCMD } },
                { "OpenCMDElevated", new Shortcut { Key = Key.F10, Modifiers = ModifierKeys.Control, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.OpenCMDElevated } },
                { "ToggleHidden", new Shortcut { Key = Key.H, Modifiers = ModifierKeys.Control, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.ToggleHidden } },
                { "Search", new Shortcut { Key = Key.F3, Modifiers = ModifierKeys.None, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.Search } },
                { "FocusOtherBrowser", new Shortcut { Key = Key.F, Modifiers = ModifierKeys.Alt, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.FocusOtherBrowser } },
                { "ToggleSecondBrowser", new Shortcut { Key = Key.G, Modifiers = ModifierKeys.Alt, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.ToggleSecondBrowser } },
                { "PreviewCommand", new Shortcut { Key = Key.F6, Modifiers = ModifierKeys.None, Target = ShortcutTargets.Panel, Description = Properties.ResourcesShortcuts.PreviewCommand } }
            };

            // Records each default combination as a KeyGesture, which is later copied onto loaded
            // entries and used when a custom combination is rejected.
            foreach (var keyValue in dict)
                keyValue.Value.OriginalKeyGesture = new KeyGesture(keyValue.Value.Key, keyValue.Value.Modifiers);

            return dict;
        }
        #endregion

        #region Public
        /// <summary>
        /// Init replaces this field with a new dictionary rather than filling the existing one, so
        /// a reference taken earlier keeps pointing at the old, cleared object.
        /// </summary>
        public static Dictionary<string, Shortcut> ShortcutsDict = new Dictionary<string, Shortcut>();

        /// <summary>
        /// True only when the pressed key and the currently held modifiers both equal the named
        /// shortcut exactly and it is enabled. Example: with Ctrl+Shift held, pressing N matches
        /// NewFolder but not NewFile, whose modifiers are Ctrl alone.
        /// </summary>
        internal static bool Matches(Key key, string s)
        {
            try
            {
                // The indexer throws for an unknown name, and the catch below turns that into
                // false.
                return key == ShortcutsDict[s].Key && Keyboard.Modifiers == ShortcutsDict[s].Modifiers && ShortcutsDict[s].Enabled;
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Returns display text for a named shortcut: the localized gesture text when enabled, or
        /// the fixed text Shortcut disabled when not. An unknown non-empty name is returned
        /// unchanged. A null name makes TryGetValue throw, so it ends with an empty string, as does
        /// an empty name.
        /// </summary>
        internal static string GetLocalizedShortcut(string res)
        {
            try
            {
                if (ShortcutsDict.TryGetValue(res, out var shortcut))
                {
                    if (!shortcut.Enabled)
                        return "Shortcut disabled";

                    // The gesture is built from the current Key and Modifiers, so the text follows
                    // the live table, and a rejected combination throws into the catch and gives
                    // an empty string.
                    var gesture = new KeyGesture(shortcut.Key, shortcut.Modifiers);
                    return GetLocalizedKeyString(gesture);
                }
                else
                    if (!string.IsNullOrEmpty(res)) return res;
            }
            catch (Exception) { }

            return string.Empty;
        }

        /// <summary>
        /// Builds the gesture text for the current culture, then swaps its key part for the
        /// character the key produces according to KeyEventUtility.GetCharFromKey, upper-cased.
        /// Example: if that returns 'ö' for a Ctrl gesture, the text becomes Ctrl+Ö; with no plus
        /// sign in the text, the result is the character alone.
        /// </summary>
        internal static string GetLocalizedKeyString(KeyGesture sh)
        {
            try
            {
                var key = KeyEventUtility.GetCharFromKey(sh.Key);
                var orig = sh.GetDisplayStringForCulture(Thread.CurrentThread.CurrentCulture);

                // Space, backspace and tab do not read as visible characters, so for them the
                // culture's own text is kept.
                if (key != ' ' && key != '\b' && key != '\t')
                {
                    // Splitting at the last plus sign keeps a modifier list such as Ctrl+Shift
                    // intact and replaces only the key name after it.
                    var last = orig.LastIndexOf('+');
                    if (last > -1)
                        return orig.Substring(0, last) + "+" + key.ToString().ToUpperInvariant();
                    else
                        return key.ToString().ToUpperInvariant();
                }
                else
                    return orig;
            }
            catch { }

            // Reached only when a step above threw, and returns the plain culture text instead.
            return sh.GetDisplayStringForCulture(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Maps a single upper-case letter from A to Z onto the matching Key. Anything else gives
        /// Key.None, including lower-case letters, digits, longer strings and null. Example: "q"
        /// returns Key.None, while "Q" returns Key.Q.
        /// </summary>
        internal static Key TranslateKey(string key)
        {
            if (key != null)
            {
                switch (key)
                {
                    case "A":
                        return Key.A;

                    case "B":
                        return Key.B;

                    case "C":
                        return Key.C;

                    case "D":
                        return Key.D;

                    case "E":
                        return Key.E;

                    case "F":
                        return Key.F;

                    case "G":
                        return Key.G;

                    case "H":
                        return Key.H;

                    case "I":
                        return Key.I;

                    case "J":
                        return Key.J;

                    case "K":
                        return Key.K;

                    case "L":
                        return Key.L;

                    case "M":
                        return Key.M;

                    case "N":
                        return Key.N;

                    case "O":
                        return Key.O;

                    case "P":
                        return Key.P;

                    case "Q":
                        return Key.Q;

                    case "R":
                        return Key.R;

                    case "S":
                        return Key.S;

                    case "T":
                        return Key.T;

                    case "U":
                        return Key.U;

                    case "V":
                        return Key.V;

                    case "W":
                        return Key.W;

                    case "X":
                        return Key.X;

                    case "Y":
                        return Key.Y;

                    case "Z":
                        return Key.Z;
                }
            }

            return Key.None;
        }
        #endregion
    }
}
