/*
 * Database providers. Sql is Microsoft SQL Server through System.Data.SqlClient. Access and Mdb
 * are file databases whose engine (Jet/ACE) does not exist on Linux: both are opened with SQLite
 * (Mono.Data.Sqlite from mono-complete) as the replacement engine, and their connection strings
 * are SQLite ones. |DataDirectory| stands for the program's folder.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Mono.Data.Sqlite;

namespace JYDbUtility
{
    public enum DbProviderType
    {
        Access = 0,
        Sql = 1,
        Mdb = 2
    }

    public static class DbProviderInfo
    {
        /// <summary>
        /// 各类型的默认连接串，按DbProviderType取
        /// </summary>
        public static string[] dbDefaultConnStr = new string[]
        {
            "Data Source=|DataDirectory|Data/JY.db;FailIfMissing=True",
            "Data Source=(local);Initial Catalog=JY;Integrated Security=SSPI",
            "Data Source=|DataDirectory|Data/JY.db;FailIfMissing=True"
        };

        public static IDbConnection CreateConnection(DbProviderType type, string connStr)
        {
            if (type == DbProviderType.Sql)
            {
                return new SqlConnection(connStr);
            }
            return new SqliteConnection(connStr);
        }

        /// <summary>
        /// 测试数据库能否打开
        /// </summary>
        public static bool TestDB(DbProviderType type, string connStr)
        {
            try
            {
                using (IDbConnection conn = CreateConnection(type, connStr))
                {
                    conn.Open();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
