/*
 * Drives the import-settings view by listening for its load, root-selected and import events and
 * writing the results back as the view's message, ready and running flags. Work stays locked until
 * the chosen old root passes JaldetiaPathValidator. An import then passes the view's current
 * options to ImportSettingsService in one blocking call. It reports either completion or the
 * service's message.
 */
namespace Jaldetia.Configurator.Controllers {
    using System;
    using Jaldetia.Configurator.Service;
    using log4net;
    using System.Reflection;
    using Jaldetia.Configurator.Utils;

    public class ImportSettingsController {
        /// <summary>
        /// The view is both the source of every input and the target of every status update for as
        /// long as this controller exists.
        /// </summary>
        private IImportSettings _view;
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private ImportSettingsService _service;

        public ImportSettingsController(IImportSettings view) {
            _view = view;
            _service = new ImportSettingsService();
            // Disabled until OnOldJaldetiaRootSelected confirms the chosen path.
            _view.ReadyToWork = false;
            this.SubscribeToEvents();
        }

        // Subscribe the controller class to the view's events
        private void SubscribeToEvents() {
            _view.Load += new EventHandler(OnLoad);
            _view.ImportSettings += new EventHandler(OnImportSettings);
            _view.OldJaldetiaRootSelected += new EventHandler(OnOldJaldetiaRootSelected);
        }

        private void OnOldJaldetiaRootSelected(object sender, EventArgs e) {
            // Re-checked on every selection, so picking an invalid root after a valid one disables
            // work again.
            if (JaldetiaPathValidator.IsValidJaldetiaPath(_view.OldJaldetiaRoot)) {
                _view.ReadyToWork = true;
                _view.Message = "Select import options and click the \"Import\" button";
            } else {
                _view.ReadyToWork = false;
                _view.Message = "Invalid Jaldetia Root.";
            }
        }

        // User wants to import the settings
        private void OnImportSettings(object sender, EventArgs e) {
            string msg = string.Empty;
            _view.Message = "Importing...This may take several minutes.";
            _view.ProcessRunning = true;
            // Runs on the calling thread, so the handler returns only after the import finishes; a
            // result below 1 means failure, with the reason left in msg.
            int i = _service.PerformImport(out msg,
                _view.OldJaldetiaRoot,
                _view.NInstance,
                _view.HarvestSettings,
                _view.CopyFiles,
                _view.Overwrite
                );
            if (i < 1) {
                msg = string.Format("Could not perform import: {0}", msg);
                _view.ErrorMessage = msg;
                Log.Error(msg);
                // On both paths the running flag is cleared before the final message is written,
                // so that text is the last update the view receives.
                _view.ProcessRunning = false;
                _view.Message = msg;
                return;
            }
            _view.ProcessRunning = false;
            _view.Message = "Import complete.";
        }

        private void OnLoad(object sender, EventArgs e) {
            _view.Message = "Ready";
        }



    }
}
