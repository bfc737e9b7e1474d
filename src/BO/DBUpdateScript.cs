/*
 * Describes one schema update step: the version it moves from and to, the script that applies it,
 * the script that undoes it, and whether to run it inside a transaction. The constructor sets the
 * first four values, and the transaction flag keeps its default unless it is changed through its
 * property.
 */
namespace Jaldetia.Configurator.BO
{
    public class DBUpdateScript
    {
        private decimal fromVersion;
        private decimal toVersion;
        private string scriptName;
        private string rollbackScriptName;
        public decimal FromVersion
        {
            get { return fromVersion; }
            set { fromVersion = value; }
        }
        public decimal ToVersion
        {
            get { return toVersion; }
            set { toVersion = value; }
        }
        public string ScriptName
        {
            get { return scriptName; }
            set { scriptName = value; }
        }
        public string RollbackScriptName
        {
            get { return rollbackScriptName; }
            set { rollbackScriptName = value; }
        }
        /// <summary>
        /// Starts true, and the constructor does not change it.
        /// </summary>
        private bool transactionWrap = true;
        public bool TransactionWrap
        {
            get { return transactionWrap; }
            set { transactionWrap = value; }
        }
        /// <summary>
        /// Below every real schema version; DbUtils.GetDBVersion returns -1 when it cannot read one.
        /// </summary>
        public const decimal NoDBVersion = 0;
        /// <summary>
        /// Stores the arguments as given with no range check, so toVer may be less than or equal to
        /// fromVer.
        /// </summary>
        public DBUpdateScript(decimal fromVer, decimal toVer, string script, string rollback)
        {
            this.fromVersion = fromVer;
            this.toVersion = toVer;
            this.scriptName = script;
            this.rollbackScriptName = rollback;
        }
    }
}
