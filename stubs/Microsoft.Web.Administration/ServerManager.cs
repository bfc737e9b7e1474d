// Stand-in for IIS's Microsoft.Web.Administration (IIS is a host program these machines lack).
// It keeps what IisSeven sets up -- sites with their bindings, applications, physical paths and
// pools, application pools, and configuration sections by location -- in an applicationHost.config
// XML file under %System%\inetsrv\config: read when a ServerManager is made, written by
// CommitChanges. Only the members the configurator calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        private readonly string _path;
        private readonly XmlDocument _doc;

        public ServerManager()
        {
            _path = Path.Combine(Path.Combine(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.System), "inetsrv"), "config"), "applicationHost.config");
            _doc = Load(_path);
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(Host("sites")); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(Host("applicationPools")); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(_doc);
        }

        /// <summary>
        /// Writes this manager's changes; what another manager committed meanwhile is kept, as
        /// nothing here removes an element.
        /// </summary>
        public void CommitChanges()
        {
            XmlDocument onDisk = Load(_path);
            // Changes are merged into the file as it is now, matching elements by tag and by their
            // name, path and bindingInformation attributes, whereas IIS refuses to commit over a
            // file that another program has changed since it was read.
            Merge(_doc.DocumentElement, onDisk.DocumentElement);
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            onDisk.Save(_path);
        }

        public void Dispose()
        {
        }

        private XmlElement Host(string name)
        {
            return Configuration.Child(Configuration.Child(_doc.DocumentElement, "system.applicationHost", null), name, null);
        }

        private static XmlDocument Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(path))
            {
                doc.Load(path);
            }
            else
            {
                // A missing applicationHost.config gives an empty configuration here, unlike IIS,
                // whose ServerManager fails when it cannot read that file.
                doc.LoadXml("<configuration />");
            }
            return doc;
        }

        private static void Merge(XmlElement from, XmlElement into)
        {
            foreach (XmlAttribute a in from.Attributes)
            {
                into.SetAttribute(a.Name, a.Value);
            }
            foreach (XmlNode node in from.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                XmlElement match = null;
                foreach (XmlNode candidate in into.ChildNodes)
                {
                    XmlElement other = candidate as XmlElement;
                    if (other != null && other.Name == child.Name && SameKey(child, other))
                    {
                        match = other;
                        break;
                    }
                }
                if (match == null)
                {
                    match = (XmlElement)into.AppendChild(into.OwnerDocument.CreateElement(child.Name));
                }
                Merge(child, match);
            }
        }

        private static bool SameKey(XmlElement a, XmlElement b)
        {
            foreach (string key in new string[] { "name", "path", "bindingInformation" })
            {
                if (a.GetAttribute(key) != b.GetAttribute(key))
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Configuration
    {
        private readonly XmlDocument _doc;

        internal Configuration(XmlDocument doc)
        {
            _doc = doc;
        }

        public ConfigurationSection GetSection(string sectionPath)
        {
            return GetSection(sectionPath, null);
        }

        /// <summary>
        /// A section for a location lives under the root's location element of that path.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XmlElement parent = _doc.DocumentElement;
            if (!string.IsNullOrEmpty(locationPath))
            {
                parent = Child(parent, "location", locationPath);
            }
            foreach (string part in sectionPath.Split('/'))
            {
                // Any section path is accepted and its elements are created on demand, unlike IIS,
                // which throws for a section its schema does not define.
                parent = Child(parent, part, null);
            }
            return new ConfigurationSection(parent);
        }

        internal static XmlElement Child(XmlElement parent, string name, string path)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e != null && e.Name == name && (path == null || e.GetAttribute("path") == path))
                {
                    return e;
                }
            }
            XmlElement created = parent.OwnerDocument.CreateElement(name);
            if (path != null)
            {
                created.SetAttribute("path", path);
            }
            return (XmlElement)parent.AppendChild(created);
        }
    }

    public class ConfigurationElement
    {
        internal readonly XmlElement Element;

        internal ConfigurationElement(XmlElement element)
        {
            Element = element;
        }

        public object this[string attributeName]
        {
            // Values come back as the stored strings, and an unset attribute gives null, unlike
            // IIS, which returns typed values and the schema's defaults.
            get { return Element.HasAttribute(attributeName) ? Element.GetAttribute(attributeName) : null; }
            // Any value is written as text, with booleans lowercased; IIS checks the value against
            // the attribute's schema type instead.
            set { Element.SetAttribute(attributeName, value is bool ? value.ToString().ToLowerInvariant() : Convert.ToString(value)); }
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XmlElement element) : base(element)
        {
        }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Element);
        }
    }

    public class ConfigurationElementCollection : ConfigurationElement
    {
        internal ConfigurationElementCollection(XmlElement element) : base(element)
        {
        }

        public ConfigurationElement CreateElement(string elementTagName)
        {
            return new ConfigurationElement(Element.OwnerDocument.CreateElement(elementTagName));
        }

        public ConfigurationElement Add(ConfigurationElement element)
        {
            // No duplicate-key check is made here, whereas IIS throws when an entry with the same
            // key is already in the collection.
            Element.AppendChild(element.Element);
            return element;
        }
    }

    public class SiteCollection : IEnumerable<Site>
    {
        private readonly XmlElement _sites;

        internal SiteCollection(XmlElement sites)
        {
            _sites = sites;
        }

        /// <summary>
        /// The site of that name, or null.
        /// </summary>
        public Site this[string name]
        {
            get
            {
                foreach (Site site in this)
                {
                    if (site.Name == name)
                    {
                        return site;
                    }
                }
                return null;
            }
        }

        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            XmlDocument doc = _sites.OwnerDocument;
            XmlElement site = doc.CreateElement("site");
            site.SetAttribute("name", name);
            site.SetAttribute("id", (_sites.ChildNodes.Count + 1).ToString());
            XmlElement binding = (XmlElement)Configuration.Child(Configuration.Child(site, "bindings", null), "binding", null);
            binding.SetAttribute("protocol", bindingProtocol);
            binding.SetAttribute("bindingInformation", bindingInformation);
            _sites.AppendChild(site);
            Site created = new Site(site);
            created.Applications.Add("/", physicalPath);
            return created;
        }

        public IEnumerator<Site> GetEnumerator()
        {
            foreach (XmlNode node in _sites.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e != null && e.Name == "site")
                {
                    yield return new Site(e);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Site
    {
        private readonly XmlElement _site;

        internal Site(XmlElement site)
        {
            _site = site;
        }

        public string Name
        {
            get { return _site.GetAttribute("name"); }
        }

        public ApplicationDefaults ApplicationDefaults
        {
            get { return new ApplicationDefaults(Configuration.Child(_site, "applicationDefaults", null)); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(_site); }
        }
    }

    public class ApplicationDefaults
    {
        private readonly XmlElement _defaults;

        internal ApplicationDefaults(XmlElement defaults)
        {
            _defaults = defaults;
        }

        public string ApplicationPoolName
        {
            get { return _defaults.GetAttribute("applicationPool"); }
            set { _defaults.SetAttribute("applicationPool", value); }
        }
    }

    public class ApplicationCollection
    {
        private readonly XmlElement _site;

        internal ApplicationCollection(XmlElement site)
        {
            _site = site;
        }

        public Application this[int index]
        {
            get { return new Application((XmlElement)_site.GetElementsByTagName("application")[index]); }
        }

        public Application Add(string path, string physicalPath)
        {
            XmlElement app = _site.OwnerDocument.CreateElement("application");
            app.SetAttribute("path", path);
            XmlElement vdir = (XmlElement)app.AppendChild(_site.OwnerDocument.CreateElement("virtualDirectory"));
            vdir.SetAttribute("path", "/");
            vdir.SetAttribute("physicalPath", physicalPath);
            _site.AppendChild(app);
            return new Application(app);
        }
    }

    public class Application
    {
        private readonly XmlElement _app;

        internal Application(XmlElement app)
        {
            _app = app;
        }

        public string Path
        {
            get { return _app.GetAttribute("path"); }
        }

        public string ApplicationPoolName
        {
            get { return _app.GetAttribute("applicationPool"); }
            set { _app.SetAttribute("applicationPool", value); }
        }

        public IList<VirtualDirectory> VirtualDirectories
        {
            get
            {
                List<VirtualDirectory> list = new List<VirtualDirectory>();
                foreach (XmlElement vdir in _app.GetElementsByTagName("virtualDirectory"))
                {
                    list.Add(new VirtualDirectory(vdir));
                }
                return list;
            }
        }
    }

    public class VirtualDirectory
    {
        private readonly XmlElement _vdir;

        internal VirtualDirectory(XmlElement vdir)
        {
            _vdir = vdir;
        }

        public string PhysicalPath
        {
            get { return _vdir.GetAttribute("physicalPath"); }
        }
    }

    public class ApplicationPoolCollection : IEnumerable<ApplicationPool>
    {
        private readonly XmlElement _pools;

        internal ApplicationPoolCollection(XmlElement pools)
        {
            _pools = pools;
        }

        public IEnumerator<ApplicationPool> GetEnumerator()
        {
            foreach (XmlNode node in _pools.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e != null && e.Name == "add")
                {
                    yield return new ApplicationPool(e.GetAttribute("name"));
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ApplicationPool
    {
        private readonly string _name;

        internal ApplicationPool(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
