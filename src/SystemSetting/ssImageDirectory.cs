/*
 * Sets only the name and setting code for one system setting; the other base fields stay as
 * ssAbstract left them.
 */
using Jaldetia.Configurator.BO;

namespace Jaldetia.Configurator.SystemSetting
{
    internal class ssImageDirectory : ssAbstract
    {
        public ssImageDirectory()
            : base()
        {
            _name = "IMAGE_DIRECTORY";
            _settingCode = "ImagesDirectory";
        }
    }
}
