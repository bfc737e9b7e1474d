/*
 * Exercises DbUtils on a database built from the install script through SqlServerFixture. xUnit
 * shares the fixture across the class but creates a new class instance for each test, and the
 * constructor calls CreateProductDatabase, so every test gets its own database. The tests cover
 * the login check, reading the schema version, writing settings by data type, exporting ASP
 * settings as XML, running GO-separated scripts with the wrap flag on and off, and the SA
 * privilege probe. Setting and Scalar read values back through the same DbUtils.
 */
using System.Linq;
using System.Xml.Linq;
using Jaldetia.Configurator.DB;
using Xunit;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// DbUtils against the SQL Server stand-in, on a database built from the install script.
    /// </summary>
    public class DbUtilsTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture _sql;
        private readonly string _database;
        /// <summary>
        /// Bound to this test's own database, so writes made in one test are not seen by another.
        /// </summary>
        private readonly DbUtils _db;

        public DbUtilsTests(SqlServerFixture sql)
        {
            _sql = sql;
            _database = sql.CreateProductDatabase();
            _db = new DbUtils(new Connectron(sql.ConnectionString(_database)));
        }

        private string Setting(string code, string dataType)
        {
            string value;
            // GetSetting returns 1 on success. Asserting it makes a failed read fail the test
            // instead of returning an unset value.
            Assert.Equal(1, _db.GetSetting(out value, code, dataType));
            return value;
        }

        [Fact]
        public void CanTouchDB_ConnectsWithTheRightLoginOnly()
        {
            string message;
            Assert.True(_db.CanTouchDB(out message, _sql.ConnectionString(_database), DbUtils.PROVIDER_MSSQL));
            // Swapping the fixture password for a wrong one must fail the login, and the message
            // carries the server's Login failed text.
            Assert.False(_db.CanTouchDB(out message, _sql.ConnectionString(_database).Replace(SqlServerFixture.Password, "wrong"), DbUtils.PROVIDER_MSSQL));
            Assert.Contains("Login failed", message);
        }

        [Fact]
        public void GetDBVersion_ReadsTheSchemaVersionAsDecimal()
        {
            string message;
            // The install script leaves the schema version at 4.3.
            Assert.Equal(4.3m, _db.GetDBVersion(out message));
        }

        [Fact]
        public void UpdateSetting_WritesEachDataTypeToItsColumnAndRefusesBadValues()
        {
            string message;
            // The apostrophe checks that a string value goes in and comes back unchanged.
            Assert.Equal(1, _db.UpdateSetting(out message, "WebRoot", "STRI", "/O'Neil"));
            Assert.Equal("/O'Neil", Setting("WebRoot", "STRI"));
            Assert.Equal(1, _db.UpdateSetting(out message, "ArticleCachingEnabled", "BOOL", "0"));
            Assert.Equal(1, _db.UpdateSetting(out message, "TempDirectoryExpirationHours", "INTE", "30"));
            // A value over 5000 characters checks that the XMLD column keeps long text whole.
            string longHeader = "<div>" + new string('x', 5000) + "</div>";
            Assert.Equal(1, _db.UpdateSetting(out message, "AdminHeaderHTML", "XMLD", longHeader));
            Assert.Equal(longHeader, Setting("AdminHeaderHTML", "XMLD"));
            // ReportVersion is untouched, and as DECI it reads back with two decimals: 1.50.
            Assert.Equal("1.50", Setting("ReportVersion", "DECI"));

            // Return codes: 1 means saved. 0 means refused, either for text that does not parse as
            // the type or for an unknown setting code. -1 is returned when WebRoot is given as
            // DATE.
            Assert.Equal(0, _db.UpdateSetting(out message, "TempDirectoryExpirationHours", "INTE", "thirty"));
            Assert.Equal(-1, _db.UpdateSetting(out message, "WebRoot", "DATE", "x"));
            Assert.Equal(0, _db.UpdateSetting(out message, "NoSuchSetting", "STRI", "x"));

            // Only editable settings come back, in a fixed order, and LicenseKey is absent. The
            // BOOL written as 0 reads False, and FilesDirectory keeps its {Jaldetia Root}
            // placeholder.
            TdsSetting editable = _db.GetEditableSettings(out message);
            Assert.Equal("False", editable.Setting.FindBySettingCode("ArticleCachingEnabled").SettingValue);
            Assert.Equal("30", editable.Setting.FindBySettingCode("TempDirectoryExpirationHours").SettingValue);
            Assert.Equal("{Jaldetia Root}\\files", editable.Setting.FindBySettingCode("FilesDirectory").SettingValue);
            Assert.Null(editable.Setting.FindBySettingCode("LicenseKey"));
            Assert.Equal(new[] { "JaldetiaRootDirectory", "WebRoot", "FilesDirectory", "ArticleCachingEnabled", "TempDirectoryExpirationHours" },
                editable.Setting.Rows.Cast<TdsSetting.SettingRow>().Select(r => r.SettingCode).ToArray());
        }

        [Fact]
        public void GetSettingsXMLFromDB_ExportsEachAspSettingWithDirectoriesUnderTheRoot()
        {
            string message;
            // With the root set first, the exported FilesDirectory has /srv/kb in place of the
            // placeholder. The untouched boolean is exported as 1, and the database type is the
            // legacy code.
            _db.UpdateSetting(out message, "JaldetiaRootDirectory", "STRI", "/srv/kb");
            XElement asps = XDocument.Parse(_db.GetSettingsXMLFromDB(out message)).Root.Element("ASPS");
            Assert.Equal("/kb", asps.Element("WebRoot").Value);
            Assert.Equal("/srv/kb\\files", asps.Element("FilesDirectory").Value);
            Assert.Equal("1", asps.Element("ArticleCachingEnabled").Value);
            Assert.Equal("7", asps.Element("TempDirectoryExpirationHours").Value);
            Assert.Equal("DB_MSSql", asps.Element("ASPDatabaseType").Value);
        }

        [Fact]
        public void ExecuteSqlScript_RunsBatchesAndRollsBackTheWholeScriptOnAFailureWhenWrapped()
        {
            string message;
            string script = "CREATE TABLE Report (ReportID int identity(1,1), Name nvarchar(50))\nGO\n"
                + "INSERT INTO Report VALUES ('first')\ngo\nINSERT INTO NoSuchTable VALUES (1)\nGO\n";
            // With the wrap flag, the failing third batch also undoes the first two, so the Report
            // table it created is gone. The error message names the missing table.
            Assert.Equal(RecordStatus.Error, _db.ExecuteSqlScript(out message, script, true));
            Assert.Contains("NoSuchTable", message);
            Assert.Equal("0", Scalar("SELECT count(*) FROM sysobjects WHERE name = 'Report'"));

            // Without the wrap, earlier batches stay applied after the failure, so the row from
            // the second batch survives.
            Assert.Equal(RecordStatus.Error, _db.ExecuteSqlScript(out message, script, false));
            Assert.Equal("first", Scalar("SELECT Name FROM Report WHERE ReportID = 1"));
        }

        [Fact]
        public void ConnectionHasSAPrivileges_CreatesFillsAndDropsATable()
        {
            string message;
            // Run twice to show the probe leaves nothing behind that would block a second run. The
            // count afterwards confirms that Jaldetia_Temp_Temp was dropped.
            Assert.True(_db.ConnectionHasSAPrivileges(out message, _sql.ConnectionString(_database), DbUtils.PROVIDER_MSSQL), message);
            Assert.True(_db.ConnectionHasSAPrivileges(out message, _sql.ConnectionString(_database), DbUtils.PROVIDER_MSSQL), message);
            Assert.Equal("0", Scalar("SELECT count(*) FROM sysobjects WHERE id = OBJECT_ID('Jaldetia_Temp_Temp')"));
        }

        private string Scalar(string sql)
        {
            string value;
            // ExScalar's return code is ignored; only the value, as text, is compared.
            _db.ExScalar(out value, sql);
            return value;
        }
    }
}
