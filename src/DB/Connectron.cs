/*
 * Holds the parts of a database connection (type, server, database, user, password, provider) and
 * converts between them and connection-string text. The string constructor tries five
 * regular-expression formats in a fixed order and takes the first match. It then builds and caches
 * a .NET string and an ASP string from the templates. GetConnectionString fills a template from
 * the current fields only while IsValid holds. Property setters do not refresh either cached
 * string.
 */
using System;
using System.Text.RegularExpressions;

namespace Jaldetia.Configurator.DB
{
    public class Connectron
    {
        #region Aliases
        public enum DBType
        {
            SqlServer,
            Oracle,
        }

        public enum Platform
        {
            DotNet,
            ASP
        }
        #endregion

        #region "Private members"
        /// <summary>
        /// Placeholders are {0} server, {1} database, {2} user and {3} password, and doubled braces
        /// print a literal brace through String.Format. Templates that skip {0} use the database
        /// name as the data source and drop the server.
        /// </summary>
        private const string ASPOracleTemplate = "Driver={{Oracle in OraHome92}};FWC={0};Dbq={1};Uid={2};Pwd={3};";
        private const string ASPSQLTemplate = "Driver={{SQL Server}};Server={0};Database={1};Uid={2};Pwd={3};";

        private const string DOTNETSQLTemplate = "Data Source={0};Initial Catalog={1};user={2};password={3}";
        private const string DOTNETOracleTemplate = "Data Source={1};User Id={2};Password={3};Integrated Security=no;";
        private const string ASPOdbcOracleTemplate = "Driver={{Microsoft ODBC for Oracle}};Server={1};Uid={2};Pwd={3};";
        private const string DOTNETOdbcOracleTemplate = "Driver={{Microsoft ODBC for Oracle}};Server={1};Uid={2};Pwd={3};";

        private const string ASPOdbcTemplate = "Driver={{SQL Server}};Server={0};Database={1};Uid={2};Pwd={3};";
        private const string DOTNETOdbcTemplate = "Driver={{SQL Server}};Server={0};Database={1};Uid={2};Pwd={3};";

        public const string DOTNETSQLDriver = "System.Data.SqlClient";
        public const string DOTNETOracleDriver = "System.Data.OracleClient";
        public const string DOTNETOdbcDriver = "System.Data.Odbc";
        
        private DBType _dbType;
        private String _server = String.Empty;
        private String _dbName = String.Empty;
        private String _userName = String.Empty;
        private String _password = String.Empty;
        private String _dotNetConnString = String.Empty;
        private String _aspConnString = String.Empty;
        
        private string _provider = String.Empty;
        #endregion

        #region "CTORS"
        /// <summary>
        /// Server, database, user and password stay empty, so IsValid is false and
        /// GetConnectionString returns an empty string until they are set.
        /// </summary>
        public Connectron()
        {
            _dbType = DBType.SqlServer;
            _provider = DOTNETSQLDriver;
        }
        /// <summary>
        /// If no format matches, the type stays SqlServer and the strings stay empty, so both
        /// cached strings end up empty. A null connStr makes the first regex test throw.
        /// </summary>
        public Connectron(string connStr)
        {
            LoadPropsFromConnectionString(connStr);
            _dotNetConnString = GetConnectionString(Platform.DotNet);
            _aspConnString = GetConnectionString(Platform.ASP);
        }
        #endregion

        #region "Persisted Properties"

        public string LegacyDbTypeCode
        {
            get
            {
                if(_dbType == DBType.Oracle)
                {
                    return "DB_Oracle";
                }
                else
                {
                    return "DB_MSSql";
                }
            }
        }
        public DBType DatabaseType
        {
            get { return _dbType; }
            set { _dbType = value; }
        }
        public String DatabaseName
        {
            get { return _dbName; }
            set { _dbName = value; }
        }
        public String Server
        {
            get { return _server; }
            set { _server = value; }
        }
        public String UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        public String Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Server is not checked, so an empty server still counts as valid. An empty password does
        /// not, even though the SQL patterns accept one.
        /// </summary>
        public Boolean IsValid
        {
            get
            {
                if (string.IsNullOrEmpty(_dbName) ||
                    string.IsNullOrEmpty(_userName) ||
                    string.IsNullOrEmpty(_password))
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Null or empty input is stored as empty, and an empty value reads back as the SQL client
        /// name, so the getter never returns empty.
        /// </summary>
        public String Provider
        {
            get
            {
                if(string.IsNullOrEmpty(_provider))
                {
                    return DOTNETSQLDriver;
                }
                return _provider;
            }
            set
            {
                if(string.IsNullOrEmpty(value))
                {
                    _provider = String.Empty;
                }
                else
                {
                    _provider = value;
                }
            }
        }

        /// <summary>
        /// When the cache is empty, the string is rebuilt on every read and not stored. Setting a
        /// value does not re-parse it; call LoadPropsFromConnectionString() to load the fields from
        /// it.
        /// </summary>
        public String DotNetConnString
        {
            get 
            {
                if (String.IsNullOrEmpty(_dotNetConnString)) return GetConnectionString(Platform.DotNet);
                return _dotNetConnString; 
            }
            set { _dotNetConnString = value; }
        }

        /// <summary>
        /// Filled only by the string constructor or this setter, so it can lag behind later
        /// property changes.
        /// </summary>
        public String ASPConnString
        {
            get { return _aspConnString; }
            set { _aspConnString = value; }
        }
        #endregion

        #region Methods

        public string GetDriverString()
        {
            if(_dbType == DBType.Oracle)
            {
                return DOTNETOracleDriver;
            }
            return DOTNETSQLDriver;
        }
        
        /// <summary>
        /// Re-parses the cached field rather than the property. After the default constructor that
        /// field is empty, nothing matches, and the fields stay as they are.
        /// </summary>
        public void LoadPropsFromConnectionString()
        {
            String connString = _dotNetConnString;
            LoadPropsFromConnectionString(connString);
        }
        private void LoadPropsFromConnectionString(String connString)
        {
            // Example: "Data Source=srv;Initial Catalog=app;user=u;password=p" gives server srv,
            // database app, user u and password p.
            String sqlPatt = @"^Data Source=(?<server>.+);Initial Catalog=(?<db>.+);user=(?<user>.+);password=(?<pass>.*)$";
            // Matches exactly what the .NET Oracle template writes, so such strings round-trip,
            // and the Data Source value becomes the database name.
            String oraPatt = @"^Data Source=(?<db>.*);User Id=(?<user>.*);Password=(?<pass>.*);Integrated Security=no;$";
            String oraODBCPatt = @"^Driver=\{Microsoft ODBC for Oracle\};Server=(?<db>.*);Uid=(?<user>.*);Pwd=(?<pass>.*);$";
            String sqlODBCPatt = @"^Driver=\{SQL Server\};Server=(?<server>.+);Database=(?<db>.*);Uid=(?<user>.*);Pwd=(?<pass>.*);$";
            // Comma-separated form type,server,database,user,password, for example
            // "Oracle,host,app,u,p".
            String genericPatt = @"^(?<dbtype>.+),(?<server>.+),(?<db>.+),(?<user>.+),(?<pass>.*)$";
            
            Regex reg = new Regex(sqlPatt);            
            Match mat = null;
            if(reg.IsMatch(connString))
            {
                mat = reg.Match(connString);
                _dbType = DBType.SqlServer;
            }

            // Each later pattern runs only while nothing has matched, so the first match in this
            // order decides the type. The SQL ODBC branch leaves _provider unchanged.
            if (mat == null)
            {
                reg = new Regex(oraPatt);
                if (reg.IsMatch(connString))
                {
                    mat = reg.Match(connString);
                    _dbType = DBType.Oracle;
                    _provider = DOTNETOracleDriver;
                }
            }

            if (mat == null)
            {
                reg = new Regex(oraODBCPatt);
                if (reg.IsMatch(connString))
                {
                    mat = reg.Match(connString);
                    _dbType = DBType.Oracle;
                    _provider = DOTNETOracleDriver;
                }
            }

            if (mat == null)
            {
                reg = new Regex(sqlODBCPatt);
                if (reg.IsMatch(connString))
                {
                    mat = reg.Match(connString);
                    _dbType = DBType.SqlServer;
                }
            }

            if (mat == null)
            {
                reg = new Regex(genericPatt);
                if (reg.IsMatch(connString))
                {
                    mat = reg.Match(connString);
                    _dbType = DBType.SqlServer;
                    _provider = DOTNETSQLDriver;
                }
            }

            /* AT THIS POINT IF WE HAVE A REG MATCH, WE CAN LOAD THE PROPERTIES */
            if (mat != null)
            {
                // A pattern without a dbtype group still returns a Group here, with an empty
                // Value, so only the generic format can switch the type. A value starting with
                // uppercase O, as in "Oracle", selects Oracle; "oracle" does not.
                if(mat.Groups["dbtype"] != null)
                {
                    string sqlprop = mat.Groups["dbtype"].Value;
                    if(!string.IsNullOrEmpty(sqlprop) && sqlprop.StartsWith("O"))
                    {
                        _dbType = DBType.Oracle;
                        _provider = DOTNETOracleDriver;
                    }
                }
                // Oracle patterns have no server group, so a match on them stores an empty server.
                if (mat.Groups["server"] != null)
                {
                    _server = mat.Groups["server"].Value;
                }
                // All five patterns define these three groups, so any match replaces all three
                // fields.
                _dbName = mat.Groups["db"].Value;
                _userName = mat.Groups["user"].Value;
                _password = mat.Groups["pass"].Value;
            }
        }
        public String GetConnectionString(Platform platform)
        {
            if (!IsValid) return String.Empty;

            String connString = String.Empty;
            String templ = String.Empty;

            switch (platform)
            {
                case Platform.ASP:
                    if (_dbType == DBType.Oracle) templ = ASPOracleTemplate;
                    else templ = ASPSQLTemplate;
                    break;
                case Platform.DotNet:
                    if (_dbType == DBType.Oracle) templ = DOTNETOracleTemplate;
                    else templ = DOTNETSQLTemplate;
                    break;                
                // Reached only by a Platform value outside the two named members, such as one cast
                // from an integer.
                default:
                    return string.Empty;
            }

            // Example: SqlServer and DotNet with server srv, database app, user u and password p
            // give "Data Source=srv;Initial Catalog=app;user=u;password=p". The same fields as
            // Oracle give "Data Source=app;User Id=u;Password=p;Integrated Security=no;".
            connString = String.Format(templ, _server, _dbName, _userName, _password);
            return connString;
        }


        #endregion
    }
}
