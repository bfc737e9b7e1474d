/*
 * Moves Jaldetia configuration between files, the database and the Jaldetia support service. It
 * saves edited setting rows, renders common_inc.asp from database settings through an XSL
 * template, and seeds the Custom theme folders from the Default ones. It also validates a license
 * key online, stores the returned license, and writes connection strings to Web.config, the
 * scheduler config and the settings table. Most methods build a DbUtils from the given Connectron
 * and return 1 on success, otherwise a failure code with a message. WriteCommonIncFromDB instead
 * reads its connection from the Web.config under PathToJaldetiaRoot, so that root decides which
 * database it reads.
 */
namespace Jaldetia.Configurator
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Xml.XPath;
	using System.Xml.Xsl;
	using System.Data;
	using System.Text;
	using System.Collections;
	using System.Collections.Generic;

	using Jaldetia.Configurator.SystemSetting;
	using Jaldetia.Configurator.Utils;
	using Jaldetia.Configurator.FileParsing;
	using Jaldetia.Configurator.DB;

	/// <summary>
	/// Updates settings in DB from files.
	/// </summary>
	public class SettingsToDB
	{
		#region ** constants & fields
		/// <summary>
		/// Setting codes that UpdateConnectionString writes into the settings table.
		/// </summary>
		private const string SETTINGCODE_DBTYPE = "ASPDatabaseType";
		private const string SETTINGCODE_ASPCONNSTRING = "ASPConnectionString";
		private string _pathToJaldetiaRoot = string.Empty;
		#endregion

		#region Constructors
		public SettingsToDB(string pathToJaldetiaRoot)
		{
			_pathToJaldetiaRoot = pathToJaldetiaRoot;
		}
		#endregion

		#region Properties
		public string PathToJaldetiaRoot
		{
			get { return _pathToJaldetiaRoot; }
			set	{_pathToJaldetiaRoot = value; }
		}
		#endregion

		#region ** SaveDBChanges
		/// <summary>
		/// Each modified row is written on its own. The first failed update stops with -1 and its
		/// message, and the rows stay modified.
		/// </summary>
		public int SaveSettingChanges(out string message, TdsSetting tds, Connectron co)
		{
			message = string.Empty;
			int result = 1;

			DbUtils dbUtils = new DbUtils(co);
			// Rows are walked in table order. Only Modified rows are written, so Added and Deleted
			// rows are never sent by this method.
			foreach(TdsSetting.SettingRow newRow in tds.Setting.Rows)
			{
				if (newRow.RowState == DataRowState.Modified)
				{
					// The type code is compared case-insensitively, so "bool" and "Bool" also get
					// their text turned into "0" or "1" before the update.
					if (newRow.SettingDataTypeCode.ToUpperInvariant().Equals("BOOL"))
					{
						result = dbUtils.UpdateSetting(out message, newRow.SettingCode, newRow.SettingDataTypeCode, GetBoolValueFromText(newRow.SettingValue));
					}
					else
					{
						result = dbUtils.UpdateSetting(out message, newRow.SettingCode, newRow.SettingDataTypeCode, newRow.SettingValue);
					}
					if (result < 1)
					{
						return -1;
					}
				}
			}
			
			// This runs only after every modified row succeeded. It resets all row states to
			// Unchanged, so saving again writes nothing until rows are edited.
			tds.AcceptChanges();

			return 1;
		}

		/// <summary>
		/// Any text starting with T in any case counts as true: "true", "T" and "tRuE" give "1",
		/// while "false", "yes" and "" give "0".
		/// </summary>
		private string GetBoolValueFromText(string textBool)
		{
			string booll = textBool.ToUpperInvariant();
			if (! booll.StartsWith("T"))
				return "0";
			
			return "1";
		}

		#region ** write out common_inc
		/// <summary>
		/// The connection always comes from Web.config under PathToJaldetiaRoot, but the template
		/// and the output file are resolved from the jaldetiaRoot argument. The two can point at
		/// different installs.
		/// </summary>
		public int WriteCommonIncFromDB(out string message, string jaldetiaRoot)
		{
			message = string.Empty;
			// With jaldetiaRoot C:\J the output is C:\J\app\inc\common_inc.asp and the template is
			// C:\J\code_templates\common_inc_template.xsl.
			string incDirectory = Path.Combine(jaldetiaRoot, @"app\inc");
			string commonIncLocation = Path.Combine(incDirectory, @"common_inc.asp");
			string templateLocation = Path.Combine(jaldetiaRoot, @"code_templates\common_inc_template.xsl");

			string webConfig = Path.Combine(this._pathToJaldetiaRoot,@"app\Web.config");
			if (! File.Exists(webConfig))
			{
				message = "Could not find web.config...are you sure this is a valid jaldetia path? (version 4.3 or greater)";
				return -1;
			}

			Connectron co = GetConnectionStringFromWebConfig(webConfig);
			string cs = co.DotNetConnString;
			if (String.IsNullOrEmpty(cs))
			{
				message = "Could not find JaldetiaConnectionString in Web.config file.";
				return -1;
			}

			DbUtils du = new DbUtils(co);
			// On failure GetSettingsXMLFromDB's own message is kept and wrapped below.
			string xml = du.GetSettingsXMLFromDB(out message);
			if (String.IsNullOrEmpty(xml))
			{
				message = String.Format("Could not create xml doc from db: {0}", message);
				return -1;
			}

			// The parser's constructor reads settings only when given an existing file named
			// CoreFileName. FileInfo on a directory reports it as not existing, so here nothing is
			// parsed and the object only runs the transform.
			AspIncludeFileParser parser = new AspIncludeFileParser(jaldetiaRoot);
			int pr = parser.CreateAspFileFromDb(out message, templateLocation, commonIncLocation, xml);
			if (pr < 1)
			{
				message = String.Format("Error creating template{0}", message);
				return -1;
			}

			return 1;
		}
		#endregion

		#region ** install initial custom themes
		/// <summary>
		/// Installs the initial custom themes. Copies and/or renames files and directories.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="jaldetiaRoot"></param>
		/// <returns></returns>
		public int InstallCustomTheme(out string message, string jaldetiaRoot, bool overwrite)
		{
			message = string.Empty;
			Log.Info("Installing initial custom theme.");

			// check for needed subdirectories
			string tempDir = Path.Combine(jaldetiaRoot, @"app\admin\virtual\content_templates");
			// All five folders must already exist, including both Custom targets. If any is
			// missing, nothing is queued or copied.
			string cssDefaultDir = Path.Combine(jaldetiaRoot, @"app\admin\virtual\css\Default");
			string cssCustomDir = Path.Combine(jaldetiaRoot, @"app\admin\virtual\css\Custom");
			string webThemesDefaultDir = Path.Combine(jaldetiaRoot, @"app\App_Themes\Default");
			string webThemesCustomDir = Path.Combine(jaldetiaRoot, @"app\App_Themes\Custom");
			
            //path, name
            IDictionary<string, string> pathsToCopy = new Dictionary<string, string>();;
            // Both maps go from source full path to target path. Sources come from different
            // folders, so Add never meets a duplicate key.
            IDictionary<string, string> dirsToCopy = new Dictionary<string, string>();;
			DirectoryInfo di = null;
            if (!Directory.Exists(tempDir) || !Directory.Exists(cssDefaultDir) ||
                !Directory.Exists(webThemesDefaultDir) || !Directory.Exists(cssCustomDir) || !Directory.Exists(webThemesCustomDir))
            {
                Log.Error("One or more theme or template directories is missing from this installation.");
                message = "One or more theme or template directories is missing from this installation.";
                return -1;
            }

            string toPath = string.Empty;
            // content_templates******************
			di = new DirectoryInfo(tempDir);
            foreach (FileInfo f in di.GetFiles("*.orig"))
            {
                // Cutting five characters strips ".orig" and leaves the copy beside its source:
                // "home.htm.orig" becomes "home.htm".
                toPath = f.FullName.Substring(0, f.FullName.Length - 5);
                //if overwrite or if file is not there.
                if (!File.Exists(toPath) || overwrite)
                {
                    pathsToCopy.Add(f.FullName, toPath);
                    Log.InfoFormat("Queuing file for copy: {0}, {1}", f.FullName, toPath);
                }
            }

            // css******************
			di = new DirectoryInfo(cssDefaultDir);
            // Only top-level files are taken from css\Default. Its subfolders are not copied.
            foreach (FileInfo f in di.GetFiles())
            {
                toPath = Path.Combine(cssCustomDir, f.Name);
                //if overwrite or if file is not there.
                if (! File.Exists(toPath) || overwrite)
                {
                    pathsToCopy.Add(f.FullName, toPath);
                    Log.InfoFormat("Queuing file for copy: {0}, {1}", f.FullName, toPath);
                }
            }

			// App_Themes********************
			di = new DirectoryInfo(webThemesDefaultDir);
            foreach (FileInfo f in di.GetFiles())
            {
                toPath = Path.Combine(webThemesCustomDir, f.Name);
                if (!File.Exists(toPath) || overwrite)
                {
                    pathsToCopy.Add(f.FullName, toPath);
                    Log.InfoFormat("Queuing file for copy: {0}, {1}", f.FullName, toPath);
                }
            }
            
            // App_Theme subdirectories
			foreach (DirectoryInfo subDi in di.GetDirectories())
			{
				// Whole App_Themes\Default subfolders are queued for CopyDirs. An existing Custom
				// subfolder is skipped unless overwrite is set.
				string toDir = Path.Combine(webThemesCustomDir, subDi.Name);
                if (!Directory.Exists(toDir) || overwrite)
                {
                    dirsToCopy.Add(subDi.FullName, toDir);
                }
			}

            // Files are copied first. Any result other than 1 returns before folders are copied,
            // and the folder copy's result becomes the method's result.
            int fc = 0;
            FileUtils fu = new FileUtils();
            fc = fu.CopyFiles(out message, pathsToCopy, overwrite);
            if (fc != 1)
            {
                return fc;
            }

            fc = fu.CopyDirs(out message, dirsToCopy, overwrite);
			return fc;
		}
		#endregion

		#region ** validate license key
		public int ValidateLicenseKey(out string message, string licenseKey, Connectron co, string appDataDir, string serviceURL, string codeVersion)
		{
			message = string.Empty;
			string validatedLicense = string.Empty;

			// Collects machine details sent with the key. The empty catch means that whatever was
			// appended before a failure is still sent.
			StringBuilder sb = new StringBuilder();
			try
			{
				sb.AppendFormat("Code Version: {0}, ", codeVersion);
				sb.AppendFormat("MachineName: {0}, ", Environment.MachineName);
				sb.AppendFormat("OS: {0}, ", Environment.OSVersion.VersionString);
				sb.AppendFormat("User: {0}, ", Environment.UserName);
				sb.AppendFormat("Domain Name: {0}, ", Environment.UserDomainName);
			}
			catch {}

			// The ping is tried directly first. If that fails, it is retried once through the
			// proxy with default credentials, and a successful retry makes the validation call use
			// the proxy too.
			bool useProxy = false;
			bool madeWebCallUsingProxy = false;
			bool canHit = CanHitJaldetia(out message, serviceURL, useProxy);
			if (! canHit && !madeWebCallUsingProxy) 
			{
				canHit = CanHitJaldetia(out message, serviceURL, true);
				madeWebCallUsingProxy = true;
				if (canHit) useProxy = true;
			}
			if (! canHit)
			{
				message = string.Format("Could not reach jaldetia: {0}", message);
				return -1;
			}
			
            ReturnObject result = null;
            try
			{
				JaldetiaVersionService service = new JaldetiaVersionService();
                service.Url = serviceURL;
				// Timeout is in milliseconds, so the call gets 15 seconds, less than the 20
				// seconds the ping allows.
				service.Timeout = 15000;
				if (useProxy) service.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                result = service.SmartLicenseValidate(licenseKey, sb.ToString());
            }
            catch (Exception ex)
            {
                message = String.Format("Exception validating via Jaldetia Support Service: {0}", ex.Message);
				Log.Error(message);
                return -1;
            }

            if (result == null)
            {
				message = "Validation return object is null.";
                Log.Error(message);
                return -1;
            }

            if (!result.success)
            {
                message = result.message;
                return -1;
            }

            validatedLicense = (string)result.data;

            // A successful response whose data is null, empty or under 30 characters is still
            // rejected.
            if (string.IsNullOrEmpty(validatedLicense) || validatedLicense.Length < 30)
            {
                message = "We did not receive a valid license from Jaldetia Support Service.";
                return -1;
            }

            if (!Directory.Exists(appDataDir))
            {
                Directory.CreateDirectory(appDataDir);
            }

            // Checked again after creation so a directory that could not be made stops here with a
            // message.
            if (!Directory.Exists(appDataDir))
            {
                message = String.Format("Error saving license file. Location does not exist: {0}", appDataDir);
                Log.Error(message);
                return -1;
            }

            // GetTempFileName creates an empty file, so opening in Append mode still puts the
            // license text at its start.
            string tFile = System.IO.Path.GetTempFileName();
            System.IO.FileStream licFileStream = new FileStream(tFile, System.IO.FileMode.Append);

            System.IO.StreamWriter sw = new StreamWriter(licFileStream);
            try
            {
                sw.Write(validatedLicense);
                sw.Close();
            }
            catch (System.Exception ex)
            {
                message = String.Format("Error writing license data: {0}", ex.Message);
                Log.Error(message);
                return -1;
            }
			
			// The license text in the temp file is read as XML and applied as License nodes
			// through the same path as other settings files.
			int pret = PersistSettings(out message, tFile, co, DbUtils.NodeTypeToProcess.License);
			if (pret != 1)
			{
				message = String.Format("Error procesing license data: {0}", message);
				Log.Error(message);
				return -1;
			}
			
			return 1;
		}

		public int PersistSettings(out string message, string xmlFileLocation, Connectron co, DbUtils.NodeTypeToProcess  type)
		{
			message = string.Empty;
            
			if (String.IsNullOrEmpty(xmlFileLocation) || !File.Exists(xmlFileLocation) )
			{
				message = String.Format("Could not open xml at location: {0}", xmlFileLocation);
				Log.Error(message);
				return -1;
			}

            System.IO.StreamReader stream = new System.IO.StreamReader(xmlFileLocation);
            System.Xml.XmlTextReader xmlreader = new System.Xml.XmlTextReader(stream);

			if (xmlreader == null)
			{
				message = "Could not load XML document.";
				Log.Error(message);
				return -1;
			}
			// With no resolver, external DTDs and entities referenced by the file are not fetched.
			xmlreader.XmlResolver = null;

			DbUtils dbu = new DbUtils(co);
			// A negative version means the version query failed, and its message is returned as
			// is.
			decimal dbVersion = dbu.GetDBVersion(out message);
			if (dbVersion < 0)
			{
				xmlreader.Close();
				return -1;
			}

			// The version is compared as a decimal, so 4.2 is rejected while 4.3 and 5.0 pass.
			if (dbVersion < (decimal) 4.3)
			{
				message = String.Format("This operation can only be performed on jaldetia versions 4.3 or greater.  This db is version: {0}", dbVersion);
				Log.Error(message);
				xmlreader.Close();
				return -1;
			}	

			int lret = dbu.UpdateSettingsFromXML(out message, xmlreader, type);
			xmlreader.Close();
			if (lret < 0)
			{
				message = String.Format("Error updating settings: {0}", message);
				Log.Error(message);
				return -1;
			}
			
            return 1;
		}

		public int SaveLicenseKey(out string message, Connectron co, string sGuid)
		{
			message = string.Empty;
			Guid lData = Guid.Empty;
			int ret = -1;

			Log.Info("Saving LicenseKey.");
            DbUtils dbu = new DbUtils(co);
			if (dbu == null)
			{
				message = "Could not create dbu object.";
				Log.Error(message);
				return -1;
			}

			string query = string.Empty;
			try
			{
				// Parsing validates the key. The value written below is the Guid's canonical
				// 36-character lowercase hyphenated text, whatever braces or case the input used.
				lData = new Guid(sGuid);
			}
			catch (Exception ex)
			{
				message = String.Format("Could not format licenseKey. {0}", ex.Message);
				Log.Error(message);
				return -1;
			}

			query = String.Format("UPDATE Jaldetia_Core_Setting SET VarcharSetting = '{0}' WHERE SettingCode = 'LicenseKey'", lData.ToString());

			try 
			{
				ret = dbu.ExNonQuery(out message, query);
			}
			catch (Exception ex)
			{
				message = String.Format("Could not format Run update query. {0}", ex.Message);
				Log.Error(message);
				return -1;
			}

			// Any result below 1 from the update counts as failure and is prefixed with its
			// message.
			if (ret < 1)
			{
				message = "Error saving License Key: " + message;
				Log.Error(message);
				return -1;
			}
			return 1;
		}

		#endregion

		#region ** Save Root Settings
		public int SetRootSettings(out string message, Connectron co, string jaldetiaRoot, string webRoot)
		{
			message = string.Empty;
			int ret = -1;

			DbUtils dbu = new DbUtils(co);

			// WebRoot is stored exactly as given. Only JaldetiaRootDirectory has its trailing
			// backslash removed.
			ret = dbu.UpdateSetting(out message, "WebRoot", "STRI", webRoot);
			// A failed write returns UpdateSetting's code unchanged, and the root directory
			// setting is then not written.
			if (ret != 1) return ret;

            // ** when paths are getting manipulated by code (like we do
            // ** when we need the root), we want to remove ending slashes
            // ** so that we don't end up with double back slashes (\\).
            // ** this is defensive programming
            if (jaldetiaRoot.EndsWith(@"\")) { jaldetiaRoot = jaldetiaRoot.Substring(0, jaldetiaRoot.Length - 1); }

            // Only one trailing backslash is removed: "C:\J\" is stored as "C:\J", while a path
            // ending in two backslashes keeps one.
            ret = dbu.UpdateSetting(out message, "JaldetiaRootDirectory", "STRI", jaldetiaRoot);
			if (ret != 1) return ret;

			return 1;
		}
		#endregion

		#region ** get connection string from config file
		public Connectron GetConnectionStringFromWebConfig(string webConfig)
		{
			Connectron conn = new Connectron();
			string databaseTypeCode = string.Empty;

			// Reads every element in the file, so any "add" element matches, whether under
			// connectionStrings by name or under appSettings by key. If several match, the last
			// one wins.
			XmlTextReader reader = new XmlTextReader(webConfig);
			try
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "add")
						{
							if (reader.GetAttribute("name") != null &&
								((String)reader.GetAttribute("name")).Equals("JaldetiaConnectionString"))
							{
                                conn.DotNetConnString = (String)reader.GetAttribute("connectionString");
                                conn.Provider = (String)reader.GetAttribute("providerName");
							}
							else if (reader.GetAttribute("key") != null &&
								((String)reader.GetAttribute("key")).Equals("DatabaseTypeCode"))
							{
								databaseTypeCode = (String)reader.GetAttribute("value");
								if (!String.IsNullOrEmpty(databaseTypeCode))
								{
									// Only the exact code "ORAC" selects Oracle, and any other
									// non-empty value selects SqlServer. A missing or empty value
									// leaves the Connectron's default type.
									if (databaseTypeCode.Equals("ORAC"))
                                        conn.DatabaseType = Connectron.DBType.Oracle;
									else
                                        conn.DatabaseType = Connectron.DBType.SqlServer;
								}
							}
						}
					}
				}
				reader.Close();
			}
			catch (Exception ex)
			{
                // On a read error the partly filled Connectron is returned without
                // LoadPropsFromConnectionString being called.
                Log.ErrorFormat("Could not read config file: {0}", ex.Message);
				reader.Close();
				return conn;
			}

            // Derives further properties from the connection string once the whole file has been
            // read.
            if (conn != null) conn.LoadPropsFromConnectionString();
			return conn;
		}
		#endregion

		#region ** Update Connection Strings
		public int UpdateConnectionString(out string message, Connectron co, string jaldetiaRoot)
		{
			message = string.Empty;

            // get all the new values from the configurator
            string dnString = co.DotNetConnString;
            string aspString = co.ASPConnString;

            // if no asp string was created from the configurator, create one
            if (String.IsNullOrEmpty(aspString))
            {
                // The ASP form is built from the same connection only when the configurator
                // supplied none.
                aspString = co.GetConnectionString(Connectron.Platform.ASP);
            }

            // define relative paths for the configs we need
			string webConfig = "app\\Web.config";
            // Paths are relative to jaldetiaRoot and are combined inside
            // ConnectionStringPersister.
            string schedConfig = "Scheduler\\Jaldetia.Scheduler.exe.config";

            // write DotNet connection string to web.config
			int iret = ConnectionStringPersister.WriteSetting(out message, jaldetiaRoot, webConfig, "JaldetiaConnectionString", dnString, co.Provider);
			// A Web.config failure stops here before the scheduler config or the database is
			// touched.
			if (iret < 1)	return iret;

            // write DotNet connection string to scheduler config
            string sConfFile = Path.Combine(jaldetiaRoot, schedConfig);
            if (File.Exists(sConfFile))
            {
                ConnectionStringPersister.WriteSetting(out message, jaldetiaRoot, schedConfig, "JaldetiaConnectionString", dnString, co.Provider);
                // so far, we don't care if the config wasn't found...
                // we might care further down the line...for now, the argument could be made
                // that this app wasn't installed...
            }

            // asp connection string goes to DB
            DbUtils dbu = new DbUtils(co);
			// If this fails, the database type code below is not written.
			iret = dbu.UpdateSetting(out message, SETTINGCODE_ASPCONNSTRING, "STRI", aspString);
			if (iret < 1)	return iret;

            // db type code goes to DB
            string dbType = co.LegacyDbTypeCode;
			// The method's result is this last update's result.
			iret = dbu.UpdateSetting(out message, SETTINGCODE_DBTYPE, "STRI", dbType);

			return iret;
		}
		#endregion
        
		#region ** ping jaldetia to see if we can reach the web service URL
		/// <summary>
		/// Any exception becomes false, with its message returned and logged at Info level.
		/// Otherwise the service's own ping answer is returned.
		/// </summary>
		private bool CanHitJaldetia(out string message, string serviceURL, bool useProxy)
		{
			message = string.Empty;
			bool result = false;

            Log.InfoFormat("Ping test. Url: {0}, Use proxy: {1} ", serviceURL, useProxy);
			try
			{
				JaldetiaVersionService proxy = new JaldetiaVersionService();
                proxy.Url = serviceURL;
				if (useProxy) proxy.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
				proxy.Timeout = 20000;
				result = proxy.PingJaldetia();
			}
			catch (Exception ex)
			{
				message = ex.Message;
                Log.InfoFormat("Failed ping: {0}", message);
				return false;
			}
			Log.InfoFormat("Ping result: {0}", result);
            return result;
        }
        #endregion
		
		#endregion

        /// <summary>
        /// The logger is named after the declaring type, found by reflection inside the static
        /// initializer.
        /// </summary>
        protected readonly static log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
	}
}
