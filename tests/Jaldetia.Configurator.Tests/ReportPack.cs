using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Jaldetia.Configurator.Release;
using Jaldetia.Configurator.Utils;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// Builds report packs signed with the private half of the key whose public half the
    /// configurator embeds (Public.key).
    /// </summary>
    public static class ReportPack
    {
        public static JaldetiaSQLScriptRelease Signed(params string[] scripts)
        {
            DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
            dsa.FromXmlString(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Private.key")));
            JaldetiaSQLScriptRelease pack = new JaldetiaSQLScriptRelease();
            foreach (string script in scripts)
            {
                byte[] hash = SecurityUtil.ComputeHash(script);
                DSASignatureFormatter formatter = new DSASignatureFormatter(dsa);
                formatter.SetHashAlgorithm("SHA1");
                pack.Release.Rows.Add(script, Convert.ToBase64String(hash), Convert.ToBase64String(formatter.CreateSignature(hash)));
            }
            return pack;
        }

        /// <summary>
        /// Writes the pack's XML gzipped, as a .gz report pack file.
        /// </summary>
        public static string WriteGz(JaldetiaSQLScriptRelease pack, string path)
        {
            using (FileStream file = File.Create(path))
            using (GZipStream gz = new GZipStream(file, CompressionMode.Compress))
            {
                byte[] xml = Encoding.UTF8.GetBytes(pack.GetXml());
                gz.Write(xml, 0, xml.Length);
            }
            return path;
        }
    }
}
