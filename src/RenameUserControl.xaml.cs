/*
 * Hosts an editable combo box inside a popup that renames, or duplicates under a new name, one
 * file or folder. The constructor fills the suggestion list, Loaded focuses the box, and focus or
 * dropdown opening selects the base name. Key and text handlers block invalid characters and turn
 * Enter, Tab and Shift+Tab into a confirm. A confirm validates the name, optionally offers to
 * restore the extension, then renames or copies and closes the popup through SuccessClosePopup.
 * Cancel raises the response with false, and losing focus can confirm depending on saved settings,
 * coordinated through _isExplicitClose and allowLostFocusTrigger.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;


namespace Melratra
{
	/// <summary>
	/// Interaction logic for RenameUserControl.xaml
	/// </summary>
	public partial class RenameUserControl : UserControl
	{
		/// <summary>
		/// Subscribers get true for a completed rename or duplicate and false for a cancel, plus
		/// the follow-up action and, for a real rename or copy, the new full path.
		/// </summary>
		internal delegate void PopupResponse(bool result, PopupAction popupAction);
		internal event PopupResponse response;

		FileFolderDataBase fileToRename;
		bool _isFolder;
		/// <summary>
		/// Set when confirm or cancel closes the popup, so the focus loss that follows is not
		/// treated as a click outside.
		/// </summary>
		bool _isExplicitClose;

		Popup popupParent;
		bool isDuplicating;

		//list for editable ComboBox
		public ObservableCollection<string> autoList { get; set; }

		/// <summary>
		/// Extension compared against Path.GetExtension of the new path; when null or empty, both
		/// the base-name selection and the extension warning are skipped.
		/// </summary>
		string extOriginal;

		/// <summary>
		/// Enter on KeyUp only confirms if the KeyDown seen by this control was also Enter, so an
		/// Enter pressed before the popup had focus does not confirm at once.
		/// </summary>
		bool _lastKeyWasEnter;

		/// <summary>
		/// Cleared while a confirm runs, so dialogs or focus changes during the rename do not start
		/// a second confirm from OnLostKeyboardFocus.
		/// </summary>
		bool allowLostFocusTrigger = true;

		public RenameUserControl()
		{
			InitializeComponent();
		}
		public RenameUserControl(Popup _popupParent, FileFolderDataBase f, bool _isDuplicating)
		{
			this.isDuplicating = _isDuplicating;
			this.popupParent = _popupParent;
			this.fileToRename = f;

			Loaded += RenameUserControl_Loaded;
			Unloaded += RenameUserControl_Unloaded;

			// FileNameCombo exists only after InitializeComponent, so every handler below must be
			// attached after this call.
			InitializeComponent();

			//inits the combobox suggests list
			autoList = new ObservableCollection<string>();
			// Lets bindings on this control resolve its own properties, such as autoList.
			this.DataContext = this;

			FileNameCombo.PreviewKeyDown += FileNameTxt_PreviewKeyDown;
			FileNameCombo.PreviewTextInput += Txt_PreviewTextInput;

			FileNameCombo.KeyUp += TextBox_KeyUp;

			string origName = fileToRename.FileName;
			extOriginal = fileToRename.Extension;

			FileNameCombo.Text = Path.GetFileName(fileToRename.FullPath);

			if (fileToRename.IsFolder)
			{
				extOriginal = null;

			}

			_isFolder = fileToRename.IsFolder;



			// A failure while building suggestions is only sent to telemetry; the popup still
			// opens with an empty list.
			try
			{
				//populatesthes suggestions list
				foreach (var s in GetRenameSuggestions())
				{
					autoList.Add(s);
				}

			}
			catch (Exception ex)
			{
				Telemetry.TrackException(ex);
			}



			FileNameCombo.DropDownOpened += FileNameCombo_DropDownOpened;

			// Opening the dropdown here also raises DropDownOpened, which selects the base name.
			FileNameCombo.IsDropDownOpen = Properties.Settings.Default.ShowRenameSuggestions;

		}

		

		private void FileNameCombo_DropDownOpened(object sender, EventArgs e)
		{
			SelectFileNameOnly();
		}

		private void RenameUserControl_Loaded(object sender, RoutedEventArgs e)
		{
			FileNameCombo.GotFocus += MyComboBoxGotFocus;



			FileNameCombo.Focus();

		}

		private void MyComboBoxGotFocus(object sender, RoutedEventArgs e)
		{
			SelectFileNameOnly();
		}

		/// <summary>
		/// Uses the template's PART_EditableTextBox and returns if the template is not applied yet.
		/// For "report.txt" with ".txt" the selection length is 10 - 4 = 6, covering "report". If
		/// that length would be negative, the catch selects the whole text instead.
		/// </summary>
		private void SelectFileNameOnly()
		{
			//select file name without the extension on Combo
			var tb = FileNameCombo.Template.FindName("PART_EditableTextBox", FileNameCombo) as TextBox;

			if (tb is null)
				return;

			try
			{
				tb.Text = Path.GetFileName(FileNameCombo.Text);

				if (!string.IsNullOrEmpty(extOriginal) && tb.Text.Length > 0)
				{
					tb.SelectionLength = tb.Text.Length - extOriginal.Length;

				}

				tb.Focus();

			}
			catch
			{
				tb.SelectAll();
				tb.Focus();
			}

		}

		/// <summary>
		/// Removes every handler added in the constructor and in Loaded, including Loaded itself,
		/// so loading the same instance again would not refocus the box.
		/// </summary>
		private void RenameUserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			popupParent = null;

			FileNameCombo.PreviewKeyDown -= FileNameTxt_PreviewKeyDown;
			FileNameCombo.PreviewTextInput -= Txt_PreviewTextInput;

			FileNameCombo.KeyUp -= TextBox_KeyUp;
			FileNameCombo.GotFocus -= MyComboBoxGotFocus;

			FileNameCombo.DropDownOpened -= FileNameCombo_DropDownOpened;

			Loaded -= RenameUserControl_Loaded;
			Unloaded -= RenameUserControl_Unloaded;


		}

		/// <summary>
		/// renamePrevNext is 0 for a plain confirm, 1 for Tab (next item) and -1 for Shift+Tab
		/// (previous item). Blank or invalid input returns early and leaves the popup open.
		/// </summary>
		void PopupRenameEnterPressed(int renamePrevNext = 0)
		{
			if (string.IsNullOrWhiteSpace(FileNameCombo.Text))
				return;

			if (cHelperFiles.ContainsInvalidFilenameCharacters(FileNameCombo.Text))
			{

				MyEventAggregator.LogError2(Properties.Resources.MSG_E_InvalidCharactersInName, FileNameCombo.Text);
				return;
			}

			var newName = cHelperFiles.TrimInvalidNameEnding(FileNameCombo.Text);
			newName = cHelperFiles.TrimLeadingSpaceIfEnabled(newName);

			//prevents focus lost from triggering confirmation
			allowLostFocusTrigger = false;

			try
			{

				// If the source no longer exists, an error is logged and the popup stays open.
				if (fileToRename.FSI.Exists)
				{

					var oldfile = fileToRename.FullPath;
					var parentFolder = fileToRename.ParentPath;

					var newfile = Path.Combine(parentFolder, newName);

					// Example: "photo.JPG" renamed to "holiday" has extension "", which differs
					// from ".JPG", so the dialog offers "holiday.JPG". The comparison ignores
					// case, so "photo.jpg" raises no prompt.
					if (Properties.Settings.Default.ShowWarningOnExtensionChange && !string.IsNullOrEmpty(extOriginal))
					{

						if (!Path.GetExtension(newfile).Equals(extOriginal, StringComparison.InvariantCultureIgnoreCase))
						{
							// MessageBox replacement
							SimpleMessageBox mb = new SimpleMessageBox((Properties.Resources.DLG_YN_AddOriginalExtensionBack + Environment.NewLine + newName + extOriginal), MessageBoxButton.YesNo, Properties.Resources.Warning);

							var result = mb.ShowDialog();
							Boolean resultNotNull = true;

							// ShowDialog returns a nullable bool; only an explicit Yes equals
							// true, while No or closing the dialog keeps the name as typed.
							if (result == resultNotNull)
							{
								newfile = Path.Combine(parentFolder, newName + extOriginal);

							}
						}
					}
					// Duplicating never overwrites: an existing target is reported and the popup
					// stays open.
					if (isDuplicating)
					{
						//make a duplicate

						if (cHelperFiles.FileOrFolderExists(newfile))
						{
							MyEventAggregator.LogError2(Properties.Resources.MSG_E_FileAlreadyExists, newfile);
							return;
						}

						FileDuplicate(oldfile, newfile);

						SuccessClosePopup(new PopupAction() { action = PopupActions.FocusCaller, fullPath = newfile });



					}
					else
					{
						PopupActions popupAction;
						var renameResult = cHelperFiles.Rename(oldfile, newfile, Properties.Settings.Default.UseExplorerDialogForRename);

						// If Rename fails and the name really changed, neither branch runs, and
						// the popup stays open for another try.
						if (renameResult)
						{

							//if rename worked, true! else stay on. Permission errors etc.
							fileToRename.UpdateFile(newfile);

							_isExplicitClose = true;

							popupAction = PopupActions.FocusCaller;

							if (renamePrevNext == 1)
								popupAction = PopupActions.RenameNext;
							else if (renamePrevNext == -1)
								popupAction = PopupActions.RenamePrevious;

							SuccessClosePopup(new PopupAction() { action = popupAction, fullPath = newfile });
						}
						else if (oldfile == newfile)
						{
							_isExplicitClose = true;

							popupAction = PopupActions.Nothing;


							if (renamePrevNext == 1)
								popupAction = PopupActions.RenameNext;
							else if (renamePrevNext == -1)
								popupAction = PopupActions.RenamePrevious;

							SuccessClosePopup(new PopupAction() { action = popupAction });
						}

					}



				}
				else
				{
					MyEventAggregator.LogError2(Properties.Resources.MSG_E_SourceDoesNotExist, "");
				}

			}
			catch (Exception ex)
			{
				MyEventAggregator.LogException(ex.Message);

				Telemetry.TrackException(ex);
			}

			//undoes the switch above
			allowLostFocusTrigger = true;
		}

		internal void FileDuplicate(string oldfile, string newfile)
		{
			

			FileOperationsShell.CopyOrMoveFile(oldfile, newfile, false);

		}
		/// <summary>
		/// Checks the Key enum name, not the typed character; Txt_PreviewTextInput checks the
		/// actual characters.
		/// </summary>
		private void FileNameTxt_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (cHelperFiles.ContainsInvalidFilenameCharacters(e.Key.ToString()))
			{ e.Handled = true; }
		}


		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			//if it was Enter on last keydown - for caching tests
			this._lastKeyWasEnter = (e.Key == Key.Enter);
		}


		/// <summary>
		/// Runs on KeyUp, after OnKeyDown has recorded _lastKeyWasEnter. F2 is ignored, Left and
		/// Right close an open dropdown, and Tab confirms only when renaming, not duplicating.
		/// </summary>
		void TextBox_KeyUp(object sender, KeyEventArgs e)
		{

			//PreviewKeyDown doesn't capture keyups, these are modifiers to allow double rename, 
			//as typing enter may be duplicated it needs caching
			if (e.Key == Key.F2)
				return;
			else if (e.Key == Key.Enter && _lastKeyWasEnter)
			{
				PopupRenameEnterPressed();
			}

			else if (e.Key == Key.Left || e.Key == Key.Right)
			{

				if (FileNameCombo.IsDropDownOpen)
				{
					//this only happens when dropdown is open, so closes it
					FileNameCombo.IsDropDownOpen = false;

				}
			}
			//if tab enabled, otherwise tab key is a normal keyboard key
			else if (!isDuplicating && e.Key == Key.Tab)
			{
				if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
				{
					PopupRenameEnterPressed(-1);
				}
				else
				{
					PopupRenameEnterPressed(1);
				}
			}
		}

		/// <summary>
		/// Any typed text also closes the dropdown so suggestions stop covering the box.
		/// </summary>
		void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (cHelperFiles.ContainsInvalidFilenameCharacters(e.Text))
			{
				e.Handled = true;
			}

			FileNameCombo.IsDropDownOpen = false;
		}

		private void CancelBtn_Click(object sender, RoutedEventArgs e)
		{
			PopupEscPressed();
		}

		private void OKBtn_Click(object sender, RoutedEventArgs e)
		{
			PopupRenameEnterPressed();
		}

		/// <summary>
		/// Marks the close as explicit before closing the popup, so the focus loss does not run the
		/// click-outside logic.
		/// </summary>
		void PopupEscPressed()
		{
			_isExplicitClose = true;

			PopupAction popupAction = new PopupAction() { action = PopupActions.FocusCaller };

			if (response != null)
			{
				response(false, popupAction);
			}

			if (popupParent is not null)
			{
				popupParent.IsOpen = false;
			}



		}

		void SuccessClosePopup(PopupAction popupAction)
		{
			_isExplicitClose = true;

			if (response != null)
			{
				response(true, popupAction);
			}

			if (popupParent is not null)
				popupParent.IsOpen = false;


		}

		/// <summary>
		/// Returns early when focus only moved inside the control, the close was explicit, the text
		/// is unchanged, or the text is empty. The first real click outside, when
		/// RenameClickingOutside is 0, asks once and saves 1 with RenameOnLostFocus true, or -1
		/// with it false. Errors from that prompt are ignored, and then the saved RenameOnLostFocus
		/// decides whether to confirm.
		/// </summary>
		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);

			if (this.IsKeyboardFocusWithin)
				return;

			if (_isExplicitClose)
				return;

			//cancel if nothing changed
			if (Path.GetFileName(fileToRename.FullPath) == FileNameCombo.Text)
				return;

			//cancel rename if content is empty
			if (FileNameCombo.Text == string.Empty)
				return;

			try
			{

				if (Properties.Settings.Default.RenameClickingOutside == 0 && allowLostFocusTrigger)
				{
					SimpleMessageBox mb = new SimpleMessageBox(Properties.Resources.DLG_YN_RenameWhenClickingOutside, MessageBoxButton.YesNo, Properties.Resources.Warning);

					var result = mb.ShowDialog();
					Boolean resultNotNull = true;

					if (result == resultNotNull)
					{
						Properties.Settings.Default.RenameClickingOutside = 1;
						Properties.Settings.Default.RenameOnLostFocus = true;
					}
					else
					{
						Properties.Settings.Default.RenameClickingOutside = -1;
						Properties.Settings.Default.RenameOnLostFocus = false;
					}

					Properties.Settings.Default.Save();
				}
			}
			catch (Exception)
			{

			}

			if (Properties.Settings.Default.RenameOnLostFocus && allowLostFocusTrigger)
			{
				PopupRenameEnterPressed();
			}
		}

		/// <summary>
		/// Builds candidate names from the base name, with a distinct pass at the end. The
		/// lowercase, bracket-removal, dashed and underscored variants get the lowercased
		/// extension; the others keep the original one.
		/// </summary>
		private List<string> GetRenameSuggestions()
		{
			var suggestions = new List<string>();
			var FileName = fileToRename.FileName;
			extOriginal = fileToRename.Extension;
			var ext = extOriginal.ToLower();

			//lower extension
			if (extOriginal != ext)
			{
				suggestions.Add(FileName + ext); // set the new ext to lower case
			}

			//removes the " - Copy" string
			if (FileName.Contains(" - Copy"))
			{
				suggestions.Add(FileName.Replace(" - Copy", "") + extOriginal);
			}

			//RemoveDuplicateChars

			string msrgx = @"[\(\[\{]\w[\)\]\}]"; // matches a single word character enclosed in brackets
			var canRemoveMedias = Extensions.RemoveDuplicateChars(Regex.Replace(FileName, msrgx, ""));
			if (canRemoveMedias != FileName)
			{
				suggestions.Add(canRemoveMedias + ext);
			}

			//Upperize names

			string[] tok = FileName.Split(new char[] { ' ', '_', '-', '.' }, StringSplitOptions.RemoveEmptyEntries);

			string up = string.Empty;
			for (int i = 0; i < tok.Length; i++)
			{
				up += tok[i].ToUpperFirst();
			}

			if (up != FileName)
			{
				suggestions.Add(up + extOriginal);
			}


			//with dashes
			var dashed = Extensions.RemoveDuplicateChars(string.Join("-", tok).ToLowerInvariant());
			if (dashed != FileName)
			{
				suggestions.Add(dashed + ext);
			}

			//with underscores
			var underscored = Extensions.RemoveDuplicateChars(string.Join("_", tok).ToLowerInvariant());
			if (underscored != FileName)
			{
				suggestions.Add(underscored + ext);
			}



			//sort by date
			var dateCreated = fileToRename.FileDateCreated.ToString(@"yyyy-MM-dd", CultureInfo.InvariantCulture);
			if (!FileName.EndsWith(dateCreated))
			{
				suggestions.Add(FileName + " " + dateCreated + extOriginal);
			}

			//or last written?

			var shouldAddLastWrittenDate = fileToRename.FileDateCreated.Date != fileToRename.FileDate.Date;

			if (shouldAddLastWrittenDate)
			{
				var dateDate = fileToRename.FileDate.ToString(@"yyyy-MM-dd", CultureInfo.InvariantCulture);
				if (!FileName.EndsWith(dateDate))
				{
					suggestions.Add(FileName + " " + dateDate + extOriginal);
				}
			}


			{
				if (!FileName.StartsWith(dateCreated))
				{
					suggestions.Add(dateCreated + " " + FileName + extOriginal);
				}
			}

			//and last written, to do the same, only whe it doesn't equal to file date data
			if (shouldAddLastWrittenDate)
			{
				var dateDate = fileToRename.FileDate.ToString(@"yyyy-MM-dd", CultureInfo.InvariantCulture);
				if (!FileName.StartsWith(dateDate))
				{
					suggestions.Add(dateDate + " " + FileName + extOriginal);
				}
			}

			suggestions = suggestions.Distinct().ToList();

			return suggestions;
		}
	}


	/// <summary>
	/// Adds no members of its own in this code and behaves as a plain ComboBox.
	/// </summary>
	public class ComboBoxAdv : ComboBox
	{
		public ComboBoxAdv() : base()
		{

		}
	}
}
