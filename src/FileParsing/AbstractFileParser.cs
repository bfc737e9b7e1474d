using System;
using System.IO;
using System.Collections.Generic;

using Jaldetia.Configurator.SystemSetting;

namespace Jaldetia.Configurator.FileParsing
{
    /// <summary>
    /// Base for parsers that fill SystemSettings from the file at Path.
    /// </summary>
    public abstract class AbstractFileParser
    {
        protected string _path = String.Empty;


        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// Created with the parser and only added to, so calling RetrieveSystemSettings again adds
        /// duplicates.
        /// </summary>
        protected List<IJaldetiaSystemSetting> _systemSettings = new List<IJaldetiaSystemSetting>();
        public List<IJaldetiaSystemSetting> SystemSettings
        {
            get { return _systemSettings; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractFileParser"/> class.
        /// </summary>
        protected AbstractFileParser()
        {}

        /// <summary>
        /// Abstract method, that requires all Classes implement this routine
        /// </summary>
        public abstract void RetrieveSystemSettings();

    }
}
