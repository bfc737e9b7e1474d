/*
 * Setting matched by the name PATH_FILEASSETS and carrying the code FilesAssetsDirectory.
 */
namespace Jaldetia.Configurator.SystemSetting
{
    class ssPhysicalPathFileAssets : ssAbstract
    {
        public ssPhysicalPathFileAssets() : base()
        {
            _name = "PATH_FILEASSETS";
            _settingCode = "FilesAssetsDirectory";
        }
    }
}
