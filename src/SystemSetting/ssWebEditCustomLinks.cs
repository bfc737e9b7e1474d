namespace Jaldetia.Configurator.SystemSetting
{
    /// <summary>
    /// Maps the WEBEDIT_CUSTOM_LINKS include entry to the ASPWebEditCustomLinks code.
    /// </summary>
    internal class ssWebEditCustomLinks : ssAbstract
    {
        public ssWebEditCustomLinks()
        {
            _name = "WEBEDIT_CUSTOM_LINKS";
            _settingCode = "ASPWebEditCustomLinks";
        }
    }
}
