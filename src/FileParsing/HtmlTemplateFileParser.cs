/*
 * Reads an .htm template and stores the text between the header markers as the value of the
 * setting that the factory maps to the file's path. The constructor does the parsing, so a new
 * instance's SystemSettings holds at most one setting, and none when the file is missing, is not
 * ".htm" or has no mapped setting.
 */
using System;
using System.IO;
using System.Text;

using Jaldetia.Configurator.Utils;
using Jaldetia.Configurator.SystemSetting;

namespace Jaldetia.Configurator.FileParsing
{
    /// <summary>
    /// Parses the header section of an HTML template file.
    /// </summary>
    internal class HtmlTemplateFileParser : AbstractFileParser
    {
        private string _beginningMarker = "<!-- Begin Header -->";
        private string _endingMarker = "<!-- End Header -->";
        
        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlTemplateFileParser"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        public HtmlTemplateFileParser(string path)
        {
            FileInfo fi = new FileInfo(path);
            // The extension test is case-sensitive, so ".HTM" or ".html" files are skipped and
            // Path stays empty.
            if (fi.Exists && fi.Extension.Equals(".htm"))
            {
                _path = path;
                RetrieveSystemSettings();
            }

        }

        /// <summary>
        /// Retrieves the system settings.
        /// </summary>
        public override void RetrieveSystemSettings()
        {
            bool capture = false;
      
            TextFileReader textFileReader = new TextFileReader(this.Path);
            SystemSettingFactory systemSettingFactory =  new SystemSettingFactory();
            IJaldetiaSystemSetting jaldetiaSystemSetting = systemSettingFactory.GetSystemSettingFromFileName(this.Path);

            // Only add system settings which are understood.
            if (jaldetiaSystemSetting != null)
            {
                StringBuilder htmlTag = new StringBuilder(1024);

                foreach (string lineRead in textFileReader)
                {
                    // Only lines strictly between the two marker lines are kept; any text sharing
                    // a line with a marker is dropped, and without an end marker capture runs to
                    // the end of the file.
                    if (capture)
                    {
                        if (lineRead.IndexOf(_endingMarker) >= 0) break;

                        // Lines are joined with no separator, so the file's line breaks do not
                        // survive in the value.
                        htmlTag.Append(lineRead);                                        
                    }
                    else 
                    {
                        if (lineRead.IndexOf(_beginningMarker) >= 0) capture = true;                        
                    }
                }

                // When the begin marker never appears, the value is an empty string and the
                // setting is still added.
                jaldetiaSystemSetting.Value = htmlTag.ToString();
                jaldetiaSystemSetting.Value = jaldetiaSystemSetting.Value.Trim();

                SystemSettings.Add(jaldetiaSystemSetting);
            }
        }
    }
}
