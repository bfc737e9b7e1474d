/*
 * Sets the name, the setting code and a default path value for one system setting on the
 * ssAbstract base.
 */
using Jaldetia.Configurator.BO;

namespace Jaldetia.Configurator.SystemSetting
{
    internal class ssAssetImageDirectory : ssAbstract
    {
        public ssAssetImageDirectory()
            : base()
        {
            _name = "ASSETIMAGE_DIRECTORY";
            _settingCode = "AssetImagePath";
            _defaultValue = "/admin/virtual/asset_images";
        }
    }
}
