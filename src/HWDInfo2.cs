/*
 * Signs byte data with RSA over a SHA-256 digest using PKCS#1 v1.5 padding, and checks such
 * signatures against an XML-encoded public key. FirstTimeGen runs a round trip: it turns a hex
 * string into bytes, signs them with the XML private key text, then passes the same bytes and the
 * signature to VerifySign with the public key text. Keys arrive either as XML strings loaded
 * through FromXmlString or as RSAParameters imported directly. Each helper creates and disposes
 * its own RSA instance, so no key state is shared between calls.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
namespace Melratra
{
    class HWDInfo2
    {


        internal static void FirstTimeGen()
        {

            (RSAParameters publicKey, RSAParameters privateKey) = GenerateKeys(2048);
            

            string publicKeyText = @"<RSAKeyValue><Modulus>wnBVDXojQALALFtsPZ/yQjgs1HA9l1pHufDAZWSItT9bH8X7Y+gM/jOgrRmAw4uQqY6nL/zpTRYEjISLnjf2Uw11Vgj4VbzUDuYpaWlpxgOaq5foFTObAZdlC2huZ/72W1o+RHOg5VVi3gFEvW9BVxAWDkZVnCuEczuS1EG54x0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            string privateKeyText = @"<RSAKeyValue>PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";



            // Each pair of hex digits becomes one byte, so "aabbcc" yields the three bytes 0xAA,
            // 0xBB and 0xCC.
            byte[] test = StringToByteArray("aabbcc");
            byte[] signature = Sign(test, privateKeyText);


            VerifySign(publicKeyText, test, signature);
        }
        /// <summary>
        /// VerifySign hashes the raw bytes with SHA-256 itself and checks the signature against
        /// that digest. It therefore matches signatures made by the byte[] Sign overloads, which
        /// hash the same way before signing.
        /// </summary>
        static private void VerifySign(string pub, byte[] myhash, byte[] signature) 
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.FromXmlString(pub);


                byte[] hash;
                using (SHA256 sha256 = SHA256.Create())
                {
                    hash = sha256.ComputeHash(myhash);
                }

                RSAPKCS1SignatureDeformatter verifier = new RSAPKCS1SignatureDeformatter(rsa);
                // The algorithm name must be set before VerifySignature and must match the name
                // passed to SetHashAlgorithm when signing.
                verifier.SetHashAlgorithm("SHA256");

                bool verified = verifier.VerifySignature(hash, signature);
            }
        }

        /// <summary>
        /// Each even index is taken, and the two characters starting there are parsed as a base-16
        /// byte, so "0aFF" gives {0x0A, 0xFF}. An odd-length string makes the last Substring run
        /// past the end and throw ArgumentOutOfRangeException. A non-hex character makes
        /// Convert.ToByte throw FormatException.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }


        /// <summary>
        /// Exports the same key twice: first without its private parts, then with them (D, P, Q and
        /// the CRT values).
        /// </summary>
        private static (RSAParameters publicKey, RSAParameters privateKey) GenerateKeys(int keyLength)
        {
            using (RSA rsa = RSA.Create())
            {
                string publicKeyText = rsa.ToXmlString(false);
                string privateKeyText = rsa.ToXmlString(true);
                rsa.KeySize = keyLength;

                return (rsa.ExportParameters(false), rsa.ExportParameters(true));
            }


        }

        /// <summary>
        /// The text is encoded as UTF-16 (Encoding.Unicode) before hashing, so the same text
        /// encoded as UTF-8 would hash differently. The returned string is built by
        /// HWDInfo.ByteArrayToHexString from the 32-byte SHA-256 digest.
        /// </summary>
        static private string Sign(string data, string privateKey)
        {
           


            byte[] dataBytes = Encoding.Unicode.GetBytes(data);

            using (RSA rsa = RSA.Create())
            {
                rsa.FromXmlString(privateKey);


               
                byte[] hash;
                using (SHA256 sha256 = SHA256.Create())
                {
                    hash = sha256.ComputeHash(dataBytes);
                }

                RSAPKCS1SignatureFormatter signer = new RSAPKCS1SignatureFormatter(rsa);
                signer.SetHashAlgorithm("SHA256");
                byte[] signature = signer.CreateSignature(hash);

                string signed = HWDInfo.ByteArrayToHexString(hash);
               
                return signed;
            }
        }

        /// <summary>
        /// Loads the private key from XML, then signs the SHA-256 digest of data. The result is as
        /// long as the key modulus, for example 256 bytes for a 2048-bit key.
        /// </summary>
        static private byte[] Sign(byte[] data, string privateKey)
        {
          


            using (RSA rsa = RSA.Create())
            {
                rsa.FromXmlString(privateKey);
                byte[] hash;
                using (SHA256 sha256 = SHA256.Create())
                {
                    hash = sha256.ComputeHash(data);
                }

                RSAPKCS1SignatureFormatter signer = new RSAPKCS1SignatureFormatter(rsa);
                signer.SetHashAlgorithm("SHA256");
                return signer.CreateSignature(hash);
         
            }
        }

        /// <summary>
        /// Does the same work as the XML overload, but takes the key as RSAParameters, such as the
        /// private half returned by GenerateKeys. The parameters must include the private fields
        /// for signing to work.
        /// </summary>
        static private byte[] Sign(byte[] data, RSAParameters privateKey)
        {
            

            using (RSA rsa = RSA.Create())
            {
                rsa.ImportParameters(privateKey);
                byte[] hash;
                using (SHA256 sha256 = SHA256.Create())
                {
                    hash = sha256.ComputeHash(data);
                }

                RSAPKCS1SignatureFormatter signer = new RSAPKCS1SignatureFormatter(rsa);
                signer.SetHashAlgorithm("SHA256");
                return signer.CreateSignature(hash);
          
            }
        }

    }
}
