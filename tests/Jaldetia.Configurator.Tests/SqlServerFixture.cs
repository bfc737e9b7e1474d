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
        private int _databases;

        public SqlServerFixture()
        {
            DataFolder = TempFolder.Create();
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new TdsServer(port, DataFolder, Login, Password);
            _server.Start();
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
            string name = "kb" + (++_databases);
            string message;
            DbUtils master = new DbUtils(new Connectron(ConnectionString("master")));
            Check(master.ExecuteSqlScript(out message, "CREATE DATABASE [" + name + "]", false), message);
            DbUtils db = new DbUtils(new Connectron(ConnectionString(name)));
            Check(db.ExecuteSqlScript(out message, File.ReadAllText(DataFile("install.sql")), true), message);
            return name;
        }

        public static string DataFile(string name)
        {
            return Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"), name);
        }

        private static void Check(int result, string message)
        {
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
