/*
 * Reads and writes Jaldetia_Core_Setting rows through ADO.NET interfaces, creating SQL Server,
 * Oracle or ODBC objects from the provider string in the Connectron given to the constructor. The
 * _conn field is shared state: UpdateSingleSetting opens it and leaves it open so an XML import
 * reuses one connection, and UpdateSettingsFromXML or UpdateSetting close it afterwards.
 * GetSettingsXMLFromDB replaces _conn with a fresh connection, while ExNonQuery, ExScalar,
 * GetReader, GetDBVersion and ExecuteSqlScript each create their own. Settings are exported to an
 * XML string and imported from an XmlReader, and empty directory settings are filled from fixed
 * subfolders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Data.Odbc;
using System.Xml;
using System.IO;
using System.Reflection;

using Jaldetia.Configurator.SystemSetting;
using log4net;
using log4net.Config;


namespace Jaldetia.Configurator.DB {
    /// <summary>
    /// Helper for reading and writing rows of Jaldetia_Core_Setting on SQL Server, Oracle or ODBC,
    /// chosen by the provider in the Connectron passed in. Most methods report failure through the
    /// out message and a return of -1 or 0 instead of throwing.
    /// </summary>
    public class DbUtils {

        /// <summary>
        /// Logger named after this class; only ConnectionHasSAPrivileges writes to it.
        /// </summary>
        protected static readonly ILog Log =
           LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public enum JaldetiaDBType : int { MSSQ, ORAC };

        /// <summary>
        /// Chooses which child of the JaldetiaSystemSettings root UpdateSettingsFromXML reads: ASPS
        /// for Settings, LICE for License.
        /// </summary>
        public enum NodeTypeToProcess { Settings, License };


        /// <summary>
        /// GetConnection and GetDataAdapter match Connectron.Provider against these three strings
        /// exactly; any other string yields no connection.
        /// </summary>
        public const string PROVIDER_MSSQL = "System.Data.SqlClient";

        public const string PROVIDER_ORACLE = "System.Data.OracleClient";

        public const string PROVIDER_ODBC = "System.Data.Odbc";

        private string _connectionString = string.Empty;

        private string _provider = string.Empty;

        private string _thisJaldetiaRoot = string.Empty;

        /// <summary>
        /// Shared by UpdateSingleSetting across calls; the callers close it but keep the object, so
        /// the next update reopens the same connection.
        /// </summary>
        private IDbConnection _conn = null;

        private Connectron _connectionData = null;

        /// <summary>
        /// Built lazily by FillSpecialDirData on the first directory lookup; maps a setting code to
        /// its subfolder below the root.
        /// </summary>
        IDictionary<string, string> _specialDirs = null;


        public DbUtils(Connectron connectionData) {
            _connectionData = connectionData;
        }

        /// <summary>
        /// Returns -1 for a null reader, an unknown type or an empty section; otherwise every
        /// element is written with UpdateSingleSetting. Only a License import turns collected
        /// per-setting failures into -1, while a Settings import returns 1 even if some rows
        /// failed.
        /// </summary>
        public int UpdateSettingsFromXML(out string message, XmlReader rdr, NodeTypeToProcess type) {

            message = string.Empty;

            XmlDocument doc = new XmlDocument();

            if (rdr == null) {
                message = "Document is null";
                return -1;
            }

            // Malformed XML makes Load throw, and the exception is not caught here.
            doc.Load(rdr);

            XmlNodeList list = null;

            // Selects every child element of ASPS, whatever its name.
            if (type == NodeTypeToProcess.Settings) {
                list = doc.SelectNodes("/JaldetiaSystemSettings/ASPS/*");
            }

            if (type == NodeTypeToProcess.License) {
                list = doc.SelectNodes("/JaldetiaSystemSettings/LICE/*");
            }

            // SelectNodes returns an empty list rather than null when nothing matches, so this
            // branch is reached only for a type other than the two above; a missing section is
            // caught by the next check.
            if (list == null) {
                message = "Unknown xml data element.";
                return -1;
            }

            if (list == null || list.Count == 0) {
                message = "Could not find settings in this xml file";
                return -1;
            }

            string totalMessage = string.Empty;

            string name;
            string val;
            string dataType;
            string code = string.Empty;

            foreach (XmlNode node in list) {

                name = node.Name;

                val = node.InnerText;

                // older settings did not have DataType, thus assume varchar;
                if (node.Attributes["DataType"] == null) {
                    dataType = "STRI";
                }
                else {
                    dataType = node.Attributes["DataType"].Value;
                }


                // A SettingCode attribute overrides the element name, so <Foo
                // SettingCode="Bar">1</Foo> updates the row whose code is Bar.
                if (node.Attributes["SettingCode"] == null) {
                    code = name;
                }
                else {
                    code = node.Attributes["SettingCode"].Value;
                }

                message = string.Empty;

                // An empty SettingCode attribute makes the code empty, and that element is
                // skipped.
                if (!string.IsNullOrEmpty(code)) {
                    // UpdateSingleSetting returns the row count, so anything below 1 covers
                    // connection errors (-1), a bad value or SQL failure (0), and a code that
                    // matches no row (0).
                    if (UpdateSingleSetting(out message, code, dataType, val) < 1) {
                        totalMessage += message;
                    }
                }
            }

            // Closes the connection that each UpdateSingleSetting call left open for the loop.
            if (_conn != null) {

                if (_conn.State == ConnectionState.Open) {
                    try {
                        _conn.Close();
                    }
                    catch { };
                }

            }

            if (type == NodeTypeToProcess.License && !string.IsNullOrEmpty(totalMessage)) {
                message = totalMessage;
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Returns null, with the reason in message, when no reader can be opened. Otherwise it
        /// returns one row per editable ASPS setting in Ordinal order, taking each value from the
        /// column that matches the row's DataTypeCode.
        /// </summary>
        public TdsSetting GetEditableSettings(out string message) {

            message = string.Empty;

            TdsSetting retDs = new TdsSetting();

            TdsSetting.SettingRow row = null;

            string code = string.Empty;
            string dType = string.Empty;
            string curVal = string.Empty;

            string description = string.Empty;

            message = string.Empty;

            // The switch below reads columns 3, 4 and 5 by position, so the column order in this
            // SELECT must not change.
            string sql = "SELECT SettingCode, SettingDescription, DataTypeCode, VarcharSetting, BoolSetting, IntSetting FROM Jaldetia_Core_Setting WHERE ReadOnly = 0 AND DisplayInEditor = 1 AND SettingTypeCode = 'ASPS' ORDER BY Ordinal";

            IDataReader rdr = GetReader(out message, sql);

            int ord = 0;

            if (rdr == null) {
                return null;
            }

            while (rdr.Read()) {

                // GetString throws on a NULL, so code, description and type must be present in
                // every selected row.
                code = rdr.GetString(0);
                description = rdr.GetString(1);

                dType = rdr.GetString(2);

                switch (dType) {
                    case "BOOL":

                        ord = 4;

                        if (rdr.IsDBNull(ord)) {
                            curVal = string.Empty;
                        }
                        else {
                            // On SQL Server BoolSetting is read as a bit and becomes "True" or
                            // "False"; other readers read it as Int32, giving "1" or "0".
                            if (rdr.GetType().Name.Equals("SqlDataReader")) {
                                curVal = rdr.GetBoolean(ord).ToString();
                            }
                            else {
                                curVal = rdr.GetInt32(ord).ToString();
                            }
                        }

                        break;

                    case "INTE":

                        ord = 5;

                        if (rdr.IsDBNull(ord)) {
                            curVal = string.Empty;
                        }
                        else {
                            curVal = rdr.GetInt32(ord).ToString();
                        }

                        break;

                    // STRI, XMLD and any other type are read from VarcharSetting.
                    default:

                        ord = 3;

                        if (rdr.IsDBNull(ord)) {
                            curVal = string.Empty;
                        }
                        else {
                            curVal = rdr.GetString(ord);
                        }

                        // An empty directory setting is shown with the "{Jaldetia Root}" marker
                        // plus its subfolder. For example, FilesDirectory shows as "{Jaldetia
                        // Root}\files".
                        if (string.IsNullOrEmpty(curVal)) {
                            curVal = GetMockDirectoryLoc(code);
                        }

                        break;
                }

                // A row is added even when no value was found; SettingValue is then left unset.
                row = retDs.Setting.NewSettingRow();

                row.SettingCode = code;
                row.SettingDescription = description;

                if (!string.IsNullOrEmpty(curVal)) {
                    row.SettingValue = curVal;
                }

                row.SettingDataTypeCode = dType;

                retDs.Setting.AddSettingRow(row);
            }

            // Closing the reader also closes the connection that GetReader opened for it.
            rdr.Close();

            return retDs;
        }

        /// <summary>
        /// Returns the marker plus subfolder for the four codes in _specialDirs and an empty string
        /// for any other code. For example, BasePCInventoryDirectory gives "{Jaldetia
        /// Root}\pc_inventory".
        /// </summary>
        private string GetMockDirectoryLoc(string code) {

            // THIS is a special marker to indicate that the following directory string should be
            // prepended with the correct Jaldetia Root directory
            string rootToken = "{Jaldetia Root}";

            if (_specialDirs == null) { FillSpecialDirData(); };

            if (_specialDirs.ContainsKey(code)) { return string.Format("{0}{1}", rootToken, _specialDirs[code]); }

            return string.Empty;
        }

        /// <summary>
        /// Builds an actual path by reading JaldetiaRootDirectory from the database and appending
        /// the code's subfolder. It returns an empty string for unknown codes or when GetSetting
        /// reports a result below 1, which happens when no connection can be created or opened.
        /// </summary>
        private string GetRealDirectoryLoc(string code) {
            string msg = string.Empty;
            string root = string.Empty;

            if (string.IsNullOrEmpty(_thisJaldetiaRoot)) {
                // GetSetting hands its message parameter to ExScalar, which writes the scalar's
                // text there, so root receives the stored root directory.
                int retVal = GetSetting(out root, "JaldetiaRootDirectory", "STRI");

                if (retVal < 1) {
                    return string.Empty;
                }
            }

            if (_specialDirs == null) { FillSpecialDirData(); };

            // Plain concatenation, not Path.Combine: a root of C:\Jaldetia with FilesDirectory
            // gives C:\Jaldetia\files, and a root ending in a backslash gives a doubled one.
            if (_specialDirs.ContainsKey(code)) { return string.Format("{0}{1}", root, _specialDirs[code]); }

            return string.Empty;
        }

        /// <summary>
        /// Called only while _specialDirs is null, so the Add calls never meet an existing key.
        /// </summary>
        private void FillSpecialDirData() {
            _specialDirs = new Dictionary<string, string>();

            _specialDirs.Add("FilesDirectory", "\\files");
            _specialDirs.Add("FilesAssetsDirectory", "\\fileassets");
            _specialDirs.Add("FilesCasesDirectory", "\\filecases");
            _specialDirs.Add("BasePCInventoryDirectory", "\\pc_inventory");
        }

        /// <summary>
        /// Returns string.Empty when no connection object can be made, but null when opening fails
        /// or no table comes back. It replaces the shared _conn with a new connection, which it
        /// closes once the data is read.
        /// </summary>
        public string GetSettingsXMLFromDB(out string message) {

            message = string.Empty;

            _conn = GetConnection();

            if (_conn == null) {
                message = string.Format("Could not create connection object from connection string: {0}", _connectionString);
                return string.Empty;
            }

            DataSet ds = new DataSet("JaldetiaConfigurationSettings");

            // create a dataadapter
            IDbDataAdapter da = this.GetDataAdapter(_conn);

            try {

                _conn.Open();

            }
            catch (Exception e) {
                message = e.Message;
                return null;
            }

            IDbCommand cmd = _conn.CreateCommand();

            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT SettingCode, DataTypeCode AS DataType, ");

            // Merges the three value columns into one, preferring the varchar value, then the int,
            // then the bool; a row with only IntSetting 5 gives "5". ODBC connections also take
            // the isNull branch.
            if (_connectionData.DatabaseType == Connectron.DBType.Oracle) {
                sb.Append(" nvl(varcharSetting, nvl(IntSetting, BoolSetting)) ");
            }
            else {
                sb.Append(" isNull(varcharSetting, isnull(IntSetting, BoolSetting))");
            }

            sb.Append(" as SettingValue from Jaldetia_Core_Setting where SettingTypeCode = 'ASPS'");

            cmd.CommandText = sb.ToString();

            da.SelectCommand = cmd;

            try {
                da.Fill(ds);

            }
            catch (Exception e) {
                message = e.Message;
            }
            finally {
                _conn.Close();
            }

            // A failed Fill leaves the DataSet with no table, so this check also catches it and
            // replaces the exception text with a generic message.
            if (ds == null || ds.Tables.Count != 1) {
                message = "Error getting data from database";
                return null;
            }

            ds.Tables[0].TableName = "Settings";

            // fix up directories
            // if the directory value is empty, get the real directory
            // from the root directory setting

            string code;
            string dir;

            // An empty value for a directory code is replaced by the real path; other empty values
            // stay empty because GetRealDirectoryLoc returns an empty string for them. Each such
            // directory row runs its own root query on a new connection.
            foreach (DataRow row in ds.Tables[0].Rows) {
                code = row["SettingCode"].ToString();
                dir = row["SettingValue"].ToString();

                if (string.IsNullOrEmpty(dir)) {
                    dir = GetRealDirectoryLoc(code);
                }

                if (!string.IsNullOrEmpty(dir)) {
                    row["SettingValue"] = dir;
                }
            }

            // The output root is JaldetiaConfigurationSettings, while UpdateSettingsFromXML selects
            // under JaldetiaSystemSettings.
            return TableToXML(ds.Tables[0]);
        }

        /// <summary>
        /// Writes &lt;JaldetiaConfigurationSettings&gt;&lt;ASPS&gt; with one element per row, named
        /// by SettingCode and holding SettingValue as text, so every code must be a valid XML name.
        /// </summary>
        private string TableToXML(DataTable tbl) {

            XmlWriterSettings settings = new XmlWriterSettings();

            settings.CheckCharacters = true;
            settings.Indent = false;
            // When the writer targets a StringBuilder this setting has no effect on output, and
            // the declaration reports utf-16.
            settings.Encoding = System.Text.Encoding.UTF8;
            settings.CloseOutput = false;
            settings.NewLineOnAttributes = false;

            StringBuilder sb = new StringBuilder();

            XmlWriter writer = XmlWriter.Create(sb, settings);

            writer.WriteStartDocument();

            writer.WriteStartElement("JaldetiaConfigurationSettings");
            writer.WriteStartElement("ASPS");

            // write every row as element in the XML

            string code;

            foreach (DataRow row in tbl.Rows) {

                code = row["SettingCode"].ToString();

                writer.WriteStartElement(code);
                writer.WriteString(row["SettingValue"].ToString());
                writer.WriteEndElement();
            }

            writer.WriteEndElement();   // ASPS
            writer.WriteEndElement();   // JaldetiaConfigurationSettings

            writer.WriteEndDocument();

            // Close flushes buffered output into sb; reading sb before this could return partial
            // XML.
            writer.Close();

            return sb.ToString();
        }

        /// <summary>
        /// Returns the rows changed by the UPDATE: 0 for a value that fails the number check, a
        /// failed statement or an unmatched code, and -1 for connection problems or an unsupported
        /// type.
        /// </summary>
        public int UpdateSetting(out string message, string settingCode, string dataType, string value) {

            message = string.Empty;

            int result = UpdateSingleSetting(out message, settingCode, dataType, value);
            // UpdateSingleSetting leaves _conn open for UpdateSettingsFromXML's loop; one setting
            // closes it here.
            if (_conn != null && _conn.State == ConnectionState.Open) {
                _conn.Close();
            }
            return result;
        }

        private int UpdateSingleSetting(out string message, string settingCode, string dataType, string value) {

            message = string.Empty;

            // if conn is null, create it
            // otherwise someone else opened it, so just keep with it
            if (_conn == null) {
                _conn = GetConnection();

                if (_conn == null) {
                    message = string.Format("Could not create connection object from connection string: {0}", _connectionString);
                    return -1;
                }
            }

            // make sure it's open
            try {
                if (_conn.State != System.Data.ConnectionState.Open) {
                    _conn.Open();
                }
            }
            catch (Exception e) {
                message = e.Message;
                return -1;
            }

            string fieldName = string.Empty;
            string newValue = string.Empty;

            // quote strings only
            if (dataType.Equals("STRI") || dataType.Equals("XMLD")) {
                // Single quotes are doubled so the value stays one SQL literal: O'Brien becomes
                // 'O''Brien', and null becomes ''.
                newValue = string.Format("'{0}'", (value ?? string.Empty).Replace("'", "''"));
            }
            else {
                // BOOL and INTE values go into the SQL unquoted and are checked as integers below.
                newValue = value;
            }

            if (dataType.Equals("STRI")) {
                fieldName = "VarcharSetting";
            }

            if (dataType.Equals("BOOL")) {
                fieldName = "BoolSetting";
            }

            if (dataType.Equals("INTE")) {
                fieldName = "IntSetting";
            }

            // EndsWith lets any type ending in XMLD map to XMLSetting, but only exactly XMLD is
            // quoted above and exempt from the number check below.
            if (dataType.EndsWith("XMLD")) {
                fieldName = "XMLSetting";
            }

            // Types other than STRI, BOOL, INTE and XMLD, such as DECI, stop here with -1;
            // dataType itself must not be null, since Equals is called on it above.
            if (string.IsNullOrEmpty(fieldName)) {
                message = string.Format("Cannot update datatype: {0}", dataType);
                return -1;
            }

            // unquoted values must be plain numbers
            long number;
            // Integer style with the invariant culture accepts an optional sign and surrounding
            // spaces, so BOOL "1" and INTE "-5" pass while "True" or a null value return 0.
            if (!(dataType.Equals("STRI") || dataType.Equals("XMLD")) && !long.TryParse(newValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) {
                message = string.Format("Invalid value for datatype {0}: {1}", dataType, value);
                return 0;
            }

            IDbCommand cmd = _conn.CreateCommand();

            // fieldName comes only from the fixed set above, and quotes in the setting code are
            // doubled like the value's.
            cmd.CommandText = string.Format("UPDATE Jaldetia_Core_Setting SET {0} = {1} WHERE SettingCode = '{2}'", fieldName, newValue, (settingCode ?? string.Empty).Replace("'", "''"));

            int retVal = -1;

            try {
                retVal = cmd.ExecuteNonQuery();
            }
            catch (Exception e) {
                message = e.Message;
                return 0;
            }

            return retVal;
        }

        /// <summary>
        /// Writes the value's text into message and returns ExScalar's result: 1 once a connection
        /// was opened, or -1 if it was not. Every type except XMLD and DECI, including BOOL and
        /// INTE, is read from VarcharSetting.
        /// </summary>
        public int GetSetting(out string message, string settingCode, string dataType) {

            message = string.Empty;
            string fieldName = string.Empty;


            fieldName = "VarcharSetting";

            if (dataType == "XMLD") {
                fieldName = "XMLSetting";
            }

            if (dataType == "DECI") {
                fieldName = "DecimalSetting";
            }

            string sql = string.Format("SELECT {0} FROM Jaldetia_Core_Setting WHERE SettingCode = '{1}'", fieldName, (settingCode ?? string.Empty).Replace("'", "''"));

            int retVal = ExScalar(out message, sql);

            return retVal;
        }

        /// <summary>
        /// Returns Guid.Empty unless the LicenseKey text parses as a GUID. Message is cleared only
        /// for a non-empty GUID, and text that cannot be parsed, including error text from
        /// ExScalar, becomes "Invalid License Key".
        /// </summary>
        public Guid GetInstanceGUID(out string message) {

            message = string.Empty;

            Guid guid = Guid.Empty;

            string sql = "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'LicenseKey'";

            int ret = ExScalar(out message, sql);

            if (ret > 0) {
                try {
                    guid = new Guid(message);

                    if (guid != Guid.Empty) {
                        message = string.Empty;
                    }
                }
                catch (Exception) {
                    message = "Invalid License Key";
                }
            }

            return guid;
        }

        public bool HasLicense(out string message) {

            message = string.Empty;

            string sql = "SELECT VarcharSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'HashSum'";

            int ret = this.ExScalar(out message, sql);

            // A HashSum of 11 or more characters counts as a license.
            if (ret > 0 && message.Length > 10) {//Hashsum has to be atleast 11 chars long
                message = string.Empty;
                return true;
            }

            // Message is cleared on failure too, so a false result carries no reason.
            message = string.Empty;

            return false;
        }

        /// <summary>
        /// Uses the connection string and provider passed in, not the Connectron. It succeeds
        /// whenever the count parses as an integer, so an empty table giving "0" still returns
        /// true.
        /// </summary>
        public bool CanTouchDB(out string message, string connectionString, string provider) {
            message = string.Empty;

            string sql = "SELECT count(*) from Jaldetia_Core_Setting";

            int ret = this.ExScalar(out message, connectionString, sql, provider);

            int num = -1;

            // ExScalar returns 1 even when the query itself threw, putting the error text in
            // message, so parsing message is what separates a count from an error.
            if (ret > 0 && int.TryParse(message, out num)) {
                message = string.Empty;
                return true;
            }
            else {
                message = string.Format("Could not connect to DB: {0}", message);
                return false;
            }
        }

        /// <summary>
        /// Runs a T-SQL batch that needs SQL Server syntax and rights to create, fill and drop a
        /// table. The scalar it reads is the count from the SELECT, which is 1 after the single
        /// insert.
        /// </summary>
        public bool ConnectionHasSAPrivileges(out string message, string connectionString, string provider) {
            message = string.Empty;
            Log.Info("Checking connstring for SA privileges");

            //This is to check for CREATE TABLE permission
            StringBuilder sb = new StringBuilder();
            // Drops any leftover copy of the table first, so the CREATE does not fail on an
            // existing one.
            sb.AppendLine("IF ( EXISTS (SELECT * FROM sysobjects WHERE id=OBJECT_ID('Jaldetia_Temp_Temp')))");
            sb.AppendLine(" BEGIN ");
            sb.AppendLine(" drop table Jaldetia_Temp_Temp");
            sb.AppendLine(" END;");
            sb.AppendLine(" create table Jaldetia_Temp_Temp( TempID  int identity, TempValue Varchar(20));");
            sb.AppendLine(" insert into Jaldetia_Temp_Temp values ('One');");
            sb.AppendLine(" select count(*) from Jaldetia_Temp_Temp");
            sb.AppendLine(" drop table Jaldetia_Temp_Temp;");
            string sql = sb.ToString();

            int ret = this.ExScalar(out message, connectionString, sql, provider);
            int num = -1;

            Log.InfoFormat("Result: {0}", ret);

            if (ret > 0 && int.TryParse(message, out num)) {
                Log.Info("SA Conn looks good.");
                message = string.Empty;
                return true;
            }
            else {
                message = string.Format("Could not connect to DB: {0}", message);
                Log.Info(message);
                return false;
            }
        }

        /// <summary>
        /// Succeeds when a count of sysobjects rows comes back as an integer, for whichever
        /// database the supplied connection string opens.
        /// </summary>
        public bool CanTouchMasterDB(out string message, string connectionString, string provider) {
            message = string.Empty;

            string sql = "SELECT count(*) from sysobjects";

            int ret = this.ExScalar(out message, connectionString, sql, provider);

            int num = -1;

            if (ret > 0 && int.TryParse(message, out num)) {
                message = string.Empty;
                return true;
            }
            else {
                message = string.Format("Could not connect to DB: {0}", message);
                return false;
            }
        }

        /// <summary>
        /// Reads the CodeVersion value from app\JaldetiaSettings.config under the root. Returns -1
        /// if the file is missing, unreadable, or has no parseable value.
        /// </summary>
        public decimal GetCodeVersion(out string message, string jaldetiaRoot) {

            message = string.Empty;

            // try the root from the config file
            string settingName = "CodeVersion";

            // The file path is fixed relative to the root: for a root of C:\J it reads
            // C:\J\app\JaldetiaSettings.config.
            string configName = Path.Combine(jaldetiaRoot, @"app\JaldetiaSettings.config");

            if (!File.Exists(configName)) {
                message = string.Format("Config file missing: {0}", configName);
                return -1;
            }

            // read the config file
            XmlDocument doc = null;

            try {
                doc = new XmlDocument();
                doc.Load(configName);
            }
            catch (Exception e) {
                message = string.Format("Error reading config file: {0}: {1}", configName, e.Message);
                return -1;
            }

            decimal cv = -1;

            XmlAttributeCollection coll = null;
            XmlAttribute att = null;

            // The path is relative to the document node, so it matches only when appSettings is
            // the root element, as in <appSettings><add key="CodeVersion"
            // value="405.1"/></appSettings>, which returns 405.1.
            XmlNodeList nodes = doc.SelectNodes("appSettings/add");

            foreach (XmlNode node in nodes) {
                coll = node.Attributes;

                if (coll["key"] != null) {
                    if (coll["key"].Value.Equals(settingName)) {
                        att = coll["value"];
                        // decimal.TryParse uses the current culture's separators; a matching key
                        // whose value fails to parse lets the search continue to later entries.
                        if (decimal.TryParse(att.Value, out cv)) {
                            return cv;
                        }
                    }

                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the DecimalSetting value of DBSchemaVersion, or -1 when no connection can be
        /// created, opened or read, with the reason in message.
        /// </summary>
        public decimal GetDBVersion(out string message) {

            message = string.Empty;

            IDbConnection conn = GetConnection();

            if (conn == null) {
                message = string.Format("Could not create connection object from connection string: {0}", _connectionString);
                return -1;
            }

            decimal? dbVersion = -1;

            try {
                conn.Open();
            }
            catch (Exception e) {
                message = e.Message;
                return -1;
            }

            IDbCommand cmd = conn.CreateCommand();

            cmd.CommandText = "SELECT DecimalSetting FROM Jaldetia_Core_Setting WHERE SettingCode = 'DBSchemaVersion'";

            try {
                // The cast unboxes, so a missing row, a NULL, or a value not boxed as decimal
                // throws; the catch then keeps -1 and stores the error text.
                dbVersion = (decimal)cmd.ExecuteScalar();
            }
            catch (Exception e) {
                message = e.Message;
            }
            finally {
                conn.Close();
            }

            if (dbVersion.HasValue) {
                return (decimal)dbVersion;
            }
            else {
                return -1;
            }
        }

        /// <summary>
        /// Runs a statement on its own connection and returns the affected row count. It returns -1
        /// if the connection cannot be made or opened, or if the statement throws, with the error
        /// left in message.
        /// </summary>
        public int ExNonQuery(out string message, string sql) {

            message = string.Empty;

            int retVal = -1;

            IDbConnection conn = GetConnection();

            if (conn == null) {
                message = string.Format("Could not create connection object from connection string: {0}", _connectionString);
                return -1;
            }

            try {
                conn.Open();
            }
            catch (Exception e) {
                message = e.Message;
                return -1;
            }

            IDbCommand cmd = conn.CreateCommand();

            cmd.CommandText = sql;

            try {
                retVal = cmd.ExecuteNonQuery();
            }
            catch (Exception e) {
                message = e.Message;
            }
            finally {
                conn.Close();
            }

            return retVal;
        }

        /// <summary>
        /// The reader owns its connection through CloseConnection, so the caller must close the
        /// reader to release it; on an execute failure the connection is closed here and null
        /// returned.
        /// </summary>
        public IDataReader GetReader(out string message, string sql) {

            message = string.Empty;

            IDataReader rdr = null;

            IDbConnection conn = GetConnection();

            if (conn == null) {
                message = string.Format("Could not create connection object from connection string: {0}", _connectionString);
                return null;
            }

            try {
                conn.Open();
            }
            catch (Exception e) {
                message = e.Message;
                return null;
            }

            IDbCommand cmd = conn.CreateCommand();

            cmd.CommandText = sql;

            try {
                rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception e) {
                message = e.Message;
                conn.Close();
                return null;
            }

            return rdr;
        }

        /// <summary>
        /// Uses the connection string and provider from the Connectron given to the constructor.
        /// </summary>
        public int ExScalar(out string message, string sql) {
            return this.ExScalar(out message, _connectionData.DotNetConnString, sql, _connectionData.Provider);
        }

        /// <summary>
        /// Returns -1 only when no connection can be made or opened, and returns 1 after any
        /// attempt. On success message holds the scalar's text, and a NULL value gives an empty
        /// string because DBNull converts to "". A missing row makes ExecuteScalar return null, so
        /// ToString throws and message receives that exception's text.
        /// </summary>
        public int ExScalar(out string message, string connectionString, string sql, string provider) {

            message = string.Empty;

            IDbConnection conn = GetConnection(connectionString, provider);

            if (conn == null) {
                message = string.Format("Could not create connection object from connection string: {0}", connectionString);
                return -1;
            }

            try {
                conn.Open();
            }
            catch (Exception e) {
                message = e.Message;
                return -1;
            }

            IDbCommand cmd = conn.CreateCommand();

            cmd.CommandText = sql;

            try {
                message = cmd.ExecuteScalar().ToString();
            }
            catch (Exception e) {
                message = e.Message;
            }
            finally {
                conn.Close();
            }

            return 1;
        }

        /// <summary>
        /// Returns an unopened connection, or null for an empty connection string, an unknown
        /// provider, or a connection string the provider rejects when it is assigned.
        /// </summary>
        private IDbConnection GetConnection(string connectionString, string provider) {

            IDbConnection conn = null;

            if (string.IsNullOrEmpty(connectionString)) {
                return null;
            }

            switch (provider) {

                case PROVIDER_ORACLE:
                    conn = OracleClientFactory.Instance.CreateConnection();
                    break;
                case PROVIDER_ODBC:
                    conn = OdbcFactory.Instance.CreateConnection();
                    break;
                case PROVIDER_MSSQL:
                    conn = SqlClientFactory.Instance.CreateConnection();
                    break;
                default:
                    conn = null;
                    break;
            }

            if (conn == null) {
                return conn;
            }

            try {
                conn.ConnectionString = connectionString;
            }
            catch (Exception) {

                return null;
            }

            return conn;
        }


        private IDbConnection GetConnection() {

            return GetConnection(_connectionData.DotNetConnString, _connectionData.Provider);

        }

        /// <summary>
        /// The adapter is returned with no commands; the caller must assign SelectCommand before
        /// Fill.
        /// </summary>
        private IDbDataAdapter GetDataAdapter(IDbConnection conn) {

            switch (_connectionData.Provider) {
                case PROVIDER_MSSQL:
                    return SqlClientFactory.Instance.CreateDataAdapter();
                case PROVIDER_ODBC:
                    return OdbcFactory.Instance.CreateDataAdapter();
                case PROVIDER_ORACLE:
                    return OracleClientFactory.Instance.CreateDataAdapter();

            }

            return null;
        }

        /// <summary>
        /// Returns -1 for a file that cannot be read or is empty; otherwise it returns whatever
        /// ExecuteSqlScript returns. ReadAllText detects the encoding from a byte order mark and
        /// otherwise reads UTF-8.
        /// </summary>
        public int ExecuteSqlScriptFile(out string message, string filePath, bool useTran) {

            message = string.Empty;

            string script = string.Empty;

            try {
                script = File.ReadAllText(filePath);
            }
            catch (Exception) {
                message = string.Format("Error opening db script file: {0}", filePath);
                return -1;
            }

            if (string.IsNullOrEmpty(script)) {
                message = string.Format("Error getting sql from file: {0}", filePath);
                return -1;
            }

            return ExecuteSqlScript(out message, script, useTran);
        }

        /// <summary>
        /// Runs the script inside a transaction by default.
        /// </summary>
        public int ExecuteSqlScriptFile(out string message, string filePath) {

            return ExecuteSqlScriptFile(out message, filePath, true);
        }

        /// <summary>
        /// The connection reaches the runner unopened. SqlScriptRunner is used only for SqlServer,
        /// and every other DatabaseType value gets OracleScriptRunner; the connection is closed
        /// afterwards if the runner left it open.
        /// </summary>
        public int ExecuteSqlScript(out string message, string sql, bool useTran) {
            message = string.Empty;

            int ret = -1;

            ScriptRunner scriptRunner;

            IDbConnection conn = GetConnection();

            if (conn == null) {
                message = string.Format("Could not create connection object from connection string: {0}", _connectionString);
                return -1;
            }

            if (_connectionData.DatabaseType == Connectron.DBType.SqlServer) {
                scriptRunner = new SqlScriptRunner();
            }
            else {
                scriptRunner = new OracleScriptRunner();
            }

            ret = scriptRunner.RunScript(out message, conn, sql, useTran);

            if (conn.State == System.Data.ConnectionState.Open) {
                conn.Close();
            }

            return ret;
        }
    }
}
