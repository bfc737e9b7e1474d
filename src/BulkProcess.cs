/*
 * Runs an unattended install in a fixed order: input checks, syncing the connection string with
 * the site's Web.config, custom theme install, saving the license key and checking it against a
 * version service, root settings, and finally rebuilding the common include file from the
 * database. Each step returns a RecordStatus code and a message. The first step that fails ends
 * the run, and its code and message go back to the caller. ValidateInput fills the instance fields
 * that the later steps read, so it has to run first.
 */
using System;
using System.Data.Common;
using System.IO;
using Jaldetia.Configurator.Utils;
using Jaldetia.Configurator.DB;
using Jaldetia.Configurator.SystemSetting;

namespace Jaldetia.Configurator
{
	/// <summary>
    /// Completes an installation without user interaction.
	/// </summary>
	public class BulkProcess
	{
        /// <summary>
        /// The service the license key is checked against when App.config's
        /// JaldetiaVersionServiceURL names none.
        /// </summary>
        private const string _serviceURL = "http://support.vendor.example/support/WS/JaldetiaVersionService.asmx";
        string _jaldetiaRoot;
        string _licenseKey;
        string _webRoot;
        Connectron _connectionInfo;
        string _provider = "System.Data.SqlClient";
        string _dbTypeCode = "MSSQ";
        string _downloadDirectory = string.Empty;
        Guid _instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="BulkProcess"/> class.
        /// </summary>
		public BulkProcess()
		{
			// ValidateInput replaces this with the license key parsed as a Guid.
			_instance = Guid.Empty;
            // The working directory at construction time becomes the download directory passed to
            // license validation.
            _downloadDirectory = Environment.CurrentDirectory;
		}

        /// <summary>
        /// Completes the install.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="jaldetiaRoot">The jaldetia root.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="webRoot">The web root.</param>
        /// <returns></returns>
        public int CompleInstall(out string message, string jaldetiaRoot, string connectionString, string licenseKey, string webRoot)
        {
            message = string.Empty;
            int result = RecordStatus.Error;
            result = this.ValidateInput(out message, jaldetiaRoot, connectionString, licenseKey, webRoot);
            if (result != RecordStatus.Success)
            {
                return result;
            }
            // _jaldetiaRoot was set by ValidateInput above, so this has to come after validation.
            SettingsToDB _settings = new SettingsToDB(_jaldetiaRoot);
            string webConfigPath = Path.Combine(jaldetiaRoot, @"app\Web.config");
            
            this._connectionInfo = _settings.GetConnectionStringFromWebConfig(webConfigPath);
            string dot = this._connectionInfo.DotNetConnString;
            // If Web.config holds no connection string or a different one, the supplied string is
            // written into the site and used from here on. Otherwise the Web.config value is kept.
            // The comparison is exact and case-sensitive.
            if (string.IsNullOrEmpty(dot) || !dot.Equals(connectionString))
            {
                Connectron testConnection = new Connectron(connectionString);
                testConnection.GetConnectionString(Connectron.Platform.ASP);
                result = _settings.UpdateConnectionString(out message, testConnection, jaldetiaRoot);
                if (result != RecordStatus.Success)
                {
                    return result;
                }
                _connectionInfo = testConnection;
            }

            result = _settings.InstallCustomTheme(out message, _jaldetiaRoot, false);
            if (result != RecordStatus.Success)
            {
                return result;
            }

            result = _settings.SaveLicenseKey(out message, _connectionInfo, _licenseKey);
            if (result != RecordStatus.Success)
            {
                return result;
            }

            string serviceURL = System.Configuration.ConfigurationManager.AppSettings["JaldetiaVersionServiceURL"] ?? _serviceURL;
            result = _settings.ValidateLicenseKey(out message, _licenseKey, _connectionInfo, _downloadDirectory, serviceURL, string.Empty);
            if (result != RecordStatus.Success)
            {
                return result;
            }

            // Uses the web root as trimmed by ValidateInput, for example "/site".
            result = _settings.SetRootSettings(out message, this._connectionInfo, this._jaldetiaRoot, this._webRoot);
            if (result != RecordStatus.Success)
            {
                return result;
            }
            result = _settings.WriteCommonIncFromDB(out message, _jaldetiaRoot);
            if (result != RecordStatus.Success)
            {
                return result;
            }
            return RecordStatus.Success;

        }

        /// <summary>
        /// Validates the input.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="jaldetiaRoot">The jaldetia root.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="webRoot">The web root.</param>
        /// <returns></returns>
        private int  ValidateInput(out string message, string jaldetiaRoot, string connectionString, string licenseKey, string webRoot)
        {
            // Checks run in order and stop at the first failure. Fields set by earlier checks keep
            // their new values even when a later check fails.
            message = string.Empty;
            bool goodPath = JaldetiaPathValidator.IsValid43JaldetiaRoot(jaldetiaRoot);
            if(!goodPath)
            {
                message = "Invalid Jaldetia Root";
                return RecordStatus.Error;
            }
            this._jaldetiaRoot = jaldetiaRoot;
            // The web root must start with a slash. One trailing slash is dropped, so "/site/"
            // becomes "/site" and "/" becomes an empty string.
            if (string.IsNullOrEmpty(webRoot) || !webRoot.StartsWith("/"))
            {
                message = "Invalid Web Root";
                return RecordStatus.Error;
            }
            if (webRoot.EndsWith("/"))
            {
                webRoot = webRoot.Substring(0, webRoot.Length - 1);
            }
            this._webRoot = webRoot;
            // Overwrites any connection read earlier. CompleInstall later replaces it with the
            // Web.config connection or the supplied one.
            this._connectionInfo = new Connectron(connectionString);
            if (!_connectionInfo.IsValid)
            {
                message = string.Format("I don't understand that connection string: {0}", connectionString);
                return RecordStatus.Error;
            }
            DbUtils _dUtil = new DbUtils(this._connectionInfo);
            // Connects for real using the .NET form of the connection string. The failure text
            // from CanTouchDB is wrapped into the returned message.
            if (!_dUtil.CanTouchDB(out message, _connectionInfo.GetConnectionString(Connectron.Platform.DotNet), _connectionInfo.Provider))
            {
                message = string.Format("Your ConnectionString failed to take me there: {0}.", message);
                return RecordStatus.Error;
            }

            // The license key must be in Guid format. A null or malformed key throws, and the
            // exception text becomes the message.
            try
            {
                this._instance = new Guid(licenseKey);
                this._licenseKey = licenseKey;
            }
            catch (Exception e)
            {
                message = string.Format("Error parsing license Key: {0}", e.Message);
                return RecordStatus.Error;
            }
            
            return RecordStatus.Success;
        }
	}
}
