/*
 * Walks one JaldetiaInstance through each validation status as its root and connection change.
 * Assigning JaldetiaRoot evaluates the instance. An empty folder is Invalid. A product root whose
 * database has no key is InvalidLicenseKey, with the versions already read. Once a key is stored,
 * the same root validates. A connection with a wrong password gives CannotTouchDB. A Web.config
 * whose string cannot be read gives InvalidConnectionString on a fresh instance.
 */
using System.IO;
using Jaldetia.Configurator.BO;
using Jaldetia.Configurator.DB;
using Xunit;

namespace Jaldetia.Configurator.Tests
{
    public class JaldetiaInstanceTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture _sql;

        public JaldetiaInstanceTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        [Fact]
        public void StatusFollowsTheFirstFailingCheck_RootConnectionDatabaseThenKey()
        {
            string database = _sql.CreateProductDatabase();
            string root = ProductRoot.Create(_sql.ConnectionString(database));
            JaldetiaInstance instance = new JaldetiaInstance();

            instance.JaldetiaRoot = TempFolder.Create();
            Assert.Equal(JaldetiaInstance.ValStatus.Invalid, instance.ValidationStatus);

            instance.JaldetiaRoot = root;
            Assert.Equal(JaldetiaInstance.ValStatus.InvalidLicenseKey, instance.ValidationStatus);
            Assert.Equal(4.3m, instance.DBVersion);
            Assert.Equal(1.50m, instance.ReportsVersion);
            Assert.Equal(430m, instance.CodeVersion);

            string message;
            new DbUtils(instance.Connection).UpdateSetting(out message, "LicenseKey", "STRI", "6f9619ff-8b86-d011-b42d-00cf4fc964ff");
            // The root is assigned again so the instance evaluates anew and picks up the key just
            // written.
            instance.JaldetiaRoot = root;
            Assert.Equal(JaldetiaInstance.ValStatus.Validated, instance.ValidationStatus);
            Assert.Equal("6f9619ff-8b86-d011-b42d-00cf4fc964ff", instance.LicenseKey);

            // Replacing Connection alone changes the status; the root is not assigned again.
            instance.Connection = new Connectron(_sql.ConnectionString(database).Replace(SqlServerFixture.Password, "wrong"));
            Assert.Equal(JaldetiaInstance.ValStatus.CannotTouchDB, instance.ValidationStatus);

            File.WriteAllText(Path.Combine(root, @"app\Web.config"), ProductRoot.WebConfig("Server=nowhere"));
            JaldetiaInstance unreadable = new JaldetiaInstance();
            unreadable.JaldetiaRoot = root;
            Assert.Equal(JaldetiaInstance.ValStatus.InvalidConnectionString, unreadable.ValidationStatus);
        }
    }
}
