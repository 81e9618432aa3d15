/*
 * Lets the user type or paste a license key and shows the hardware IDs needed to request one
 * online. The constructor fills in the notice text and any stored key, starts reading hardware IDs
 * on a background task, and reports a joined domain, with an extra message for .edu domains. An
 * entered key is first shape-checked and then verified and stored; the window closes once Settings
 * reports Pro. Two static helpers write, or look for, a license file next to the executable.
 */
using Melratra.Helpers;
using Melratra.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for WindowLicense.xaml
    /// </summary>
    public partial class WindowLicense : Window
    {
        public WindowLicense()
        {
            InitializeComponent();
            Init();

            var myMessage = string.Format(Properties.ResourcesLicensing.TransferLicenseNotice, Properties.ResourcesAbout.UpgradeToUserBasedLicense);
            // Each sentence break becomes a line break, [NEWLINE] tokens become real newlines, and
            // the bold markers are dropped, because the text is shown without formatting.
            myMessage = myMessage
                .Replace(". ", "." + Environment.NewLine)
                .Replace("[NEWLINE]", Environment.NewLine)
                .Replace("[BOLD]", "")
                .Replace("[/BOLD]", "");

            TransferLicenseNoticeTxt.Text = myMessage;

            LicenseKeyTxt.Text = Settings.Default.ActivationKey;

            // Checking Domain names for edu
            var myDomain = LicHelper.GetJoinedDomain();
            if (!string.IsNullOrEmpty(myDomain))
            {
                // Show domain in the license window 
                this.AdditionalDomainInfo.Text = Properties.ResourcesLicensing.VolumeLicenseInfo + Environment.NewLine + myDomain;

                // If the domain ends in EDU, tell them that they are eligible for a FREE license
                // https://support.microsoft.com/en-us/office/get-microsoft-365-education-for-your-school-91286613-d78d-450e-ac3d-c85e4a234901
                if (myDomain.EndsWith(".edu", StringComparison.OrdinalIgnoreCase))
                {
                    // Matching ignores case, so a domain such as "campus.EDU" also gets this
                    // notice.
                    var msg = "Educational domain detected." + "[NEWLINE]"
                            + "Educational institutions can obtain free domain license of Melratra for institution-owned computers." + "[NEWLINE]"
                            + "Ask your system administrator to contact support@vendor.example about the free domain license";
                    var msgbox = new SimpleMessageBox(msg);
                    msgbox.ShowDialog();
                }
            }
        }

        private void GetHWIDs()
        {
            // This runs on a thread-pool thread started by Init. The text box and both buttons can
            // only be touched on the UI thread, hence Dispatcher.Invoke, and the buttons are
            // enabled here only once the IDs are shown.
            var results = HWDInfo.GetIDsString();
            if (Application.Current?.Dispatcher != null)
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    HWDIDTxt.Text = results;
                    CopyBtn.IsEnabled = true;
                    OpenOCStoreBTN.IsEnabled = true;
                });
        }

        public async void Init()
        {

            // The task is not awaited, so the constructor returns at once while the hardware IDs
            // are gathered in the background.
            var fireandforget = Task.Run(() => this.GetHWIDs());

        }

        private string CleanKey(string key)
        {
            // Trim drops outer whitespace, then every CR and LF inside the key is removed, so a
            // key wrapped across lines is joined: " AB\r\nCD " becomes "ABCD".
            var keyCleaned = key.Trim();
            keyCleaned = keyCleaned
                .Replace("\n", "")
                .Replace("\r", "");
            return keyCleaned;
        }

        private void LicenseKeyTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(LicenseKeyTxt.Text))
            {
                // Clearing the box hides any earlier length error and skips verification.
                LicenseLenghtErrorTxt.Visibility = Visibility.Hidden;
                return;
            }

            var cleanedKey = this.CleanKey(LicenseKeyTxt.Text);

            // A key goes on to verification if any one test passes: exactly 160 characters, or a
            // LIC or DOMAIN prefix of any length. For example, "LIC-42" passes, while a
            // 159-character key without either prefix shows the length error.
            if ((cleanedKey.Length != 160) &&
               (!cleanedKey.StartsWith("LIC")) &&
               (!cleanedKey.StartsWith("DOMAIN")))
            {
                LicenseLenghtErrorTxt.Visibility = Visibility.Visible;
                return;
            }
            LicenseLenghtErrorTxt.Visibility = Visibility.Hidden;
            var ret = LicHelper.VerifyLicenseKeyAndStore(cleanedKey);
            if (!ret)
                // Check if a portable license is valid 
                HWDInfo.CheckIfValidPortableLicense();

            // This also sets the IsPro bit
            if (Settings.Default.IsPro)
            {
                // Settings are saved only after a successful key; the thank-you message is shown
                // before the window closes.
                Settings.Default.Save();
                var msg = new SimpleMessageBox(Properties.ResourcesLicensing.DLG_ThankYou);
                msg.ShowDialog();
                Close();
            }
            else
            {
                // A key that passed the shape check but failed both verification and the
                // portable-license check gets the wrong-code message, and the window stays open.
                var msg = new SimpleMessageBox(Properties.ResourcesLicensing.DLG_LicenseCodeWrong);
                msg.ShowDialog();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void HWDIDTxt_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Any key pressed without exactly Control held is swallowed, so the ID box cannot be
            // edited, yet Control shortcuts such as copy still reach it. Ctrl+Shift combinations
            // are swallowed too.
            if(Keyboard.Modifiers != ModifierKeys.Control)
                e.Handled = true;
        }

        private void PasteBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var text = Clipboard.GetText();
                if (string.IsNullOrEmpty(text))
                    return;
                // remove newlines 
                var cleanKey = this.CleanKey(text);
                // This uses the same acceptance rule as LicenseKeyTxt_TextChanged. A clipboard
                // text that fails only shows the length error and leaves the box unchanged.
                if((cleanKey.Length == 160) ||
                   (cleanKey.StartsWith("LIC")) ||
                   (cleanKey.StartsWith("DOMAIN")))
                {
                    LicenseKeyTxt.Text = cleanKey;
                }
                else
                {
                    LicenseLenghtErrorTxt.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
        }

        private void OpenOCStoreBTN_Click(object sender, RoutedEventArgs e)
        {
            // The hardware ID text is appended as the query string, so the page receives the IDs
            // shown in the box.
            var url = "https://vendor.example/license.php?" + this.HWDIDTxt.Text;
            // The launch attempts run in order: the shell's default handler, then the chrome and
            // firefox commands, then the microsoft-edge: protocol. Each later attempt runs only if
            // every earlier one failed.
            var success = false;
            try
            {

                var AdditionalProps = new Dictionary<string, string>
                {
                    { "LicensingPageOpened", "Clicked" }
                };
                Telemetry.TrackEvent("Licensing", AdditionalProps);

                Process.Start(url);
                success = true;
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }

            if (!success)
            {
                try
                {
                    var proc = new Process();
                    proc.StartInfo.UseShellExecute = true;
                    proc.StartInfo.FileName = "chrome";
                    // Quotes are stripped from the address before it is wrapped in quotes, so it
                    // reaches the browser as a single argument.
                    proc.StartInfo.Arguments = "\"" + url.Replace("\"", "") + "\"";
                    proc.Start();
                    success = true;
                }
                catch { }
            }

            if (!success)
            {
                try
                {
                    var proc = new Process();
                    proc = new Process();
                    proc.StartInfo.UseShellExecute = true;
                    proc.StartInfo.FileName = "firefox";
                    proc.StartInfo.Arguments = "\"" + url.Replace("\"", "") + "\"";
                    proc.Start();
                    success = true;
                }
                catch { }
            }

            if (!success)
            {
                try
                {
                    Process.Start("microsoft-edge:" + url);
                    success = true;
                }
                catch { }
            }

            if (!success)
            {
                Telemetry.TrackException(new Exception("Failed with all browsers"));
                // no default browsers found
                try
                {
                    // When no launch worked, the IDs are copied to the clipboard and a message is
                    // shown. If either step throws, the other message, which includes the site
                    // address, is shown instead.
                    ClipboardHelper.SetTextSafeReportLock(HWDIDTxt.Text);
                    MessageBox.Show(Properties.ResourcesLicensing.LicenseSiteOpenError2);
                }
                catch
                {
                    MessageBox.Show(Properties.ResourcesLicensing.LicenseSiteOpenError + Environment.NewLine + "https://vendor.example/license.php");
                }
            }
        }

        private void CopyBtn_Click_1(object sender, RoutedEventArgs e)
        {
            ClipboardHelper.SetTextSafeReportLock(HWDIDTxt.Text);
        }

        internal static bool SaveLicenseStringInProgramFolder(string lic)
        {
            var exeFolder = SettingsManager.ExeFolder();
            // The key is written to LicenseKey.lic next to the executable. If this direct write
            // fails for any reason, an elevated cmd echo is tried instead.
            var licFilePath = System.IO.Path.Combine(exeFolder, "LicenseKey.lic");
            try
            {
                System.IO.File.WriteAllText(licFilePath, lic);
                return true;
            }
            catch { }

            try
            {
                // refuse characters that the command shell would interpret
                if (lic != null && lic.IndexOfAny(new[] { '"', '%', '&', '|', '<', '>', '^', '\r', '\n' }) >= 0)
                {
                    Serilog.Log.Error("License key contains characters that can't be saved");
                    return false;
                }

                ProcessStartInfo proc = new ProcessStartInfo();
                proc.Verb = "runas"; // run elevated
                proc.FileName = "cmd.exe";
                proc.Arguments = "/c echo \"" + lic + "\" > \"" + licFilePath + "\"";
                // Process.Start does not wait, so returning true means the elevated shell was
                // launched, not that the file was written. A declined elevation prompt throws and
                // ends in the catch below.
                Process.Start(proc);

                Serilog.Log.Information("License key saved");

                return true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex.Message);
            }
            return false;
        }

        internal static bool LicenseStringInProgramFolderExists()
        {
            try
            {
                // Either file name counts as present. Any exception is reported to telemetry and
                // treated as no file.
                var exeFolder = SettingsManager.ExeFolder();
                var licFilePath = System.IO.Path.Combine(exeFolder, "LicenseKey.lic");
                if (cHelperFiles.FileExists(licFilePath))
                    return true;

                // license stored in the latest version file
                licFilePath = System.IO.Path.Combine(exeFolder, "License.lic");
                if (cHelperFiles.FileExists(licFilePath))
                    return true;
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
            return false;
        }
    }
}
