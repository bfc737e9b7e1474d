using System.Data;

namespace Jaldetia.Configurator.DB
{
	/// <summary>
	/// Base class for database script runners.
	/// </summary>
    public abstract class ScriptRunner
    {
        /// <summary>
        /// Runs the script.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="conn">The conn.</param>
        /// <param name="sql">The SQL.</param>
        /// <returns></returns>
        public abstract int RunScript(out string message, IDbConnection conn, string sql, bool useTran);

    }
}
