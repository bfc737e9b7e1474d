/*
 * Upgrades the installed application code in two stages. UpdateCode first copies the live app
 * directory into a temp app directory. It then lays the new release over the temp root with
 * FileUtils.SmartCopy, following the copy rules in the upgrade info. ImplementUpdate then moves
 * the live app and scheduler directories to their backup paths, copies the temp app directory into
 * place with the old ACL, and refreshes a fixed set of top-level folders from the temp root. Each
 * stage records its outcome in _upgradeStatus, and LoadStepperData maps each upgrade step to the
 * status set when it starts and when it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using Jaldetia.Configurator.Utils;
using Jaldetia.Configurator.BO;

namespace Jaldetia.Configurator.BO
{
    /// <summary>
    /// UpdateCode must succeed before ImplementUpdate, because ImplementUpdate copies from
    /// _tempAppDir and assumes it already holds the merged code.
    /// </summary>
    public class CodeUpgrader : Upgrader
    {
        public CodeUpgrader()
            : base()
        {
            // The step-to-status tables are built at construction, after the base constructor has
            // run.
            LoadStepperData();
        }

        /// <summary>
        /// Runs the check for each listed prerequisite and collects every failure message instead
        /// of stopping at the first; an empty prerequisite list passes.
        /// </summary>
        public override bool ValidatePrerequisites(out string message)
        {
            bool prereqFail = false;
            StringBuilder prereqMsg = new StringBuilder();
            message = string.Empty;
            
            bool result;
            // go through each prereq and increment fail counter if can't pass
            foreach (BaseUpgrade.Prerequisites prereq in _upgrade.PrerequisiteList)
            {
                switch (prereq)
                {
                    // SAConnString is the only prerequisite handled here; any other value counts
                    // as a failure, with its name in the message.
                    case BaseUpgrade.Prerequisites.SAConnString:
                        result = ValidateSAConnection(out message);
                        break;
                    default:
                        result = false;
                        message = string.Format("Unknown prerequisite: {0}", prereq);
                        break;

                }
                if (!result)
                {
                    prereqFail = true;
                    prereqMsg.AppendLine(message);
                }
            }

            // On success message is not reset, so it keeps whatever the last check wrote into it.
            if (prereqFail)
            {
                message = prereqMsg.ToString();
                _upgradeStatus = UpgradeStatus.FailedPrereqs;
                return false;
            }
            else
            {
                _upgradeStatus = UpgradeStatus.PassedPrereqs;
                return true;
            }
        }

        /// <summary>
        /// Returns -1 on any failure and 1 once the new code is live; the live app dir must be
        /// moved away before the copy, and that is checked before copying starts.
        /// </summary>
        public override int ImplementUpdate(out string message)
        {
            message = string.Empty;
            StringBuilder sbErrMsg = new StringBuilder();

            // se is kept across calls and created only on first use; progress for this stage
            // restarts at 0 of 100.
            if (se == null) se = new StatusEventArgs();
            se.Message = "Implementing changes...";
            se.Max = 100;
            se.Current = 0;
            this.ShowCurrentStatus(this, se);

            _upgradeStatus = UpgradeStatus.ImplementingCode;

            // Move live app_dir => app_old_dir and live service dir => service_old_dir
            //  then copy content from temp_app_dir => app_dir and temp service dir => live_service_dir
            try
            {
                Log.InfoFormat("Attempting to move: {0} to {1}", _liveAppDir, _appDirBackup);
                // If an exception occurs after this move, the previous code exists only under
                // _appDirBackup, and the catch below leaves it there.
                Directory.Move(_liveAppDir, _appDirBackup);
                
                Log.InfoFormat("Attempting to move: {0} to {1}", _liveServiceDir, _serviceDirBackup);
                // The scheduler service directory is backed up only when the instance has a
                // scheduler and the folder exists; otherwise it stays in place.
                if (_instance.HasScheduler && Directory.Exists(_liveServiceDir))
                    Directory.Move(_liveServiceDir, _serviceDirBackup);
                else
                    Log.Info("NOT backing up scheduler dir because it does not exist!");

                // now copy contents from temp to live
                Log.InfoFormat("Attempting to copy: {0} to {1}", _liveAppDir, _appDirBackup);
                // check to see that backup exists
                if (!Directory.Exists(_appDirBackup))
                {
                    message = string.Format("Error creating backup directory: {0}", _appDirBackup);
                    Log.Info(message);
                    return -1;
                }
                // check to see that live dir does not exist
                if (Directory.Exists(_liveAppDir))
                {
                    message = string.Format("This directory should have been renamed: {0}", _liveAppDir);
                    Log.Info(message);
                    return -1;
                }

                xDirectory xDir = new xDirectory();
                xDir.FileProgress += new xDirectory.FileProgressDelegate(OnFileProgress);
                xDir.InstanceCopy(new DirectoryInfo(_tempAppDir), new DirectoryInfo(_liveAppDir), null, null, true, 1000);
                xDir.FileProgress -= new xDirectory.FileProgressDelegate(OnFileProgress);

                // also make sure to copy acl's from backup dir
                Log.InfoFormat("Copying acl's from {0} to: {1}", _appDirBackup, _liveAppDir);
                // The copy creates the new live directory, so its ACL is replaced with a binary
                // copy of the backup's descriptor, which is the ACL the old live directory had.
                DirectorySecurity srcSecurity = Directory.GetAccessControl(_appDirBackup);
                DirectorySecurity targetSecurity = new DirectorySecurity();
                targetSecurity.SetSecurityDescriptorBinaryForm(srcSecurity.GetSecurityDescriptorBinaryForm());

                Directory.SetAccessControl(_liveAppDir, targetSecurity);

            }
            catch (Exception ex)
            {
                _upgradeStatus = UpgradeStatus.ErrorImplementingCode;

                message = string.Format("Error moving directories {0}", ex.Message);
                Log.Error(message);
                return -1;
            }
            Log.Info("Creating new top-level directories for the new version.");
            FileUtils fu = new FileUtils();
            // Creates each top-level directory named in the upgrade info that is missing under the
            // live root, so the copies below have somewhere to land.
            IList<string> topDirList = _upgrade.UGInfo.TopLevelDirectoryList;
            fu.CreateTopLevelDirs(_instance.JaldetiaRoot, topDirList);

            // also, update top-level dirs and db and code_templates dirs
            string[] topLevelDirs = new string[]  {"code_templates", "db", "Scheduler", "fileemails", "temp", "JaldetiaScripts"};
            string targ = string.Empty;
            string source = string.Empty;
            
            // Each named folder is copied from the temp root to the live root; the first failure
            // returns -1, and by then the app directory has already been replaced.
            foreach (string topDir in topLevelDirs)
            {
                source = Path.Combine(_tempJaldetiaRoot, topDir);
                targ = Path.Combine(_instance.JaldetiaRoot, topDir);
                try
                {
                    xDirectory.Copy(new DirectoryInfo(source), new DirectoryInfo(targ), true);
                }
                catch (Exception ex)
                {
                    _upgradeStatus = UpgradeStatus.ErrorImplementingCode;

                    message = string.Format("Error copying extra directories {0}", ex.Message);
                    Log.Error(message);
                    return -1;
                }
            }

            // set everyone acl on top-level dirs
            fu.SetEveryonePermsOnDirList(out message, _instance.JaldetiaRoot, _upgrade.UGInfo.EveryoneDirectoryList);

            // remove top-level upgradeinfo file
            string ugInfoPath = Path.Combine(_liveAppDir, "UpgradeInfo.xml");
            // Removes UpgradeInfo.xml from the live app dir; a failure here is only logged and
            // written to message, and the method still reports success.
            if (File.Exists(ugInfoPath))
            {
                try
                {
                    Log.InfoFormat("Deleting packet xml file: {0}", ugInfoPath);
                    File.Delete(ugInfoPath);
                }
                catch (Exception ex)
                {
                    message = string.Format("Error deleting xml file: {0}", ex.Message);
                    Log.Error(message);
                }
            }
            _upgradeStatus = UpgradeStatus.CodeImplemented;
            return 1;
        }
        /// <summary>
        /// Assigns fresh dictionaries, so any entries base.LoadStepperData put in these three
        /// fields are dropped; _stepNext stays empty here. Add throws on a repeated key, so each
        /// step appears once per table.
        /// </summary>
        public override void LoadStepperData()
        {
            base.LoadStepperData();

            // Load Step Product Start Status lookup
            _stepStartStatus = new Dictionary<BaseUpgrade.UpgradeSteps, UpgradeStatus>();
            _stepEndStatus = new Dictionary<BaseUpgrade.UpgradeSteps, UpgradeStatus>();
            _stepNext = new Dictionary<UpgradeStatus, BaseUpgrade.UpgradeSteps>();


            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.StopIIS, UpgradeStatus.StoppingIIS);
            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.PerformPreUpgradeServiceTasks, UpgradeStatus.PerformingPreUpgradeServiceTasks);
            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.PerformPostUpgradeServiceTasks, UpgradeStatus.PerformingPostUpgradeServiceTasks);
            // StartIIS maps to IISStarted as both its start and end status, just as Done maps to
            // AllComplete for both.
            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.StartIIS, UpgradeStatus.IISStarted);
            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.UpgradeCode, UpgradeStatus.UpgradingCode);
            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.RunPostUpgradeExecs, UpgradeStatus.RunningPostUpgradeExecs);
            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.ImplementNewCode, UpgradeStatus.ImplementingCode);
            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.RegisterDlls, UpgradeStatus.RegisteringDLL);
            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.Archive, UpgradeStatus.CleaningUp);
            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.Done, UpgradeStatus.AllComplete);
            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.UpdateDB, UpgradeStatus.DBUpdating);

            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.StopIIS, UpgradeStatus.IISStopped);
            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.StartIIS, UpgradeStatus.IISStarted);
            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.PerformPreUpgradeServiceTasks, UpgradeStatus.PreUpgradeServiceTasksComplete);
            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.PerformPostUpgradeServiceTasks, UpgradeStatus.PostUpgradeServiceTasksComplete);
            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.UpgradeCode, UpgradeStatus.CodeUpgraded);
            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.RunPostUpgradeExecs, UpgradeStatus.PostUpgradeExecsComplete);
            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.ImplementNewCode, UpgradeStatus.CodeImplemented);
            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.RegisterDlls, UpgradeStatus.DLLRegistered);
            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.Archive, UpgradeStatus.Cleaned);
            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.UpdateDB, UpgradeStatus.DBUpdated);
            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.Done, UpgradeStatus.AllComplete);
        }
        /// <summary>
        /// Builds the merged code in _tempAppDir without touching the live directory; returns 1 on
        /// success, otherwise a value below 1 with ErrorUpgradingCode set.
        /// </summary>
        public override int UpdateCode(out string message)
        {
            message = string.Empty;
            int returnValue = -1;
            StringBuilder sbErrMsg = new StringBuilder();
            _anecdotes = string.Empty;

            if (se == null) se = new StatusEventArgs();
            se.Message = "Updating files...";
            se.Max = 100;
            se.Current = 0;
            this.ShowCurrentStatus(this, se);

            se.Message = "Backing up files...";
            this.ShowCurrentStatus(this, se);

            // Copy all live files to the temp app dir
            DirectoryInfo backupDir = new DirectoryInfo(_liveAppDir);
            // The live app dir is copied into the temp app dir first, so the temp tree starts as a
            // copy of the current code before the new release is laid over it.
            DirectoryInfo tmpDir = new DirectoryInfo(_tempAppDir);
            xDirectory xDir = new xDirectory();
            xDir.FileProgress += new xDirectory.FileProgressDelegate(OnFileProgress);
            xDir.InstanceCopy(backupDir, tmpDir, null, null, true, 1000);
            xDir.FileProgress -= new xDirectory.FileProgressDelegate(OnFileProgress);

            // check to see that there are files in the new directory
            if (!File.Exists(Path.Combine(_tempAppDir, "Web.config")))
            {
                // A Web.config in the temp app dir is the only sign checked that the copy worked.
                message = "Copy of app dir appears to have failed.";
                _upgradeStatus = UpgradeStatus.ErrorUpgradingCode;
                return -1;
            }
            // Begin new smartcopy code
            FileUtils fu = new FileUtils();
            // During SmartCopy, progress is the number of folders crawled against a maximum of
            // 190, sent through the same OnFileProgress handler.
            fu.FileProgress += new FileUtils.FileProgressDelegate(OnFileProgress);

            se.Message = "Updating files...";
            this.ShowCurrentStatus(this, se);

            // SmartCopy reads from a JaldetiaRoot folder inside _installRootPath and writes into
            // _tempJaldetiaRoot. For each folder it clears the target files, copies the source
            // files and prunes target subfolders missing from the source, unless that folder's
            // rules say otherwise.
            returnValue = fu.SmartCopy(out message,_installRootPath, _tempJaldetiaRoot, _upgrade.UGInfo);

            // A DupTarget copy failure still returns 1 from SmartCopy and shows only in message; a
            // failure while crawling a folder returns -1.
            if (returnValue < 1)
            {
                _upgradeStatus = UpgradeStatus.ErrorUpgradingCode;
                return returnValue;
            }

            _upgradeStatus = UpgradeStatus.CodeUpgraded;
            return 1;
        }
    }
}
