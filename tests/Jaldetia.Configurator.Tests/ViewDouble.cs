/*
 * Implements IMainView for controller tests. Property setters record messages, errors, prompts and
 * progress in lists, and prompts and licence dialogs are answered from queues the test fills
 * beforehand. Raise fires any of the view's events by name through reflection. Because controller
 * steps run off the test thread, list adds take locks, and WaitFor polls a condition under those
 * same locks. A finished or failed progress report raises DoneUpdateCheck, and root or connection
 * prompts raise CancelInstanceEdit, so a controller chain can end with no user present.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Jaldetia.Configurator.BO;
using Jaldetia.Configurator.Controllers;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// An IMainView that records what the controller tells it and answers prompts from a queue,
    /// raising DoneUpdateCheck on a finished or failed step as the main form does.
    /// </summary>
    public class ViewDouble : IMainView
    {
        public readonly List<string> Messages = new List<string>();
        public readonly List<string> Errors = new List<string>();
        public readonly List<string> Prompts = new List<string>();
        public readonly List<string> Progress = new List<string>();
        /// <summary>
        /// Answers for PromptUser, used in order; once the queue is empty, every prompt is answered
        /// false.
        /// </summary>
        public readonly Queue<bool> Answers = new Queue<bool>();
        /// <summary>
        /// Keys returned by successive reads of LicenseKey.
        /// </summary>
        public readonly Queue<string> NewLicenseKeys = new Queue<string>();
        /// <summary>
        /// Counts of the dialogs the controller asked for, for tests to assert on.
        /// </summary>
        public int RootPrompts;
        public int ConnectionPrompts;
        public int DownloadPrompts;
        /// <summary>
        /// The key the controller last set. It is kept apart from reads of LicenseKey, which
        /// consume the queue, and is exposed as ShownLicenseKey.
        /// </summary>
        private string _licenseKey;

        public ViewDouble()
        {
            IOptions = new InstallOptions();
            // Each double gets its own app data folder, so downloads from separate tests do not
            // mix.
            AppDataDirectory = TempFolder.Create();
        }

        public string JaldetiaRoot { get; set; }
        public string CodeVersion { get; set; }
        public string DBSchemaVersion { get; set; }
        public string ReportsVersion { get; set; }
        public string DatabaseNickname { get; set; }
        public string Status { get; set; }
        public decimal AssemblyVersion { get; set; }
        public string ConnStringSA { get; set; }
        public string ConnStringProduct { get; set; }
        public string DBProvider { get; set; }
        public string JaldetiaVersionServiceURL { get; set; }
        public string AppDataDirectory { get; set; }
        public string UpdateFilePath { get; set; }
        public bool ProcessRunning { get; set; }
        public bool ReadyToWork { get; set; }
        public bool CanManageDB { get; set; }
        public bool CanEnterLicense { get; set; }
        public bool CanValidate { get; set; }
        public bool UseRegularConnectionAsSA { get; set; }
        public bool SkipDBUpdate { get; set; }
        public bool CanRestartScheduler { get; set; }
        public bool ExpertMode { get; set; }
        public bool PromptResponse { get; private set; }
        public JaldetiaInstance NInstance { get; set; }
        public InstallOptions IOptions { get; set; }

        public string Message
        {
            // Returns the latest message, or null before any arrive. The setter appends rather
            // than replaces, so Messages keeps the full history.
            get { lock (Messages) { return Messages.Count == 0 ? null : Messages[Messages.Count - 1]; } }
            set { lock (Messages) { Messages.Add(value); } }
        }

        public string ErrorMessage
        {
            // Write-only: errors accumulate in Errors, with the first at index 0.
            set { lock (Errors) { Errors.Add(value); } }
        }

        public string PromptUser
        {
            set
            {
                Prompts.Add(value);
                // An empty queue answers false; the && keeps Dequeue from running on an empty
                // queue, where it would throw.
                PromptResponse = Answers.Count > 0 && Answers.Dequeue();
            }
        }

        /// <summary>
        /// Reading the key is the new-key dialog: an empty queue is a cancelled dialog.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                if (NewLicenseKeys.Count == 0)
                {
                    // Raising CancelInstanceEdit before returning null lets the controller leave
                    // its edit.
                    Raise("CancelInstanceEdit");
                    return null;
                }
                return NewLicenseKeys.Dequeue();
            }
            set { _licenseKey = value; }
        }

        public string ShownLicenseKey
        {
            get { return _licenseKey; }
        }

        public void PromptUserToDownloadUpdate()
        {
            // Only counted; no event follows.
            DownloadPrompts++;
        }

        public void PromptUserJaldetiaRoot()
        {
            RootPrompts++;
            // Cancels at once, so the controller's flow ends without a root being chosen.
            Raise("CancelInstanceEdit");
        }

        public void PromptUserConnString()
        {
            ConnectionPrompts++;
            Raise("CancelInstanceEdit");
        }

        public void ShowProgress(object sender, StatusEventArgs e)
        {
            lock (Progress)
            {
                Progress.Add(e.Message);
            }
            // A complete or failed step both raise DoneUpdateCheck, on the same thread that
            // reported the progress.
            if (e.Complete || e.Error)
            {
                Raise("DoneUpdateCheck");
            }
        }

        public void Raise(string name)
        {
            // An event declared with field syntax is backed by a private instance field of the
            // same name holding its delegate, which this reads. A misspelt name makes GetField
            // return null, and GetValue then throws.
            EventHandler handler = (EventHandler)typeof(ViewDouble).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this);
            // The field is null while nothing is subscribed.
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Waits for a background chain of steps to reach what the test looks for.
        /// </summary>
        public void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 50 ms for up to 60 seconds. On timeout the exception carries the last
            // message, all errors and all progress, showing where the chain stopped.
            while (!Holds(condition))
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(60))
                {
                    throw new TimeoutException("Last message: " + Message + "; errors: " + string.Join(" | ", Errors.ToArray())
                        + "; progress: " + string.Join(" | ", Progress.ToArray()));
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Evaluates the condition under the locks that the background step's adds take.
        /// </summary>
        private bool Holds(Func<bool> condition)
        {
            // Background adds hold one lock each, while this takes all three in a fixed order, so
            // the condition sees the lists unchanged while it runs.
            lock (Messages) lock (Errors) lock (Progress)
            {
                return condition();
            }
        }

        /// <summary>
        /// Within this class, every event is raised only through Raise.
        /// </summary>
        public event EventHandler Load;
        public event EventHandler NewRootSelected;
        public event EventHandler CloseClicked;
        public event EventHandler UpgradeClicked;
        public event EventHandler ConfigureClicked;
        public event EventHandler UpgradeFromFile;
        public event EventHandler CheckForUpdates;
        public event EventHandler DoneUpdateCheck;
        public event EventHandler CheckPrerequisites;
        public event EventHandler ApplyUpdate;
        public event EventHandler ManageDBConnections;
        public event EventHandler DBConnectionChanged;
        public event EventHandler CancelInstanceEdit;
        public event EventHandler PromptForNewLicense;
        public event EventHandler NewLicenseEntered;
        public event EventHandler ValidateNow;
        public event EventHandler FormShown;
        public event EventHandler EditSettings;
        public event EventHandler DoneEditingSettings;
        public event EventHandler ImportSettings;
        public event EventHandler DoneImportingSettings;
        public event EventHandler UploadFileSelected;
        public event EventHandler InstallProduct;
        public event EventHandler InstallSuccessful;
        public event EventHandler RestartScheduler;
        public event EventHandler ConfigToolVersionCheck;
        public event EventHandler ConfigToolVersionOld;
        public event EventHandler ConfigToolVersionOk;
    }
}
