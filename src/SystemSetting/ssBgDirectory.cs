/*
 * Setting matched by the name BGDIRECTORY and carrying the code BGPath.
 */
namespace Jaldetia.Configurator.SystemSetting
{
    class ssBgDirectory:ssAbstract
    {
        public ssBgDirectory():base()
        {
            _name = "BGDIRECTORY";
            _settingCode = "BGPath";
        }
    }
}
