/*
 * A copy rule that carries a destination path, empty by default; its constructor tags it with the
 * retarget rule code.
 */
using System.Security;
namespace Jaldetia.Configurator.BO.CopyRules
{
    public class ReTarget : RuleBase
    {
        public string Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }
        private string _destination = string.Empty;

        #region constructor
        public ReTarget()
        {
            _ruleCode = RULECODE_RETARGET;
        }
        #endregion

    }
}
