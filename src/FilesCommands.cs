/*
 * Defines the routed UI commands of the file view and their keyboard shortcuts in one static
 * class. A RoutedUICommand carries no action itself: executing it raises routed events that a
 * CommandBinding along the element path must handle. Its display text is the first constructor
 * argument. The static constructor runs once before any property is first read and is the only
 * place where these get-only properties can be set.
 */
using System.Windows.Input;

namespace Melratra
{
    static class FilesCommands
    {
        public static RoutedUICommand RenameCommand { get; }
        public static RoutedUICommand NewFolderCommand { get; }
        public static RoutedUICommand NewFileCommand { get; }
        public static RoutedUICommand NewNoteCommand { get; }
        public static RoutedUICommand CopyFilesCommand { get; }
        public static RoutedUICommand CutFilesCommand { get; }
        public static RoutedUICommand PasteFilesCommand { get; }
        public static RoutedUICommand PasteAsShortcutsCommand { get; }
        public static RoutedUICommand FileViewChangeCommand { get; }
        public static RoutedUICommand FilePropertiesCommand { get; }
        public static RoutedUICommand OpenContextMenuCommand { get; }
        public static RoutedUICommand CopyPathCommand { get; }
        public static RoutedUICommand CopyFolderPathCommand { get; }
        public static RoutedUICommand DuplicateCommand { get; }
        public static RoutedUICommand TagCommand { get; }
        public static RoutedUICommand RunScriptCommand { get; }


        static FilesCommands()
        {

            // The third KeyGesture argument is only the display string; the key and the modifiers
            // decide what triggers the command.
            RenameCommand = new RoutedUICommand("Rename selected file", "Rename File", typeof(FilesCommands));
            RenameCommand.InputGestures.Add(new KeyGesture(Key.F2, ModifierKeys.None, "F2"));

            NewFolderCommand = new RoutedUICommand("Creates a new folder within current folder", "New Folder", typeof(FilesCommands));
            // Ctrl+Shift+N, Ctrl+N and Alt+N share the N key and differ only in modifiers, so each
            // combination maps to exactly one command here.
            NewFolderCommand.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+N"));

            NewFileCommand = new RoutedUICommand("Creates a new file within current folder", "New File", typeof(FilesCommands));
            NewFileCommand.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control, "Ctrl+N"));

            NewNoteCommand = new RoutedUICommand("Creates a new note within current folder", "New note", typeof(FilesCommands));
            NewNoteCommand.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Alt, "Alt+N"));

            CopyFilesCommand = new RoutedUICommand("Copy", "Copy", typeof(FilesCommands));
            // Copy and paste each register two gestures, and either gesture fires the same
            // command.
            CopyFilesCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control, "Ctrl+C"));
            CopyFilesCommand.InputGestures.Add(new KeyGesture(Key.Insert, ModifierKeys.Control, "Ctrl+Insert"));

            CutFilesCommand = new RoutedUICommand("Cut", "Cut", typeof(FilesCommands));
            CutFilesCommand.InputGestures.Add(new KeyGesture(Key.X, ModifierKeys.Control, "Ctrl+X"));

            PasteFilesCommand = new RoutedUICommand("Paste", "Paste", typeof(FilesCommands));
            PasteFilesCommand.InputGestures.Add(new KeyGesture(Key.V, ModifierKeys.Control, "Ctrl+V"));
            PasteFilesCommand.InputGestures.Add(new KeyGesture(Key.Insert, ModifierKeys.Shift, "Shift+Insert"));

            PasteAsShortcutsCommand = new RoutedUICommand("Paste as shortcuts", "Paste as shortcuts", typeof(FilesCommands));
            PasteAsShortcutsCommand.InputGestures.Add(new KeyGesture(Key.V, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+V"));

            // FileViewChange, FileProperties and RunScript get no gesture here, so only explicit
            // invocation or bindings elsewhere reach them.
            FileViewChangeCommand = new RoutedUICommand("File View Change", "File View Change", typeof(FilesCommands));

            FilePropertiesCommand = new RoutedUICommand("Open File Properties", "Open File Properties", typeof(FilesCommands));

            OpenContextMenuCommand = new RoutedUICommand("Opens Context Menu", "Open Context Menu", typeof(FilesCommands));
            // Shift+F10 is the standard Windows keyboard shortcut for opening a context menu.
            OpenContextMenuCommand.InputGestures.Add(new KeyGesture(Key.F10, ModifierKeys.Shift, "Shift+F10"));

            CopyPathCommand = new RoutedUICommand("Copies Path to clipboard", "Copy Path to clipboard", typeof(FilesCommands));
            // Copy path uses Ctrl+Shift+C; adding Alt selects the folder-path command below.
            CopyPathCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+C"));

            CopyFolderPathCommand = new RoutedUICommand("Copies Folder Path to clipboard", "Copy Folder Path to clipboard", typeof(FilesCommands));
            CopyFolderPathCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+Alt+C"));

            DuplicateCommand = new RoutedUICommand("Duplicates file", "Duplicate file", typeof(FilesCommands));
            DuplicateCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control, "Ctrl+D"));

            TagCommand = new RoutedUICommand("Tags file", "Tag file", typeof(FilesCommands));
            // Ctrl+Alt+T tags the file; it is the only gesture here that uses the T key.
            TagCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Alt | ModifierKeys.Control, "Ctrl+Alt+T"));

            RunScriptCommand = new RoutedUICommand("Runs script", "Run script", typeof(FilesCommands));

        }

    }
}
