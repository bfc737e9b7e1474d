/*
 * Tests Upgrader.InstallDatabase end to end. A code release is written to a zip, loaded and
 * unpacked through MainService, and the upgrader then creates and fills a database on the
 * fixture's server. The test checks the schema version and a path setting derived from the root.
 * It then installs again to show that an existing database is replaced.
 */
using System.IO;
using Jaldetia.Configurator.BO;
using Jaldetia.Configurator.DB;
using Jaldetia.Configurator.Service;
using Xunit;

namespace Jaldetia.Configurator.Tests
{
    public class UpgraderTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture _sql;

        public UpgraderTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// A code release loaded from a file and unpacked, as MainService does before an install.
        /// </summary>
        private static Upgrader Unpacked(CodeRelease release, string root)
        {
            // Each call uses its own MainService. The release is written to a fresh temp zip and
            // loaded into a fresh folder, so calls share no files.
            MainService service = new MainService();
            string message;
            service.Initialize(out message, root);
            Assert.Equal(1, service.LoadReleaseFromFile(out message, TempFolder.Create(), release.WriteZip(Path.Combine(TempFolder.Create(), "release.zip"))));
            service.JaldetiaUpgrader.DecompressDownloadFile();
            // Unzipped confirms the package was unpacked and accepted before the caller works with
            // it.
            Assert.Equal(Upgrader.UpgradeStatus.Unzipped, service.JaldetiaUpgrader.Status);
            return service.JaldetiaUpgrader;
        }

        [Fact]
        public void InstallDatabase_CreatesTheDatabaseAndRunsTheReleasesInstallScripts()
        {
            // The root's connection string points nowhere; InstallDatabase takes its server and
            // credentials from the options instead.
            string root = ProductRoot.Create("Server=unset");
            Upgrader upgrader = Unpacked(new CodeRelease(), root);

            InstallOptions options = new InstallOptions();
            options.DbServerName = _sql.Server;
            options.DatabaseName = "installed";
            options.DbUserName = SqlServerFixture.Login;
            options.DbPassword = SqlServerFixture.Password;
            // Both flags are on: create the database, then run the release's install scripts in
            // it.
            options.CreateDB = true;
            options.CreateTables = true;
            string message;
            Assert.Equal(1, upgrader.InstallDatabase(out message, options));
            Assert.Equal(Upgrader.UpgradeStatus.DBUpdated, upgrader.Status);

            DbUtils db = new DbUtils(new Connectron(_sql.ConnectionString("installed")));
            Assert.Equal(4.3m, db.GetDBVersion(out message));
            Assert.Equal(1, db.GetSetting(out message, "FilesEmailsDirectory", "STRI"));
            // The path is built from the product root: for a root R, the setting reads
            // R\fileemails.
            Assert.Equal(Path.Combine(root, "fileemails"), message);

            // Installing again drops the database first.
            db.UpdateSetting(out message, "WebRoot", "STRI", "/changed");
            Assert.Equal(1, upgrader.InstallDatabase(out message, options));
            db.GetSetting(out message, "WebRoot", "STRI");
            Assert.Equal("/kb", message);
        }
    }
}
