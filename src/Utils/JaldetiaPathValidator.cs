/*
 * Checks whether a directory holds a Jaldetia installation and records, in static fields shared by
 * every caller, where the ASP include file and the HTML template directory are. The int overload
 * searches the tree recursively through findCoreFile, which sets those fields as a side effect of
 * each match, while the bool overloads test fixed relative paths under the root. Fields are
 * overwritten only when something is found, so the properties reflect whichever check last
 * succeeded and should be read right after it.
 */
using System;
using System.IO;

namespace Jaldetia.Configurator.Utils {
    /// <summary>
    /// Validates that the user defined directory is a valid Jaldetia directory
    /// </summary>
    public class JaldetiaPathValidator {
        #region Fields
        private static string _coreFilename = "common_inc.asp";
        private static string _configAspIncludeFilePath = String.Empty;
        private static string _coreHtmlFilename = "admin.htm";
        /// <summary>
        /// Matched as a substring of the directory path, not as a whole folder name.
        /// </summary>
        private static string _expectedHtmlTemplateDirectory = "app";
        private static string _configHtmlTemplateFileDirectory = String.Empty;
        #endregion

        #region Constructors
        public JaldetiaPathValidator() { }
        #endregion

        #region Properties
        public static string AspIncludeFilePath {
            get { return _configAspIncludeFilePath; }
        }

        public static string CoreFileName {
            get { return _coreFilename; }
        }

        public static string HtmlTemplateFileDirectory {
            get { return _configHtmlTemplateFileDirectory; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Determines if the user has selected a valid Jaldetia directory 
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="directory">The directory.</param>
        public static int IsValidJaldetiaPath(out string message, string directory) {
            int returnValue = -1;
            message = string.Empty;
            string resultText = string.Empty;

            DirectoryInfo directoryInfo = new DirectoryInfo(directory);
            // Returns 2 only when both core files are found; every other outcome keeps -1.
            if (directoryInfo.Exists) {

                // On a match the message holds the full path of common_inc.asp, and it stays empty
                // when that file is missing.
                message = findCoreFile(directory, _coreFilename);
                if (message != String.Empty) {
                    // Searched again from the same root; a hit also sets the static template
                    // directory.
                    resultText = findCoreFile(directory, _coreHtmlFilename);
                    if (resultText != String.Empty) {
                        returnValue = 2;
                    }
                }

            }
            else {
                // The message is the only failure text; a missing core file leaves -1 with an
                // empty or path-valued message.
                message = "Directory " + directory + " not found";
                returnValue = -1;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns true when app\inc exists and app\Web.config does not, and only then sets the
        /// static include and template paths; a false result leaves earlier values in place.
        /// </summary>
        public static bool IsValidJaldetiaPath(string jaldetiaRoot) {
            bool jaldetia4Dot3OrHigher = false;
            string aspIncludeDirectory = Path.Combine(jaldetiaRoot, @"app\inc");
            string aspIncludeFilePath = Path.Combine(aspIncludeDirectory, CoreFileName);
            string webConfigPath = Path.Combine(jaldetiaRoot, @"app\Web.config");


            // Both paths are built with backslash separators, so the relative parts are
            // Windows-style.
            if (Directory.Exists(aspIncludeDirectory) && !File.Exists(webConfigPath)) {
                jaldetia4Dot3OrHigher = true;

                _configAspIncludeFilePath = aspIncludeFilePath;
                // Set together with the include path, and only on success.
                _configHtmlTemplateFileDirectory = Path.Combine(jaldetiaRoot, @"app\admin\virtual\templates");
            }
            return jaldetia4Dot3OrHigher;
        }

        /// <summary>
        /// Unlike IsValidJaldetiaPath, this requires app\Web.config to be present, along with the
        /// include folder and the XSL template.
        /// </summary>
        public static bool IsValid43JaldetiaRoot(string jaldetiaRoot) {
            string aspIncludeDirectory = Path.Combine(jaldetiaRoot, @"app\inc");
            string xslFilePath = Path.Combine(jaldetiaRoot, @"code_templates\common_inc_template.xsl");
            string webConfigPath = Path.Combine(jaldetiaRoot, @"app\Web.config");

            // All three must exist; a missing Web.config alone makes this false while
            // IsValidJaldetiaPath(string) could be true.
            if (Directory.Exists(aspIncludeDirectory) && File.Exists(xslFilePath) && File.Exists(webConfigPath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Depth-first search: files in the current directory are checked before any subdirectory,
        /// and the first match ends the search and is returned; an empty string means no match
        /// anywhere below.
        /// </summary>
        private static string findCoreFile(string directory, string fileToFind) {
            string returnValue = string.Empty;
            FileInfo fileInfo;

            foreach (string filename in Directory.GetFiles(directory)) {
                fileInfo = new FileInfo(filename);
                // Name comparison is case-sensitive.
                if (fileInfo.Name.Equals(fileToFind)) {
                    // An .asp match records the include path; any other match counts only when its
                    // directory path contains "app", which then becomes the template directory.
                    if (fileInfo.Extension == ".asp") {
                        _configAspIncludeFilePath = filename;
                        returnValue = filename;
                        break;
                    }
                    else {
                        if (fileInfo.DirectoryName.IndexOf(_expectedHtmlTemplateDirectory) >= 0) {
                            _configHtmlTemplateFileDirectory = fileInfo.DirectoryName;
                            returnValue = filename;
                            break;
                        }
                    }
                }
            }

            foreach (string subDirectory in Directory.GetDirectories(directory)) {
                // Stops descending as soon as a match is found in this directory or an earlier
                // subdirectory.
                if (returnValue != string.Empty) {
                    break;
                }
                returnValue = findCoreFile(subDirectory, fileToFind);
            }

            return returnValue;
        }
        #endregion
    }
}
