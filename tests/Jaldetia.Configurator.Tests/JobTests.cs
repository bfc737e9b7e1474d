/*
 * Runs each configurator job through MainController and ViewDouble. A test prepares a root and
 * database through SqlServerFixture, raises view events by name, then checks what the controller
 * wrote back to the view, the database, the root's files and the version service. Evaluated gives
 * the common start: a controller on a root after FormShown. Jobs that run in the background are
 * awaited through the view's Progress or Messages lists. Where a job reaches a step Mono lacks,
 * such as an ACL copy or stopping a service, the test checks that the failure is reported.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Jaldetia.Configurator.BO;
using Jaldetia.Configurator.Controllers;
using Jaldetia.Configurator.DB;
using VersionServiceStandIn;
using Xunit;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// One test a job of shared/JOBS.md, started where the program starts it: the controller
    /// through its view, against the stand-ins. Job 2 is MainFormTests'.
    /// </summary>
    public class JobTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture _sql;

        public JobTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// The main view on a root, evaluated as the form's Shown leaves it.
        /// </summary>
        private static ViewDouble Evaluated(string root, string serviceUrl = null)
        {
            // The view's properties are set before the controller is made, because raising
            // FormShown runs the evaluation against whatever the view holds at that time.
            ViewDouble view = new ViewDouble();
            view.JaldetiaRoot = root;
            view.JaldetiaVersionServiceURL = serviceUrl;
            view.UseRegularConnectionAsSA = true;
            new MainController(view);
            view.Raise("FormShown");
            return view;
        }

        private static string CommonInc(string root)
        {
            // The root's generated ASP include, where saved connection strings and settings end up
            // as ASP assignments.
            return File.ReadAllText(Path.Combine(root, @"app/inc/common_inc.asp"));
        }

        [Fact]
        public void Job01_StartAndSelfCheck_OffersANewerConfiguratorElseEvaluatesTheRoot()
        {
            // EnterWorkingFolder puts the stub tools first on PATH and makes a new folder, holding
            // inetsrv\w3wp.exe, the current directory. Log.config is copied into that folder so
            // logging has a configuration when Load runs.
            string folder = Hosts.EnterWorkingFolder();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.config"), Path.Combine(folder, "Log.config"));
            string root = _sql.CreateRoot(SqlServerFixture.Key);
            using (VersionServiceFixture service = new VersionServiceFixture())
            {
                // The service publishes configurator version 2.5. With AssemblyVersion 1.0 the
                // self-check finds a newer one; at 2.5 it does not.
                service.Publish("CONF", "SETU", 2.5m, 0, 0, "conf25.zip");
                ViewDouble view = new ViewDouble { JaldetiaRoot = root, JaldetiaVersionServiceURL = service.Url, AssemblyVersion = 1.0m };
                new MainController(view);
                // Load writes its New MainForm line to the log file beside the test binaries.
                view.Raise("Load");
                // log4net puts a relative log file beside the program.
                Assert.Contains("New MainForm", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Jaldetia.Configurator.log")));

                // An older assembly gets one download prompt and stops there, so the root is never
                // evaluated and no key is shown.
                view.Raise("ConfigToolVersionCheck");
                Assert.Equal(1, view.DownloadPrompts);
                Assert.Null(view.ShownLicenseKey);

                // At 2.5 nothing newer exists: the prompt count stays at 1, and the check goes on
                // to evaluate the root, showing its key and Ready.
                view.AssemblyVersion = 2.5m;
                view.Raise("ConfigToolVersionCheck");
                Assert.Equal(1, view.DownloadPrompts);
                Assert.Equal(SqlServerFixture.Key, view.ShownLicenseKey);
                Assert.Equal("Ready", view.Message);
            }
        }

        [Fact]
        public void Job02_Evaluation_PromptsForWhatTheRootLacks()
        {
            // An empty folder is not a root. The view is asked once for a root, and database
            // management stays off.
            ViewDouble invalid = Evaluated(TempFolder.Create());
            Assert.Equal(1, invalid.RootPrompts);
            Assert.False(invalid.CanManageDB);

            string root = _sql.CreateRoot(null);
            string webConfig = Path.Combine(root, @"app/Web.config");
            string good = File.ReadAllText(webConfig);
            // A wrong password in Web.config leaves a valid root with an unreachable database. The
            // connection prompt appears once, and database management is still offered so the
            // string can be fixed.
            File.WriteAllText(webConfig, good.Replace(SqlServerFixture.Password, "wrong"));
            ViewDouble unreachable = Evaluated(root);
            Assert.Equal(1, unreachable.ConnectionPrompts);
            Assert.True(unreachable.CanManageDB);
            Assert.Equal("Can't connect to database.", unreachable.Message);

            // With the good string back but no key stored, evaluation stops at the licence. The
            // schema version shows as 4.30, and only licence entry is enabled.
            File.WriteAllText(webConfig, good);
            ViewDouble noKey = Evaluated(root);
            Assert.Equal("Invalid License.", noKey.Message);
            Assert.Equal("4.30", noKey.DBSchemaVersion);
            Assert.True(noKey.CanEnterLicense);
            Assert.False(noKey.ReadyToWork);
        }

        [Fact]
        public void Job03_ManageConnections_SavesBothConnectionsEverywhereTheyLive()
        {
            string root = _sql.CreateRoot(SqlServerFixture.Key);
            // A Scheduler folder with its own config adds a second file where the connection
            // string must be written.
            Directory.CreateDirectory(Path.Combine(root, "Scheduler"));
            File.WriteAllText(Path.Combine(root, "Scheduler/Jaldetia.Scheduler.exe.config"), "<configuration />");
            string other = _sql.CreateProductDatabase();
            ViewDouble view = Evaluated(root);

            view.Raise("ManageDBConnections");
            // Both the regular and the SA connection on NInstance point at a second database
            // before DBConnectionChanged saves them.
            view.NInstance.Connection = new Connectron(_sql.ConnectionString(other));
            view.NInstance.SAConnection = new Connectron(_sql.ConnectionString(other));
            view.Raise("DBConnectionChanged");

            Assert.Empty(view.Errors);
            Assert.Equal("Ready", view.Message);
            Assert.Equal(_sql.ConnectionString(other), view.ConnStringSA);
            // Each config gets a JaldetiaConnectionString entry holding the new .NET string with
            // the SqlClient provider.
            foreach (string config in new[] { "app/Web.config", "Scheduler/Jaldetia.Scheduler.exe.config" })
            {
                XElement entry = XDocument.Load(Path.Combine(root, config)).Descendants("add").Single(e => (string)e.Attribute("name") == "JaldetiaConnectionString");
                Assert.Equal(_sql.ConnectionString(other), (string)entry.Attribute("connectionString"));
                Assert.Equal("System.Data.SqlClient", (string)entry.Attribute("providerName"));
            }
            DbUtils db = SqlServerFixture.Database(root);
            // The ASP form is the ODBC SQL Server string for the fixture server and the new
            // database. It is stored in ASPConnectionString, with DB_MSSql as the type, and
            // written into common_inc.asp.
            string asp = string.Format("Driver={{SQL Server}};Server={0};Database={1};Uid=sa;Pwd=Jaldetia1;", _sql.Server, other);
            Assert.Equal(asp, SqlServerFixture.Scalar(db, "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'ASPConnectionString'"));
            Assert.Equal("DB_MSSql", SqlServerFixture.Scalar(db, "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'ASPDatabaseType'"));
            Assert.Contains("ASPConnectionString = \"" + asp + "\"", CommonInc(root));

            // An instance without an SA connection saves, and the stored SA string stays.
            view.Raise("ManageDBConnections");
            // A null SA connection is still accepted, and ConnStringSA keeps the string saved
            // before.
            view.NInstance.SAConnection = null;
            view.Raise("DBConnectionChanged");
            Assert.Empty(view.Errors);
            Assert.Equal(_sql.ConnectionString(other), view.ConnStringSA);
        }

        [Fact]
        public void Job04_NewLicenseKey_IsSaved_AndAnEmptyOneRefused()
        {
            string root = _sql.CreateRoot(null);
            ViewDouble view = new ViewDouble { JaldetiaRoot = root };
            // The key is queued before FormShown. When evaluation finds no key and asks for one,
            // the view answers with it, and the key is saved and shown.
            view.NewLicenseKeys.Enqueue(SqlServerFixture.Key);
            new MainController(view);
            view.Raise("FormShown");

            Assert.Equal(SqlServerFixture.Key, SqlServerFixture.Scalar(SqlServerFixture.Database(root), "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'LicenseKey'"));
            Assert.Equal(SqlServerFixture.Key, view.ShownLicenseKey);
            Assert.True(view.ReadyToWork);

            // An empty answer is refused with a message and processing ends. The key stored
            // earlier is left as it was.
            view.NewLicenseKeys.Enqueue(string.Empty);
            view.Raise("PromptForNewLicense");
            Assert.Equal("Error: Empty string from form.", view.Message);
            Assert.False(view.ProcessRunning);
            Assert.Equal(SqlServerFixture.Key, SqlServerFixture.Scalar(SqlServerFixture.Database(root), "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'LicenseKey'"));
        }

        [Fact]
        public void Job05_ValidateNow_ShowsTheLicenceServersRefusal_AndWritesNothing()
        {
            string root = _sql.CreateRoot(SqlServerFixture.Key);
            using (VersionServiceFixture service = new VersionServiceFixture())
            {
                ViewDouble view = Evaluated(root, service.Url);
                // The service refuses the licence, and that refusal is the only error shown; the
                // HashSum setting stays empty afterwards.
                view.Raise("ValidateNow");
                Assert.Equal(new[] { VersionService.LicenceRefusal }, view.Errors.ToArray());
            }
            Assert.Equal(string.Empty, SqlServerFixture.Scalar(SqlServerFixture.Database(root), "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'HashSum'"));
        }

        [Fact]
        public void Job06_EditSettings_SavesTheRowsAndRewritesCommonInc()
        {
            string root = _sql.CreateRoot(SqlServerFixture.Key);
            ViewDouble view = Evaluated(root);
            view.Raise("EditSettings");
            TdsSetting settings = view.NInstance.EditableSettings;
            // Values are set as text, the way a grid edits them. Lowercase false is stored as
            // False in BoolSetting and written to common_inc.asp as 0.
            settings.Setting.FindBySettingCode("ArticleCachingEnabled").SettingValue = "false";
            settings.Setting.FindBySettingCode("TempDirectoryExpirationHours").SettingValue = "30";
            settings.Setting.FindBySettingCode("WebRoot").SettingValue = "/support";
            view.Raise("DoneEditingSettings");

            Assert.Empty(view.Errors);
            DbUtils db = SqlServerFixture.Database(root);
            Assert.Equal("False", SqlServerFixture.Scalar(db, "SELECT BoolSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'ArticleCachingEnabled'"));
            Assert.Equal("30", SqlServerFixture.Scalar(db, "SELECT IntSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'TempDirectoryExpirationHours'"));
            string commonInc = CommonInc(root);
            Assert.Contains("ArticleCachingEnabled = \"0\"", commonInc);
            Assert.Contains("WebRoot = \"/support\"", commonInc);

            // A value its column refuses is reported, not taken as saved.
            view.Raise("EditSettings");
            // soon does not parse as INTE, so the save reports that error rather than passing as
            // done.
            view.NInstance.EditableSettings.Setting.FindBySettingCode("TempDirectoryExpirationHours").SettingValue = "soon";
            view.Raise("DoneEditingSettings");
            Assert.Equal("Error saving settings: Invalid value for datatype INTE: soon", view.Errors.Single());

            // So is a common_inc.asp that can't be written.
            string commonIncPath = Path.Combine(root, @"app/inc/common_inc.asp");
            // A directory in place of common_inc.asp makes the file write fail, and that failure
            // must come back as a template error.
            File.Delete(commonIncPath);
            Directory.CreateDirectory(commonIncPath);
            view.Raise("EditSettings");
            view.NInstance.EditableSettings.Setting.FindBySettingCode("WebRoot").SettingValue = "/help";
            view.Raise("DoneEditingSettings");
            // Last is used because the earlier INTE error is still in the list.
            Assert.StartsWith("Error saving settings: Error creating template", view.Errors.Last());
        }

        /// <summary>
        /// Plays the import dialog. Its options harvest settings and copy files without
        /// overwriting, and its two methods raise the events ImportSettingsController handles.
        /// </summary>
        private class ImportView : IImportSettings
        {
            public string OldJaldetiaRoot { get; set; }
            public JaldetiaInstance NInstance { get; set; }
            public bool HarvestSettings { get { return true; } }
            public bool CopyFiles { get { return true; } }
            public bool Overwrite { get { return false; } }
            public bool ReadyToWork { get; set; }
            public bool ProcessRunning { get; set; }
            public string Message { get; set; }
            public string ErrorMessage { get; set; }
            public event EventHandler Load;
            public event EventHandler ImportSettings;
            public event EventHandler OldJaldetiaRootSelected;

            public void SelectRoot(string root)
            {
                OldJaldetiaRoot = root;
                // The event is raised without a null check, so the controller must be constructed
                // first and have attached its handlers.
                OldJaldetiaRootSelected(this, EventArgs.Empty);
            }

            public void Import()
            {
                ImportSettings(this, EventArgs.Empty);
            }
        }

        [Fact]
        public void Job07_ImportSettings_BringsAnOldInstallsSettingsAndFiles_AndRefusesAnInvalidRoot()
        {
            string old = OldInstall.Create();
            string root = _sql.CreateRoot(SqlServerFixture.Key);
            ViewDouble view = Evaluated(root);
            // The import view is given the main view's NInstance, so the import works on the
            // current instance.
            view.Raise("ImportSettings");
            ImportView import = new ImportView { NInstance = view.NInstance };
            new ImportSettingsController(import);

            import.SelectRoot(root);
            // Choosing the current root as the old root is refused as invalid and leaves the
            // import not ready.
            Assert.Equal("Invalid Jaldetia Root.", import.Message);
            Assert.False(import.ReadyToWork);

            // An old root without its HTML templates is taken, but its settings can't be read.
            string noTemplates = OldInstall.Create();
            // Without admin.htm the old root is still accepted, but reading its settings fails
            // during the import and processing stops.
            File.Delete(Path.Combine(noTemplates, "app/admin/virtual/templates/admin.htm"));
            import.SelectRoot(noTemplates);
            import.Import();
            Assert.Equal("Could not perform import: Cound not complete import process: Could not open xml at location: ", import.Message);
            Assert.False(import.ProcessRunning);

            import.SelectRoot(old);
            // The complete old install passes selection and is ready to import.
            Assert.True(import.ReadyToWork);
            import.Import();
            Assert.Equal("Import complete.", import.Message);
            // Closing the import returns the main view to Ready.
            view.Raise("DoneImportingSettings");

            DbUtils db = SqlServerFixture.Database(root);
            // The old install's values replace the new root's: caching off, 12 hours, its SQL
            // connection, its header HTML and a FilesDirectory of \files. Its files, site pages
            // and content templates are copied under the new root.
            Assert.Equal("False", SqlServerFixture.Scalar(db, "SELECT BoolSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'ArticleCachingEnabled'"));
            Assert.Equal("12", SqlServerFixture.Scalar(db, "SELECT IntSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'TempDirectoryExpirationHours'"));
            Assert.Equal(OldInstall.SqlConnection, SqlServerFixture.Scalar(db, "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'ASPConnectionString'"));
            Assert.Equal("<div>old header</div>", SqlServerFixture.Scalar(db, "SELECT XMLSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'AdminHeaderHTML'"));
            Assert.Equal(@"\files", SqlServerFixture.Scalar(db, "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'FilesDirectory'"));
            Assert.Equal("report", File.ReadAllText(Path.Combine(root, "files/report.doc")));
            Assert.Equal("site", File.ReadAllText(Path.Combine(root, "app/admin/virtual/support/index.htm")));
            Assert.Equal("<p>old</p>", File.ReadAllText(Path.Combine(root, "app/admin/virtual/content_templates/page.htm")));
            Assert.Equal("Ready", view.Message);
        }

        [Fact]
        public void Job08_CheckForUpdates_DownloadsUnpacksAndInstallsUpToTheAclCopy()
        {
            Hosts.EnterWorkingFolder();
            string root = _sql.CreateRoot(SqlServerFixture.Key);
            // The release keeps the database at 4.3 with no update scripts, and drops the install
            // script and the template. The update therefore only replaces site files.
            CodeRelease release = new CodeRelease { DBVersion = 4.3m, UpdateScripts = string.Empty };
            release.Files.Remove("db/install.sql");
            release.Files.Remove("db/update_4.4.sql");
            release.Files.Remove("code_templates/common_inc_template.xsl");
            using (VersionServiceFixture service = new VersionServiceFixture())
            {
                // Published as CORE 440 with minimum 430 and database 4.3, which fits the root's
                // versions, so it is offered as an update.
                service.Publish("CORE", "SETU", 440, 430, 4.3m, release.WriteZip(Path.Combine(TempFolder.Create(), "core440.zip")));
                ViewDouble view = Evaluated(root, service.Url);
                // Two Yes answers: one to the Update Found prompt and one to the install prompt
                // after unzipping.
                view.Answers.Enqueue(true);
                view.Answers.Enqueue(true);
                view.Raise("CheckForUpdates");
                // The update runs on another thread, so the test waits until Progress reports a
                // failed step.
                view.WaitFor(() => view.Progress.Any(p => p != null && p.StartsWith("Update step failed")));

                Assert.StartsWith("Update Found: CORE 440", view.Prompts[0]);
                Assert.Equal("File Unzipped.  Would you like to install this update?", view.Prompts[1]);
                // The move fails after the new site files are in place: default.asp already holds
                // the release, and the zip is kept under CurrentInstall in the app data folder.
                Assert.Contains("Update step failed: Error moving directories", view.Progress.Last());
                Assert.Equal("<% ' release 4.4 %>", File.ReadAllText(Path.Combine(root, "app/default.asp")));
                Assert.True(File.Exists(Path.Combine(Path.Combine(view.AppDataDirectory, "CurrentInstall"), "core440.zip")));
            }
        }

        [Fact]
        public void Job09_UpgradeFromFile_AppliesAReportPack_AndRefusesAMissingFile()
        {
            string root = _sql.CreateRoot(SqlServerFixture.Key);
            ViewDouble view = Evaluated(root);
            // A path that does not exist is reported at once as the only error, and no update
            // starts.
            view.UpdateFilePath = Path.Combine(TempFolder.Create(), "missing.gz");
            view.Raise("UploadFileSelected");
            Assert.Equal("Update file not found. " + view.UpdateFilePath, view.Errors.Single());

            // A signed report pack whose script sets ReportVersion to 2.0. One Yes answer confirms
            // applying it.
            view.UpdateFilePath = ReportPack.WriteGz(ReportPack.Signed(
                "UPDATE Jaldetia_Core_Setting SET DecimalSetting = 2.0 WHERE SettingCode = 'ReportVersion'"), Path.Combine(TempFolder.Create(), "reports.gz"));
            view.Answers.Enqueue(true);
            view.Raise("UploadFileSelected");
            view.WaitFor(() => view.Messages.Contains("Update complete."));

            // ReportsVersion shows 2.00, the pack is archived, and the error count stays at the
            // one from the missing file.
            Assert.Equal("2.00", view.ReportsVersion);
            Assert.Equal(1, view.Errors.Count);
            Assert.True(Directory.GetFiles(Path.Combine(view.AppDataDirectory, "Archive")).Single().Contains("reports.gz"));
        }

        [Fact]
        public void Job10_InstallProduct_FromABundle_CreatesTheRootAndDatabase_ThenStopsAtTheAclCopy()
        {
            Hosts.EnterWorkingFolder();
            ViewDouble view = new ViewDouble();
            new MainController(view);
            // The options come from the view. The root path does not exist yet, the bundle is the
            // default release, and a database named fresh is to be created along with its tables.
            InstallOptions options = view.IOptions;
            options.JaldetiaRoot = Path.Combine(TempFolder.Create(), "Jaldetia");
            options.ReleaseBundlePath = new CodeRelease().WriteZip(Path.Combine(TempFolder.Create(), "bundle.zip"));
            options.LicenseKey = SqlServerFixture.Key;
            options.DbServerName = _sql.Server;
            options.DatabaseName = "fresh";
            options.DbUserName = SqlServerFixture.Login;
            options.DbPassword = SqlServerFixture.Password;
            options.CreateDB = true;
            options.CreateTables = true;

            view.Raise("InstallProduct");
            // The install runs in the background, so the test waits for Progress to report the
            // failed step.
            view.WaitFor(() => view.Progress.Any(p => p != null && p.StartsWith("Background step failed")));

            // What the install's thread threw (the ACL copy, which Mono lacks) ends the step.
            Assert.Equal("Updating files...", view.Progress[view.Progress.Count - 2]);
            Assert.Equal("Background step failed: Operation is not supported on this platform.", view.Progress.Last());
            Assert.False(view.ProcessRunning);
            Assert.Empty(view.Errors);
            // Before the failing step the root gets each of these folders. The new database is at
            // schema 4.3 from install.sql, and FilesEmailsDirectory points at the root's
            // fileemails folder.
            foreach (string dir in new[] { "app", "code_templates", "db", "filecases", "pc_inventory", "files", "fileassets", "Scheduler", "fileemails", "temp" })
            {
                Assert.True(Directory.Exists(Path.Combine(options.JaldetiaRoot, dir)), dir);
            }
            DbUtils db = new DbUtils(new Connectron(_sql.ConnectionString("fresh")));
            string message;
            Assert.Equal(4.3m, db.GetDBVersion(out message));
            Assert.Equal(Path.Combine(options.JaldetiaRoot, "fileemails"), SqlServerFixture.Scalar(db, "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'FilesEmailsDirectory'"));
        }

        [Fact]
        public void Job11_RestartScheduler_OnlyWhereTheInstanceHasOne()
        {
            string root = _sql.CreateRoot(SqlServerFixture.Key);
            ViewDouble view = Evaluated(root);
            // Without a Scheduler folder restart is disabled, yet raising the event still sets the
            // restarting message.
            Assert.False(view.CanRestartScheduler);
            view.Raise("RestartScheduler");
            Assert.Equal("Restarting scheduler service", view.Message);

            Directory.CreateDirectory(Path.Combine(root, "Scheduler"));
            // Raising FormShown again evaluates the root anew and finds the Scheduler folder.
            view.Raise("FormShown");
            Assert.True(view.CanRestartScheduler);
            view.Raise("RestartScheduler");
            // Mono has no service manager, so the stop fails, and that is shown.
            Assert.StartsWith("Error stopping Service: ", view.Message);
            Assert.Equal(view.Message, view.Errors.Single());
        }

        [Fact]
        public void Job12_BulkInstall_FromTheCommandLine_IsRefusedByTheLicenceServer()
        {
            // The root starts with no key. The command line passes the root, a connection string
            // to a second database, the key and a web root.
            string root = _sql.CreateRoot(null);
            string database = _sql.CreateProductDatabase();
            using (VersionServiceFixture service = new VersionServiceFixture())
            {
                string program = TempFolder.Create();
                // The program's build output sits under src/bin in the folder named like the
                // tests' own configuration folder; for tests in bin/Debug/net48 that is Debug. Its
                // net48 files are copied to a fresh folder.
                string output = Path.Combine(Path.Combine(Path.Combine(Hosts.RepositoryRoot, "src"), "bin"), Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'))));
                foreach (string file in Directory.GetFiles(Path.Combine(output, "net48")))
                {
                    File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
                }
                string config = Path.Combine(program, "Jaldetia.Configurator.exe.config");
                // The copied config is pointed at this test's version service instead of its
                // default address.
                File.WriteAllText(config, File.ReadAllText(config).Replace("http://localhost:8085/Support/WS/JaldetiaVersionService.asmx", service.Url));

                ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("Jaldetia.Configurator.exe \"{0}\" \"{1}\" {2} /kb/", root, _sql.ConnectionString(database), SqlServerFixture.Key));
                start.WorkingDirectory = program;
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                // MONO_IOMAP=all lets Mono resolve paths with backslashes and differing case.
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process bulk = Process.Start(start))
                {
                    string printed = bulk.StandardOutput.ReadToEnd();
                    // The process gets at most two minutes. The refusal is the only text printed,
                    // and the exit code is 1.
                    Assert.True(bulk.WaitForExit(120000));
                    Assert.Equal(VersionService.LicenceRefusal, printed.Trim());
                    Assert.Equal(1, bulk.ExitCode);
                }
            }
            // Even though the licence server refused, Web.config holds the new connection string,
            // the database holds the key, and the theme file is still in place.
            Assert.Equal(_sql.ConnectionString(database), new SettingsToDB(root).GetConnectionStringFromWebConfig(Path.Combine(root, @"app/Web.config")).DotNetConnString);
            Assert.Equal(SqlServerFixture.Key, SqlServerFixture.Scalar(SqlServerFixture.Database(root), "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'LicenseKey'"));
            Assert.Equal("skin", File.ReadAllText(Path.Combine(root, "app/App_Themes/Custom/theme.skin")));
        }
    }
}
