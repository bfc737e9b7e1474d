using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using Jaldetia.Configurator.Release;
using Jaldetia.Configurator.DB;

namespace Jaldetia.Configurator.Utils
{
    /// <summary>
    /// Checks signed SQL releases against the public key embedded in the assembly.
    /// </summary>
    public static class SecurityUtil
    {
        /// <summary>
        /// Every row has to pass both checks. The first failure stops the loop, and any rows after
        /// it are not checked.
        /// </summary>
        public static int ValidateRelease(out string message, JaldetiaSQLScriptRelease tds)
        {
            message = string.Empty;
            Encoding enc = Encoding.ASCII;
            string hash = string.Empty;
            string sig = string.Empty;

            //get hash and signature...
            byte[] HashValue = null;
            byte[] SignedHashValue = null;

            string keyFileName = "Public.key";
            Stream keyFile = ResFileUtil.GetStreamFromAssemblyManifestResource(keyFileName);
 
            byte[] keyBytes = new byte[keyFile.Length];
            // One Read call is expected to fill the whole buffer. The key is stored as ASCII XML.
            keyFile.Read(keyBytes, 0, (int)keyFile.Length);
            keyFile.Close();
            DSACryptoServiceProvider DSAalg = new DSACryptoServiceProvider();
            DSAalg.FromXmlString(enc.GetString(keyBytes));
            foreach(JaldetiaSQLScriptRelease.ReleaseRow row in tds.Release.Rows)
            {
                // The script text is hashed as ASCII, so non-ASCII characters hash as "?" and have
                // to be hashed the same way when signed.
                byte[] sqlBytes = ComputeHash(row.SQLScript);

                HashValue = Convert.FromBase64String(row.Hash);
                SignedHashValue = Convert.FromBase64String(row.Signature);
                // Comparing the stored hash with a fresh hash first catches script text that
                // changed after signing.
                if (!row.Hash.Equals(Convert.ToBase64String(sqlBytes)))
                {
                    message = "Hash values do not match.";
                    return RecordStatus.Error;
                }
                // Only the public part of the key is exported, which is all that verification
                // needs.
                bool matches = DSAVerifyHash(HashValue, SignedHashValue, DSAalg.ExportParameters(false), "SHA1");
                if (!matches)
                {
                    message = "Sig does not match hash.";
                    return RecordStatus.Error;
                }
            }
            return RecordStatus.Success;
        }

        /// <summary>
        /// This method reads the key but never checks hash or sig. It always returns Success.
        /// </summary>
        public static int ValidateSignature(out string message, string hash, string sig)
        {
            message = string.Empty;
            string keyFileName = "Public.key";
            Stream keyFile = ResFileUtil.GetStreamFromAssemblyManifestResource(keyFileName);
 
            byte[] keyBytes = new byte[keyFile.Length];
            keyFile.Read(keyBytes, 0, (int)keyFile.Length);
            keyFile.Close();

            return RecordStatus.Success;
        }

         

        /// <summary>
        /// Verifies the DSA signature of a hash.
        /// </summary>
        /// <param name="HashValue">The hash value.</param>
        /// <param name="SignedHashValue">The signed hash value.</param>
        /// <param name="DSAKeyInfo">The DSA key info.</param>
        /// <returns></returns>
        public static bool DSAVerifyHash(byte[] HashValue, byte[] SignedHashValue, DSAParameters DSAKeyInfo, string HashAlg)
        {
            Encoding ASCII = Encoding.ASCII;
            try
            {
                // Create a new DSACryptoServiceProvider object.
                DSACryptoServiceProvider DSAalg = new DSACryptoServiceProvider();

                // Import the key information.
                DSAalg.ImportParameters(DSAKeyInfo);

                // Create a DSASignatureDeformatter object and pass it the 
                // DSACryptoServiceProvider to transfer the key information.
                DSASignatureDeformatter DSADeformatter = new DSASignatureDeformatter(DSAalg);

                // Set the hash algorithm to the agreed upon name.
                DSADeformatter.SetHashAlgorithm(HashAlg);

                // Verify the hash and return the result.
                return DSADeformatter.VerifySignature(HashValue, SignedHashValue);
            }
            catch (CryptographicException)
            {
                return (false);
            }
        }


        /// <summary>
        /// Computes the hash.
        /// </summary>
        /// <param name="fileContents">The file contents.</param>
        /// <returns></returns>
        public static byte[] ComputeHash(string fileContents)
        {
            Encoding ASCII = Encoding.ASCII;
            // Create a new SHA1CryptoServiceProvider object.
            HashAlgorithm hasher = new SHA1CryptoServiceProvider();
            //dump sql string to memory stream for hash...
            return hasher.ComputeHash(ASCII.GetBytes(fileContents));
        }
    }
}
