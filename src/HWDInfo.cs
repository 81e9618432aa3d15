using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Melratra.Helpers;
using Melratra.Properties;
using Microsoft.Win32;
using Serilog;

namespace Melratra
{
    /// <summary>
    /// The machine's IDs (hashes of its hardware and Windows identifiers), the machine unlock
    /// check and the licence watermark.
    /// An unlock string is made by the vendor from the machine IDs with a key that is not part of
    /// this program. Without that key no unlock string can be confirmed here, nor made: the check
    /// refuses every string, and the Generate members give none.
    /// </summary>
    internal static class HWDInfo
    {
        private const string NonCommercialWatermark = "NON-COMMERCIAL USE ONLY";

        /// <summary>
        /// A key made afresh for each run; it stands in for the vendor's key in the domain hash.
        /// </summary>
        private static readonly byte[] RunKey = CreateRunKey();

        /// <summary>Upper-case hex, two digits per byte.</summary>
        internal static string ByteArrayToHexString(byte[] bytes)
        {
            var hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                hex.Append(b.ToString("X2"));
            return hex.ToString();
        }

        /// <summary>The first 8 hex digits of the text's SHA-256 (UTF-8).</summary>
        internal static string GetHashShort(string text)
        {
            using (SHA256 sha256 = SHA256.Create())
                return ByteArrayToHexString(sha256.ComputeHash(Encoding.UTF8.GetBytes(text))).Substring(0, 8);
        }

        /// <summary>
        /// The domain's SHA-256 keyed with the licence key, as a domain licence holds it. The
        /// vendor's key is not part of this program, so the key of this run is used: no licence
        /// text holds the result, and every domain licence is refused.
        /// </summary>
        internal static string GetEncodedDomainSha256Hash(string domain)
        {
            using (var hmac = new HMACSHA256(RunKey))
                return ByteArrayToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(domain.ToLowerInvariant())));
        }

        /// <summary>
        /// The machine's identifiers, each with its short hash, one per line.
        /// </summary>
        internal static string GetAllIDs()
        {
            return string.Join(Environment.NewLine, ReadIDs().Select(id => id.Key + ": " + id.Value + " (" + GetHashShort(id.Value) + ")"));
        }

        /// <summary>
        /// The machine IDs as the vendor needs them to make an unlock string: the short hashes
        /// of the machine's identifiers, joined by "-".
        /// </summary>
        internal static string GetIDsString()
        {
            return string.Join("-", ReadIDs().Select(id => GetHashShort(id.Value)));
        }

        /// <summary>
        /// Whether the unlock string unlocks this machine. It can only be confirmed with the
        /// vendor's key, which this program does not hold, so every string is refused.
        /// </summary>
        internal static bool CheckIDsAgainstUnlockString(string unlockString)
        {
            if (string.IsNullOrWhiteSpace(unlockString))
                return false;

            Log.Information("Unlock string of length " + unlockString.Length + " refused: it cannot be confirmed without the vendor's key");
            return false;
        }

        /// <summary>
        /// The unlock string for this machine. Making one needs the vendor's key, which this
        /// program does not hold, so it gives the empty string (no key).
        /// </summary>
        internal static string GenerateUnlockStringPriv()
        {
            Log.Information("No unlock string made: that needs the vendor's key");
            return string.Empty;
        }

        internal static Task<string> GenerateUnlockStringTaskPriv()
        {
            return Task.Run(() => GenerateUnlockStringPriv());
        }

        /// <summary>
        /// Sets Pro by whether a stored activation key unlocks this machine, and the watermark to
        /// match.
        /// </summary>
        internal static void CheckIfValidPortableLicense()
        {
            string key = Settings.Default.ActivationKey;
            string storeKey = Settings.Default.ActivationKeyStore;
            bool isValid = IsValidKey(key) || IsValidKey(storeKey);

            Settings.Default.IsPro = isValid;
            UpdateLicWatermarks();
        }

        private static bool IsValidKey(string key)
        {
            return !string.IsNullOrWhiteSpace(key) && !LicHelper.isBlacklisted(key) && CheckIDsAgainstUnlockString(key);
        }

        /// <summary>
        /// Without Pro, a computer in a commercial setting (see LicHelper.IsCommercialSetting)
        /// shows the non-commercial watermark.
        /// </summary>
        internal static void SetLiceseWatermarkIfCommercial()
        {
            if (!Settings.Default.IsPro && LicHelper.IsCommercialSetting())
                SetWatermark(NonCommercialWatermark);
        }

        /// <summary>
        /// No watermark with Pro; without it, the non-commercial one in a commercial setting.
        /// </summary>
        internal static void UpdateLicWatermarks()
        {
            if (!Settings.Default.IsPro && LicHelper.IsCommercialSetting())
                SetWatermark(NonCommercialWatermark);
            else
                SetWatermark("");
        }

        private static void SetWatermark(string text)
        {
            if (Application.Current == null)
                return;
            DispatcherHelper.RunOnMainThread(() => Application.Current.Resources["LicenseWatermark"] = text);
        }

        /// <summary>
        /// The machine's identifiers by name; one that cannot be read is left out.
        /// </summary>
        private static List<KeyValuePair<string, string>> ReadIDs()
        {
            var ids = new List<KeyValuePair<string, string>>();
            Add(ids, "MachineGuid", ReadMachineGuid);
            Add(ids, "Processor", () => ReadWmi("Win32_Processor", "ProcessorId"));
            Add(ids, "BaseBoard", () => ReadWmi("Win32_BaseBoard", "SerialNumber"));
            Add(ids, "BIOS", () => ReadWmi("Win32_BIOS", "SerialNumber"));
            Add(ids, "SystemVolume", () => ReadWmi("Win32_LogicalDisk WHERE DeviceID='" + Environment.GetEnvironmentVariable("SystemDrive") + "'", "VolumeSerialNumber"));
            return ids;
        }

        private static void Add(List<KeyValuePair<string, string>> ids, string name, Func<string> read)
        {
            try
            {
                string value = read()?.Trim();
                if (!string.IsNullOrEmpty(value))
                    ids.Add(new KeyValuePair<string, string>(name, value));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Reading the machine ID " + name + " failed");
            }
        }

        private static string ReadMachineGuid()
        {
            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = root.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                return key?.GetValue("MachineGuid") as string;
        }

        /// <summary>The property of the first object the query returns.</summary>
        private static string ReadWmi(string classAndCondition, string property)
        {
            using (var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + classAndCondition))
            using (ManagementObjectCollection results = searcher.Get())
            {
                foreach (ManagementBaseObject result in results)
                {
                    using (result)
                        return result[property]?.ToString();
                }
            }
            return null;
        }

        private static byte[] CreateRunKey()
        {
            var key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(key);
            return key;
        }
    }
}
