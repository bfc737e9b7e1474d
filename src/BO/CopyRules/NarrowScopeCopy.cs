namespace Jaldetia.Configurator.BO.CopyRules
{
    /// <summary>
    /// Copy rule that narrows the copy to a file pattern.
    /// </summary>
    public class NarrowScopeCopy:RuleBase
    {
        string _filePattern = string.Empty;
        public string FilePattern
        {
            get { return _filePattern; }
            set { _filePattern = value; }
        }

        public NarrowScopeCopy():base()
        {
            // The rule code marks a narrowed copy. An empty FilePattern is left for the rule's
            // user to interpret.
            _ruleCode = RULECODE_NARROW_SCOPE;
        }
    }
}
