/*
 * Sets only the name and setting code for one file-cases path setting; the other base fields stay
 * as ssAbstract left them.
 */
using Jaldetia.Configurator.BO;

namespace Jaldetia.Configurator.SystemSetting
{
    internal class ssPhysicalPathForFileCases : ssAbstract
    {
        public ssPhysicalPathForFileCases()
            : base()
        {
            _name = "PATH_FORFILECASES";
            _settingCode = "FilesCasesDirectory";
        }
    }
}
