/*
 * Defines the STARTING_DIRECTORY system setting, giving ssAbstract its name and the setting code
 * StartingDirectory and nothing else.
 */
namespace Jaldetia.Configurator.SystemSetting {
    using Jaldetia.Configurator.DB;
    using Jaldetia.Configurator.Utils;
    using log4net;

    internal class ssStartingDirectory : ssAbstract  {
        public ssStartingDirectory() {
            _name = "STARTING_DIRECTORY";
            _settingCode = "StartingDirectory";
        }    
    }
}
