/*
 * Sets only the name and setting code for one URL setting; the other base fields stay as
 * ssAbstract left them.
 */
using Jaldetia.Configurator.BO;

namespace Jaldetia.Configurator.SystemSetting
{
    internal class ssWebEditUrl : ssAbstract
    {
        public ssWebEditUrl()
            : base()
        {
            _name = "WEBEDIT_URL";
            _settingCode = "ASPWebEditPath";
        }
    }
}
