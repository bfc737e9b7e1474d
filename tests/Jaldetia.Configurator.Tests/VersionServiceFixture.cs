/*
 * Runs a VersionService on a free loopback port with a temporary data folder holding catalog.xml,
 * and lets tests publish releases into that catalogue. The constructor starts the service and then
 * writes an empty TdsRelease catalogue. Publish loads that file, appends one Release element with
 * the next ID, saves it, and copies the payload into the data folder so the service can serve it
 * under /releases/. Each test creates its own instance in a using block, so catalogues and IDs are
 * never shared, and Dispose disposes the service.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using VersionServiceStandIn;

namespace Jaldetia.Configurator.Tests
{
    /// <summary>
    /// The support service's stand-in on a free port, with a catalogue the tests fill.
    /// </summary>
    public class VersionServiceFixture : IDisposable
    {
        private readonly VersionService _service;
        /// <summary>
        /// The last ReleaseID handed out; it is pre-incremented, so IDs start at 1 and follow
        /// publish order.
        /// </summary>
        private int _nextId;

        public VersionServiceFixture()
        {
            DataFolder = TempFolder.Create();
            Port = FreePort();
            _service = new VersionService(Port, DataFolder);
            _service.Start();
            new XDocument(new XElement("TdsRelease")).Save(Catalogue);
        }

        public string DataFolder { get; private set; }

        public int Port { get; private set; }

        public string Url
        {
            get { return string.Format("http://localhost:{0}{1}", Port, VersionService.ServicePath); }
        }

        private string Catalogue
        {
            get { return Path.Combine(DataFolder, "catalog.xml"); }
        }

        public static int FreePort()
        {
            // Binding to port 0 makes the OS pick a free port, which is read back and released.
            // VersionServiceTests also uses this to build a URL where nothing listens.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Adds an enabled MSSQ release to the catalogue, its payload served beside it.
        /// </summary>
        public void Publish(string module, string type, decimal version, decimal minRelease, decimal minDb, string payloadFile)
        {
            // Reloaded from disk on each call, so earlier releases are kept.
            XDocument catalogue = XDocument.Load(Catalogue);
            catalogue.Root.Add(new XElement("Release",
                new XElement("ReleaseID", ++_nextId),
                new XElement("Name", module + " " + version),
                new XElement("Description", "Release " + version),
                new XElement("ReleaseVersion", version),
                new XElement("DatabaseTypeCode", "MSSQ"),
                new XElement("Enabled", true),
                new XElement("MinDbVersion", minDb),
                new XElement("MinReleaseVersion", minRelease),
                new XElement("ReleaseDate", "2026-01-01T00:00:00"),
                new XElement("Payload", string.Format("http://localhost:{0}/releases/{1}", Port, Path.GetFileName(payloadFile))),
                new XElement("ModuleCode", module),
                new XElement("ReleaseTypeCode", type)));
            catalogue.Save(Catalogue);
            // A missing payload file still gets a catalogue entry, and the file can be placed in
            // DataFolder later under the same name.
            if (File.Exists(payloadFile))
            {
                File.Copy(payloadFile, Path.Combine(DataFolder, Path.GetFileName(payloadFile)), true);
            }
        }

        public void Dispose()
        {
            _service.Dispose();
        }
    }
}
