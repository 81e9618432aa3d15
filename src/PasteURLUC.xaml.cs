/*
 * Saves a pasted piece of text, usually a URL, into a destination folder from a popup. It first
 * suggests a file name, then on a button press writes the text as a .txt file, creates a .url
 * shortcut, downloads the target, or hands the link to the video or audio downloader. The
 * constructor fills the name box. The button handler builds the path from the edited name, and the
 * button's Tag picks the action. On both success and cancel, subscribers to response are told
 * first and then the parent popup is closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for PasteURLUC.xaml
    /// </summary>
    public partial class PasteURLUC : UserControl, IEditablePopupUserControl
    {
        /// <summary>
        /// On success subscribers receive true with a SelectItem action carrying the built path; on
        /// cancel they receive false with FocusCaller.
        /// </summary>
        internal delegate void PopupResponse(bool result, PopupAction popupAction);
        internal event PopupResponse response;

        Popup popupParent;
        string _destDir;
        string _text;


        public PasteURLUC(Popup _popupParent, string destDir, string text)
        {
            this.InitializeComponent();

            _destDir = destDir;
            _text = text;
            popupParent = _popupParent;

            string p = WebHelper.GetNameFromURL(text);
            if (string.IsNullOrEmpty(p))
            {
                if (text.StartsWith("https://")) p = cHelperFiles.GetFileNameClean(text.Substring(8));
                else p = cHelperFiles.GetFileNameClean(text);

                int ampersand = p.IndexOf('&');
                // An '&' at index 0 or 1 is left in place, so the name is not cut down to almost
                // nothing.
                if (ampersand > 1) p = p.Substring(0, ampersand); // poor man's try to remove GET query

                if (p.Length > 60) p = p.Substring(0, 60);
            }
            FileNameTXT.Text = p;
        }


        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            string fullpath = null;
            try
            {
                string name = FileNameTXT.Text;
                // The timestamp uses hyphens rather than colons so it can be used as a file name.
                if (string.IsNullOrEmpty(name)) name = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"); // If no name supplied, use date

                // clean name
                if (cHelperFiles.ContainsInvalidFilenameCharacters(name))
                {
                    MyEventAggregator.LogMessage2("Cleaned filename from invalid filename characters");
                    name = cHelperFiles.GetFileNameClean(name);
                }
                // The 200-character cap applies before any extension is appended.
                if (name.Length > 200) name = name.Substring(0, 200);

                fullpath = Alphaleonis.Win32.Filesystem.Path.Combine(_destDir, name);

                Button btn = sender as Button;

                // A Tag matching no case does nothing, yet the popup still closes with the
                // extensionless path.
                switch (btn.Tag as String)
                {
                    case "Text":
                        fullpath += ".txt";
                        // An existing file stops the save without closing the popup, so the user
                        // can change the name and retry.
                        if (cHelperFiles.FileOrFolderExists(fullpath))
                        {
                            MyEventAggregator.LogError2(Properties.Resources.MSG_E_FileAlreadyExists);
                            return;
                        }
                        Alphaleonis.Win32.Filesystem.File.WriteAllText(fullpath, _text);
                        MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_ClipboardTextPasted, fullpath);
                        break;

                    case "URL":
                        fullpath += ".url";
                        if (cHelperFiles.FileOrFolderExists(fullpath))
                        {
                            MyEventAggregator.LogError2(Properties.Resources.MSG_E_FileAlreadyExists);
                            return;
                        }
                        // The shortcut is built from the folder and bare name, so the existence
                        // check above relies on it ending up at name plus ".url".
                        cHelperFiles.CreateShortcutFromUrl(_destDir, _text, name);

                        break;
                    case "Download":
                        // as we don't know the file name, don't check for already existing
                        bool bDownloadSuccess = WebHelper.DownloadAsFile(_text, fullpath);
                        if (!bDownloadSuccess) return;

                        break;
                    case "Video":
                        // The video and audio downloaders only get the folder, so the selected
                        // path is still the bare name.
                        VideoDownload.Download(_text, _destDir);
                        break;
                    case "Audio":
                        VideoDownload.DownloadAudio(_text, _destDir);
                        break;
                    default:
                        break;
                }


            }
            catch (Exception ex)
            {
                // Any failure is recorded and logged, and the popup stays open.
                Telemetry.TrackException(ex);
                MyEventAggregator.LogException(ex);
                return;
            }

            SuccessClosePopup(new PopupAction() { action = PopupActions.SelectItem, fullPath = fullpath });

        }


        /// <summary>
        /// Focuses the name box with its text selected, so typing replaces the suggested name.
        /// </summary>
        public void FocusMainTextBox()
        {
            FileNameTXT.Focus();
            FileNameTXT.SelectAll();
        }


        void SuccessClosePopup(PopupAction popupAction)
        {
            if (response != null)
                response.Invoke(true, popupAction);
            if (popupParent != null) popupParent.IsOpen = false;
        }



        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            PopupEscPressed();
        }

        void PopupEscPressed()
        {
            PopupAction popupAction = new PopupAction() { action = PopupActions.FocusCaller };
            if (response != null)
                response.Invoke(false, popupAction);
            if (popupParent != null) popupParent.IsOpen = false;
        }

        private void HelpDownload_Click(object sender, RoutedEventArgs e)
        {
            string msg = "Experimental feature![NEWLINE]Attempts to download as file[NEWLINE]Must be a public link (not email attachment or other files requiring authentication)[NEWLINE]No cancellation![NEWLINE]If pointing to a website it will download only main HTML, not full webpage[NEWLINE]Program doesn't scan for viruses, so use with causion!";
            SimpleMessageBox win = new SimpleMessageBox(msg, MessageBoxButton.OK, null);
            win.ShowDialog();
        }

        private void HelpYTDLP_Click(object sender, RoutedEventArgs e)
        {
            string msg = "Uses yt-dlp which has to be manually installed. Check Settings🡢Advanced to modify scripts";
            SimpleMessageBox win = new SimpleMessageBox(msg, MessageBoxButton.OK, null);
            win.ShowDialog();
        }
    }


}
