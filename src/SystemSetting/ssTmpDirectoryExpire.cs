/*
 * Binds TMP_DIRECTORY_EXPIRE to TempDirectoryExpirationHours, with data type code INTE instead of
 * the base STRI.
 */
namespace Jaldetia.Configurator.SystemSetting
{
    internal class ssTmpDirectoryExpire : ssAbstract
    {

        public ssTmpDirectoryExpire()
        {
            _name = "TMP_DIRECTORY_EXPIRE";
            _settingCode = "TempDirectoryExpirationHours";
            _dataType = "INTE";
        }

    }
}
