namespace Jaldetia.Configurator.SystemSetting
{
	/// <summary>
	/// Maps the DATABASE_TYPE include entry to the ASPDatabaseType database setting; its value
	/// names the "Case" block whose connection string applies.
	/// </summary>
	internal class ssDatabaseType : ssAbstract
	{
		public ssDatabaseType()
		{
			_name = "DATABASE_TYPE";
			_settingCode = "ASPDatabaseType";
		}
	}
}
