/*
 * Runs a report pack through the upgrade flow in two stages that share the _pack field and the se
 * status object. DecompressDownloadFile needs status Downloaded; it inflates the file, validates
 * it with a connectionless handler and keeps the text. ApplyDBUpdate then validates that text
 * again on a handler bound to the chosen connection and runs its scripts. Only UpdateDB, Archive
 * and Done have start and end statuses, and prerequisites always pass.
 */
using System;
using System.Collections.Generic;
using Jaldetia.Configurator.DB;
using Jaldetia.Configurator.Release;
using Jaldetia.Configurator.Utils;

namespace Jaldetia.Configurator.BO
{
    /// <summary>
    /// Upgrader for report packs: a gzipped set of signed SQL scripts, unpacked and checked when
    /// the pack is decompressed and run against the database in the UpdateDB step.
    /// </summary>
    public class ReportUpgrader : Upgrader
    {
        /// <summary>
        /// The inflated pack, kept from DecompressDownloadFile for the UpdateDB step.
        /// </summary>
        private string _pack;

        public ReportUpgrader() :
            base()
        {
            LoadStepperData();
        }

        /// <summary>
        /// A report pack has no prerequisites to check.
        /// </summary>
        public override bool ValidatePrerequisites(out string message)
        {
            message = string.Empty;
            _upgradeStatus = UpgradeStatus.PassedPrereqs;
            return true;
        }

        public override void LoadStepperData()
        {
            // The base maps are replaced, not extended, so only the three steps below have
            // statuses. Done maps to AllComplete both when it starts and when it ends.
            base.LoadStepperData();

            _stepStartStatus = new Dictionary<BaseUpgrade.UpgradeSteps, UpgradeStatus>();
            _stepEndStatus = new Dictionary<BaseUpgrade.UpgradeSteps, UpgradeStatus>();

            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.UpdateDB, UpgradeStatus.DBUpdating);
            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.Archive, UpgradeStatus.CleaningUp);
            _stepStartStatus.Add(BaseUpgrade.UpgradeSteps.Done, UpgradeStatus.AllComplete);

            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.UpdateDB, UpgradeStatus.DBUpdated);
            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.Archive, UpgradeStatus.Cleaned);
            _stepEndStatus.Add(BaseUpgrade.UpgradeSteps.Done, UpgradeStatus.AllComplete);
        }

        /// <summary>
        /// Inflates the downloaded or copied .gz pack and checks every script's signature.
        /// </summary>
        public override void DecompressDownloadFile()
        {
            // A new status object for each unpack. FailUnzip and the success path both report
            // through it, and ApplyDBUpdate reuses it.
            se = new StatusEventArgs();
            se.Message = "Unpacking report pack...";
            se.Max = 100;
            se.Current = 0;
            ShowCurrentStatus(this, se);

            // Any other status, including Unzipped from an earlier run, stops here with
            // ErrorUnzipping.
            if (_upgradeStatus != UpgradeStatus.Downloaded)
            {
                FailUnzip("Update file not found.");
                return;
            }

            _upgradeStatus = UpgradeStatus.Unzipping;
            string message;
            string pack = FileCompressionUtil.DecompressTextFile(out message, _upgrade.DownloadFileFullPath);
            // A null or empty result counts as failure, and message holds the inflater's text.
            if (string.IsNullOrEmpty(pack))
            {
                FailUnzip(string.Format("Error inflating release file: {0}", message));
                return;
            }

            int status;
            try
            {
                // Built without a connection only to check the pack. An exception is mapped to
                // RecordStatus.Error so it takes the same failure path as an invalid pack.
                status = new ReportsReleaseHandler(null).ValidateReleaseString(out message, pack);
            }
            catch (Exception e)
            {
                status = RecordStatus.Error;
                message = e.Message;
            }
            if (status != RecordStatus.Success)
            {
                FailUnzip(string.Format("Invalid report pack: {0}", message));
                return;
            }

            // _pack is set only after validation succeeds, so ApplyDBUpdate sees either checked
            // text or null.
            _pack = pack;
            _upgradeStatus = UpgradeStatus.Unzipped;
            se.Complete = true;
            se.Message = "Unzip complete.";
            ShowCurrentStatus(this, se);
        }

        private void FailUnzip(string message)
        {
            // Marks ErrorUnzipping, flags se as an error, logs and raises the status event; each
            // caller returns right after.
            _upgradeStatus = UpgradeStatus.ErrorUnzipping;
            se.Error = true;
            se.Message = message;
            Log.Error(message);
            ShowCurrentStatus(this, se);
        }

        /// <summary>
        /// Runs the pack's scripts on the update connection, the same choice ApplyDBUpdate makes.
        /// </summary>
        public override int ApplyDBUpdate(out string message)
        {
            // se is still null when this instance never ran DecompressDownloadFile.
            if (se == null)
            {
                se = new StatusEventArgs();
            }
            se.Message = "Updating Database...";
            ShowCurrentStatus(this, se);
            _upgradeStatus = UpgradeStatus.DBUpdating;

            // When UseRegularConnAsSA is true the regular connection is used; otherwise the SA
            // connection is used.
            Connectron updateConnection = _instance.UseRegularConnAsSA ? _instance.Connection : _instance.SAConnection;
            if (updateConnection == null || updateConnection.IsValid == false)
            {
                _upgradeStatus = UpgradeStatus.ErrorUpdatingDB;
                message = "Selected connection is null or not valid.";
                Log.Error(message);
                return -1;
            }

            ReportsReleaseHandler handler = new ReportsReleaseHandler(updateConnection);
            // A fresh handler, so the pack is validated again on this connection before
            // RunScripts. A failure in either call gets the "Script Error" prefix and returns -1.
            int status = handler.ValidateReleaseString(out message, _pack);
            if (status == RecordStatus.Success)
            {
                status = handler.RunScripts(out message);
            }
            if (status != RecordStatus.Success)
            {
                _upgradeStatus = UpgradeStatus.ErrorUpdatingDB;
                message = string.Format("Script Error: {0}", message);
                Log.Error(message);
                return -1;
            }

            _upgradeStatus = UpgradeStatus.DBUpdated;
            se.Message = "DB Update Complete.";
            ShowCurrentStatus(this, se);
            return 1;
        }
    }
}
