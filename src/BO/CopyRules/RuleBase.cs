/*
 * A copy rule holding a directory name, a rule code and a raw overwrite string, along with the
 * known rule code and argument name constants. RuleFactory maps a code to the matching subclass,
 * and Overwrite turns the raw string set through SOverwrite into a bool.
 */
using System;

namespace Jaldetia.Configurator.BO.CopyRules
{
	/// <summary>
	/// Summary description for RuleBase.
	/// </summary>
	public class RuleBase
	{
		#region Class Variables
		protected string _directoryName = String.Empty;
		protected string _ruleCode = String.Empty;
		/// <summary>
		/// Raw text for the overwrite flag. It is write-only through SOverwrite and read back only
		/// as the parsed Overwrite value; empty by default, which parses to false.
		/// </summary>
		protected string s_overwrite = String.Empty;
		#endregion
		#region rule code constants:

        public const string RULECODE_PRESERVE_CHILDREN = "PreserveChildDirs";
        public const string RULECODE_PRESERVE_FILES = "PreserveFiles";
        public const string RULECODE_RETARGET = "ReTarget";
        public const string RULECODE_DUP_TARGET = "DupTarget";
        public const string RULECODE_RENAME_FILE = "RenameFile";
        public const string RULECODE_NARROW_SCOPE = "NarrowScopeCopy";

		#endregion
		#region parameter constants:

        public const string RULEARG_DUP_LOC = "DupLocation";
        public const string RULEARG_OVERWRITE = "Overwrite";
        public const string RULEARG_RENAME_FORMAT = "RenameFormat";
        public const string RULEARG_DESTINATION = "Destination";
        public const string RULEARG_FILENAME = "FileName";
        public const string RULEARG_FILEPATTERN = "FilePattern";
		#endregion
		#region Properties:
		public string DirectoryName
		{
			get { return _directoryName; }
			set {_directoryName = value;}
		}
		public string RuleCode
		{
			get {return _ruleCode;}
			set {_ruleCode = value;}
        }
        public string SOverwrite
		{
			set {s_overwrite = value;}
		}
		public bool Overwrite
		{
			get
			{
				return GetBoolFromString(s_overwrite);
			}
		}

		#endregion
		#region Static Factory and related:
		/// <summary>
		/// Only four codes map to subclasses. PreserveChildDirs, PreserveFiles and any unknown code
		/// fall to default and yield a plain RuleBase carrying the code exactly as given.
		/// </summary>
		public static RuleBase RuleFactory(string ruleCode)
		{
			RuleBase rule = null;
            switch (ruleCode)
			{
				case RuleBase.RULECODE_RETARGET:
					rule = new ReTarget();
					break;
                case RuleBase.RULECODE_DUP_TARGET:
                    rule = new DupTarget();
                    break;
                case RuleBase.RULECODE_NARROW_SCOPE:
                    rule = new NarrowScopeCopy();
                    break;
                case RuleBase.RULECODE_RENAME_FILE:
                    rule = new RenameFile();
                    break;
				default:
					rule = new RuleBase();
					rule.RuleCode = ruleCode;
					break;
            }
			return rule;
        }

		#endregion
		#region Protected Methods:
		/// <summary>
		/// True when the string starts with T or t, whatever follows: "True", "t" and "Tuesday"
		/// give true, while "yes", "1" and the empty string give false.
		/// </summary>
		protected bool GetBoolFromString (string s)
		{
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[Tt].*$");
			if(regex.IsMatch(s))
			{
				return true;
			}
			return false;
		}
		#endregion
	}
}
