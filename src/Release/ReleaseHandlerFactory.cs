using Jaldetia.Configurator.DB;

namespace Jaldetia.Configurator.Release {
    /// <summary>
    /// Provides access to the class that is responsible for 
    /// applying the release
    /// </summary>
    public class ReleaseHandlerFactory {
        /// <summary>
        /// Gets the release handler.
        /// </summary>
        /// <param name="releaseTypeCode">The release type code.</param>
        public static BaseReleaseHandler GetReleaseHandler(string releaseTypeCode, Connectron co) {
            if (releaseTypeCode == "REPO") {
                return new ReportsReleaseHandler(co);
            }
            if (releaseTypeCode == "SETU") {
                return new SetupReleaseHandler(co);            
            }
            
            return new BaseReleaseHandler();
        }
    }

}
