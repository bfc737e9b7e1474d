/*
 * Constructor assigns the inherited _name and _settingCode fields their fixed values for this
 * setting.
 */
namespace Jaldetia.Configurator.SystemSetting
{
    class ssMailComponentType : ssAbstract 
    {
        public  ssMailComponentType()
        {
            this._name = "MAIL_COMPONENT_TYPE";

            this._settingCode = "MailComponentType";
        }
    }
}
