using System;

using Jaldetia.Configurator.DB;
using Jaldetia.Configurator.Release;
namespace Jaldetia.Configurator {
    /// <summary>
    /// Provides access to the methods that determine the set of releases
    /// that need to be applied.
    /// </summary>
    public class UpgradeManager
    {
        #region Fields
        private TdsRelease _tds;
        /// <summary>
        /// Never assigned or read in these methods.
        /// </summary>
        private decimal _codeVer = 0;
        #endregion
        #region Methods
        /// <summary>
        /// Gets the releases.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="co">The co.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="jaldetiaRoot">The jaldetia root.</param>
        /// <param name="serviceURL">The service URL.</param>
        public TdsRelease GetReleases(out string message, Connectron co, Guid instance, string jaldetiaRoot, string serviceURL)
        {
            message = string.Empty;

            return _tds;

        }

       
        /// <summary>
        /// Applies the upgrade.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="relRow">The rel row.</param>
        /// <param name="destDirectory">The dest directory.</param>
        public int ApplyUpgrade(out string message, TdsRelease.ReleaseRow relRow, string destDirectory, Connectron co)
        {
            message = String.Empty;

            if (relRow == null)
            {
                message = "Release row is empty.";
                return -1;
            }

            // Any type code that is not recognised still gets a BaseReleaseHandler, so this call
            // never returns null.
            BaseReleaseHandler releaseHandler = ReleaseHandlerFactory.GetReleaseHandler(relRow.ReleaseTypeCode, co);
            return releaseHandler.ApplyRelease (out message, relRow, destDirectory);
        }

  

        #endregion

    }
}
