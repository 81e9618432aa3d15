/*
 * Starts an executable under another account from supplied credentials and returns the started
 * process.
 */
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Melratra
{
    internal static class ProcessHelper
    {
        /// <summary>
        /// Starts the program under the given user's account, with that user's profile loaded.
        /// </summary>
        internal static Process LaunchAsDifferentUser(string exePath, NetworkCredential credential)
        {
            // Credentials take effect only when UseShellExecute is false. An empty domain is
            // passed as null, and the program runs from its own folder.
            var startInfo = new ProcessStartInfo(exePath)
            {
                UseShellExecute = false,
                LoadUserProfile = true,
                UserName = credential.UserName,
                Domain = string.IsNullOrEmpty(credential.Domain) ? null : credential.Domain,
                Password = credential.SecurePassword,
                WorkingDirectory = Path.GetDirectoryName(exePath),
            };
            return Process.Start(startInfo);
        }
    }
}
