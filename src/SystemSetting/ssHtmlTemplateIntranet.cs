/*
 * Names one system setting and its code and marks its data type as XMLD; no default value is
 * assigned here.
 */
using Jaldetia.Configurator.BO;

namespace Jaldetia.Configurator.SystemSetting
{
    internal class ssHtmlTemplateIntranet : ssAbstract
    {
        public ssHtmlTemplateIntranet()
            : base()
        {
            _name = "HTML_TEMPLATE_INTRANET";
            _settingCode = "IntranetHeaderHTML";
            _dataType = "XMLD";
        }
    }
}
