/*
 * ASP session-type setting, named SESSION_TYPE and stored under setting code ASPSessionType.
 */
namespace Jaldetia.Configurator.SystemSetting
{
	using Jaldetia.Configurator.SystemSetting;

	/// <summary>
	/// Summary description for ssSessionType.
	/// </summary>
	internal class ssSessionType : ssAbstract
	{
		#region ** Properties & Fields
		#endregion

		public ssSessionType()
		{
			_name = "SESSION_TYPE";
			_settingCode = "ASPSessionType";
		}
	}
}
