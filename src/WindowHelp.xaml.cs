/*
 * Shows the help window: a static list of shortcuts, a text fetched from the shell for the
 * Pictures folder, and buttons that open web pages or a file-age help dialog. The shell text is
 * read on a background task and posted back to the UI thread, where it can also be copied to the
 * clipboard. Failures in the shell read, the clipboard copy and the link buttons are swallowed so
 * the window keeps working.
 */
using Alphaleonis.Win32.Filesystem;
using Microsoft.WindowsAPICodePack.Taskbar;
using Serilog;
using Serilog.Sinks.File;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Melratra
{
	/// <summary>
	/// Interaction logic for WindowHelp.xaml
	/// </summary>
	public partial class WindowHelp : Window
	{
		/// <summary>
		/// The shell query runs on the scheduler from FactorySTA before InitializeComponent. Its
		/// result is queued with BeginInvoke, so it runs only after the UI thread gets back to its
		/// message loop, by which time FolderSizeFromShell exists. Any failure leaves the text as
		/// defined in XAML.
		/// </summary>
		public WindowHelp()
		{
			var valT1 = Task.Factory.StartNew(() =>
			{
				try
				{
					using (var shellBrowser = new Jam.Shell.ShellBrowser(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)))
					{
						string folderSize = shellBrowser.GetInfoTip();

						Dispatcher this2 = this.Dispatcher;
						if (this2 != null)
						{
							this2.BeginInvoke(new Action(
							() =>
							{
								this.FolderSizeFromShell.Text = folderSize;
							}
							), Array.Empty<object>());
						}
					}
				}
				catch
				{
				}
			}, CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaFolderSize);

			InitializeComponent();
			// PreviewKeyDown tunnels from the window down, so Escape closes the window even when a
			// child control has focus.
			PreviewKeyDown += new KeyEventHandler(HandleEsc);
		}

		private void HandleEsc(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
		}

		/// <summary>
		/// Rows with a single space in both columns act as blank spacers, and uppercase labels with
		/// a blank shortcut act as section headings. Order in the list is the display order.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			List<ShortcutPairs> sc = new List<ShortcutPairs>();

			sc.Add(new ShortcutPairs("LMB / RMB / MMB", "Left/Right/Middle Mouse Button"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("Show program (global shortcut)", "WIN + ALT + O"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("GENERAL", " "));
			sc.Add(new ShortcutPairs(" ", " "));
			sc.Add(new ShortcutPairs("Close any Popup / Message / Clear Filter", "ESC"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("SELECTION", " "));
			sc.Add(new ShortcutPairs(" ", " "));
			sc.Add(new ShortcutPairs("Window/rectangle selection", "MMB + drag"));
			sc.Add(new ShortcutPairs("Multiple file select", "CTRL + LMB"));
			sc.Add(new ShortcutPairs("Select files with keyboard (see issues below)", "CTRL + Space Bar"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("NAVIGATION", " "));
			sc.Add(new ShortcutPairs(" ", " "));
			sc.Add(new ShortcutPairs("Open parent folder", "Backspace"));
			sc.Add(new ShortcutPairs("Open previous path", "Alt + LeftArrow (or 4th Mouse Button)"));
			sc.Add(new ShortcutPairs("Open next path", "Alt + RightArrow (or 5th Mouse Button)"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("FAVORITES", " "));
			sc.Add(new ShortcutPairs(" ", " "));
			sc.Add(new ShortcutPairs("Open Favorite / Path / Drive in the second (right) panel", "CTRL + LMB"));
			sc.Add(new ShortcutPairs("Open in new tab", "MMB"));
			sc.Add(new ShortcutPairs("Add path from second panel to Favorites", "CTRL and Click on +"));
			sc.Add(new ShortcutPairs("Delete Favorite Path", "Hover item, click on X that appears"));
			sc.Add(new ShortcutPairs("Edit Favorite Path Alias", "Hover item, click on Pen that appears; Does not rename folder"));
			sc.Add(new ShortcutPairs("Re-arrange", "Drag Favorites to reorder, even between Fav groups"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("UI ", " "));
			sc.Add(new ShortcutPairs(" ", " "));
			sc.Add(new ShortcutPairs("Context Menu", "RMB"));
			sc.Add(new ShortcutPairs("Windows Context Menu", "SHIFT + RMB"));
			sc.Add(new ShortcutPairs(" ", " "));
			sc.Add(new ShortcutPairs("Switch between Column and Path Mode", "` (key under Esc in EN keyboard)"));
			sc.Add(new ShortcutPairs("Edit path", "\\ or Alt + D"));
			sc.Add(new ShortcutPairs("Open Message Panel", "~ (SHIFT + `)"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("Filter Files by letter", "Just press any letter A-Z"));
			sc.Add(new ShortcutPairs("Filter File Types by letter", "Press . and type a letter A-Z"));
			sc.Add(new ShortcutPairs("Clear Filter", "ESC"));
			sc.Add(new ShortcutPairs("NEW...", " "));
			sc.Add(new ShortcutPairs(" ", " "));
			sc.Add(new ShortcutPairs("New Folder", "CTRL + SHIFT + N"));
			sc.Add(new ShortcutPairs("New File", "CTRL + N"));
			sc.Add(new ShortcutPairs("New Note", "ALT + N"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("COPY/MOVE", " "));
			sc.Add(new ShortcutPairs(" ", " "));
			sc.Add(new ShortcutPairs("Hold CTRL and Drag to Copy instead of Move", ""));
			sc.Add(new ShortcutPairs("Copy to Clipboard", "CTRL + C"));
			sc.Add(new ShortcutPairs("Cut to Clipboard", "CTRL + X"));
			sc.Add(new ShortcutPairs("Clipboard Paste (Taskmaster)", "CTRL + V"));
			sc.Add(new ShortcutPairs("Clipboard Paste (Windows)", "CTRL + SHIFT + V"));
			sc.Add(new ShortcutPairs("Copy to other Panel", "ALT + C"));
			sc.Add(new ShortcutPairs("Move to other Panel", "ALT + M"));
			sc.Add(new ShortcutPairs("Copy Path to Clipboard", "CTRL + Shift + C"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("OPERATIONS", " "));
			sc.Add(new ShortcutPairs(" ", " "));
			sc.Add(new ShortcutPairs("Open File", "Enter"));
			sc.Add(new ShortcutPairs("Preview File", "Space bar"));
			sc.Add(new ShortcutPairs("Rename File", "F2"));
			sc.Add(new ShortcutPairs("Duplicate File", "CTRL + D"));
			sc.Add(new ShortcutPairs("Delete File", "Del"));
			sc.Add(new ShortcutPairs("Delete File permanent", "SHIFT + Del"));
			sc.Add(new ShortcutPairs("File Info", "CTRL + I"));
			sc.Add(new ShortcutPairs("Force Refresh", "F5"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("TABS", " "));
			sc.Add(new ShortcutPairs(" ", " "));
			sc.Add(new ShortcutPairs("MMB on Path in Favorites or Drive to open in new tab", " "));
			sc.Add(new ShortcutPairs("New Tab", "CTRL + T"));
			sc.Add(new ShortcutPairs("New Tab from Clipboard Path", "CTRL + SHIFT + T"));
			sc.Add(new ShortcutPairs("Close Tab", "CTRL + W"));
			sc.Add(new ShortcutPairs("Next Tab", "CTRL + Tab"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("Search", "CTRL + F or F3"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("PANELS", " "));
			sc.Add(new ShortcutPairs(" ", " "));
			sc.Add(new ShortcutPairs("Mode: One Panel", "CTRL + 1"));
			sc.Add(new ShortcutPairs("Mode: Two Panels", "CTRL + 2"));
			sc.Add(new ShortcutPairs("Mode: Columns", "CTRL + 3"));
			sc.Add(new ShortcutPairs(" ", " "));
			sc.Add(new ShortcutPairs("Focus Next Panel", "Tab"));
			sc.Add(new ShortcutPairs("Focus Previous Panel", "SHIFT + Tab"));
			sc.Add(new ShortcutPairs("Focus Files Panel 1", "ALT + F"));
			sc.Add(new ShortcutPairs("Focus Files Panel 2", "ALT + G"));
			sc.Add(new ShortcutPairs("Swap Panels", "CTRL + U"));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("TROUBLESHOOTING", " "));
			sc.Add(new ShortcutPairs("If CTRL+Spacebar does not work for selection, please check if this combo changes Input Languages on taskbar. If you have Chinese keyboard installed (or maybe even some other) Windows will intercept this key. ", " "));
			sc.Add(new ShortcutPairs(" ", " "));

			sc.Add(new ShortcutPairs("Tell me if you are missing something at support@fileapp.example", " "));
			// Assigned once after the list is complete; a List does not raise change
			// notifications, so items added later would not appear.
			ShortcutsListView.ItemsSource = sc;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
		}

		/// <summary>
		/// Copies whatever the shell text currently shows; exceptions, such as the clipboard being
		/// held by another process, are ignored.
		/// </summary>
		private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Windows.Clipboard.SetText(this.FolderSizeFromShell.Text);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Selecting a tab whose content is a ScrollViewer scrolls it back to the top, so each tab
		/// opens at its start.
		/// </summary>
		private void OnTabSelected(object sender, RoutedEventArgs e)
		{
			TabItem tabItem = sender as TabItem;
			if (tabItem != null)
			{
				object content = tabItem.Content;

				if (content is ScrollViewer)
				{
					(content as ScrollViewer).ScrollToHome();
				}
			}
		}

		/// <summary>
		/// The page name comes from the clicked button's Tag plus a .xaml extension; a missing Tag
		/// or a failed launch is ignored.
		/// </summary>
		private void DownloadThemeBTN_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start("https://fileapp.example/themes/" + (sender as Button).Tag.ToString() + ".xaml");
			}
			catch
			{
			}
		}
		/// <summary>
		/// Owner keeps the dialog above this window, and ShowDialog blocks until it is closed.
		/// </summary>
		private void HelpOnFileAge_Click(object sender, RoutedEventArgs e)
		{
			var wnd = new WindowHelpFileAge();
			wnd.Owner = this;
			wnd.ShowDialog();
		}

		/// <summary>
		/// Opens the forum page, and a launch failure is ignored.
		/// </summary>
		private void ForumBtn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start("https://groups.google.com/forum/#!forum/melratra");
			}
			catch
			{
			}
		}

		/// <summary>
		/// Opens the extension's releases page, and a launch failure is ignored.
		/// </summary>
		private void BTNOpenSvgLink_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start("https://svg-extension.example/releases");
			}
			catch
			{
			}
		}

		/// <summary>
		/// Opens the PDF reader's download page, and a launch failure is ignored.
		/// </summary>
		private void BTNOpenFoxitLink_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start("https://www.foxitsoftware.com/pdf-reader/");
			}
			catch
			{
			}
		}
	}
}
