/*
 * Declares what a main window exposes to its controller. Set-only properties let the caller push
 * text and flags into the view, get-only ones let it read values from the view, and get/set ones
 * go both ways. Parameterless prompt methods and ShowProgress let the caller drive the view. The
 * view reports user actions only through plain EventHandler events, so any data for an action must
 * be read back through the properties rather than from event arguments.
 */
using System;
using Jaldetia.Configurator.BO;

namespace Jaldetia.Configurator.Controllers
{
    public interface IMainView
    {
        string JaldetiaRoot { get; set; }
        string CodeVersion { set; }
        string DBSchemaVersion { set; }
        string ReportsVersion { set; }
        string DatabaseNickname { set; }
        string LicenseKey { get; set; }
        string Status { set; }
        /// <summary>
        /// Exposed as a Decimal rather than text, so it can be compared numerically with other
        /// Decimal values.
        /// </summary>
        Decimal AssemblyVersion { get; }
        string ConnStringSA { get; set; }
        string ConnStringProduct { get; set; }
        string DBProvider { get; set; }
        string JaldetiaVersionServiceURL { get; }
        string Message { set; }
        string AppDataDirectory { get; }
        string UpdateFilePath { get; }
        bool ProcessRunning { get; set; }
        bool ReadyToWork { set; }
        bool CanManageDB { set; }
        bool CanEnterLicense { set; }
        bool CanValidate { set; }
        bool UseRegularConnectionAsSA { get; set; }
        bool SkipDBUpdate { get; }
        bool CanRestartScheduler { set; }
        bool ExpertMode { get; set; }
        string ErrorMessage { set; }
        string PromptUser { set; }
        /// <summary>
        /// Has no setter, so the answer to what was shown through the write-only PromptUser can
        /// only be produced inside the view.
        /// </summary>
        bool PromptResponse { get; }
        JaldetiaInstance NInstance { get; set; }
        InstallOptions IOptions { get; }

        void PromptUserToDownloadUpdate();
        void PromptUserJaldetiaRoot();
        void PromptUserConnString();
        /// <summary>
        /// Its (object, StatusEventArgs) signature lets it be subscribed directly to any event
        /// whose delegate has that shape.
        /// </summary>
        void ShowProgress(object sender, Jaldetia.Configurator.BO.StatusEventArgs e);

        event EventHandler Load;
        event EventHandler NewRootSelected;
        event EventHandler CloseClicked;
        event EventHandler UpgradeClicked;
        event EventHandler ConfigureClicked;
        event EventHandler UpgradeFromFile;
        event EventHandler CheckForUpdates;
        event EventHandler DoneUpdateCheck;
        event EventHandler CheckPrerequisites;
        event EventHandler ApplyUpdate;
        event EventHandler ManageDBConnections;
        event EventHandler DBConnectionChanged;
        event EventHandler CancelInstanceEdit;
        event EventHandler PromptForNewLicense;
        event EventHandler NewLicenseEntered;
        event EventHandler ValidateNow;
        event EventHandler FormShown;
        event EventHandler EditSettings;
        event EventHandler DoneEditingSettings;
        event EventHandler ImportSettings;
        event EventHandler DoneImportingSettings;
        event EventHandler UploadFileSelected;
        event EventHandler InstallProduct;
        event EventHandler InstallSuccessful;
        event EventHandler RestartScheduler;
        event EventHandler ConfigToolVersionCheck;
        event EventHandler ConfigToolVersionOld;
        event EventHandler ConfigToolVersionOk;
    }
}
