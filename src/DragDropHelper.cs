/*
 * Turns data dropped onto file list panels and drop lists into file operations, downloaded files,
 * text files or shortcuts, and also writes shell clipboard layouts for outgoing drags.
 * DropToListBox first resolves a destination with GetPathFromDropTarget. It then tries the dropped
 * formats in a fixed order: the FileDrop path list, the FileGroupDescriptor streams (handed to
 * OutlookDrop on its own STA thread), HTML, and plain text. The SaveAllDataContainedInDrop setting
 * decides whether it stops after the first format that works. The static dragStartTime, set
 * through SetDragStartTime, lets it ignore drops that come too soon after a drag starts.
 * GetFilesAsDescriptor, AppendDataObj and CreateShellIDList use the interop structs declared at
 * the top to build FILEGROUPDESCRIPTORW and Shell IDList Array data.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;
using Melratra.Helpers;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.Specialized;
using Serilog;
using Melratra.V4;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using Clipboard = System.Windows.Clipboard;
using Melratra.Properties;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using Newtonsoft.Json.Linq;
using SimpleHelpers;
using System.Threading;
using Melratra;

namespace Melratra
{
    /// <summary>
    /// The class holds only static members. Its state lives in static fields such as dragStartTime
    /// and _isTeracopyInstalled, so every list box in the process shares one copy of it.
    /// </summary>
    class DragDropHelper
    {
        #region Drag shell extensions
        //https://www.vbforums.com/showthread.php?443205-RESOLVED-Retrieving-Windows-shell-drag-and-drop-virtual-filenames-for-Outlook-attachments
        //Also see vanara/csharp drop example
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct FileGroupDescriptor
        {
            /// <summary>
            /// This is the item count that opens a FILEGROUPDESCRIPTOR.
            /// StructToArray(FileGroupDescriptor) writes only this field, and the FileDescriptor
            /// records are written directly after it.
            /// </summary>
            public uint cItems;
            public FileGroupDescriptor(int cItems)
            {
                this.cItems = (uint)cItems;
            }
        }

        /// <summary>
        /// Two sequential 32-bit ints, matching the SIZEL member of the shell FILEDESCRIPTOR, so
        /// that Marshal.SizeOf and StructureToPtr give FileDescriptor the byte layout the shell
        /// reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SIZEL
        {

            public int cx;

            public int cy;

            public SIZEL(int cx, int cy)
            {
                this.cx = cx;
                this.cy = cy;
            }

            public SIZEL(SIZEL o)
            {
                this.cx = o.cx;
                this.cy = o.cy;
            }
        }

        /// <summary>
        /// The same two-int layout as SIZEL, used for the pointl member of FileDescriptor. The
        /// fields keep the names cx and cy, and the SIZEL constructor copies both values across one
        /// to one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct POINTL
        {

            public int cx;

            public int cy;

            public POINTL(int cx, int cy)
            {
                this.cx = cx;
                this.cy = cy;
            }

            public POINTL(SIZEL o)
            {
                this.cx = o.cx;
                this.cy = o.cy;
            }
        }

        /// <summary>
        /// Native shell entry points. CreateShellIDList uses ILCreateFromPath, ILGetSize and ILFree
        /// together: every ID list it creates is measured, copied into a managed array, and then
        /// freed.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHMultiFileProperties", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int SHMultiFileProperties(System.Windows.IDataObject pdtobj, int flags);

        [DllImport("shell32.dll", EntryPoint = "ILCreateFromPath", CharSet = CharSet.Auto)]
        private static extern IntPtr ILCreateFromPath(string path);

        [DllImport("shell32.dll", EntryPoint = "ILFree")]
        private static extern void ILFree(IntPtr pidl);

        [DllImport("shell32.dll", EntryPoint = "ILGetSize")]
        private static extern int ILGetSize(IntPtr pidl);
        #endregion shell
        /// <summary>
        /// Resolves where a drop should land and returns a folder path, or an executable path when
        /// the target item is a program or a shortcut to one. An empty string means the drop cannot
        /// be placed, and DropToListBox then cancels it. When no item is under the cursor, only a
        /// FilesAndFolders panel yields its own current path; every other panel kind returns empty.
        /// </summary>
        private static string GetPathFromDropTarget(FilesListBoxBase lb, ListBoxItem lbi)
        {
            if (lb == null) return string.Empty;
            string finalpath = "";

            // A null lbi means the drop hit empty space in the list rather than an item.
            if (lbi == null)
            {
                if (lb.PanelContains == PanelContentTypes.FilesAndFolders)
                {
                    var flb = (lb as FilesListBox);
                    if (flb?.pPath != null)
                        finalpath = flb.pPath.path;
                }
                else
                    return string.Empty;
            }
            else
            {
                var selectedFile = lbi.Content as FileFolderDataBase;
                if (selectedFile != null)
                {
                    // Only these three item kinds map to a path. Any other FileFolderDataBase kind
                    // leaves finalpath empty, so the drop is cancelled.
                    if (selectedFile.ItemType == FItemTypes.FSI || selectedFile.ItemType == FItemTypes.PathData || selectedFile.ItemType == FItemTypes.Mod)
                    {
                        if (selectedFile.IsFolder)
                            finalpath = selectedFile.FullPath;
                        else
                        {
                            // Returning the program's own path tells DropToListBox to pass the
                            // dropped files to that program instead of copying them into a folder.
                            if (selectedFile.FileType == "exe" || FileTypeHelper.IsExtensionExecutable(selectedFile.FileType))   // droped onto an executable
                                return selectedFile.FullPath;

                            // When GetExecutableFromLnk returns null, control falls through. The
                            // shortcut is then handled like any other file, and the drop goes to
                            // its parent folder.
                            if (selectedFile.FileType == "lnk")   // droped onto a shortcut
                            {
                                var lnkTarget = cHelperFiles.GetExecutableFromLnk(selectedFile.FullPath, true);
                                if (lnkTarget != null)
                                    return lnkTarget; ;
                            }

                            // A plain file gives a target only in a FilesAndFolders panel, where
                            // it stands for its ParentPath. In any other panel type the result
                            // stays empty.
                            if (lb.PanelContains == PanelContentTypes.FilesAndFolders)
                                finalpath = selectedFile.ParentPath;
                        }
                    }
                }
                else
                {
                    // Drives and shares are the only other item contents accepted. Each one gives
                    // its drive path or its folder path, and any other content returns empty.
                    var drive = lbi.Content as DriveData;
                    if (drive != null)
                        finalpath = drive.DrivePath;
                    else
                    {
                        var share = lbi.Content as ShareData;
                        if (share != null)
                            finalpath = share.FolderFullPath;
                        else return string.Empty;
                    }
                }
            }
            return finalpath;
        }

        /// <summary>
        /// Starts at today's midnight. Before the first SetDragStartTime call, the elapsed time
        /// measured in DropToListBox is therefore large, and no drop is rejected as too fast.
        /// </summary>
        static DateTime dragStartTime = DateTime.Today;
        /// <summary>
        /// Record the moment a drag begins. DropToListBox measures from this moment to discard
        /// drags released almost at once.
        /// </summary>
        public static void SetDragStartTime()
        {
            dragStartTime = DateTime.Now;
        }

        /*Workaround for https://github.com/microsoft/microsoft-ui-xaml/issues/9529#ref-pullrequest-2945057690*/
        private static void ParseBinaryContent(MemoryStream binaryContent)
        {
            // The payload is a 4-byte total size followed by the pair table that
            // ParseChromiumWebCustomDataFormat reads. The size value is not checked: everything
            // left in the stream is parsed. Each entry whose key is exactly "attachment" holds a
            // JSON string, which is passed to SaveFileFromChromiumData.
            using (var reader = new BinaryReader(binaryContent))
            {
                // Skip the first 4 bytes (entire payload size)
                int payloadSize = reader.ReadInt32();

                // Read the remaining payload
                byte[] payload = reader.ReadBytes((int)(binaryContent.Length - binaryContent.Position));

                // Deserialize the payload into a Dictionary<string, string>
                var dataMap = ParseChromiumWebCustomDataFormat(payload);

                // Print the parsed data
                foreach (var kvp in dataMap)
                {
                    Console.WriteLine($"Key: {kvp.Key}, Value: {kvp.Value}");
                    if (kvp.Key == "attachment")
                    {
                        string directoryPath = @"C:\asdf";  // Set the path to save the file

                        SaveFileFromChromiumData(directoryPath, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Expects JSON shaped like {"attachmentFile": {"attachmentItemId": base64, "name": file
        /// name}}. A missing id or name returns an error string rather than throwing. Malformed
        /// JSON or malformed base64 still throws, from JObject.Parse or Convert.FromBase64String.
        /// On success it returns the name followed by the bytes read as UTF-8.
        /// </summary>
        public static string SaveFileFromChromiumData(string directoryPath, string content)
        {
            // Parse the content as JSON
            JObject jsonObject = JObject.Parse(content);

            // Extract base64 content from the JSON
            string base64Content = jsonObject["attachmentFile"]?["attachmentItemId"]?.Value<string>();

            if (base64Content == null)
            {
                // Handle the case where base64 content is not found
                return "Error: Base64 content not found in the dropped data.";
            }

            // Extract filename from the JSON
            string filename = jsonObject["attachmentFile"]?["name"]?.Value<string>();

            if (filename == null)
            {
                // Handle the case where filename is not found
                return "Error: Filename not found in the dropped data.";
            }

            // Convert base64 to bytes
            byte[] byteContent = System.Convert.FromBase64String(base64Content);

            // Write bytes to file
            filename = Path.GetFileName(filename);
            // Path.GetFileName has already removed any folder parts from the supplied name, so the
            // write lands directly in directoryPath. File.WriteAllBytes replaces an existing file
            // of that name.
            File.WriteAllBytes(Path.Combine(directoryPath, filename), byteContent);

            // Now, decode the byte content to get readable data
            string decodedContent = System.Text.Encoding.UTF8.GetString(byteContent);
            string decodedContent2 = System.Text.Encoding.UTF32.GetString(byteContent);
            string decodedContent3 = System.Text.Encoding.BigEndianUnicode.GetString(byteContent);
            string decodedContent4 = System.Text.Encoding.Unicode.GetString(byteContent);
            string decodedContent5 = System.Text.Encoding.ASCII.GetString(byteContent);

            // For demonstration purposes, return the decoded content
            string result = $"Filename: {filename}\nDecoded Content:\n{decodedContent}";

            var encoding6 = SimpleHelpers.FileEncoding.DetectFileEncoding(byteContent);
            return result;
        }

        //Works
        public static Dictionary<string, string> ParseChromiumWebCustomDataFormat(byte[] data)
        {
            // The layout is a uint32 pair count followed by that many pairs of length-prefixed
            // UTF-16 strings. For example, a count of 1, then key length 10 with 20 bytes spelling
            // "attachment", then value length n with 2n bytes. A repeated key makes Dictionary.Add
            // throw ArgumentException. A buffer shorter than the counts promise throws
            // EndOfStreamException from the reader.
            Dictionary<string, string> dataMap = new Dictionary<string, string>();

            using (var stream = new MemoryStream(data))
            using (var reader = new BinaryReader(stream, System.Text.Encoding.Unicode))
            {
                uint numPairs = reader.ReadUInt32();
                for (uint i = 0; i < numPairs; i++)
                {
                    string key = ReadString16(reader);
                    string value = ReadString16(reader);
                    dataMap.Add(key, value);
                }
            }

            return dataMap;
        }

        /// <summary>
        /// Reads an int32 character count, then that many characters. The reader was built with
        /// Encoding.Unicode, so each basic-plane character uses two bytes. No terminator or padding
        /// is skipped, so the next string starts right after the last character. A negative count
        /// throws when the array is allocated.
        /// </summary>
        private static string ReadString16(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            char[] charArray = new char[length];
            for (int i = 0; i < length; i++)
            {
                charArray[i] = reader.ReadChar();
            }
            return new string(charArray);
        }

        /// <summary>
        /// This is async void, so callers cannot await it, and an exception that escapes every try
        /// block goes to the dispatcher. Formats are tried in the order FileDrop,
        /// FileGroupDescriptor(W), text/html, Text. A branch that succeeds returns at once, unless
        /// SaveAllDataContainedInDrop is on. In that case the later branches also run and may save
        /// the same content in another form.
        /// </summary>
        public static async void DropToListBox(FilesListBoxBase lb, ListBoxItem lbi, System.Windows.DragEventArgs e)
        {
            TimeSpan diff = DateTime.Now.Subtract(dragStartTime);
            // Example: with a threshold of 300 ms, a drop 120 ms after SetDragStartTime counts as
            // an accidental drag and is ignored with only a status message.
            if (diff.TotalMilliseconds < Melratra.Properties.Settings.Default.DragCancellationThresholdMs)
            {
                MyEventAggregator.LogMessage2(Melratra.Properties.Resources.MSG_I_DragDropCanceledTooFast);
                return;
            }

            if (lb == null) return;

            var finalpath = "";

            // The result may be an executable path rather than a folder. The FileDrop branch
            // checks for that case below and hands the files to the program instead.
            finalpath = GetPathFromDropTarget(lb, lbi);

            if (string.IsNullOrWhiteSpace(finalpath))
            {
                MyEventAggregator.LogMessage2(Melratra.Properties.Resources.MSG_I_DragDropCanceled);

                if (lbi != null)
                    Log.Warning("Drop failed due to drop on " + lbi.Content?.ToString());

                return;
            }

            ShellInit(finalpath);

            var successfullDrop = false;


            // GetFormats(true) also lists formats the data object can convert to. The joined list
            // is only logged here; at the end it is searched for FavoritePath to choose the
            // failure message.
            string[] dataFormat = e.Data.GetFormats(true);
            string dataFormatPreview = string.Join(" | ", dataFormat);
            Log.Information("Data contained in the Drop: " + dataFormatPreview + "; Pref.Op: " + e.Effects.ToString());


            #region Files (from Explorer)
            // FileDrop is skipped when the source also offers application/x-moz-nativeimage. Such
            // drops fall through to the HTML and Text branches instead of using the path list.
            if (e.Data.GetDataPresent(DataFormats.FileDrop) && !e.Data.GetDataPresent("application/x-moz-nativeimage"))
            {
                try
                {
                    string[] filesLocalArr = (string[])e.Data.GetData(DataFormats.FileDrop);
                    var fileCollection = new System.Collections.Specialized.StringCollection();

                    if (filesLocalArr != null)
                    {
                        fileCollection.AddRange(filesLocalArr);
                        // Dropping back into the folder of the first file is refused unless Alt
                        // alone is held. With Alt alone, the context menu is used instead, where
                        // links can still be made. Only the first file's folder is compared,
                        // ignoring case; for example, C:\A\x.txt dropped on C:\a counts as the
                        // same folder.
                        if (finalpath.Equals(Path.GetDirectoryName(filesLocalArr[0]), StringComparison.OrdinalIgnoreCase)
                            && System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Alt)
                        {
                            Log.Warning("Attempt to drop into the same folder");
                            return;
                        }

                        // A target ending in .exe, in any case, hands the whole list to
                        // cHelper.DropFileOntoExe and ends the drop. Other executable extensions
                        // are checked next and go to OpenFilesWithBatOrExecutable.
                        if (finalpath.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                        {
                            cHelper.DropFileOntoExe(filesLocalArr, finalpath);
                            return;
                        }

                        if (FileTypeHelper.IsExtensionExecutable(Path.GetExtension(finalpath)))
                        {
                            cHelper.OpenFilesWithBatOrExecutable(filesLocalArr, finalpath);
                            return;
                        }

                        FileOperations operation;
                        // The rules are checked in this order. If the source allows neither Move
                        // nor All, the operation is Copy. If DragAlwaysMoves is on, it is Move
                        // unless Ctrl is down. If source and target share a root, it is Move
                        // unless Ctrl is down. Across roots, it is Copy unless Shift is down.
                        // Example: C:\a\x.txt onto D:\b has roots C:\ and D:\, so Copy, or Move
                        // with Shift held. Only the first file's root is compared.
                        if (!e.Effects.HasFlag(DragDropEffects.Move) && !e.Effects.HasFlag(DragDropEffects.All))
                            operation = FileOperations.Copy;
                        else if (Melratra.Properties.Settings.Default.DragAlwaysMoves)
                        {
                            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) ||
                                    System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl))
                                operation = FileOperations.Copy;
                            else operation = FileOperations.Move;
                        }
                        else if (Path.GetPathRoot(filesLocalArr[0]) == Path.GetPathRoot(finalpath))
                        {
                            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) ||
                                System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl))
                                operation = FileOperations.Copy;
                            else operation = FileOperations.Move;
                        }
                        else if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) ||
                            System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
                            operation = FileOperations.Move;
                        else operation = FileOperations.Copy;

                        // Logs the chosen operation together with the Ctrl state, read both as raw
                        // key state and through Keyboard.Modifiers.
                        if (Melratra.Properties.Settings.Default.LogDetailedMessages)
                            Log.Information($"Operation {operation}; Ctrl state: {System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl)} {System.Windows.Input.Keyboard.Modifiers.HasFlag(ModifierKeys.Control)} {System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl)} ");

                        var tempFilesQueued = false;
                        if (fileCollection.Count > 0)
                        {
                            //fix for temp file drop not moving; Can't use hardcodec temp folder paths since they may change; Also can*t use Process.name===7zip since this does not catch all 7zip archive drop instances
                            if (fileCollection[0].Contains(@"\Local\Temp\") || fileCollection[0].StartsWith(Path.GetTempPath()) ||
                                (e.Effects == (DragDropEffects.Copy | DragDropEffects.Move) && HelperRegistry.IsPathPartOf7ZipTemp(fileCollection[0])))  // 7zip drop shows:  Copy | Move | Temp, doesn't show Link or Scroll. 
                            {
                                // A temp-file drop skips both the Alt menu and AddFiles.
                                // QueueTempFilesMove receives a separate copy of the list, and the
                                // operation chosen above is not passed to it. The timer measures
                                // how long the queue call blocked; past 8 seconds, a hint is
                                // logged to the user. The registry lookup runs only when the
                                // offered effects are exactly Copy|Move.
                                StringCollection fileCollection2 = new StringCollection();
                                var start = DateTime.Now;
                                foreach (var item in fileCollection)
                                    fileCollection2.Add(item);

                                FileOperationsShell.QueueTempFilesMove(fileCollection2, finalpath, null, null);
                                if ((DateTime.Now - start).TotalSeconds > 8)
                                    MyEventAggregator.LogMessage2("Dropping from 7zip must freeze OC, or 7zip will delete temp files before OC can move them");
                                tempFilesQueued = true;
                            }
                        }

                        if (!tempFilesQueued)
                        {
                            Log.Information($"Dropping {fileCollection.Count} files into {finalpath}");

                            // Alt as the only modifier replaces the default operation with the
                            // menu from CreateDropContextMenu, which offers copy, move, link,
                            // extract and compress choices.
                            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt)
                            {
                                CreateDropContextMenu(fileCollection, finalpath);
                                return;
                            }

                            // Because AddFiles is awaited, the confirmation message with the file
                            // count appears only after AddFiles completes.
                            await FileOperationsHelper.AddFiles(fileCollection, finalpath, operation);
                            MyEventAggregator.LogMessage2(Melratra.Properties.Resources.MSG_I_ShellFileOperationAdded,
               fileCollection.Count.ToString());
                        }

                        // Both the temp-queue path and the normal path reach this line. The
                        // Alt-menu path has already returned.
                        successfullDrop = true;

                        // With SaveAllDataContainedInDrop on, the same drop continues into the
                        // descriptor, HTML and Text branches.
                        if (!Melratra.Properties.Settings.Default.SaveAllDataContainedInDrop)
                            return;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are sorted by substrings of the message and then by HResult, in this
                    // order. A message containing both DV_E_FORMATETC and E_FAIL is therefore
                    // reported as the first. Only the E_FAIL case shows a dialog, and only the
                    // final catch-all sends telemetry.
                    if (ex.Message.Contains("DV_E_FORMATETC"))
                    {
                        MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_InvalidFormatetc);
                    }
                    else if (ex.Message.Contains("E_FAIL"))
                    {
                        MyEventAggregator.LogException(ex.Message);
                        Log.Error(ex, "Drop FileDrop Error");

                        var win = new SimpleMessageBox($"Drop failed with message<br/>{ex.Message}<br/>" +
                                                       "Please report from which program you were dragging and other relevant details to <br/>support@vendor.example" +
                                                       "");
                        win.ShowDialog();
                    }
                    else if (ex.Message.Contains("E_UNEXPECTED"))
                    {
                        MyEventAggregator.LogError2("Program sent invalid data. Please report which program");
                        Log.Error(ex, "Drop FileDrop Error");
                    }

                    // The user may have canceled the process.
                    else if (ex.HResult == unchecked((int)0x80004004))
                    {
                        MyEventAggregator.LogMessage2(Melratra.Properties.Resources.MSG_I_ShellFileOperationUserCancelled);
                    }
                    else if (ex.HResult == unchecked((int)0x8007007A))
                    {
                        MyEventAggregator.LogError2("Program sent invalid data. Please report which program");
                        Log.Error(ex, "Drop FileDrop Error");
                    } else if (ex.Message.Contains("CF_HDROP"))
                    {
                        MyEventAggregator.LogError2("Source program sent invalid data. Please report which program");
                        Log.Error(ex, "Drop FileDrop Error");
                    }
                    else
                    {
                        MyEventAggregator.LogException(ex.Message);
                        Telemetry.TrackException(ex);
                        Log.Error(ex, "Drop FileDrop Error");
                    }
                }
            }
            #endregion files

            #region Files (Outlook)
            // Virtual files, meaning descriptor names plus FileContents streams, are read by
            // OutlookDrop on a new STA thread, which OLE data transfer requires. IsBackground is
            // false, so the process stays alive until the thread finishes. This branch always
            // returns, so the HTML and Text branches and the final failure message are skipped for
            // such drops.
            if (e.Data.GetDataPresent("FileGroupDescriptor") || e.Data.GetDataPresent("FileGroupDescriptorW"))
            {
                System.Threading.Thread thread = new System.Threading.Thread(() =>
                {
                    successfullDrop = OutlookDrop(e, finalpath);
                });
                thread.IsBackground = false;
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                return;
            }
            #endregion Files (Outlook)

            #region Text/Html
            // HTML may arrive either as a string or as a MemoryStream of raw bytes; both forms are
            // handled below.
            if (e.Data.GetDataPresent("text/html"))
            {
                try
                {
                    object html = e.Data.GetData("text/html");
                    string htmlContents = string.Empty;
                    if (html is string)
                        htmlContents = (string)html;
                    else if (html is MemoryStream)
                    {
                        MemoryStream htmlStream = (MemoryStream)html;
                        byte[] buff = new byte[htmlStream.Length];
                        htmlStream.Read(buff, 0, (int)htmlStream.Length);
                        // The encoding is guessed from the second byte. UTF-16LE text made of
                        // ASCII-range characters has a zero there: "<h" is 3C 00 68 00, so buff[1]
                        // is 0 and Unicode is used. As single bytes the same text would be 3C 68,
                        // which falls back to ASCII.
                        if (buff[1] == 0)
                            htmlContents = System.Text.Encoding.Unicode.GetString(buff);
                        else
                            htmlContents = System.Text.Encoding.ASCII.GetString(buff);
                    }

                    var match = new Regex("src=\"([^\"]*)\"").Match(htmlContents);
                    if (match.Success)
                    {
                        var uri = new Uri(match.Groups[1].Value);
                        string filename = uri.ToString().Substring(uri.ToString().LastIndexOf("/") + 1);
                        int filenameQuestionMarkIndex = filename.IndexOf("?");
                        if (filenameQuestionMarkIndex > -1)
                            filename = filename.Substring(0, filenameQuestionMarkIndex);
                        filename = cHelperFiles.GetPathClean(filename);
                        var fullPath = Path.Combine(finalpath, filename);

                        using (WebClient wc = new WebClient())
                        {
                            wc.DownloadFile(uri, fullPath);
                        }
                        // The event is marked handled only after an image download.
                        e.Handled = true;
                    }
                    else if (e.Data.GetDataPresent("Text"))
                    {
                        // HTML without a src attribute falls back to the Text format, which
                        // CreateFile saves as a .txt file in finalpath.
                        var uri = (string)e.Data.GetData("Text");
                        cHelperFiles.CreateFile(finalpath, "txt", uri);
                    }
                    // This is set even when neither a src attribute nor Text was found, so such a
                    // drop is not reported as failed.
                    successfullDrop = true;

                    if (!Melratra.Properties.Settings.Default.SaveAllDataContainedInDrop)
                        return;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Drop text/html Error");
                }

            }
            #endregion Text/Html

            #region Url
            // Runs when the earlier branches found nothing, or when SaveAllDataContainedInDrop let
            // them continue.
            if (e.Data.GetDataPresent("Text"))
            {
                try
                {
                    var uri = (string)e.Data.GetData("Text");

                    // Create URL Shortcut
                    if (uri.Contains("http://") || uri.Contains("https://"))
                    {
                        if (Melratra.Properties.Settings.Default.SaveLinkOfDroppedItem)
                            cHelperFiles.CreateShortcutFromUrl(finalpath, uri);

                        var possibleProtocol = uri.Substring(0, 4);
                        if (uri.Length > 7 && uri.Substring(0, 4) == "http")
                        {
                            using (WebClient wc = new WebClient())
                            {
                                var url = cHelperFiles.GetCleanURL(uri);
                                var finalUrl = cHelperFiles.GetFinalURL(url);

                                //download with right extension
                                var filename = finalUrl.Substring(finalUrl.LastIndexOf("/") + 1);

                                int filenameQuestionMarkIndex = filename.IndexOf("?");
                                if (filenameQuestionMarkIndex > -1)
                                    filename = filename.Substring(0, filenameQuestionMarkIndex);

                                filename = cHelperFiles.GetPathClean(filename);
                                var ext = Path.GetExtension(filename);
                                var fullpath = Path.Combine(finalpath, filename);
                                if (!string.IsNullOrWhiteSpace(ext))
                                    wc.DownloadFileAsync(new Uri(finalUrl), fullpath);
                            }
                        }
                    }
                    // Create Plaintext File
                    else
                        cHelperFiles.CreateFile(finalpath, "txt", uri);

                    successfullDrop = true;

                    if (!Melratra.Properties.Settings.Default.SaveAllDataContainedInDrop)
                        return;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Drop Text Error");
                }
            }
            #endregion Url

            // Reached when every branch failed, or, with SaveAllDataContainedInDrop on, after all
            // branches ran. The message appears only if none of them succeeded. A FavoritePath
            // format marks a favorites or tab drag, which gets its own hint.
            if (!successfullDrop)
            {
                if (dataFormat.Contains("FavoritePath"))
                    MyEventAggregator.LogMessage2("Favorites and tabs can be only be dropped onto other favorites and tabs ");
                else
                    MyEventAggregator.LogError2("Dropped items didn't contain valid data");
            }
        }

        /// <summary>
        /// Saves virtual files into destinationDir. Each stream is first written to a hidden
        /// staging folder, and the files are then queued with
        /// FileOperationsShell.QueueTempFilesMove under their descriptor names. The staging folder
        /// is a random subfolder of the destination, so the later move stays on one volume.
        /// Destinations starting with c: use the system temp folder instead. Returns true when the
        /// first path queued at least one file.
        /// </summary>
        private static bool OutlookDrop(System.Windows.DragEventArgs e, string destinationDir)
        {
            MyEventAggregator.LogMessage2(Melratra.Properties.Resources.MSG_I_DropFileContentsStarted);
            // Get the array of filenames via FileGroupDescriptor

            bool successfullDrop = true;
            // The ANSI descriptor name is the default. It is switched to the W form when that is
            // present, and the fallback later uses it to read the raw descriptor.
            string descriptorName = "FileGroupDescriptor";
            string tmpdir = Path.Combine(destinationDir, cHelperFiles.GetRandomTempDirForDrop());
            if (destinationDir.ToLower().StartsWith("c:"))
                tmpdir = Path.Combine(Path.GetTempPath(), cHelperFiles.GetRandomTempDirForDrop());
            DirectoryInfo disInfo = new DirectoryInfo(tmpdir);
            try
            {
                // Checked before anything is created on disk. A missing destination returns false,
                // and the cleanup below is then skipped.
                if (!cHelperFiles.DirectoryExists(destinationDir))
                    return false;

                Directory.CreateDirectory(tmpdir);
                disInfo.Attributes |= System.IO.FileAttributes.Hidden;
                // OutlookDataObject wraps the drag data. Its GetData supplies the name array and
                // the per-file streams used below.
                OutlookDataObject ido = new OutlookDataObject(e.Data);

                //fail safe - files should always be dropped onto the same volume as the source of the drop, but that shall save the day

                if (e.Data.GetDataPresent("FileGroupDescriptorW"))
                    descriptorName = "FileGroupDescriptorW";

                // Names and streams are paired by index: filenames[i] belongs with
                // memoryStreamsArray[i].
                var filenames = (string[])ido.GetData(descriptorName);
                try
                {
                    // Any exception in this inner block, including a failed cast of FileContents,
                    // switches to the fallback in the catch below.
                    var memoryStreamsArray = (MemoryStream[])ido.GetData("FileContents");
                    var dscStreamsCollection = new StringCollection();
                    var fileNamesCollection = new StringCollection();

                    // One random prefix is used per drop, and each staged file is named prefix +
                    // "TMP" + index. For example, prefix ab12 gives ab12TMP0, ab12TMP1 and so on.
                    string temporalTempFilename = cHelperFiles.GetRandomTempName() + "TMP";
                    for (int fileIndex = 0; fileIndex < filenames.Length; fileIndex++)
                    {
                        try
                        {
                            string filename = filenames[fileIndex];
                            // Names that are rooted or that climb out with ".." are logged and
                            // skipped, as decided by IsPathInsideFolder.
                            if (!IsPathInsideFolder(destinationDir, filename))
                            {
                                Log.Warning("Dropped file name points outside the drop folder: " + filename);
                                continue;
                            }
                            MemoryStream s1 = memoryStreamsArray[fileIndex];  // outlook attachment

                            string targetTempPath = Path.Combine(tmpdir, temporalTempFilename + fileIndex.ToString());   // temp file
                            string validFilename = filename;  // filename on drop destination
                            FileStream fs = File.Create(targetTempPath);
                            s1.WriteTo(fs);
                            fs.Close();

                            // Message files go to EmailHelper.CreateAsMail first; when it returns
                            // true the item is not queued. The false set here is overwritten after
                            // the loop, where the result becomes whether anything at all was
                            // queued.
                            var ext = cHelperFiles.GetExtension(filename, false);
                            if (FileTypeHelper.GetGeneralFileType(ext) == GeneralFileTypes.Message)
                            {
                                if (EmailHelper.CreateAsMail(targetTempPath, destinationDir, ext))
                                {
                                    successfullDrop = false;
                                    continue;
                                }
                            }

                            // The staged path and the final name are stored at the same position
                            // in two parallel collections, so entry k of each describes the same
                            // file.
                            dscStreamsCollection.Add(targetTempPath);
                            fileNamesCollection.Add(validFilename);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one file is logged, and the loop carries on with the
                            // next file.
                            MyEventAggregator.LogException(ex.Message.ToString());
                            successfullDrop = false;
                        }
                    }
                    // Queues every item that was staged. When nothing was staged, nothing is
                    // queued and the temp folder is removed below.
                    if (dscStreamsCollection.Count > 0)
                        FileOperationsShell.QueueTempFilesMove(dscStreamsCollection, destinationDir, fileNamesCollection, tmpdir);
                    successfullDrop = dscStreamsCollection.Count > 0;
                }
                catch
                {
                    // Fallback: the raw descriptor bytes are parsed by FileDescriptorReader, and
                    // the contents are fetched one index at a time.
                    MemoryStream mStreams = (MemoryStream)e.Data.GetData(descriptorName);
                    IEnumerable<FileDescriptorReader.FileDescriptor> fd = FileDescriptorReader.Read(mStreams);

                    int fileIndex = 0;
                    var dscStreamsCollection = new StringCollection();
                    var fileNamesCollection = new StringCollection();

                    string temporalTempFilename = cHelperFiles.GetRandomTempName();

                    foreach (var fileDescriptor in fd)
                    {
                        // fileIndex advances for skipped entries too. It therefore always equals
                        // the descriptor's position, so GetData("FileContents", fileIndex) returns
                        // the matching stream.
                        if (!IsPathInsideFolder(destinationDir, fileDescriptor.FileName))
                        {
                            Log.Warning("Dropped file name points outside the drop folder: " + fileDescriptor.FileName);
                            ++fileIndex;
                            continue;
                        }

                        // Directory entries are created directly in the destination and are not
                        // staged. Only file entries go through the temp folder.
                        if ((fileDescriptor.FileAttributes & System.IO.FileAttributes.Directory) != 0)
                        {
                            // if the is a folder create it
                            string DestinationFolderPath = Path.Combine(destinationDir, fileDescriptor.FileName);
                            Directory.CreateDirectory(DestinationFolderPath);
                        }
                        else
                        {
                            // write the date to disk

                            string fileDiscriptorFilename = fileDescriptor.FileName;

                            MemoryStream mStreamData = ido.GetData("FileContents", fileIndex);

                            string targetTempPath = Path.Combine(tmpdir, temporalTempFilename + fileIndex.ToString());  // temp path of the file from outlook
                            string validFilename = fileDiscriptorFilename;  // filename on drop destination
                            FileStream fs = File.Create(targetTempPath);
                            mStreamData.WriteTo(fs);
                            fs.Close();

                            dscStreamsCollection.Add(targetTempPath);
                            fileNamesCollection.Add(validFilename);
                        }

                        ++fileIndex;
                    }

                    // Queued without checking the count. successfullDrop stays true here unless an
                    // exception reaches the outer catch, so the staging folder is not removed on
                    // this path.
                    FileOperationsShell.QueueTempFilesMove(dscStreamsCollection, destinationDir, fileNamesCollection, tmpdir);
                }
            }
            catch (Exception ex)
            {
                successfullDrop = false;
                if (descriptorName == "FileGroupDescriptor")
                    MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_DropContent, Extensions.TrimException(ex));
                else MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_DropContent, Extensions.TrimException(ex));
            }

            // Removes the staging folder whenever the drop is reported as failed, that is when
            // no staged file was queued.
            if (!successfullDrop)
                FileOperationsShell.RemoveTempFolder(tmpdir);

            return successfullDrop;
        }

        /// <summary>
        /// Returns true only when relativeName is a non-empty, non-rooted name that resolves to a
        /// location below baseDir. An empty baseDir stands for the current directory.
        /// </summary>
        private static bool IsPathInsideFolder(string baseDir, string relativeName)
        {
            if (string.IsNullOrEmpty(relativeName) || Path.IsPathRooted(relativeName))
                return false;
            // The trailing separator stops a sibling folder that shares the prefix from passing.
            // With base D:\Drop the root is D:\Drop\. Then "sub\a.txt" resolves to
            // D:\Drop\sub\a.txt and passes, while "..\Dropx\a.txt" resolves to D:\Dropx\a.txt and
            // fails. The comparison ignores case.
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(string.IsNullOrEmpty(baseDir) ? "." : baseDir, relativeName));
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #region Shell drag&drop
        /// <summary>
        /// Returns the FileContent formatted MemoryStream.
        /// </summary>   
        /// <param name="dataObject">The DataObject you want to check for a FileContent MemoryStream.</param>
        /// <param name="index">The index of the MemoryStream.</param>   
        /// <returns>Returns the FileContent formatted MemoryStream.</returns>
        internal static MemoryStream GetFileContents(System.Windows.Forms.IDataObject dataObject, int index)
        {
            // Casting to the COM IDataObject lets the request set lindex, which picks one file out
            // of a multi-file FileContents format.
            System.Runtime.InteropServices.ComTypes.IDataObject comDataObject = (System.Runtime.InteropServices.ComTypes.IDataObject)dataObject;
            System.Windows.DataFormat dataFormat = System.Windows.DataFormats.GetDataFormat("FileContents");
            if (dataFormat is null) return null;
            System.Runtime.InteropServices.ComTypes.STGMEDIUM medium;
            medium = new System.Runtime.InteropServices.ComTypes.STGMEDIUM();
            // The request accepts both HGLOBAL and ISTREAM, but only an ISTREAM result is
            // converted below; any other medium throws.
            System.Runtime.InteropServices.ComTypes.FORMATETC formatetc = new System.Runtime.InteropServices.ComTypes.FORMATETC()
            {
                cfFormat = (short)dataFormat.Id,
                dwAspect = System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT,
                lindex = index,
                tymed = System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL | System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTREAM,
            };
            // GetData throws a COMException when the source rejects this FORMATETC, for example
            // for an index it does not have.
            comDataObject.GetData(ref formatetc, out medium);

            switch (medium.tymed)
            {
                // Data is stored in a memory stream.
                case System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTREAM:
                    {
                        return GetIStream(medium);
                    }

                default:
                    // GetIStream requires that the handle is a pointer to a COM object.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns an available IStream in a for .NET managed MemoryStream format with the STREAM data in the STGMEDIUM.
        /// </summary>
        /// <param name="medium"></param>
        /// <returns></returns>
        private static MemoryStream GetIStream(System.Runtime.InteropServices.ComTypes.STGMEDIUM medium)
        {
            // GetObjectForIUnknown gives the runtime wrapper its own reference, so the reference
            // carried in the STGMEDIUM is released straight away.
            System.Runtime.InteropServices.ComTypes.IStream comStream = (System.Runtime.InteropServices.ComTypes.IStream)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(medium.unionmember);
            System.Runtime.InteropServices.Marshal.Release(medium.unionmember);

            System.Runtime.InteropServices.ComTypes.STATSTG iStreamInfo;
            iStreamInfo = new System.Runtime.InteropServices.ComTypes.STATSTG();
            // Stat with flag 0 fills cbSize, which becomes the buffer length. The whole stream is
            // then read in one Read call from its current position. IntPtr.Zero means the count of
            // bytes actually read is not returned.
            comStream.Stat(out iStreamInfo, 0);

            //get the size of the data that the IStream represents
            int iStreamSize = (int)iStreamInfo.cbSize;

            // Create an array to store the read data from the comStream.
            byte[] streamData = new byte[iStreamSize];
            // Call Read to retrieve the data.
            comStream.Read(streamData, streamData.Length, IntPtr.Zero);

            // Store it in a MemoryStream
            return new MemoryStream(streamData);
        }

        /// <summary>
        /// Stores a FILEGROUPDESCRIPTORW under "FileGroupDescriptorW": a 4-byte count followed by
        /// one FileDescriptor per path. Only cFileName is set and dwFlags stays 0, so no size, time
        /// or attribute fields are marked valid. The same DataObject that was passed in is
        /// returned.
        /// </summary>
        internal static DataObject GetFilesAsDescriptor(string[] files, ref DataObject data)
        {
            var descriptors = new List<FileDescriptor>();
            var fileNumber = 0;
            foreach (var file in files)
            {
                descriptors.Add(new FileDescriptor { cFileName = file });
                fileNumber += 1;
            }

            var fileGroup = new FileGroupDescriptor(descriptors.Count);
            // arrange 
            var size = Marshal.SizeOf<FileGroupDescriptor>(fileGroup) + (Marshal.SizeOf<FileDescriptor>() * descriptors.Count);
            var m = new MemoryStream(size);
            {
                // The count is written first, then each record in the order of files, which is the
                // layout a reader of the descriptor expects.
                StructToArray(fileGroup, m);

                // write the content into the mem stream
                foreach (var fd in descriptors)
                    StructToArray(fd, m);

                data.SetData("FileGroupDescriptorW", m);
                return data;
            }
        }

        /// <summary>
        /// Writes only the count, as four bytes in machine byte order, which is little-endian on
        /// Windows.
        /// </summary>
        private static void StructToArray(FileGroupDescriptor @struct, Stream stream)
        {
            stream.Write(BitConverter.GetBytes(@struct.cItems), 0, 4);
        }

        private static void StructToArray(FileDescriptor @struct, Stream stream)
        {
            // The struct is marshaled into a pinned managed buffer and the bytes are copied to the
            // stream. The pin is released in finally even if marshaling throws. With CharSet.Auto
            // on Windows, cFileName becomes 260 UTF-16 characters, matching the W descriptor.
            int size = Marshal.SizeOf(@struct);
            byte[] arr = new byte[size];

            var arrPtr = GCHandle.Alloc(arr, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(@struct, arrPtr.AddrOfPinnedObject(), true);
                stream.Write(arr, 0, arr.Length);
            }
            finally
            {
                arrPtr.Free();
            }
        }

        /// <summary>
        /// The field order mirrors the shell FILEDESCRIPTOR. cFileName is an inline buffer of
        /// MAX_PATH characters, so the marshaler truncates longer names.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct FileDescriptor
        {
            public FileDescriptorFlags dwFlags;
            public Guid clsid;
            public SIZEL sizel;
            public POINTL pointl;
            public System.IO.FileAttributes dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
        }

        /// <summary>
        /// Bit values for FileDescriptor.dwFlags. Each bit marks one group of FileDescriptor fields
        /// as holding data.
        /// </summary>
        [Flags]
        internal enum FileDescriptorFlags : uint
        {
            ClsId = 0x00000001,
            SizePoint = 0x00000002,
            Attributes = 0x00000004,
            CreateTime = 0x00000008,
            AccessTime = 0x00000010,
            WritesTime = 0x00000020,
            FileSize = 0x00000040,
            ProgressUi = 0x00004000,
            LinkUi = 0x00008000,
            // This flag undocumented apparently, but when it is not present Shell is unreliable for some reason.
            Unicode = 0x80000000
        }
        #endregion shell

        /// <summary>
        /// Adds dropped file paths to the collection as PathData. A path is skipped when an item
        /// with an exactly equal, case-sensitive FullPath is already present. The check runs only
        /// against items present before AddRange. A drop without FileDrop yields null here, and the
        /// resulting exception is logged.
        /// </summary>
        public async static void DropToDroplist(FilesObservableCollection AssocitatedCollection, ListBoxItem lbi,
            System.Windows.DragEventArgs e)
        {
            try
            {
                string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
                List<PathData> paths = new List<PathData>();
                foreach (var p in filenames)
                {
                    if (AssocitatedCollection.Any(item => item != null && item.FullPath == p))
                        continue;
                    var pd = new PathData(p, false, true);
                    paths.Add(pd);
                }
                AssocitatedCollection.AddRange(paths);
            }
            catch (Exception ex)
            {
                MyEventAggregator.LogException(ex.Message);
                Log.Error(ex, "Drop FileDrop Error");
            }
        }

        #region Paths
        /// <summary>
        /// Same value as the SizeConst of cFileName in FileDescriptor.
        /// </summary>
        public const int MAX_PATH = 260;

        private static void ShellInit(string path)
        {
        }

        /// <summary>
        /// Builds a CIDA ("Shell IDList Array") stream. It holds a count, an offset table for the
        /// root and for each item, an empty root ID list, and then the absolute ID list of each
        /// path. The root list is empty, so each item list is a full path on its own.
        /// </summary>
        private static MemoryStream CreateShellIDList(System.Collections.Specialized.StringCollection filenames)
        {
            int idx = 0;
            var idls = new byte[filenames.Count][];
            foreach (var file in filenames)
            {
                var pidl = ILCreateFromPath(file);
                var idl = ILGetSize(pidl);
                if (pidl != IntPtr.Zero)
                {
                    idls[idx] = new byte[idl];
                    Marshal.Copy(pidl, idls[idx++], 0, idl);
                }
                ILFree(pidl);
            }

            // offset starts past the header: 4 bytes for the count, plus one 4-byte offset for the
            // root and one per file. Example with 2 files: offset is 16. The header holds count 2,
            // the root offset 16, file 1 at 20, and file 2 at 20 plus the first list's size. The
            // root is the int 0 written at byte 16.
            var offset = 4 * (filenames.Count + 2);
            var ida = new MemoryStream();
            var w = new BinaryWriter(ida);
            w.Write(filenames.Count);
            w.Write(offset);
            offset += 4;
            foreach (var idl in idls)
            {
                w.Write(offset);
                offset += idl.Length;
            }
            w.Write(0);
            foreach (var idl in idls)
            {
                w.Write(idl);
            }
            return ida;
        }

        /// <summary>
        /// Adds the Shell IDList Array plus FileName and FileNameW for the given paths. A failure
        /// while building the ID lists is swallowed, so the file-name formats are still set.
        /// autoConvert true lets the data object offer converted forms.
        /// </summary>
        public static void AppendDataObj(DataObject data, StringCollection Files)
        {
            try
            {
                var idListArray = CreateShellIDList(Files);
                data.SetData("Shell IDList Array", idListArray, true);
            }
            catch { }

            data.SetData("FileName", Files, true);
            data.SetData("FileNameW", Files, true);
        }

        /// <summary>
        /// Cached result of TeracopyHelper.IsTeracopyInstalled. It is null until the first Alt-drop
        /// menu and then stays fixed for the rest of the process.
        /// </summary>
        private static bool? _isTeracopyInstalled = null;


        /// <summary>
        /// Builds the Alt-drop menu at the mouse position. Copy and move entries appear only when
        /// the destination differs from the first file's folder. Link and extract entries appear
        /// only for a single file, and compress appears unless the drop is one archive. An empty
        /// menu is reported instead of shown. Each click handler captures fileCollection and
        /// destPath and uses them when clicked.
        /// </summary>
        private static void CreateDropContextMenu(StringCollection fileCollection, string destPath)
        {
            try
            {
                _isTeracopyInstalled ??= TeracopyHelper.IsTeracopyInstalled();
                var ctx = new AcrylicContextMenu();
                ctx.Placement = PlacementMode.MousePoint;

                if (!destPath.Equals(Path.GetDirectoryName(fileCollection[0]), StringComparison.OrdinalIgnoreCase))
                {
                    var copyExplorerItem = new MenuItem();
                    copyExplorerItem.Header = Melratra.Properties.Resources.Menu_Copy ?? "";
                    copyExplorerItem.InputGestureText = "Explorer";
                    copyExplorerItem.Click += (object a, RoutedEventArgs b) =>   // a = sender;  b = RoutedEventArgs
                    {
                        FileOperationsShell.AddFilesShell(fileCollection, destPath, FileOperations.Copy);
                    };



                    ctx.Items.Add(copyExplorerItem);
                    var moveExplorerItem = new MenuItem();
                    moveExplorerItem.Header = Melratra.Properties.Resources.Menu_Move ?? "";
                    moveExplorerItem.InputGestureText = "Explorer";
                    moveExplorerItem.Click += (object a, RoutedEventArgs b) =>   // a = sender;  b = RoutedEventArgs
                    {
                        FileOperationsShell.AddFilesShell(fileCollection, destPath, FileOperations.Move);
                    };
                    ctx.Items.Add(moveExplorerItem);

                    ctx.Items.Add(new Separator());

                    // These entries are added only when the cached check reported TeracopyHelper
                    // as installed.
                    if (_isTeracopyInstalled == true)
                    {
                        var copyTeracopyItem = new MenuItem();
                        copyTeracopyItem.Header = Melratra.Properties.Resources.Menu_Copy ?? "";
                        copyTeracopyItem.InputGestureText = "TeraCopy";
                        copyTeracopyItem.Click += (object a, RoutedEventArgs b) =>   // a = sender;  b = RoutedEventArgs
                        {
                            TeracopyHelper.AddFiles(fileCollection, destPath, "Copy");
                        };
                        ctx.Items.Add(copyTeracopyItem);
                        var moveTeracopyItem = new MenuItem();
                        moveTeracopyItem.Header = Melratra.Properties.Resources.Menu_Move ?? "";
                        moveTeracopyItem.InputGestureText = "TeraCopy";
                        moveTeracopyItem.Click += (object a, RoutedEventArgs b) =>   // a = sender;  b = RoutedEventArgs
                        {
                            TeracopyHelper.AddFiles(fileCollection, destPath, "Move");
                        };
                        ctx.Items.Add(moveTeracopyItem);

                        ctx.Items.Add(new Separator());
                    }

                    var copyTaskmasterItem = new MenuItem();
                    copyTaskmasterItem.Header = Melratra.Properties.Resources.Menu_Copy ?? "";
                    copyTaskmasterItem.InputGestureText = "Taskmaster";
                    copyTaskmasterItem.Click += (object a, RoutedEventArgs b) =>   // a = sender;  b = RoutedEventArgs
                    {
                        // Each Taskmaster click checks the stored terms choice again. Declining
                        // leaves the job unsent.
                        if (TaskmasterTermsAccepted())
                            TaskmasterConnector.SendJob(fileCollection, destPath, FileOperations.Copy);
                    };
                    ctx.Items.Add(copyTaskmasterItem);
                    var moveTaskmasterItem = new MenuItem();
                    moveTaskmasterItem.Header = Melratra.Properties.Resources.Menu_Move ?? "";
                    moveTaskmasterItem.InputGestureText = "Taskmaster";
                    moveTaskmasterItem.Click += (object a, RoutedEventArgs b) =>   // a = sender;  b = RoutedEventArgs
                    {
                        if (TaskmasterTermsAccepted())
                            TaskmasterConnector.SendJob(fileCollection, destPath, FileOperations.Move);
                    };
                    ctx.Items.Add(moveTaskmasterItem);
                }

                if (fileCollection.Count == 1)
                {
                    if (ctx.Items.Count > 0)
                        ctx.Items.Add(new Separator());

                    string fileOne = fileCollection[0];

                    var createShortcutItem = new MenuItem();
                    createShortcutItem.Header = Melratra.Properties.Resources.Menu_DropShortcut ?? "";
                    createShortcutItem.InputGestureText = ".lnk";
                    createShortcutItem.Click += (object a, RoutedEventArgs b) =>   // a = sender;  b = RoutedEventArgs
                    {
                        NewShortcutUC.CreateShortcutOrSoftHardLink(fileOne, destPath, null, ShortcutTypes.Shortcut, out string _);
                    };
                    ctx.Items.Add(createShortcutItem);

                    var createSymLinkItem = new MenuItem();
                    createSymLinkItem.Header = Melratra.Properties.Resources.Menu_DropSymlink ?? "";
                    // The symlink entry is always listed, but it is enabled only when IsPro is
                    // set; in that case a shield mark is added to its label.
                    if (Settings.Default.IsPro)
                        createSymLinkItem.InputGestureText = "🛡 [PRO]";
                    else
                        createSymLinkItem.InputGestureText = "[PRO]";
                    createSymLinkItem.Click += (object a, RoutedEventArgs b) =>   // a = sender;  b = RoutedEventArgs
                    {
                        NewShortcutUC.CreateShortcutOrSoftHardLink(fileOne, destPath, null, ShortcutTypes.SoftLink, out string _);
                    };
                    ctx.Items.Add(createSymLinkItem);
                    createSymLinkItem.IsEnabled = Settings.Default.IsPro;

                    //https://flylib.com/books/en/1.353.1.61/1/
                    //"A hard link cannot be made between files on different logical volumes, 
                    //    or on volumes in a remote file system. This feature is available only for NTFS.. 2000/XP.
                    //A Windows Vista file that was created as an NTFS hard link on Windows XP can be changed 
                    //    and saved normally in Windows Vista.
                    if (!fileOne.StartsWith("\\"))
                    {  //Hardlinks ahve issues if not drive letter

                        // The hard-link entry is offered only for a drive-letter source with the
                        // same first character as destPath, compared case-sensitively, and only
                        // when the source is not an existing directory. Example: C:\a\x.txt onto
                        // C:\b qualifies. D:\b as the target, or \\server\s\x.txt as the source,
                        // does not.
                        if (fileOne[0].Equals(destPath[0]) && !cHelperFiles.DirectoryExists(fileOne))
                        {
                            var createHardLinkItem = new MenuItem();
                            createHardLinkItem.Header = Melratra.Properties.Resources.Menu_DropHardLink ?? "";
                            if (!Settings.Default.IsPro)
                                createHardLinkItem.InputGestureText = "[PRO]";
                            createHardLinkItem.Click += (object a, RoutedEventArgs b) =>   // a = sender;  b = RoutedEventArgs
                            {
                                NewShortcutUC.CreateShortcutOrSoftHardLink(fileOne, destPath, null, ShortcutTypes.HardLink, out string _);
                            };
                            ctx.Items.Add(createHardLinkItem);
                            createHardLinkItem.IsEnabled = Settings.Default.IsPro;
                        }
                    }
                    // Archives are detected by extension alone. Example: D:\in\photos.zip dropped
                    // on E:\out offers extraction into E:\out or into E:\out\photos.
                    if (cHelperFiles.IsArchive(Path.GetExtension(fileOne)))
                    {
                        ctx.Items.Add(new Separator());
                        var extractArchiveHereItem = new MenuItem();
                        extractArchiveHereItem.Header = Melratra.Properties.Resources.Menu_ArchiveExtractHere ?? "";
                        extractArchiveHereItem.Click += (object o, RoutedEventArgs args) =>
                        {
                            // The window is shown first, and only then does Init receive the
                            // archive and the target folder.
                            var win = new WindowExtract();
                            win.Show();
                            win.Init(fileOne, destPath, "");
                        };
                        ctx.Items.Add(extractArchiveHereItem);
                        var extractArchiveHereArchiveItem = new MenuItem();
                        extractArchiveHereArchiveItem.Header =
                            string.Format(Melratra.Properties.Resources.Menu_ArchiveExtractToFolder,
                                            Path.GetFileNameWithoutExtension(fileOne));
                        extractArchiveHereArchiveItem.Click += (object o, RoutedEventArgs args) =>
                        {
                            var win = new WindowExtract();
                            win.Show();
                            win.Init(fileOne, Path.Combine(destPath, Path.GetFileNameWithoutExtension(fileOne)), "");
                        };
                        ctx.Items.Add(extractArchiveHereArchiveItem);

                    }
                }

                if (fileCollection.Count > 0)
                {
                    string oneFile = fileCollection[0];
                    // Compress is offered for several files, or for a single file that is not an
                    // archive.
                    if (fileCollection.Count > 1 || !cHelperFiles.IsArchive(Path.GetExtension(oneFile)))
                    {
                        if (ctx.Items.Count > 0)
                            ctx.Items.Add(new Separator());

                        var compressItem = new MenuItem();
                        compressItem.Header = Melratra.Properties.Resources.Menu_ArchiveCompress ?? "";
                        compressItem.Click += (object o, RoutedEventArgs args) =>
                        {
                            try
                            {
                                // Exceptions from opening the compress window are reported only to
                                // telemetry.
                                var win = new WindowCompress2();
                                win.Init(fileCollection, destPath, null);
                                win.Show();
                            }
                            catch (Exception ex)
                            {
                                Telemetry.TrackException(ex);
                            }
                        };
                        ctx.Items.Add(compressItem);
                    }
                }

                // The disabled placeholder entry and the menu itself appear only when at least one
                // real entry was added.
                if (ctx.Items.Count == 0)
                {
                    MyEventAggregator.LogMessage2("No options for the current source/destination folder combination");
                    return;
                }
                ctx.Items.Add(new Separator());
                var moreOptions = new MenuItem();
                moreOptions.IsEnabled = false;
                moreOptions.Header = "More options soon";
                ctx.Items.Add(moreOptions);
                ctx.ShowMenu(true);
            }
            catch (Exception ex)
            {
                // Any failure while building the menu is only logged, and no menu appears.
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// TaskmasterTermsAccepted is a stored three-way value: 1 means accepted, -1 means declined
        /// for good, and any other value shows the terms dialog.
        /// </summary>
        private static bool TaskmasterTermsAccepted()
        {
            if (Melratra.Properties.Settings.Default.TaskmasterTermsAccepted == 1)
                return true;
            if (Melratra.Properties.Settings.Default.TaskmasterTermsAccepted == -1)
                return false;

            var termsMsg = "⚠ Taskmaster is an advanced replacement for Explorer’s Copy/Move dialogs, " +
                "designed and tested to handle demanding file operations with greater speed and flexibility. " +
                "\r\n" +
                "You can rely on it for:" +
                "\r\n" +
                $"\r\n" +
                $"- Unlimited Path Lengths: Seamlessly copy and move files whose paths exceed 260 characters (as limited in Explorer)." +
                $"\r\n" +
                $"- Timestamp Preservation: Retain original creation, modification, and access dates.\r\n" +
                $"- Configurable Concurrency: Adjust the number of simultaneous file-operation threads to optimize performance.\r\n" +
                $"- High Performance: Experience significant speed improvements over the built-in dialogs.\r\n" +
                $"\r\n" +
                $"Current Limitations\r\n" +
                $"While thoroughly tested, Taskmaster does not yet support:\r\n" +
                $"- Updating Melratra tags or the Windows thumbnail cache\r\n" +
                $"- Undo functionality (only possible through right-click on job)\r\n" +
                $"- Themes or alternate UI languages\r\n" +
                $"- Elevated (“Run as Administrator”) operations\r\n" +
                $"- In-place duplication (copying into the same folder)\r\n" +
                $"- Estimated time-remaining display\r\n" +
                $"\r\n" +
                $"Safety & Responsibility\r\n" +
                $"Taskmaster is still in its experimental stage. We strongly recommend using non-critical or test files initially to verify its behavior in your environment. By proceeding, you acknowledge that the author and distributor assume no liability for any data loss, corruption, or other issues arising from its use.\r\n" +
                $"\r\n" +
                $"Your feedback is invaluable. Please report any bugs or suggestions to Support@vendor.example\r\n" +
                $"\r\n" +
                $"Do you agree to these terms and wish to continue?\r\n";

            var resultBox = new SimpleMessageBox(termsMsg, MessageBoxButton.YesNo);
            // Only a Yes answer is saved, and accepting also turns on ShowTaskmasterButton. A No
            // answer returns false without saving, so the prompt appears again on the next
            // Taskmaster click.
            if (resultBox.ShowDialog() == true)
            {
                Melratra.Properties.Settings.Default.TaskmasterTermsAccepted = 1;
                Melratra.Properties.Settings.Default.ShowTaskmasterButton = true;
                Melratra.Properties.Settings.Default.Save();

                return true;
            }

            return false;
        }
        #endregion Paths
    }
}
