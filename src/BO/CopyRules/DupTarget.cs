/*
 * Describes a copy rule with two free-form string settings, a duplicate location and a rename
 * format, both empty until set; the constructor stamps the DupTarget rule code on the base class.
 */
using System;

namespace Jaldetia.Configurator.BO.CopyRules
{
	/// <summary>
	/// Summary description for DupTarget.
	/// </summary>
	public class DupTarget : RuleBase
	{
		#region Class Variables
		private string _dupLocation = String.Empty; 
		private string _renameFormat = String.Empty;
		#endregion
		#region Properties:
		public string DupLocation
		{
			get {return _dupLocation;} 
			set {_dupLocation = value;}
		}
		public string RenameFormat
		{
			get {return _renameFormat;} 
			set {_renameFormat = value;}
		}
		#endregion
		#region Constructors:
		public DupTarget()
		{
			_ruleCode = RuleBase.RULECODE_DUP_TARGET;
		}
		#endregion
	}
}
