using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Serilog;

namespace Melratra
{
    internal static class WebHelper
    {
        /// <summary>
        /// The file name a URL ends in ("report.pdf" for ".../files/report.pdf?x=1"), decoded and
        /// made valid; "" when the URL has no such name.
        /// </summary>
        public static string GetNameFromURL(string url)
        {
            if (!Uri.TryCreate(cHelperFiles.GetCleanURL(url), UriKind.Absolute, out Uri uri) || uri.IsFile)
                return string.Empty;
            string last = uri.Segments.LastOrDefault()?.Trim('/') ?? string.Empty;
            return cHelperFiles.GetPathClean(last);
        }

        /// <summary>
        /// Downloads url into fullPath and waits for it. Failures are reported and give false.
        /// </summary>
        public static bool DownloadAsFile(string url, string fullPath)
        {
            try
            {
                using (var client = new WebClient())
                    client.DownloadFile(cHelperFiles.GetCleanURL(url), fullPath);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Download of " + url + " failed");
                MyEventAggregator.LogError2(ex.TrimException(), "");
                return false;
            }
        }

        /// <summary>
        /// Opens url in the user's default browser.
        /// </summary>
        public static void OpenBrowserWithURL(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not open " + url);
                MyEventAggregator.LogError2(ex.TrimException(), url);
            }
        }
    }
}
