using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using Jaldetia.Configurator.Utils;
namespace Jaldetia.Configurator.BO
{
    /// <summary>
    /// <br>File Name: BaseUpgrade.cs</br>
    /// <br>Module: Configurator</br>
    /// <br>Description: Base upgrade class. Contains common fields.</br>
    /// </summary>
    public class BaseUpgrade
    {
        #region declarations
        /// <summary>
        /// Joined with SourceDirectoryFullPath by UGInfo to find the upgrade info file.
        /// </summary>
        protected const string UGINFO_FILENAME = "UpgradeInfo.xml";

        //Version of downloadedRelease
        protected decimal _version;

        //URL of downloaded release
        protected string _dlFileURL;

        // Release Source or Script - perhaps more in the future
        protected string _releaseTypeCode;

        //DB, Source or Files
        protected string _releaseModuleCode;

        // The expected path of the downloaded file
        protected string _downloadFileFullPath;

        //Full path where upgrade source can be located for upgrade
        protected string _sourceDirectoryFullPath;

        // The expected path for the UpgradeInfo.xml file
        // This file contains Warnings and License so it needs to be displayed to the user
        protected string _ugInfoFileFullPath;
        protected UpgradeInfo _ugInfo = null;
        protected string _preInstallWarning;

        #region Steps Enum
        public enum UpgradeSteps
        {
            StopIIS,
            StartIIS,
            RestartIIS,
            RegisterDlls,
            PerformPreUpgradeServiceTasks,
            RunDownloadedScriptFile,
            CopyCode,
            UpgradeCode,
            RunPostUpgradeExecs,
            PerformPostUpgradeServiceTasks,
            ImplementNewCode,
            UpdateDB,
            Archive,
            Done
        };
        /// <summary>
        /// Keys are step positions starting at 0. CurrentStep and StepCompleted look steps up by
        /// position, so keys must run 0..Count-1 with no gaps.
        /// </summary>
        protected IDictionary<int, UpgradeSteps> _upgradeSteps;
        #endregion
        #region Prerequisites Enum
        public enum Prerequisites
        {
            SAConnString
        };
        protected ICollection<Prerequisites> _prerequisites;
        #endregion
        protected int _currentStep = 0;
        #endregion
        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region properties
        /// <summary>
        /// Name of Upgrade
        /// </summary>
        public string Name
        {
            get { return _name; }
        }
        protected string _name = string.Empty;

        /// <summary>
        /// Description of Upgrade
        /// </summary>
        public string Description
        {
            get { return _description; }
        }
        protected string _description = string.Empty;

        /// <summary>
        /// Version of downloadedRelease
        /// </summary>
        public decimal Version
        {
            get { return _version; }
        }

        /// <summary>
        /// URL of downloaded release
        /// </summary>
        public string DownloadFileURL
        {
            get { return _dlFileURL; }
        }

        public string PreInstallWarning
        {
            get 
            { 
                // Reading this may load UpgradeInfo.xml through UGInfo. When that file can be
                // loaded, its warning replaces the stored one.
                if(UGInfo != null)
                    _preInstallWarning = UGInfo.PreInstallWarning;
                return _preInstallWarning; 
            }
        }
        /// <summary>
        /// Full path to downloaded file
        /// </summary>
        public string DownloadFileFullPath
        {
            get { return _downloadFileFullPath; }
            set { _downloadFileFullPath = value; }
        }

        /// <summary>
        /// Full path where upgrade source can be copied for upgrade
        /// </summary>
        public string SourceDirectoryFullPath
        {
            get { return _sourceDirectoryFullPath; }
            set { _sourceDirectoryFullPath = value; }
        }

        public string ReleaseTypeCode
        {
            get { return _releaseTypeCode; }
        }

        public string ReleaseModuleCode
        {
            get { return _releaseModuleCode; }
        }

        /// <summary>
        /// Loads UpgradeInfo.xml from the source directory on first read and caches it. Returns
        /// null while SourceDirectoryFullPath is null or empty. Once cached, changing
        /// SourceDirectoryFullPath does not reload it.
        /// </summary>
        public UpgradeInfo UGInfo
        {
            get
            {
                if (_ugInfo != null)
                    return _ugInfo;

                if (string.IsNullOrEmpty(_sourceDirectoryFullPath))
                    return null;

                _ugInfoFileFullPath = Path.Combine(_sourceDirectoryFullPath, UGINFO_FILENAME);
                _ugInfo = new UpgradeInfo(_ugInfoFileFullPath);
                Log.InfoFormat("Upgrading to code version: {0}", _ugInfo.CodeVersion);

                return _ugInfo;
            }
        }

        public int StepCount
        {
            get
            {
                if (_upgradeSteps != null)
                    return _upgradeSteps.Count;
                // -1 means no step list has been loaded, as with a plain BaseUpgrade.
                return -1;
            }
        }
        public UpgradeSteps CurrentStep
        {
            // Throws when no step list is loaded or _currentStep has no matching key.
            get { return _upgradeSteps[_currentStep]; }
        }
        /// <summary>
        /// Advances only when the completed step is the current one, so repeated or out-of-order
        /// calls change nothing. Past the end it clamps to the last index: with 11 steps,
        /// completing index 10 leaves _currentStep at 10.
        /// </summary>
        public void StepCompleted(UpgradeSteps step)
        {
            if (CurrentStep == step)
            {
                _currentStep++;
                if (_currentStep >= StepCount)
                    _currentStep = StepCount - 1;
            }
        }
        public ICollection<Prerequisites> PrerequisiteList
        {
            get { return _prerequisites; }
        }


        #endregion
        #region constructors
        /// <summary>
        /// Use if new release object has been created
        /// </summary>
        /// <param name="r"></param>
        public BaseUpgrade(TdsRelease.ReleaseRow r)
        {
            LoadFromReleaseRow(r);
        }

        public BaseUpgrade()
        {
        }

        /// <summary>
        /// Payload becomes the download URL. All other fields come straight from the release row.
        /// </summary>
        protected void LoadFromReleaseRow(TdsRelease.ReleaseRow r)
        {
            _name = r.Name;
            _description = r.Description;
            _dlFileURL = r.Payload;
            _releaseModuleCode = r.ModuleCode;
            _releaseTypeCode = r.ReleaseTypeCode;
            _version = r.ReleaseVersion;
        }
        #endregion

        #region delegates n events
        public delegate void CurrentStatusHandler(object sender, StatusEventArgs e);
        #endregion
    }
}
