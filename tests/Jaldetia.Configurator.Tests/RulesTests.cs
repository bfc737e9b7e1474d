/*
 * Checks the rules the configurator's jobs depend on, each against small data built in the test.
 * An UpgradeInfo file is parsed section by section, and the DB update stepper is traced forward
 * and into rollback. A gzip text file is decompressed, the connection string is taken from an
 * include file's Case blocks, and settings and licence XML are written into a fresh product
 * database. Only the last test uses the SQL Server fixture.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using Jaldetia.Configurator.BO;
using Jaldetia.Configurator.BO.CopyRules;
using Jaldetia.Configurator.DB;
using Jaldetia.Configurator.FileParsing;
using Jaldetia.Configurator.Utils;
using Xunit;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// The rules the jobs rest on: a release's UpgradeInfo, the DB update stepper, the include
    /// file's Case blocks and the settings and licence XML.
    /// </summary>
    public class RulesTests : IClassFixture<SqlServerFixture>
    {
        /// <summary>
        /// Used only by the settings test, which needs a product database.
        /// </summary>
        private readonly SqlServerFixture _sql;

        public RulesTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        [Fact]
        public void UpgradeInfo_ReadsEverySectionInItsOrder()
        {
            // A fresh temporary folder for each run, so no earlier file is read.
            string file = Path.Combine(TempFolder.Create(), "UpgradeInfo.xml");
            File.WriteAllText(file, "<UpgradeInfo><Bundle><PreInstallWarning>Back up first.</PreInstallWarning><BundleTypeVersion>2</BundleTypeVersion>"
                + "<VersionNumber>450</VersionNumber><MinVersion>430</MinVersion><DBVersion>4.5</DBVersion></Bundle>"
                + "<DBScripts><DBScript><FromVer>4.3</FromVer><ToVer>4.4</ToVer><ScriptName>a.sql</ScriptName><RollBackScriptName>a_rb.sql</RollBackScriptName></DBScript>"
                + "<DBScript><FromVer>4.4</FromVer><ToVer>4.5</ToVer><ScriptName>b.sql</ScriptName><TransactionWrap>False</TransactionWrap></DBScript>"
                + "<DBScript><FromVer>0</FromVer><ToVer>4.3</ToVer><ScriptName>ignored.sql</ScriptName></DBScript></DBScripts>"
                + "<FileSystemInfo><TopLevelDirectories><Dir>files</Dir><Dir>temp</Dir></TopLevelDirectories><EveryoneDirectories><Dir>files</Dir></EveryoneDirectories></FileSystemInfo>"
                + "<DirectoryInfo><Directory><Name>\\app\\tmp</Name><Rules><Rule><RuleCode>ReTarget</RuleCode><Destination>temp</Destination><Overwrite>true</Overwrite></Rule>"
                + "<Rule><RuleCode>PreserveChildDirs</RuleCode></Rule></Rules></Directory></DirectoryInfo>"
                + "<PreUGServiceTasks><ServiceTask><ServiceName>Jaldetia.SchedulerService</ServiceName><TaskName>Stop</TaskName></ServiceTask></PreUGServiceTasks>"
                + "<PostUGExecs><Exec><ExecName>{JaldetiaRoot}\\tool.exe</ExecName><Args>/q</Args><GUIMessage>Tool</GUIMessage></Exec></PostUGExecs>"
                + "<InstallData><DBScripts><DBScript><ScriptName>install.sql</ScriptName><GUIMessage>Tables</GUIMessage></DBScript></DBScripts></InstallData></UpgradeInfo>");

            // The constructor reads the file at once; IsValid reports whether it could be read.
            UpgradeInfo info = new UpgradeInfo(file);
            Assert.True(info.IsValid);
            Assert.Equal("Back up first.", info.PreInstallWarning);
            // VersionNumber, MinVersion, DBVersion and BundleTypeVersion are parsed as decimals,
            // so 450 and 4.5 keep their own scales.
            Assert.Equal(new[] { 450m, 430m, 4.5m, 2m }, new[] { info.CodeVersion, info.MinVersion, info.DBVersion, info.BundleTypeVersion });
            // Holds the script names in file order; the script from 0 to 4.3 is expected to be
            // left out.
            Assert.Equal(new[] { "a.sql", "b.sql" }, info.DBScriptList.Select(s => s.Value).ToArray());
            Assert.Equal(new[] { "files", "temp" }, info.TopLevelDirectoryList.ToArray());
            Assert.Equal(new[] { "files" }, info.EveryoneDirectoryList.ToArray());
            // Rules come back in the order they appear under the directory.
            RuleBase[] rules = info.GetRules("\\app\\tmp").ToArray();
            Assert.Equal("temp", ((ReTarget)rules[0]).Destination);
            Assert.True(rules[0].Overwrite);
            Assert.Equal(RuleBase.RULECODE_PRESERVE_CHILDREN, rules[1].RuleCode);
            // Only an exact directory name matches, so \app has no rules even though \app\tmp
            // does.
            Assert.False(info.HasRule("\\app"));
            Assert.Equal(ServiceTaskInfo.ServiceActionType.Stop, info.PreUGServiceTaskList.Single().ActionType);
            // With no PostUGServiceTasks section the list is null, not empty.
            Assert.Null(info.PostUGServiceTaskList);
            Assert.Equal("/q", info.PostUpgradeExecList.Single().Args);
            // Install scripts are keyed by script name.
            Assert.Equal("install.sql", info.InstallDBScripts.Single().Key);

            // A missing file yields an invalid object instead of an exception.
            Assert.False(new UpgradeInfo(Path.Combine(TempFolder.Create(), "missing.xml")).IsValid);
        }

        /// <summary>
        /// Two steps, 4.1 to 4.2 and 4.2 to 4.3, each with a rollback script, starting at 4.1 with
        /// 4.3 as the target.
        /// </summary>
        private static DBUpdateStepper Stepper()
        {
            DBUpdateStepper stepper = new DBUpdateStepper();
            stepper.Add(new DBUpdateScript(4.1m, 4.2m, "a.sql", "a_rb.sql"));
            stepper.Add(new DBUpdateScript(4.2m, 4.3m, "b.sql", "b_rb.sql"));
            stepper.Initialize(4.1m, 4.3m);
            return stepper;
        }

        [Fact]
        public void DBUpdateStepper_RunsForwardScriptByScript_AndRollsBackWhenAScriptLeavesTheVersion()
        {
            DBUpdateStepper forward = Stepper();
            // GetNext takes the database's current version: at 4.1 it returns a.sql, at 4.2 b.sql,
            // and at 4.3 nothing is left.
            Assert.Equal("a.sql", forward.GetNext(4.1m).ScriptName);
            Assert.Equal("b.sql", forward.GetNext(4.2m).ScriptName);
            Assert.Null(forward.GetNext(4.3m));
            Assert.True(forward.AllDone);
            Assert.False(forward.RollingBack);

            DBUpdateStepper failing = Stepper();
            // The first two calls hand out a.sql and b.sql, as in the forward run.
            failing.GetNext(4.1m);
            failing.GetNext(4.2m);
            // b.sql failed: the database is still at 4.2, so the script that reached 4.2 is undone.
            DBUpdateScript undo = failing.GetNext(4.2m);
            Assert.True(failing.RollingBack);
            Assert.Equal("a_rb.sql", undo.RollbackScriptName);
            Assert.False(failing.AllDone);
            // Once the database is back at 4.1 there is nothing left to undo.
            Assert.Null(failing.GetNext(4.1m));
            Assert.True(failing.AllDone);

            // A database that moved before the first script ran is rolled back at once.
            DBUpdateStepper moved = Stepper();
            // A database that reports 4.2 before any script ran gets no script back, and the
            // stepper is both rolling back and done.
            Assert.Null(moved.GetNext(4.2m));
            Assert.True(moved.RollingBack);
            Assert.True(moved.AllDone);
        }

        [Fact]
        public void DecompressTextFile_ReturnsAllOfATextThatInflatesFar()
        {
            // 2000 copies of a 48-character line, 96,000 characters in all; the repetition makes
            // the gzip file far smaller than the text, and the test checks that the whole text
            // comes back, not a prefix.
            string text = string.Concat(Enumerable.Repeat("UPDATE Jaldetia_Core_Setting SET IntSetting = 1\n", 2000));
            string path = Path.Combine(TempFolder.Create(), "pack.gz");
            // Disposing the GZipStream also closes the file stream under it, so the file is
            // complete before it is read.
            using (GZipStream gz = new GZipStream(File.Create(path), CompressionMode.Compress))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                gz.Write(bytes, 0, bytes.Length);
            }
            string message;
            // The message output is not checked.
            Assert.Equal(text, FileCompressionUtil.DecompressTextFile(out message, path));
        }

        [Fact]
        public void AspIncludeFileParser_KeepsOnlyTheConnectionStringOfItsDatabaseTypesCase()
        {
            // The file takes the name the path validator expects for the core include file, inside
            // an inc folder.
            string inc = Path.Combine(Path.Combine(TempFolder.Create(), "inc"), JaldetiaPathValidator.CoreFileName);
            Directory.CreateDirectory(Path.GetDirectoryName(inc));
            // The lines give an assignment before any case, a commented-out one, two in the SQL
            // Server case and one in the Oracle case.
            File.WriteAllText(inc, string.Join("\n", new[]
            {
                "CONNECTIONSTRING = \"before any case\"",
                "DATABASE_TYPE = \"DB_MSSql\"",
                "Case DB_MSSql",
                "' CONNECTIONSTRING = \"commented out\"",
                "CONNECTIONSTRING = \"sql\"",
                "CONNECTIONSTRING = \"second in the case\"",
                "Case DB_Oracle",
                "CONNECTIONSTRING = \"oracle\"",
                "CACHING_ENABLE = 1",
            }));

            AspIncludeFileParser parser = new AspIncludeFileParser(inc);
            // Only the first uncommented assignment in the case named by DATABASE_TYPE counts, so
            // exactly one value, sql, is expected.
            Assert.Equal(new[] { "sql" }, parser.SystemSettings.Where(s => s.SettingCode == "ASPConnectionString").Select(s => s.Value).ToArray());
            Assert.Equal("DB_MSSql", parser.SystemSettings.Single(s => s.SettingCode == "ASPDatabaseType").Value);
            // CACHING_ENABLE is read even though it stands under the Oracle case.
            Assert.Equal("1", parser.SystemSettings.Single(s => s.SettingCode == "ArticleCachingEnabled").Value);
        }

        private static int Apply(DbUtils db, string xml, DbUtils.NodeTypeToProcess type, out string message)
        {
            // Wraps the XML text in a reader so tests can pass strings.
            return db.UpdateSettingsFromXML(out message, XmlReader.Create(new StringReader(xml)), type);
        }

        [Fact]
        public void UpdateSettingsFromXML_WritesItsModesNodes_AndOnlyTheLicenceModeFailsOnABadValue()
        {
            // A new product database, so the setting values start from the database as created.
            DbUtils db = new DbUtils(new Connectron(_sql.ConnectionString(_sql.CreateProductDatabase())));
            // X carries a value that is not an integer for an INTE setting; WebRoot carries no
            // SettingCode attribute and is matched by its element name.
            string xml = "<JaldetiaSystemSettings><ASPS><WebRoot>/help</WebRoot><X SettingCode=\"TempDirectoryExpirationHours\" DataType=\"INTE\">forever</X>"
                + "<Y SettingCode=\"ArticleCachingEnabled\" DataType=\"BOOL\">0</Y></ASPS>"
                + "<LICE><HashSum>0123456789abcdef</HashSum><LicenseKey>" + SqlServerFixture.Key + "</LicenseKey></LICE></JaldetiaSystemSettings>";
            string message;

            // Settings mode returns 1 despite the bad INTE value, writes the ASPS values, and
            // leaves HashSum empty because the LICE node is not processed.
            Assert.Equal(1, Apply(db, xml, DbUtils.NodeTypeToProcess.Settings, out message));
            Assert.Equal("/help", SqlServerFixture.Scalar(db, "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'WebRoot'"));
            Assert.Equal("False", SqlServerFixture.Scalar(db, "SELECT BoolSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'ArticleCachingEnabled'"));
            Assert.Equal(string.Empty, SqlServerFixture.Scalar(db, "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'HashSum'"));

            // Licence mode writes HashSum from the LICE node.
            Assert.Equal(1, Apply(db, xml, DbUtils.NodeTypeToProcess.License, out message));
            Assert.Equal("0123456789abcdef", SqlServerFixture.Scalar(db, "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'HashSum'"));

            // Declaring HashSum as INTE makes its hex text invalid, so licence mode returns -1
            // with a message.
            Assert.Equal(-1, Apply(db, xml.Replace("<HashSum>", "<HashSum DataType=\"INTE\">"), DbUtils.NodeTypeToProcess.License, out message));
            Assert.Contains("Invalid value for datatype INTE", message);
            // Without a LICE node licence mode finds nothing to apply and returns -1.
            Assert.Equal(-1, Apply(db, "<JaldetiaSystemSettings><ASPS /></JaldetiaSystemSettings>", DbUtils.NodeTypeToProcess.License, out message));
            Assert.Equal("Could not find settings in this xml file", message);
        }
    }
}
