/*
 * Defines the DIRECTORY_EXCLUDES system setting by giving ssAbstract only its name.
 */
namespace Jaldetia.Configurator.SystemSetting {
    using log4net;

    internal class ssDirectoryExcludes : ssAbstract {
        public ssDirectoryExcludes() {
            _name = "DIRECTORY_EXCLUDES";
        }

    }
}
