/*
 * Exercises three things: the condition builder that turns chained calls into parenthesised WHERE
 * text, the literal writer that turns CLR values into SQL text, and the conversions between CLR
 * values, SqlTypes and DbType. After the first term, every condition must come after an and() or
 * or(). The builder then wraps everything built so far together with the new term, so groups nest
 * to the left. Literal tests pin text that must not depend on the current culture, so they swap
 * CultureInfo.CurrentCulture and restore it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;
using Xunit;

namespace ObviRex.Data.Tests
{
    /// <summary>Query condition text, SQL literals and value conversions.</summary>
    public class ConditionAndValueTests
    {
        /// <summary>
        /// Blue is 3, so a test can tell parsing by name ("Blue") from parsing by number ("3"), and
        /// can show that enums are written as their number.
        /// </summary>
        enum Color { Red = 1, Blue = 3 }

        /// <summary>
        /// Overrides only the null-test wording, which shows that isnull and isnotnull take their
        /// text from the generator.
        /// </summary>
        class OtherNullGenerator : MySqlTextGenerator
        {
            public override string NullAssert => "IS NULL!";
            public override string NotNullAssert => "IS NOT NULL!";
        }

        /// <summary>
        /// Every builder made here writes with the MySqlTextGenerator rules, such as != and
        /// single-quoted strings.
        /// </summary>
        static QueryConditionBuilder New() => new QueryConditionBuilder(new MySqlTextGenerator());

        [Fact]
        public void QueryConditions()
        {
            // Each and() or or() wraps the whole text so far in a new pair of parentheses. other()
            // builds a group with its own builder and adds it as one term.
            var q = New().equal("a", 1).and().unequal("b", "x").or().greater("c", 2).and().less("d", 3)
                .and().greaterOrEqual("e", 4).and().lessOrEqual("f", 5)
                .and().other(o => o.contains("g", "m").or().startwith("h", "s").or().endwith("i", "e"))
                .and().inlist("j", 1, 2).and().other(o => o.isnull("k").or().isnotnull("l"));
            // Nine top-level terms give eight left-nested groups joined strictly left to right, so
            // no AND-before-OR precedence is applied.
            Assert.Equal("((((((((a = 1) AND (b != 'x')) OR (c > 2)) AND (d < 3)) AND (e >= 4)) AND (f <= 5)) AND "
                + "(((g LIKE '%m%') OR (h LIKE 's%')) OR (i LIKE '%e'))) AND (j IN (1,2))) AND ((k IS NULL) OR (l IS NOT NULL))",
                q.ToText());
        }

        [Fact]
        public void EveryLaterConditionNeedsItsOwnOperator()
        {
            var q = New().equal("a", 1);
            // A term with no operator before it throws, and the builder's text stays as it was, as
            // the check two statements on shows.
            Assert.StartsWith("未指明要使用逻辑运算符", Assert.Throws<Exception>(() => q.equal("b", 2)).Message);
            Assert.Throws<Exception>(() => q.other(o => o.equal("b", 2)));
            Assert.Equal("(a = 1)", q.ToText());
            q.and().equal("b", 2);
            Assert.Throws<Exception>(() => q.equal("c", 3));
            // An operator with nothing before it is refused as well, so a leading and() followed
            // by a group throws.
            Assert.Throws<Exception>(() => New().and().other(o => o.equal("a", 1)));
            // An empty builder yields the always-true "(1 = 1)", so it can be placed after WHERE
            // unchanged.
            Assert.Equal("(1 = 1)", New().ToText());
        }

        [Fact]
        public void ConditionsCombineLeftToRightAndOtherGroups()
        {
            Assert.Equal("((a = 1) AND (b = 2)) OR (c = 3)",
                New().equal("a", 1).and().equal("b", 2).or().equal("c", 3).ToText());
            // A group added through other() gets its own extra parentheses, and so does the left
            // side, giving "((a = 1))".
            Assert.Equal("((a = 1)) AND ((b = 2) OR (c = 3))",
                New().equal("a", 1).and().other(o => o.equal("b", 2).or().equal("c", 3)).ToText());
            // With two operators in a row the later one wins, so and().or() joins with OR.
            Assert.Equal("(a = 1) OR (b = 2)", New().equal("a", 1).and().or().equal("b", 2).ToText());
        }

        [Fact]
        public void InListsQuoteStringsAndSkipNull()
        {
            // List strings are quoted with embedded quotes doubled, and a null element becomes
            // NULL.
            Assert.Equal("(n IN ('a','O''b')) OR (m IN ('x',NULL))",
                New().inlist("n", "a", "O'b").or().inlist("m", new List<string> { "x", null }).ToText());
            // A null list adds no term and keeps the pending and(), so the later equal still joins
            // with AND. The second null list needs no operator because nothing was added before
            // it.
            var q = New().equal("a", 1).and().inlist("x", (object[])null).inlist("y", (IEnumerable<object>)null);
            Assert.Equal("(a = 1) AND (b = 2)", q.equal("b", 2).ToText());
        }

        [Fact]
        public void NullTestsAreWordedByTheGenerator()
        {
            var q = new QueryConditionBuilder(new OtherNullGenerator()).isnull("a").and().isnotnull("b");
            Assert.Equal("(a IS NULL!) AND (b IS NOT NULL!)", q.ToText());
        }

        [Fact]
        public void Values()
        {
            // ToTSqlText writes a typed SQL value as its literal and any null SqlType as NULL.
            Assert.Equal("5", new SqlValue(new SqlInt32(5)).ToTSqlText());
            Assert.Equal("NULL", new SqlValue(SqlString.Null).ToTSqlText());
            Assert.Equal(new SqlString("x"), new SqlValue("x").ToSqlValue());
            // ToSqlValue maps null to DBNull.Value and Money to SqlMoney.
            Assert.Equal(DBNull.Value, new SqlValue(null).ToSqlValue());
            Assert.Equal(new SqlMoney(2.5m), new SqlValue(new Money(2.5m)).ToSqlValue());
            // IsSqlDbType is true for DBNull and SqlTypes values, and false for plain CLR values
            // and for null.
            Assert.True(SqlValue.IsSqlDbType(DBNull.Value) && SqlValue.IsSqlDbType(new SqlInt32(1)));
            Assert.False(SqlValue.IsSqlDbType(1) || SqlValue.IsSqlDbType(null));

            Assert.Equal(42, SqlUtility.ConvertToTargetType<int>("42"));
            Assert.Equal(7L, "7".ToObject<long>());
            // DBNull converts to the target type's default, which is 0 for int.
            Assert.Equal(0, SqlUtility.ConvertToTargetType<int>(DBNull.Value));
            Assert.Equal(new Guid("a6e2f4b0-0000-4000-8000-000000000001"),
                SqlUtility.ConvertToTargetType<Guid>("a6e2f4b0-0000-4000-8000-000000000001"));
            Assert.Equal("(1,'a')", SqlUtility.ConvertToTSqlText(new object[] { 1, "a" }));
            Assert.Equal(DbType.String, SqlUtility.CLRTypeToDbType(typeof(string)));
            Assert.Equal(DbType.Int64, SqlUtility.CLRTypeToDbType(typeof(long)));
            Assert.Equal(typeof(byte), SqlUtility.DbTypeToCLRType(DbType.Byte));
            Assert.Equal(typeof(sbyte), SqlUtility.DbTypeToCLRType(DbType.SByte));
            // Xml has no mapped CLR type here, so the result is typeof(DBNull).
            Assert.Equal(typeof(DBNull), SqlUtility.DbTypeToCLRType(DbType.Xml));

            // The implicit conversion from string uses the contains pattern, so "ab" becomes
            // "%ab%".
            LikeParameter like = "ab";
            Assert.Equal("%ab%", like.ToString());
            Assert.Equal("ab%", new LikeParameter("ab", LikeMode.StartWith).ToString());
            Assert.Equal("%ab", new LikeParameter("ab", LikeMode.EndWith).ToString());
            // A null string converts to a null LikeParameter, not to an empty pattern.
            Assert.Null((LikeParameter)(string)null);

            Money m = new Money(2.5m);
            Assert.Equal(2.5m, (decimal)m);
            Assert.Equal(2.5, (double)m);
            Assert.Equal(7L, (long)new Money(7));
            // Money narrows to int and long by truncation, so 2.5 gives 2.
            Assert.Equal(2, (int)m);
            Assert.Equal(2L, (long)m);
        }

        [Fact]
        public void LiteralsAreQuotedAndEscaped()
        {
            Assert.Equal("'O''Brien'", SqlUtility.ConvertToTSqlText("O'Brien"));
            // Milliseconds are dropped, and the value is written quoted as year-month-day
            // hours:minutes:seconds.
            Assert.Equal("'2024-03-05 14:07:09'", SqlUtility.ConvertToTSqlText(new DateTime(2024, 3, 5, 14, 7, 9, 500)));
            // true and false become 1 and 0, enums their number (Blue gives 3), null and DBNull
            // give NULL, and a char gives a quoted string.
            Assert.Equal("1 0 3 NULL NULL 'c'", string.Join(" ", SqlUtility.ConvertToTSqlText(true),
                SqlUtility.ConvertToTSqlText(false), SqlUtility.ConvertToTSqlText(Color.Blue),
                SqlUtility.ConvertToTSqlText(null), SqlUtility.ConvertToTSqlText(DBNull.Value), SqlUtility.ConvertToTSqlText('c')));
            // A byte array becomes a 0x literal with two uppercase hex digits per byte.
            Assert.Equal("0x0A1BFF", SqlUtility.ConvertToTSqlText(new byte[] { 0x0A, 0x1B, 0xFF }));
            Assert.Equal("7", SqlUtility.ConvertToTSqlText((byte)7));
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // Comma decimals and a U+2212 minus sign; a Buddhist calendar.
                CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
                // The output keeps a dot and an ASCII minus under this culture, so numbers are
                // written invariantly. Blocked is written as -1.
                Assert.Equal("2.5 -3 -1", string.Join(" ", SqlUtility.ConvertToTSqlText(2.5),
                    SqlUtility.ConvertToTSqlText(-3), SqlUtility.ConvertToTSqlText(DAOS.UserStatus.Blocked)));
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                // The year stays Gregorian under this culture, so dates are not written with the
                // culture's calendar.
                Assert.Equal("'2024-03-05 14:07:09'", SqlUtility.ConvertToTSqlText(new DateTime(2024, 3, 5, 14, 7, 9)));
            }
            finally
            {
                // Restores the culture so later tests on this thread are unaffected.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EnumAndNullableConversions()
        {
            Assert.Equal(Color.Blue, SqlUtility.ConvertToTargetType<Color>("Blue"));
            // Numeric strings and numeric values convert to an enum by value. A long converts to
            // Color? the same way.
            Assert.Equal(Color.Blue, SqlUtility.ConvertToTargetType<Color>("3"));
            Assert.Equal(Color.Blue, SqlUtility.ConvertToTargetType<Color?>(3L));
            Assert.Equal(5, SqlUtility.ConvertToTargetType<int?>("5"));
            // DBNull converts to null for a nullable target, in both the Type and the generic
            // overloads.
            Assert.Null(SqlUtility.ConvertToTargetType(DBNull.Value, typeof(int?)));
            Assert.Null(SqlUtility.ConvertToTargetType<int?>(DBNull.Value));
            // A TimeSpan converted to DateTime is added to today's date, so 9.5 hours gives today
            // at 09:30.
            Assert.Equal(DateTime.Today.AddHours(9.5), SqlUtility.ConvertToTargetType<DateTime>(TimeSpan.FromHours(9.5)));
            var ex = Assert.Throws<Exception>(() => SqlUtility.ConvertToTargetType<StringBuilder>(5));
            // An unsupported target throws a plain Exception whose message starts with the shown
            // prefix.
            Assert.StartsWith("暂不支持的转换", ex.Message);
        }
    }
}
