using System;
using System.Diagnostics;
using Melratra.Properties;
using Serilog;

namespace Melratra
{
    /// <summary>
    /// Downloads the video or the audio of a web page with the external downloader (yt-dlp),
    /// which the user installs. The commands are the VideoDownloadCMD and AudioDownloadCMD
    /// settings; the URL is added to the command, and the download lands in the folder given,
    /// which is the command's working folder.
    /// </summary>
    internal static class VideoDownload
    {
        public static void Download(string url, string folder)
        {
            Run(string.IsNullOrWhiteSpace(Settings.Default.VideoDownloadCMD) ? "yt-dlp" : Settings.Default.VideoDownloadCMD, url, folder);
        }

        public static void DownloadAudio(string url, string folder)
        {
            Run(string.IsNullOrWhiteSpace(Settings.Default.AudioDownloadCMD) ? "yt-dlp -x" : Settings.Default.AudioDownloadCMD, url, folder);
        }

        /// <summary>
        /// Runs in a console window, so the downloader's progress is visible; a failing run is
        /// reported when it ends.
        /// </summary>
        private static void Run(string command, string url, string folder)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo("cmd.exe", "/c " + command + " \"" + cHelperFiles.GetCleanURL(url) + "\"")
                {
                    WorkingDirectory = folder,
                    UseShellExecute = false
                },
                EnableRaisingEvents = true
            };
            process.Exited += (s, e) =>
            {
                if (process.ExitCode != 0)
                {
                    Log.Error("Download with \"" + command + "\" ended with code " + process.ExitCode);
                    MyEventAggregator.LogError2("Download failed (" + command + ", exit code " + process.ExitCode + ")", url);
                }
                process.Dispose();
            };
            process.Start();
        }
    }
}
