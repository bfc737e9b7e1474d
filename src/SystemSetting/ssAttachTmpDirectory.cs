/*
 * Sets only the name and setting code for one system setting; the other base fields stay as
 * ssAbstract left them.
 */
using Jaldetia.Configurator.BO;

namespace Jaldetia.Configurator.SystemSetting
{
    internal class ssAttachTmpDirectory : ssAbstract
    {
        public ssAttachTmpDirectory()
            : base()
        {
            _name = "ATTACH_TMP_DIRECTORY";
            _settingCode = "TempAttachmentPath";
        }
    }
}
