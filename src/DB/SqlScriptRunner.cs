using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

namespace Jaldetia.Configurator.DB
{
	/// <summary>
	/// Runs T-SQL scripts against SQL Server, batch by batch; batches are separated by lines that
	/// hold only GO, which is the client's separator and is never sent.
	/// </summary>
	internal class SqlScriptRunner : ScriptRunner
	{
        private static readonly Regex BatchSeparator = new Regex(@"^\s*GO\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        /// <summary>
        /// Runs the script, inside one transaction when useTran is true. The first failing batch
        /// rolls the transaction back and ends the run with RecordStatus.Error.
        /// </summary>
        public override int RunScript(out string message, IDbConnection conn, string sql, bool useTran)
        {
            message = string.Empty;
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            IDbTransaction tran = useTran ? conn.BeginTransaction() : null;
            try
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection = conn;
                    cmd.Transaction = tran;
                    cmd.CommandType = CommandType.Text;
                    foreach (string batch in BatchSeparator.Split(sql))
                    {
                        if (batch.Trim().Length == 0)
                        {
                            continue;
                        }
                        cmd.CommandText = batch;
                        cmd.ExecuteNonQuery();
                    }
                }
                if (tran != null)
                {
                    tran.Commit();
                }
            }
            catch (Exception e)
            {
                if (tran != null)
                {
                    tran.Rollback();
                }
                message = string.Format("Error running script: {0}", e.Message);
                return RecordStatus.Error;
            }

            return RecordStatus.Success;
        }
	}
}
