/*
 * Builds and checks license strings made of "LIC-", then the Base64 of the UTF-8 company name,
 * then the first eight characters of a salted SHA-256 digest of that Base64 text. Validation and
 * name extraction strip the four-character prefix and the eight-character tail to get the Base64
 * part back.
 */
namespace Melratra.Helpers {
    using System;
    using System.IO.Compression;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Class LicHelper2.
    /// </summary>
    internal class LicHelper2 {
        internal static string CreateLicCompanyPriv(string co) {
            string co64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(co));
            // GetHash2Priv adds a fixed salt before hashing, so the same name always gives the
            // same eight characters.
            string co64hash = GetHash2Priv(co64).Substring(0, 8);

            return "LIC-" + co64 + co64hash;
        }

        internal static bool IsCompanyLicValid(string co64WithShortHash) {
            //short hash is 8 long
            if (co64WithShortHash.Length < 20) {
                return false;
            }
            // For "Acme" the Base64 is "QWNtZQ==", giving a 20-character license; Substring(4, 20
            // - 12) takes exactly those eight Base64 characters.
            string co64 = co64WithShortHash.Substring(4, co64WithShortHash.Length - 12);
            string co64shorthash = GetHash2Priv(co64).Substring(0, 8);
            return co64WithShortHash.EndsWith(co64shorthash);
        }

        internal static string GetCompanyNameFromLicString(string co64WithShortHash) {
            //short hash is 8 long
            if (co64WithShortHash.Length < 20) {
                return "Unknown";
            }
            string co64 = co64WithShortHash.Substring(4, co64WithShortHash.Length - 12);
            // Decodes without checking the hash, and malformed Base64 throws FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(co64));
        }

        private static string GetHash2Priv(string s) {
            SHA256 algorithm = new System.Security.Cryptography.SHA256CryptoServiceProvider();
            Byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes("YOUR_LICENSE_SALT/" + s);
            Byte[] originalBytes = algorithm.ComputeHash(encodedBytes);
            return HWDInfo.ByteArrayToHexString(originalBytes);
        }
    }
}
