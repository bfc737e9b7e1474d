/*
 * Binds DISABLE_PUBLICBUTTONS to the PublicButtonsDisable code, keeping the base string data type.
 */
namespace Jaldetia.Configurator.SystemSetting
{
    internal class ssDisablePublicButtons : ssAbstract
    {

        public ssDisablePublicButtons()
        {
            _name = "DISABLE_PUBLICBUTTONS";
            _settingCode = "PublicButtonsDisable";
        }

    }
}
