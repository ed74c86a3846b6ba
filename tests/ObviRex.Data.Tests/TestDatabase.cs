/*
 * Gives each test class its own MySQL database: the named database is dropped and recreated with
 * utf8mb4 on the server from OBVIREX_TEST_DB or a local default, and a connection string or
 * Database for it is returned.
 */
using System;
using MySql.Data.MySqlClient;

namespace ObviRex.Data.Tests
{
    /// <summary>
    /// 测试用数据库：每个测试类建一个自己的库。
    /// </summary>
    public static class TestDatabase
    {
        /// <summary>
        /// 服务器连接串，取自环境变量 OBVIREX_TEST_DB。
        /// </summary>
        public static string ServerConnectionString
        {
            get
            {
                return Environment.GetEnvironmentVariable("OBVIREX_TEST_DB")
                    ?? "Server=127.0.0.1;Port=3306;User Id=obvirex;Password=obvirex;";
            }
        }

        /// <summary>
        /// 删除并重建名为 name 的库，返回它的连接串。
        /// </summary>
        public static string Recreate(string name)
        {
            // Empty names and names with a backtick are rejected, because the name is spliced
            // between backticks in the SQL below.
            if (string.IsNullOrEmpty(name) || name.IndexOf('`') >= 0)
            {
                throw new ArgumentException("数据库名无效：" + name);
            }
            using (var conn = new MySqlConnection(ServerConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // Both statements go in one batch; IF EXISTS lets the first run succeed.
                    cmd.CommandText = "DROP DATABASE IF EXISTS `" + name + "`; CREATE DATABASE `" + name + "` CHARACTER SET utf8mb4";
                    cmd.ExecuteNonQuery();
                }
            }
            return new MySqlConnectionStringBuilder(ServerConnectionString) { Database = name }.ConnectionString;
        }

        /// <summary>
        /// 重建名为 name 的库，返回连到它的 Database。
        /// </summary>
        public static Database Open(string name)
        {
            // Every call wipes the named database first, so any earlier data is lost.
            return new Database(MySqlClientFactory.Instance, Recreate(name), new MySqlTextGenerator());
        }
    }
}
