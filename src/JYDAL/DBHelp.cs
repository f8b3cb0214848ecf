/*
 * Runs SQL on the configured database, opening and disposing a new connection on every call. Query
 * and Execute both build their command through Command, which binds the values as positional
 * parameters.
 */
using System.Data;
using JYDbUtility;

namespace JYDAL
{
    /// <summary>
    /// 数据库访问；SQL中的值以参数 @p0、@p1… 依次传入
    /// </summary>
    public static class DBHelp
    {
        /// <summary>
        /// Both settings are read on every call, so changing them redirects later queries.
        /// </summary>
        public static string ConnStr = DbProviderInfo.dbDefaultConnStr[(int)DbProviderType.Mdb];
        public static DbProviderType ProviderType = DbProviderType.Mdb;

        private static IDbCommand Command(IDbConnection conn, string sql, object[] values)
        {
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                IDbDataParameter p = cmd.CreateParameter();
                // The name follows the array index, so the first value binds to @p0 and the fifth
                // to @p4.
                p.ParameterName = "@p" + i;
                p.Value = values[i];
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        public static DataTable Query(string sql, params object[] values)
        {
            using (IDbConnection conn = DbProviderInfo.CreateConnection(ProviderType, ConnStr))
            {
                conn.Open();
                var dt = new DataTable();
                using (IDataReader reader = Command(conn, sql, values).ExecuteReader())
                {
                    // Load reads every row before the reader and connection are disposed, so the
                    // returned table stays usable.
                    dt.Load(reader);
                }
                return dt;
            }
        }

        public static int Execute(string sql, params object[] values)
        {
            using (IDbConnection conn = DbProviderInfo.CreateConnection(ProviderType, ConnStr))
            {
                conn.Open();
                return Command(conn, sql, values).ExecuteNonQuery();
            }
        }
    }
}
