/*
 * Setting matched by the name PATH_FORFILES and carrying the code FilesDirectory.
 */
namespace Jaldetia.Configurator.SystemSetting
{
    class ssPhysicalPathForFiles:ssAbstract
    {
        public ssPhysicalPathForFiles():base()
        {
            _name = "PATH_FORFILES";
            _settingCode = "FilesDirectory";
        }
    }
}
