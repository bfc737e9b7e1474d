/*
 * Configures IIS through Microsoft.Web.Administration: it creates sites and child applications
 * that run in one shared Classic-mode pool, turns on ASP parent paths for the parent site, and
 * lists existing sites as a DataView. Both create methods first make sure the pool exists. That
 * check opens and commits through its own ServerManager before the caller's manager reads the
 * configuration. The create methods return 1 on success and -1 with a message on the failures they
 * check.
 */
namespace Jaldetia.Configurator.BO
{
    using System;
    using System.Data;
    using Microsoft.Web.Administration;

    public class IisSeven : IIisManager
    {
        #region ** constants
        /// <summary>
        /// The site default in CreateWebSite and each application in CreateVirualDirectory use this
        /// pool, and the pool check searches for this exact, case-sensitive name.
        /// </summary>
        private const string JALDETIA_APP_POOL_NAME = "JaldetiaClassicAppPool";
        #endregion

        #region IIisManager Members

        public int CreateWebSite(out string message, string WebSiteName, string PhysicalPath)
        {
            message = string.Empty;
            if (string.IsNullOrEmpty(WebSiteName))
            {
                message = "CreateWebSite: siteName is null or empty.";
                return -1;
            }

            // No try/catch surrounds this block, unlike CreateVirualDirectory, so errors raised by
            // IIS configuration calls reach the caller as exceptions rather than as -1.
            using (ServerManager serverManager = new ServerManager())
            {
                // check if app pool exists.  if not, create it
                CheckCreateAppPool(serverManager);

                // The binding uses IIS's address:port:host form, so "*:80:" means every IP
                // address, port 80 and no host header.
                Site website = serverManager.Sites.Add(WebSiteName, "http", "*:80:", PhysicalPath);
                // Applications of this site that name no pool of their own fall back to this
                // default.
                website.ApplicationDefaults.ApplicationPoolName = JALDETIA_APP_POOL_NAME;
                serverManager.CommitChanges();

                Microsoft.Web.Administration.Configuration myConfiguration = serverManager.GetApplicationHostConfiguration();
                // Passing the site name as the location path writes the ASP setting as a location
                // entry for that site in applicationHost.config rather than server-wide.
                ConfigurationSection aspSection = myConfiguration.GetSection("system.webServer/asp", WebSiteName);
                // enableParentPaths lets classic ASP pages use "../" in include and MapPath paths.
                aspSection["enableParentPaths"] = true;
                serverManager.CommitChanges();
            }

            return 1;
        }

        public int CreateVirualDirectory(out string message, string VirtualDirectoryName, string ParentSite, string PhysicalPath)
        {
            message = string.Empty;
            using (ServerManager serverManager = new ServerManager())
            {
                // check if app pool exists.  if not, create it; before this manager reads the
                // config, so that it sees the pool that the other manager commits
                CheckCreateAppPool(serverManager);
                Site lWebServer = serverManager.Sites[ParentSite];
                Application newApp;
                try
                {
                    // The name becomes a root-relative path, so "Reports" becomes "/Reports". The
                    // entry is a full application rather than only a virtual directory, so it can
                    // carry its own pool.
                    newApp = lWebServer.Applications.Add(string.Format("/{0}", VirtualDirectoryName), PhysicalPath);
                    newApp.ApplicationPoolName = JALDETIA_APP_POOL_NAME;
                    serverManager.CommitChanges();
                }

                catch (Exception ex)
                {
                    // Any failure while adding the application or committing returns -1 with the
                    // full exception text, stack trace included, and skips the ASP setting below.
                    message = string.Format("Could not create application under iis site: {0}", ex.ToString());
                    return -1;
                }
                Microsoft.Web.Administration.Configuration config = serverManager.GetApplicationHostConfiguration();
                // The ASP setting is applied at the parent site's location, which the new
                // application inherits, not at the application's own path.
                ConfigurationSection aspSection = config.GetSection("system.webServer/asp", ParentSite);
                aspSection["enableParentPaths"] = true;
                serverManager.CommitChanges();
            }
            return 1;
        }

        public DataView GetWebSiteList(out string message)
        {
            message = string.Empty;
            using (ServerManager serverManager = new ServerManager())
            {
                DataTable servers = new DataTable();
                servers.Columns.Add(new DataColumn("Name", typeof(string)));
                servers.Columns.Add(new DataColumn("IISPATH", typeof(string)));
                servers.Columns.Add(new DataColumn("Physical Path", typeof(string)));

                foreach (Site website in serverManager.Sites)
                {
                    DataRow drServer = servers.NewRow();
                    drServer["Name"] = website.Name;
                    // Reads the first application and its first virtual directory. The column was
                    // added as IISPATH, and DataTable column lookup falls back to a
                    // case-insensitive match, so this fills it.
                    drServer["IIsPath"] = website.Applications[0].Path;
                    drServer["Physical Path"] = website.Applications[0].VirtualDirectories[0].PhysicalPath;
                    servers.Rows.Add(drServer);
                }

                return new DataView(servers);
            }
        }

        /// <summary>
        /// Returns true whether the pool was found or created. Creation adds a raw "add" element to
        /// the applicationPools section and commits it immediately.
        /// </summary>
        private bool CheckCreateAppPool(ServerManager mgr)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                // check if app pool exists.  if not, create it
                if (JaldetiaAppPoolExists(serverManager))
                    return true;

                Microsoft.Web.Administration.Configuration config = serverManager.GetApplicationHostConfiguration();
                ConfigurationSection appPoolsSection = config.GetSection("system.applicationHost/applicationPools");
                ConfigurationElementCollection appPoolsCollection = appPoolsSection.GetCollection();

                ConfigurationElement addElement = appPoolsCollection.CreateElement("add");
                addElement["name"] = JALDETIA_APP_POOL_NAME;
                addElement["autoStart"] = true; 
                // Sets the Classic pipeline and enables 32-bit worker processes on 64-bit Windows.
                // autoStart has the pool start with IIS.
                addElement["managedPipelineMode"] = "Classic";
                addElement["enable32BitAppOnWin64"] = true;

                appPoolsCollection.Add(addElement);
                serverManager.CommitChanges();
            }

            return true;
        }

        /// <summary>
        /// A linear scan compares names with ==, so the match is exact and case-sensitive.
        /// </summary>
        private bool JaldetiaAppPoolExists(ServerManager serverManager)
        {
            foreach(ApplicationPool pool in serverManager.ApplicationPools)
            {
                if (pool.Name == JALDETIA_APP_POOL_NAME)
                    return true;
            }
            return false;
        }
        #endregion
    }
}
