namespace Jaldetia.Configurator.Forms
{
    using System.Data;
    using System.Windows.Forms;
    using Jaldetia.Configurator.BO;

    /// <summary>
    /// Fills the InstallOptions of a new product install; the web site to hold a virtual directory
    /// may be picked from the web server's sites.
    /// </summary>
    public class InstallForm : FieldDialog
    {
        private readonly TextBox textBoxJaldetiaRoot = new TextBox();
        private readonly CheckBox checkBoxGetCodeOnLine = new CheckBox();
        private readonly TextBox textBoxReleaseBundlePath = new TextBox();
        private readonly TextBox textBoxLicenseKey = new TextBox();
        private readonly TextBox textBoxDbServerName = new TextBox();
        private readonly TextBox textBoxDatabaseName = new TextBox();
        private readonly TextBox textBoxDbUserName = new TextBox();
        private readonly TextBox textBoxDbPassword = new TextBox();
        private readonly CheckBox checkBoxCreateDB = new CheckBox();
        private readonly CheckBox checkBoxCreateTables = new CheckBox();
        private readonly CheckBox checkBoxCreateWebSite = new CheckBox();
        private readonly TextBox textBoxNewWebSiteName = new TextBox();
        private readonly CheckBox checkBoxCreateVirtualDirectory = new CheckBox();
        private readonly ComboBox comboBoxWebSiteName = new ComboBox();
        private readonly TextBox textBoxVirtualDirectoryName = new TextBox();
        private readonly InstallOptions _options;

        public InstallForm(InstallOptions options) : base("Install product")
        {
            _options = options;
            AddField(textBoxJaldetiaRoot, "textBoxJaldetiaRoot", "Jaldetia root:").Text = options.JaldetiaRoot;
            AddField(checkBoxGetCodeOnLine, "checkBoxGetCodeOnLine", "Get the release online").Checked = options.GetCodeOnLine;
            AddField(textBoxReleaseBundlePath, "textBoxReleaseBundlePath", "Release bundle file:").Text = options.ReleaseBundlePath;
            AddField(textBoxLicenseKey, "textBoxLicenseKey", "Licence key:").Text = options.LicenseKey;
            AddField(textBoxDbServerName, "textBoxDbServerName", "Database server:").Text = options.DbServerName;
            AddField(textBoxDatabaseName, "textBoxDatabaseName", "Database name:").Text = options.DatabaseName;
            AddField(textBoxDbUserName, "textBoxDbUserName", "Database user:").Text = options.DbUserName;
            AddField(textBoxDbPassword, "textBoxDbPassword", "Database password:").UseSystemPasswordChar = true;
            AddField(checkBoxCreateDB, "checkBoxCreateDB", "Create the database").Checked = true;
            AddField(checkBoxCreateTables, "checkBoxCreateTables", "Create the tables").Checked = true;
            AddField(checkBoxCreateWebSite, "checkBoxCreateWebSite", "Create a web site").Checked = options.CreateWebSite;
            AddField(textBoxNewWebSiteName, "textBoxNewWebSiteName", "New web site:").Text = options.NewWebSiteName;
            AddField(checkBoxCreateVirtualDirectory, "checkBoxCreateVirtualDirectory", "Create a virtual directory").Checked = options.CreateVirtualDirectory;
            AddField(comboBoxWebSiteName, "comboBoxWebSiteName", "In web site:").Text = options.WebSiteName;
            AddField(textBoxVirtualDirectoryName, "textBoxVirtualDirectoryName", "Virtual directory:").Text = options.VirtualDirectoryName;
            FinishLayout();

            Load += delegate { ListWebSites(); };
            buttonOK.Click += delegate { Fill(); };
        }

        private void ListWebSites()
        {
            try
            {
                string message;
                DataView sites = new WebServer().GetWebSiteList(out message);
                foreach (DataRowView site in sites)
                {
                    comboBoxWebSiteName.Items.Add(site["Name"]);
                }
            }
            catch (System.Exception)
            {
                // No web server to list: the site name is typed instead.
            }
        }

        private void Fill()
        {
            _options.JaldetiaRoot = textBoxJaldetiaRoot.Text.Trim();
            _options.GetCodeOnLine = checkBoxGetCodeOnLine.Checked;
            _options.ReleaseBundlePath = textBoxReleaseBundlePath.Text.Trim();
            _options.LicenseKey = textBoxLicenseKey.Text.Trim();
            _options.DbServerName = textBoxDbServerName.Text.Trim();
            _options.DatabaseName = textBoxDatabaseName.Text.Trim();
            _options.DbUserName = textBoxDbUserName.Text.Trim();
            _options.DbPassword = textBoxDbPassword.Text;
            _options.CreateDB = checkBoxCreateDB.Checked;
            _options.CreateTables = checkBoxCreateTables.Checked;
            _options.CreateWebSite = checkBoxCreateWebSite.Checked;
            _options.NewWebSiteName = textBoxNewWebSiteName.Text.Trim();
            _options.CreateVirtualDirectory = checkBoxCreateVirtualDirectory.Checked;
            _options.WebSiteName = comboBoxWebSiteName.Text.Trim();
            _options.VirtualDirectoryName = textBoxVirtualDirectoryName.Text.Trim();
        }
    }
}
