/*
 * Tests the calls MainService and SettingsToDB make to the version service, each against its own
 * VersionServiceFixture. The tests cover the latest config tool version, the update check with its
 * release filtering and download, and licence validation. Validation must fail and write nothing,
 * both when the service refuses the key and when no server listens. The SQL fixture supplies the
 * product databases the update and licence checks run against.
 */
using System.IO;
using Jaldetia.Configurator.BO;
using Jaldetia.Configurator.DB;
using Jaldetia.Configurator.Service;
using VersionServiceStandIn;
using Xunit;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// The program's calls to the support service, against its stand-in.
    /// </summary>
    public class VersionServiceTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture _sql;

        public VersionServiceTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        [Fact]
        public void GetLatestConfigToolVersion_IsTheHighestConfRelease_OrZero()
        {
            using (VersionServiceFixture service = new VersionServiceFixture())
            {
                // An empty catalogue yields 0.
                Assert.Equal(0m, new MainService().GetLatestConfigToolVersion(service.Url));
                service.Publish("CONF", "SETU", 2.1m, 0, 0, "conf21.zip");
                service.Publish("CONF", "SETU", 2.5m, 0, 0, "conf25.zip");
                service.Publish("CORE", "SETU", 9.0m, 0, 0, "core90.zip");
                // Only CONF releases count, and the highest wins: 2.5, not CORE's 9.0.
                Assert.Equal(2.5m, new MainService().GetLatestConfigToolVersion(service.Url));
            }
        }

        [Fact]
        public void CheckForUpdates_OffersTheNextApplicableReleaseFirst_AndDownloadsIt()
        {
            string root = ProductRoot.Create(_sql.ConnectionString(_sql.CreateProductDatabase()));
            using (VersionServiceFixture service = new VersionServiceFixture())
            {
                MainService main = new MainService();
                string message;
                main.Initialize(out message, root);
                main.CheckForUpdates(service.Url);
                // Nothing is published yet, so the check ends in NoUpdatesFound.
                Assert.Equal(Upgrader.UpgradeStatus.NoUpdatesFound, main.JaldetiaUpgrader.Status);

                string payload = new CodeRelease().WriteZip(Path.Combine(TempFolder.Create(), "core450.zip"));
                service.Publish("CORE", "SETU", 450, 440, 4.3m, payload);
                // Served as .jpg, as the vendor's server does, and renamed to .zip when downloaded.
                service.Publish("CORE", "SETU", 440, 430, 4.3m, "core440.jpg");
                service.Publish("CORE", "SETU", 445, 430, 9.9m, payload);
                service.Publish("REPO", "REPO", 1.0m, 0, 4.3m, payload);
                // The 440 entry was published before its file existed. The payload is now placed
                // under the .jpg name the catalogue points at.
                File.Copy(payload, Path.Combine(service.DataFolder, "core440.jpg"));
                main.CheckForUpdates(service.Url);
                Assert.Equal(Upgrader.UpgradeStatus.UpdatesFound, main.JaldetiaUpgrader.Status);
                // 450 needs release 440 as its minimum, 445 needs database version 9.9, and REPO
                // belongs to another module, so only 440 is offered.
                Assert.Equal(1, main.Releases.Count);
                Assert.Equal(440m, main.Releases[0].ReleaseVersion);

                string appData = TempFolder.Create();
                // IDs follow publish order in this fixture, so 450 got 1 and the offered 440 got
                // 2.
                BaseUpgrade upgrade = main.LoadUpgrade(main.Releases[0].ReleaseID);
                main.JaldetiaUpgrader.DownloadUpdateFile(main.NInstance, upgrade, appData);
                Assert.Equal(Upgrader.UpgradeStatus.Downloaded, main.JaldetiaUpgrader.Status);
                // The file lands in a CurrentInstall folder under appData.
                string downloaded = Path.Combine(Path.Combine(appData, "CurrentInstall"), "core440.zip");
                Assert.Equal(File.ReadAllBytes(payload), File.ReadAllBytes(downloaded));

                // Downloaded again, the release replaces the earlier copy.
                File.WriteAllText(Path.Combine(service.DataFolder, "core440.jpg"), "republished");
                main.JaldetiaUpgrader.DownloadUpdateFile(main.NInstance, upgrade, appData);
                Assert.Equal(Upgrader.UpgradeStatus.Downloaded, main.JaldetiaUpgrader.Status);
                Assert.Equal("republished", File.ReadAllText(downloaded));
            }
        }

        [Fact]
        public void ValidateLicenseKey_IsRefusedByTheStandIn_AndWritesNothing()
        {
            string database = _sql.CreateProductDatabase();
            Connectron co = new Connectron(_sql.ConnectionString(database));
            string message;
            using (VersionServiceFixture service = new VersionServiceFixture())
            {
                // The service refuses the key, so the call returns -1 with the service's refusal
                // text as its message.
                Assert.Equal(-1, new SettingsToDB(TempFolder.Create()).ValidateLicenseKey(out message,
                    "6f9619ff-8b86-d011-b42d-00cf4fc964ff", co, TempFolder.Create(), service.Url, "4.30"));
                Assert.Equal(VersionService.LicenceRefusal, message);
            }
            // HashSum is still empty after the refusal, so nothing was written to the settings
            // table.
            new DbUtils(co).GetSetting(out message, "HashSum", "STRI");
            Assert.Equal(string.Empty, message);

            // A freshly probed port with nothing listening, so the request fails to connect rather
            // than being refused.
            string nowhere = string.Format("http://localhost:{0}{1}", VersionServiceFixture.FreePort(), VersionService.ServicePath);
            Assert.Equal(-1, new SettingsToDB(TempFolder.Create()).ValidateLicenseKey(out message,
                "6f9619ff-8b86-d011-b42d-00cf4fc964ff", co, TempFolder.Create(), nowhere, "4.30"));
            Assert.StartsWith("Could not reach jaldetia", message);
        }
    }
}
