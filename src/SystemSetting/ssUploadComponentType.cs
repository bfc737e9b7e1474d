/// <remarks>
/// Provides basic functionality for a column in the Jaldetia System Setting Request file
/// </remarks>
using System.Configuration;

namespace Jaldetia.Configurator.SystemSetting
{
    /// <summary>
    /// The upload component type, stored as a plain string with the default STRI data type.
    /// </summary>
    internal class ssUploadComponentType : ssAbstract
    {
        public ssUploadComponentType()
        {
            _name = "UC";
            _settingCode = "ASPUploadComponentType";

        }
    }

}
