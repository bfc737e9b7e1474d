/*
 * Builds a code release zip for the tests. The constructor fills Files with relative paths and
 * their text, reading install.sql and common_inc_template.xsl from the test data folder.
 * UpgradeInfo composes the manifest XML from CodeVersion, DBVersion, UpdateScripts and
 * FileSystemInfo. WriteZip writes that manifest and every Files entry under JaldetiaRoot/. The zip
 * is built from the field values at the moment WriteZip runs, so callers change fields or remove
 * Files entries first.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// A code release zip as the vendor ships one: JaldetiaRoot\ with UpgradeInfo.xml, the
    /// install and update scripts under db\ and the site files.
    /// </summary>
    public class CodeRelease
    {
        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        /// <summary>
        /// CodeVersion is the code release number (440 beside the 4.4 named in default.asp), while
        /// DBVersion is the schema version in decimal form; both go into the Bundle element.
        /// </summary>
        public decimal CodeVersion = 440;
        public decimal DBVersion = 4.4m;
        /// <summary>
        /// UpdateScripts is raw XML spliced inside DBScripts. The default entry steps the schema
        /// from 4.3 to 4.4 with update_4.4.sql, and an empty string leaves DBScripts with no
        /// entries.
        /// </summary>
        public string UpdateScripts = "<DBScript><FromVer>4.3</FromVer><ToVer>4.4</ToVer><ScriptName>update_4.4.sql</ScriptName></DBScript>";
        /// <summary>
        /// Raw XML placed between DBScripts and PostUGExecs; empty by default, so nothing is added
        /// there.
        /// </summary>
        public string FileSystemInfo = string.Empty;

        public CodeRelease()
        {
            Files["db/install.sql"] = File.ReadAllText(SqlServerFixture.DataFile("install.sql"));
            // The update script sets DBSchemaVersion to 4.4, matching the default DBVersion, and
            // ends its batch with a GO line.
            Files["db/update_4.4.sql"] = "UPDATE Jaldetia_Core_Setting SET DecimalSetting = 4.4 WHERE SettingCode = 'DBSchemaVersion'\nGO\n";
            Files["app/Web.config"] = ProductRoot.WebConfig("Server=unset");
            Files["app/JaldetiaSettings.config"] = "<appSettings><add key=\"CodeVersion\" value=\"440\" /></appSettings>";
            Files["app/default.asp"] = "<% ' release 4.4 %>";
            Files["app/inc/readme.txt"] = "includes";
            Files["code_templates/common_inc_template.xsl"] = File.ReadAllText(SqlServerFixture.DataFile("common_inc_template.xsl"));
        }

        public string UpgradeInfo()
        {
            // MinVersion is fixed at 430 and InstallData always names install.sql, so only the two
            // version fields and the two raw fragments vary between releases.
            return "<UpgradeInfo><Bundle><BundleTypeVersion>1</BundleTypeVersion><VersionNumber>" + CodeVersion
                + "</VersionNumber><MinVersion>430</MinVersion><DBVersion>" + DBVersion + "</DBVersion></Bundle>"
                + "<DBScripts>" + UpdateScripts + "</DBScripts>" + FileSystemInfo + "<PostUGExecs />"
                + "<InstallData><DBScripts><DBScript><ScriptName>install.sql</ScriptName><GUIMessage>Creating tables</GUIMessage></DBScript></DBScripts></InstallData>"
                + "</UpgradeInfo>";
        }

        public string WriteZip(string path)
        {
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                Add(zip, "JaldetiaRoot/UpgradeInfo.xml", UpgradeInfo());
                foreach (KeyValuePair<string, string> file in Files)
                {
                    Add(zip, "JaldetiaRoot/" + file.Key, file.Value);
                }
            }
            return path;
        }

        private static void Add(ZipArchive zip, string name, string text)
        {
            // UTF8Encoding(false) writes no byte order mark, so each entry holds only the bytes of
            // text. Disposing the writer closes the entry stream before the next CreateEntry,
            // which a ZipArchive in Create mode requires.
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(text);
            }
        }
    }
}
