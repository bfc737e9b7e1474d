/*
 * Represents one installed instance: a root folder, the database connection read from its
 * app\Web.config, a license key and an editable settings table, with a validation status that is
 * recomputed as these change. Setting the root, connection or license key reruns
 * DetermineValStatus, which checks the root, connection, database reach and license key in turn.
 * One DbUtils is created lazily over the cached connection and shared by the version, setting and
 * key readers. Edits raise a dirty flag, and Save writes the connection string, changed settings,
 * license key and common.inc in that order.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;

using Jaldetia.Configurator.Utils;

using Jaldetia.Configurator;
using Jaldetia.Configurator.DB;
using Jaldetia.Configurator.SystemSetting;

using log4net;

namespace Jaldetia.Configurator.BO{
	/// <summary>
	/// Business object for working with Jaldetia instances.
	/// </summary>
	public class JaldetiaInstance
	{
		#region ValStatus Enum:
		/// <summary>
		/// Members follow the stages DetermineValStatus checks, so the status names the first stage
		/// that failed; the last four count as connected in IsConnectedToDb.
		/// </summary>
		public enum ValStatus
		{
			Invalid,
			InvalidConnectionString,
			CannotTouchDB,
            InvalidLicenseKey,
            LicenseKeyNotValidated,
			LicenseKeyRejected,
			Validated
		}//end enum ValStatus
		#endregion

        #region Class Variables

        public const string SCHEDULER_SERVICE_NAME = "Jaldetia.SchedulerService";

        static readonly ILog Log = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private bool _useRegularConnAsSA = true;

		private ValStatus _valStatus;
		/// <summary>
		/// Shared database helper, created on first use over _conn by whichever member needs it.
		/// The Connection setter nulls it so the next use rebuilds it on the new connection, and
		/// EditableSettings always replaces it.
		/// </summary>
		private DbUtils _dbu;
		private String _jaldetiaRoot;
		private Connectron _conn;
		private Connectron _connSA;
		private String _licenseKey;
		private String _errMessage;
		private String _hashValue;
		private bool _isDirty;
		/// <summary>
		/// Marks that the connection string must be written out. Save clears it right after that
		/// step succeeds, so a failure in a later step does not repeat this one.
		/// </summary>
		private bool _isConnStringDirty;
		private string _webConfigFullPath;
		private TdsSetting editableSettings;

        #endregion

		#region Public Properties:
        public string JaldetiaRoot
        {
            get { return _jaldetiaRoot; }
            set
            {
                // An empty or invalid root is rejected without replacing the stored root; only the
                // status drops to Invalid.
                if (String.IsNullOrEmpty(value))
                {
                    _valStatus = ValStatus.Invalid;
                    return;
                }

                if (!JaldetiaPathValidator.IsValid43JaldetiaRoot(value))
                {
                    _valStatus = ValStatus.Invalid;
                    return;
                }

                _jaldetiaRoot = value;
                _webConfigFullPath = System.IO.Path.Combine(_jaldetiaRoot, @"app\Web.config");
                // Rerun validation for the new root. It reads the connection from this root's
                // Web.config only if no connection is cached yet.
                DetermineValStatus();
            }
        }

		public decimal CodeVersion
        {	
            get
            {
                string message = String.Empty;
                // Uses the cached _conn field rather than the Connection property, so the
                // connection is whatever was loaded or set before this read.
                if (_dbu == null)
                {
                    _dbu = new DbUtils(_conn);
                }
                decimal dbCodeVer = _dbu.GetCodeVersion(out message, _jaldetiaRoot);
                return dbCodeVer;
            }
        }
        public decimal ReportsVersion
        {
            get
            {
                string message = String.Empty;
                // -1 is returned when not connected, when GetSetting does not return 1, or when
                // the value it puts in message is not a decimal. IsConnectedToDb reruns full
                // validation, so each read touches the database.
                Decimal myDecimal = new Decimal(-1);

                if (!IsConnectedToDb) return myDecimal;

                if (_dbu == null)
                {
                    _dbu = new DbUtils(_conn);
                }

                int result = _dbu.GetSetting(out message, "ReportVersion", "DECI");
                if (result == 1 && Decimal.TryParse(message, out myDecimal))
                {
                    return myDecimal;
                }
                else
                {
                    return new Decimal(-1);
                }
            }
        }
		public String FriendlyCodeVersion
        {
            get { return StringUtils.GetFriendlyCodeVersion(CodeVersion); }
        }

        public bool HasScheduler
        {
            get
            {
                string fullSchedulerPath = System.IO.Path.Combine(_jaldetiaRoot, "Scheduler");
                return System.IO.Directory.Exists(fullSchedulerPath);
            }
        }
		public decimal DBVersion
        {
            get
            {
              // Returns -1 when validation does not reach a connected state; otherwise the version
              // comes from the shared DbUtils.
              if(!IsConnectedToDb) 
              {
                  return (new decimal(-1));
              }

              string message = String.Empty;
              if(_dbu == null ) 
              { 
                  _dbu = new DbUtils(_conn);
              }
              return _dbu.GetDBVersion(out message);
            }
        }
		public bool IsDirty
        {
		    get 
		    {
		        // Once pending settings edits are seen, the flag latches true, so undoing those
		        // edits later does not clear it.
		        if(!_isDirty)
		         {
		             if( (editableSettings != null) && (editableSettings.HasChanges()))
		             {
		                 _isDirty = true;
		             }
		         }
		         return _isDirty;
            }
            set { _isDirty = value; }
        }
		public Connectron Connection
        {
            // Read lazily from app\Web.config under the root and cached; while it stays null this
            // sets InvalidConnectionString and retries on each read.
            get 
			{ 
				if (_conn != null)
				{
					return _conn;
				}
				if (String.IsNullOrEmpty(_jaldetiaRoot))
				{
					return null;
				}

				SettingsToDB stdb = new SettingsToDB(_jaldetiaRoot);
				Connectron conn = stdb.GetConnectionStringFromWebConfig(System.IO.Path.Combine(_jaldetiaRoot, @"app\Web.config"));
				if (conn == null)
				{
					_valStatus = ValStatus.InvalidConnectionString;
				}
				else
				{
					_conn = conn;
				}
			    return _conn; 
            }
            set 
			{ 
				// Drop the helper bound to the old connection and flag the connection string for
				// writing on Save, then revalidate.
				_dbu = null;
				_conn = value; 
				_isDirty = true;
				_isConnStringDirty = true;
				DetermineValStatus();
			}
        }
        public bool IsConnectedToDb
        {
            get
            {
                DetermineValStatus();

                // Any status past CannotTouchDB counts as connected, including the license key
                // failures, because those stages are reached only after the database answered.
                if ((_valStatus == ValStatus.Validated) ||
                    (_valStatus == ValStatus.LicenseKeyRejected) ||
                    (_valStatus == ValStatus.LicenseKeyNotValidated) ||
                    (_valStatus == ValStatus.InvalidLicenseKey))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
		public Connectron SAConnection
        { 
			get { return _connSA; }
			// Marks the instance dirty but does not revalidate; validation uses only the regular
			// connection.
			set
			{
				_connSA = value;
				_isDirty = true;
				_isConnStringDirty = true;
			}
		}
		public bool UseRegularConnAsSA
        {
			get { return _useRegularConnAsSA; }
			set { _useRegularConnAsSA = value; }
		}
		public String LicenseKey
        {
            get
            {
                // A key that was set or read before is returned without a database call. A failed
                // read returns empty and is not cached, so the next read tries again.
                if(!String.IsNullOrEmpty(_licenseKey)) 
                {
                    return _licenseKey;
                }

                if (_dbu == null)
                {
                    _dbu = new DbUtils(_conn);
                }
                string message = string.Empty;
                int result = _dbu.GetSetting(out message, "LicenseKey", "STRI");
                if (result == 1)
                {
                    _licenseKey = message;
                    return _licenseKey;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                // Only a parseable, non-empty GUID replaces the key, stored in Guid's standard
                // lowercase hyphenated form. Malformed or null input is logged and the old key is
                // kept.
                Guid myGuid = Guid.Empty;
                try
                {
                    myGuid = new Guid(value);
                }
                catch (Exception Ex)
                {
                    Log.InfoFormat("Exception caught during lic key formatting: {0}", Ex.Message);
                }
                if(myGuid != Guid.Empty)
                {
                    _licenseKey = myGuid.ToString();
                    Log.Info("New license key property set.");
                    _isDirty = true;
                }
                else
                {
                     Log.Error("Invalid license key...not updating instance.");
                }

            //end if/else
                DetermineValStatus();
            }
        }
		public String ErrorMessage
        {
            get { return _errMessage; }
            set { _errMessage = value; }
        }
		public String HashValue
        {
            get 
            {
                // Unlike LicenseKey, this is not served from the cache: every read queries the
                // "HashSum" setting again, and a failed read returns empty.
                if(_dbu == null ) 
                { 
                    _dbu = new DbUtils(_conn);
                }
                string message = string.Empty;
                int result = _dbu.GetSetting(out message, "HashSum", "STRI");
                if (result == 1)
                {
                    _hashValue = message;
                    return _hashValue;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
		public ValStatus ValidationStatus
        {
            get { return _valStatus; }
        }
		public TdsSetting EditableSettings
        {
			get 
			{
				// Loaded once. AcceptChanges clears the row states so that HasChanges later
				// reports only edits made after loading, which IsDirty and Save depend on.
				if(editableSettings == null)
				{
					_dbu = new DbUtils(_conn);
					string msg = String.Empty;
					editableSettings = _dbu.GetEditableSettings(out msg);
					if (editableSettings != null)
					{
						editableSettings.AcceptChanges();
					}
				}
				return editableSettings;
			}
		}
		public string ApplicationRootWebPath
		{
			get
			{
				// Reads the WebRoot row of the editable settings, loading them on first use; a
				// missing row reads as empty.
				TdsSetting.SettingRow settingRow = this.EditableSettings.Setting.FindBySettingCode("WebRoot");
				if (settingRow == null)
				{
					return String.Empty;
				}
				return settingRow.SettingValue;
			}
			set
			{
				TdsSetting.SettingRow settingRow = this.EditableSettings.Setting.FindBySettingCode("WebRoot");
				// Writes only when the value differs, so setting the same value leaves the table
				// unchanged and does not make the instance dirty. If the row is missing, the value
				// is ignored.
				if ((settingRow != null) && (!settingRow.SettingValue.Equals(value)))
				{
					settingRow.SettingValue = value;
				}
			}
		}

        /// <summary>
        /// Edits only the in-memory settings row; the change reaches the database on the next Save,
        /// through the pending-settings step.
        /// </summary>
        public void UpdateJaldetiaRootDirectoryToDB()
        {
            TdsSetting.SettingRow settingRow = this.EditableSettings.Setting.FindBySettingCode("JaldetiaRootDirectory");
            if((settingRow != null) && (!settingRow.SettingValue.Equals(_jaldetiaRoot)))
            {
                settingRow.SettingValue = _jaldetiaRoot;
            }
        }


		#endregion
#region Constructors:

		public JaldetiaInstance()
        {
			_isDirty = false;
			_isConnStringDirty = false;
		}
		#endregion
		#region Methods:

		public int Validate(out String message, String appDataDir, String serviceURL)
		{
			message = String.Empty;

			SettingsToDB stdb = new SettingsToDB(_jaldetiaRoot);
			// Uses the cached key and connection fields, not their lazy properties, plus the
			// friendly code version, which is read from the database.
			int result = stdb.ValidateLicenseKey(out message, _licenseKey, _conn, appDataDir, serviceURL, FriendlyCodeVersion);
			return result;
		}

		public int RegisterDll(out String message)
		{
			message = String.Empty;
			string dllPath = System.IO.Path.Combine(_jaldetiaRoot, @"app\com\kb.dll");
			return WebServer.RegisterDLL(out message, dllPath);
		}
		public int RefreshAfterUpdate(out String message)
		{
            JaldetiaInstance.Log.Info("Refreshing after update.");
			message = String.Empty;
			// Forcing both flags makes Save rewrite the connection string and common.inc even when
			// nothing was edited.
			this._isDirty = true;
			this._isConnStringDirty = true;
			return this.Save(out message);
		}

        public int Save(out string message)
        {
            message = string.Empty;
            int result = -1;
            SettingsToDB stdb = null;

            // Returns 0, not 1, when nothing is dirty, and logs it as an error.
            if (!IsDirty)
            {
                message = "No changes to save.";
                JaldetiaInstance.Log.Error("JaldetiaInstance.Save called with no changes to save.");
                return 0;
            }

            //Update the connection string in the web.config and out.config
            if (_isConnStringDirty)
            {       
                stdb = new SettingsToDB(_jaldetiaRoot);
                try
                {
                    // Each step returns its own result on failure and -1 on an exception. Later
                    // steps are then left undone and the dirty flag stays set.
                    result = stdb.UpdateConnectionString(out message, _conn,_jaldetiaRoot);
                }
                catch (Exception Ex)
                {
                    message = string.Format("Could not update conn string: {0}", Ex.Message);
                    JaldetiaInstance.Log.Error(message);
                    return -1;
                }
                JaldetiaInstance.Log.Info(string.Format("UpdateConnectionString result: {0} Message: {1}", result, message));
                if (result != 1) return result;

                _isConnStringDirty = false;
            }

            //Update tds settings and license key
            if ((editableSettings != null) && editableSettings.HasChanges())
            {
                if (stdb == null) stdb = new SettingsToDB(_jaldetiaRoot);

                try
                {
                    result = stdb.SaveSettingChanges(out message, this.editableSettings, _conn);
                }
                catch (Exception Ex)
                {
                    message = string.Format("Could not update settings: {0}", Ex.Message);
                    JaldetiaInstance.Log.Error(message);
                    return -1;
                }
                JaldetiaInstance.Log.Info(string.Format("Update Settings Result: {0} Message: {1}", result, message));
                // The settings step accepts any positive result, while the other steps require
                // exactly 1.
                if (result < 1) return result;
            }

            if (!string.IsNullOrEmpty(_licenseKey))
            {
                if (stdb == null) stdb = new SettingsToDB(_jaldetiaRoot);

                try
                {
                    result = stdb.SaveLicenseKey(out message, _conn, _licenseKey);
                }
                catch (Exception Ex)
                {
                    message = string.Format("Could not update license key: {0}", Ex.Message);
                    JaldetiaInstance.Log.Error(message);
                    return -1;
                }
                JaldetiaInstance.Log.Info(string.Format("SaveLicenseKey result: {0} Message: {1}", result, message));
                if (result != 1) return result;
            }

            if (stdb == null) stdb = new SettingsToDB(_jaldetiaRoot); //only need to do this in the one case, though instantiation is innocuous
            //Update common.inc
            try
            {
                // common.inc is written from the database, so it runs last, after the connection
                // string, settings and key are saved.
                result = stdb.WriteCommonIncFromDB(out message, _jaldetiaRoot);
            }
            catch (Exception Ex)
            {
                message = string.Format("Could not write common inc: {0}", Ex.Message);
                JaldetiaInstance.Log.Error(message);
                return -1;
            }
            JaldetiaInstance.Log.Info(string.Format("WriteCommonIncFromDB result: {0} Message: {1}", result, message));
            if (result != 1) return result;


            _isDirty = false;
            return 1;
        }

		public int ImportSettings(out string message, OldJaldetiaInstance oldJaldetiaInstance)
		{
			message = string.Empty;
			SettingsToDB stdb = null;
			ImportProcess myIP = null;


			// Settings are imported before files; a failed settings import returns before any
			// copying.
			if (oldJaldetiaInstance.ExportSettings)
			{
				stdb = new SettingsToDB(_jaldetiaRoot);
				int result = stdb.PersistSettings(out message, oldJaldetiaInstance.XmlFileLocation, _conn, DbUtils.NodeTypeToProcess.Settings);
				if (result < 1) return result;
			}

			if (oldJaldetiaInstance.ExportFiles)
			{
				myIP = new ImportProcess();
				// CopyFiles reports failure as a non-empty message, which becomes -1, and that
				// message is passed back to the caller.
				message = myIP.CopyFiles(oldJaldetiaInstance.JaldetiaRoot, _jaldetiaRoot, oldJaldetiaInstance.ExportOverwrite);
				if (!String.IsNullOrEmpty(message))
				{
					return -1;
				}
			}
			return 1;
		}

        /// <summary>
        /// Each stage sets the status it would fail with before checking, so an early return leaves
        /// the status naming that stage. For example, a valid root with no readable connection ends
        /// as InvalidConnectionString, and a reachable database with no key ends as
        /// InvalidLicenseKey.
        /// </summary>
        private void DetermineValStatus()
        {
            string message = String.Empty;

			//start in failed state
			_valStatus = ValStatus.Invalid;

			if (String.IsNullOrEmpty(_jaldetiaRoot))
			{
				return;
			}

			if (!JaldetiaPathValidator.IsValid43JaldetiaRoot(_jaldetiaRoot))
            {
                return;
            }

			this._valStatus = ValStatus.InvalidConnectionString;
			// Reading Connection loads and caches the connection from Web.config when none is set.
			if (this.Connection == null)
			{
				return;
			}
			if (!this.Connection.IsValid)
			{
				return;
			}

			//can we conect to DB?
			if(_dbu == null) 
			{ 
				_dbu = new DbUtils(this._conn);
			}
            this._valStatus = ValStatus.CannotTouchDB;
			if(!_dbu.CanTouchDB(out message, _conn.DotNetConnString, _conn.Provider))
			{
				return;
			}

			//do we have a lic key?
            this._valStatus = ValStatus.InvalidLicenseKey;
			// The LicenseKey property may query the database for a stored key when none is cached.
			if(String.IsNullOrEmpty(LicenseKey)) 
            { 
                return; 
            }

			this._valStatus = ValStatus.LicenseKeyNotValidated;
			this._valStatus = ValStatus.Validated;
			return;
		}

        public string FilesEmailsDirectory
        {
            get { return System.IO.Path.Combine(this.JaldetiaRoot, "fileemails"); }
        }

		#endregion

	}
}
