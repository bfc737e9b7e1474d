/*
 * Declares the admin header HTML setting: its name, setting code and XMLD type.
 */
namespace Jaldetia.Configurator.SystemSetting
{
    class ssHtmlTemplateAdmin : ssAbstract
    {
        public ssHtmlTemplateAdmin()
        {
            _name = "HTML_TEMPLATE_ADMIN";
            _settingCode = "AdminHeaderHTML";
            _dataType = "XMLD";
        }
    }
}
