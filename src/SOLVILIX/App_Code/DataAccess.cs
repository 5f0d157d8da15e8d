/*
 * Runs parameterized SQLite statements for the data classes. Run binds each argument and either
 * uses the caller's connection and transaction or opens and disposes its own. Fill and the
 * two-argument Scalar always use their own connection, while the overloads taking con and tran let
 * several statements share one transaction. Day turns dates into the text form the queries
 * compare.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using Mono.Data.Sqlite;

/// <summary>
/// Opens the SOLVILIX connection and runs a statement on it, or on the caller's connection and transaction when given.
/// Parameters are named @p0, @p1, ... in the order of args.
/// </summary>
public class DataAccess
{
    // Rejected and cancelled entries block nothing and count for nothing.
    public const string Live = "Status NOT IN ('Rejected', 'Cancelled')";

    public static SqliteConnection Open()
    {
        SqliteConnection con = new SqliteConnection(ConfigurationManager.ConnectionStrings["SOLVILIX"].ConnectionString);
        con.Open();
        return con;
    }

    /// <summary>
    /// Invariant culture keeps the text the same under any server culture; the ninth day of the
    /// third month gives -03-09.
    /// </summary>
    public static string Day(DateTime date)
    {
        return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    private static T Run<T>(SqliteConnection con, SqliteTransaction tran, string sql, object[] args, Func<SqliteCommand, T> action)
    {
        // own is set only when no connection is passed, so the finally block disposes only a
        // connection opened here and never the caller's.
        SqliteConnection own = con == null ? Open() : null;
        try
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, con ?? own, tran))
            {
                for (int i = 0; i < args.Length; i++)
                {
                    // Argument i binds as @p i, so the SQL must name its parameters in args order;
                    // args (7, "x") give @p0 = 7 and @p1 = "x".
                    cmd.Parameters.AddWithValue("@p" + i, args[i]);
                }
                return action(cmd);
            }
        }
        finally
        {
            if (own != null)
            {
                own.Dispose();
            }
        }
    }

    public static DataSet Fill(string sql, params object[] args)
    {
        return Run(null, null, sql, args, cmd =>
        {
            DataSet ds = new DataSet();
            new SqliteDataAdapter(cmd).Fill(ds);
            return ds;
        });
    }

    public static object Scalar(SqliteConnection con, SqliteTransaction tran, string sql, params object[] args)
    {
        return Run(con, tran, sql, args, cmd => cmd.ExecuteScalar());
    }

    public static object Scalar(string sql, params object[] args)
    {
        return Scalar(null, null, sql, args);
    }

    public static int NonQuery(SqliteConnection con, SqliteTransaction tran, string sql, params object[] args)
    {
        return Run(con, tran, sql, args, cmd => cmd.ExecuteNonQuery());
    }
}
