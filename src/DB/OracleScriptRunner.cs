/*
 * Splits an Oracle script on every semicolon, strips "--" comment lines and CRLF breaks from each
 * piece, and runs each non-blank piece as a text command on the given connection. With useTran,
 * all pieces share one transaction that is committed at the end. An Oracle error rolls that
 * transaction back and ends the run. Returns RecordStatus.Success once any piece has run,
 * RecordStatus.Error with a message on failure, and -1 if no piece had content.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace Jaldetia.Configurator.DB
{
	/// <summary>
	/// Runs scripts against an Oracle database.
	/// </summary>
	internal class OracleScriptRunner : ScriptRunner
	{
        /// <summary>
        /// Runs the script.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="conn">The conn.</param>
        /// <param name="sql">The script.</param>
        /// <returns></returns>
        public override int RunScript(out string message, IDbConnection conn, string sql, bool useTran)
        {
            message = string.Empty;
            int result = -1;

            // "--" comment lines
            string spCommentPattern = @"^\s*--.*\n";
            // Multiline lets ^ match at every line start. Each match includes its trailing
            // newline, and the leading \s* can also swallow blank lines just before the comment.
            Regex spCommentRegex = new Regex(spCommentPattern, RegexOptions.Multiline);

            string statementSeparator = ";";
            RegexOptions separatorOptions = RegexOptions.IgnoreCase | RegexOptions.Multiline;
            Regex spSplitterRegex = new Regex(statementSeparator, separatorOptions);

            // CR_LFS
            Regex lineBreakRegex = new Regex(@"\r\n");
            // Splitting happens before comments are removed, so a semicolon inside a "--" comment
            // also ends a piece.
            string[] statements = spSplitterRegex.Split(sql);
            // A closed connection is opened here but never closed by this method; the caller keeps
            // ownership of it.
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            IDbTransaction tran = useTran ? conn.BeginTransaction() : null;
            try
            {
                using( IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection = conn;
                    cmd.Transaction = tran;
                    string cleanScript = string.Empty;
                    foreach (string statement in statements)
                    {
                        // Every "--" comment line of the piece goes, before its lines are joined.
                        cleanScript = spCommentRegex.Replace(statement, " ");
                        // Only CRLF pairs become spaces; a lone newline stays in the command text.
                        cleanScript = lineBreakRegex.Replace(cleanScript, " ");
                        if (cleanScript.Trim().Length > 0)
                        {
                            cmd.CommandText = cleanScript;
                            cmd.CommandType = CommandType.Text;
                            try
                            {
                                cmd.ExecuteNonQuery();
                                result = RecordStatus.Success;
                            }
                            catch (System.Data.OracleClient.OracleException e)
                            {
                                if (tran != null) tran.Rollback();
                                message = string.Format("Error executing script: {0}", e.Message);
                                throw;
                            }
                        }
                    }
                }
                if (tran != null) tran.Commit();
            }
            catch (Exception e)
            {
                result = RecordStatus.Error;
                message = string.Format("Error running upgrade: {0}", e.Message);
            }             

            return result;
        }
	}
}
