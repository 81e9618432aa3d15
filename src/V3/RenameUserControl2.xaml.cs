/*
 * Popup editor that renames or duplicates one file or folder. The constructor fills the text box
 * with the current name and autoList with suggestions from GetRenameSuggestions. On load the name
 * part without its extension is selected. Enter, Tab, the OK button or, depending on settings, a
 * click outside all go through PopupRenameEnterPressed. It validates the name, may ask about a
 * removed extension, then copies via FileOperationsShell or renames via cHelperFiles.Rename2.
 * SuccessClosePopup and PopupEscPressed raise response with a PopupAction for the caller, then
 * close the parent Popup. The flags _isExplicitClose, allowLostFocusTrigger and _waitingForOp keep
 * a focus loss or repeated key from starting a second rename.
 */
using Alphaleonis;
using Melratra.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Melratra.V3
{
    /// <summary>
    /// Interaction logic for RenameUserControl2.xaml
    /// </summary>
    public partial class RenameUserControl2 : UserControl
    {
        /// <summary>
        /// Bound through DataContext = this and filled only in the constructor, so suggestions
        /// don't follow later edits.
        /// </summary>
        public ObservableCollection<string> autoList { get; set; }

        #region events
        /// <summary>
        /// result is true when SuccessClosePopup closes and false when PopupEscPressed cancels;
        /// popupAction tells the subscriber whether to focus the caller or rename the next or
        /// previous item.
        /// </summary>
        internal delegate void PopupResponse(bool result, PopupAction popupAction);
        internal event PopupResponse response;
        #endregion events


        FileFolderDataBase _fileToRename = null;
        bool _isDuplicating;
        string _extOriginal;
        Popup popupParent = null;
        /// <summary>
        /// Set before every programmatic close so OnLostKeyboardFocus doesn't treat the focus loss
        /// caused by closing as a click outside.
        /// </summary>
        bool _isExplicitClose = false;
        public RenameUserControl2()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Cleared while PopupRenameEnterPressed runs, because the dialogs it opens take focus and
        /// would otherwise make OnLostKeyboardFocus start a second rename.
        /// </summary>
        bool allowLostFocusTrigger = true;
        /// <summary>
        /// True only while Rename2 is awaited; another Enter during that time returns at once.
        /// </summary>
        bool _waitingForOp = false;
        /// <summary>
        /// Set on key down so TextBox_KeyUp acts on Return only when this control also saw the
        /// matching key down.
        /// </summary>
        bool _lastKeyWasEnter = false;
        public RenameUserControl2(Popup _popupParent, FileFolderDataBase f, bool isDuplicating)
        {
            _isDuplicating = isDuplicating;
            popupParent = _popupParent;

            _fileToRename = f;

            Loaded += RenameUserControl_Loaded;
            Unloaded += RenameUserControl_Unloaded;

            InitializeComponent();
            DataContext = this;

            autoList = new ObservableCollection<string>();

            // FileNameTB exists only after InitializeComponent, so its handlers are attached here,
            // and Unloaded detaches them.
            FileNameTB.PreviewKeyDown += FileNameTxt_PreviewKeyDown;
            FileNameTB.PreviewTextInput += Txt_PreviewTextInput;
            FileNameTB.KeyUp += TextBox_KeyUp;

            string surename = _fileToRename.FileName;
            _extOriginal = _fileToRename.Extension;
            try
            {
                // The initial text is the name taken from the full path, extension included, the
                // same value OnLostKeyboardFocus compares against.
                FileNameTB.Text = 
                    // Allow opertation also on longpath files to enable users
                    // to rename such files too.
                    Alphaleonis.Win32.Filesystem.Path.GetFileName(_fileToRename.FullPath);
            }
            catch (ArgumentException ex)
            {
                Telemetry.TrackException(ex);
                MyEventAggregator.LogException(ex);
                // No one can have subscribed to response while the constructor runs, so this
                // cancel only closes the parent popup.
                PopupEscPressed();
            }

            if (_fileToRename.IsFolder)
            {
                _extOriginal = null;
            }

            try
            {
                // Suggestions are built completely before any are added, so a failure leaves
                // autoList empty and is only sent to telemetry.
                var suggestions = GetRenameSuggestions();
                foreach (string s in suggestions)
                {
                    autoList.Add(s);
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
        }

        #region popup

        void RenameUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Attached after load so every later focus, including the Focus() call right after,
            // reapplies the name-only selection.
            FileNameTB.GotFocus += MyComboBoxGotFocus;
            FileNameTB.Focus();
        }

        void MyComboBoxGotFocus(object sender, RoutedEventArgs e)
        {
            SelectFileNameOnly();
        }
        /// <summary>
        /// Selects the first Text.Length - _extOriginal.Length characters. For 'report.pdf' (10)
        /// with a 4-character extension, 'report' (6) is selected. If the text is shorter than the
        /// extension, the negative length throws and the catch selects everything.
        /// </summary>
        void SelectFileNameOnly()
        {
            var myText = FileNameTB;
            try
            {
                if (!string.IsNullOrEmpty(_extOriginal) && myText.Text.Length > 0)
                {
                    myText.SelectionStart = 0;
                    myText.SelectionLength = myText.Text.Length - _extOriginal.Length;
                    myText.Focus();
                }
                else
                {
                    myText.SelectAll();
                    myText.Focus();
                }
            }
            catch (Exception)
            {
                myText.SelectAll();
                myText.Focus();
            }
        }
        /// <summary>
        /// Undoes every subscription made by the constructor and Loaded, including these two, and
        /// drops popupParent so later close calls no longer touch the popup.
        /// </summary>
        void RenameUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            popupParent = null;

            FileNameTB.PreviewKeyDown -= FileNameTxt_PreviewKeyDown;
            FileNameTB.PreviewTextInput -= Txt_PreviewTextInput;
            FileNameTB.KeyUp -= TextBox_KeyUp;
            FileNameTB.GotFocus -= MyComboBoxGotFocus;

            Loaded -= RenameUserControl_Loaded;
            Unloaded -= RenameUserControl_Unloaded;
        }

        /// <summary>
        /// renamePrevNext 1 asks the caller to rename the next item and -1 the previous one; any
        /// other value stays on this item. Being async void, callers don't wait for it, so the
        /// flags below guard against re-entry during the await.
        /// </summary>
        async void PopupRenameEnterPressed(int renamePrevNext = 0)
        {
            if (_waitingForOp)
            {
                return;
            }
            // Blank input does nothing and the popup stays open for editing.
            if (string.IsNullOrWhiteSpace(FileNameTB.Text))
            {
                return;
            }
            if (cHelperFiles.ContainsInvalidFilenameCharacters(FileNameTB.Text))
            {
                MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_InvalidCharactersInName, FileNameTB.Text);
                return;
            }
            var newFileNotTrimmed = FileNameTB.Text;
            // Trimming happens after the invalid-character check, and the 255 limit, the usual
            // per-name limit of Windows file systems, applies to the trimmed name.
            var newFile = cHelperFiles.TrimInvalidNameEnding(newFileNotTrimmed);
            newFile = cHelperFiles.TrimLeadingSpaceIfEnabled(newFile);
            if (newFile.Length > 255)
            {
                MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_NameTooLong + string.Format(" [{0}]", newFile.Length), "");
                return;
            }
            

            allowLostFocusTrigger = false;

            try
            {
                // If the source no longer exists, an error is logged and the popup stays open.
                if (_fileToRename.FSI.Exists)
                {
                    string oldfile = _fileToRename.FullPath;
                    string oldfolder = _fileToRename.ParentPath;
                    // Full target path in the same parent folder.
                    string newfile = Alphaleonis.Win32.Filesystem.Path.Combine(oldfolder, newFile);
                    #region ask for  extension change
                    // "The extension has been removed. Do you wish to accept that?"
                    try
                    {
                        // Asks only when the setting is on, the item had an extension, and the new
                        // name contains no dot at all; a name with any dot passes without a
                        // question.
                        if (Settings.Default.ShowWarningOnExtensionChange && !string.IsNullOrEmpty(_extOriginal) && (!newFile.Contains('.')))
                        {
                            var smbv = new SimpleMessageBoxVertical(Melratra.Properties.Resources.DLG_ExtRemoved, null);
                            var button1 = new Button();
                            button1.HorizontalAlignment = HorizontalAlignment.Stretch;
                            button1.Focusable = true;
                            button1.Content = Melratra.Properties.Resources.DLG_ExtRemoved_Accept;
                            button1.Click += delegate { smbv.DialogResult = true; };
                            var button2 = new Button();
                            button2.HorizontalAlignment = HorizontalAlignment.Stretch;
                            button2.HorizontalContentAlignment = HorizontalAlignment.Center;
                            button2.Content = Melratra.Properties.Resources.DLG_ExtRemoved_Revert;
                            button2.Focusable = true;
                            button2.Click += delegate { smbv.DialogResult = false; };
                            smbv.SetElements(new List<FrameworkElement> { button1, button2 });
                            bool? result = smbv.ShowDialog();
                            // Revert appends the original extension to the typed name, and the
                            // length is then checked again.
                            if (result == false)
                            {
                                newfile = Alphaleonis.Win32.Filesystem.Path.Combine(oldfolder, newFile + _extOriginal);
                                // Example: a 6-character name with a 4-character extension gives 6
                                // + 4 + 1 = 11.
                                var newLength = newFile.Length + _extOriginal.Length + 1;
                                if (newLength > 255)
                                {
                                    MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_NameTooLong + string.Format(" [{0}]", newLength), "");
                                    return;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the dialog fails, the error goes to telemetry and the rename goes on
                        // with newfile as it stood.
                        Telemetry.TrackException(ex);
                    }
                    #endregion

                    if (_isDuplicating)
                    {
                        // An existing target stops the copy and re-enables the focus trigger so
                        // the user can edit and retry.
                        if(cHelperFiles.FileOrFolderExists(newfile))
                        {
                            MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_FileAlreadyExists, newfile);
                            allowLostFocusTrigger = true;
                            return;
                        }
                        FileDuplicate(oldfile, newfile);
                        // Closes with FocusCaller and the copy's path so the caller can select the
                        // new item.
                        SuccessClosePopup(new PopupAction { action = PopupActions.FocusCaller, fullPath = newfile});
                    }
                    else
                    {
                        _waitingForOp = true;
                        // The three outcomes true, false and null are each handled below.
                        bool? result = await cHelperFiles.Rename2(_fileToRename, newfile);
                        _waitingForOp = false;
                        if (result == true )
                        {
                            _isExplicitClose = true;
                            var popupAction = PopupActions.FocusCaller;
                            if(renamePrevNext == 1 )
                            {
                                popupAction = PopupActions.RenameNext;
                            }
                            else if (renamePrevNext == -1)
                            {
                                popupAction = PopupActions.RenamePrevious;
                            }
                            SuccessClosePopup(new PopupAction { action = popupAction, fullPath = newfile});
                        }
                        else if(result == false)
                        {
                            // A false result for an unchanged path counts as nothing to do: the
                            // popup closes without a path but still honours Tab navigation. Other
                            // false results leave the popup open for correction.
                            if(oldfile == newfile)
                            {
                                _isExplicitClose = true;
                                var popupAction = PopupActions.Nothing;
                                if (renamePrevNext == 1)
                                {
                                    popupAction = PopupActions.RenameNext;
                                }
                                else if (renamePrevNext == -1)
                                {
                                    popupAction = PopupActions.RenamePrevious;
                                }
                                SuccessClosePopup(new PopupAction { action = popupAction});
                            }
                            // else -> cHelperFiles was supposed to report something
                        }
                        else
                        {
                            // A null result closes like the unchanged case, with no path passed
                            // back.
                            _isExplicitClose = true;
                            var popupAction = PopupActions.Nothing;
                            if (renamePrevNext == 1)
                            {
                                popupAction = PopupActions.RenameNext;
                            }
                            else if (renamePrevNext == -1)
                            {
                                popupAction = PopupActions.RenamePrevious;
                            }
                            SuccessClosePopup(new PopupAction { action = popupAction});
                        }
                    }
                }
                else
                {
                    MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_SourceDoesNotExist, "");
                }
            }
            catch (Exception ex)
            {
                // Any other exception is logged and the popup stays open; the flags are reset just
                // below.
                MyEventAggregator.LogException(ex.Message);
                Telemetry.TrackException(ex);
            }
            allowLostFocusTrigger = true;
            _waitingForOp = false;
        }

        internal void FileDuplicate(string oldfile, string newfile)
        {
            FileOperationsShell.CopyOrMoveFile(oldfile, newfile, false);

        }

        #endregion popup
        #region events

        private void FileNameTxt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tests the Key enum's name (such as 'A' or 'OemQuestion'), not the typed text, which
            // Txt_PreviewTextInput filters.
            if (cHelperFiles.ContainsInvalidFilenameCharacters(e.Key.ToString()))
            {
                e.Handled = true;
            }
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
           base.OnKeyDown(e);
            _lastKeyWasEnter = (e.Key == Key.Return);
            // F2 is acted on at key down and toggles between selecting the name part and the
            // extension; other keys are acted on in TextBox_KeyUp.
            if (e.Key == Key.F2)
            {
                try
                {
                    // IsFilenameSelected looks at the last dot of the current text, so the toggle
                    // follows what was typed, not the original extension.
                    if (IsFilenameSelected())
                    {
                        SelectExt();
                    }
                    else
                    {
                        SelectFileNameOnly();
                    }
                }
                catch (Exception)
                {
                }

                return;
            }
            // else -> see TextBox_KeyUp

        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                return;
            }
            else if (e.Key == Key.Return)
            {
                if (_lastKeyWasEnter)
                {
                    PopupRenameEnterPressed(0);
                }
            }
            else if (!_isDuplicating && e.Key == Key.Tab)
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

        private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Pasted text does not raise PreviewTextInput, so the check in PopupRenameEnterPressed
            // still covers it.
            if (cHelperFiles.ContainsInvalidFilenameCharacters(e.Text))
            {
                e.Handled = true;
            }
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
        /// Cancel path: reports false with FocusCaller, then closes.
        /// </summary>
        void PopupEscPressed()
        {
            _isExplicitClose = true;
            PopupAction popupAction = new PopupAction
            {
                action = PopupActions.FocusCaller,
            };
            // send back no txt
            if (response != null)
                response(false, popupAction);
            if (popupParent != null)
            {
                popupParent.IsOpen = false;
            }
        }
        void SuccessClosePopup(PopupAction popupAction)
        {
            _isExplicitClose = true;
            if (response != null)
                response(true, popupAction);
            if (popupParent != null)
            {
                popupParent.IsOpen = false;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // Focus moving between the text box and the buttons stays inside the control and is
            // ignored.
            if (IsKeyboardFocusWithin)
                return;

            // this is closed by OKBtn_Click and CancelBtn_Click
            if (_isExplicitClose)
                return;

            // An unedited box never triggers a rename, because this is the same value the
            // constructor put in the text.
            if (Alphaleonis.Win32.Filesystem.Path.GetFileName(_fileToRename.FullPath) == FileNameTB.Text)// file/folder was not renamed
            {
                return;
            }
            if (FileNameTB.Text == string.Empty)
            {
                return;
            }

            try
            {
                // ask just the first time
                if (Settings.Default.RenameClickingOutside == 0 && allowLostFocusTrigger)
                {
                    // RenameClickingOutside 0 means the user was not asked yet; the answer is
                    // stored as 1 for yes or -1 for no, together with RenameOnLostFocus.
                    SimpleMessageBox smb = new SimpleMessageBox(Melratra.Properties.Resources.DLG_YN_RenameWhenClickingOutside, MessageBoxButton.YesNo, Melratra.Properties.Resources.Warning);

                    bool? result = smb.ShowDialog();
                    if (result == true)
                    {
                        Settings.Default.RenameClickingOutside = 1;
                        Settings.Default.RenameOnLostFocus = true;
                    }
                    else
                    {
                        Settings.Default.RenameClickingOutside = -1;
                        Settings.Default.RenameOnLostFocus = false;
                    }
                    Settings.Default.Save();
                }
            }
            catch (Exception)
            {
                // If the question can't be shown, renaming on a click outside is turned on and
                // saved.
                Settings.Default.RenameClickingOutside = 1;
                Settings.Default.RenameOnLostFocus = true;
                Settings.Default.Save();
            }



            // allowLostFocusTrigger is false while a rename runs, so no second one starts.
            if (Settings.Default.RenameOnLostFocus && allowLostFocusTrigger)
            {
                PopupRenameEnterPressed();
            }
        }






        #endregion events

        /// <summary>
        /// Each rule adds a candidate only when it differs from the current name. The ' - Copy',
        /// CamelCase and date forms keep the extension's case, and the others lowercase it.
        /// Example: Extension '.TXT' first yields FileName + '.txt'. This method also sets
        /// _extOriginal from the item's Extension, so after construction the field holds that value
        /// for folders as well. A null Extension throws at ToLower, which the constructor catches.
        /// </summary>
        List<string> GetRenameSuggestions()
        {
            List<string> localAutoList = new List<string>();
            string surename = _fileToRename.FileName;
            _extOriginal = _fileToRename.Extension;

            var lowercaseExt = _extOriginal.ToLower();
            if(_extOriginal != lowercaseExt)
            {
                localAutoList.Add(surename + lowercaseExt);
            }

            // remove " - Copy" postfix
            if (surename.Contains(" - Copy"))
            {
                localAutoList.Add(surename.Replace(" - Copy", "") + _extOriginal);
            }

            // remove brackets
            const string regexpCurly = @"[\(\[\{]\w[\)\]\}]";
            // Removes one bracketed word character such as '(1)', '[a]' or '{2}'; '(12)' is kept
            // because \w matches a single character.
            var surenameCurly = Regex.Replace(surename, regexpCurly, "");
            var suggestionCurly = surenameCurly.RemoveDuplicateChars();
            if (suggestionCurly != surename)
            {
                localAutoList.Add(suggestionCurly + lowercaseExt);
            }

            // Splits on space, underscore, dash and dot with empty pieces dropped, so 'a--b' gives
            // 'a' and 'b'.
            var splitname = surename.Split(new char[] { ' ', '_', '-', '.' }, StringSplitOptions.RemoveEmptyEntries);

            // CamelCase
            string CamelCase = string.Empty;
            for (int i = 0; i < splitname.Length; i++)
            {
                CamelCase += splitname[i].ToUpperFirst();
            }

            if (CamelCase != surename)
            {
                localAutoList.Add(CamelCase + _extOriginal);
            }

            // dashes
            var dash = string.Join("-", splitname).ToLowerInvariant().RemoveDuplicateChars();
            // Example: 'My File_v2' joins to 'my-file-v2' before RemoveDuplicateChars.
            if (dash != surename)
            {
                localAutoList.Add(dash + lowercaseExt);
            }

            // underscores
            var underscore = string.Join("_", splitname).ToLowerInvariant().RemoveDuplicateChars();
            if (underscore != surename)
            {
                localAutoList.Add(underscore + lowercaseExt);
            }

            // yyyy-mm-dd - created
            var datestrc = _fileToRename.FileDateCreated.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            // The invariant culture keeps yyyy-MM-dd digits and separators independent of the
            // user's locale; the suggestion is skipped if the name already ends with that date.
            if (!surename.EndsWith(datestrc))
            {
                localAutoList.Add(surename + " " + datestrc + _extOriginal);
            }

            // yyyy-mm-dd - modified
            var useMofidied = _fileToRename.FileDateCreated.Date != _fileToRename.FileDate.Date;
            // The modified date is offered only when it falls on a different calendar day from the
            // creation date.
            if (useMofidied)
            {
                var datestrm = _fileToRename.FileDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                if (!surename.EndsWith(datestrm))
                {
                    localAutoList.Add(surename + " " + datestrm + _extOriginal);
                }
            }

            // yyyy-mm-dd in reverse

            if (!surename.StartsWith(datestrc))
            {
                localAutoList.Add(datestrc + " " + surename + _extOriginal);
            }

            if (useMofidied)
            {
                var datestrm = _fileToRename.FileDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                if (!surename.StartsWith(datestrm))
                {
                    localAutoList.Add(datestrm + " " + surename + _extOriginal);
                }
            }

            // remove duplicates
            localAutoList = localAutoList.Distinct().ToList();

            // Distinct collapses candidates that several rules produced the same way.
            return localAutoList;
        }

        #region partial selections
        /// <summary>
        ///  is the filename, without the ext, selected?
        /// </summary>
        /// <returns></returns>
        bool IsFilenameSelected()
        {
            // Uses the last dot of the current text: 'a.b.txt' counts as selected only for start
            // 0, length 3 ('a.b'). With no dot it returns false, so F2 falls back to
            // SelectFileNameOnly.
            int extensionIndex = FileNameTB.Text.LastIndexOf('.');
            if (extensionIndex == -1)
                return false;
            int selectionStart = FileNameTB.SelectionStart;
            int selectionLength = FileNameTB.SelectionLength;
            return (selectionStart == 0 && selectionLength == extensionIndex);
        }

        void SelectExt()
        {
            int extensionIndex = FileNameTB.Text.LastIndexOf('.');
            if (extensionIndex != -1)
            {
                // The selection begins just after the last dot and runs to the end of the text.
                FileNameTB.SelectionStart = extensionIndex + 1;
                FileNameTB.SelectionLength = FileNameTB.Text.Length - extensionIndex;
            }
        }

        #endregion

        private void FileNameTB_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A triple click selects the whole name, extension included, instead of the name-only
            // selection.
            if (e.ClickCount == 3)
            {
                FileNameTB.SelectAll();
                e.Handled = true;
            }
        }
    }
}
