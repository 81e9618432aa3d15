/*
 * Decides whether this copy of the program runs with Pro features, and stores the result in the
 * application settings. Key strings come from the user or from a license file in the program or
 * settings folder, and VerifyLicenseKeyAndStore routes them to a domain-hash, named-license or
 * hardware-unlock check. Passing keys are written to Settings.Default, which is saved, and the
 * "LicenseWatermark" application resource is cleared. Other helpers grant Pro on an academic
 * network domain, classify the edition and install for commercial use, look for signs of an
 * unlicensed copy, and open the upgrade page. The static _domain field is the only state kept in
 * the class itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Win32;
using Melratra.Properties;
using Serilog;

namespace Melratra.Helpers
{
    /// <summary>
    /// Stateless apart from _domain; every member is static and reads or writes Settings.Default
    /// directly, so callers share one settings object.
    /// </summary>
    internal class LicHelper
    {
        /// <summary>
        /// Win32 success code for the Netapi32 calls; GetJoinedDomainOLD compares against a literal
        /// 0 instead.
        /// </summary>
        private const int ErrorSuccess = 0;

        /// <summary>
        /// Returns an error code and, on success, a buffer allocated by the network API that must
        /// be released with NetApiBufferFree.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int NetGetJoinInformation(string server, out IntPtr domain, out NetJoinStatus status);

        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// Values follow the NETSETUP_JOIN_STATUS order, so the explicit 0 fixes the numbering of
        /// the three members after it.
        /// </summary>
        private enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }

        /// <summary>
        /// Returns the EditionID value from the Windows version key, or the exception text if
        /// reading fails, so callers never get an exception from here.
        /// </summary>
        internal static string GetOSName()
        {
            try
            {
                RegistryKey winKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");

                return (string)winKey.GetValue("EditionID");
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Substring tests mean an edition such as "ProfessionalWorkstation" matches the first
        /// branch and counts as commercial without any domain check.
        /// </summary>
        internal static bool IsCommercialSetting()
        {
            string editionID = GetOSName();
            if (editionID.Contains("Workstation") || editionID.Contains("Server") || editionID.Contains("Enterprise"))
            {
                return true;
            }
            else if (editionID.Contains("Professional"))
            {
                // Plain Professional editions count as commercial only when the machine reports a
                // network domain; with no domain they fall through to false.
                string joined = LicHelper.GetJoinedDomain();
                if (!string.IsNullOrEmpty(joined)) return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the DNS domain from IPGlobalProperties, lowercased so hashes and comparisons built
        /// on it do not depend on case.
        /// </summary>
        internal static string GetJoinedDomain()
        {
            string domain = "";
            try
            {
                // Any failure is swallowed and leaves the empty string, which callers treat as
                // "not joined".
                domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
            catch
            {
            }
            return domain.ToLower();
        }

        /// <summary>
        /// Holds the raw, not lowercased, domain last seen by IsEduDomain; it stays empty until a
        /// non-empty domain has been read.
        /// </summary>
        internal static string _domain = string.Empty;

        /// <summary>
        /// Treats the machine as academic when its domain ends in ".edu", or in ".ac." or ".edu."
        /// followed by exactly two letters; for example "cs.uni.ac.uk" and "net.school.edu.au"
        /// pass, while "school.education" does not.
        /// </summary>
        internal static bool IsEduDomain()
        {
            string domain = "";
            try
            {
                domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                if (!string.IsNullOrEmpty(domain))
                {
                    // Stored before the academic test, so _domain is updated even when the domain
                    // turns out not to be academic.
                    _domain = domain;
                    bool isEduDomain = false;

                    if (domain.EndsWith(".edu", StringComparison.OrdinalIgnoreCase))
                        isEduDomain = true;
                    else if (IsAcademicDomain(domain) || IsAcademicDomainEdu(domain))
                        isEduDomain = true;

                    if (isEduDomain)
                    {
                        // An event is sent only on success, carrying the matched domain as its
                        // value.
                        Telemetry.TrackEvent("EDU",
                          new Dictionary<string, string>
                          {
                  {"EDU license activated", domain}
                          });
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported and the method falls through to false, so an error never
                // grants the academic license.
                Telemetry.TrackException(ex);
            }

            return false;
        }

        /// <summary>
        /// The pattern needs the leading dot, so a bare "ac.uk" without a preceding label does not
        /// match.
        /// </summary>
        private static bool IsAcademicDomain(string domain)
        {
            // Regex pattern for academic domains like "ac.uk"
            string pattern = @"\.ac\.[a-z]{2}$";
            return Regex.IsMatch(domain, pattern, RegexOptions.IgnoreCase);
        }
        private static bool IsAcademicDomainEdu(string domain)
        {
            // Regex pattern for academic domains like "edu.au"
            string pattern = @"\.edu\.[a-z]{2}$";
            return Regex.IsMatch(domain, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Reads the join state through Netapi32 instead of IPGlobalProperties, and returns the
        /// NetBIOS-style domain name only when the status says the machine is joined to a domain.
        /// </summary>
        internal static string GetJoinedDomainOLD()
        {
            int num = 0;
            string domain = null;
            IntPtr ptr = IntPtr.Zero;
            NetJoinStatus status = NetJoinStatus.NetSetupUnknownStatus;
            try
            {
                // A workgroup machine also gets a buffer (holding the workgroup name); it is not
                // returned but is still freed below.
                num = NetGetJoinInformation(null, out ptr, out status);
                if (num == 0)
                {
                    if (status == NetJoinStatus.NetSetupDomainName)
                    {
                        domain = Marshal.PtrToStringAuto(ptr);
                    }
                }
            }
            finally
            {
                // Freeing in finally releases the API buffer even if marshaling throws.
                if (ptr != IntPtr.Zero)
                {
                    NetApiBufferFree(ptr);
                }
            }
            // Maps "no domain" to an empty string so the lowercasing below cannot fail.
            if (domain == null) domain = "";
            return domain.ToLower();
        }

        /// <summary>
        /// Produces a short hash of the lowercased domain via HWDInfo, an empty string when not
        /// joined, or the exception text on failure.
        /// </summary>
        internal static string GetDomainHash()
        {
            try
            {
                string dom = GetJoinedDomain();
                if (!string.IsNullOrEmpty(dom))
                    return HWDInfo.GetHashShort(dom);
                else
                    return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Search order is license.lic then licensekey.lic in the program folder, then the same two
        /// names in the settings folder, which is searched only when nothing was found and it is a
        /// different folder. The first existing file wins and the others are not read.
        /// </summary>
        internal static bool VerifyLicenseFromFile()
        {
            bool isVerified = false;
            try
            {
                string licpath = string.Empty;
                if (cHelperFiles.FileExists(Path.Combine(ResourcesHelper.ProgramDir, "license.lic")))
                {
                    licpath = Path.Combine(ResourcesHelper.ProgramDir, "license.lic");
                }
                else if (cHelperFiles.FileExists(Path.Combine(ResourcesHelper.ProgramDir, "licensekey.lic")))
                {
                    licpath = Path.Combine(ResourcesHelper.ProgramDir, "licensekey.lic");
                }

                if (string.IsNullOrEmpty(licpath) && SettingsManager.AllSettingsDir != ResourcesHelper.ProgramDir)
                {
                    if (cHelperFiles.FileExists(Path.Combine(SettingsManager.AllSettingsDir, "license.lic")))
                    {
                        licpath = Path.Combine(SettingsManager.AllSettingsDir, "license.lic");
                    }
                    else if (cHelperFiles.FileExists(Path.Combine(SettingsManager.AllSettingsDir, "licensekey.lic")))
                    {
                        licpath = Path.Combine(SettingsManager.AllSettingsDir, "licensekey.lic");
                    }
                }
                if (!string.IsNullOrEmpty(licpath))
                {
                    // Open the file for reading with ReadWrite sharing
                    using (FileStream fs = new FileStream(licpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096))
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        // The whole file is passed as one string, so surrounding whitespace or
                        // line breaks become part of the key; an empty file leaves the result
                        // false.
                        string licencetext = sr.ReadToEnd();
                        if (!string.IsNullOrEmpty(licencetext))
                        {
                            isVerified = VerifyLicenseKeyAndStore(licencetext);
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                // A permissions failure is logged and shown to the user, while any other error
                // only goes to telemetry; in both cases the method returns false.
                Log.Error("Error accessing license.lic due to permissions issue. Make sure account that copied file there has the proper access rights. Yuo can also add license from the About dialog, going to Enter License button");
                Telemetry.TrackException(uae);
                MyEventAggregator.LogError2("Error with folder permissions while reading License.lic", "");
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }

            return isVerified;
        }

        /// <summary>
        /// Checks are tried in order: domain hash, named (company) license, then hardware unlock
        /// string; each later check runs only when the earlier ones failed. Keys of 1000 characters
        /// or more skip every check and return false.
        /// </summary>
        internal static bool VerifyLicenseKeyAndStore(string lictext)
        {
            bool res = false;
            // Short keys without a known prefix get "LIC-" added, so "ABC12" becomes "LIC-ABC12"
            // and is then tried as a named license. Keys of 100 characters or more are never
            // prefixed.
            if (lictext.Length < 100 && !lictext.StartsWith("DOMAIN") && (!lictext.StartsWith("LIC-")))
                lictext = "LIC-" + lictext;
            if (lictext.Length < 100 && lictext.StartsWith("DOMAIN"))
            {
                res = CheckIfValidDomain(lictext);
                // The activation key is regenerated whenever the DOMAIN branch runs, whether or
                // not the domain hash matched.
                Settings.Default.ActivationKey = HWDInfo.GenerateUnlockStringPriv();
            }
            if (!res && lictext.Length < 1000 && (lictext.StartsWith("LIC")))
            {
                res = LicHelper2.IsCompanyLicValid(lictext);
                // Only a key accepted by LicHelper2 is stored as NamedLicense; this is the value
                // CheckIfPir later inspects.
                if (res) Settings.Default.NamedLicense = lictext;
            }
            if (!res && lictext.Length < 1000)
            {
                // Runs on the possibly prefixed text, so a short unprefixed key reaches this check
                // as "LIC-" plus the input.
                res = HWDInfo.CheckIDsAgainstUnlockString(lictext);
                if (res)
                {
                    // A 160-character key is stored as the activation key as given; any other
                    // accepted length is replaced by a generated one.
                    if (lictext.Length == 160) // 160
                    {
                        Settings.Default.ActivationKey = lictext;
                    }
                    else
                        Settings.Default.ActivationKey = HWDInfo.GenerateUnlockStringPriv();
                }
            }
            // Any successful path marks the settings as Pro, saves them and clears the watermark;
            // Application.Current must exist, so this has to run inside the WPF application.
            if (res == true)
            {
                Settings.Default.IsPro = true;
                Settings.Default.Save();
                System.Windows.Application.Current.Resources["LicenseWatermark"] = "";
            }
            return res;
        }

        /// <summary>
        /// Same effect as a successful key, plus IsEdu, granted purely from the network domain
        /// test.
        /// </summary>
        internal static bool ActivateIfEdu()
        {
            if (IsEduDomain())
            {
                Settings.Default.ActivationKey = HWDInfo.GenerateUnlockStringPriv();
                Settings.Default.IsPro = true;
                Settings.Default.IsEdu = true;
                Settings.Default.Save();
                System.Windows.Application.Current.Resources["LicenseWatermark"] = "";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes when the encoded SHA-256 hash of the lowercased joined domain appears anywhere
        /// inside the license text, not only at a fixed position. An unjoined machine always fails.
        /// </summary>
        private static bool CheckIfValidDomain(string licString)
        {
            string hash = string.Empty;
            string dom = GetJoinedDomain();
            if (string.IsNullOrEmpty(dom))
                return false;
            hash = HWDInfo.GetEncodedDomainSha256Hash(dom);
            if (licString.Contains(hash)) return true;
            return false;
        }


        /// <summary>
        /// Clears both stored activation keys without saving and without touching IsPro or
        /// NamedLicense.
        /// </summary>
        internal static void ResetAllActivationStrings()
        {
            Settings.Default.ActivationKey = "";
            Settings.Default.ActivationKeyStore = "";
        }
        /// <summary>
        /// Changes only these listed settings and does not call Save, so callers must save to
        /// persist them.
        /// </summary>
        public static void ResetProSettingsToDefault()
        {
            var sets = Settings.Default;

            // Reset each property to its default value
            sets.CommandShell = CommandShells.CMD;
            sets.UseGoogleMaps = false;

            sets.CustomThemePath = "";
            sets.MetaMaxLineCount = 3;
            sets.ShowSubfoldersCount = true;
            sets.InterceptPaste = true;

            sets.ShowFolderBackgroundImage = true;
        }
        #region For Piracy
        internal static bool CheckIfPir()
        {
            // All checks below are case-insensitive substring tests on the executable's folder
            // path or on the stored named license. Any single hit returns true.
            string path = SettingsManager.ExeFolder();

            if (path.IndexOf("Melratra Pro", StringComparison.OrdinalIgnoreCase) != -1)
            {
                // Recursive scan of every file and folder under the install folder. It runs only
                // when the path contains "Melratra Pro".
                string[] entries = Directory.GetFileSystemEntries(path, "*.*", System.IO.SearchOption.AllDirectories);
                // Each keyword is a substring test on the full entry path, so a match in a folder
                // name also counts.
                if (entries.Any(x => x.IndexOf("crack", StringComparison.OrdinalIgnoreCase) >= 0) ||
                    entries.Any(x => x.IndexOf("keygen", StringComparison.OrdinalIgnoreCase) >= 0) ||
                    entries.Any(x => x.IndexOf("kg.exe", StringComparison.OrdinalIgnoreCase) >= 0) ||
                    entries.Any(x => x.IndexOf("kn.exe", StringComparison.OrdinalIgnoreCase) >= 0))
                    return true;
            }
            // These path checks run whatever the folder name, after the scan above.
            if (path.IndexOf("torrent", StringComparison.OrdinalIgnoreCase) != -1)
                return true;
            if (path.IndexOf("crack", StringComparison.OrdinalIgnoreCase) != -1)
                return true;
            if (path.IndexOf("eymaker", StringComparison.OrdinalIgnoreCase) != -1)
                return true;

            if (path.IndexOf("FTUApps", StringComparison.OrdinalIgnoreCase) != -1)
                return true;

            // Exact, case-sensitive match against one specific stored named license.
            if (Settings.Default.NamedLicense == "LIC-YXNkYXNk08DBE265")
                return true;

            if (!string.IsNullOrWhiteSpace(Settings.Default.NamedLicense))
            {
                // Each entry is matched as a substring of the company name, ignoring case, so
                // short entries also catch longer names that contain them.
                string[] blockedList = { "DrZero", 
                    "BreakPoint", "DarKness", "Ray Sample", "MADARA", "sdf", "asd", "qwe", "DaYanZai.Me", 
                    "www.DaYanZai.Me", "Alien", "Freeware", "Kim Example", "www", "OSSSR.com", "JoeSample", "Softtrack" };
                string ss = LicHelper2.GetCompanyNameFromLicString(Settings.Default.NamedLicense);
                if (blockedList.Any(x => (ss.IndexOf(x, StringComparison.OrdinalIgnoreCase) != -1)))
                    return true;


                // The 8-character suffix below needs a longer string; licenses of 12 characters or
                // fewer are only reported to telemetry.
                if (Settings.Default.NamedLicense.Length > 12)
                {
                    string badBatch = @"6EF7E7AB,A2A466B2,360E947D,16FF322A,97543798,ED0D0A60,2811C323,D0166481,F7112D60,329C99E0,C061DCE6,DE8265B5,BFB16464,CA42C68A,23119950,2CF47970,3F0CB596,EE795B65,F9B51413,B2600F48,B853CDA2,F3C8C814,FC5EE3DA,998382C8,51113379,7B4EE183,DA31EBB9,975CEE74,6D6B6C8A,7B725BE7,BCB2F8EA,B5FCEBAE,96D506B2,6B7427FA,02021A3E,00D9ACBF,1FD54A2C,85CEE6CD,2FE85E33,BEAB3B03,FFDCA106,8F0A0920,82FE5771,6D8EBAE6,B4605E36,CB1B3EA5,FAFF4576,5F8E0870,33752767,7F547F50,FD7A3FA3,8B76FB0A,446B0630,93155F97,EE375CB1,7BA59BBD,8EE8CA71,8A8F1C2B,1955BA71,6153A5CF,29CE167C,FBC78D5E,685D8810,4D64E3C9,08DBE265,1E26B515,A120FA4D,B8A99087,D75F4FF9,544949DF,81AC2F7B,B3334198,F9CAD8F6,5DDF3305,5C2529A3,3CF43CB8,9104FB33,139CD5D0,976175E7,2D01D099,6BCD95DD,B3D1B1CE,5A559D00,60E1023C,49F64919,89E08262,D7433671,1FAA2C0C,CDFE40BE,1B285C93,B772438A,D7EA3FA7,7F6F4486,706879C5,43836BE8,4BB6CFEF,B33CEE72,1724F1CB,4B96E99B,ADCB8DA8,E342772E,2DE56BBD,30C9C6CE,E2628AA8,F3380962,7868D869,918FF3A1,831E6350,A551CBE0,9EBF14FA,DA90B76A,CE920045,CC1C1B7A,714E8C7D,B7483820,087779AB,FB075826,11D7D71E,DAEF10FB,6CA970F5,DE6EEAF0,D5FA9C21,D9F68983,F4436BB3,61548EB6,515C089B,64696B71,439BDBA0,4B3EFE35,5CD944C9,644983B8,D537F385,89286573,B2121824,2C849164,C63AC409,271F19F4,E83328F4,931D0DDF,63B84F51,45E42E1B,5A414F8D,CFAD06B5,AD8107CD,1841B6C4,114D2A35,D66C478E,2528B7C5,7FB46313,8E3DA3CF,BCFA3E0E,58015563,0DFBE1C3,B8920D08,2386FD57," +
                        @"A1D9C92A,9EB38C6E,9D3B5D45,97543798,C9120793,B3CD2170,2D8E7A15,1E5B043F,6DBEAB29,C183C1D5,5F26D334,CB48AE14,70DFACED,1B5B769E,02E3F143,0BEB7B93,93650F78,71A40242,24A494C7,09631B79,3CF4C813,FBD9FB36,81E96800,3826FC0D,5A979BE3,0748F416,CE9839C2,BC7BA2D3,E7912721,C7F4DD63,FD4AA064,AA0A7F13,0E26C858,7C7CB449,5C8B6CBF,BB2B4D69,615831A7,DCE69F97,54A6280D,C7AE20AC,D60766BD,7D90E024,BDF8765D,DA90B76A,2B61085E,9EB9AD8E,7E773E18,D320101D,37C36655,7AB80F2F,F02E0C2A,B86891E7,975CEE74,1CE8C247,E1853FF1,1245678C,7D8BD466,1DD13AC9,AACB5B80,81527D12,F22A007E,97BEF3CA,FFD20147,4BF375CB,32C024B1,C7E84CC5,CA30A7B1,69F6A5C1,C59E0626,254AF1F5,47532925,87F739AF,9561EC07,67FC8A73,6B7427FA,F8E994F1,B109AAC9,67D8FD37,1724F1CB,DC2C9641,B64A6517,6E1DF48A,71BFF137,63EB7397,C061DCE6,C116A303,F337BC1C,6C8CCA90,21782248,8DAB7488,1229C9AA,98C57489,75E3F694,CC1E8BB6,1E76F08B,059804C0,916FC58A,18FB58A2,33EE6DBF,2617D8CB,963FEF3F,6A6AEBD0,28E5CA09,3F0CB596,26EFF453,779204D5,EA9E1AF5,01AC7450,4065B4D1,A84D633E,9B0A2B1C,6AA31BF3,D5FCE35C,E0F781C4,315901A2,062B216F,D1C7806E,3A2B2C3D,81863EC0,3FC271CE,21261CE9,72285B5D,BA5B31C1,3979119D,ADB6C7E9,4BB87352,3FDFA8B7,D7433671,D96EC66F,6E914D38,C7A62E82,C57223A1,8E5AB3EA,7D929B57,5C891AA6,7AD4729C,AAC9BBC5,F80FBFE8,0454168F,2B5C87E6,135B1254,E8FB078D,1C56529C,753EEF91,892F313F,ACF6FF85,1D9977A5,A2E330CC,37762513,32B8116C,139CD5D0,1C30E5D2,561AF94F,98BA69E2,D9020E1C,231FDE12,938F0562,457D546B,D30E6C9A,AA77193F,A635B567,AED4CF47,51FD2E28,4EB8FF0A,8C4644CC,17216F5C,46965878,4666B2AE,9ACCE1CF,2FE85E33,97B37AA6,329C99E0,6DFB9642,400FAC48,4F3EE6C2,B89D627D,428359DD,50DE0440,384EA43B,970E5794,24502B1B,680A343C,DF7ECCAB,0E8C3DE2,5156198B,C4DE5D0F,AC22F6E8,8982A2D2,E71A6DD6,02EDA669,2514852D,D3DD2AB7,7E75A1A6,429A3E80,045A4D0A,53A4ED02,E2921F4D,7F71DED5,EA68F92D,7FB46313,83127E7C,D08414FD,0B37B307,C80A60FF,1E26B515,C18C5A75,F56431FD,AD6E8AB1,782E8231,C8B7F1AA,2FDD3BF4,1592B495,A7EFB1BC,CE1F31BA,480B78AC,C351218E,2870ACD5,AB10231C,2654CE5C,1FAA2C0C,831E6350,81FE549D,D5270356,CB2F9FA7,462C15CC,2CF075D7,8C7537ED,A606539B,E4825124,8B71A728,82FE5771,50C102B3,C79AE01D,CCDFE710,AD5CE413,FD77F79E,DD768D90,EC2187D8,D5B6990B,ED0D0A60,00D9ACBF,08D00606,16FF322A,D6F503CE,00D9ACBF,329C99E0,8C0AAFE5,AFB26137,6B7427FA,EDDBCE59,B984518F,1E26B515,E080AC80";
                    // The list keeps duplicate entries; List.Remove drops only the first
                    // occurrence of a value and does nothing when the value is absent.
                    List<string> list = cHelper.CsvToList(badBatch);
                    list.Remove("5DBF0161");
                    list.Remove("D6C885A2");
                    list.Remove("AD915E34");

                    // Takes the last 8 characters, so "LIC-...1234ABCD" yields "1234ABCD";
                    // List.Contains compares case-sensitively, so a lowercase suffix does not
                    // match.
                    string sss2 = Settings.Default.NamedLicense.Substring(Settings.Default.NamedLicense.Length - 8);
                    if (list.Contains(sss2))
                        return true;
                }
                else
                {
                    Telemetry.TrackException(new Exception("Issue with named license of length " + Settings.Default.NamedLicense.Length));
                }
            }
            return false;

        }

        /// <summary>
        /// Chooses the text from the installed OS UI language or the app's Language setting;
        /// Chinese is tested first, so a Chinese OS with Russian app language gives Chinese.
        /// </summary>
        internal static string PrepareMessage()
        {
            string localizedMessage = "";
            try
            {
                string systemCulture = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
                // If the setting is null while the OS is not Chinese, StartsWith throws, the
                // exception is reported, and the English text below is used.
                string appCurCulture = Settings.Default.Language;
                if (systemCulture.StartsWith("zh") || appCurCulture.StartsWith("zh"))
                {
                    localizedMessage = "想一想吧：许多人对服务员的小费超过了合法软件许可的费用，尽管服务员只花了不到一分钟来记录点单和上菜。" +
                        "作为一名独立开发者，我投入了超过10年的时间来开发这个软件，旨在为您提供巨大的价值。" +
                        "盗版软件破坏了这一努力，对其未来的发展和支持产生了影响。" +
                        "通过支持合法的软件实践并购买正版软件，您不仅保护了软件的价值，还确保您使用的版本没有被篡改。" +
                        "这是唯一的方式来确保在破解软件时没有注入恶意代码，保护您的安全并为您提供安心的使用体验。";
                }
                else if (systemCulture.StartsWith("ru") || appCurCulture.StartsWith("ru"))
                {
                    localizedMessage = "Подумайте об этом: многие люди оставляют чаевые официантам больше, чем стоимость законной лицензии на эту программу, хотя официанты тратят всего минуту на принятие заказа и подачу еды. " +
                        "Как единственный разработчик, я вложил более 10 лет в создание этой программы с целью предоставить вам значительную ценность. " +
                        "Пиратство подрывает это усилие, влияя на дальнейшее развитие и поддержку. " +
                        "Поддерживая этические практики использования программного обеспечения и приобретая легальную версию, вы не только сохраняете ее ценность, но и обеспечиваете использование версии, которая не была изменена. " +
                        "Это единственный способ гарантировать, что никто не внедрил вредоносный код при взломе программы, обеспечивая вашу безопасность и даря вам спокойствие.";
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
            // English is the fallback for every other language and for any failure above.
            if (localizedMessage == "")
            {
                localizedMessage = "Think about this: many people tip restaurant waiters more than the cost of a legitimate license for this software, even though the waiters only spend a minute taking orders and serving food. " +
                    "As a solo developer, I've invested over 10 years in creating this software, aiming to provide you with great value. " +
                    "Piracy undermines this effort, impacting its future development and support. " +
                    "By supporting ethical software practices and purchasing the legal version, you not only preserve its value but also ensure that you're running a version that hasn't been tampered with. " +
                    "It's the only way to guarantee that no one has injected malicious code while cracking the software, safeguarding your security and providing you with peace of mind.";
            }
            return localizedMessage;
        }

        internal static string PrepareMessage2()
        {
            string message = "";

            // Uses literal "[NEWLINE]" markers instead of line breaks, the same marker style the
            // update popup text below passes to SimpleMessageBox.
            message = "Warning: It appears the license key was generated by unauthorized means." +
            "[NEWLINE]This could indicate tampering with the program, compromising its integrity and potentially endangering your system and data. " +
            "For your safety, the program will now close. [NEWLINE]" + 
            "Please reinstall from software.example website and purchase a legitimate product key from the main website to continue using the software securely." +
            "[NEWLINE]" + "Please report the unauthorised reseller to support@software.example";

            return message;
        }
        #endregion

        internal static void ShowLicenseUpdatePopup()
        {
            // The text carries both a "[NEWLINE]" marker and a real CRLF at each break.
            string message = "Install Melratra PRO on multiple machines with User-based (Named) license.[NEWLINE]\r\n" +
            "Your current Machine-based license limits your access to a single device. Now it is possible to upgrade to User-based license for the flexibility to license Melratra on multiple devices and new PCs in the future.[NEWLINE]\r\n" +
            "Open page with more information?";

            var mess = new SimpleMessageBox(message, MessageBoxButton.YesNo);
            // ShowDialog returns a nullable bool; only an explicit true opens the page, while
            // false or null (a closed dialog) do nothing.
            var d = mess.ShowDialog();
            if (d == true)
            {
                OpenUpgradeToNamedLicense();
            }
        }

        /// <summary>
        /// With no key given, the stored activation key is appended as the query string; the key is
        /// appended as is, without URL encoding.
        /// </summary>
        internal static void OpenUpgradeToNamedLicense(string key = "")
        {
            string arg;
            if (string.IsNullOrEmpty(key))
            {
                arg = "https://software.example/upgrade-to-named-license.php?" + Settings.Default.ActivationKey;
            }
            else
            {
                arg = "https://software.example/upgrade-to-named-license.php?" + key;
            }
            try
            {
                // Failure to launch the browser is only reported to telemetry, so callers get no
                // error.
                WebHelper.OpenBrowserWithURL(arg);
            }
            catch (Exception ex2)
            {
                Telemetry.TrackException(ex2);
            }
        }

        /// <summary>
        /// Answers true only for a Pro, non-Store install that has an activation key, no named
        /// license, and no valid license file; the checks run in that order and the first match
        /// decides.
        /// </summary>
        internal static bool IsMachineBasedLicensed()
        {
            try
            {
                if (!Settings.Default.IsPro) return false; // not even Pro
                if (MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree) return false; // store user is per user at all times
                if (string.IsNullOrEmpty(Settings.Default.ActivationKey) &&
                        string.IsNullOrEmpty(Settings.Default.ActivationKeyStore)) 
                    return false; // no keys, possibly beta user
                if (!string.IsNullOrEmpty(Settings.Default.NamedLicense)) 
                    return false; // yes Named license so no Machine license installed
                // VerifyLicenseFromFile has side effects: an accepted file rewrites the activation
                // settings, saves them and clears the watermark.
                if (VerifyLicenseFromFile())
                    return false; // license file present applies to all
                return true;
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
            return false;
        }

        /// <summary>
        /// The first five checks are exact, case-sensitive comparisons; the list below is compared
        /// ignoring case through the LINQ Contains overload with a comparer.
        /// </summary>
        internal static bool isBlacklisted(string lic)
        {
            if (lic == "LIC-dHVhbmNtcQ==3A094726")
                return true;
            if (lic == "LIC-cG9udHVzIGxhYWtrb25lbg==F96182FA")
                return true;
            if (lic == "LIC-TWFyaWEgQXJhdWpv6D7DC12C")
                return true;
            if (lic == "LIC-UmljaGFyZCBCbGFja21vbg==18E8BDB8")
                return true;
            if (lic == "LIC-VS1BUFNHTy05SllBMVlHSlo323B00E98")
                return true;

            var blackList = new List<string>()
            {
                "28F521D475497A6AEFC987F4A92AA4FE2AE271C5A0C94A92FF9B2C3BC0979949F28B25A34D7BFCCF0E1AC3DBD1D2ED371B29A1EE2EDFFF84380B204B4A0EB90A8712CFC88E8B99FC202FF56F808C7282",
                "A9386243E49DFA204E5ABD09D6301240481151E1945E61644FA4F0A9CA2E8A60B3C7F7920D836033A48F2E51F8114F0C00D54196CDCBE4AD476A9194B17F0C3989400ED539E7256FAD053E424BE983C1",
                "4D5FC006383BC9AF1C5F73B65364F6C7B58FB04AFA91D1C316D28AD19C5EE3DFF56CF008A0730269E95B3E6E6BA7A31B226D2A262FE74BB276D5EBE22CB832F17B9F00BFDB65726778A3D9EAF1C9154E",
            };
            if (blackList.Contains(lic, StringComparer.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// A company name ending in a period carries the flag, so "Example Ltd." returns true and
        /// "Example Ltd" does not.
        /// </summary>
        internal static bool HasCompanyFlag(string str)
        {
            string companyName = LicHelper2.GetCompanyNameFromLicString(str);
            return companyName.EndsWith(".");
        }

        /// <summary>
        /// The license name sent is read from Settings.Default.NamedLicense, while the name
        /// argument is used only for the flag test.
        /// </summary>
        internal static void ReportLicenseActivation(string name)
        {
            try
            {
                Telemetry.TrackEvent("NamedLicActivated",
                          new Dictionary<string, string>
                          {
                  {"LicName", Settings.Default.NamedLicense}
                          });

                Telemetry.TrackEvent("NamedLicActivatedRuns",
                          new Dictionary<string, string>
                          {
                  {"NumberOfRuns", Settings.Default.NumberOfRuns.ToString()},
                  {"NumberOfCrashes", Settings.Default.NumberOfCrashes.ToString()}
                          });
                // Flushing before telemetry is switched off lets the two events above be sent even
                // for a flagged license.
                Telemetry.Flush();
                if (LicHelper.HasCompanyFlag(name))
                {
                    // Disables telemetry for the process once a flagged company license is
                    // activated; failures anywhere in this method are swallowed.
                    Telemetry._isEnabled = false;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
