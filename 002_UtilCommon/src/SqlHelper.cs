/*
 * Runs one SQL text against PostgreSQL through Npgsql on its own connection, which is disposed
 * after each call. It returns the first column of the first row, or null when there is no row.
 */
using Npgsql;

namespace Util.Common
{
    /// <summary>
    /// 数据库帮助类（PostgreSQL，经 Npgsql）
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// 执行查询，返回第一行第一列
        /// </summary>
        public static object ExecuteScalar(string connectionString, string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
