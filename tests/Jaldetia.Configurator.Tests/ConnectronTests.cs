/*
 * Checks that Connectron reads a connection string in each accepted form into server, database and
 * credential parts, then renders them for the ASP and .NET platforms. A .NET SqlClient string
 * comes out as an ODBC SQL Server string, and the reverse also holds. A comma form starting with
 * O, the .NET Oracle form and the ODBC Oracle form all give the .NET Oracle provider. Strings
 * missing a part are invalid and render as empty.
 */
using Jaldetia.Configurator.DB;
using Xunit;

namespace Jaldetia.Configurator.Tests
{
    public class ConnectronTests
    {
        [Fact]
        public void ParsesEachFormIntoPartsAndRendersThemForBothPlatforms()
        {
            Connectron sql = new Connectron("Data Source=db1;Initial Catalog=kb;user=sa;password=pw");
            Assert.Equal(Connectron.DBType.SqlServer, sql.DatabaseType);
            Assert.Equal("db1", sql.Server);
            Assert.Equal("kb", sql.DatabaseName);
            Assert.Equal("Driver={SQL Server};Server=db1;Database=kb;Uid=sa;Pwd=pw;", sql.GetConnectionString(Connectron.Platform.ASP));
            Assert.Equal("DB_MSSql", sql.LegacyDbTypeCode);

            Connectron odbc = new Connectron("Driver={SQL Server};Server=db1;Database=kb;Uid=sa;Pwd=pw;");
            Assert.Equal("Data Source=db1;Initial Catalog=kb;user=sa;password=pw", odbc.GetConnectionString(Connectron.Platform.DotNet));

            // In the comma form the second field does not appear in the output: orcl, scott and
            // tiger become data source, user id and password.
            Connectron oracle = new Connectron("O,ignored,orcl,scott,tiger");
            Assert.Equal(Connectron.DBType.Oracle, oracle.DatabaseType);
            Assert.Equal(Connectron.DOTNETOracleDriver, oracle.Provider);
            Assert.Equal("Data Source=orcl;User Id=scott;Password=tiger;Integrated Security=no;", oracle.GetConnectionString(Connectron.Platform.DotNet));
            Assert.Equal("DB_Oracle", oracle.LegacyDbTypeCode);
            foreach (string form in new[] { "Data Source=orcl;User Id=scott;Password=tiger;Integrated Security=no;", "Driver={Microsoft ODBC for Oracle};Server=orcl;Uid=scott;Pwd=tiger;" })
            {
                Assert.Equal(Connectron.DOTNETOracleDriver, new Connectron(form).Provider);
            }
        }

        [Fact]
        public void AnUnreadableOrIncompleteStringRendersNothing()
        {
            Assert.False(new Connectron("Server=db1").IsValid);
            // An empty password alone makes the string invalid, even with server, database and
            // user all present.
            Connectron noPassword = new Connectron("Data Source=db1;Initial Catalog=kb;user=sa;password=");
            Assert.False(noPassword.IsValid);
            Assert.Equal(string.Empty, noPassword.GetConnectionString(Connectron.Platform.DotNet));
        }
    }
}
