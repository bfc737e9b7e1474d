/*
 * Builds, in a new temporary folder, the tree of a 4.3 root as an install leaves it and returns
 * the root path. Folders are created first, some of them left empty, then the files are written
 * into them. Web.config names the database through the given connection string,
 * JaldetiaSettings.config holds code version 430, and the common include template is copied from
 * the fixture's data files.
 */
using System.IO;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// A Jaldetia 4.3 root as an install leaves it: app\Web.config naming the database,
    /// app\JaldetiaSettings.config with the code version, app\inc, the common_inc template and the
    /// theme folders.
    /// </summary>
    public static class ProductRoot
    {
        public static string Create(string connectionString)
        {
            string root = TempFolder.Create();
            // db, css\Custom and App_Themes\Custom get no files, so they exist only as empty
            // folders.
            foreach (string dir in new[] { @"app\inc", @"code_templates", @"db", @"app\admin\virtual\content_templates",
                @"app\admin\virtual\css\Default", @"app\admin\virtual\css\Custom", @"app\App_Themes\Default\images", @"app\App_Themes\Custom" })
            {
                Directory.CreateDirectory(Path.Combine(root, dir));
            }
            File.WriteAllText(Path.Combine(root, @"app\Web.config"), WebConfig(connectionString));
            // CodeVersion 430 marks the code of this root as 4.3.
            File.WriteAllText(Path.Combine(root, @"app\JaldetiaSettings.config"),
                "<appSettings><add key=\"CodeVersion\" value=\"430\" /></appSettings>");
            // Copied from the fixture's data files so the root can generate its common include
            // file.
            File.Copy(SqlServerFixture.DataFile("common_inc_template.xsl"), Path.Combine(root, @"code_templates\common_inc_template.xsl"));
            // Only the .orig copy of the content template exists, not page.htm itself.
            File.WriteAllText(Path.Combine(root, @"app\admin\virtual\content_templates\page.htm.orig"), "<p>page</p>");
            File.WriteAllText(Path.Combine(root, @"app\admin\virtual\css\Default\site.css"), "body {}");
            File.WriteAllText(Path.Combine(root, @"app\App_Themes\Default\theme.skin"), "skin");
            File.WriteAllText(Path.Combine(root, @"app\App_Themes\Default\images\logo.gif"), "gif");
            return root;
        }

        /// <summary>
        /// Public so tests can write a Web.config for a given connection string into any folder;
        /// the database type code MSSQ and the name JaldetiaConnectionString are fixed.
        /// </summary>
        public static string WebConfig(string connectionString)
        {
            return "<?xml version=\"1.0\"?>\n<configuration>\n  <appSettings>\n    <add key=\"DatabaseTypeCode\" value=\"MSSQ\" />\n  </appSettings>\n"
                + "  <connectionStrings>\n    <add name=\"JaldetiaConnectionString\" connectionString=\"" + connectionString
                + "\" providerName=\"System.Data.SqlClient\" />\n  </connectionStrings>\n</configuration>\n";
        }
    }
}
