/*
 * ASP connection-string setting, name CONNECTIONSTRING, code ASPConnectionString; the include
 * parser keeps it only after a matching Case line.
 */
namespace Jaldetia.Configurator.SystemSetting
{
	using Jaldetia.Configurator.SystemSetting;

	/// <summary>
	/// Summary description for ssConnectionString.
	/// </summary>
	internal class ssConnectionString: ssAbstract
	{
		#region ** Properties & Fields
		#endregion
		
		public ssConnectionString()
		{
			_name = "CONNECTIONSTRING";
			_settingCode = "ASPConnectionString";
		}
	}
}
