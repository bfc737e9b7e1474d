/*
 * Copy rule holding a file name and a rename format, both empty until set. The constructor marks
 * the rule with RULECODE_RENAME_FILE.
 */
namespace Jaldetia.Configurator.BO.CopyRules
{
    public class RenameFile:RuleBase
    {
        string _fileName = string.Empty;
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        string _renameFormat = string.Empty;
        public string RenameFormat
        {
            get { return _renameFormat; }
            set { _renameFormat = value; }
        }

        public RenameFile():base()
        {
            _ruleCode = RULECODE_RENAME_FILE;
        } 
    }
}
