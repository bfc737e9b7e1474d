/*
 * Setting matched by the name DISABLE_HIDDENTICKETRULES and carrying the code
 * HiddenTicketRulesDisable.
 */
namespace Jaldetia.Configurator.SystemSetting
{
    class ssDisableHiddenTicketRules : ssAbstract
    {
        public ssDisableHiddenTicketRules()
        {
            _name = "DISABLE_HIDDENTICKETRULES";
            _settingCode = "HiddenTicketRulesDisable";
        }
    }
}
