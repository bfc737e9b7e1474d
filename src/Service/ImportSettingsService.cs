/*
 * Imports settings and files from an older installation into a given instance. PerformImport
 * checks the old root path, wraps it in an OldJaldetiaInstance, copies the three export flags onto
 * it, and asks the target instance to import from it. It returns 1 on success and -1 on any
 * failure, with the reason in message and the log.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Reflection;
using Jaldetia.Configurator.BO;

using log4net;
using log4net.Config;

namespace Jaldetia.Configurator.Service
{
    public class ImportSettingsService
    {
        protected static readonly ILog Log =
                   LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Kept on the service between calls, and replaced by each PerformImport that gets past the
        /// root check.
        /// </summary>
        private OldJaldetiaInstance _oldJaldetiaInstance;

        public int PerformImport(out string message, 
            string oldJaldetiaRoot,
            JaldetiaInstance jaldetiaInstance, 
            bool settigns, 
            bool files,
            bool overwrite)
        {
            message = String.Empty;
            // This reads jaldetiaInstance before the checks below, so a null instance throws
            // instead of returning -1.
            Log.InfoFormat("Begin import from {0} to {1}", oldJaldetiaRoot, jaldetiaInstance.JaldetiaRoot);
            // Only null or empty is rejected here; a whitespace or wrong path is left to the
            // IsValid check below.
            if (String.IsNullOrEmpty(oldJaldetiaRoot))
            {
                message = String.Format("Invalid jaldetia Root: {0}", oldJaldetiaRoot);
                Log.Error(message);
                return -1;
            }
            // Create an instance of OldJaldetiaInstance which will read the old files for details
            _oldJaldetiaInstance = new OldJaldetiaInstance(oldJaldetiaRoot);
            if (!_oldJaldetiaInstance.IsValid)
            {
                message = String.Format("Old Jaldetia Root path appears to be invalid: {0}", oldJaldetiaRoot);
                Log.Error(message);
                return -1;
            }
            _oldJaldetiaInstance.ExportFiles = files;
            _oldJaldetiaInstance.ExportSettings = settigns;
            _oldJaldetiaInstance.ExportOverwrite = overwrite;
            int ret = jaldetiaInstance.ImportSettings(out message, _oldJaldetiaInstance);

            // Zero or any negative result counts as failure, and the target's message is wrapped
            // with a prefix.
            if (ret < 1)
            {
                message = string.Format("Cound not complete import process: {0}", message);
                Log.Error(message);
                return -1;
            }
            return 1;
        }
    }

}
