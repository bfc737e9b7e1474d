/*
 * Holds the choices gathered for an install as plain read-write properties. These cover where
 * application data and a release bundle live, whether code is fetched online with a license key
 * and service URL, the root folder, database connection details, and which database, tables, web
 * site or virtual directory to create. Each property only stores and returns its own field, with
 * no checks or links between them.
 */
namespace Jaldetia.Configurator.BO {
    /// <summary>
    /// InstallOptions
    /// </summary>
    public class InstallOptions {

        /// <summary>
        /// Every field starts at its type default, null for strings and false for flags, until a
        /// setter runs.
        /// </summary>
        private string appDataDir;

        private string releaseBundlePath;

        /// <summary>
        /// getCodeOnLine is independent of releaseBundlePath; setting one does not clear or change
        /// the other.
        /// </summary>
        private bool getCodeOnLine;

        private string licenseKey;

        private string serviceURL;

        private string jaldetiaRoot;

        private string dbServerName;

        private string databaseName;

        private string dbUserName;

        private string dbPassword;

        private bool createDB;

        private bool createTables;

        private bool createWebSite;

        /// <summary>
        /// Kept apart from webSiteName; no setter copies one into the other, so each must be set on
        /// its own.
        /// </summary>
        private string newWebSiteName;

        /// <summary>
        /// createVirtualDirectory, like the other create flags, reads false until a setter changes
        /// it.
        /// </summary>
        private bool createVirtualDirectory;

        private string webSiteName;

        private string virtualDirectoryName;

        public string AppDataDir {
            get { return appDataDir; }
            set { appDataDir = value; }
        }

        public string ReleaseBundlePath {
            get { return releaseBundlePath; }
            set { releaseBundlePath = value; }
        }

        public bool GetCodeOnLine {
            get { return getCodeOnLine; }
            set { getCodeOnLine = value; }
        }

        public string LicenseKey {
            get { return licenseKey; }
            set { licenseKey = value; }
        }

        public string ServiceURL {
            get { return serviceURL; }
            set { serviceURL = value; }
        }

        public string JaldetiaRoot {
            get { return jaldetiaRoot; }
            set { jaldetiaRoot = value; }
        }

        public string DbServerName {
            get { return dbServerName; }
            set { dbServerName = value; }
        }

        public string DatabaseName {
            get { return databaseName; }
            set { databaseName = value; }
        }

        public string DbUserName {
            get { return dbUserName; }
            set { dbUserName = value; }
        }

        public string DbPassword {
            get { return dbPassword; }
            set { dbPassword = value; }
        }

        public bool CreateDB {
            get { return createDB; }
            set { createDB = value; }
        }

        public bool CreateTables {
            get { return createTables; }
            set { createTables = value; }
        }

        public bool CreateWebSite {
            get { return createWebSite; }
            set { createWebSite = value; }
        }

        public string NewWebSiteName {
            get { return newWebSiteName; }
            set { newWebSiteName = value; }
        }

        public bool CreateVirtualDirectory {
            get { return createVirtualDirectory; }
            set { createVirtualDirectory = value; }
        }

        public string WebSiteName {
            get { return webSiteName; }
            set { webSiteName = value; }
        }

        public string VirtualDirectoryName {
            get { return virtualDirectoryName; }
            set { virtualDirectoryName = value; }
        }
    }
}
