/*
 * Recursive-descent parser that turns GSQL text into a list of CREATE TABLE statements, walking
 * the token array and cursor it inherits from Parser. ReadStatements calls ReadCreateTable, which
 * reads column and constraint entries. A column's DEFAULT value goes through ReadExpression, an
 * operator-precedence loop over operatorLevels that ends in ReadPrimary. Every token test goes
 * through Is, Accept and Expect, so a mismatch becomes an exception naming what was expected and
 * where parsing stopped.
 */
using System;
using System.Collections.Generic;
using ObviRex.Data.Expressions;
using ObviRex.Data.Lexing;
using ObviRex.Data.Schemas;
using ObviRex.Data.Tables;

namespace ObviRex.Data.GSQL
{
    /// <summary>
    /// GSQL语法分析器：读取以“;”分隔的CREATE TABLE语句
    /// </summary>
    public class GSQLAnalyzer : Parser
    {
        /// <summary>
        /// 二元运算符，按优先级从低到高
        /// </summary>
        static readonly string[][] operatorLevels =
        {
            new[] { "OR" },
            new[] { "AND" },
            new[] { "=", "<>", "!=", "<", ">", "<=", ">=" },
            new[] { "+", "-" },
            new[] { "*", "/", "%" }
        };

        readonly int textLength;

        public GSQLAnalyzer(string gsql) : base(gsql)
        {
            // Kept so that an error at the end of input can report the text length as its
            // position; a null script counts as length 0.
            textLength = gsql == null ? 0 : gsql.Length;
        }

        public List<IStatement> ReadStatements()
        {
            var list = new List<IStatement>();
            // Stray semicolons are skipped, so empty statements are allowed. A semicolon after the
            // last statement is optional, because one is only required when more tokens follow.
            while (!EOF())
            {
                if (!Accept(TokenType.Symbol, ";"))
                {
                    list.Add(ReadCreateTable());
                    if (!EOF())
                    {
                        Expect(TokenType.Symbol, ";", "“;”");
                    }
                }
            }
            return list;
        }

        CreateTableStatement ReadCreateTable()
        {
            Expect(TokenType.Keyword, "CREATE", "“CREATE TABLE”");
            Expect(TokenType.Keyword, "TABLE", "“TABLE”");
            var statement = new CreateTableStatement { Table = new Table { Name = ReadName("表名") } };
            Expect(TokenType.Symbol, "(", "“(”");
            do
            {
                // An entry that starts with CONSTRAINT, PRIMARY or UNIQUE is a table constraint;
                // any other entry must begin with a column name.
                if (Is(TokenType.Keyword, "CONSTRAINT") || Is(TokenType.Keyword, "PRIMARY") || Is(TokenType.Keyword, "UNIQUE"))
                {
                    statement.ColumnDefines.Add(ReadConstraint());
                }
                else
                {
                    statement.ColumnDefines.Add(ReadColumn());
                }
            } while (Accept(TokenType.Symbol, ","));
            // The message names both tokens because either a comma or the closing parenthesis may
            // follow an entry.
            Expect(TokenType.Symbol, ")", "“,”或“)”");
            return statement;
        }

        ColumnDefine ReadColumn()
        {
            var column = new ColumnDefine { Name = new NameExpression { Name = ReadName("列名") } };
            // Type names are lexed as uppercased keywords and matched to DataType by name,
            // ignoring case, so nvarchar gives DataType.NVarChar.
            if (!Is(TokenType.Keyword) || !Enum.TryParse(Current.Content, true, out DataType type))
            {
                throw Unexpected("数据类型");
            }
            cur++;
            column.Type = type;
            // Optional size: (50) sets Length to 50, and (18,2) sets Length to 18 and Scale to 2.
            if (Accept(TokenType.Symbol, "("))
            {
                column.Length = ReadInt();
                if (Accept(TokenType.Symbol, ","))
                {
                    column.Scale = ReadInt();
                }
                Expect(TokenType.Symbol, ")", "“)”");
            }
            // Modifiers may appear in any order and may repeat. A later NULL or NOT NULL overrides
            // an earlier one, including the NOT NULL set by PRIMARY KEY. The first token that is
            // not a modifier ends the column and is left for the caller to check for a comma or a
            // closing parenthesis.
            while (true)
            {
                if (Accept(TokenType.Keyword, "NOT"))
                {
                    Expect(TokenType.Keyword, "NULL", "“NULL”");
                    column.Nullable = false;
                }
                else if (Accept(TokenType.Keyword, "NULL"))
                {
                    column.Nullable = true;
                }
                else if (Accept(TokenType.Keyword, "PRIMARY"))
                {
                    Expect(TokenType.Keyword, "KEY", "“KEY”");
                    column.IsPrimaryKey = true;
                    // A primary key column is made non-nullable even without NOT NULL.
                    column.Nullable = false;
                }
                else if (Accept(TokenType.Keyword, "AUTO_INCREMENT"))
                {
                    column.Autoincrement = true;
                }
                else if (Accept(TokenType.Keyword, "DEFAULT"))
                {
                    column.Default = ReadExpression();
                }
                else if (Accept(TokenType.Keyword, "COMMENT"))
                {
                    column.Comment = Expect(TokenType.String, null, "注释字符串").Content;
                }
                else
                {
                    return column;
                }
            }
        }

        ConstraintDefine ReadConstraint()
        {
            var constraint = new ConstraintDefine();
            // The constraint name is optional; without one, the generator writes no CONSTRAINT
            // clause.
            if (Accept(TokenType.Keyword, "CONSTRAINT"))
            {
                constraint.Name = ReadName("约束名");
            }
            if (Accept(TokenType.Keyword, "PRIMARY"))
            {
                Expect(TokenType.Keyword, "KEY", "“KEY”");
                constraint.IsPrimaryKey = true;
            }
            else
            {
                Expect(TokenType.Keyword, "UNIQUE", "“PRIMARY KEY”或“UNIQUE”");
            }
            Expect(TokenType.Symbol, "(", "“(”");
            do
            {
                constraint.Columns.Add(ReadName("列名"));
            } while (Accept(TokenType.Symbol, ","));
            Expect(TokenType.Symbol, ")", "“,”或“)”");
            return constraint;
        }

        public Expression ReadExpression()
        {
            return ReadBinary(0);
        }

        /// <summary>
        /// Level 0 is OR. Each level first reads an operand from the next higher level, so tighter
        /// operators bind first, and repeated operators of the same level group to the left. For a
        /// + b * c, level 3 reads a, sees +, then reads b * c from level 4 as one operand; a - b -
        /// c becomes (a - b) - c.
        /// </summary>
        Expression ReadBinary(int level)
        {
            if (level == operatorLevels.Length)
            {
                return ReadPrimary();
            }
            var left = ReadBinary(level + 1);
            // AND and OR arrive as Keyword tokens while the other operators are Symbol tokens, so
            // both token types are checked.
            while ((Is(TokenType.Symbol) || Is(TokenType.Keyword)) && Array.IndexOf(operatorLevels[level], Current.Content) >= 0)
            {
                string opr = Current.Content;
                cur++;
                left = new BinaryExpression { Left = left, Operator = opr, Right = ReadBinary(level + 1) };
            }
            return left;
        }

        Expression ReadPrimary()
        {
            if (Is(TokenType.Number))
            {
                return new NumberExpression { Content = tokens[cur++].Content };
            }
            // A minus sign directly before a number becomes part of a negative literal, so -5 is
            // stored with the text -5.
            if (Is(TokenType.Symbol, "-") && cur + 1 < tokens.Length && tokens[cur + 1].Type == TokenType.Number)
            {
                cur += 2;
                return new NumberExpression { Content = "-" + tokens[cur - 1].Content };
            }
            if (Is(TokenType.String))
            {
                return new StringExpression { Content = tokens[cur++].Content };
            }
            if (Accept(TokenType.Keyword, "TRUE") || Accept(TokenType.Keyword, "FALSE"))
            {
                // The lexer uppercases keywords, so the content here is exactly TRUE or FALSE.
                return new BooleanExpression { Content = tokens[cur - 1].Content == "TRUE" };
            }
            if (Accept(TokenType.Keyword, "NULL"))
            {
                return new NullExpression();
            }
            if (Accept(TokenType.Symbol, "("))
            {
                var content = ReadExpression();
                Expect(TokenType.Symbol, ")", "“)”");
                return new BracketExpression { Content = content };
            }
            // NOW and LASTID are not keywords, so they arrive as names. A name followed
            // immediately by an opening parenthesis is a function call, and an empty argument list
            // is accepted.
            if (Is(TokenType.Name))
            {
                string name = tokens[cur++].Content;
                if (!Accept(TokenType.Symbol, "("))
                {
                    return new NameExpression { Name = name };
                }
                var function = new FunctionExpression { Name = name };
                if (!Accept(TokenType.Symbol, ")"))
                {
                    do
                    {
                        function.Arguments.Add(ReadExpression());
                    } while (Accept(TokenType.Symbol, ","));
                    Expect(TokenType.Symbol, ")", "“,”或“)”");
                }
                return function;
            }
            throw Unexpected("表达式");
        }

        string ReadName(string what)
        {
            return Expect(TokenType.Name, null, what).Content;
        }

        int ReadInt()
        {
            // Numbers that int.TryParse rejects, such as 2.5, are reported as a syntax error.
            if (!Is(TokenType.Number) || !int.TryParse(Current.Content, out int value))
            {
                throw Unexpected("整数");
            }
            cur++;
            return value;
        }

        bool Is(TokenType type, string content = null)
        {
            // Every check fails at the end of input, so callers never read past the last token.
            return !EOF() && Current.MatchToken(type, content);
        }

        bool Accept(TokenType type, string content)
        {
            if (Is(type, content))
            {
                cur++;
                return true;
            }
            return false;
        }

        Token Expect(TokenType type, string content, string expected)
        {
            if (!Is(type, content))
            {
                throw Unexpected(expected);
            }
            // Returns the consumed token so callers can read its content, as ReadName and the
            // COMMENT branch do.
            return tokens[cur++];
        }

        /// <summary>
        /// 语法错误：说明应为什么以及在什么位置
        /// </summary>
        Exception Unexpected(string expected)
        {
            // At the end of input there is no current token, so the reported position is the
            // script length.
            if (EOF())
            {
                return new Exception($"在位置{textLength}处应为{expected}，但脚本已结束。");
            }
            return new Exception($"在位置{Current.Position}处应为{expected}，实际为“{Current.Content}”。");
        }
    }
}
