/*
 * Exports the site's system settings to an indented XML file named common_inc.xml, placed in the
 * folder of the ASP include file, and records that file's path in the registry. Backup validates
 * the stored root path first. Only after that does it read the include-file path and the template
 * directory from JaldetiaPathValidator. It then parses the include file and four HTML templates,
 * and writeSystemSettingsTofile turns each parsed setting into one XML element.
 */
using System;
using Jaldetia.Configurator.Utils;
using Jaldetia.Configurator.FileParsing;
using System.IO;
using System.Xml;

namespace Jaldetia.Configurator
{
    /// <summary>
    /// Summary description for AspSystemSettingsToXMLFacade.
    /// </summary>
    public class AspSystemSettingsToXMLFacade
    {
        /// <summary>
        /// Root that Backup checks. It can be set here or through PathToJaldetiaRoot, and Backup
        /// reads it at call time.
        /// </summary>
        private string _pathToJaldetiaRoot = string.Empty;
        public AspSystemSettingsToXMLFacade(string pathToJaldetiaRoot)
        {
            _pathToJaldetiaRoot = pathToJaldetiaRoot;
        }

        /// <summary>
        /// Gets or sets the path to jaldetia root.
        /// </summary>
        /// <value>The path to jaldetia root.</value>
        public string PathToJaldetiaRoot
        {
            get { return _pathToJaldetiaRoot; }
            set { _pathToJaldetiaRoot = value; }
        }

        /// <summary>
        /// Backups the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
		public int Backup(out string message)
        {
            message = string.Empty;
            // A positive result counts as a valid path. The validator's path properties below are
            // read only after this call.
            if (JaldetiaPathValidator.IsValidJaldetiaPath(out message, PathToJaldetiaRoot) > 0)
            {
                FileInfo fi = new FileInfo(JaldetiaPathValidator.AspIncludeFilePath);
                string sPath = JaldetiaPathValidator.AspIncludeFilePath;
                string htmlDir = JaldetiaPathValidator.HtmlTemplateFileDirectory;

                // FileInfo.Directory gives the containing folder, so an include file in
                // C:\site\app gives C:\site\app\common_inc.xml. An existing file of that name is
                // overwritten.
                string outputFilePath = fi.Directory + @"\common_inc.xml";
                XmlTextWriter writer = new XmlTextWriter(outputFilePath, null );
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 3;
                writer.WriteStartDocument();
                writer.WriteComment("Created @ " + DateTime.Now);
                writer.WriteStartElement("JaldetiaSystemSettings");

                // do common_inc.asp....
                writer.WriteStartElement("ASPS");
                AspIncludeFileParser ainc = new AspIncludeFileParser(sPath);
                this.writeSystemSettingsTofile(writer, ainc);
                
                // do html templates....
                string[] stuff = {@"\admin.htm", @"\508_compliant.htm", @"\user.htm", @"\intranet.htm"};

                // The template settings land inside the same ASPS element as the include-file
                // settings, because ASPS is closed only after this loop.
                foreach (string rest in stuff)
                {
                    HtmlTemplateFileParser aHTF = new HtmlTemplateFileParser(htmlDir + rest);
                    this.writeSystemSettingsTofile(writer, aHTF);
                }

                // Closes ASPS, then the JaldetiaSystemSettings root. Close flushes the file before
                // its path is stored.
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.Close();

                RegistryUtility _rUtil = new RegistryUtility();
                _rUtil.Write("XML System Settings Path", outputFilePath);
                // On success the message carries the output path rather than a status text.
                message = outputFilePath;
            }
            else
            {
                message = "Cannot create XML system settings file.  Invalid Jaldetia path " + PathToJaldetiaRoot;
                return RecordStatus.Error;
            }
            return RecordStatus.Success;
        }

        /// <summary>
        /// Writes the system settings tofile.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="fileParser">The file parser.</param>
        private void writeSystemSettingsTofile(XmlTextWriter writer, AbstractFileParser fileParser)
        {
            // Each setting becomes an element named by the setting's Name, with SettingCode and
            // DataType attributes and the Value as its text.
            foreach (Jaldetia.Configurator.SystemSetting.IJaldetiaSystemSetting aSetting in fileParser.SystemSettings)
            {
                writer.WriteStartElement(aSetting.Name);
                writer.WriteAttributeString("SettingCode", aSetting.SettingCode);
                writer.WriteAttributeString("DataType", aSetting.DataType);
                writer.WriteValue(aSetting.Value);
                writer.WriteEndElement();
            }
        }
	}


}
