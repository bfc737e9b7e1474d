/*
 * Starts a TdsServer on a loopback port with its own temporary data folder, and gives tests
 * connection strings and new product databases on that server. The constructor picks the port by
 * binding a listener to port 0 and reading back the port it was given, then starts the server
 * there. CreateProductDatabase runs CREATE DATABASE through master and then runs the install
 * script inside the new database. CreateRoot builds on that to set an optional licence key and
 * create a product root. Dispose disposes the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Jaldetia.Configurator.DB;
using SqlServerStandIn;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// The SQL Server stand-in on a free port with a temporary data folder, and databases built
    /// from the product's install script (Data/install.sql).
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        public const string Login = "sa";
        public const string Password = "Jaldetia1";
        private readonly TdsServer _server;
        /// <summary>
        /// Counts the databases made so far, so each gets a distinct name (kb1, kb2, ...). xUnit
        /// shares one fixture instance across a test class, so the count runs across that class's
        /// tests.
        /// </summary>
        private int _databases;

        public SqlServerFixture()
        {
            DataFolder = TempFolder.Create();
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the OS choose a free port; the listener is stopped so the server can
            // bind that port next.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new TdsServer(port, DataFolder, Login, Password);
            _server.Start();
            // SQL Server address form: host, a comma, then the port.
            Server = "127.0.0.1," + port;
        }

        public string DataFolder { get; private set; }

        public string Server { get; private set; }

        public string ConnectionString(string database)
        {
            return string.Format("Data Source={0};Initial Catalog={1};user={2};password={3}", Server, database, Login, Password);
        }

        /// <summary>
        /// A new database holding the product's settings table.
        /// </summary>
        public string CreateProductDatabase()
        {
            // Pre-increment, so the first call yields "kb1".
            string name = "kb" + (++_databases);
            string message;
            DbUtils master = new DbUtils(new Connectron(ConnectionString("master")));
            Check(master.ExecuteSqlScript(out message, "CREATE DATABASE [" + name + "]", false), message);
            DbUtils db = new DbUtils(new Connectron(ConnectionString(name)));
            // Runs on a connection to the new database, so the install script's tables land there
            // rather than in master.
            Check(db.ExecuteSqlScript(out message, File.ReadAllText(DataFile("install.sql")), true), message);
            return name;
        }

        public const string Key = "6f9619ff-8b86-d011-b42d-00cf4fc964ff";

        /// <summary>
        /// A Jaldetia 4.3 root on a new product database, with the licence key when one is given.
        /// </summary>
        public string CreateRoot(string licenseKey)
        {
            string database = CreateProductDatabase();
            // With a null key, the setting stays as install.sql wrote it. When a key is given,
            // UpdateSetting's result is not checked.
            if (licenseKey != null)
            {
                string message;
                new DbUtils(new Connectron(ConnectionString(database))).UpdateSetting(out message, "LicenseKey", "STRI", licenseKey);
            }
            return ProductRoot.Create(ConnectionString(database));
        }

        /// <summary>
        /// The database a root's app\Web.config names.
        /// </summary>
        public static DbUtils Database(string root)
        {
            // The connection comes from the root's own app\Web.config, so it follows whatever
            // database that file names.
            return new DbUtils(new SettingsToDB(root).GetConnectionStringFromWebConfig(Path.Combine(root, @"app\Web.config")));
        }

        public static string Scalar(DbUtils db, string sql)
        {
            string value;
            // ExScalar's return code is dropped; callers get only the out value.
            db.ExScalar(out value, sql);
            return value;
        }

        public static string DataFile(string name)
        {
            // Resolves against the test assembly's base directory, so install.sql must sit in a
            // Data folder beside the test binaries.
            return Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"), name);
        }

        private static void Check(int result, string message)
        {
            // Any result other than RecordStatus.Success throws with the step's message, stopping
            // database setup at the first failed script.
            if (result != RecordStatus.Success)
            {
                throw new InvalidOperationException(message);
            }
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
