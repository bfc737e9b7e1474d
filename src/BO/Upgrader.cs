/*
 * Runs an install or upgrade of a Jaldetia instance as a series of steps. The steps fetch the
 * update package into an app-data work area, move its JaldetiaRoot folder into place, stop and
 * start IIS, bring the database to the package's version with SQL scripts, run service tasks and
 * post-upgrade executables, and finally archive the package and empty the work area.
 * SetInstallPaths must run before any other step, because every step reads the paths it sets;
 * DownloadUpdateFile and CopyUpdateFile call it. PerformUpgrade walks the upgrade's step list and
 * checks each step's result and its resulting status. Progress reaches listeners through one
 * shared StatusEventArgs raised by the CurrentStatus event.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using log4net;
using Jaldetia.Configurator.Utils;
using Jaldetia.Configurator.Release;
using Jaldetia.Configurator.DB;

namespace Jaldetia.Configurator.BO
{
    /// <summary>
    /// Subclasses override the virtual members; the base versions of ValidatePrerequisites,
    /// UpdateCode and ImplementUpdate report failure. PerformUpgrade indexes _stepStartStatus and
    /// _stepEndStatus for every step the upgrade reports, so both maps must be filled before it
    /// runs. This class never assigns them itself.
    /// </summary>
    public class Upgrader
    {
        /// <summary>
        /// The field is static and is resolved from the declaring method, so subclasses share this
        /// logger and log under the Upgrader type.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);    


        #region Constants

        /// <summary>
        /// Folder names placed under the app data path by SetInstallPaths: the working copy of the
        /// package, archived packages, and downloads.
        /// </summary>
        private const string INSTALL_DIR = "CurrentInstall";
        private const string ARCHIVE_DIR = "Archive";
        private const string DOWNLOAD_DIR = "Downloads";

        #endregion Constants

        #region Definitions

        /// <summary>
        /// Most steps have three values: in progress, succeeded and failed. PerformUpgrade compares
        /// the status a step leaves behind with the step's expected end value. Ready is 0, so a new
        /// Upgrader starts there.
        /// </summary>
        public enum UpgradeStatus
        {
            Ready = 0,
            Cancelled = 1,
            UpdatesFound = 2,
            NoUpdatesFound = 3,
            Downloading = 4,
            Downloaded = 5,
            ErrorDownloading = 6,
            Unzipping = 7,
            Unzipped = 8,
            ErrorUnzipping = 9,
            CheckingPrereqs = 10,
            PassedPrereqs = 11,
            FailedPrereqs = 12,
            StoppingIIS = 13,
            IISStopped = 14,
            ErrorStoppingIIS = 15,
            StartingIIS = 16,
            IISStarted = 17,
            ErrorStartingIIS = 18,
            UpgradingCode = 19,
            CodeUpgraded = 20,
            ErrorUpgradingCode = 21,
            ApplyingInitialStyles = 22,
            StylesApplied = 23,
            ErrorApplyingStyles = 24,
            PerformingPreUpgradeServiceTasks = 25,
            PreUpgradeServiceTasksComplete = 26,
            ErrorPerformingPreUpgradeServiceTasks = 27,
            PerformingPostUpgradeServiceTasks = 28,
            PostUpgradeServiceTasksComplete = 29,
            ErrorPerformingPostUpgradeServiceTasks = 30,
            RunningPostUpgradeExecs = 31,
            PostUpgradeExecsComplete = 32,
            ErrorRunningPostUpgradeExecs = 33,
            ImplementingCode = 34,
            CodeImplemented = 35,
            ErrorImplementingCode = 36,
            RegisteringDLL = 37,
            DLLRegistered = 38,
            ErrorRegisteringDLL = 39,
            DBUpdating = 40,
            DBUpdated = 41,
            ErrorUpdatingDB = 42,
            UpdateComplete = 43,
            CleaningUp = 44,
            Cleaned = 45,
            AllComplete = 46,
            ErrorInstalling = 47,           
        }

        #endregion Definitions

        #region Memebers

        /// <summary>
        /// The upgrade being applied. It is set only by DownloadUpdateFile or CopyUpdateFile, and
        /// most methods dereference it without a check, so one of those two must run first.
        /// </summary>
        protected BaseUpgrade _upgrade = null;
        /// <summary>
        /// The target instance. SetInstallPaths reads its JaldetiaRoot, so both entry methods
        /// assign this field before calling it.
        /// </summary>
        protected JaldetiaInstance _instance = null;
        /// <summary>
        /// Every step method writes this field. PerformUpgrade reads it after each step to decide
        /// whether the step really finished.
        /// </summary>
        protected UpgradeStatus _upgradeStatus = UpgradeStatus.Ready;

        /// <summary>
        /// Status assigned just before a step runs. PerformUpgrade reads the entry with the
        /// dictionary indexer, so a missing step throws KeyNotFoundException.
        /// </summary>
        protected IDictionary<BaseUpgrade.UpgradeSteps, UpgradeStatus> _stepStartStatus = null;
        /// <summary>
        /// Status a step must leave in _upgradeStatus for PerformUpgrade to accept it and move on.
        /// </summary>
        protected IDictionary<BaseUpgrade.UpgradeSteps, UpgradeStatus> _stepEndStatus = null;        
        protected IDictionary<UpgradeStatus, BaseUpgrade.UpgradeSteps> _stepNext = null;

        /// <summary>
        /// Backup locations beside the live app and Scheduler folders. The tick suffix makes the
        /// names differ on each SetInstallPaths call.
        /// </summary>
        protected string _appDirBackup;
        protected string _serviceDirBackup;
        /// <summary>
        /// The CurrentInstall\temp_JaldetiaRoot folder. CreateInitialCustomStyle reads themes from
        /// it, and the {JaldetiaTempRoot} token in post-upgrade executables expands to it.
        /// </summary>
        protected string _tempJaldetiaRoot;
        protected string _tempAppDir;
        /// <summary>
        /// DateTime.Now.Ticks as text, taken fresh on each SetInstallPaths call. It suffixes the
        /// backup folder names and the archived package name.
        /// </summary>
        protected string _uniqueExtenstion;
        // these would be the same root folder you template out
        protected string _installRootPath;
        protected string _archivePath;
        /// <summary>
        /// CurrentInstall\JaldetiaRoot, where the unzipped package root is moved. The SQL scripts
        /// are read from its db subfolder.
        /// </summary>
        protected string _installJaldetiaRoot;
        /// <summary>
        /// Live folders under the instance root. SetInstallPaths creates the Logs folder if it is
        /// missing.
        /// </summary>
        protected string _liveAppDir;
        protected string _liveServiceDir;
        protected string _schedulerLogsDir;
        protected string _downloadPath;
        /// <summary>
        /// A fixed folder under the OS temp path that does not depend on appDataPath, so every run
        /// shares it. DecompressDownloadFile empties it before each unzip.
        /// </summary>
        protected string _tempUnzipDir;

        /// <summary>
        /// Shared progress event data. DecompressDownloadFile, CreateInitialCustomStyle, CleanUp
        /// and PerformUpgrade replace it with a new instance. The other steps reuse the current one
        /// and create it only when it is null, so Error or Complete flags set earlier stay on the
        /// object they reuse.
        /// </summary>
        protected StatusEventArgs se = null;       

        protected string _anecdotes;
        protected string _installErrorMessage;

        /// <summary>
        /// Connection chosen for database work: the instance's regular connection when
        /// UseRegularConnAsSA is true, otherwise its SA connection. ApplyDBUpdate and
        /// ValidateSAConnection both reassign it.
        /// </summary>
        private Connectron updateConnection = null;

        /// <summary>
        /// Backs SkipDBUpdates. When it is true, PerformUpgrade treats the UpdateDB step as passed
        /// without calling ApplyDBUpdate.
        /// </summary>
        private bool _ignoreDBUpdateFailure = false;

        #endregion Members

        #region Props

        public UpgradeStatus Status
        {
            get { return _upgradeStatus; }
            set { _upgradeStatus = value; }
        }

        /// <summary>
        /// Reads straight from _upgrade, so reading it before an upgrade is assigned throws
        /// NullReferenceException.
        /// </summary>
        public string PreInstallWarning
        {
            get { return _upgrade.PreInstallWarning; }
        }

        public string InstallErrorMessage
        {
            get { return _installErrorMessage; }
            set { _installErrorMessage = value; }
        }

        public bool SkipDBUpdates
        {
            get { return _ignoreDBUpdateFailure; }
            set { _ignoreDBUpdateFailure = value; }
        }

        #endregion Props

        #region Events

        public delegate void CurrentStatusDelegate(object sender, StatusEventArgs e);
        /// <summary>
        /// Raised through ShowCurrentStatus. The sender is this Upgrader, except for unzip
        /// progress, which passes the compression utility as sender.
        /// </summary>
        public event CurrentStatusDelegate CurrentStatus;

        #endregion Events

        #region Methods

        /// <summary>
        /// Records the instance and upgrade, derives the paths, then asks the release handler for
        /// the upgrade's ReleaseTypeCode to copy the package into CurrentInstall. On success the
        /// status becomes Downloaded, the state DecompressDownloadFile requires. On failure an
        /// error event is raised and the status stays Downloading.
        /// </summary>
        public void DownloadUpdateFile(
            JaldetiaInstance instance,
            BaseUpgrade upgrade,
            string appDataPath
            )
        {
            this._instance = instance;
            this._upgrade = upgrade;
            SetInstallPaths(appDataPath);

            this._upgradeStatus = UpgradeStatus.Downloading;

            // initialize status event
            se = new StatusEventArgs();
            se.Message = "Downloading...";
            se.Max = 100;
            se.Current = 10;
            ShowCurrentStatus(this, se);

            // The factory picks the handler from the upgrade's release type and hands it the
            // instance's SA connection.
            BaseReleaseHandler release = ReleaseHandlerFactory.GetReleaseHandler(this._upgrade.ReleaseTypeCode, _instance.SAConnection);
            string newPath = string.Empty;
            // A result below 1 means failure. In that case newPath is shown in the error message
            // instead of being recorded.
            int status = release.CopyBinaryFromJaldetia(out newPath, _upgrade.DownloadFileURL, string.Empty, _installRootPath);
            if (status < 1)
            {
                se.Error = true;
                se.Message = String.Format("Could not download file: {0}", newPath);
                ShowCurrentStatus(this, se);
            }
            else
            {
                // DownloadFileFullPath is what DecompressDownloadFile unzips and what CleanUp
                // later archives.
                this._upgradeStatus = UpgradeStatus.Downloaded;
                this._upgrade.DownloadFileFullPath = newPath;

                // Complete the copy step
                se.Complete = true;
                se.Message = "Copy complete.";
                ShowCurrentStatus(this, se);
            }          
        }

        //
        // This should only be called when non-gui
        // methods used
        //
        public int CopyUpdateFile(
            out string message,
            JaldetiaInstance instance,
            BaseUpgrade upgrade,
            string appDataPath,
            string updateFilePath
            )
        {
            // Takes a package already on disk, copies it into CurrentInstall, and ends in the same
            // state DownloadUpdateFile reaches: status Downloaded with DownloadFileFullPath set.
            // It raises no status events; failures come back through the return value, the
            // message, or an exception.
            message = string.Empty;

            this._instance = instance;
            this._upgrade = upgrade;
            this._upgradeStatus = UpgradeStatus.Downloading;
            // Runs after _instance is assigned, because SetInstallPaths reads
            // _instance.JaldetiaRoot.
            SetInstallPaths(appDataPath);

            // copy the file to the install dir
            FileInfo f = new FileInfo(updateFilePath);
            string newFilePath = Path.Combine(_installRootPath, f.Name);
            
            if (File.Exists(newFilePath))
            {
                File.Delete(newFilePath);
            }

            // Checks again after the delete. If the file is still there, the method returns -1
            // with a message instead of letting File.Copy run against an existing target.
            if (File.Exists(newFilePath))
            {
                message = String.Format("Could not remove old previous file: {0}", newFilePath);
                Log.Error(message);
                return -1;
            }

            // Without the overwrite flag, File.Copy throws if the target exists. Exceptions here
            // and from FileInfo are not caught, so they reach the caller.
            File.Copy(updateFilePath, newFilePath);                       

            this._upgradeStatus = UpgradeStatus.Downloaded;
            this._upgrade.DownloadFileFullPath = newFilePath;
            return 1; 
        }

        /// <summary>
        /// Precondition: _upgradeStatus is Downloaded. The package must hold a top-level
        /// JaldetiaRoot folder. That folder ends up as CurrentInstall\JaldetiaRoot and becomes the
        /// upgrade's source directory.
        /// </summary>
        public virtual void DecompressDownloadFile()
        {
            // initialize status event
            se = new StatusEventArgs();
            se.Message = "UnZipping...";
            se.Max = 100;
            se.Current = 0;
            ShowCurrentStatus(this, se);

            // A failed or skipped download leaves any status other than Downloaded, so the method
            // stops before touching any folder.
            if (_upgradeStatus != UpgradeStatus.Downloaded)
            {
                _upgradeStatus = UpgradeStatus.ErrorUnzipping;
                se.Error = true;
                se.Message = "Update file not found.";
                Log.Error(se.Message);
                ShowCurrentStatus(this, se);
                return;
            }

            // decompress the file into the Source Dir
            FileCompressionUtil fc = new FileCompressionUtil();
            // attach event listeners
            fc.FileProgress += new FileCompressionUtil.FileProgressDelegate(OnFileProgress);

            // The utility's progress events are already wired to OnFileProgress, which copies
            // their Min, Max and Current into se.
            _upgradeStatus = UpgradeStatus.Unzipping;

            // clear the temp unzip dir
            FileUtils f = new FileUtils();
            string message = string.Empty;
            // The temp unzip folder is shared between runs, so files left by an earlier run are
            // removed first. A failure stops the method before anything is extracted.
            int status = f.DeleteFilesRecursively(out message, _tempUnzipDir);
            if (status < 1)
            {
                _upgradeStatus = UpgradeStatus.ErrorUnzipping;
                se.Error = true;
                se.Message = 
                    String.Format(
                        "Could not clear content from temp zip directory: {0} message: {1}", 
                        _tempUnzipDir,
                        message
                        );
                Log.Error(se.Message);
                ShowCurrentStatus(this, se);
                return;
            }

            FileInfo f1 = new FileInfo(_upgrade.DownloadFileFullPath);
            string destFilePath = Path.Combine(_tempUnzipDir, f1.Name);

            // Extracts into the temp unzip folder, not straight into CurrentInstall. Only the
            // JaldetiaRoot folder is moved on afterwards.
            status = 
                fc.UnZipFile(out message, _upgrade.DownloadFileFullPath, _tempUnzipDir);

            // Unsubscribes on both the success and failure paths. A new delegate for the same
            // target and method compares equal, so -= removes the earlier subscription.
            fc.FileProgress -= new FileCompressionUtil.FileProgressDelegate(OnFileProgress);

            if (status < 1)
            {
                _upgradeStatus = UpgradeStatus.ErrorUnzipping;
                se.Error = true;
                se.Message = string.Format("Could not unzip file: {0}", message);
                Log.Error(se.Message);
                ShowCurrentStatus(this, se);
            }
            else
            {
                // clear the Install dir
                if (Directory.Exists(this._installJaldetiaRoot))
                {
                    // Removes the package root left by an earlier run. Directory.Move throws when
                    // the destination already exists, so the move below depends on this.
                    status = f.DeleteFilesRecursively(out message, _installJaldetiaRoot, true);
                    if (status < 1)
                    {
                        _upgradeStatus = UpgradeStatus.ErrorUnzipping;
                        se.Message = string.Format("Could delete JaldetiaRoot in work location: {0}", message);
                        se.Error = true;
                        Log.Error(se.Message);
                        ShowCurrentStatus(this, se);

                        return;
                    }
                }

                // Only the JaldetiaRoot folder of the package is moved. Anything else unzipped
                // stays in the temp unzip dir until the next run clears it.
                string sourcePath = Path.Combine(_tempUnzipDir, "JaldetiaRoot");
                DirectoryInfo sourceDir = new DirectoryInfo(sourcePath);
                DirectoryInfo destDir = new DirectoryInfo(_installJaldetiaRoot);

                Log.InfoFormat("Moving: {0}", sourceDir);
                Log.InfoFormat("To: {0}", destDir);

                try
                {
                    // Any exception, such as the package having no top-level JaldetiaRoot folder,
                    // becomes ErrorUnzipping with the exception message.
                    Directory.Move(sourcePath, this._installJaldetiaRoot);
                }
                catch (Exception e)
                {
                    message = string.Format("Could not move directory to install location: {0}", e.Message);
                    this._upgradeStatus = UpgradeStatus.ErrorUnzipping;
                    se.Error = true;
                    se.Message = message;
                    Log.Error(se.Message);
                    ShowCurrentStatus(this, se);
                    return;
                }

                this._upgradeStatus = UpgradeStatus.Unzipped;
                // Later steps read the source directory from the upgrade object instead of
                // recomputing this path.
                this._upgrade.SourceDirectoryFullPath = this._installJaldetiaRoot;

                // Complete the decompress step
                se.Complete = true;
                se.Message = "Unzip complete.";
                ShowCurrentStatus(this, se);
            }             
        }

        /// <summary>
        /// Chooses a connection, reads the database version, and lets the upgrade's stepper plan
        /// the scripts from that version to the package's DBVersion. The loop re-reads the version
        /// before each script, so the stepper picks the next script from the database's actual
        /// state. Any failure returns -1 with the reason in message. Success ends with status
        /// DBUpdated and the FilesEmailsDirectory setting written.
        /// </summary>
        public virtual int ApplyDBUpdate(out string message)
        {
            message = string.Empty;
            // Reuses the current event object when there is one, so a caller's listener keeps
            // seeing the same instance.
            if (se == null)
            {
                se = new StatusEventArgs();
            }
            se.Message = "Updating Database...";
            // Max is replaced by the script count once the stepper has been initialized.
            se.Max = 4;
            se.Current = 0;

            ShowCurrentStatus(this, se);
            this._upgradeStatus = UpgradeStatus.DBUpdating;
            decimal currentDBVersion = decimal.MinusOne;
            decimal toVersion = decimal.MinusOne;
            string scriptName = string.Empty;
            string scriptFilePath = string.Empty;
            int status = -1;
            updateConnection = null;
            if (_instance.UseRegularConnAsSA)
            {
                updateConnection = _instance.Connection;
                Log.Info("Using regular conn for db updates.");
            }
            else
            {
                Log.Info("Using SA conn for db updates.");                
                updateConnection = _instance.SAConnection;
            }            

            // Both a missing connection and one reporting IsValid false end the step before any
            // version is read.
            if (updateConnection == null || updateConnection.IsValid == false)
            {
                this._upgradeStatus = UpgradeStatus.ErrorUpdatingDB;
                message = string.Format("Selected connection is null or not valid.");
                Log.Error(message);
                ShowCurrentStatus(this, se);
                return -1;
            }

            DbUtils DB = new DbUtils(updateConnection);

            // The target version comes from the package's UGInfo. The current version is read once
            // here to initialize the stepper and size the progress bar, then read again inside the
            // loop.
            toVersion = this._upgrade.UGInfo.DBVersion;
            currentDBVersion = DB.GetDBVersion(out message);

            DBUpdateStepper st = this._upgrade.UGInfo.Stepper;
            if (st == null)
            {
                this._upgradeStatus = UpgradeStatus.ErrorUpdatingDB;
                message = "UgInfo script stepper was null; cannot update db";
                Log.Error(message);
                ShowCurrentStatus(this, se);
                return -1;
            }

            st.Initialize(currentDBVersion, toVersion);

            // count the scripts
            int step = 0;
            // The progress maximum becomes the number of scripts the stepper reports for this
            // version range.
            se.Max = st.GetScriptCount(currentDBVersion, toVersion, true);
            se.Current = step;
            ShowCurrentStatus(this, se);

            DBUpdateScript next = null;
            // The loop ends only when the stepper reports AllDone. Each pass executes at most one
            // script.
            while (!st.AllDone)
            {
                currentDBVersion = DB.GetDBVersion(out message);
                
                // This is the only time we can fail as to looking for scripts 
                // is when we could not get our connection.  At all other times
                // we are going to look for a NULL dbScript to know if we need
                // to error out.
                if (currentDBVersion < DBUpdateScript.NoDBVersion)
                {
                    this._upgradeStatus = UpgradeStatus.ErrorUpdatingDB;
                    message = "Could not get db version from db";
                    Log.Error(message);
                    ShowCurrentStatus(this, se);
                    return -1;
                }

                // The next script depends on the version just read, so a script that raises the
                // version moves the stepper forward.
                next = st.GetNext(currentDBVersion);
                // AllDone is checked again after GetNext, so a call that finishes the stepper does
                // not use next or run a script.
                if (!st.AllDone)
                {
                    // While rolling back, the scripts still run through this same loop, with the
                    // error status set; the update still fails when every rollback script succeeds.
                    if (st.RollingBack)
                    {
                        this._upgradeStatus = UpgradeStatus.ErrorUpdatingDB;
                        se.Message = "Error updating db.  Rolling back changes...";
                        Log.Error(se.Message);
                        ShowCurrentStatus(this, se);
                    }
                    scriptName = next.ScriptName;
                    scriptFilePath = Path.Combine(_installJaldetiaRoot, String.Format("db\\{0}",scriptName));
                    Log.InfoFormat("Running sql script: {0}", scriptFilePath);
                    se.Message = string.Format("Running: {0}", scriptName);
                    // Pre-increment, so the first script shows as step 1 of Max.
                    se.Current = ++step;
                    ShowCurrentStatus(this, se);
                    // Each script decides whether it runs inside a transaction through its
                    // TransactionWrap flag.
                    status = DB.ExecuteSqlScriptFile(out message, scriptFilePath, next.TransactionWrap);
                    // A failing script ends the method at once. No later script runs, including
                    // any rollback script the stepper would have chosen.
                    if (status < 1)
                    {
                        this._upgradeStatus = UpgradeStatus.ErrorUpdatingDB;
                        message = string.Format("Script Error: {0}", message);
                        Log.Error(message);
                        ShowCurrentStatus(this, se);
                        return -1;                       
                    }                  
                }
            }

            // Checked after the loop, so a run that finished by rolling back returns -1 and does
            // not write the FilesEmailsDirectory setting.
            if (st.RollingBack)
            {
                this._upgradeStatus = UpgradeStatus.ErrorUpdatingDB;
                message = "DB update failed; its changes were rolled back.";
                Log.Error(message);
                ShowCurrentStatus(this, se);
                return -1;
            }

            // The result of this write does not affect the return value. The out message holds
            // whatever UpdateSetting reports.
            DB.UpdateSetting(out message, "FilesEmailsDirectory", "STRI", _instance.FilesEmailsDirectory);

            this._upgradeStatus = UpgradeStatus.DBUpdated;
            se.Message = "DB Update Complete.";
            Log.Info(se.Message);
            ShowCurrentStatus(this, se);
            return 1;
        }

        /// <summary>
        /// Creates a fresh database or its tables from the package's install scripts. When
        /// requested, the database is first dropped and recreated through master. Then each install
        /// script runs against the new database. It uses a connection built from the options, not
        /// the instance's connections. On success the status becomes DBUpdated, as after an
        /// upgrade.
        /// </summary>
        public int InstallDatabase(out string message, InstallOptions options)
        {
            message = string.Empty;
            int status = -1;

            // initialize status event
            if (se == null)
            {
                se = new StatusEventArgs();
            }

            se.Message = "Database...";
            se.Max = 6;
            se.Current = 1;

            ShowCurrentStatus(this, se);

            // The scripts are copied into a SortedList, so they run in key order, not list order.
            // With file-name keys 02_data.sql and 01_schema.sql, 01_schema.sql runs first. A
            // duplicate key makes SortedList.Add throw ArgumentException.
            SortedList scripts = new SortedList();
            for (int i = 0; i < _upgrade.UGInfo.InstallDBScripts.Count; i++)
            {
                scripts.Add(_upgrade.UGInfo.InstallDBScripts[i].Key, _upgrade.UGInfo.InstallDBScripts[i].Value);
            }

            Connectron newConnection = new Connectron();
            newConnection.Server = options.DbServerName;
            newConnection.DatabaseName = options.DatabaseName;            
            newConnection.UserName = options.DbUserName;
            newConnection.Password = options.DbPassword;

            // The name is wrapped in brackets with any ] doubled, so the name my]db becomes
            // [my]]db].
            string quotedDatabaseName = QuoteSqlIdentifier(options.DatabaseName);

            StringBuilder sb = new StringBuilder();
            // Switching to master first lets the target database be dropped, since SQL Server
            // refuses to drop the database a session is using. GO lines separate the batches. The
            // script drops any existing database with the same name, together with its data.
            sb.AppendLine("USE [master] ");
            sb.AppendLine("GO");
            // The name is also used inside a string literal, so single quotes are doubled: O'Brien
            // becomes O''Brien.
            sb.AppendFormat("IF EXISTS(SELECT * FROM sysdatabases WHERE name='{0}') ", EscapeSqlLiteral(options.DatabaseName));
            sb.AppendLine();
            sb.AppendFormat(" DROP DATABASE {0} ", quotedDatabaseName);
            sb.AppendLine();
            sb.AppendLine("GO");
            sb.AppendFormat("CREATE DATABASE {0} ", quotedDatabaseName);
            sb.AppendLine();

            // The create script runs against master because the target database may not exist yet.
            newConnection.DatabaseName = "master";
            DbUtils DB = null;
            DB = new DbUtils(newConnection);

            // When CreateDB is false the drop and create are skipped, and the database named in
            // the options must already exist for the table scripts.
            if (options.CreateDB)
            {
                se.Message = "Creating database...";
                ShowCurrentStatus(this, se);
                // The script runs without a transaction wrap, because SQL Server does not allow
                // CREATE or DROP DATABASE inside a user transaction.
                status = DB.ExecuteSqlScript(out message, sb.ToString(), false);
                if (status < 1)
                {
                    message = string.Format("Script Error: {0}", message);
                    Log.Error(message);
                    ShowCurrentStatus(this, se);
                    return -1;
                }
            }

            // Start for real
            DB = null;
            // The connection is rebuilt against the target database, so the table scripts run
            // there and not in master.
            newConnection.DatabaseName = options.DatabaseName;
            DB = new DbUtils(newConnection);

            // Progress starts at step 2, after the create step. With 3 scripts, Max is 4 and the
            // scripts show as 2, 3 and 4, so the bar reaches Max on the last script.
            int scriptCount = scripts.Count + 1;
            int step = 2;
            bool transWrap = false;

            if (options.CreateTables)
            {                
                se.Complete = false;
                se.Message = "Creating tables...";
                se.Max = scriptCount;                
                ShowCurrentStatus(this, se);

                transWrap = true;

                string fullPath = string.Empty;
                string file = string.Empty;
                string msg = string.Empty;                

                for (int j = 0; j < scripts.Count; j++)
                {
                    file = scripts.GetKey(j).ToString();
                    msg = scripts.GetByIndex(j).ToString();
                    fullPath = Path.Combine(_installJaldetiaRoot, String.Format("db\\{0}", file));
                    Log.InfoFormat("Running sql script: {0}", fullPath);
                    se.Message = msg;
                    se.Current = step;
                    ShowCurrentStatus(this, se);

                    // Only a script named exactly fulltext.sql runs unwrapped, since full-text
                    // catalog statements cannot run inside a user transaction in SQL Server. Every
                    // other script runs inside one.
                    if (file.Equals("fulltext.sql"))
                    {
                        transWrap = false;
                    }
                    else
                    {
                        transWrap = true;
                    }
                    status = DB.ExecuteSqlScriptFile(out message, fullPath, transWrap);
                    if (status < 1)
                    {
                        se.Error = true;
                        se.Message = String.Format("Could not run script: {0}. Error: {1}", file, message);
                        Log.Error(se.Message);
                        ShowCurrentStatus(this, se);
                        return -1;
                    }

                    step++;
                }
            }

            // The setting is written even when CreateTables is false. Its result does not change
            // the return value.
            DB.UpdateSetting(out message, "FilesEmailsDirectory", "STRI", _instance.FilesEmailsDirectory);

            this._upgradeStatus = UpgradeStatus.DBUpdated;
            se.Message = "DB Installation complete.";
            Log.Info(se.Message);
            ShowCurrentStatus(this, se);
            return 1;
        }

        /// <summary>
        /// Bracket-quotes a SQL Server identifier, doubling any closing bracket. Null gives [].
        /// </summary>
        private static string QuoteSqlIdentifier(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Doubles single quotes for use inside a T-SQL string literal. Null gives an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Installs the custom theme from temp_JaldetiaRoot, then copies two folders with overwrite.
        /// The dictionary keys are Default theme in the package and pc_inventory in the package,
        /// which maps to the live instance.
        /// </summary>
        public int CreateInitialCustomStyle(out string message)
        {
            message = string.Empty;
            Log.Info("Creating initial Custom style.");

            _upgradeStatus = UpgradeStatus.ApplyingInitialStyles;

            // initialize status event
            se = new StatusEventArgs();
            se.Message = "Creating styles...";
            se.Max = 4;
            se.Current = 1;

            ShowCurrentStatus(this, se);

            // The theme install works on the temp package copy. Its result and message are not
            // checked, and the copies below proceed either way.
            SettingsToDB settings = new SettingsToDB(this._tempJaldetiaRoot);
            string settingsMessage = string.Empty;

            settings.InstallCustomTheme(out settingsMessage, _tempJaldetiaRoot, false);

            // With app data C:\Data this gives
            // C:\Data\CurrentInstall\JaldetiaRoot\app\App_Themes\Default and
            // C:\Data\CurrentInstall\temp_JaldetiaRoot\app\App_Themes\Custom.
            string sourceRelRootThemesPath = Path.Combine("app", "App_Themes");
            string sourceRelCustomThemePath = Path.Combine(sourceRelRootThemesPath, "Custom");
            string destRelDefaultThemePath = Path.Combine(sourceRelRootThemesPath, "Default");            
            string destDefaultThemePath = Path.Combine(_installJaldetiaRoot, destRelDefaultThemePath);
            string sourceCustomThemePath = Path.Combine(_tempJaldetiaRoot, sourceRelCustomThemePath);

            string sourcePCInventoryPath = Path.Combine(_installJaldetiaRoot, "pc_inventory");
            // The pc_inventory pair goes to the live instance root, not to the package copy.
            string destPCInventoryPath = Path.Combine(_instance.JaldetiaRoot, "pc_inventory");

            Dictionary<string, string> sourceDestDirs = new Dictionary<string, string>();
            sourceDestDirs.Add(destDefaultThemePath, sourceCustomThemePath);
            sourceDestDirs.Add(sourcePCInventoryPath, destPCInventoryPath);

            FileUtils fu = new FileUtils();
            if (fu == null)
            {
                message = "Could not create FileUtils object";
                Log.Error(message);
                _upgradeStatus = UpgradeStatus.ErrorApplyingStyles;
                return -1;
            }

            // Copy over the directories in an overwrite manner
            int status = fu.CopyDirs(out message, sourceDestDirs, true);
            if (status < 1)
            {
                message = string.Format("Error copying style files: {0}", message);
                Log.Error(message);
                _upgradeStatus = UpgradeStatus.ErrorApplyingStyles;
            }
            else
            {
                // Progress jumps from 1 to 4, since the copy reports no intermediate steps.
                se.Current = 4;
                ShowCurrentStatus(this, se);
                _upgradeStatus = UpgradeStatus.StylesApplied;
            }

            return status;
        }

        /// <summary>
        /// Archives the package under a unique name, then deletes every subfolder and file left in
        /// CurrentInstall. Only a failed archive move returns -1. A failed delete is logged and
        /// skipped, so the method still returns 1, while message keeps the last delete error.
        /// </summary>
        public int CleanUp(out string message)
        {
            message = string.Empty;
            Log.Info("Starting cleanup.");

            _upgradeStatus = UpgradeStatus.CleaningUp;

            // initialize status event
            se = new StatusEventArgs();
            se.Message = "Cleaning up...(archiving)";
            se.Max = 4;
            se.Current = 1;

            ShowCurrentStatus(this, se);

            // Suffixes the package name with the run's ticks: update.zip with ticks
            // 638400000000000000 becomes update.zip-638400000000000000.
            string zipFileArchiveName = String.Format("{0}-{1}", Path.GetFileName(_upgrade.DownloadFileFullPath), _uniqueExtenstion);
            
            // When the package file is missing, archiving is skipped without an error.
            if (File.Exists(_upgrade.DownloadFileFullPath))
            {
                try
                {
                    // The move happens before the deletions below. The package sits in
                    // CurrentInstall, so the file loop would otherwise delete it.
                    File.Move(_upgrade.DownloadFileFullPath, Path.Combine(_archivePath, zipFileArchiveName));
                }
                catch (Exception e)
                {
                    message = String.Format("Could not move zip file: {0}", e.Message);
                    Log.Error(message);
                    return -1;
                }
            }

            se.Message = "Cleaning up...(removing temp files)";
            se.Current = 2;
            ShowCurrentStatus(this, se);

            // delete the remaining stuff in install dir
            DirectoryInfo di = new DirectoryInfo(_installRootPath);
            // Deletes every subfolder recursively, including the package root and
            // temp_JaldetiaRoot. A folder that cannot be removed does not stop the others.
            DirectoryInfo[] diArr = di.GetDirectories("*");
            foreach (DirectoryInfo d in diArr)
            {
                try
                {
                    d.Delete(true);
                }
                catch (Exception e)
                {
                    message = String.Format("Could not remove directory: {0} exception: {1}", d.FullName, e.Message);
                    Log.Error(message);
                }
            }

            se.Current = 3;
            ShowCurrentStatus(this, se);

            // Files directly in CurrentInstall are deleted after the folders, each one
            // independently.
            FileInfo[] fiArr = di.GetFiles("*");
            foreach (FileInfo fi in fiArr)
            {
                try
                {
                    fi.Delete();
                }
                catch (Exception e)
                {
                    message = String.Format("Could not remove file: {0} exception: {1}", fi.FullName, e.Message);
                    Log.Error(message);
                }
            }

            _upgradeStatus = UpgradeStatus.Cleaned;
            se.Current = 4;
            ShowCurrentStatus(this, se);

            return 1;
        }

        /// <summary>
        /// Raising with no subscribers is skipped, so the steps can run without any listener
        /// attached.
        /// </summary>
        protected void ShowCurrentStatus(object sender, StatusEventArgs e)
        {
            if (CurrentStatus != null)
            {
                CurrentStatus(sender, e);
            }
        }

        /// <summary>
        /// Chooses the same connection ApplyDBUpdate will use, and returns true only when that
        /// connection can reach the database and also has SA privileges. A null connection returns
        /// false with an empty message. The second log line reports the final result, so it also
        /// shows False when the first check failed.
        /// </summary>
        public bool ValidateSAConnection(out string message)
        {           
            message = string.Empty;
            updateConnection = null;
            if (_instance.UseRegularConnAsSA)
            {
                updateConnection = _instance.Connection;
                Log.Info("Validating regular conn db updates.");
            }
            else
            {
                Log.Info("Validating SA conn for db updates.");
                updateConnection = _instance.SAConnection;
            }

            DbUtils DB;
            DB = new DbUtils(updateConnection);

            bool success = false;
            if (updateConnection != null)
            {                
                success = DB.CanTouchDB(out message, updateConnection.GetConnectionString(Connectron.Platform.DotNet), updateConnection.Provider);
                Log.InfoFormat("Can touch the db: {0}", success);
                if (success)
                {
                    success = DB.ConnectionHasSAPrivileges(out message, updateConnection.GetConnectionString(Connectron.Platform.DotNet), updateConnection.Provider);
                }
                Log.InfoFormat("Connection has SA privileges: {0}", success);
            }
           
            return success;
        }

        /// <summary>
        /// Derives every working path from the app data folder and the live instance root. For
        /// appDataPath C:\Data this gives C:\Data\CurrentInstall, C:\Data\Archive and
        /// C:\Data\Downloads, with the package root at C:\Data\CurrentInstall\JaldetiaRoot.
        /// </summary>
        protected void SetInstallPaths(string appDataPath)
        {
            // these would be the same root folder you template out
            _installRootPath = Path.Combine(appDataPath, INSTALL_DIR);
            _archivePath = Path.Combine(appDataPath, ARCHIVE_DIR);
            _downloadPath = Path.Combine(appDataPath, DOWNLOAD_DIR);

            this._installJaldetiaRoot = Path.Combine(_installRootPath, "JaldetiaRoot");
            // This folder is the same for every appDataPath, so separate runs share it.
            this._tempUnzipDir = Path.Combine(Path.GetTempPath(), "JaldetiaUnzipDir");
            // Taken again on every call, so calling SetInstallPaths twice in one run yields
            // different backup and archive names.
            this._uniqueExtenstion = DateTime.Now.Ticks.ToString();

            // The ticks are appended with no separator: for root D:\Site and ticks 123 the backup
            // is D:\Site\app.backup123.
            this._appDirBackup = Path.Combine(_instance.JaldetiaRoot, "app.backup" + this._uniqueExtenstion);
            this._serviceDirBackup = Path.Combine(_instance.JaldetiaRoot, "Scheduler.backup" + this._uniqueExtenstion);
            this._tempJaldetiaRoot = Path.Combine(_installRootPath, "temp_JaldetiaRoot");
            this._tempAppDir = Path.Combine(_tempJaldetiaRoot, "app");

            this._liveAppDir = Path.Combine(this._instance.JaldetiaRoot, "app");            
            this._liveServiceDir = Path.Combine(_instance.JaldetiaRoot, "Scheduler");
            this._schedulerLogsDir = Path.Combine(_instance.JaldetiaRoot, "Logs");

            Log.InfoFormat("Temp unzip dir: {0}", _tempUnzipDir);            

            // add these dirs if they don't already exist
            try
            {
                // Each folder is created only if it is missing; existing folders and their
                // contents are left alone.
                if (!Directory.Exists(this._installRootPath))
                {
                    Directory.CreateDirectory(this._installRootPath);
                }

                if (!Directory.Exists(this._archivePath))
                {
                    Directory.CreateDirectory(this._archivePath);
                }

                if (!Directory.Exists(this._downloadPath))
                {
                    Directory.CreateDirectory(this._downloadPath);
                }

                if (!Directory.Exists(this._tempUnzipDir))
                {
                    Directory.CreateDirectory(this._tempUnzipDir);
                }

                if (!Directory.Exists(this._tempJaldetiaRoot))
                {
                    Directory.CreateDirectory(this._tempJaldetiaRoot);
                }

                if (!Directory.Exists(this._tempAppDir))
                {
                    Directory.CreateDirectory(this._tempAppDir);
                }

                if (!Directory.Exists(this._schedulerLogsDir))
                {
                    Directory.CreateDirectory(this._schedulerLogsDir);
                }
            }
            catch (Exception ex)
            {
                // One try covers all the creations, so the first failure skips the remaining
                // folders. It is only logged, and the method returns normally.
                Log.ErrorFormat("Could not create directory: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Runs up to StepCount iterations. Each one asks the upgrade for its current step, sets
        /// that step's start status, dispatches it, then requires a result of at least 1 and the
        /// expected end status before calling StepCompleted to advance. The first failing step ends
        /// the run, so later steps such as StartIIS do not run. The Done step marks the event
        /// complete and returns.
        /// </summary>
        public void PerformUpgrade()
        {
            string message = string.Empty;
            int status = -1;
            bool isDone = false;
            
            BaseUpgrade.UpgradeSteps curStep = BaseUpgrade.UpgradeSteps.Done;
			
			se = new StatusEventArgs();
            se.Message = "Starting update...";
            se.Max = 100;
            se.Current = 0;
            ShowCurrentStatus(this, se);

            // If StepCount iterations pass without reaching Done, the method ends without marking
            // the event complete.
            for (int i = 0; i < _upgrade.StepCount; i++)
            {
                curStep = _upgrade.CurrentStep;
                _upgradeStatus = _stepStartStatus[curStep];                
                UpgradeStatus successStatus = this._stepEndStatus[curStep];                

                switch (curStep)
                {
                    // The expected end status is passed in, so StartStopIIS sets exactly the
                    // status the check below requires.
                    case BaseUpgrade.UpgradeSteps.StopIIS: status = StartStopIIS(out message, false, successStatus, UpgradeStatus.ErrorStoppingIIS); break;
                    case BaseUpgrade.UpgradeSteps.StartIIS: status = StartStopIIS(out message, true, successStatus, UpgradeStatus.ErrorStartingIIS); break;
                    case BaseUpgrade.UpgradeSteps.RegisterDlls: status = RegisterDLL(out message); break;
                    case BaseUpgrade.UpgradeSteps.UpgradeCode: status = UpdateCode(out message); break;
                    case BaseUpgrade.UpgradeSteps.RunPostUpgradeExecs: status = RunPostInstallExecs(out message); break;
                    case BaseUpgrade.UpgradeSteps.ImplementNewCode: status = ImplementUpdate(out message); break;
                    // When DB updates are skipped, _upgradeStatus keeps the start status, which is
                    // why the end-status check below makes an exception for this step.
                    case BaseUpgrade.UpgradeSteps.UpdateDB:
                        if (this.SkipDBUpdates)
                        {
                            status = 1;
                        }
                        else
                        {
                            status = ApplyDBUpdate(out message);
                        }
                        break;
                    case BaseUpgrade.UpgradeSteps.Archive: status = CleanUp(out message); break;
                    case BaseUpgrade.UpgradeSteps.PerformPreUpgradeServiceTasks: status = PerformPreUpgradeServiceTasks(out message); break;
                    case BaseUpgrade.UpgradeSteps.PerformPostUpgradeServiceTasks: status = PerformPostUpgradeServiceTasks(out message); break;
                    case BaseUpgrade.UpgradeSteps.Done:
                        {
                            isDone = true;
                            se.Complete = true; ;
                            ShowCurrentStatus(this, se);
                        } break;
                    // An unlisted step leaves status as it was. On the first iteration that is -1,
                    // so the run fails; later it holds the previous step's result, and the
                    // end-status check decides.
                    default: break;
                }

                if (isDone)
                {
                    return;
                }

                if (status < 1)
                {
                    se.Error = true;
                    se.Message = string.Format("Update step failed: {0}", message);
                    Log.Error(se.Message);
                    ShowCurrentStatus(this, se);
                    return;
                }                

                // A step that returns success but leaves a different status still ends the run.
                if (successStatus != this._upgradeStatus)
                {
                    if (curStep == BaseUpgrade.UpgradeSteps.UpdateDB && this.SkipDBUpdates)
                    {
                    }
                    else
                    {
                        se.Error = true;
                        se.Message = string.Format("Upgdate step yielded unexpected status: {0}", _upgradeStatus);
                        Log.Error(se.Message);
                        ShowCurrentStatus(this, se);
                        return; 
                    }
                }

                // Called only after both checks pass, so a failing step is never marked completed.
                _upgrade.StepCompleted(curStep);
            }
        }

        /// <summary>
        /// Both wrappers run the service tasks for their timing type; PerformUpgrade dispatches the
        /// service-task steps to them.
        /// </summary>
        private int PerformPostUpgradeServiceTasks(out string message)
        {
            return RunServiceTasks(out message, UpgradeInfo.ServiceTaskTimingTypes.AfterUpgrade);
        }

        private int PerformPreUpgradeServiceTasks(out string message)
        {
            return RunServiceTasks(out message, UpgradeInfo.ServiceTaskTimingTypes.BeforeUpgrade);           
        }

        /// <summary>
        /// Runs each executable in the package's post-upgrade list after expanding path tokens in
        /// the exe path and arguments. A failing executable is logged and the loop continues. The
        /// method always sets PostUpgradeExecsComplete and returns 1, and an empty list sets a
        /// progress Max of 0.
        /// </summary>
        public int RunPostInstallExecs(out string message)
        {            
            message = string.Empty;
            int status = 1;
            if (se == null)
            {
                se = new StatusEventArgs();
            }

            string theExe = string.Empty;
            string exe = string.Empty;
            string guiMessage = string.Empty;
            string args = string.Empty;

            int totalToDo = _upgrade.UGInfo.PostUpgradeExecList.Count;
            int execSoFar = 0;

            se.Message = "Running post upgrade execuatables.";
            se.Max = totalToDo;
            se.Current = execSoFar;

            ShowCurrentStatus(this, se);           

            foreach (PostUGExeFileInfo f in _upgrade.UGInfo.PostUpgradeExecList)
            {
                execSoFar++;
                exe = f.Exe;
                guiMessage = f.GuiMessage;
                args = f.Args;
                
 
                se.Message = guiMessage;
                ShowCurrentStatus(this, se);

                theExe = exe;

                // the simple tokens to expand
                System.Text.RegularExpressions.Regex regex = 
                    new System.Text.RegularExpressions.Regex("{JaldetiaRoot}");
                // The braces are matched literally because they do not form a regex quantifier.
                // With root D:\Site, {JaldetiaRoot}\tool.exe becomes D:\Site\tool.exe in both the
                // exe path and the arguments.
                theExe = regex.Replace(theExe, string.Format("{0}", _instance.JaldetiaRoot));
                args = regex.Replace(args, string.Format("{0}", _instance.JaldetiaRoot));

                System.Text.RegularExpressions.Regex tempRegex =
                    new System.Text.RegularExpressions.Regex("{JaldetiaTempRoot}");
                theExe = tempRegex.Replace(theExe, this._tempJaldetiaRoot);
                args = tempRegex.Replace(args, this._tempJaldetiaRoot);

                System.Text.RegularExpressions.Regex sysRegex =
                    new System.Text.RegularExpressions.Regex("{SystemDirectory}");
                // {SystemDirectory} is expanded only in the exe path, not in the arguments, so
                // {SystemDirectory}\regsvr32.exe becomes a path under the Windows system folder.
                theExe = sysRegex.Replace(theExe, string.Format("{0}", Environment.SystemDirectory));


                Log.InfoFormat("Running exe: {0}", theExe);
                // The result only decides whether an error is logged; it does not stop the loop or
                // change the return value.
                status = WebServer.RunExe(out message, theExe, args);
                if (status < 1)
                {
                    Log.Error("Error running exe: " + message);
                }

                se.Current = execSoFar;
                ShowCurrentStatus(this, se);
            }

            this._upgradeStatus = UpgradeStatus.PostUpgradeExecsComplete;
            return 1;
        }

        /// <summary>
        /// Picks the task list for the timing type. For BeforeUpgrade and AfterUpgrade it sets the
        /// completion status before any task runs, so PerformUpgrade accepts the step even when
        /// tasks fail; failures are only logged. AfterInstall leaves the status unchanged, and an
        /// unknown timing returns -1. An instance without a scheduler, or an empty list, returns 1
        /// before any event is raised.
        /// </summary>
        public int RunServiceTasks(out string message, UpgradeInfo.ServiceTaskTimingTypes taskTimingType)
        {
            message = string.Empty;
            int status = 1;
            if (se == null)
            {
                se = new StatusEventArgs();
            }

            IList<ServiceTaskInfo> serviceTaskList = null;

            switch (taskTimingType)
            {
                case UpgradeInfo.ServiceTaskTimingTypes.BeforeUpgrade: 
                    serviceTaskList = _upgrade.UGInfo.PreUGServiceTaskList; 
                    _upgradeStatus = UpgradeStatus.PreUpgradeServiceTasksComplete;
                    break;
                case UpgradeInfo.ServiceTaskTimingTypes.AfterUpgrade: 
                    serviceTaskList = _upgrade.UGInfo.PostUGServiceTaskList; 
                    _upgradeStatus = UpgradeStatus.PostUpgradeServiceTasksComplete;
                    break;
                case UpgradeInfo.ServiceTaskTimingTypes.AfterInstall: serviceTaskList = _upgrade.UGInfo.PostInstallServiceTaskList; break;
                default: return -1; 
            }

            if (!this._instance.HasScheduler)
            {
                return status;
            }

            if (serviceTaskList == null || serviceTaskList.Count == 0)
            {
                return status; //yes there are no tasks
            }

            int totalToDo = serviceTaskList.Count;
            int tasksSoFar = 0;

            se.Message = "Managing Services...";
            se.Max = totalToDo;
            se.Current = tasksSoFar;
            ShowCurrentStatus(this, se);

            foreach (ServiceTaskInfo service in serviceTaskList)
            {
                tasksSoFar++;
                // When a task has no GUI message, the previous message stays on the event.
                if (!String.IsNullOrEmpty(service.GuiMessage))
                {
                    se.Message = service.GuiMessage;
                }
                ShowCurrentStatus(this, se);

                string newRelPath = string.Empty;
                // The path is rewritten on the task object itself, so a later run over the same
                // list finds the token already gone. Only the exact "{JaldetiaRoot}\" form is
                // replaced.
                if (service.ServicePath.Equals(string.Empty) == false)
                {
                    //we can subsitute {JaldetiaRoot}\
                    string tokenPath = "{JaldetiaRoot}\\";
                    // With root D:\Site, {JaldetiaRoot}\Scheduler\svc.exe becomes
                    // D:\Site\Scheduler\svc.exe.
                    if (service.ServicePath.Contains(tokenPath))
                    {
                        newRelPath = service.ServicePath.Replace(tokenPath, "");
                        service.ServicePath = Path.Combine(_instance.JaldetiaRoot, newRelPath);
                    }
                }

                Log.InfoFormat("Running service action: {0}", service.ActionType);
                status = WebServer.RunServiceAction(out message, service);
                if (status < 1)
                {
                    Log.Error("Error running service action: " + message);
                }

                se.Current = tasksSoFar;
                ShowCurrentStatus(this, se);
            }

            // Returns 1 whatever the individual actions returned.
            return 1;
        }

        /// <summary>
        /// Forwards the compression utility's progress into the shared event and overwrites its
        /// Min, Max and Current. The event is raised with the utility as sender.
        /// </summary>
        protected void OnFileProgress(object sender, ProgressBarEventArgs e)
        {
            if (se == null)
            {
                return; // don't do anything if the active task doesn't measure progress.
            }

            se.Min = e.Min;
            se.Max = e.Max;
            se.Current = e.Current;
            ShowCurrentStatus(sender, se);
        }

        private bool IsDBUpdatePermissable()
        {
            if (this._upgradeStatus == UpgradeStatus.PassedPrereqs || this._upgradeStatus == UpgradeStatus.CodeUpgraded)
            {
                return true;
            }

            return false;
        }

        #endregion Methods

        #region Virtual Methods

        /// <summary>
        /// The base version always fails with an empty message.
        /// </summary>
        public virtual bool ValidatePrerequisites(out string message)
        {
            message = string.Empty;
            return false;
        }

        public virtual void LoadStepperData()
        {
        }

        public virtual void ApplyUpdate()
        {
        }

        /// <summary>
        /// The base version returns -1, so PerformUpgrade stops at the ImplementNewCode step unless
        /// a subclass overrides this.
        /// </summary>
        public virtual int ImplementUpdate(out string message)
        {
            message = string.Empty;
            return -1;
        }

        /// <summary>
        /// The base version returns -1, so the UpgradeCode step fails unless a subclass overrides
        /// this.
        /// </summary>
        public virtual int UpdateCode(out string message)
        {
            message = string.Empty;
            return -1;
        }

        /// <summary>
        /// Registers app\com\kb.dll under the live instance root, so for root D:\Site the path is
        /// D:\Site\app\com\kb.dll. On failure it sets ErrorRegisteringDLL and returns the raw
        /// result without raising a further event.
        /// </summary>
        public int RegisterDLL(out string message)
        {
            message = string.Empty;

            // initialize status event
            if (se == null)
            {
                se = new StatusEventArgs();
            }

            se.Message = "Registering kb dll";
            se.Max = 100;
            se.Current = 30;

            ShowCurrentStatus(this, se);
            string path = Path.Combine(this._instance.JaldetiaRoot, "app\\com\\kb.dll");
            int status = WebServer.RegisterDLL(out message, path);
            if (status < 1)
            {
                this._upgradeStatus = UpgradeStatus.ErrorRegisteringDLL;
                return status;
            }

            this._upgradeStatus = UpgradeStatus.DLLRegistered;
            se.Current = 100;

            ShowCurrentStatus(this, se);

            return status;
        }

        /// <summary>
        /// The caller supplies the success and failure statuses, so one method serves both IIS
        /// steps. Any positive result from WebServer is normalized to 1; a result of 2, for
        /// example, returns 1.
        /// </summary>
        public int StartStopIIS(out string message, bool start, UpgradeStatus success, UpgradeStatus failed)
        {
            message = string.Empty; ;
            string action = string.Empty;
            int status = -1;

            // initialize status event
            if (se == null)
            {
                se = new StatusEventArgs();
            }
            if (start)
            {
                action = "Starting IIS...";
            }
            else
            {
                action = "Stopping IIS...";
            }

            se.Message = action;
            se.Max = 100;
            se.Current = 30;

            ShowCurrentStatus(this, se);

            if (start)
            {
                status = WebServer.StartIIS(out message);
            }
            else
            {
                status = WebServer.StopIIS(out message);
            }

            // On failure the raw result is returned and the caller's failure status is set. The
            // message is logged but not put on the event.
            if (status < 1)
            {
                Log.Error(message);
                this._upgradeStatus = failed;
                return status;
            }

            this._upgradeStatus = success;
            return 1;
        }

        #endregion Virtual Methods       
    }
}
