/*
 * Tests WebServer's IIS operations from a working folder entered through Hosts.EnterWorkingFolder.
 * The first test uses that folder's path to read applicationHost.config back. It creates a site
 * and an application, then checks both the site list and the written config. The second test stops
 * and starts IIS, registers a DLL and deletes a service, then empties PATH to show the error when
 * sc.exe can't be found.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Jaldetia.Configurator.BO;
using Xunit;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// WebServer against the IIS stand-ins, from a working folder that holds them.
    /// </summary>
    public class WebServerTests
    {
        [Fact]
        public void CreatesASiteAndAnApplicationUnderIt_AndRefusesAMissingSite()
        {
            string folder = Hosts.EnterWorkingFolder();
            string physical = TempFolder.Create();
            string message;
            WebServer ws = new WebServer();
            // The site comes first, because the application below is added under it by name.
            Assert.Equal(1, ws.CreateWebSite(out message, "Jaldetia", physical));
            Assert.Equal(1, ws.CreateVirualDirectory(out message, "kb", "Jaldetia", Path.Combine(physical, "app")));

            // A fresh WebServer reads the list back, and Single requires exactly one site in this
            // folder.
            DataRow site = new WebServer().GetWebSiteList(out message).Table.Rows.Cast<DataRow>().Single();
            Assert.Equal("Jaldetia", site["Name"]);
            Assert.Equal("/", site["IISPATH"]);
            Assert.Equal(physical, site["Physical Path"]);

            XDocument config = XDocument.Load(Path.Combine(folder, @"inetsrv/config/applicationHost.config"));
            // The application just added is the last application element in the config.
            Assert.Equal("/kb", config.Descendants("application").Last().Attribute("path").Value);
            Assert.Equal("JaldetiaClassicAppPool", config.Descendants("application").Last().Attribute("applicationPool").Value);
            // Its pool runs the Classic pipeline, and the site's location element turns on ASP
            // parent paths.
            Assert.Equal("Classic", config.Descendants("applicationPools").Single().Element("add").Attribute("managedPipelineMode").Value);
            Assert.Equal("true", config.Descendants("location").Single().Descendants("asp").Single().Attribute("enableParentPaths").Value);

            // An unknown site name fails with -1 and an error message naming the IIS site step.
            Assert.Equal(-1, ws.CreateVirualDirectory(out message, "kb", "NoSuchSite", physical));
            Assert.StartsWith("Could not create application under iis site", message);
        }

        [Fact]
        public void StopsAndStartsIisAndRegistersDlls()
        {
            Hosts.EnterWorkingFolder();
            string message;
            Assert.Equal(1, WebServer.StopIIS(out message));
            Assert.Contains("successfully stopped", message);
            Assert.Equal(1, WebServer.StartIIS(out message));
            Assert.Contains("successfully started", message);

            string dll = Path.Combine(TempFolder.Create(), "kb.dll");
            File.WriteAllText(dll, "dll");
            Assert.Equal(1, WebServer.RegisterDLL(out message, dll));
            Assert.Equal(1, WebServer.DeleteService(out message, "Jaldetia.SchedulerService"));

            // Without sc.exe on PATH the deletion can't start, and says so.
            string path = Environment.GetEnvironmentVariable("PATH");
            // PATH is pointed at an empty folder to hide sc.exe. The finally block restores it,
            // since the variable is process-wide and later tests need their tools.
            Environment.SetEnvironmentVariable("PATH", TempFolder.Create());
            try
            {
                Assert.Equal(-1, WebServer.DeleteService(out message, "Jaldetia.SchedulerService"));
                Assert.Equal("Cannot find the specified file", message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
