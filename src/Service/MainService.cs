/*
 * Runs the configurator's update, install and license tasks for one Jaldetia instance, and reports
 * progress to the UI through the CurrentStatus event. The release list is filled either from the
 * remote version service (CheckForUpdates, GetReleaseFromJaldetia) or as a single row built from a
 * local bundle (LoadReleaseFromFile). LoadUpgrade then makes one row current and sets the matching
 * upgrade and upgrader pair, which ApplyUpdate and the install steps use. InstallProduct chains
 * directory creation, release lookup, bundle retrieval, decompression, database and code install,
 * instance save, DLL copying, web setup and license validation, and stops at the first fatal step.
 * The methods share state across calls: the release list, the upgrade/upgrader pair, one reused
 * status object per run, and proxy flags that persist for the life of the service.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Net;
using System.Xml;
using Jaldetia.Configurator.BO;
using Jaldetia.Configurator.Utils;
using log4net;

namespace Jaldetia.Configurator.Service
{
	/// <summary>
	/// Object called by UI to perform functions.
	/// The object is passed the instance
	/// </summary>
	public class MainService
	{
		/// <summary>
		/// One logger shared by every MainService object, named after this type.
		/// </summary>
		protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Each run creates this once and then changes Message, Current, Error and Complete before
		/// each ShowCurrentStatus call, so listeners receive the same object with updated fields.
		/// </summary>
		protected StatusEventArgs se;
		private const string INSTALL_DIR = "CurrentInstall";
		private const string ARCHIVE_DIR = "Archive";
		private string _archivePath;
		/// <summary>
		/// Set when InstallProduct starts and cleared only when an error passes through
		/// ShowCurrentStatus; while it is set, errors are also written into the upgrader.
		/// </summary>
		private bool _installMode;
		private string _installJaldetiaRoot;
		private string _installRootPath;
		private JaldetiaInstance _jaldetiaInstance;
		/// <summary>
		/// Set only through the JaldetiaRoot property; InstallProduct copies it into the instance
		/// after the code steps.
		/// </summary>
		private string _jaldetiaRoot;
		/// <summary>
		/// Becomes true once a retry with default proxy credentials has been tried, after which no
		/// further retry is made in either service call path.
		/// </summary>
		private bool _proxyChecked;
		/// <summary>
		/// Null until GetReleaseFromJaldetia parses service XML into it or LoadReleaseFromFile
		/// builds a one-row list; each of them replaces the previous list.
		/// </summary>
		private TdsRelease _releaseList;
		private string _releaseURL;
		/// <summary>
		/// Current upgrade, set by LoadUpgrade together with _upgrader and exposed through
		/// NUpgrade.
		/// </summary>
		private BaseUpgrade _upgrade;
		/// <summary>
		/// Replaced by LoadUpgrade and CheckForUpdates, and created lazily by JaldetiaUpgrader when
		/// still null.
		/// </summary>
		private Upgrader _upgrader;
		private bool _useProxyCredentials;

		#region delegates and events
		public delegate void CurrentStatusDelegate(object sender, StatusEventArgs e);
		/// <summary>
		/// Raised only from ShowCurrentStatus, which also relays events coming from the upgrader.
		/// </summary>
		public event CurrentStatusDelegate CurrentStatus;
		#endregion

		#region properties
		#region public properties

		public enum ProcessStatus { Initializing, Ready, Updating }

		/// <summary>
		/// Reads straight from _releaseList, so a release list must have been loaded first.
		/// </summary>
		public TdsRelease.ReleaseDataTable Releases
		{
			get 
			{ 
				return _releaseList.Release; 
			}
		}

		/// <summary>
		/// Returns the cached upgrader if there is one; otherwise builds one from the current
		/// upgrade's ReleaseTypeCode and caches it, so later calls return the same object.
		/// </summary>
		public Upgrader JaldetiaUpgrader
		{
			get
			{
				if (_upgrader != null)
					return _upgrader;

				// "CODE" gives a CodeUpgrader and "REPO" a ReportUpgrader; no upgrade at all gives
				// a plain Upgrader.
				if (_upgrade == null)
					_upgrader = new Upgrader();
				else
				{
					if (_upgrade.ReleaseTypeCode.Equals("CODE"))
						_upgrader = new CodeUpgrader();

					if (_upgrade.ReleaseTypeCode.Equals("REPO"))
						_upgrader = new ReportUpgrader();
				}

				// Covers a type code that matched neither check above.
				if (_upgrader == null)
					_upgrader = new Upgrader();

				return _upgrader;
			}
		}


		//For passing on to install form...
		public BaseUpgrade NUpgrade
		{
			get { return _upgrade; }
		}

		/// <summary>
		/// Null until Initialize or InstallProduct creates an instance.
		/// </summary>
		public JaldetiaInstance NInstance
		{
			get { return _jaldetiaInstance; }
		}
		#endregion

		#region public selectors
		public string JaldetiaRoot
		{
			get { return _jaldetiaRoot; }
			set { _jaldetiaRoot = value; }
		}
		#endregion

		#region private selectors
		#endregion
		#endregion

		#region events
		#endregion

		#region constructor
		#endregion

		#region methods

		#region Public methods

		/// <summary>
		/// Returns -1 with no instance, 1 with no save when the key is unchanged, and otherwise
		/// whatever Save returns, with Save's message passed out.
		/// </summary>
		public int UpdateLicenseKey(out string message, string newKey)
		{
			message = string.Empty;
			if (NInstance == null)
			{
				Log.Error(string.Format("Could not change license to {0}; jaldetia instance is null", newKey));
				return -1;
			}
			
			string oldKey = NInstance.LicenseKey;
			// Compared with Equals, so a key that differs only in letter case counts as a change
			// and is saved.
			if (oldKey.Equals(newKey))
			{
				Log.Info("Key is unchanged.  Exit save method.");
				return 1;
			}

			NInstance.LicenseKey = newKey;
			Log.Info("Saving instance data.");
			return NInstance.Save(out message);
		}

		/// <summary>
		/// Reports only through status events and returns nothing; listeners get either an error,
		/// or Complete with a count in Result, or the "No Updates Found." message.
		/// </summary>
		public void CheckForUpdates(string serviceURL)
		{
			// A fresh plain upgrader replaces any upgrader that LoadUpgrade had set, so
			// LoadUpgrade has to run again before ApplyUpdate.
			_upgrader = new Upgrader();
			_upgrader.Status = Upgrader.UpgradeStatus.Ready;
			se = new StatusEventArgs();
			se.Message = "Checking for updates...";
			se.Max = 100;
			ShowCurrentStatus(this, se);
			se.Current = 50;
			ShowCurrentStatus(this, se);


			if (_jaldetiaInstance == null)
			{
				se.Error = true;
				se.Message = "Error: instance is null.";
				ShowCurrentStatus(this, se);
				return;
			}

			// Parallel arrays: currentVersions[i] is the installed version of modules[i], so
			// "CORE" gets CodeVersion and "REPO" gets ReportsVersion; a module without a case
			// would keep -1.
			string[] modules = {"CORE", "REPO"};
			decimal[] currentVersions = {-1, -1};
			for (int i = 0; i < modules.Length; i++)
			{
				switch (modules[i])
				{
					case "CORE": currentVersions[i] = _jaldetiaInstance.CodeVersion;
						break;
					case "REPO": currentVersions[i] = _jaldetiaInstance.ReportsVersion;
						break;
				}
			}

			string message = string.Empty;

			// Failure is signalled only by a non-empty message, not by a return value.
			GetReleaseFromJaldetia(out message, serviceURL, modules, currentVersions, _jaldetiaInstance.DBVersion, _jaldetiaInstance.LicenseKey, _jaldetiaInstance.HashValue);
			if (!string.IsNullOrEmpty(message))
			{
				se.Error = true;
				se.Message = string.Format("Error getting upgrade info from Jaldetia servers: {0}", message);
				ShowCurrentStatus(this, se);
				return;
			}

			//release is null means no upgrades or some other problem
			if (_releaseList == null || _releaseList.Release.Count == 0)
			{
				// Complete is set without Error, so a check that finds nothing still ends normally
				// for listeners.
				_upgrader.Status = Upgrader.UpgradeStatus.NoUpdatesFound;
				se.Complete = true;
				se.Message = "No Updates Found.";

			}
			else
			{
				_upgrader.Status = Upgrader.UpgradeStatus.UpdatesFound;
				se.Complete = true;
				// For example, three release rows give Result 3 and status UpdatesFound.
				se.Result = _releaseList.Release.Count;
			}

			ShowCurrentStatus(this, se);
		}

		/// <summary>
		/// Returns null when no list is loaded or the ID is absent, and leaves _upgrade and
		/// _upgrader unchanged in that case; otherwise the new pair is what ApplyUpdate,
		/// InstallProduct and NUpgrade use.
		/// </summary>
		public BaseUpgrade LoadUpgrade(int releaseID)
		{
            if (_releaseList == null)
            {
                return null;
            }

            TdsRelease.ReleaseRow fr = _releaseList.Release.FindByReleaseID(releaseID);
            if (fr == null)
            {
                return null;
            }

			// Only "SETU" gets the code upgrade pair. "REPO" and every other type code, including
			// an unknown one, get the report upgrade pair. This also replaces any upgrader cached
			// by JaldetiaUpgrader.
			switch (fr.ReleaseTypeCode)
			{
				case "REPO":
					_upgrade = new ReportUpgrade(fr);
					_upgrader = new ReportUpgrader();
					break;
				case "SETU":
					_upgrade = new CodeUpgrade(fr);
					_upgrader = new CodeUpgrader();
					break;
				default:
					_upgrade = new ReportUpgrade(fr);
					_upgrader = new ReportUpgrader();
					break;
			}

			return _upgrade;
		}

		/// <summary>
		/// Needs LoadUpgrade first; the upgrader's own status events are relayed unchanged through
		/// _upgrader_CurrentStatus.
		/// </summary>
		public void ApplyUpdate()
		{
			// Removed first, so applying the same upgrade again reports each status once.
			_upgrader.CurrentStatus -= new Upgrader.CurrentStatusDelegate(_upgrader_CurrentStatus);
			_upgrader.CurrentStatus += new Upgrader.CurrentStatusDelegate(_upgrader_CurrentStatus);

			se = new StatusEventArgs();
			se.Message = "Checking for updates...";
			se.Max = 100;
			ShowCurrentStatus(this, se);
			se.Current = 50;
			ShowCurrentStatus(this, se);


			// The handler is already attached at this point, so with no instance the upgrader
			// stays subscribed but PerformUpgrade is not called.
			if (_jaldetiaInstance == null)
			{
				se.Error = true;
				se.Message = "Error: instance is null.";
				ShowCurrentStatus(this, se);
				return;
			}

			_upgrader.PerformUpgrade();
		}

		/// <summary>
		/// Relays every upgrader event as it is, completion included.
		/// </summary>
		private void _upgrader_CurrentStatus(object sender, StatusEventArgs e)
		{
			ShowCurrentStatus(sender, e);
		}

		/// <summary>
		/// Drops completion events, so the end of a single upgrader step does not look like the end
		/// of the whole install; InstallProduct sends the final Complete itself.
		/// </summary>
		private void _upgrader_StatusNoTerminate(object sender, StatusEventArgs e)
		{
			if (!e.Complete)
			{
				ShowCurrentStatus(sender, e);
			}
		}

		/// <summary>
		/// Builds a one-row release from a local bundle, picks the upgrader through LoadUpgrade,
		/// and copies the bundle into appDataDir; returns -1 if the file is missing, the copy
		/// status if it is below 1, and otherwise 1.
		/// </summary>
		public int LoadReleaseFromFile(out string message, string appDataDir, string downloadFilePath)
		{
			message = string.Empty;
			Log.InfoFormat("Implementing update from file: {0}", downloadFilePath);
			if (!System.IO.File.Exists(downloadFilePath))
			{
				message = "Update file not found. " + downloadFilePath;
				Log.Error(message);
				return -1;
			}

			//otherwise combuild release list with one release
			Log.Info("Manufacturing release dataset.");
			// The new dataset replaces any earlier list, so the row added below is the only row,
			// and Release[0] is that row.
			_releaseList = new TdsRelease();
			TdsRelease.ReleaseRow newRow = _releaseList.Release.NewReleaseRow();
			
			newRow.ReleaseVersion = 0;
			newRow.DatabaseTypeCode = "MSSQ";
			newRow.Enabled = true;
			newRow.MinDbVersion = 0;
			newRow.MinReleaseVersion = 0;
			newRow.ReleaseDate = DateTime.Now;
			newRow.ReleaseVersion = 0;
			newRow.Payload = "";
			FileInfo dlFileInfo = new FileInfo(downloadFilePath);

			// The extension is lowercased first, so "Bundle.ZIP" gives ".zip" and becomes a code
			// release with type "SETU", which LoadUpgrade maps to the code upgrade pair.
			if (dlFileInfo.Extension.ToLower().Equals(".zip"))
			{
				Log.Info("Isa zip.");
				//code package
				newRow.ModuleCode = "CORE";
				newRow.ReleaseTypeCode = "SETU";
				newRow.Name = "Code Release";
				newRow.Description = "Code Release from zip file.";
			}

            if (dlFileInfo.Extension.ToLower().Equals(".gz"))
			{
				Log.Info("Isa gz.");
                //report pack or new release
				newRow.ModuleCode = "REPO";
				newRow.ReleaseTypeCode = "REPO";
				newRow.Name = "Report Pack Update";
				newRow.Description = "Report Pack from zip file.";
			}

			_releaseList.Release.AddReleaseRow(newRow);
			// ReleaseID is not assigned above, so it is read back from the row after it has been
			// added.
			int rid = _releaseList.Release[0].ReleaseID;

			//load the release object to get upgrader
			BaseUpgrade upgrade = LoadUpgrade(rid);

			//copy the file for later unpacking and implementing...
			int stat = _upgrader.CopyUpdateFile(out message, _jaldetiaInstance, upgrade, appDataDir, downloadFilePath);
			if (stat < 1)
			{
				Log.Error(message);
				return stat;
			}

			return 1;

		}


		/// <summary>
		/// Each path is checked with File.Exists, which is false for directories, so only a file at
		/// that path is deleted.
		/// </summary>
		public void RemoveOldConfigToolFromStartMenu()
		{
			Log.Info("Attempting to remove dead links to old tool");

			string[] targets = {
				string.Format(@"C:\Documents and Settings\{0}\Start Menu\Programs\Jaldetia Solutions 4.3\Jaldetia Config Tool", Environment.UserName),
				@"C:\Documents and Settings\All Users\Start Menu\Programs\Jaldetia Solutions 4.3\Jaldetia Config Tool"};


			foreach(string tDir in targets)
			{
				Log.InfoFormat("Checking: {0}", tDir);
				if(System.IO.File.Exists(tDir))
				{
					try
					{
						Log.InfoFormat("Deleting: {0}", tDir);
						// A failed delete is logged and the loop moves on to the next path.
						System.IO.File.Delete(tDir);
					}
					catch(Exception e)
					{
						Log.InfoFormat("Could not delete: {0}. reason: {1}", tDir, e.Message);
					}
				}
			}

		}

		/// <summary>
		/// Returns 0 if no upgrades
		/// </summary>
		/// <param name="serviceURL"></param>
		/// <returns></returns>
		public decimal GetLatestConfigToolVersion(string serviceURL)
		{
			// The return value is 0 in all failure cases too (failed ping, failed retry, or an
			// exception from the version call), the same as when no newer version exists.
			string message = string.Empty;
			Log.InfoFormat("Hitting: {0}", serviceURL);
			bool success = false;

			// The first try uses whatever proxy setting an earlier call settled on.
			success = CanHitJaldetia(out message, serviceURL, _useProxyCredentials);

			// The retry with default proxy credentials happens at most once for this service
			// object. If it works, every later call, including GetReleaseFromJaldetia, uses the
			// credentials without first trying a plain call.
			if (!success && !_proxyChecked)
			{
				success = CanHitJaldetia(out message, serviceURL, true);
				_proxyChecked = true;
				if (success)
				{
					_useProxyCredentials = true;
				}
			}


			if (!success)
			{
				message = string.Format("Could not reach jaldetia: {0}", message);
				return 0;
			}

			decimal latestVersion = 0;//return 0 if none or no service

			JaldetiaVersionService jaldetiaVersionService = null;
			try
			{
				jaldetiaVersionService = new JaldetiaVersionService();
				jaldetiaVersionService.Url = serviceURL;
				if (_useProxyCredentials)
				{
					jaldetiaVersionService.Proxy.Credentials = CredentialCache.DefaultCredentials;
				}
				// Version calls allow 25 seconds, and the ping in CanHitJaldetia allows 20 seconds.
				jaldetiaVersionService.Timeout = 25000;
				// Asks for the latest version with the fixed codes "CONF" and "MSSQ".
				latestVersion = jaldetiaVersionService.GetCurrentVersion("CONF", "MSSQ");
				Log.InfoFormat("Config tool latest available version: {0}", latestVersion);
			}
			catch (Exception serviceException)
			{
				message = serviceException.Message;
				Log.Error("Error checking version of config tool.", serviceException);
			}

			return latestVersion;
		}

		#endregion

		#region private methods

		/// <summary>
		/// Raise the event that shows status.  If an installation 
		/// is running and an error comes in, the error is passed to the upgrader
		/// and install mode ends.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void ShowCurrentStatus(object sender, StatusEventArgs e)
		{
			//SET UP STOP INSTALLING IF NEEDED...
			if (_installMode && e.Error)
			{
				// JaldetiaUpgrader makes an upgrader when the install failed before it had one, so
				// the controller finds the error there too.
				JaldetiaUpgrader.InstallErrorMessage = e.Message;
				// Status is set after the message, on the same upgrader the controller reads.
				JaldetiaUpgrader.Status = Upgrader.UpgradeStatus.ErrorInstalling;

				// Only the first error of an install run is copied into the upgrader; later errors
				// go only to listeners.
				_installMode = false;
			}

			// With no subscribers the event is dropped, but the install-mode handling above has
			// still run.
			if (CurrentStatus != null)
				CurrentStatus(sender, e);
		}

		/// <summary>
		/// Replaces any earlier instance with a new one for the given root and returns its
		/// validation status; message is always empty.
		/// </summary>
		public JaldetiaInstance.ValStatus Initialize(out string message, string jaldetiaRoot)
		{
			message = string.Empty;
			_jaldetiaInstance = new JaldetiaInstance();

			_jaldetiaInstance.JaldetiaRoot = jaldetiaRoot;

			return _jaldetiaInstance.ValidationStatus;
		}

		/// <summary>
		/// Runs a fresh install in a fixed order; each fatal step sets Error and returns, and
		/// through ShowCurrentStatus this marks the upgrader ErrorInstalling, while success ends
		/// with AllComplete and Complete.
		/// </summary>
		public void InstallProduct(InstallOptions options)
		{
			Log.Info("Starting new Install of Product.");
			_installMode = true;
			string message = string.Empty;
			string[] modules = {"CORE"};
			decimal[] currentVersions = {430};
			int stat = -1;

			//Setup status events
			se = new StatusEventArgs();
			se.Message = "Checking environment...";
			se.Max = 100;
			ShowCurrentStatus(this, se);
			se.Current = 50;
			ShowCurrentStatus(this, se);

			//install the jaldetia root
			se.Message = "Checking code...";
			ShowCurrentStatus(this, se);
			se.Message = "Creating directories...";
			ShowCurrentStatus(this, se);
			// Fails unless the target root is absent or empty.
			stat = InstallJaldetiaRoot(out message, options);
                       
            if (stat < 1)
			{
				se.Error = true;
				se.Message = string.Format("Could not create directories: {0}", message);
				ShowCurrentStatus(this, se);
				return;
			}


			//instance object
			_jaldetiaInstance = new JaldetiaInstance();
			_jaldetiaInstance.JaldetiaRoot = options.JaldetiaRoot;
			_jaldetiaInstance.LicenseKey = options.LicenseKey;

			//get the release - fromfile or from hitting 
			
			if (!options.GetCodeOnLine)
			{
				Log.InfoFormat("Installing from local file: {0}", options.ReleaseBundlePath);
				if (!System.IO.File.Exists(options.ReleaseBundlePath))
				{
					se.Error = true;
					se.Message = "File does not exist: " + options.ReleaseBundlePath;
					Log.Error(se.Message);
					ShowCurrentStatus(this, se);
					return;
				}
				// sets _release list and copies the file locally..
				stat = LoadReleaseFromFile(out message, options.AppDataDir, options.ReleaseBundlePath);
				if (stat < 1)
				{
					se.Error = true;
					se.Message = "Could not load release from file: " + message;
					Log.Error(se.Message);
					ShowCurrentStatus(this, se);
					return;
				}
			}
			else
			{
				// Unlike CheckForUpdates, an empty release list is treated as an error here.
				GetReleaseFromJaldetia(out message, options.ServiceURL, modules, currentVersions, 4.3m, options.LicenseKey, "INSTALL");

				if (!string.IsNullOrEmpty(message))
				{
					se.Error = true;
					se.Message = string.Format("Error getting upgrade info from Jaldetia servers: {0}", message);
					ShowCurrentStatus(this, se);
					return;
				}

				//release is null means no upgrades or some other problem
				if (_releaseList == null || _releaseList.Release.Count == 0)
				{
					se.Error = true;
					se.Message = "Error receiving upgrade from Jaldetia servers.";
					ShowCurrentStatus(this, se);
					return;
				}
			}

			se.Message = "Getting update bundle...";
			ShowCurrentStatus(this, se);
			// Only the first release row is used; it sets _upgrade and _upgrader for every later
			// step.
			LoadUpgrade(_releaseList.Release[0].ReleaseID);

			/*dl the file from jaldetia or the file is already copied over if we are loading
			 * locally.
			 */
			if (options.GetCodeOnLine)
			{
				// On the local path LoadReleaseFromFile runs again, which rebuilds the one-row
				// list and copies the bundle into AppDataDir again.
				_upgrader.DownloadUpdateFile(_jaldetiaInstance, _upgrade, options.AppDataDir);
			}
			else
			{
				stat = LoadReleaseFromFile(out message, options.AppDataDir, options.ReleaseBundlePath);
			}

			//unpack the zip 
			_upgrader.CurrentStatus += new Upgrader.CurrentStatusDelegate(_upgrader_StatusNoTerminate);
			// The filtering handler is attached for decompression and the database install and
			// detached right after, before the failure check.
			_upgrader.DecompressDownloadFile();

			/*Create topLevel Directories here to make sure they exist -- could have problems 
			 * in decompress, since we move files before creating the dir structure..
			 * We have the options object..
			 */
			CreateTopLevelDirs(options);
			
			//install the db
			stat = _upgrader.InstallDatabase(out message, options);

			// Detached before the result is checked, so returning on failure leaves no handler
			// attached.
			_upgrader.CurrentStatus -= new Upgrader.CurrentStatusDelegate(_upgrader_StatusNoTerminate);

			if (stat < 1)
			{
				se.Error = true;
				se.Message = string.Format("Could not install database: {0}", message);
				ShowCurrentStatus(this, se);
				return;
			}

			//Run a code install... 
			_upgrader.CurrentStatus += new Upgrader.CurrentStatusDelegate(_upgrader_StatusNoTerminate);
			// Attached again for the code steps; each early return below detaches it before
			// reporting.
			stat = _upgrader.UpdateCode(out message);

			if (stat < 1)
			{
				se.Error = true;
				se.Message = string.Format("Could not update code: {0}", message);
				_upgrader.CurrentStatus -= new Upgrader.CurrentStatusDelegate(_upgrader_StatusNoTerminate);
				ShowCurrentStatus(this, se);
				return;
			}

            // Set Initial custom Styles
			stat = _upgrader.CreateInitialCustomStyle(out message);

			// Failure here is not fatal: the message is shown without Error and the install
			// continues.
			if (stat < 1)
			{
				se.Message = string.Format("Could not Set Initial Custom Styles: {0}", message);
				ShowCurrentStatus(this, se);
			}

			//remove old files
			stat = _upgrader.ImplementUpdate(out message);
			if (stat < 1)
			{
				se.Error = true;
				se.Message = string.Format("Could not Implement code: {0}", message);
				_upgrader.CurrentStatus -= new Upgrader.CurrentStatusDelegate(_upgrader_StatusNoTerminate);
				ShowCurrentStatus(this, se);
				return;
			}

			stat = _upgrader.RunPostInstallExecs(out message);
			if (stat < 1)
			{
				se.Error = true;
				se.Message = string.Format("Could not run post install exe: {0}", message);
				_upgrader.CurrentStatus -= new Upgrader.CurrentStatusDelegate(_upgrader_StatusNoTerminate);
				ShowCurrentStatus(this, se);
				return;
			}

			stat = _upgrader.RunServiceTasks(out message, UpgradeInfo.ServiceTaskTimingTypes.AfterInstall);
			if (stat < 1)
			{
				se.Error = true;
				se.Message = string.Format("Could not run service tasks: {0}", message);
				_upgrader.CurrentStatus -= new Upgrader.CurrentStatusDelegate(_upgrader_StatusNoTerminate);
				ShowCurrentStatus(this, se);
				return;
			}


			Log.Info("Leave no trace!");
			stat = _upgrader.CleanUp(out message);
			Log.Info("Finished cleanup.");
			_upgrader.CurrentStatus -= new Upgrader.CurrentStatusDelegate(_upgrader_StatusNoTerminate);
			Log.Info("Finished removing status handler.");

			string rootWebPath = string.Empty;

			try
			{
				// Database connection details come from the options before the instance is
				// refreshed and saved.
				_jaldetiaInstance.Connection.UserName = options.DbUserName;
				_jaldetiaInstance.Connection.Password = options.DbPassword;
				_jaldetiaInstance.Connection.DatabaseName = options.DatabaseName;
				_jaldetiaInstance.Connection.Server = options.DbServerName;

				// A new site serves the app at "/"; otherwise the virtual directory name is
				// prefixed, for example "jal" gives "/jal".
				if (options.CreateWebSite)
				{
					rootWebPath = "/";
				}
				else
				{
					rootWebPath = "/" + options.VirtualDirectoryName;
				}

				_jaldetiaInstance.ApplicationRootWebPath = rootWebPath;
				// The root comes from the JaldetiaRoot property, not from options.JaldetiaRoot.
				_jaldetiaInstance.JaldetiaRoot = _jaldetiaRoot;
				_jaldetiaInstance.UpdateJaldetiaRootDirectoryToDB();
				// Any result below 1 stops the install.
				stat = _jaldetiaInstance.RefreshAfterUpdate(out message);

				if (stat < 1)
				{
					se.Error = true;
					se.Message = string.Format("Error saving instance data: {0}", message);
					Log.Error(se.Message);
					ShowCurrentStatus(this, se);
					return;
				}

				//install permissions
				FileUtils fu = new FileUtils();
				// The directory list comes from the upgrade info of the upgrade loaded above.
				stat = fu.SetEveryonePermsOnDirList(out message, _jaldetiaInstance.JaldetiaRoot, NUpgrade.UGInfo.EveryoneDirectoryList);
				if (stat < 1)
				{
					se.Error = true;
					se.Message = string.Format("Error setting permissions: {0}", message);
					Log.Error(se.Message);
					ShowCurrentStatus(this, se);
					return;
				}

			}
			catch (Exception e)
			{
				// Any exception in the block above, including from setting permissions, is
				// reported as an instance save error.
				Log.Error("Error refreshing instance: ", e);
				se.Error = true;
				se.Message = string.Format("Error saving instance data: {0}", e.Message);
				ShowCurrentStatus(this, se);
				return;
			}

			//Register DLLs
			se.Message = "Registering DLL's...";
			ShowCurrentStatus(this, se);
			string dllPath;
			//--kb.dll
			dllPath = Path.Combine(_jaldetiaInstance.JaldetiaRoot, @"app\com\kb.dll");
			// Each result overwrites stat and is not checked, so a registration failure does not
			// stop the install.
			stat = WebServer.RegisterDLL(out message, dllPath);

			//--aspSmartUpload.dll 
			dllPath = Path.Combine(_jaldetiaInstance.JaldetiaRoot, @"app\com\aspSmartUpload.dll");
			stat = WebServer.RegisterDLL(out message, dllPath);

			//--aspSmartUploadUtil.dll 
			dllPath = Path.Combine(_jaldetiaInstance.JaldetiaRoot, @"app\com\aspSmartUploadUtil.dll");
			string destDllPath = Path.Combine(Environment.SystemDirectory, "aspSmartUploadUtil.dll");
			// Copies with overwrite; a failure is only logged.
			CopyDllQuietly(dllPath, destDllPath);

			try
			{
				DirectoryInfo sysInfo = new DirectoryInfo(Environment.SystemDirectory);
				// Goes up from the system directory, for example C:\Windows\System32 to
				// C:\Windows, giving C:\Windows\SysWOW64\aspSmartUploadUtil.dll.
				DirectoryInfo wowInfo = new DirectoryInfo(sysInfo.Parent.FullName);
				string wowPath = Path.Combine(wowInfo.ToString(), Path.Combine("SysWOW64", "aspSmartUploadUtil.dll"));

				CopyDllQuietly(dllPath, wowPath);
			}
			catch (Exception wowEx)
			{
				Log.Error("Could not copy to syswow64", wowEx);
			}

			//create website or virtual directory...
			WebServer ws = new WebServer();
			string rootPath = Path.Combine(_jaldetiaInstance.JaldetiaRoot, "app");
			// Creates a new site, or a virtual directory in an existing site, or neither when both
			// options are off.
			if (options.CreateWebSite)
			{
				stat = ws.CreateWebSite(out message, options.NewWebSiteName, rootPath);
				if (stat < 1)
				{
					se.Error = true;
					se.Message = string.Format("Could not create website: {0}", message);
					ShowCurrentStatus(this, se);
					return;
				}
				//instance doesnt have virtual dir
				_jaldetiaInstance.ApplicationRootWebPath = string.Empty;
				_jaldetiaInstance.Save(out message);
			}
			else 
			{
				if (options.CreateVirtualDirectory)
				{
					stat = ws.CreateVirualDirectory(out message, options.VirtualDirectoryName, options.WebSiteName, rootPath);
					if (stat < 1)
					{
						se.Error = true;
						se.Message = string.Format("Could not create virtual directory: {0}", message);
						ShowCurrentStatus(this, se);
						return;
					}
				}
			}

			//Validate the license
			se.Message = "Validating License...";
			ShowCurrentStatus(this, se);
			// Runs last; since install mode is still on, a failure here also marks the upgrader
			// ErrorInstalling even though the files are in place.
			stat = NInstance.Validate(out message, options.AppDataDir, options.ServiceURL);
			if (stat < 1)
			{
				se.Error = true;
				se.Message = "Installation succeeded, but we could not validate the license: " + message;
				ShowCurrentStatus(this, se);
				return;
			}

			_upgrader.Status = Upgrader.UpgradeStatus.AllComplete;
			se.Complete = true;
			ShowCurrentStatus(this, se);
                      
		}

		/// <summary>
		/// Logs and swallows any copy exception, so a missing source or a locked target never stops
		/// the caller.
		/// </summary>
		private void CopyDllQuietly(string dll, string destDll)
		{
			string msg = "Attempting to copy " + dll + " to " + destDll;

			Log.Info(msg);
			try
			{
				// true allows overwriting an existing file at the destination.
				System.IO.File.Copy(dll, destDll, true);
			}
			catch (Exception e)
			{
				msg = "Failed to Copy " + dll + " to " + destDll;
				Log.Error(msg, e);
			}
		}

		/// <summary>
		/// Loads the release list available for the modules from the service
		/// </summary>
		/// <param name="message"></param>
        private void GetReleaseFromJaldetia(out string message, string serviceURL, string[] modules, decimal[] versions, decimal dbVersion, string licenseKey, string hash)
		{
			// An empty message on return means _releaseList holds the parsed releases; every
			// failure path leaves a non-empty message.
			message = string.Empty;
			Log.InfoFormat("Hitting: {0}", serviceURL);
			bool success = false;

			success = CanHitJaldetia(out message, serviceURL, _useProxyCredentials);

			if (!success && !_proxyChecked)
			{
				success = CanHitJaldetia(out message, serviceURL, true);
				_proxyChecked = true;
				if (success)
				{
					_useProxyCredentials = true;
				}
			}

			if (!success)
			{
				message = string.Format("Could not reach jaldetia: {0}", message);
				return;
			}

			ReturnObject returnObject = null;
			JaldetiaVersionService jaldetiaVersionService = null;
			try
			{
				jaldetiaVersionService = new JaldetiaVersionService();
				jaldetiaVersionService.Url = serviceURL;
				if (_useProxyCredentials)
				{
					jaldetiaVersionService.Proxy.Credentials = CredentialCache.DefaultCredentials;
				}

				jaldetiaVersionService.Timeout = 25000;
				// Passes the parallel modules and versions arrays with the fixed database code
				// "MSSQ" and the caller's license key and hash.
				returnObject = jaldetiaVersionService.SmartGetRelease(
				    modules,
				    versions,
                    "MSSQ",
                    dbVersion,
				    licenseKey,
				    hash);
			}
			catch (Exception serviceException)
			{
				message = serviceException.Message;
				return;
			}

			StringReader sr = null;
			
			if (returnObject == null)
			{
				message = "No information received from Jaldetia service.";
				return;
			}

			// A service-level refusal is separate from a transport exception; its own message is
			// included in the text passed out.
			if (returnObject.success)
			{
				if (returnObject.data == null)
				{
					message = "Successful call, but empty data.";
					return;
				}

				// The list is replaced before parsing, so an XML error leaves a new list that may
				// be partly filled, along with an error message.
				_releaseList = new TdsRelease();
				sr = new StringReader(returnObject.data.ToString());
				try
				{
					XmlReaderSettings readerSettings = new XmlReaderSettings();
					// DTDs are prohibited and no resolver is set, so the XML parser does not fetch
					// external resources.
					readerSettings.DtdProcessing = DtdProcessing.Prohibit;
					readerSettings.XmlResolver = null;
					_releaseList.ReadXml(XmlReader.Create(sr, readerSettings));
				}
				catch (Exception)
				{
					message = "Exception reading xml into dataset.";
				}

			}
			else
			{
				message = string.Format("Could not get release from service: {0}", returnObject.message);
			}
		}

		/// <summary>
		/// Returns true only when PingJaldetia returns true; an exception gives false with its
		/// message, while a plain false result leaves message empty.
		/// </summary>
		private bool CanHitJaldetia(out string message, string serviceURL, bool useProxy)
		{
			message = string.Empty;
			bool success = false;
			Log.InfoFormat("Ping test. Url: {0}, Use proxy: {1} ", serviceURL, useProxy);

			JaldetiaVersionService jaldetiaVersionService = new JaldetiaVersionService();

			try
			{
				jaldetiaVersionService = new JaldetiaVersionService();
				jaldetiaVersionService.Url = serviceURL;
				if (useProxy)
				{
					jaldetiaVersionService.Proxy.Credentials = CredentialCache.DefaultCredentials;
				}
				// The ping allows 20 seconds, shorter than the 25 seconds given to the release and
				// version calls.
				jaldetiaVersionService.Timeout = 20000;
				success = jaldetiaVersionService.PingJaldetia();
			}
			catch (Exception ex)
			{
				message = ex.Message;
				Log.InfoFormat("Failed ping: {0}", message);
				return false;
			}

			Log.InfoFormat("Ping result: {0}", success);
			return success;
		}

		/// <summary>
		/// Returns -1 when the existing root has any file or subdirectory, creates the root if it
		/// is missing, and otherwise returns 1; IO exceptions are not caught here.
		/// </summary>
		private int InstallJaldetiaRoot(out string message, InstallOptions options)
		{
			message = string.Empty;
			string[] topDirs = { "app", "code_templates", "db", "filecases", "pc_inventory", "files", "fileassets", "Scheduler", "fileemails", "temp" };
			DirectoryInfo dirInfo = new DirectoryInfo(options.JaldetiaRoot);
			if (dirInfo.Exists)
			{
				// An existing but empty directory is accepted and filled in place.
				if (dirInfo.GetFiles().Length > 0 || dirInfo.GetDirectories().Length > 0)
				{
					message = "Install directory must be empty!";
					return -1;
				}
			}
			else
			{
				dirInfo.Create();
			}

			DirectoryInfo dInfo = null;
			FileStream fStream = null;
			foreach (string dir in topDirs)
			{
				dInfo = dirInfo.CreateSubdirectory(dir);

				if (dir.Equals("app"))
				{
					// Creates empty placeholder files at app\Web.config and
					// code_templates\common_inc_template.xsl.
					fStream = File.Create(Path.Combine(dInfo.FullName, "Web.config"));
					fStream.Flush();
					fStream.Close();
					dInfo.CreateSubdirectory("inc");
				}

				if (dir.Equals("code_templates"))
				{
					fStream = File.Create(Path.Combine(dInfo.FullName, "common_inc_template.xsl"));
					fStream.Flush();
					fStream.Close();
				}
			}

			return 1;
		}

		/// <summary>
		/// Needs LoadUpgrade first, because it reads the top-level directory list from NUpgrade.
		/// </summary>
		private void CreateTopLevelDirs(InstallOptions options)
		{
			IList<string> topLevelDirs = NUpgrade.UGInfo.TopLevelDirectoryList;
			DirectoryInfo dirInfo = new DirectoryInfo(options.JaldetiaRoot);
			string testDir;
			foreach (string destDir in topLevelDirs)
			{
				testDir = Path.Combine(options.JaldetiaRoot, destDir);
				// Existing directories are left as they are; only missing ones are created.
				if (!Directory.Exists(testDir))
				{
					Directory.CreateDirectory(testDir);
				}
			}
		}

		#endregion

		#endregion
	}
	
}
