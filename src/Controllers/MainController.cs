/*
 * Mediates between the main configurator view and MainService: every view event is wired in the
 * constructor, and handlers read inputs from the view, call the service or its upgrader, and write
 * messages, prompts and enabled flags back. Long steps (update check, download, unzip, apply,
 * product install) run on delegates through BeginInvoke with EndProcess as the callback, while
 * OnStatus forwards progress. When the view raises DoneUpdateCheck, OnDoneUpdateCheck reads the
 * upgrader's status and starts the next step, so an update moves through check, download, unzip,
 * prerequisite check and apply. HandleChangesToInstance re-validates the instance after most
 * changes and decides which controls are enabled.
 */
namespace Jaldetia.Configurator.Controllers {
    using System;
    using System.IO;
    using System.Reflection;
    using Jaldetia.Configurator.BO;
    using Jaldetia.Configurator.DB;
    using Jaldetia.Configurator.Service;
    using log4net;
    using Jaldetia.Configurator.Utils;

    /// <summary>
    /// The controller for the Main UI form.
    /// </summary>
    public class MainController {
        private IMainView _view;
        private MainService _service;
        /// <summary>
        /// Set when the user cancels a required edit; HandleChangesToInstance then skips its prompt
        /// once, and clears the flag at the end of any run that doesn't end Validated.
        /// </summary>
        private bool UserCancelledModelEdit;
        /// <summary>
        /// True from OnInstallProduct until EndProcess runs; while set, OnDoneUpdateCheck treats
        /// the upgrader status as the result of a product install rather than of the update steps.
        /// </summary>
        private bool installMode;
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constructor for the Main Controller.
        /// Subscribes the controller to the view's events.
        /// </summary>
        /// <param name="view">The MainForm will control this view.</param> 
        public MainController(IMainView view) {
            _view = view;
            // This one service object holds the loaded instance, releases and upgrader that all
            // later handlers share.
            _service = new MainService();
            this.SubscribeToEvents();
        }

        private void OnLoad(object sender, EventArgs e) {
            _view.Message = "Initializing...";

            // Configure Logging
            log4net.Config.XmlConfigurator.Configure(new FileInfo("Log.config"));
            Log.Info("New MainForm");
            _service.RemoveOldConfigToolFromStartMenu();
        }

        // The user selected a new data object root dir
        private void OnRootSelected(object sender, EventArgs e) {
            // Versions and license are blanked first so nothing from the previous root stays
            // visible while the new one is evaluated.
            this.ClearForm();
            _view.ReadyToWork = false;
            this.HandleChangesToInstance();
        }

        // The user wishes to check for newer versions of Jaldetia Product
        private void OnCheckForUpdates(object sender, EventArgs e) {
            _view.ProcessRunning = true;
            _view.Message = "Checking for updates...";
            // OnStatus is added on each check and OnDoneUpdateCheck removes it again, so repeated
            // checks don't stack handlers.
            _service.CurrentStatus += new MainService.CurrentStatusDelegate(OnStatus);
            var method = new CheckForUpdatesDelegate(_service.CheckForUpdates);
            // BeginInvoke runs CheckForUpdates on a thread-pool thread and returns at once; the
            // delegate itself is passed as the state so EndProcess can call its EndInvoke.
            method.BeginInvoke(_view.JaldetiaVersionServiceURL, new AsyncCallback(EndProcess), method);

        }

        // A background update step has finished; act on the upgrader's status
        private void OnDoneUpdateCheck(object sender, EventArgs e) {
            _view.ProcessRunning = false;
            _view.Message = "Ready";
            Log.InfoFormat("Handling done event from {0}", sender);
            // Handlers are removed from both the service and the upgrader because each step
            // subscribes to one of them; removing one that isn't attached does nothing.
            _service.CurrentStatus -= new MainService.CurrentStatusDelegate(OnStatus);
            _service.JaldetiaUpgrader.CurrentStatus -= new Upgrader.CurrentStatusDelegate(OnStatus);
            // A product install only reports an install error or completion; either way the update
            // prompts below are skipped.
            if (this.installMode) {
                if (_service.JaldetiaUpgrader.Status == Upgrader.UpgradeStatus.ErrorInstalling) {
                    _view.ErrorMessage = _service.JaldetiaUpgrader.InstallErrorMessage;
                    // Re-evaluates the instance so the form reflects whatever state the failed
                    // install left behind.
                    this.HandleChangesToInstance();
                }
                if (_service.JaldetiaUpgrader.Status == Upgrader.UpgradeStatus.AllComplete) {
                    this.OnSuccessfulInstall(this, e);
                }
                return;
            }
            if (_service.JaldetiaUpgrader.Status == Upgrader.UpgradeStatus.NoUpdatesFound) {
                _view.Message = "No Updates Found.";
            }
            if (_service.JaldetiaUpgrader.Status == Upgrader.UpgradeStatus.UpdatesFound) {
                // Only the first release row is offered; its ID is what LoadUpgrade loads before
                // the download starts.
                TdsRelease.ReleaseDataTable dt = _service.Releases;
                string message = string.Format(
                    "Update Found: {0} \r\nDescription: {1}.  \r\n\r\nWould you like to download this update?",
                    dt[0].Name,
                    dt[0].Description
                    );
                int id = dt[0].ReleaseID;
                _view.PromptUser = message;
                // Declining leaves the status at UpdatesFound, which matches none of the branches
                // below, so nothing more runs.
                if (_view.PromptResponse) {
                    _service.LoadUpgrade(id);
                    this.OnDownloadUpdateFile(this, EventArgs.Empty);
                    return;
                }
            }
            // Each later status starts the next step: a finished download is unzipped, an unzipped
            // file is offered for install after a prompt, and a finished install is wrapped up by
            // OnAllComplete.
            if (_service.JaldetiaUpgrader.Status == Upgrader.UpgradeStatus.Downloaded) {
                this.OnDecompressDownloadFile(this, EventArgs.Empty);
            } else if (_service.JaldetiaUpgrader.Status == Upgrader.UpgradeStatus.Unzipped) {
                string message = string.Format(
                    "File Unzipped.  Would you like to install this update?"
                    );
                _view.PromptUser = message;
                if (_view.PromptResponse) {
                    this.OnCheckPrerequisites(this, EventArgs.Empty);
                }
            } else if (_service.JaldetiaUpgrader.Status == Upgrader.UpgradeStatus.AllComplete) {
                this.OnAllComplete(this, e);
            }
        }

        // The user requested to download the update file
        private void OnDownloadUpdateFile(object sender, EventArgs e) {
            _view.ProcessRunning = true;
            _view.Message = "Downloading...";
            _service.JaldetiaUpgrader.CurrentStatus += new Upgrader.CurrentStatusDelegate(OnStatus);
            var method = new DownloadFileDelegate(_service.JaldetiaUpgrader.DownloadUpdateFile);
            // The instance and the release chosen by LoadUpgrade go to the upgrader together with
            // the view's app data directory.
            method.BeginInvoke(_service.NInstance, _service.NUpgrade, _view.AppDataDirectory, new AsyncCallback(EndProcess), method);
        }

        // The user wishes to decompress the Download File
        private void OnDecompressDownloadFile(object sender, EventArgs e) {
            _view.ProcessRunning = true;
            _view.Message = "Unzipping...";
            // Subscribes to the upgrader rather than the service because the upgrader performs
            // this step; OnDoneUpdateCheck removes the handler again.
            _service.JaldetiaUpgrader.CurrentStatus += new Upgrader.CurrentStatusDelegate(OnStatus);
            var method = new DecompressFileDelegate(_service.JaldetiaUpgrader.DecompressDownloadFile);
            method.BeginInvoke(new AsyncCallback(EndProcess), method);
        }

        
        // We need to see if we're good to go to do the upgrade
        private void OnCheckPrerequisites(object sender, EventArgs e) {
            _view.ProcessRunning = true;
            _view.Message = "Checking...";
            string message = string.Empty;
            bool proceed = true;
            bool allClear = false;
            string msg = string.Empty;
            // A non-empty warning must be accepted; msg is preset to the decline text, which ends
            // up shown only if the user says no, since the accepted path either chains on or
            // overwrites it.
            if (!string.IsNullOrEmpty(_service.JaldetiaUpgrader.PreInstallWarning)) {
                _view.PromptUser = _service.JaldetiaUpgrader.PreInstallWarning;
                proceed = _view.PromptResponse;
                msg = "Update declined by user.";
            }
            if (proceed) {
                Log.InfoFormat("Confirmation from user, proceed?: {0}", proceed);
                // The view's choice of using the regular connection as SA is copied onto the
                // instance before validation so the check runs with it.
                _service.NInstance.UseRegularConnAsSA = _view.UseRegularConnectionAsSA;
                allClear = _service.JaldetiaUpgrader.ValidatePrerequisites(out message);
                Log.InfoFormat("Prerequisites passed? {0} Msg: {1}", allClear, message);
                if (allClear) {
                    Log.Info("Staring instal update.");
                    // On success the running state stays on and control passes straight to
                    // OnApplyUpdate, skipping the reset below.
                    this.OnApplyUpdate(this, EventArgs.Empty);
                    return;
                } else {
                    proceed = false;
                    msg = string.Format("Update prerequisites are not met: {0}", message);
                    Log.Info(msg);
                    _view.ErrorMessage = msg;
                }
                
            }
            Log.InfoFormat("Ending prereq check; message: {0}", msg);
            _view.ProcessRunning = false;
            _view.Message = msg;
        }

        // The user wishes to upgrade
        private void OnApplyUpdate(object sender, EventArgs e) {
            _view.ProcessRunning = true;
            _view.Message = "Installing...";
            // Copied from the view just before the apply starts, so changing the option after this
            // point has no effect on this run.
            _service.JaldetiaUpgrader.SkipDBUpdates = _view.SkipDBUpdate;
            // Progress for the apply comes from the service's event, not the upgrader's.
            _service.CurrentStatus += new MainService.CurrentStatusDelegate(OnStatus);
            var method = new ApplyUpdateDelegate(_service.ApplyUpdate);
            method.BeginInvoke(new AsyncCallback(EndProcess), method);
        }

        // We've finished all upgrade work
        private void OnAllComplete(object sender, EventArgs e) {
            string message = string.Empty;
            // A result below 1 means the refresh failed; the update itself is still treated as
            // done and only the final text changes.
            int i = _service.NInstance.RefreshAfterUpdate(out message);
            string msg = "Update complete.";
            if (i < 1) {
                _view.ErrorMessage = message;
                msg = "Update completed with errors.";
            }
            // Re-evaluation runs before the final message is set, so that message replaces
            // whatever text HandleChangesToInstance leaves.
            this.HandleChangesToInstance();
            _view.ProcessRunning = false;
            _view.Message = msg;
        }

        // End of any multi-threaded process that the update tool kicks off
        private void EndProcess(IAsyncResult result) {
            // EndInvoke hands on what the delegate threw; it is reported as the step's error.
            try {
                // AsyncState is the delegate given to BeginInvoke, so one callback serves every
                // delegate type by looking up its EndInvoke through reflection, which wraps
                // anything thrown in TargetInvocationException.
                result.AsyncState.GetType().GetMethod("EndInvoke").Invoke(result.AsyncState, new object[] { result });
            } catch (TargetInvocationException ex) {
                // The inner exception is the one the background method threw; it goes out through
                // the same progress channel as normal status, flagged as an error.
                StatusEventArgs failed = new StatusEventArgs();
                failed.Error = true;
                failed.Message = string.Format("Background step failed: {0}", ex.InnerException.Message);
                Log.Error(failed.Message, ex.InnerException);
                this.OnStatus(this, failed);
            }
            // Clearing here ends install mode after any background step completes, including the
            // install itself, whether it succeeded or failed.
            if (this.installMode) {
                this.installMode = false;
            }
        }

        // Status from the service and the upgrader; graph it
        private void OnStatus(object sender, StatusEventArgs e) {
            // Also called directly by EndProcess with an error status, so the view receives
            // failures the same way as progress.
            _view.ShowProgress(sender, e);
        }

        // The user wishes to update the instance using the Jaldetia Product Version Service
        private void OnUpdateClicked(object sender, EventArgs e) {
        }

        // The user wishes to upgrade the software using an upgrade file.
        private void OnUpgradeFromFile(object sender, EventArgs e) {

        }

        // The user wishes to manage connections
        private void OnManageDBConnections(object sender, EventArgs e) {
            // The SA choice is stored on the instance first, then the instance is handed to the
            // view for editing.
            _service.NInstance.UseRegularConnAsSA = _view.UseRegularConnectionAsSA;
            _view.NInstance = _service.NInstance;
        }

        // User cannot use the product due to an invalid license key, and
        // needs to enter a new license key.
        private void OnPromptForNewLicenseKey(object sender, EventArgs e) {
            Log.Info("Prompting user for new license key.");
            // The flag is cleared before the view's LicenseKey is read, so the check below only
            // sees a cancel from OnCancelInstanceEdit raised while that read happens.
            UserCancelledModelEdit = false;
            string licKey = _view.LicenseKey;
            Log.InfoFormat("User entered: {0}", licKey);
            if (UserCancelledModelEdit) {
                Log.Info("User cancelled edit of license key.");
                UserCancelledModelEdit = false;
            } else {
                _view.ProcessRunning = true;
                string message = string.Empty;
                // An empty entry that isn't a cancel is reported and the service is not called.
                if (string.IsNullOrEmpty(licKey)) {
                    string msg = "Error: Empty string from form.";
                    Log.Info(msg);
                    _view.Message = msg;
                    _view.ProcessRunning = false;
                    return;
                }
                Log.Info("calling service method to update license key");
                // On success the instance is re-evaluated; if the new key is still invalid,
                // HandleChangesToInstance calls this method again, so the prompt repeats until a
                // key passes or the user cancels.
                int i = _service.UpdateLicenseKey(out message, licKey);
                if (i < 1) {
                    _view.ErrorMessage = message;
                } else {
                    this.HandleChangesToInstance();
                }
                _view.ProcessRunning = false;
            }
        }

        // The user decided to cancel out of a required edit to the instance
        private void OnCancelInstanceEdit(object sender, EventArgs e) {
            // Read by HandleChangesToInstance and OnPromptForNewLicenseKey to skip their next
            // prompt.
            UserCancelledModelEdit = true;
            _view.ProcessRunning = false;
        }

        // User wants to re-validate the license key
        private void OnValidateNow(object sender, EventArgs e) {
            _view.ProcessRunning = true;
            string message = string.Empty;
            // Validation uses the app data directory and the version service URL from the view; a
            // result below 1 means failure with the reason in message.
            int i = _service.NInstance.Validate(out message, _view.AppDataDirectory, _view.JaldetiaVersionServiceURL);
            if (i < 1) {
                _view.ErrorMessage = message;
            } else {
                this.HandleChangesToInstance();
                // Set after the re-evaluation so it replaces whatever text that wrote, such as the
                // Ready of the Validated case.
                _view.Message = "License Validated Successfully.";
            }
            _view.ProcessRunning = false;
        }

        // Process instance in the view
        private void OnFormShown(object sender, EventArgs e) {
            this.HandleChangesToInstance();
        }

        // We've entered new settings.  Save them.
        private void OnDBConnectionChanged(object sender, EventArgs e) {
            string message = string.Empty;
            // Save returns 1 on success; any other value is shown as an error, but the handler
            // still goes on to refresh the form.
            int i= _service.NInstance.Save(out message);
            if(i != 1){
                _view.ErrorMessage = string.Format("Error Updating this instance: {0}",message);
            }
            _view.Message = "Connection changed.";
            // Updates the stored SA string from the saved instance, so HandleChangesToInstance can
            // use it again after a later reload; an instance without one keeps the stored string.
            if (_view.NInstance.SAConnection != null) {
                _view.ConnStringSA = _view.NInstance.SAConnection.GetConnectionString(Connectron.Platform.DotNet);
            }
            // The view's SA checkbox is synced from the saved instance before re-evaluation.
            _view.UseRegularConnectionAsSA = _view.NInstance.UseRegularConnAsSA;
            this.HandleChangesToInstance();
        }

        // Import settings from an old install
        private void OnImportSettings(object sender, EventArgs e) {
            // Gives the view the current instance; re-evaluation waits until the view raises
            // DoneImportingSettings.
            _view.NInstance = _service.NInstance;
        }

        // Done importing settings from an old install
        private void OnDoneImportingSettings(object sender, EventArgs e) {
            this.HandleChangesToInstance();
        }

        // User wants to save his settings and close down
        private void OnDoneEditingSettings(object sender, EventArgs e) {
            string message = string.Empty;
            // Save returns 1 on success; a failure is shown, but the saved text and the
            // re-evaluation still follow.
            int i = _service.NInstance.Save(out message);
            _view.ProcessRunning = true;
            if (i != 1) {
                _view.ErrorMessage = string.Format("Error saving settings: {0}", message);
            }
            _view.Message = "Settings saved.";
            this.HandleChangesToInstance();
            _view.ProcessRunning = false;

        }

        // User wants to change the settings
        private void OnEditSettings(object sender, EventArgs e) {
            _view.NInstance = _service.NInstance;
        }

        // User has selected a new release file
        private void OnUpdateFileSelected(object sender, EventArgs e) {
            string msg = string.Empty;
            // Loads the chosen file into the app data directory as the release to use; on success
            // it goes straight to unzipping, skipping the download step.
            int i = _service.LoadReleaseFromFile(out msg, _view.AppDataDirectory, _view.UpdateFilePath);
            if (i < 1) {
                _view.ErrorMessage = msg;
                Log.Error(msg);
                return;
            }
            this.OnDecompressDownloadFile(this, EventArgs.Empty);
        }


        // Install a whole product from the base-install instructions
        private void OnInstallProduct(object sender, EventArgs e) {
            _view.ProcessRunning = true;
            _view.Message = "Installing Product...";
            _service.CurrentStatus += new MainService.CurrentStatusDelegate(OnStatus);
            // Makes OnDoneUpdateCheck take its install branch until EndProcess clears the flag.
            installMode = true;
            _view.IOptions.AppDataDir = _view.AppDataDirectory;
            _view.IOptions.ServiceURL = _view.JaldetiaVersionServiceURL;
            // The view shows the root from the install options, and the version and license fields
            // are blanked until the installed instance is evaluated.
            _view.JaldetiaRoot = _view.IOptions.JaldetiaRoot;
            _view.CodeVersion = "";
            _view.DBSchemaVersion = "";
            _view.ReportsVersion = "";
            _view.LicenseKey = "";
            var method = new InstallProductDelegate(_service.InstallProduct);
            method.BeginInvoke(_view.IOptions, new AsyncCallback(EndProcess), method);
        }

        // We've successfully completed an upgrade; do something.
        private void OnSuccessfulInstall(object sender, EventArgs e) {
            this.HandleChangesToInstance();
        }

        // Restart a scheduler service
        private void OnRestartScheduler(object sender, EventArgs e) {
            _view.Message = "Restarting scheduler service";
            // Without a scheduler on this instance the handler returns after setting the message,
            // without calling the service.
            if (!_service.NInstance.HasScheduler) {
                return;
            }
            string msg = string.Empty;
            // A result below 1 is failure; the reason is shown both as an error and as the status
            // text.
            if (WebServer.RestartService(out msg, "Jaldetia.SchedulerService") < 1) {
                _view.ErrorMessage = msg;
                _view.Message = msg;
                return;
            }
            _view.Message = "Ready";
        }

        // Subscribe the controller class to the view's events
        private void SubscribeToEvents() {
            // All view events are wired once, from the constructor; each handler runs when the
            // view raises its event.
            _view.Load += new EventHandler(OnLoad);
            _view.UpgradeClicked += new EventHandler(OnUpdateClicked);
            _view.UpgradeFromFile += new EventHandler(OnUpgradeFromFile);
            _view.CheckForUpdates += new EventHandler(OnCheckForUpdates);
            _view.DoneUpdateCheck += new EventHandler(OnDoneUpdateCheck);
            _view.ManageDBConnections += new EventHandler(OnManageDBConnections);
            _view.NewRootSelected += new EventHandler(OnRootSelected);
            _view.DBConnectionChanged += new EventHandler(OnDBConnectionChanged);
            _view.PromptForNewLicense += new EventHandler(OnPromptForNewLicenseKey);
            _view.ValidateNow += new EventHandler(OnValidateNow);
            _view.FormShown += new EventHandler(OnFormShown);
            _view.CancelInstanceEdit += new EventHandler(OnCancelInstanceEdit);
            _view.EditSettings += new EventHandler(OnEditSettings);
            _view.DoneEditingSettings += new EventHandler(OnDoneEditingSettings);
            _view.ImportSettings += new EventHandler(OnImportSettings);
            _view.DoneImportingSettings += new EventHandler(OnDoneImportingSettings);
            _view.UploadFileSelected += new EventHandler(OnUpdateFileSelected);
            _view.InstallProduct += new EventHandler(OnInstallProduct);
            _view.RestartScheduler += new EventHandler(OnRestartScheduler);
            _view.ConfigToolVersionCheck += new EventHandler(OnConfigToolVersionCheck);
            _view.ConfigToolVersionOld += new EventHandler(OnConfigToolVersionOld);
            _view.ConfigToolVersionOk += new EventHandler(OnConfigToolVersionOk);

        }

        private void OnConfigToolVersionOk(object sender, EventArgs e) {
            // An up-to-date tool goes on to the same instance evaluation as a shown form.
            this.OnFormShown(sender, e);
        }

        private void OnConfigToolVersionOld(object sender, EventArgs e) {
            _view.PromptUserToDownloadUpdate();
        }

        private void OnConfigToolVersionCheck(object sender, EventArgs e) {
            // Uses a separate MainService, so the version lookup touches none of the shared
            // service's state.
            MainService service = new MainService();
            decimal availableVersion = service.GetLatestConfigToolVersion(_view.JaldetiaVersionServiceURL);
            decimal thisVersion = _view.AssemblyVersion;
            Log.InfoFormat("Config tool version: {0}; latest available version: {1}", thisVersion, availableVersion);
            // Decimal comparison is numeric: an available 2.10 equals 2.1 and counts as lower than
            // this 2.9, so only a larger value triggers the download prompt.
            if (availableVersion > thisVersion) {
                this.OnConfigToolVersionOld(sender, e);
            } else {
                this.OnConfigToolVersionOk(sender, e);
            }
        }

        // Clear the form
        private void ClearForm() {
            _view.CodeVersion = "";
            _view.DBSchemaVersion = "";
            _view.ReportsVersion = "";
            _view.LicenseKey = "";
            _view.Message = "Ready";
        }

        // React to changes to the instance
        private void HandleChangesToInstance() {
            string msg = string.Empty;
            // Every capability is switched off first; each case below turns back on only what its
            // status allows.
            _view.ReadyToWork = false;
            _view.CanEnterLicense = false;
            _view.CanManageDB = false;
            _view.CanValidate = false;
            _view.CanRestartScheduler = false;
            Log.Info(string.Format("(Re-)Evaluating instance at: {0}", _view.JaldetiaRoot));
            // Initialize loads the instance at the view's root and returns its validation status,
            // with any message in msg.
            JaldetiaInstance.ValStatus stat = _service.Initialize(out msg, _view.JaldetiaRoot);
            Log.Info(string.Format("ValStatus: {0}", stat));
            // A stored SA connection string is tried only when the instance isn't validated and
            // has no SA connection of its own.
            if (stat != JaldetiaInstance.ValStatus.Validated
                && _service.NInstance.SAConnection == null
                && !string.IsNullOrEmpty(_view.ConnStringSA)) {
                Connectron cTron = new Connectron(_view.ConnStringSA);
                // Adopted only if it names the same server and database as the instance's regular
                // connection; string.Equals is ordinal, so Sales and sales differ.
                if (!string.IsNullOrEmpty(cTron.Server)
                    && !string.IsNullOrEmpty(cTron.DatabaseName)
                    && cTron.Server.Equals(_service.NInstance.Connection.Server)
                    && cTron.DatabaseName.Equals(_service.NInstance.Connection.DatabaseName)) {
                    Log.Info(string.Format("Adopting SA Connection from form settings. Server: {0} DB: {1}",
                        cTron.Server, cTron.DatabaseName
                        ));
                    _service.NInstance.SAConnection = cTron;
                }
            }
            switch (stat) {
                case JaldetiaInstance.ValStatus.Invalid:
                    _view.Message = "Select a valid Jaldetia Product Install Root Directory.";
                    // The prompt is skipped once after a cancel so the user isn't asked again
                    // straight away.
                    if (!UserCancelledModelEdit) {
                        _view.PromptUserJaldetiaRoot();
                    }
                    break;
                case JaldetiaInstance.ValStatus.InvalidConnectionString:
                    _view.Message = "Invalid connection string.";
                    _view.CanManageDB = true;
                    if (!UserCancelledModelEdit) {
                        _view.PromptUserConnString();
                    }
                    break;
                case JaldetiaInstance.ValStatus.CannotTouchDB:
                    _view.Message = "Can't connect to database.";
                    _view.CanManageDB = true;
                    if (!UserCancelledModelEdit) {
                        _view.PromptUserConnString();
                    }
                    break;
                case JaldetiaInstance.ValStatus.InvalidLicenseKey:
                    _view.Message = "Invalid License.";
                    _view.CanManageDB = true;
                    _view.CanEnterLicense = true;
                    _view.CodeVersion = _service.NInstance.FriendlyCodeVersion;
                    _view.DBSchemaVersion = _service.NInstance.DBVersion.ToString();
                    // Formatted with two decimals, so 3.5 shows as 3.50.
                    _view.ReportsVersion = _service.NInstance.ReportsVersion.ToString("0.00");
                    _view.LicenseKey = "";
                    if (!UserCancelledModelEdit) {
                        this.OnPromptForNewLicenseKey(this, EventArgs.Empty);
                    }
                    break;
                case JaldetiaInstance.ValStatus.LicenseKeyNotValidated:
                    _view.Message = "License Key needs to be Validated.";
                    _view.CodeVersion = _service.NInstance.FriendlyCodeVersion;
                    _view.DBSchemaVersion = _service.NInstance.DBVersion.ToString();
                    _view.ReportsVersion = _service.NInstance.ReportsVersion.ToString("0.00");
                    _view.LicenseKey = _service.NInstance.LicenseKey;
                    _view.CanManageDB = true;
                    _view.CanEnterLicense = true;
                    _view.PromptUser = "This license is not validated.\r\nWould you like to validate it now?";
                    // A yes goes to OnValidateNow, which re-evaluates the instance again on
                    // success.
                    if (_view.PromptResponse) {
                        this.OnValidateNow(this, EventArgs.Empty);
                    }
                    break;
                case JaldetiaInstance.ValStatus.LicenseKeyRejected:
                    _view.CodeVersion = _service.NInstance.FriendlyCodeVersion;
                    _view.DBSchemaVersion = _service.NInstance.DBVersion.ToString();
                    _view.ReportsVersion = _service.NInstance.ReportsVersion.ToString("0.00");
                    _view.LicenseKey = _service.NInstance.LicenseKey;
                    _view.Message = "Rejected License Key.";
                    _view.CanManageDB = true;
                    _view.CanEnterLicense = true;
                    // A rejected key can be re-validated from the view, unlike an invalid one.
                    _view.CanValidate = true;
                    break;
                case JaldetiaInstance.ValStatus.Validated:
                    _view.CodeVersion = _service.NInstance.FriendlyCodeVersion;
                    _view.DBSchemaVersion = _service.NInstance.DBVersion.ToString();
                    _view.ReportsVersion = _service.NInstance.ReportsVersion.ToString("0.00");
                    _view.LicenseKey = _service.NInstance.LicenseKey;
                    _view.Message = "Ready";
                    _view.ReadyToWork = true;
                    _view.CanManageDB = true;
                    _view.CanEnterLicense = true;
                    _view.CanValidate = true;
                    // The scheduler can be restarted only if the instance has one.
                    _view.CanRestartScheduler = _service.NInstance.HasScheduler;
                    // Returns before the reset below, so a cancel flag set earlier is kept when
                    // the instance validates.
                    return;
            }
            // Every other status clears the cancel flag, so the next evaluation prompts again.
            UserCancelledModelEdit = false;
        }

        /// <summary>
        /// These signatures match the service and upgrader methods run in the background; each
        /// delegate instance is passed as its own async state so EndProcess can end it.
        /// </summary>
        private delegate void CheckForUpdatesDelegate(string serviceURL);
        private delegate void DownloadFileDelegate(JaldetiaInstance instance, BaseUpgrade upgrade, string appDataPath);
        private delegate void DecompressFileDelegate();
        private delegate void ApplyUpdateDelegate();
        private delegate void InstallProductDelegate(InstallOptions options);
        private delegate void EndBGProcess(IAsyncResult result);
    }
}
