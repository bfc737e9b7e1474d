using System;
using System.IO;
using System.Xml;

namespace Jaldetia.Configurator.DB
{
	/// <summary>
	/// Writes a connection string into the configuration/connectionStrings section of a .NET
	/// config file.
	/// </summary>
	public static class ConnectionStringPersister
	{
        /// <summary>
        /// Sets connectionString and providerName of the named entry in the config file at
        /// jaldetiaRoot + relativeConfigPath, adding the entry (and the section) when missing.
        /// Returns 1 on success, -1 with the reason in message otherwise.
        /// </summary>
        public static int WriteSetting(out string message, string jaldetiaRoot, string relativeConfigPath, string name, string connectionString, string providerName)
        {
            message = string.Empty;
            string configPath = Path.Combine(jaldetiaRoot, relativeConfigPath);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(configPath);

                XmlElement configuration = doc.DocumentElement;
                if (configuration == null || configuration.Name != "configuration")
                {
                    message = string.Format("No configuration element in {0}", configPath);
                    return -1;
                }

                XmlElement section = configuration["connectionStrings"];
                if (section == null)
                {
                    section = doc.CreateElement("connectionStrings");
                    configuration.AppendChild(section);
                }

                XmlElement entry = null;
                foreach (XmlNode node in section.ChildNodes)
                {
                    XmlElement add = node as XmlElement;
                    if (add != null && add.Name == "add" && add.GetAttribute("name") == name)
                    {
                        entry = add;
                        break;
                    }
                }
                if (entry == null)
                {
                    entry = doc.CreateElement("add");
                    entry.SetAttribute("name", name);
                    section.AppendChild(entry);
                }

                entry.SetAttribute("connectionString", connectionString);
                entry.SetAttribute("providerName", providerName);
                doc.Save(configPath);
            }
            catch (Exception e)
            {
                message = string.Format("Could not write connection string to {0}: {1}", configPath, e.Message);
                return -1;
            }

            return 1;
        }
	}
}
