namespace Jaldetia.Configurator.Forms
{
    using System.Windows.Forms;
    using Jaldetia.Configurator.BO;
    using Jaldetia.Configurator.DB;

    /// <summary>
    /// Edits an instance's regular and SA database connections.
    /// </summary>
    public class ConnectionForm : FieldDialog
    {
        private readonly ComboBox comboBoxProvider = new ComboBox();
        private readonly TextBox textBoxServer = new TextBox();
        private readonly TextBox textBoxDatabase = new TextBox();
        private readonly TextBox textBoxUserName = new TextBox();
        private readonly TextBox textBoxPassword = new TextBox();
        private readonly CheckBox checkBoxUseRegularConnectionAsSA = new CheckBox();
        private readonly TextBox textBoxSAServer = new TextBox();
        private readonly TextBox textBoxSADatabase = new TextBox();
        private readonly TextBox textBoxSAUserName = new TextBox();
        private readonly TextBox textBoxSAPassword = new TextBox();

        public ConnectionForm(JaldetiaInstance instance, bool useRegularConnectionAsSA) : base("Database connections")
        {
            comboBoxProvider.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxProvider.Items.AddRange(new object[] { Connectron.DOTNETSQLDriver, Connectron.DOTNETOracleDriver, Connectron.DOTNETOdbcDriver });
            AddField(comboBoxProvider, "comboBoxProvider", "Provider:");
            AddField(textBoxServer, "textBoxServer", "Server:");
            AddField(textBoxDatabase, "textBoxDatabase", "Database:");
            AddField(textBoxUserName, "textBoxUserName", "User:");
            AddField(textBoxPassword, "textBoxPassword", "Password:").UseSystemPasswordChar = true;
            AddField(checkBoxUseRegularConnectionAsSA, "checkBoxUseRegularConnectionAsSA", "Use the regular connection as SA");
            AddField(textBoxSAServer, "textBoxSAServer", "SA server:");
            AddField(textBoxSADatabase, "textBoxSADatabase", "SA database:");
            AddField(textBoxSAUserName, "textBoxSAUserName", "SA user:");
            AddField(textBoxSAPassword, "textBoxSAPassword", "SA password:").UseSystemPasswordChar = true;
            FinishLayout();

            Connectron regular = instance == null ? null : instance.Connection;
            Connectron sa = instance == null ? null : instance.SAConnection;
            comboBoxProvider.SelectedItem = regular == null ? Connectron.DOTNETSQLDriver : regular.Provider;
            if (regular != null)
            {
                textBoxServer.Text = regular.Server;
                textBoxDatabase.Text = regular.DatabaseName;
                textBoxUserName.Text = regular.UserName;
                textBoxPassword.Text = regular.Password;
            }
            if (sa != null)
            {
                textBoxSAServer.Text = sa.Server;
                textBoxSADatabase.Text = sa.DatabaseName;
                textBoxSAUserName.Text = sa.UserName;
                textBoxSAPassword.Text = sa.Password;
            }
            checkBoxUseRegularConnectionAsSA.Checked = useRegularConnectionAsSA;
        }

        public Connectron Connection
        {
            get { return Build(textBoxServer, textBoxDatabase, textBoxUserName, textBoxPassword); }
        }

        /// <summary>
        /// The regular connection again when it is to serve as SA.
        /// </summary>
        public Connectron SAConnection
        {
            get
            {
                if (UseRegularConnectionAsSA)
                {
                    return Connection;
                }
                return Build(textBoxSAServer, textBoxSADatabase, textBoxSAUserName, textBoxSAPassword);
            }
        }

        public bool UseRegularConnectionAsSA
        {
            get { return checkBoxUseRegularConnectionAsSA.Checked; }
        }

        private Connectron Build(TextBox server, TextBox database, TextBox user, TextBox password)
        {
            Connectron connection = new Connectron();
            connection.Provider = (string)comboBoxProvider.SelectedItem;
            if (Connectron.DOTNETOracleDriver.Equals(connection.Provider))
            {
                connection.DatabaseType = Connectron.DBType.Oracle;
            }
            connection.Server = server.Text.Trim();
            connection.DatabaseName = database.Text.Trim();
            connection.UserName = user.Text.Trim();
            connection.Password = password.Text;
            return connection;
        }
    }
}
