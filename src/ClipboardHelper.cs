/*
 * Wraps the WPF clipboard for a file manager: it copies path lists as formatted text, reads back a
 * path, a file drop list, or text and images, and watches for content worth a notification.
 * Clipboard calls that fail with CLIPBRD_E_CANT_OPEN are retried a few times with short sleeps or
 * delays. When the retries run out, the process that owns the clipboard is looked up so the error
 * can name it. Two static fields carry state between calls. One is a hash of the last text seen,
 * so CheckClipboardForTextOrImage notifies once per change. The other is
 * LastPasteableClipboardContent, which GetClipboardPasteableText fills and
 * ShowClipboardNotificationIfPasteableContentFound reads and clears.
 */
using Alphaleonis.Win32.Filesystem;
using Microsoft.ApplicationInsights;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Vanara.PInvoke;

namespace Melratra
{
    internal static class ClipboardHelper
    {
        /// <summary>
        /// HRESULT raised when another window holds the clipboard open; the retry loops compare
        /// COMException.ErrorCode against it and let every other error escape. unchecked is
        /// required because 0x800401D0 exceeds int.MaxValue and wraps to a negative int.
        /// </summary>
        private const int CLIPBRD_E_CANT_OPEN = unchecked((int)0x800401D0);

        /// <summary>
        /// Formats every path in sc, one per line, and puts the text on the clipboard. Any
        /// exception in the first, retrying attempt is dropped and a direct SetDataObject plus
        /// Flush is tried instead; only that second failure is reported. An empty collection
        /// returns before the clipboard is touched.
        /// </summary>
        public static async Task ClipboardSetPathsAsTextSafe(StringCollection sc, CopyPathFormats pathformat)
        {
            if (sc.Count < 1)
                return;

            var result = string.Empty;

            try
            {
                // The Select projections are lazy, so EnsureLongPath or GetShort83Path actually
                // run inside string.Join below, still within this try. Example: C:\Dir\a.txt
                // becomes "C:\\Dir\\a.txt" with quotes under BackslashBackslashAndQuotes, and
                // C:/Dir/a.txt under Slash.
                IEnumerable<string> pathEntriesToConvert = null;
                switch (pathformat)
                {
                    case CopyPathFormats.Backslash:
                        pathEntriesToConvert = sc.Cast<string>();
                        break;
                    case CopyPathFormats.BackslashAndQuotes:
                        pathEntriesToConvert = sc.Cast<string>().Select(s => $"\"{s}\"");
                        break;
                    case CopyPathFormats.BackslashBackslash:
                        pathEntriesToConvert = sc.Cast<string>().Select(s => s.Replace("\\", "\\\\"));
                        break;
                    case CopyPathFormats.BackslashBackslashAndQuotes:
                        pathEntriesToConvert = sc.Cast<string>().Select(s => $"\"{s.Replace("\\", "\\\\")}\"");
                        break;
                    case CopyPathFormats.SlashAndQuotes:
                        pathEntriesToConvert = sc.Cast<string>().Select(s => $"\"{s.Replace("\\", "/")}\"");
                        break;
                    case CopyPathFormats.Slash:
                        pathEntriesToConvert = sc.Cast<string>().Select(s => s.Replace("\\", "/"));
                        break;
                    case CopyPathFormats.LongPath:
                        pathEntriesToConvert = sc.Cast<string>().Select(s => cHelperFiles.EnsureLongPath(s, false));
                        break;
                    case CopyPathFormats.ShortPath:
                        pathEntriesToConvert = sc.Cast<string>().Select(s => Path.GetShort83Path(s));
                        break;
                }

                result = string.Join(Environment.NewLine, pathEntriesToConvert);

                // A throw from the final unguarded attempt inside skips the success message and
                // falls through to the fallback below.
                await SetTextWithRetries(result);

                MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_PathCopiedToClipboard);
                return;
            }
            catch { }

            try
            {
                // Flush keeps the data on the clipboard after this application exits. This attempt
                // is not retried, so a lock here goes straight to the error reporting.
                Clipboard.SetDataObject(result);
                Clipboard.Flush();
            }
            catch (Exception ex)
            {
                try
                {
                    // Processes named "Idle" or containing "Melratra" are not reported by name.
                    // For those the generic clipboard error below is logged instead.
                    var p = GetProcessLockingClipboard();
                    // A named locking process replaces the generic error with a message carrying
                    // its upper-cased name, and the early return keeps it to one logged error.
                    if (p != null
                        && !string.IsNullOrEmpty(p.ProcessName)
                        && !p.ProcessName.Contains("Melratra")
                        && !p.ProcessName.Equals("Idle"))
                    {
                        MyEventAggregator.LogError2(Properties.Resources.MSG_E_ClipboardUsedByAnotherProcess, p.ProcessName.ToUpper());
                        return;
                    }
                }
                catch (Exception ex2)
                {
                    // A failed lookup goes to telemetry and falls through to the generic error, so
                    // the user still sees one message.
                    Telemetry.TrackException(ex2);
                }
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_ClipboardError, ex.TrimException());
            }
        }

        /// <summary>
        /// GetHashCode of the last clipboard text handled by CheckClipboardForTextOrImage, -1
        /// before any text is seen; an equal hash is treated as unchanged content and logs nothing.
        /// </summary>
        private static int ClipboardOldDataHash = -1;
        private static readonly List<string> listOfVideoSites = new()
        { "youtube.",
          "youtu.be",
          "vimeo.",
          "youku.",
          "tiktok."
        };
        /// <summary>
        /// Null means nothing is pending. The field is left unchanged when new text matches no
        /// category.
        /// </summary>
        internal static PasteableClipboardContent LastPasteableClipboardContent = null;

        /// <summary>
        /// Passes the GetOpenClipboardWindow handle to GetWindowThreadProcessId to find the owner.
        /// A P/Invoke failure returns null, but GetProcessById sits outside the try and throws for
        /// a pid with no running process; every caller wraps this call in its own try.
        /// </summary>
        public static Process GetProcessLockingClipboard()
        {
            uint pid;
            try
            {
                User32.GetWindowThreadProcessId(User32.GetOpenClipboardWindow(), out pid);
            }
            catch
            {
                return null;
            }
            return Process.GetProcessById((int)pid);
        }
        /// <summary>
        /// Returns true only when one of the retried attempts succeeds. It returns false when the
        /// final attempt succeeds, or when anything throws, after reporting the locking process or
        /// the exception text.
        /// </summary>
        public static bool SetTextSafeReportLock(string text)
        {
            try
            {
                return SetTextWithRetriesBlocking(text);
            }
            catch (Exception ex)
            {
                try
                {
                    var p = GetProcessLockingClipboard();
                    if (p != null
                        && !string.IsNullOrEmpty(p.ProcessName)
                        && !p.ProcessName.Contains("Melratra")
                        && !p.ProcessName.Equals("Idle"))
                    {
                        MyEventAggregator.LogError2(Properties.Resources.MSG_E_ClipboardUsedByAnotherProcess, p.ProcessName.ToUpper());
                        return false;
                    }
                }
                catch (Exception ex2)
                {
                    Telemetry.TrackException(ex2);
                }
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_ClipboardError, ex.TrimException());
            }
            return false;
        }

        /// <summary>
        /// Tries SetDataObject up to attemptsCount times, awaiting retryInterval after each
        /// CLIPBRD_E_CANT_OPEN; any other exception leaves at once. With the defaults that is 3
        /// tries and 660 ms of waiting, then a fourth, unguarded call whose exception reaches the
        /// caller and whose success returns false.
        /// </summary>
        private static async Task<bool> SetTextWithRetries(string text, int attemptsCount = 3, int retryInterval = 220)
        {
            while (attemptsCount > 0)
            {
                try
                {
                    Clipboard.SetDataObject(text);
                    return true;
                }
                catch (COMException e) when (e.ErrorCode == CLIPBRD_E_CANT_OPEN)
                {
                }

                attemptsCount--;
                await Task.Delay(retryInterval);
            }
            Clipboard.SetDataObject(text);
            return false;
        }

        /// <summary>
        /// Same loop as SetTextWithRetries but with Thread.Sleep, so with the defaults it can block
        /// the calling thread for 660 ms.
        /// </summary>
        private static bool SetTextWithRetriesBlocking(string text, int attemptsCount = 3, int retryInterval = 220)
        {
            while (attemptsCount > 0)
            {
                try
                {
                    Clipboard.SetDataObject(text);
                    return true;
                }
                catch (COMException e) when (e.ErrorCode == CLIPBRD_E_CANT_OPEN)
                {
                }

                attemptsCount--;
                Thread.Sleep(retryInterval);
            }
            //Let it fail now
            Clipboard.SetDataObject(text);
            return false;
        }
        /// <summary>
        /// Retries CLIPBRD_E_CANT_OPEN 4 times 50 ms apart, 200 ms of sleep in all, before a final
        /// read whose exception reaches the caller.
        /// </summary>
        public static string GetTextSafe(int attemptsCount = 4, int retryInterval = 50)
        {
            while (attemptsCount > 0)
            {
                try
                {
                    return Clipboard.GetText();
                }
                catch (COMException e) when (e.ErrorCode == CLIPBRD_E_CANT_OPEN)
                {
                }
                attemptsCount--;
                Thread.Sleep(retryInterval);
            }
            //Let it fail now
            return Clipboard.GetText();
        }
        /// <summary>
        /// Logs at most one message per new clipboard content. A path message is logged for text
        /// naming an existing item other than currentPath, and a text message when that setting is
        /// on. An image message is logged only when no usable text exists.
        /// </summary>
        public static void CheckClipboardForTextOrImage(string currentPath)
        {
            try
            {
                IDataObject clipboardData = Clipboard.GetDataObject();
                object data = clipboardData.GetData(DataFormats.Text);
                if (data != null
                    && !string.IsNullOrWhiteSpace(data.ToString()))
                {
                    // The hash is stored before the checks below, so text skipped for equalling
                    // currentPath is remembered too and not reported on later calls.
                    int hash = data.GetHashCode();
                    if (hash == ClipboardOldDataHash)
                        return;
                    else
                        ClipboardOldDataHash = hash;

                    var txt = data.ToString();

                    // The 500-character cap keeps long text away from the file system check.
                    if (txt.Length < 500 && cHelperFiles.FileOrFolderExists(txt))
                    {
                        try
                        {
                            // OrdinalIgnoreCase means C:\Temp on the clipboard while c:\temp is
                            // shown logs nothing.
                            if (currentPath?.Equals(txt, StringComparison.OrdinalIgnoreCase) == true)
                                return;
                        }
                        catch { }
                        MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_ClipboardHasPath);
                    }
                    else if (Properties.Settings.Default.ShowNotificationOfTextOnClipboard)
                    {
                        MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_ClipboardHasText);
                    }
                    return;
                }
                // Reached only when text is absent or whitespace; a bitmap read failure is
                // swallowed here and never reaches the outer error log.
                try
                {
                    data = clipboardData.GetData(DataFormats.Bitmap);
                    if (data == null)
                        return;

                    MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_ClipboardHasImage);
                }
                catch { }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error with CheckClipboardForTextOrImage");
            }
        }

        /// <summary>
        /// No retry: any exception, a locked clipboard included, yields an empty string with
        /// fSIType left Unknown.
        /// </summary>
        public static string GetPathFromClipboardOneAttempt(out FSITypes fSIType)
        {
            fSIType = FSITypes.Unknown;

            try
            {
                string s = Clipboard.GetText();
                if (s == null)
                    return string.Empty;

                //just in case
#pragma warning disable CA2000 // İmha edilmiş nesneler
                s = s.Trim('"').Trim('\n').Trim('\r').Trim('\n');
#pragma warning restore CA2000 // İmha edilmiş nesneler

                // AFAIK path length is limited by NTFS by 32767. But what to put here?
                if (s == null || s.Length > 1000 || cHelperFiles.ContainsInvalidPathCharacters(s))
                    return string.Empty;

                // C:\a followed by CRLF arrives here as C:\a after the trims above. Text starting
                // with two backslashes returns empty without any file system call.
                if (s.StartsWith(@"\\"))
                    return string.Empty;

                // The directory check runs first, so a name that exists as a directory is reported
                // as Folder.
                if (cHelperFiles.DirectoryExists(s))
                {
                    fSIType = FSITypes.Folder;
                    return s;
                }
                else if (cHelperFiles.FileExists(s))
                {
                    fSIType = FSITypes.File;
                    return s;
                }
            }
            catch (Exception) { }

            return string.Empty;
        }

        /// <summary>
        /// Text takes priority over images. Text starting with http and containing no space opens
        /// the new-link popup and returns true with createdFile still empty. A blank path, the
        /// setting turned off, no content or a logged failure returns false.
        /// </summary>
        public static bool PasteClipboardTextOrImageInFolder(string path, out string createdFile, FilesListBox flb)
        {
            createdFile = string.Empty;

            if (string.IsNullOrWhiteSpace(path))
                return false;

            if (!Properties.Settings.Default.PasteClipboardTextAsFile)
                return false;

            if (Clipboard.ContainsText())
            {
                try
                {
                    string txt = Clipboard.GetText();

                    //Create a link if the text is an url
#pragma warning disable CA1856 // Birleşik olmayan tanımlayıcının API kullanımı.
                    if (txt.StartsWith("http") && txt.IndexOf(' ') == -1)
                    {
                        flb.PopupForFolderCreate("newlink", flb, path, new StringCollection() { txt });
                        return true;
                    }
#pragma warning restore CA1856 // Birleşik olmayan tanımlayıcının API kullanımı.

                    createdFile = cHelperFiles.CreateFile(path, "txt", txt);

                    MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_ClipboardTextPasted, createdFile);
                    return true;
                }
                catch (Exception ex)
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_ClipboardTextPasteFailed);
                    Log.Error(ex, "Error with PasteClipboardTextOrImageInFolder - Text");
                }
            }
            else if (Clipboard.ContainsImage())
            {
                try
                {
                    BitmapSource image = Clipboard.GetImage();

                    createdFile = cHelperFiles.CreateFile(path, image);

                    MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_ClipboardImagePasted, createdFile);
                    return true;
                }
                catch (Exception ex)
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_ClipboardImagePasteFailed);
                    Log.Error(ex, "Error with PasteClipboardTextOrImageInFolder - Text");
                }
            }

            return false;
        }

        /// <summary>
        /// async void, so callers cannot await it or observe its exceptions; every failure is
        /// handled inside. After 300 ms it reads the text, classifies it, and stores the result for
        /// a later notification.
        /// </summary>
        public static async void GetClipboardPasteableText()
        {
            if (!Properties.Settings.Default.WatchClipboardForPasteableText)
                return;

            var sw = new Stopwatch();
            try
            {
                await Task.Delay(300); // Process raise delay by 300 ms
                sw.Start();
                var txt = Clipboard.GetText(); // This should be fast, under 1ms to 50ms

                // A read slower than 800 ms turns the watch setting off so later calls return at
                // once, yet the text just read is still classified. The message rounds down: 2500
                // ms reads as 2 seconds.
                if (sw.ElapsedMilliseconds > 800)
                {
                    Telemetry.TrackException(new Exception($"It took {sw.ElapsedMilliseconds}ms"));
                    Properties.Settings.Default.WatchClipboardForPasteableText = false;
                    MyEventAggregator.LogError2($"Monitoring Clipboard for paths disabled because some program blocked it for {(int)(sw.ElapsedMilliseconds / 1000)} seconds");
                }

                if (!string.IsNullOrWhiteSpace(txt))
                {
                    // Only drive-letter paths qualify: C:\Temp passes with ':' and '\' at indexes
                    // 1 and 2, while UNC or relative names fail before the file system check.
                    // Length above 3 keeps a bare C:\ out.
                    if (txt.Length > 3
                        && txt.Length < 500   // Don't look for paths in too large strings
                        && txt[1] == ':'
                        && txt[2] == '\\'
                       && cHelperFiles.FileOrFolderExists(txt))
                    {
                        LastPasteableClipboardContent = new() { Content = txt, ContentType = ClipboardPasteableTypes.Path };
                        return;
                    }
                    else if (listOfVideoSites.Any(x => txt.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        LastPasteableClipboardContent = new() { Content = txt, ContentType = ClipboardPasteableTypes.VideoLink };
                        return;
                    }
                    else if (Properties.Settings.Default.ShowNotificationOfTextOnClipboard)
                    {
                        LastPasteableClipboardContent = new() { Content = txt, ContentType = ClipboardPasteableTypes.Text };
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are told apart by message text. Both clipboard errors turn watching off;
                // for a locked clipboard, the locking process name goes to telemetry only while
                // IsNotMoreThan3DaysSinceRelease holds, the same condition that gates reporting
                // other errors.
                if (ex.Message.Contains("CLIPBRD_E_BAD_DATA"))
                {
                    Properties.Settings.Default.WatchClipboardForPasteableText = false;
                    return;
                }
                else if (ex.Message.Contains("CLIPBRD_E_CANT_OPEN"))
                {
                    Properties.Settings.Default.WatchClipboardForPasteableText = false;
                    if (cHelper.IsNotMoreThan3DaysSinceRelease())
                    {
                        try
                        {
                            var p = GetProcessLockingClipboard();
                            if (p != null
                                && !string.IsNullOrEmpty(p.ProcessName)
                                && !p.ProcessName.Contains("Melratra")
                                && !p.ProcessName.Equals("Idle"))
                                Telemetry.TrackEvent("Clipboard Error", new Dictionary<string, string>
                                {
                                    { "Process Name", p.ProcessName }
                                });
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }
                else if (cHelper.IsNotMoreThan3DaysSinceRelease())
                {
                    Telemetry.TrackException(ex);
                }
            }
        }

        /// <summary>
        /// Each stored find is shown once and then cleared. A path equal to the current one returns
        /// before the clear, so it stays pending for a later call with another path.
        /// </summary>
        internal static void ShowClipboardNotificationIfPasteableContentFound(string path)
        {
            if (LastPasteableClipboardContent != null)
            {
                switch (LastPasteableClipboardContent.ContentType)
                {
                    case ClipboardPasteableTypes.Path:
                        if (path?.Equals(LastPasteableClipboardContent.Content, StringComparison.OrdinalIgnoreCase) == true)
                            return;
                        MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_ClipboardHasPath);
                        break;
                    case ClipboardPasteableTypes.VideoLink:
                        MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_ClipboardHasVideoLink, ShortcutManager.GetLocalizedShortcut("PasteFiles"));
                        break;
                    case ClipboardPasteableTypes.Text:
                        // The setting is checked again because it may have changed since the text
                        // was stored.
                        if (Properties.Settings.Default.ShowNotificationOfTextOnClipboard)
                            MyEventAggregator.LogMessage2(Properties.Resources.MSG_I_ClipboardHasText);
                        break;
                }

                LastPasteableClipboardContent = null;
            }
        }

        /// <summary>
        /// Returns false with a null collection when there is no data object or no FileDrop data.
        /// CLIPBRD_E_CANT_OPEN is retried 3 times 100 ms apart; other exceptions reach the caller.
        /// </summary>
        public static bool GetFileDropListWithRetries(out StringCollection fileDropListCollection, out FileOperations operation)
        {
            operation = FileOperations.Copy;
            fileDropListCollection = null;
            int attemptsCount = 3;
            while (attemptsCount > 0)
            {
                try
                {
                    IDataObject iData = Clipboard.GetDataObject();
                    if (iData == null)
                        return false;
                    if (iData.GetData(DataFormats.FileDrop, true) is not string[] fileDrops)
                        return false;

                    fileDropListCollection = [.. fileDrops];
                    string dropEffect = "Preferred DropEffect";
                    if (iData.GetDataPresent(dropEffect))
                    {
                        // Only the first byte of the stored DWORD is read, which holds the Copy,
                        // Move and Link bits. A byte of 2 or 3 has Move and gives Move; 1 or 5
                        // keeps the default Copy.
                        System.IO.MemoryStream dropEffectStream = iData.GetData(dropEffect) as System.IO.MemoryStream;
                        if (dropEffectStream is not null)
                        {
                            DragDropEffects dde = (DragDropEffects)dropEffectStream.ReadByte();
                            if (dde.HasFlag(DragDropEffects.Move))
                                operation = FileOperations.Move;
                        }
                    }
                    return true;
                }
                catch (COMException e) when (e.ErrorCode == CLIPBRD_E_CANT_OPEN)
                {
                    try
                    {
                        // Only the last attempt looks up the locking process. A named one ends the
                        // method at once; otherwise the loop finishes and returns false.
                        if (attemptsCount == 1)
                        {
                            var p = GetProcessLockingClipboard();
                            if (p != null
                                && !string.IsNullOrEmpty(p.ProcessName)
                                && !p.ProcessName.Contains("Melratra")
                                && !p.ProcessName.Equals("Idle"))
                            {
                                MyEventAggregator.LogError2(Properties.Resources.MSG_E_ClipboardUsedByAnotherProcess, p.ProcessName.ToUpper());
                                return false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Telemetry.TrackException(ex);
                    }
                }
                attemptsCount--;
                Thread.Sleep(100);
            }
            return false;
        }
    }
    /// <summary>
    /// Pairs clipboard text with the category GetClipboardPasteableText chose for it, kept in
    /// LastPasteableClipboardContent until shown.
    /// </summary>
    public class PasteableClipboardContent
    {
        public string Content;
        public ClipboardPasteableTypes ContentType;
    }
}
