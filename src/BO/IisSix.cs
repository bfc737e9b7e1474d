using System;
using System.Collections.Generic;
using System.IO;
using System.DirectoryServices;
using System.Data;

namespace Jaldetia.Configurator.BO
{
    /// <summary>
    /// Class that implements Iis 6 and up specific items.
    /// </summary>
    class IisSix : IIisManager
    {
        #region methodConstant
        //this method allows us to regulate the reading or writing access to IIS
        private const string MACHINE_NAME = "localhost";
        /// <summary>
        /// Schema class that marks a web site among the w3svc children. Every enumeration here
        /// filters on it, and CreateWebSite passes it to "Create" and writes it as KeyType.
        /// </summary>
        private const string WEB_SERVER_SCHEMA = "IIsWebServer";

        private const int MD_AUTH_ANONYMOUS = 1;
        private const int MD_AUTH_BASIC = 2;
        private const int MD_AUTH_NT = 4;

        private const int MD_DIRBROW_SHOW_DATE = 2;
        private const int MD_DIRBROW_SHOW_TIME = 4;
        private const int MD_DIRBROW_SHOW_SIZE = 8;
        private const int MD_DIRBROW_SHOW_EXTENSION = 16;
        private const int MD_DIRBROW_LONG_DATE = 32;
        private const int MD_DIRBROW_LOADDEFAULT = 0x40000000;
        /// <summary>
        /// Declared uint because 0x80000000 is above int.MaxValue and cannot be an int constant.
        /// </summary>
        private const uint MD_DIRBROW_ENABLED = 0x80000000;

        /// <summary>
        /// Access flags are single bits that combine by addition. For example, MD_ACCESS_READ (1)
        /// plus MD_ACCESS_SCRIPT (0x200 = 512) gives the 513 that both create methods write as
        /// AccessFlags.
        /// </summary>
        private const int MD_ACCESS_READ = 1;
        private const int MD_ACCESS_WRITE = 2;
        private const int MD_ACCESS_EXECUTE = 0x4;
        private const int MD_ACCESS_SOURCE = 0X10;
        private const int MD_ACCESS_SCRIPT = 0x200;
        private const int MD_ACCESS_NO_REMOTE_WRITE = 0x00000400;
        private const int MD_ACCESS_NO_REMOTE_READ = 0x00001000;
        private const int MD_ACCESS_NO_REMOTE_EXECUTE = 0x00002000;
        private const int MD_ACCESS_NO_REMOTE_SCRIPT = 0x00004000;
        #endregion

        #region IIisManager Members

        /// <summary>
        /// Only one branch runs: empty arguments, then an existing name, then creation. A failure
        /// in either of the first two returns -1 before anything is created.
        /// </summary>
        public int CreateWebSite(out string message, string WebSiteName, string PhysicalPath)
        {
            message = string.Empty;
            int retCode = 1;

            if (string.IsNullOrEmpty(WebSiteName) || string.IsNullOrEmpty(PhysicalPath))
            {
                message = "Invalid parameters";
                retCode = -1;
            }

            // Check to see if the web site already exist...
            else if (GetWebServerPathByName(out message, WebSiteName) != null)
            {
                // A non-null path means a site with this ServerComment already exists in some
                // casing. If the lookup itself threw, it returns null with its error left in
                // message, and creation goes ahead.
                message = "Web site with such name is already exists";
                retCode = -1;
            }
            else
            {
                try
                {
                    // Remove trailing backslash
                    if (PhysicalPath.EndsWith("/") || PhysicalPath.EndsWith("\\"))
                    {
                        // Only one trailing separator is stripped: "D:\web\" becomes "D:\web", but
                        // "D:\web\\" still ends with one.
                        PhysicalPath = PhysicalPath.Remove(PhysicalPath.Length - 1, 1);
                    }

                    // Make sure that the physical directory exists, if not create it
                    if (!Directory.Exists(PhysicalPath))
                    {
                        // CreateDirectory also creates any missing parent folders.
                        Directory.CreateDirectory(PhysicalPath);
                    }

                    // Gets the Web sites
                    DirectoryEntry tmpws = new DirectoryEntry("IIS://" + MACHINE_NAME + "/w3svc");

                    // Just some variables
                    int next_server_number = 1;

                    // Find the next server number
                    int tmp_number;
                    // The new site id is one above the highest numeric id, not the first gap. With
                    // sites 1, 2 and 5 the loop ends at 6; with no sites it stays 1.
                    foreach (DirectoryEntry e in tmpws.Children)
                    {
                        if (e.SchemaClassName == WEB_SERVER_SCHEMA)
                        {
                            // A site entry whose name is not a number makes Convert.ToInt32 throw,
                            // and the catch turns that into -1 before any site is created.
                            tmp_number = Convert.ToInt32(e.Name);

                            // If greater than next_server_number, then set next_server_number to this number
                            if (tmp_number >= next_server_number)
                            {
                                next_server_number = tmp_number + 1;
                            }
                        }
                    }

                    #region create site
                    // "Create" makes a web server entry under w3svc named by the computed number;
                    // its properties are not stored until SetInfo runs.
                    DirectoryEntry newsite = (DirectoryEntry)tmpws.Invoke("Create", new object[] { WEB_SERVER_SCHEMA, next_server_number });

                    // Configure the site
                    newsite.Invoke("Put", new object[] { "ServerComment", WebSiteName });
                    newsite.Invoke("Put", new object[] { "KeyType", WEB_SERVER_SCHEMA });
                    // Binding ":80:" means any address, port 80 and no host header; SecureBindings
                    // below does the same for port 443.
                    newsite.Invoke("Put", new object[] { "ServerBindings", ":80:" });
                    newsite.Invoke("Put", new object[] { "ServerState", 2 }); // Start server

                    // Set Front Page Web
                    newsite.Invoke("Put", new object[] { "FrontPageWeb", 1 });
                    #endregion
                    #region setting default doc
                    // Site-level default document; the root directory below sets its own list.
                    newsite.Invoke("Put", new object[] { "DefaultDoc", "Default.aspx" });
                    #endregion
                    #region secure
                    // Configure the secure part of the site
                    newsite.Invoke("Put", new object[] { "SecureBindings", ":443:" });
                    #endregion

                    // Automatically start on reboot
                    // 1=auto, 0=manual
                    newsite.Invoke("Put", new object[] { "ServerAutoStart", 1 });

                    // Optimize IIS for how many connections?
                    // 1="Less than 10,000 connections", 2="Less than 100,000 connections", 3="More than 100,000 connections"
                    newsite.Invoke("Put", new object[] { "ServerSize", 1 });

                    // Save changes so far to be able to create IIS://localhost/SchemaClassName/ROOT
                    newsite.Invoke("SetInfo", new object[0]);

                    // The root directory must be named "Root", because GetWebServerPathByName and
                    // GetWebSiteList build paths as the site path plus "/Root".
                    DirectoryEntry oRootVirDir = newsite.Children.Add("Root", "IISWebVirtualDir");

                    #region properties
                    oRootVirDir.Properties["AppIsolated"][0] = 2;
                    // Path gets the trimmed PhysicalPath. AppRoot below reuses the same id, so
                    // site 6 gets "/LM/W3SVC/6/Root", which must match the number given to Create.
                    oRootVirDir.Properties["Path"][0] = PhysicalPath;
                    // 513 is MD_ACCESS_READ (1) plus MD_ACCESS_SCRIPT (512).
                    oRootVirDir.Properties["AccessFlags"][0] = 513;

                    // Set the AppRoot
                    oRootVirDir.Properties["AppRoot"][0] = "/LM/W3SVC/" + next_server_number + "/Root";

                    // This is the name that gets displayed in IIS Management Console
                    oRootVirDir.Properties["AppFriendlyName"][0] = "JaldetiaKBRoot";

                    oRootVirDir.Properties["DefaultDoc"][0] = "default.asp, default.aspx";
                    oRootVirDir.Properties["AspEnableParentPaths"][0] = true;
                    oRootVirDir.Properties["AspAllowSessionState"][0] = true;
                    oRootVirDir.Properties["FrontPageWeb"][0] = 1;


                    // The root directory is committed before the site. The site entry was already
                    // stored by SetInfo, so the child has a saved parent.
                    oRootVirDir.CommitChanges();
                    newsite.CommitChanges();

                    oRootVirDir.Close();
                    newsite.Close();

                    #endregion
                    // On success any earlier message text is replaced.
                    message = "Web site is created";
                }
                catch (Exception ex)
                {
                    // Appending keeps any error text the name lookup left in message, so a failed
                    // lookup followed by a failed create reports both.
                    message = message + " " + ex.Message;
                    retCode = -1;
                }


            }

            return retCode;
        }

        /// <summary>
        /// Finds the parent site's root path, trims the path, ensures the folder exists and removes
        /// a same-named directory. It then adds the new entry, sets its properties, makes it an
        /// application with AppCreate2, and commits the child before the parent.
        /// </summary>
        public int CreateVirualDirectory(out string message, string VirtualDirectoryName, string ParentSite, string PhysicalPath)
        {
            message = string.Empty;
            int retCode = 1;

            if (string.IsNullOrEmpty(VirtualDirectoryName) || string.IsNullOrEmpty(ParentSite) || string.IsNullOrEmpty(PhysicalPath))
            {
                message = "Invalid parameters";
                retCode = -1;
            }
            else
            {
                string TargetParentSite = GetWebServerPathByName(out message, ParentSite);
                if (TargetParentSite != null)
                {
                    #region formatting path
                    if (PhysicalPath.EndsWith("/") || PhysicalPath.EndsWith("\\"))
                    {
                        PhysicalPath = PhysicalPath.Remove(PhysicalPath.Length - 1, 1);
                    }
                    #endregion

                    try
                    {
                        if (!Directory.Exists(PhysicalPath))
                        {
                            Directory.CreateDirectory(PhysicalPath);
                        }

                        DirectoryEntry parentSite = new DirectoryEntry(TargetParentSite);
                        // RefreshCache loads the entry's properties from the metabase. A bad path
                        // fails here and is caught.
                        parentSite.RefreshCache();

                        // Delete the virtual directory if it exists
                        DeleteVirtualDirectory(out message, VirtualDirectoryName, TargetParentSite);

                        // Creation continues whatever the delete returned. Its message is kept
                        // only until the lines below overwrite it.
                        DirectoryEntry vDir = parentSite.Children.Add(VirtualDirectoryName, "IIsWebVirtualDir");

                        // Makes the IIS Management Console refresh on the site level
                        vDir.CommitChanges();

                        // Set AppFriendlyName - this makes the virtual directory an Application in IIS
                        // This is also how the IIS Management Console makes a app
                        vDir.Properties["Path"].Value = PhysicalPath;
                        // These values follow the first CommitChanges and are stored by the second
                        // one below.
                        vDir.Properties["AspEnableParentPaths"].Value = true;
                        vDir.Properties["AspAllowSessionState"].Value = true;
                        vDir.Properties["AppFriendlyName"].Value = "JaldetiaKB";

                        // 5 Anonymous and Read
                        vDir.Properties["AuthFlags"].Value = 5;
                        vDir.Properties["DefaultDoc"].Value = "default.asp, default.aspx";

                        // Read and Script
                        vDir.Properties["AccessFlags"].Value = 513;

                        vDir.Invoke("AppCreate2", new object[] { 0 });   // 0 = Low, 1 = Medium, 2 = high                                              

                        // The second commit saves Path, the ASP settings and the application; the
                        // parent is committed after it.
                        vDir.CommitChanges();
                        parentSite.CommitChanges();

                        vDir.Close();
                        parentSite.Close();

                        message = "Virtual dir is created";
                    }
                    catch (Exception ex)
                    {
                        // Here message becomes only the exception text, unlike CreateWebSite,
                        // which appends.
                        message = ex.Message;
                        retCode = -1;
                    }
                }
                else
                {
                    // Keeps the lookup's error text if it failed with an exception; a plain
                    // not-found gets the default text.
                    if (string.IsNullOrEmpty(message))
                    {
                        message = "Cannot get web site path";
                    }
                    retCode = -1;
                }
            }

            return retCode;
        }

        /// <summary>
        /// Builds one row per site, holding the ServerComment, the site's metabase path and the
        /// Path of its Root directory.
        /// </summary>
        public DataView GetWebSiteList(out string message)
        {
            message = string.Empty;
            DataView dv;
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("Name", typeof(string)));
            dt.Columns.Add(new DataColumn("IISPATH", typeof(string)));
            dt.Columns.Add(new DataColumn("Physical Path", typeof(string)));
            DataRow dr;


            string tmpl = "IIS://" + MACHINE_NAME + "/w3svc";
            try
            {
                DirectoryEntry tmpn = new DirectoryEntry(tmpl);
                DirectoryEntry virtualDir;
                // Gets Servers http
                foreach (DirectoryEntry e in tmpn.Children)
                {
                    if (e.SchemaClassName == WEB_SERVER_SCHEMA)
                    {
                        // Each site's Root entry is opened only to read its Path property.
                        virtualDir = new DirectoryEntry(e.Path + "/Root");

                        // Add columnns to datatable
                        dr = dt.NewRow();
                        // A site without ServerComment, or a root without Path, gives a null Value
                        // whose ToString throws. The whole list then becomes null with message
                        // set, instead of that one row being skipped.
                        dr["Name"] = e.Properties["ServerComment"].Value.ToString();
                        // The column was added as "IISPATH". DataRow name lookup falls back to a
                        // case-insensitive match, so "IIsPath" fills that column.
                        dr["IIsPath"] = e.Path;
                        dr["Physical Path"] = virtualDir.Properties["Path"].Value.ToString();

                        dt.Rows.Add(dr);
                    }
                }
                dv = new DataView(dt);
            }
            catch (Exception ex)
            {
                message = ex.Message;
                dv = null;
            }

            // null on failure, with the reason in message.
            return dv;

        }

        /// <summary>
        /// WebSitePath is a full metabase path, such as the "/Root" path from
        /// GetWebServerPathByName. A missing directory still returns 1.
        /// </summary>
        public int DeleteVirtualDirectory(out string message, string VirtualDirectoryName, string WebSitePath)
        {
            message = string.Empty;
            int retCode = 1;

            try
            {
                DirectoryEntry website = new DirectoryEntry(WebSitePath);
                // Looks for a child with this name whose schema class equals the WebSitePath
                // entry's own class.
                DirectoryEntry vir_dir = website.Children.Find(VirtualDirectoryName, website.SchemaClassName);

                // Nothing to remove, so only the handle is closed.
                if (vir_dir == null)
                {
                    website.Close();
                }
                else
                {
                    // The removal is stored by committing the parent.
                    website.Children.Remove(vir_dir);
                    website.CommitChanges();
                    website.Close();
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                retCode = -1;
            }

            return retCode;
        }

        /// <summary>
        /// Deletes the first site whose ServerComment matches the name, ignoring case, together
        /// with everything under it. When no site matches, it still returns 1 with an empty
        /// message.
        /// </summary>
        public int DeleteWebSite(out string message, string WebSiteName)
        {
            message = string.Empty;
            int retCode = 1;

            string path = "IIS://" + MACHINE_NAME + "/w3svc";
            try
            {
                DirectoryEntry w3svc = new DirectoryEntry(path);

                foreach (DirectoryEntry e in w3svc.Children)
                {
                    // Both sides are upper-cased before comparing. A null WebSiteName or a missing
                    // ServerComment throws, and the catch returns -1.
                    if (e.SchemaClassName == WEB_SERVER_SCHEMA && (e.Properties["ServerComment"].Value).ToString().ToUpper().CompareTo(WebSiteName.ToUpper()) == 0)
                    {
                        // DeleteTree removes the entry and all its children. The break stops at
                        // the first match and leaves the changed collection alone.
                        e.DeleteTree();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                retCode = -1;
            }

            return retCode;
        }

        public string GetWebServerPathByName(out string message, string WebServerName)
        {
            message = string.Empty;
            string result = null;

            string path = "IIS://" + MACHINE_NAME + "/w3svc";
            try
            {
                DirectoryEntry w3svc = new DirectoryEntry(path);

                foreach (DirectoryEntry e in w3svc.Children)
                {
                    if (e.SchemaClassName == WEB_SERVER_SCHEMA && (e.Properties["ServerComment"].Value).ToString().ToUpper().CompareTo(WebServerName.ToUpper()) == 0)
                    {
                        result = e.Path + "/Root";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // result stays null; only message tells an error apart from a missing site.
                message = ex.Message;
            }

            return result;
        }
        #endregion
    }
}
