using System.IO;

using Jaldetia.Configurator.Utils;
using Jaldetia.Configurator.BO;
using Jaldetia.Configurator.DB;

namespace Jaldetia.Configurator.Release
{
    /// <summary>
    /// Applies signed report SQL script releases.
    /// </summary>
    public class ReportsReleaseHandler : BaseReleaseHandler
    {
        JaldetiaSQLScriptRelease _tds = null;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportsReleaseHandler"/> class.
        /// </summary>
        /// <param name="co">The co.</param>
        public ReportsReleaseHandler(Connectron co)
        {
            // _co and _defaultExt come from the base class. Releases default to the gz extension.
            this._co = co;
            this._defaultExt = "gz";
        }
        
        /// <summary>
        /// Applies the release.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="row">The row.</param>
        /// <param name="destDirectory">The dest directory.</param>
        /// <returns></returns>
        public override int ApplyRelease(out string message, TdsRelease.ReleaseRow row, string destDirectory)
        {
            message = string.Empty;

            return this.ReplaceJaldetiaReports(out message, row, destDirectory);
        }

        private int ReplaceJaldetiaReports(out string message, TdsRelease.ReleaseRow row, string destDirectory)
        { 
            message = string.Empty;
            int result = RecordStatus.Error;

            string theReleaseFile = string.Empty;
            // On failure, the out value holds the error text, not a file path.
            result = this.CopyBinaryFromJaldetia(out theReleaseFile, row.Payload, string.Empty, destDirectory);
            if (result == RecordStatus.Error)
            {
                message = theReleaseFile;
                return result;
            }
            message = string.Empty;
            // A null or empty result counts as a failed decompression.
            string sRelease = FileCompressionUtil.DecompressTextFile(out message, theReleaseFile);
            if (string.IsNullOrEmpty(sRelease))
            {
                message = string.Format("Error inflating release file: {0}", message);
                return RecordStatus.Error;
            }
            // Validation also loads _tds, so it has to run before the loop below.
            result = this.ValidateReleaseString(out message, sRelease);
            if (result != RecordStatus.Success)
            {
                return result;
            }
            // We've validated the file checksum so 
            // we're cool running it.
            return this.RunScripts(out message);
        }

        /// <summary>
        /// Runs the validated pack's scripts on the handler's connection.
        /// </summary>
        internal int RunScripts(out string message)
        {
            message = string.Empty;
            int result;
            DbUtils _dUtil = new DbUtils(this._co);
            string script;
            // Scripts run in row order, each through ExecuteSqlScript with true passed as its last
            // argument. A failure stops the rest, but scripts that already ran stay applied.
            foreach (JaldetiaSQLScriptRelease.ReleaseRow aRow in _tds.Release.Rows)
            {
                script = aRow.SQLScript;
                result = _dUtil.ExecuteSqlScript(out message, script, true);
                if(result != RecordStatus.Success)
                {
                    return result;
                }
            }
            return RecordStatus.Success;
        }

        /// <summary>
        /// Validates the release string.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="sRelease">The s release.</param>
        /// <returns></returns>
        internal int ValidateReleaseString(out string message, string sRelease)
        {
            message = string.Empty;
            StringReader sr = new StringReader(sRelease);
            this._tds = new JaldetiaSQLScriptRelease();
            // ReadXml fills the typed dataset. Input that does not fit its schema throws, and
            // nothing here catches it.
            _tds.ReadXml(sr);

            return SecurityUtil.ValidateRelease(out message, _tds);


        }
         
    }
}
