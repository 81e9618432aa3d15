/*
 * Declares the routed commands that menus, toolbars and key bindings can share. Each one is a
 * single static instance created when the class is first used. A RoutedCommand built this way has
 * no name or gestures of its own. What it does comes only from the CommandBindings that refer to
 * this instance.
 */
using System.Windows.Input;

namespace Melratra {
	public static class Commands {
		#region Commands

		/// <summary>
		/// Commands that act between the two panels. Handlers tell them apart by reference, since
		/// the parameterless constructor gives them no Name to compare.
		/// </summary>
		public static readonly RoutedCommand CommandInterpanelCopyRight = new RoutedCommand(); 
		public static readonly RoutedCommand CommandInterpanelMoveRight = new RoutedCommand(); 
		public static readonly RoutedCommand CommandInterpanelCopyLeft = new RoutedCommand(); 
		public static readonly RoutedCommand CommandInterpanelMoveLeft = new RoutedCommand(); 
		public static readonly RoutedCommand CommandInterpanelSwap = new RoutedCommand(); 
		/// <summary>
		/// Toolbar commands. Any gesture or enabled state for them comes from CanExecute and
		/// Executed handlers bound elsewhere, not from this declaration.
		/// </summary>
		public static readonly RoutedCommand CommandToolbarClipboard = new RoutedCommand(); 
		public static readonly RoutedCommand CommandToolbarNewFile = new RoutedCommand(); 
		public static readonly RoutedCommand CommandToolbarNewFolder = new RoutedCommand(); 
		public static readonly RoutedCommand CommandToolbarNewNote = new RoutedCommand(); 
		public static readonly RoutedCommand CommandToolbarCut = new RoutedCommand(); 
		public static readonly RoutedCommand CommandToolbarCopy = new RoutedCommand(); 
		public static readonly RoutedCommand CommandToolbarPaste = new RoutedCommand(); 
		public static readonly RoutedCommand CommandToolbarRename = new RoutedCommand(); 
		public static readonly RoutedCommand CommandToolbarDelete = new RoutedCommand(); 
		public static readonly RoutedCommand CommandToolbarCMD = new RoutedCommand(); 
		public static readonly RoutedCommand CommandToolbarPreview = new RoutedCommand(); 
		/// <summary>
		/// Navigation commands for the history and the parent folder.
		/// </summary>
		public static readonly RoutedCommand CommandNavigateBack = new RoutedCommand(); 
		public static readonly RoutedCommand CommandNavigateForward = new RoutedCommand(); 
		public static readonly RoutedCommand CommandNavigateUp = new RoutedCommand(); 
		public static readonly RoutedCommand CommandOpenArchive = new RoutedCommand();
		public static readonly RoutedCommand CommandOpenOC = new RoutedCommand();
		/// <summary>
		/// This command is named in a different pattern from the rest, so references to it from
		/// XAML must use this exact spelling.
		/// </summary>
		public static readonly RoutedCommand OpenContextMenuCommand = new RoutedCommand();
		
		#endregion
	}
}
