/*
 * Tests GSQL, a script form of CREATE TABLE. The lexer and Parser turn the text into tokens,
 * GSQLCommandScript parses the statements, and each SQLTextGenerator writes them as native SQL or
 * back as GSQL. Outputs are checked as text and, for MySQL and SQLite, by running them. DAOCreator
 * turns a schema into C# DAL classes, and the last test compiles that source in memory with
 * Roslyn, loads it and calls the generated methods against MariaDB.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.Data.Sqlite;
using ObviRex.Data.DAOS;
using ObviRex.Data.Lexing;
using Xunit;

namespace ObviRex.Data.Tests
{
    /// <summary>GSQL: lexing, parsing, native SQL per generator and DAL source generation.</summary>
    public class GSQLTests
    {
        /// <summary>
        /// Covers every GSQL type and each default form: a nested arithmetic default, a negative
        /// decimal, booleans, a string with a doubled quote and NOW(). Keywords are written in
        /// mixed case.
        /// </summary>
        const string Orders = "create table Orders(Id LONG PRIMARY KEY AUTO_INCREMENT COMMENT 'key', "
            + "n int not null default ((1 + 2) * 3), price DECIMAL(10,2) DEFAULT -1.5, ok BOOLEAN DEFAULT TRUE, "
            + "off BOOLEAN NOT NULL DEFAULT FALSE, c CHAR(2) NULL, nc NCHAR(2), v VARCHAR(20) DEFAULT 'it''s', "
            + "nv NVARCHAR(20), `text` TEXT, b BINARY, g GUID, at DATETIME DEFAULT NOW(), d DATE, tm TIME)";
        /// <summary>
        /// A table-level composite primary key and a UNIQUE constraint, which MariaDB enforces and
        /// the SQLite generator refuses.
        /// </summary>
        const string Pair = "CREATE TABLE Pair(a INT, b INT, c VARCHAR(10), CONSTRAINT pk_pair PRIMARY KEY (a,b), UNIQUE (c))";

        /// <summary>
        /// Lazy, so the MariaDB database is opened only by the tests that use it.
        /// </summary>
        static readonly Lazy<Database> Db = new Lazy<Database>(() => TestDatabase.Open("obvirex_test_gsql"));

        static string Sql(string gsql, SQLTextGenerator generator)
        {
            // The generators end lines with Environment.NewLine, which is normalised to "\n" so
            // the expected strings hold on any platform.
            return ((string)((GSQLCommandScript)gsql).ToSql(generator)).Replace(Environment.NewLine, "\n");
        }

        [Fact]
        public void MySqlTextRunsOnMariaDB()
        {
            var db = Db.Value;
            db.ExecuteNonQuery(new GSQLCommandScript(Orders + ";" + Pair).ToSql(new MySqlTextGenerator()));
            db.ExecuteNonQuery("INSERT INTO Orders() VALUES(); INSERT INTO Pair(a, b, c) VALUES(1, 1, 'x')");
            // ok + 0 and off + 0 turn the BIT values into numbers, and the last column checks that
            // NOW() supplied the default.
            var row = db.ExecuteDataTable("SELECT Id, n, price, ok + 0, off + 0, v, at > NOW() - INTERVAL 1 MINUTE FROM Orders").Rows[0];
            // n defaults to (1 + 2) * 3 = 9, and price is DECIMAL(10,2), so -1.5 reads back as
            // -1.50.
            Assert.Equal("1|9|-1.50|1|0|it's|1", string.Join("|", row.ItemArray));
            // A duplicate (a, b) breaks the composite key, and a duplicate c breaks the UNIQUE
            // constraint.
            Assert.ThrowsAny<Exception>(() => db.ExecuteNonQuery("INSERT INTO Pair(a, b, c) VALUES(1, 2, 'x')"));
            Assert.ThrowsAny<Exception>(() => db.ExecuteNonQuery("INSERT INTO Pair(a, b, c) VALUES(1, 1, 'y')"));
        }

        [Fact]
        public void SqliteTextRunsOnSqliteAndRefusesConstraints()
        {
            var sqlite = new SqliteTextGenerator();
            using var conn = new SqliteConnection("Data Source=:memory:");
            conn.Open();
            var cmd = conn.CreateCommand();
            // The generated script ends with its own terminator, so further statements are
            // appended directly.
            cmd.CommandText = Sql(Orders, sqlite) + "INSERT INTO Orders DEFAULT VALUES; "
                + "SELECT Id, n, price, ok, off, v, at > datetime('now', 'localtime', '-1 minute') FROM Orders";
            using var reader = cmd.ExecuteReader();
            Assert.True(reader.Read());
            // On SQLite the decimal reads back as -1.5 and the booleans as 1 and 0.
            Assert.Equal("1|9|-1.5|1|0|it's|1", string.Join("|", Enumerable.Range(0, 7).Select(reader.GetValue)));
            // The SQLite generator throws on table constraints rather than dropping them.
            Assert.Throws<Exception>(() => Sql(Pair, sqlite));
        }

        /// <summary>
        /// Each column has a type or default that differs between dialects, including LASTID().
        /// </summary>
        const string Small = "CREATE TABLE T(id LONG PRIMARY KEY AUTO_INCREMENT COMMENT 'k', f BOOLEAN NOT NULL DEFAULT TRUE, "
            + "t TEXT, b BINARY, g GUID, at DATETIME DEFAULT NOW(), n INT DEFAULT LASTID())";

        /// <summary>
        /// The GSQL form adds NOT NULL to the primary key and back-quotes names. Across the
        /// dialects, GUID becomes BINARY(16) or UNIQUEIDENTIFIER, AUTO_INCREMENT becomes
        /// IDENTITY(1,1) or AUTOINCREMENT, and TRUE becomes 1 where BIT or BOOLEAN needs it.
        /// </summary>
        [Theory]
        [InlineData(typeof(GSQLTextGenerator), "CREATE TABLE `T`(\n    `id` LONG NOT NULL PRIMARY KEY AUTO_INCREMENT COMMENT 'k',\n    `f` BOOLEAN NOT NULL DEFAULT TRUE,\n    `t` TEXT,\n    `b` BINARY,\n    `g` GUID,\n    `at` DATETIME DEFAULT NOW(),\n    `n` INT DEFAULT LASTID()\n);\n")]
        [InlineData(typeof(MySqlTextGenerator), "CREATE TABLE `T`(\n    `id` BIGINT NOT NULL PRIMARY KEY AUTO_INCREMENT COMMENT 'k',\n    `f` BIT NOT NULL DEFAULT TRUE,\n    `t` LONGTEXT,\n    `b` LONGBLOB,\n    `g` BINARY(16),\n    `at` DATETIME DEFAULT NOW(),\n    `n` INT DEFAULT LAST_INSERT_ID()\n);\n")]
        [InlineData(typeof(MsSqlTextGenerator), "CREATE TABLE [T](\n    [id] BIGINT NOT NULL PRIMARY KEY IDENTITY(1,1),\n    [f] BIT NOT NULL DEFAULT 1,\n    [t] NVARCHAR(MAX),\n    [b] VARBINARY(MAX),\n    [g] UNIQUEIDENTIFIER,\n    [at] DATETIME DEFAULT GETDATE(),\n    [n] INT DEFAULT @@IDENTITY\n);\n")]
        [InlineData(typeof(SqliteTextGenerator), "CREATE TABLE [T](\n    [id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,\n    [f] BOOLEAN NOT NULL DEFAULT 1,\n    [t] TEXT,\n    [b] BINARY,\n    [g] GUID,\n    [at] DATETIME DEFAULT (datetime('now', 'localtime')),\n    [n] INTEGER DEFAULT LAST_INSERT_ROWID()\n);\n")]
        public void EachGeneratorWritesItsDialect(Type generator, string expected)
        {
            // Each generator is created through its parameterless constructor.
            Assert.Equal(expected, Sql(Small, (SQLTextGenerator)Activator.CreateInstance(generator)));
        }

        [Fact]
        public void GsqlTextReadsBackToTheSameText()
        {
            // Parsing the GSQL output again gives identical text, so the GSQL generator writes a
            // fixed normal form.
            string gsql = Sql(Orders + ";" + Pair, new GSQLTextGenerator());
            Assert.Equal(gsql, Sql(gsql, new GSQLTextGenerator()));
            Assert.Contains("`n` INT NOT NULL DEFAULT ((1 + 2) * 3),\n    `price` DECIMAL(10,2) DEFAULT -1.5,", gsql);
            // An explicit NULL is dropped from column definitions, names are back-quoted, and the
            // doubled quote is kept.
            Assert.Contains("`c` CHAR(2),\n    `nc` NCHAR(2),\n    `v` VARCHAR(20) DEFAULT 'it''s',\n    `nv` NVARCHAR(20),\n    `text` TEXT,", gsql);
            Assert.EndsWith("`c` VARCHAR(10),\n    CONSTRAINT `pk_pair` PRIMARY KEY (`a`,`b`),\n    UNIQUE (`c`)\n);\n", gsql);
            // Converting a script to string returns the very instance it was built from.
            string text = new GSQLCommandScript(gsql);
            Assert.Same(gsql, text);
        }

        [Fact]
        public void BadTextThrowsWithItsPosition()
        {
            var gsql = new GSQLTextGenerator();
            // LexerException gives the index of the bad character (# at 33) and a context of up to
            // 20 characters on each side.
            var ex = Assert.Throws<LexerException>(() => Sql("CREATE TABLE Orders(quantity INT # bad, x INT, y INT, z INT)", gsql));
            Assert.Equal(33, ex.Position);
            Assert.Equal("Orders(quantity INT # bad, x INT, y INT,", ex.Context);
            // An unterminated string is reported at its opening quote (29), with the context
            // clipped at the end of the text.
            ex = Assert.Throws<LexerException>(() => Sql("CREATE TABLE T(a INT DEFAULT 'abc", gsql));
            Assert.Equal(29, ex.Position);
            Assert.Equal("BLE T(a INT DEFAULT 'abc", ex.Context);
            // Parser errors are plain Exceptions that name a position: the end of a text 20
            // characters long, or the offending token at 17.
            Assert.Equal("在位置20处应为“,”或“)”，但脚本已结束。", Assert.Throws<Exception>(() => Sql("CREATE TABLE T(a INT", gsql)).Message);
            Assert.Equal("在位置17处应为数据类型，实际为“b”。", Assert.Throws<Exception>(() => Sql("CREATE TABLE T(a b)", gsql)).Message);
        }

        [Fact]
        public void ParserMovesOverTheTokens()
        {
            // Runs of whitespace are skipped, keywords are uppercased, names keep their case, and
            // '' inside a string becomes one quote.
            var p = new Parser("create  Tab(x, 'a''b') 12");
            Assert.Equal("Keyword:[CREATE] Position:0", p.Current.ToString());
            Assert.Equal("Name:[Tab] Position:8", p.Next().ToString());
            // Preview(n) looks n tokens from Current without moving. From Tab at index 1, index 5
            // is the string. After Previous returns to index 0, Preview(-1) throws.
            Assert.Equal("String:[a'b] Position:15", p.Preview(4).ToString());
            Assert.Equal("CREATE", p.Preview(-1).Content);
            Assert.Equal("CREATE", p.Previous().Content);
            Assert.Throws<Exception>(() => p.Preview(-1));
            // Seven steps from index 0 reach index 7, the last token, 12.
            for (int i = 0; i < 7; i++)
            {
                p.Next();
            }
            Assert.Equal("Number:[12] Position:23", p.Current.ToString());
            // EOF turns true only after a Next past the last token, and that Next throws.
            Assert.False(p.EOF());
            Assert.Throws<Exception>(() => p.Next());
            Assert.True(p.EOF());
        }

        [Fact]
        public void GeneratedDalCompilesAndRuns()
        {
            string schema = "CREATE TABLE Item(code VARCHAR(20) PRIMARY KEY, qty INT NOT NULL, price DECIMAL(10,2), "
                + "at DATETIME, pic BINARY, g GUID, ok BOOLEAN, tm TIME); CREATE TABLE Log(id INT PRIMARY KEY AUTO_INCREMENT, msg TEXT)";
            // Both generated classes go into one namespace. The second is built from the config
            // script embedded in the library.
            string src = "using System; using ObviRex.Data; namespace Gen {" + DAOCreator.Generate(schema, "Shop")
                + DAOCreator.Generate(typeof(Database).Assembly, "ObviRex.Data.DAOS.config.txt", "Config") + "}";
            // References every assembly of the running platform plus the library, so the source
            // compiles as it would in a project.
            var refs = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
                .Append(typeof(Database).Assembly.Location).Distinct().Select(f => MetadataReference.CreateFromFile(f));
            var compilation = CSharpCompilation.Create("Gen", new[] { CSharpSyntaxTree.ParseText(src) }, refs,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using var ms = new MemoryStream();
            var result = compilation.Emit(ms);
            Assert.True(result.Success, string.Join("\n", result.Diagnostics));
            var asm = Assembly.Load(ms.ToArray());
            Type shop = asm.GetType("Gen.ShopDAL");
            string Args(Type dal, string method)
            {
                var m = dal.GetMethod(method);
                return m.ReturnType.Name + "(" + string.Join(",", m.GetParameters().Select(a => a.Name)) + ")";
            }
            // Every column becomes an insert parameter in column order. For an AUTO_INCREMENT key
            // the column is left out, and the insert returns the new id as Int32.
            Assert.Equal("Void(code,qty,price,at,pic,g,ok,tm)", Args(shop, "InsertItem"));
            Assert.Equal("Int32(msg)", Args(shop, "InsertLog"));
            Assert.Equal("Void(cfgKey,cfgValue)", Args(asm.GetType("Gen.ConfigDAL"), "InsertSys_Configs"));
            // Generated DALs derive from DAO and name their init script after the given prefix in
            // lower case.
            Assert.Equal(typeof(DAO), shop.BaseType);
            var name = shop.GetProperty("InitScriptFileName", BindingFlags.NonPublic | BindingFlags.Instance);
            // A null database is passed, since only this property is read.
            Assert.Equal("shop.txt", name.GetValue(Activator.CreateInstance(shop, null, 0)));
            // The generated methods run on MariaDB.
            Db.Value.ExecuteNonQuery(new GSQLCommandScript(schema));
            object dal = Activator.CreateInstance(shop, Db.Value, 0);
            var at = new DateTime(2024, 5, 6, 7, 8, 9);
            shop.GetMethod("InsertItem").Invoke(dal, new object[] { "A1", 3, 2.5, at, new byte[] { 1, 2 }, null, true, at });
            Assert.Equal(1, shop.GetMethod("InsertLog").Invoke(dal, new object[] { "b" }));
            shop.GetMethod("UpdateItem").Invoke(dal, new object[] { "A1", 4, 2.5, at, new byte[] { 1, 2 }, null, true, at });
            object item = shop.GetMethod("GetItem").Invoke(dal, new object[] { "A1" });
            // The TIME column comes back as today's date plus the time of day, and the null GUID
            // as an empty field.
            Assert.Equal("A1|4|2.5|" + at + "|System.Byte[]||True|" + DateTime.Today.Add(at.TimeOfDay), string.Join("|", item.GetType().GetProperties().Select(q => q.GetValue(item))));
            Assert.Equal(1, shop.GetMethod("DeleteItem").Invoke(dal, new object[] { "A1" }));
            // Every column of a composite key is an argument and a filter.
            string pair = DAOCreator.Generate("CREATE TABLE Pair(a INT PRIMARY KEY, b INT PRIMARY KEY, c INT)", "P");
            Assert.Contains("public int DeletePair(int a,int b)", pair);
            // Three statements filter on both key columns, so splitting on that text gives four
            // pieces.
            Assert.Equal(4, pair.Split("WHERE `a`=@a AND `b`=@b;").Length);
        }
    }
}
