/*
 * Runs a demo against the MySQL database named by the single argument. It creates five tables from
 * DAO schemas, registers a demo account if none exists and checks its password, then writes and
 * reads one key through the database-backed configuration. Last, it converts one GSQL CREATE TABLE
 * script into MySQL, SQL Server and SQLite text. All steps share one Database instance, so the
 * tables are created before the account and configuration calls use them.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using MySql.Data.MySqlClient;
using ObviRex.Data;
using ObviRex.Data.DAOS;

namespace ObviRex.Data.Example
{
    /// <summary>
    /// 示例：建表、注册并验证账号、读写配置、把一条 GSQL 转成三种方言。
    /// InitSchema 用 CREATE TABLE，所以必须连到一个空库上运行。
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument is required; otherwise the usage text is printed and the exit
            // code is 1.
            if (args.Length != 1)
            {
                Console.WriteLine("用法: dotnet run --project example/ObviRex.Data.Example -- \"<MySQL 连接串，须指向一个空库>\"");
                return 1;
            }
            var db = new Database(MySqlClientFactory.Instance, args[0], new MySqlTextGenerator());
            DAO.InitSchema<AccountsDAO>(db);
            DAO.InitSchema<CodeDicDAO>(db);
            DAO.InitSchema<Config_DAO>(db);
            DAO.InitSchema<DistrictAreaDAO>(db);
            DAO.InitSchema<ServerFileDAO>(db);

            var accounts = new AccountsDAO(db, -1);
            // The same lowercase hex MD5 string of the UTF-8 password is passed to both
            // InsertAccount and MatchPassword below.
            string pwdMd5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("secret"))).ToLowerInvariant();
            if (!accounts.ExitsUserName("demo"))
            {
                Console.WriteLine("新账号 Id: " + accounts.InsertAccount("demo", pwdMd5, 1));
            }
            Console.WriteLine("密码匹配的账号 Id: " + accounts.MatchPassword("demo", pwdMd5));

            var cfg = new ConfigInDatabase(db);
            // Init runs before any indexer access; after that, the getter loads keys that are
            // missing from the cache through OnLoadValue.
            cfg.Init();
            cfg["greeting"] = "hello";
            Console.WriteLine("配置 greeting = " + cfg["greeting"]);

            var gsql = new GSQLCommandScript("CREATE TABLE Person (Id INT NOT NULL PRIMARY KEY AUTO_INCREMENT, Name NVARCHAR(50) NOT NULL COMMENT 'name', CreateTime DATETIME NOT NULL DEFAULT NOW())");
            // ToSql returns a NativeSQLCommandScript, which is cast to string so it can be
            // concatenated for printing.
            Console.WriteLine("MySQL:\n" + (string)gsql.ToSql(new MySqlTextGenerator()));
            Console.WriteLine("SQL Server:\n" + (string)gsql.ToSql(new MsSqlTextGenerator()));
            Console.WriteLine("SQLite:\n" + (string)gsql.ToSql(new SqliteTextGenerator()));
            return 0;
        }
    }
}
