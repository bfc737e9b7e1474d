/*
 * Tests upgrade and install steps at points where they must stop or report. The steps covered are
 * FileUtils.SmartCopy with per-directory rules, the install job's error shown on the view, the
 * database update's version check, and the refusal of a report pack altered after signing. The
 * database tests build a product root on a fresh database from the shared SqlServerFixture. They
 * load a release file through MainService, unpack it, and call the upgrader step directly,
 * checking both the returned code and the upgrader's Status.
 */
using System.IO;
using Jaldetia.Configurator.BO;
using Jaldetia.Configurator.Controllers;
using Jaldetia.Configurator.DB;
using Jaldetia.Configurator.Service;
using Jaldetia.Configurator.Utils;
using Xunit;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// The points where the upgrade and install jobs stopped or went wrong.
    /// </summary>
    public class UpgradeMendsTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture _sql;

        public UpgradeMendsTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// Writes text to a path relative to root, creating any missing parent folders, and returns
        /// the full path.
        /// </summary>
        private static string Write(string root, string relative, string text)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void SmartCopy_AppliesASubFolderRuleAndStaysInsideTheTarget()
        {
            string source = TempFolder.Create();
            // The source nests the product under JaldetiaRoot, while the target holds the same
            // folders at its top level.
            Write(source, "JaldetiaRoot/app/default.asp", "new");
            Write(source, "JaldetiaRoot/app/tmp/shipped.txt", "shipped");
            Write(source, "JaldetiaRoot/app/extra/added.asp", "added");
            string target = TempFolder.Create();
            Write(target, "app/old.asp", "old");
            Write(target, "app/tmp/upload.txt", "user data");
            // The upgrade info lists app as the only top-level folder. app\tmp carries
            // PreserveFiles, and app\extra carries a ReTarget rule pointing at app.
            string ugInfoFile = Write(TempFolder.Create(), "UpgradeInfo.xml", new CodeRelease
            {
                FileSystemInfo = "<FileSystemInfo><TopLevelDirectories><Dir>app</Dir></TopLevelDirectories><EveryoneDirectories><Dir>app</Dir></EveryoneDirectories></FileSystemInfo>"
                    + "<DirectoryInfo><Directory><Name>\\app\\tmp</Name><Rules><Rule><RuleCode>PreserveFiles</RuleCode></Rule></Rules></Directory>"
                    // A folder new to the target, whose files go to another folder.
                    + "<Directory><Name>\\app\\extra</Name><Rules><Rule><RuleCode>ReTarget</RuleCode><Destination>app</Destination></Rule></Rules></Directory></DirectoryInfo>"
            }.UpgradeInfo());

            string message;
            Assert.Equal(1, new FileUtils().SmartCopy(out message, source, target, new UpgradeInfo(ugInfoFile)));

            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "app/default.asp")));
            // old.asp exists only in the target, and app has no preserve rule, so SmartCopy
            // removes it.
            Assert.False(File.Exists(Path.Combine(target, "app/old.asp")));
            // Under app\tmp the user's file survives and the shipped file is added beside it.
            Assert.Equal("user data", File.ReadAllText(Path.Combine(target, "app/tmp/upload.txt")));
            Assert.Equal("shipped", File.ReadAllText(Path.Combine(target, "app/tmp/shipped.txt")));
            // Per the ReTarget rule, added.asp lands in app, not in app\extra.
            Assert.Equal("added", File.ReadAllText(Path.Combine(target, "app/added.asp")));
            // The target ends with app as its only folder, so neither JaldetiaRoot nor extra was
            // created at the top.
            Assert.Equal(new[] { Path.Combine(target, "app") }, Directory.GetDirectories(target));
        }

        [Fact]
        public void InstallProduct_ShowsTheInstallError()
        {
            ViewDouble view = new ViewDouble();
            // The controller is reached only through the view's events, so its reference is not
            // kept.
            new MainController(view);
            view.IOptions.JaldetiaRoot = TempFolder.Create();
            // One file is enough to make the root non-empty, which the install job refuses.
            Write(view.IOptions.JaldetiaRoot, "leftover.txt", "x");

            // The install runs off the test thread, so the test polls until the view has recorded
            // an error.
            view.Raise("InstallProduct");
            view.WaitFor(() => view.Errors.Count > 0);
            Assert.Equal("Could not create directories: Install directory must be empty!", view.Errors[0]);
        }

        [Fact]
        public void ApplyDBUpdate_FinishesAtThePackagesVersion_AndFailsWhenAScriptLeavesTheVersion()
        {
            // The root sits on a new database built by install.sql. The release below declares
            // DBVersion 4.3 and lists one script taking 4.2 to 4.3.
            string root = ProductRoot.Create(_sql.ConnectionString(_sql.CreateProductDatabase()));
            CodeRelease release = new CodeRelease { DBVersion = 4.3m };
            release.UpdateScripts = "<DBScript><FromVer>4.2</FromVer><ToVer>4.3</ToVer><ScriptName>update_4.3.sql</ScriptName></DBScript>";
            MainService service = new MainService();
            string message;
            service.Initialize(out message, root);
            service.LoadReleaseFromFile(out message, TempFolder.Create(), release.WriteZip(Path.Combine(TempFolder.Create(), "r.zip")));
            service.JaldetiaUpgrader.DecompressDownloadFile();
            // Update scripts run over the product connection rather than a separate SA one.
            service.NInstance.UseRegularConnAsSA = true;

            // The update ends at the package's 4.3, so ApplyDBUpdate returns 1 and Status moves to
            // DBUpdated.
            Assert.Equal(1, service.JaldetiaUpgrader.ApplyDBUpdate(out message));
            Assert.Equal(Upgrader.UpgradeStatus.DBUpdated, service.JaldetiaUpgrader.Status);

            // The script runs, but the version stays at 4.3: the update is rolled back and fails.
            CodeRelease stuck = new CodeRelease();
            // GO splits the file into batches. The one batch changes a setting and leaves the
            // recorded version alone.
            stuck.Files["db/update_4.4.sql"] = "UPDATE Jaldetia_Core_Setting SET IntSetting = 1 WHERE SettingCode = 'TempDirectoryExpirationHours'\nGO\n";
            service.LoadReleaseFromFile(out message, TempFolder.Create(), stuck.WriteZip(Path.Combine(TempFolder.Create(), "stuck.zip")));
            service.JaldetiaUpgrader.DecompressDownloadFile();
            // -1 is the failure code, paired with the ErrorUpdatingDB status.
            Assert.Equal(-1, service.JaldetiaUpgrader.ApplyDBUpdate(out message));
            Assert.Equal(Upgrader.UpgradeStatus.ErrorUpdatingDB, service.JaldetiaUpgrader.Status);
        }

        /// <summary>
        /// Applying a signed pack is Job09's; here a pack changed after signing is refused when it
        /// is unpacked.
        /// </summary>
        [Fact]
        public void ReportPack_ChangedAfterSigning_IsRefusedWhenUnpacked()
        {
            string root = ProductRoot.Create(_sql.ConnectionString(_sql.CreateProductDatabase()));
            // Signs a pack with one script, then swaps that script's text so its stored hash no
            // longer matches.
            Release.JaldetiaSQLScriptRelease pack = ReportPack.Signed("UPDATE Jaldetia_Core_Setting SET DecimalSetting = 2.0 WHERE SettingCode = 'ReportVersion'");
            pack.Release.Rows[0]["SQLScript"] = "DROP TABLE Jaldetia_Core_Setting";
            MainService service = new MainService();
            string message;
            service.Initialize(out message, root);
            // Loading the altered file still returns 1; the refusal comes only at
            // DecompressDownloadFile, which sets ErrorUnzipping.
            Assert.Equal(1, service.LoadReleaseFromFile(out message, TempFolder.Create(), ReportPack.WriteGz(pack, Path.Combine(TempFolder.Create(), "reports.gz"))));
            service.JaldetiaUpgrader.DecompressDownloadFile();
            Assert.Equal(Upgrader.UpgradeStatus.ErrorUnzipping, service.JaldetiaUpgrader.Status);
        }
    }
}
