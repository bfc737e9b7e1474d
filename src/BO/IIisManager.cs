namespace Jaldetia.Configurator.BO
{
    using System.Data;

    /// <summary>
    /// The web server work WebServer hands to the IIS strategy it picks (IisSix or IisSeven).
    /// </summary>
    public interface IIisManager
    {
        int CreateWebSite(out string message, string WebSiteName, string PhysicalPath);
        int CreateVirualDirectory(out string message, string VirtualDirectoryName, string ParentSite, string PhysicalPath);
        DataView GetWebSiteList(out string message);
    }
}
