namespace Jaldetia.Configurator.Forms
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using Jaldetia.Configurator.BO;
    using Jaldetia.Configurator.Controllers;
    using Jaldetia.Configurator.DB;

    /// <summary>
    /// The configurator's main window. It shows what MainController sets, raises the controller's
    /// events from its buttons and opens the dialogs; the logic stays in the controller.
    /// </summary>
    public class MainForm : Form, IMainView
    {
        private readonly TextBox textBoxJaldetiaRoot = new TextBox();
        private readonly Button buttonBrowse = new Button();
        private readonly Label labelCodeVersion = new Label();
        private readonly Label labelDBSchemaVersion = new Label();
        private readonly Label labelReportsVersion = new Label();
        private readonly Label labelDatabaseNickname = new Label();
        private readonly Label labelLicenseKey = new Label();
        private readonly Label labelStatus = new Label();
        private readonly Label labelMessage = new Label();
        private readonly ProgressBar progressBar = new ProgressBar();
        private readonly CheckBox checkBoxUseRegularConnectionAsSA = new CheckBox();
        private readonly CheckBox checkBoxSkipDBUpdate = new CheckBox();
        private readonly CheckBox checkBoxExpertMode = new CheckBox();
        private readonly Button buttonCheckForUpdates = new Button();
        private readonly Button buttonUpgradeFromFile = new Button();
        private readonly Button buttonManageConnections = new Button();
        private readonly Button buttonNewLicenseKey = new Button();
        private readonly Button buttonValidate = new Button();
        private readonly Button buttonEditSettings = new Button();
        private readonly Button buttonImportSettings = new Button();
        private readonly Button buttonInstallProduct = new Button();
        private readonly Button buttonRestartScheduler = new Button();
        private readonly Button buttonClose = new Button();

        private readonly MainController _controller;
        private bool _processRunning;
        private bool _promptResponse;
        private string _updateFilePath;
        private readonly InstallOptions _installOptions = new InstallOptions();

        public MainForm()
        {
            InitializeComponent();
            _controller = new MainController(this);
        }

        private void InitializeComponent()
        {
            Text = "Jaldetia Configurator";
            ClientSize = new System.Drawing.Size(640, 420);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;

            int y = 12;
            AddLabel("Jaldetia root:", 12, y);
            FormLayout.Place(this, textBoxJaldetiaRoot, "textBoxJaldetiaRoot", 130, y, 400);
            FormLayout.Place(this, buttonBrowse, "buttonBrowse", 540, y - 2, 88, "Browse...");
            Label[] values = { labelCodeVersion, labelDBSchemaVersion, labelReportsVersion, labelDatabaseNickname, labelLicenseKey, labelStatus };
            string[] valueNames = { "labelCodeVersion", "labelDBSchemaVersion", "labelReportsVersion", "labelDatabaseNickname", "labelLicenseKey", "labelStatus" };
            string[] valueCaptions = { "Code version:", "DB schema version:", "Reports version:", "Database:", "Licence key:", "Status:" };
            for (int i = 0; i < values.Length; i++)
            {
                y += 26;
                AddLabel(valueCaptions[i], 12, y);
                FormLayout.Place(this, values[i], valueNames[i], 130, y, 490);
            }
            y += 30;
            FormLayout.Place(this, checkBoxUseRegularConnectionAsSA, "checkBoxUseRegularConnectionAsSA", 12, y, 250, "Use the regular connection as SA");
            FormLayout.Place(this, checkBoxSkipDBUpdate, "checkBoxSkipDBUpdate", 270, y, 160, "Skip DB update");
            FormLayout.Place(this, checkBoxExpertMode, "checkBoxExpertMode", 440, y, 150, "Expert mode");

            y += 34;
            Button[] buttons = { buttonCheckForUpdates, buttonUpgradeFromFile, buttonManageConnections, buttonNewLicenseKey, buttonValidate,
                buttonEditSettings, buttonImportSettings, buttonInstallProduct, buttonRestartScheduler, buttonClose };
            string[] names = { "buttonCheckForUpdates", "buttonUpgradeFromFile", "buttonManageConnections", "buttonNewLicenseKey", "buttonValidate",
                "buttonEditSettings", "buttonImportSettings", "buttonInstallProduct", "buttonRestartScheduler", "buttonClose" };
            string[] captions = { "Check for updates", "Upgrade from file", "Manage connections", "New licence key", "Validate",
                "Edit settings", "Import settings", "Install product", "Restart scheduler", "Close" };
            for (int i = 0; i < buttons.Length; i++)
            {
                FormLayout.Place(this, buttons[i], names[i], 12 + (i % 5) * 124, y + (i / 5) * 34, 118, captions[i]);
            }

            y += 76;
            FormLayout.Place(this, progressBar, "progressBar", 12, y, 616);
            FormLayout.Place(this, labelMessage, "labelMessage", 12, y + 30, 616);

            buttonBrowse.Click += delegate { BrowseForRoot(); };
            buttonCheckForUpdates.Click += delegate { FormLayout.Raise(this, CheckForUpdates); };
            buttonUpgradeFromFile.Click += delegate { PickUpdateFile(); };
            buttonManageConnections.Click += delegate { PromptUserConnString(); };
            buttonNewLicenseKey.Click += delegate { FormLayout.Raise(this, PromptForNewLicense); };
            buttonValidate.Click += delegate { FormLayout.Raise(this, ValidateNow); };
            buttonEditSettings.Click += delegate { EditInstanceSettings(); };
            buttonImportSettings.Click += delegate { ImportOldSettings(); };
            buttonInstallProduct.Click += delegate { InstallNewProduct(); };
            buttonRestartScheduler.Click += delegate { FormLayout.Raise(this, RestartScheduler); };
            buttonClose.Click += delegate { Close(); };
            Shown += delegate { FormLayout.Raise(this, ConfigToolVersionCheck); };
        }

        private void AddLabel(string text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(x, y + 3, 115, 20);
            Controls.Add(label);
        }



        #region Dialogs

        private void BrowseForRoot()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = textBoxJaldetiaRoot.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxJaldetiaRoot.Text = dialog.SelectedPath;
                    FormLayout.Raise(this, NewRootSelected);
                }
            }
        }

        private void PickUpdateFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Releases (*.zip;*.gz)|*.zip;*.gz|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _updateFilePath = dialog.FileName;
                    FormLayout.Raise(this, UploadFileSelected);
                }
            }
        }

        private void EditInstanceSettings()
        {
            FormLayout.Raise(this, EditSettings);
            using (SettingsForm dialog = new SettingsForm(NInstance.EditableSettings))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    FormLayout.Raise(this, DoneEditingSettings);
                }
            }
        }

        private void ImportOldSettings()
        {
            FormLayout.Raise(this, ImportSettings);
            using (ImportSettingsForm dialog = new ImportSettingsForm(NInstance))
            {
                dialog.ShowDialog(this);
            }
            FormLayout.Raise(this, DoneImportingSettings);
        }

        private void InstallNewProduct()
        {
            using (InstallForm dialog = new InstallForm(_installOptions))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    FormLayout.Raise(this, InstallProduct);
                }
            }
        }

        #endregion

        #region IMainView Members

        public string JaldetiaRoot
        {
            get { return textBoxJaldetiaRoot.Text; }
            set { textBoxJaldetiaRoot.Text = value; }
        }

        public string CodeVersion
        {
            set { labelCodeVersion.Text = value; }
        }

        public string DBSchemaVersion
        {
            set { labelDBSchemaVersion.Text = value; }
        }

        public string ReportsVersion
        {
            set { labelReportsVersion.Text = value; }
        }

        public string DatabaseNickname
        {
            set { labelDatabaseNickname.Text = value; }
        }

        /// <summary>
        /// Set shows the key; get asks for a new one, and a cancelled dialog raises
        /// CancelInstanceEdit.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                using (LicenseKeyForm dialog = new LicenseKeyForm())
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        return dialog.LicenseKey;
                    }
                }
                FormLayout.Raise(this, CancelInstanceEdit);
                return string.Empty;
            }
            set { labelLicenseKey.Text = value; }
        }

        public string Status
        {
            set { labelStatus.Text = value; }
        }

        /// <summary>
        /// The assembly's major.minor, compared with the service's CONF version.
        /// </summary>
        public decimal AssemblyVersion
        {
            get
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return decimal.Parse(string.Format("{0}.{1}", version.Major, version.Minor), System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public string ConnStringSA { get; set; }

        public string ConnStringProduct { get; set; }

        public string DBProvider { get; set; }

        public string JaldetiaVersionServiceURL
        {
            get { return ConfigurationManager.AppSettings["JaldetiaVersionServiceURL"]; }
        }

        public string Message
        {
            set { labelMessage.Text = value; }
        }

        public string AppDataDirectory
        {
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jaldetia"), "Configurator"); }
        }

        public string UpdateFilePath
        {
            get { return _updateFilePath; }
        }

        public bool ProcessRunning
        {
            get { return _processRunning; }
            set
            {
                _processRunning = value;
                UseWaitCursor = value;
            }
        }

        public bool ReadyToWork
        {
            set
            {
                buttonCheckForUpdates.Enabled = value;
                buttonUpgradeFromFile.Enabled = value;
                buttonEditSettings.Enabled = value;
                buttonImportSettings.Enabled = value;
            }
        }

        public bool CanManageDB
        {
            set { buttonManageConnections.Enabled = value; }
        }

        public bool CanEnterLicense
        {
            set { buttonNewLicenseKey.Enabled = value; }
        }

        public bool CanValidate
        {
            set { buttonValidate.Enabled = value; }
        }

        public bool UseRegularConnectionAsSA
        {
            get { return checkBoxUseRegularConnectionAsSA.Checked; }
            set { checkBoxUseRegularConnectionAsSA.Checked = value; }
        }

        public bool SkipDBUpdate
        {
            get { return checkBoxSkipDBUpdate.Checked; }
        }

        public bool CanRestartScheduler
        {
            set { buttonRestartScheduler.Enabled = value; }
        }

        public bool ExpertMode
        {
            get { return checkBoxExpertMode.Checked; }
            set { checkBoxExpertMode.Checked = value; }
        }

        public string ErrorMessage
        {
            set { MessageBox.Show(this, value, Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        public string PromptUser
        {
            set { _promptResponse = MessageBox.Show(this, value, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes; }
        }

        public bool PromptResponse
        {
            get { return _promptResponse; }
        }

        public JaldetiaInstance NInstance { get; set; }

        public InstallOptions IOptions
        {
            get { return _installOptions; }
        }

        public void PromptUserToDownloadUpdate()
        {
            MessageBox.Show(this, "A newer version of the Jaldetia Configurator is available. Please download and install it.", Text,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void PromptUserJaldetiaRoot()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Select a Jaldetia root folder.";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxJaldetiaRoot.Text = dialog.SelectedPath;
                    FormLayout.Raise(this, NewRootSelected);
                }
                else
                {
                    FormLayout.Raise(this, CancelInstanceEdit);
                }
            }
        }

        /// <summary>
        /// The controller hands over NInstance on ManageDBConnections; the dialog then edits its
        /// connections.
        /// </summary>
        public void PromptUserConnString()
        {
            FormLayout.Raise(this, ManageDBConnections);
            using (ConnectionForm dialog = new ConnectionForm(NInstance, UseRegularConnectionAsSA))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    NInstance.Connection = dialog.Connection;
                    NInstance.SAConnection = dialog.SAConnection;
                    NInstance.UseRegularConnAsSA = dialog.UseRegularConnectionAsSA;
                    UseRegularConnectionAsSA = dialog.UseRegularConnectionAsSA;
                    FormLayout.Raise(this, DBConnectionChanged);
                }
                else
                {
                    FormLayout.Raise(this, CancelInstanceEdit);
                }
            }
        }

        /// <summary>
        /// Called on worker threads: marshalled to the UI thread, so the controller sees the state
        /// the worker left when DoneUpdateCheck runs.
        /// </summary>
        public void ShowProgress(object sender, StatusEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<object, StatusEventArgs>(ShowProgress), sender, e);
                return;
            }
            progressBar.Maximum = Math.Max(e.Max, 1);
            progressBar.Value = Math.Max(0, Math.Min(e.Current, progressBar.Maximum));
            if (!string.IsNullOrEmpty(e.Message))
            {
                labelMessage.Text = e.Message;
            }
            if (e.Complete || e.Error)
            {
                FormLayout.Raise(this, DoneUpdateCheck);
            }
            // The done handler sets "Ready"; a reported failure stays in the message line.
            if (e.Error)
            {
                labelMessage.Text = e.Message;
            }
        }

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

        #endregion
    }
}
