/*
 * Popup content that creates a new file in a folder, either empty or as a copy of a template from
 * the templates directory. Init stores the target folder and fills the list from GetTemplatesList,
 * whose first entry is always an empty string meaning a blank file. Picking a template puts its
 * name in the filename box. OK, Enter and their "open" variants call CloneFile, which validates
 * the name, builds the target path with the template's extension and refuses existing files or
 * folders. It then creates or copies the file, can open it with the shell, and on success raises
 * response with SelectItem and closes. CloneTemplateToFolder is a static async variant that
 * returns the new path or null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;


namespace Melratra
{
    public partial class UserControlNewFile : UserControl, IEditablePopupUserControl
    {
        internal delegate void PopupResponse(bool result, PopupAction popupAction);
        internal event PopupResponse response;

        private Popup popupParent;
        private string parentFolder;
        private bool isInitialized = false;

        public UserControlNewFile()
        {
            InitializeComponent();
        }



        public UserControlNewFile(Popup _popupParent)
        {
            this.popupParent = _popupParent;
            InitializeComponent();
        }

        public void Init(string _folder)
        {
            this.parentFolder = _folder;

            //Reload data to update extra templates
            List<string> templates = GetTemplatesList();
            // The list is reloaded on every Init, so templates added since the last showing
            // appear.
            NewFilesList.ItemsSource = templates;

            isInitialized = true;
        }

        internal static List<string> GetTemplatesList()
        {
            var list = new List<string>();

            try
            {
                string templateDirPath = ResourcesHelper.FileTemplatesDir;

                //.. Get our source folder's containing folder:
                Alphaleonis.Win32.Filesystem.DirectoryInfo di = new Alphaleonis.Win32.Filesystem.DirectoryInfo(templateDirPath);
                // Ordering by extension keeps templates of the same type together.
                var files = di.GetFiles().OrderBy(p => p.Extension).ToArray(); //order list by extension

                foreach (Alphaleonis.Win32.Filesystem.FileInfo file in files)
                {
                    if (file.Extension == ".2do") continue;
                    if (file.Extension == ".2dx") continue;

                    // Each item is stored as a full path; the selection handler and CloneFile take
                    // the name and extension from it.
                    list.Add(file.FullName); //only full path with filename is good enough. We will fix it later.
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Melratra.Telemetry.TrackException(ex);
                MyEventAggregator.LogError2($"Templates couldn't be created. {ex.Message}", ""); //Personal error popup does not make sense.
            }
            catch (Exception ex)
            {
                Melratra.Telemetry.TrackException(ex);
            }

            //finally add a blank at top of list
            if (list.Count == 0)
            {
                list.Add(string.Empty);
            }
            else
            {
                list.Insert(0, string.Empty);
            }

            return list;
        }



        private void btnNewFileEdit_Click(object sender, RoutedEventArgs e)
        {
            PopupAction pa = new PopupAction();
            pa.action = PopupActions.OpenItem;
            // The Edit button hands the templates folder to the listener as an OpenItem action.
            pa.fullPath = ResourcesHelper.FileTemplatesDir;

            SuccessClosePopup(pa);
        }

        private void btnNewFileHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.filemanager.example/help/newfile.html");
            }
            catch
            {
                //Discard
            }
        }

        private void PopupEscPressed()
        {
            PopupAction pa = new PopupAction();
            // Cancelling sends FocusCaller with result false.
            pa.action = PopupActions.FocusCaller;

            if (response != null)
            {
                response(false, pa);
            }

            if (popupParent != null)
                popupParent.IsOpen = false;
        }


        private void btnNewFileClose_Click(object sender, RoutedEventArgs e)
        {
            PopupEscPressed();
        }

        private void NewFilesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = this.NewFilesList.SelectedItem;

            // SelectedItem is null when nothing is selected, for example right after ItemsSource
            // is replaced.
            if (item == null)
                return;

            string sItem = item.ToString();

            // A template "C:\T\report.docx" fills the box with "report"; the blank entry clears
            // it.
            if (sItem != string.Empty)
            {
                //Take name from template
                this.txtNewFileFilename.Text = Path.GetFileNameWithoutExtension(sItem);
            }
            else
            {
                //..Blank
                this.txtNewFileFilename.Text = "";
            }
        }

        private void NewFilesList_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Focus the TextBox, make sure it has the keyboard focus
            txtNewFileFilename.SelectAll();
            try
            {
                txtNewFileFilename.Focus();
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
        }

        private void PopupNewFileBtnOK_Click(object sender, RoutedEventArgs e)
        {
            this.CloneFile();
        }

        private void PopupNewFileBtnOK2_Click(object sender, RoutedEventArgs e)
        {
            this.CloneFile(bOpen: true);
        }



        internal static async Task<string> CloneTemplateToFolder(string selectedTemplateFullpath, string enteredName, string destination, bool open = false)
        {

            // Every failure returns null; each check after this one reports its own message, while
            // an empty name returns silently.
            if (string.IsNullOrWhiteSpace(enteredName))
                return null;

            //validate text (removed for popup edit but kept for status bar edit to give warning)
            if (cHelperFiles.ContainsInvalidFilenameCharacters(enteredName))
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_InvalidCharactersInName, enteredName);
                return null;
            }


            //validate destination we are going to create in
            if (!cHelperFiles.IsPathValidAndReport(destination))
                return null;

            if (!cHelperFiles.IsValidNameAndReport(enteredName))
                return null;

            // Trimming happens after validation, and the trimmed name is what the path and the
            // existence checks use.
            enteredName = cHelperFiles.TrimInvalidNameEnding(enteredName);
            enteredName = cHelperFiles.TrimLeadingSpaceIfEnabled(enteredName);


            string retval = null;


            //simple file type detector
            string ext = Path.GetExtension(selectedTemplateFullpath);

            string newfile;

            // A template file name without a dot, such as "dockerfile", yields the bare entered
            // name; otherwise the extension is appended, so "Budget" plus "x.xlsx" gives
            // "Budget.xlsx". The blank entry "" has no dot either, so a blank file keeps the name
            // exactly as typed.
            if (!Path.GetFileName(selectedTemplateFullpath).Contains("."))
            {
                newfile = Path.Combine(destination, enteredName);
            }
            else
            {
                newfile = Path.Combine(destination, enteredName + ext);
            }



            //Process template
            if (cHelperFiles.FileExists(newfile))
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_FileAlreadyExists, "");
                return null;
            }

            if (cHelperFiles.DirectoryExists(newfile))
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_FolderAlreadyExists, "");
                return null;

            }


            // An empty path is the blank entry, which makes a zero-length file; the using block
            // releases the handle at once.
            if (selectedTemplateFullpath == string.Empty)
            {
                //..Create an empty file
                try
                {
                    using (var t = File.Create(newfile))
                    { }
                    MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_NewFileCreated, "");

                    try
                    {
                        if (open)
                        {
                            Process.Start(newfile);
                        }
                    }
                    catch
                    {
                        //ignore
                    }

                    retval = newfile;
                }
                catch (Exception ex)
                {
                    MyEventAggregator.LogException(ex.Message);
                    // Access-denied errors are reported to the user but not sent to telemetry.
                    if (!(ex is UnauthorizedAccessException)) Telemetry.TrackException(ex);
                }
            }
            else if (cHelperFiles.FileExists(selectedTemplateFullpath))
            {

                // The flag is written inside the background task and read only after the await,
                // when the task has finished.
                bool success = false;

                await Task.Run(new Action(() =>
                {
                    try
                    {
                        //won't overwrite at this stage bc we already checked
                        File.Copy(selectedTemplateFullpath, newfile, false);
                        // Both timestamps are set to now, so the copy shows as newly created
                        // rather than carrying the template's dates.
                        File.SetCreationTime(newfile, DateTime.Now);
                        File.SetLastWriteTime(newfile, DateTime.Now);
                        success = true;

                    }
                    catch (UnauthorizedAccessException)
                    {
                        MyEventAggregator.LogError2(Properties.Resources.MSG_E_AccessDenied, "");
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex, "Clone File from New File Popup");

                        string err = ex.Message.ToString().TrimEnd('\r', '\n');
                        MyEventAggregator.LogException(ex.Message);
                    }

                }));


                if (success)
                {
                    MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_NewFileCreated, "");


                    try
                    {
                        if (open)
                        {
                            Process.Start(newfile);
                        }
                    }
                    catch
                    {
                        //ignore
                    }
                    return newfile;
                }
            }

            // Holds the path after a successful blank creation; it stays null if creation failed,
            // the template is gone, or the copy failed.
            return retval;

        }


        private void CloneFile(bool bOpen = false)
        {
            string newfile;

            if (string.IsNullOrWhiteSpace(txtNewFileFilename.Text))
            {
                // Blank or whitespace-only names are ignored without a message.
                return; //called from (on) button click so don't return vals
            }

            //validate text (removed for popup edit but kept for status bar edit to give warning)
            if (cHelperFiles.ContainsInvalidFilenameCharacters(txtNewFileFilename.Text))
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_InvalidCharactersInName, txtNewFileFilename.Text);
                return; //called from (on) button click so don't return vals
            }

            //validate destination we are going to create in
            if (!cHelperFiles.IsPathValidAndReport(parentFolder))
                return; //called from (on) button click so don't return vals

            if (!cHelperFiles.IsValidNameAndReport(txtNewFileFilename.Text))
                return;

            string enteredName = cHelperFiles.TrimInvalidNameEnding(txtNewFileFilename.Text);
            enteredName = cHelperFiles.TrimLeadingSpaceIfEnabled(enteredName);


            //Get selected template
            object item = this.NewFilesList.SelectedItem;

            if (item == null)
                return; //called from (on) button click so don't return vals

            // Items come from GetTemplatesList, so each one is a string path.
            string selectedTemplateFullpath = (string)item;


            //simple file type detector
            string ext = Path.GetExtension(selectedTemplateFullpath);

            if (!Path.GetFileName(selectedTemplateFullpath).Contains("."))
            {
                //..'unknown' file type like 'dosbat' 'dockerfile'
                newfile = Path.Combine(parentFolder, enteredName);
            }
            else
            {
                
                newfile = Path.Combine(parentFolder, enteredName + ext);
            }



            //Process template
            if (selectedTemplateFullpath == string.Empty)
            {
                //..Create an empty file

                if (cHelperFiles.FileExists(newfile))
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_FileAlreadyExists, "");
                    // Focus goes back to the name box so the user can change the name and try
                    // again.
                    this.txtNewFileFilename.Focus();
                    return; //called from (on) button click so don't return vals
                }

                if (cHelperFiles.DirectoryExists(newfile))
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_FolderAlreadyExists, "");
                    this.txtNewFileFilename.Focus();
                    return; //called from (on) button click so don't return vals

                }


                try
                {
                    using (var t = File.Create(newfile)) { }
                    MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_NewFileCreated, "");

                    PopupAction pa = new PopupAction();
                    pa.action = PopupActions.SelectItem;
                    pa.fullPath = newfile;

                    try
                    {
                        if (bOpen)
                        {
                            Process.Start(newfile);
                        }
                    }
                    catch
                    {
                        //ignore
                    }

                    // The popup closes only after a successful create; on an exception it stays
                    // open with the message shown.
                    SuccessClosePopup(pa);

                }
                catch (System.IO.PathTooLongException)
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_NameTooLong, "");
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    MyEventAggregator.LogException(ex.Message);
                }
                catch (Exception ex)
                {
                    // When the folder path ends in a space, a specific message replaces the
                    // exception text.
                    if (parentFolder.EndsWith(" "))
                    {
                        MyEventAggregator.LogException("This folder ends with space and that is not allowed in Windows so file creating failed.");
                    }
                    else
                    {
                        MyEventAggregator.LogException(ex.Message);
                        if (!(ex is UnauthorizedAccessException)) Telemetry.TrackException(ex);
                    }
                }
            }

            // Handles a non-empty template path that still exists on disk.
            if (cHelperFiles.FileExists(selectedTemplateFullpath))
            {
                //copy = do not move here now 17-01-2022

                if (cHelperFiles.FileExists(newfile))
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_FileAlreadyExists, "");
                    this.txtNewFileFilename.Focus();
                    return; //called from (on) button click so don't return vals
                }

                if (cHelperFiles.DirectoryExists(newfile))
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_FolderAlreadyExists, "");
                    this.txtNewFileFilename.Focus();
                    return; //called from (on) button click so don't return vals

                }


                // The copy runs off the UI thread and is not awaited, so CloneFile returns at
                // once; the success steps are posted back to the UI thread because
                // SuccessClosePopup touches the Popup.
                Task.Run(new Action(() =>
                {
                    try
                    {
                        //won't overwrite at this stage bc we already checked
                        File.Copy(selectedTemplateFullpath, newfile, false);
                        File.SetCreationTime(newfile, DateTime.Now);
                        File.SetLastWriteTime(newfile, DateTime.Now);
                        // With no dispatcher, the copy still happens but no message is shown and
                        // the popup does not close.
                        this.Dispatcher?.BeginInvoke(new Action(() =>
                        {

                            MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_NewFileCreated, "");

                            PopupAction pa = new PopupAction();
                            pa.action = PopupActions.SelectItem;
                            pa.fullPath = newfile;

                            //OpenWith
                            try
                            {
                                if (bOpen)
                                {
                                    Process.Start(newfile);
                                }
                            }
                            catch
                            {
                                //ignore
                            }

                            SuccessClosePopup(pa);
                        }), null);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        MyEventAggregator.LogError2(Properties.Resources.MSG_E_AccessDenied, "");
                    }
                    catch (Exception ex)
                    {
                        if (parentFolder.EndsWith(" "))
                        {
                            MyEventAggregator.LogException("Parent folder ends with space and that is not allowed in Windows so file creating failed.");
                        }
                        else
                        {
                            Serilog.Log.Error(ex, "Clone File from New File Popup");

                            string err = ex.Message.ToString().TrimEnd('\r', '\n');
                            MyEventAggregator.LogException(ex.Message);
                        }
                    }
                }));

            }
        }
        
        /// <summary>
        /// Handle closing popup after create success by sending out Event
        /// </summary>
        private void SuccessClosePopup(PopupAction popupAction)
        {
            if (response != null)
            {
                response(true, popupAction);
            }

            if (popupParent != null)
                popupParent.IsOpen = false;
        }

        public void NewFileCreateTemplate(object o)
        {
        }

        /// <summary>
        /// Copies filepath into the templates directory as newfilename, so it shows up at the next
        /// Init. It returns the new path, or an empty string for missing input, a missing templates
        /// directory, an existing template, or a failed copy.
        /// </summary>
        public string CreateFileTemplate(string filepath, string newfilename)
        {
            if (string.IsNullOrWhiteSpace(filepath) || string.IsNullOrWhiteSpace(newfilename))
                return string.Empty;

            string tpldir = ResourcesHelper.FileTemplatesDir;

            if (string.IsNullOrWhiteSpace(tpldir))
                return string.Empty;

            string fname = Path.GetFileName(filepath);

            string newpath = Path.Combine(tpldir, newfilename);

            if (cHelperFiles.FileExists(newpath))
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_TemplateExists, "");
                return string.Empty;
            }

            try
            {
                File.Copy(filepath, newpath, false);
                MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_TemplateCreated, "");
                return newpath;
            }
            catch (Exception ex)
            {
                string err = ex.Message.ToString().TrimEnd('\r', '\n');
                MyEventAggregator.LogException(ex.Message);
            }
            return string.Empty;
        }

        private void TxtNewFileFilename_KeyUp(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Return)
            {
                // Ctrl+Enter creates the file and also opens it; plain Enter only creates it.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    CloneFile(bOpen: true);
                    return;
                }
                else
                {
                    CloneFile();
                    return;
                }

            }
        }

        public void FocusMainTextBox()
        {
            if (this.NewFilesList.Items.Count > 0)
            {
                this.NewFilesList.Focus();
                // This selects the first item, the blank entry, and focuses its container; the
                // container can be null if it has not been generated yet.
                this.NewFilesList.SelectedIndex = 0;

                var item = this.NewFilesList.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                item?.Focus();
            }
        }

        private void txtNewFileFilename_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Everything is selected only when focus arrived by Tab, since the key is still down;
            // clicking into the box keeps the caret where it was clicked.
            if (Keyboard.IsKeyDown(Key.Tab))
            {
                //select all text
                this.txtNewFileFilename.SelectAll();

            }

        }
    }
}
