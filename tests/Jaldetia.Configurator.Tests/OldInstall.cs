/*
 * Builds, in a new temporary folder, the layout of an install from before 4.3 and returns its root
 * path. The include file holds the settings as ASP assignments, with one connection string in an
 * Oracle Case block and another in an SQL Server Case block, so that a reader has to choose by
 * DATABASE_TYPE. An admin template with marked header lines, a content template, a support page
 * and a file under files complete the tree.
 */
using System.IO;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// A pre-4.3 install: settings in app\inc\common_inc.asp and the HTML templates, no Web.config.
    /// </summary>
    public static class OldInstall
    {
        /// <summary>
        /// Public so tests can compare it with the connection string read from the DB_MSSql case.
        /// </summary>
        public const string SqlConnection = "Driver={SQL Server};Server=oldhost;Database=kb;Uid=kb;Pwd=old;";

        public static string Create()
        {
            string root = TempFolder.Create();
            // The Oracle case comes before the SQL Server one, so taking the first
            // CONNECTIONSTRING would give the wrong value.
            Write(root, "app/inc/common_inc.asp", string.Join("\n", new[]
            {
                "<%",
                "' Settings of the old install",
                "DATABASE_TYPE = \"DB_MSSql\"",
                "Select Case DATABASE_TYPE",
                "Case DB_Oracle",
                "CONNECTIONSTRING = \"Driver={Oracle in OraHome92};Dbq=orcl;Uid=kb;Pwd=old;\"",
                "Case DB_MSSql",
                "CONNECTIONSTRING = \"" + SqlConnection + "\"",
                "End Select",
                "CACHING_ENABLE = 0",
                "TMP_DIRECTORY_EXPIRE = 12 ' hours",
                "PATH_FORFILES = RootPath & \"\\files\"",
                "%>",
            }));
            // The header sits between Begin Header and End Header comment markers.
            Write(root, "app/admin/virtual/templates/admin.htm", "<html>\n<!-- Begin Header -->\n<div>old header</div>\n<!-- End Header -->\n</html>");
            Write(root, "app/admin/virtual/content_templates/page.htm", "<p>old</p>");
            Write(root, "app/admin/virtual/support/index.htm", "site");
            Write(root, "files/report.doc", "report");
            return root;
        }

        /// <summary>
        /// Creates any missing parent folders first and overwrites an existing file.
        /// </summary>
        private static void Write(string root, string relative, string text)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
