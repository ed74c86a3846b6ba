/*
 * Runs Database's execute helpers, pagination, transactions, the native SQL builder and
 * ConfigInDatabase against a MariaDB database. Each test creates its own table through a GSQL
 * script, and a static field opens the database once for the class. Statements run through db
 * while a transaction is open take part in it. The transaction object must be committed or rolled
 * back before it is disposed.
 */
using System;
using System.Linq;
using ObviRex.Data.DAOS;
using Xunit;

namespace ObviRex.Data.Tests
{
    /// <summary>Database, transactions, SQLBuilder and ConfigInDatabase against MariaDB.</summary>
    public class DatabaseTests
    {
        /// <summary>
        /// The values match the Qty numbers stored in the tables, so they test enum parameters and
        /// mapping an int column onto an enum property.
        /// </summary>
        public enum Kind
        {
            A = 1,
            B = 2
        }

        /// <summary>
        /// Target type for row mapping. Qty is nullable, so a NULL column maps to null.
        /// </summary>
        public class Row
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int? Qty { get; set; }
            public Kind Kind { get; set; }
        }

        static readonly Database db = TestDatabase.Open("obvirex_test_database");

        static void Table(string name)
        {
            // The CREATE text goes through GSQL, so AUTO_INCREMENT and the types are written in
            // the native dialect.
            db.ExecuteNonQuery(new GSQLCommandScript("CREATE TABLE " + name + " (Id INT PRIMARY KEY AUTO_INCREMENT, Name VARCHAR(20) NULL, Qty INT NULL)"));
        }

        static int Count(string sql)
        {
            // The argument is everything after FROM, including any WHERE.
            return db.ExecuteInt32("SELECT COUNT(*) FROM " + sql);
        }

        [Fact]
        public void ExecuteCallsBindParametersAndMapRows()
        {
            Table("t_run");
            // An enum parameter is sent as its number (Kind.B gives 2) and a null string as NULL,
            // and one parameter is used twice.
            Assert.Equal(2, db.ExecuteNonQuery("INSERT INTO t_run(Name,Qty)VALUES(@n,@k),(@m,@k)", new { n = "a", m = (string)null, k = Kind.B }));
            Assert.Equal(1, Count("t_run WHERE Name IS NULL AND Qty = 2"));
            Assert.Equal(4L, db.ExecuteScalar<long>("SELECT SUM(Qty) FROM t_run"));
            // Both an aggregate over no rows, which yields NULL, and a query with no rows convert
            // to null for int?.
            Assert.Null(db.ExecuteScalar<int?>("SELECT MAX(Qty) FROM t_run WHERE Id < 0"));
            Assert.Null(db.ExecuteScalar<int?>("SELECT Qty FROM t_run WHERE Id < 0"));
            Assert.Equal("a", db.ExecuteString("SELECT Name FROM t_run WHERE Id = @id", new { id = 1 }));
            var table = db.ExecuteDataTable("SELECT Id, Name FROM t_run ORDER BY Id");
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(DBNull.Value, table.Rows[1]["Name"]);

            // Columns match properties ignoring case. The column aliased kind (holding Qty) fills
            // the enum, and Extra, which has no property, is ignored.
            var row = db.ExecuteObject<Row>("SELECT Id AS ID, Name AS nAME, Qty AS kind, 'x' AS Extra FROM t_run WHERE Id = 1");
            Assert.Equal((1, "a", Kind.B, (int?)null), (row.Id, row.Name, row.Kind, row.Qty));
            // No matching row gives null rather than an empty object.
            Assert.Null(db.ExecuteObject<Row>("SELECT * FROM t_run WHERE Id = @id", new { id = 9 }));
            var rows = db.ExecuteArray<Row>("SELECT * FROM t_run ORDER BY Id DESC");
            Assert.Equal(new[] { null, "a" }, rows.Select(r => r.Name));
            Assert.Equal(new int?[] { 2, 2 }, rows.Select(r => r.Qty));
        }

        [Fact]
        public void PaginationFollowsOrderAndKeepsCountsPastTheEnd()
        {
            Table("t_page");
            db.ExecuteNonQuery("INSERT INTO t_page(Name)VALUES('e'),('a'),('d'),('b'),('c')");
            // Five names at page size 2 give pages of 2, 2 and 1. Page 4 is past the end and
            // empty, but still reports 3 pages and 5 rows.
            string[] expected = { "a,b", "c,d", "e", "" };
            for (int page = 1; page <= 4; page++)
            {
                // Pagination keeps the query's ORDER BY and its parameters.
                var p = db.ExecutePagination<Row>("SELECT Name FROM t_page WHERE Id > @min ORDER BY Name", 2, page, new { min = 0 });
                Assert.Equal(expected[page - 1], string.Join(",", p.PageData.Select(r => r.Name)));
                Assert.Equal((page, 3, 5), (p.CurrentPage, p.PageCount, p.AllDataCount));
            }
        }

        [Fact]
        public void TransactionsCommitRollbackAndRefuseUnfinishedDispose()
        {
            Table("t_tran");
            string insert = "INSERT INTO t_tran(Name)VALUES(@n)";
            var tran = db.BeginTransaction();
            db.ExecuteNonQuery(insert, new { n = "c" });
            tran.Commit();
            // After Commit the transaction is released, and any further use throws.
            Assert.Equal("已经释放的事务禁止再使用。", Assert.Throws<Exception>(() => tran.Commit()).Message);

            tran = db.BeginTransaction();
            db.ExecuteNonQuery(insert, new { n = "r" });
            // The uncommitted row is visible inside the transaction. After Rollback it is gone, as
            // the final check shows.
            Assert.Equal(1, Count("t_tran WHERE Name = 'r'"));
            tran.Rollback();

            tran = db.BeginTransaction();
            db.ExecuteNonQuery(insert, new { n = "d" });
            // Disposing a transaction that was neither committed nor rolled back throws. The
            // transaction is still released, and its row is not kept.
            Assert.Equal("事务在释放前尚未提交或回滚。", Assert.Throws<Exception>(() => tran.Dispose()).Message);
            Assert.Null(tran.Transaction);
            // An exception leaving the using block is not masked by the dispose rule.
            void Fail()
            {
                using (db.BeginTransaction())
                {
                    db.ExecuteNonQuery(insert, new { n = "e" });
                    throw new InvalidOperationException();
                }
            }
            // The InvalidOperationException, not the dispose error, reaches the caller, and row e
            // is not kept.
            Assert.Throws<InvalidOperationException>(Fail);

            Assert.Equal("c", db.ExecuteString("SELECT GROUP_CONCAT(Name) FROM t_tran"));
        }

        [Fact]
        public void BuiltStatementsRunOnTheServer()
        {
            Table("t_build");
            var b = db.CreateNativeSQLBuilder();
            string insert = b.BuildInsert("t_build", "Name", "Qty");
            // Columns become back-quoted names with @ parameters of the same name.
            Assert.Equal("INSERT INTO `t_build`(`Name`,`Qty`)VALUES(@Name,@Qty);", insert);
            db.ExecuteNonQuery(insert, new { Name = "x", Qty = 1 });
            int id;
            using (var tran = db.BeginTransaction())
            {
                db.ExecuteNonQuery(insert, new { Name = "y", Qty = 2 });
                // Run in the same transaction, SelectLastId returns the id just inserted: 2, since
                // x took 1.
                id = db.ExecuteInt32(b.SelectLastId());
                tran.Commit();
            }
            Assert.Equal(2, id);

            // The filter is a condition builder, and the id is written into the text as a literal.
            string update = b.BuildUpdate("t_build", new[] { "Name", "Qty" }, q => q.equal("`Id`", id));
            Assert.Equal("UPDATE `t_build` SET `Name` = @Name,`Qty` = @Qty WHERE (`Id` = 2);", update);
            Assert.Equal(1, db.ExecuteNonQuery(update, new { Name = "z", Qty = (int?)null }));
            // A null column list selects all columns.
            var row = db.ExecuteObject<Row>(b.BuildSelect("t_build", null, q => q.equal("`Id`", id)));
            Assert.Equal((2, "z", (int?)null), (row.Id, row.Name, row.Qty));
            // (Qty > 0) OR (Qty IS NULL) picks x (Qty 1) and z (Qty null).
            var names = db.ExecuteArray<Row>(b.BuildSelect("t_build", new[] { "Name" }, q => q.greater("`Qty`", 0).or().isnull("`Qty`")));
            Assert.Equal(new[] { "x", "z" }, names.Select(r => r.Name).OrderBy(n => n));

            Assert.Equal(1, db.ExecuteNonQuery(b.BuildDelete("t_build", q => q.equal("`Name`", "x"))));
            // A null filter deletes every remaining row.
            Assert.Equal(1, db.ExecuteNonQuery(b.BuildDelete("t_build", null)));
            Assert.Equal(0, Count("t_build"));
        }

        [Fact]
        public void ConfigInDatabaseLoadsMissingKeysAndSaves()
        {
            // Creates the config table in this test's database.
            DAO.InitSchema<Config_DAO>(db);
            var dao = new Config_DAO(db);
            dao.SetValue("a", "1");
            var cfg = new ConfigInDatabase(db);
            // Init loads the current values, so a later change to a loaded key is not seen (a
            // stays 1). A key missing from the loaded set is read from the database on first
            // access (b gives 3).
            cfg.Init();
            dao.SetValue("a", "2");
            dao.SetValue("b", "3");
            Assert.Equal("1", cfg["a"]);
            Assert.Equal("3", cfg["b"]);
            // A key absent from both the loaded set and the database reads as null.
            Assert.Null(cfg["none"]);
            // Setting through the indexer saves to the database, as the fresh Config_DAO shows.
            cfg["c"] = "4";
            Assert.Equal("4", cfg["c"]);
            Assert.Equal("4", new Config_DAO(db).GetValue("c"));
        }
    }
}
