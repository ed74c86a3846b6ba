/*
 * Turns parsed GSQL statements back into SQL text for one database dialect. ProcessStatement picks
 * a writer by statement type, and the CREATE TABLE writer joins the column and constraint entries.
 * Column defaults go through the ProcessExpression overloads, which recurse over the expression
 * tree. The base class writes GSQL's own syntax with backquoted names and AUTO_INCREMENT; dialect
 * subclasses supply LastAutoId and GetNow and override the virtual members where their syntax
 * differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObviRex.Data.Expressions;
using ObviRex.Data.GSQL;
using ObviRex.Data.Tables;

namespace ObviRex.Data
{
    /// <summary>
    /// 将GSQL语句写成SQL文本；基类写出GSQL自身的写法，各数据库的生成器重写其不同之处。
    /// </summary>
    public abstract class SQLTextGenerator
    {
        public virtual string SafetiyStartChar => "`";
        public virtual string SafetiyEndChar => "`";

        /// <summary>
        /// 给名称加上引用符，例如`name`
        /// </summary>
        public string SafetiyName(string name)
        {
            // With the default characters, the name Person becomes `Person`.
            return SafetiyStartChar + name + SafetiyEndChar;
        }

        /// <summary>
        /// 最后插入的自增Id，GSQL中写作LASTID()
        /// </summary>
        public abstract string LastAutoId { get; }

        /// <summary>
        /// 当前时间，GSQL中写作NOW()
        /// </summary>
        public abstract string GetNow { get; }

        public virtual string NullAssert => "IS NULL";
        public virtual string NotNullAssert => "IS NOT NULL";

        public NativeSQLCommandScript ProcessStatement(IStatement statement)
        {
            if (statement is CreateTableStatement createTable)
            {
                return ProcessStatement(createTable);
            }
            // Only CREATE TABLE is handled; any other statement type, or null, throws.
            throw new NotSupportedException("不支持的语句：" + statement?.GetType().Name);
        }

        protected virtual NativeSQLCommandScript ProcessStatement(CreateTableStatement statement)
        {
            var items = new List<string>();
            foreach (var item in statement.ColumnDefines)
            {
                // Entries are written in source order; any entry that is not a ColumnDefine is
                // cast to ConstraintDefine.
                items.Add(item is ColumnDefine column ? ProcessColumnDefine(column) : ProcessConstraintDefine((ConstraintDefine)item));
            }
            string nl = Environment.NewLine;
            // Each entry goes on its own line, indented by four spaces, between the opening line
            // and a closing parenthesis on its own line.
            return "CREATE TABLE " + SafetiyName(statement.Table.Name) + "(" + nl + "    " + string.Join("," + nl + "    ", items) + nl + ")";
        }

        /// <summary>
        /// 名称 类型[(长度[,小数位])] [NOT NULL] [DEFAULT 表达式] [PRIMARY KEY] [自增] [COMMENT '注释']
        /// </summary>
        protected virtual string ProcessColumnDefine(ColumnDefine columnDefine)
        {
            // Clauses are written in a fixed order whatever their order in GSQL, so PRIMARY KEY
            // AUTO_INCREMENT NOT NULL comes out as NOT NULL PRIMARY KEY AUTO_INCREMENT.
            var sb = new StringBuilder(SafetiyName(columnDefine.Name.Name));
            sb.Append(' ').Append(ProcessDataType(columnDefine.Type));
            if (columnDefine.Length.HasValue)
            {
                sb.Append('(').Append(columnDefine.Length);
                if (columnDefine.Scale.HasValue)
                {
                    sb.Append(',').Append(columnDefine.Scale);
                }
                sb.Append(')');
            }
            // Nullable columns get no NULL keyword, so their nullability follows the database
            // default.
            if (!columnDefine.Nullable)
            {
                sb.Append(" NOT NULL");
            }
            if (columnDefine.Default != null)
            {
                sb.Append(" DEFAULT ").Append(ProcessExpression(columnDefine.Default));
            }
            if (columnDefine.IsPrimaryKey)
            {
                sb.Append(" PRIMARY KEY");
            }
            if (columnDefine.Autoincrement)
            {
                sb.Append(' ').Append(ColumnAutoincrement());
            }
            if (columnDefine.Comment != null)
            {
                // The comment is written as a string literal, so embedded quotes are doubled; it's
                // becomes 'it''s'.
                sb.Append(" COMMENT ").Append(ProcessExpression(new StringExpression { Content = columnDefine.Comment }));
            }
            return sb.ToString();
        }

        protected virtual string ColumnAutoincrement()
        {
            return "AUTO_INCREMENT";
        }

        /// <summary>
        /// GSQL的类型名，例如NVARCHAR
        /// </summary>
        protected virtual string ProcessDataType(DataType dataType)
        {
            // The enum name is uppercased; DataType.NVarChar becomes NVARCHAR.
            return dataType.ToString().ToUpperInvariant();
        }

        protected virtual string ProcessConstraintDefine(ConstraintDefine constraintDefine)
        {
            // Unnamed constraints are written without a CONSTRAINT clause.
            string name = constraintDefine.Name == null ? "" : "CONSTRAINT " + SafetiyName(constraintDefine.Name) + " ";
            // Columns are joined by commas without spaces, for example PRIMARY KEY (`A`,`B`).
            return name + (constraintDefine.IsPrimaryKey ? "PRIMARY KEY" : "UNIQUE") + " (" + string.Join(",", constraintDefine.Columns.Select(SafetiyName)) + ")";
        }

        protected virtual string ProcessExpression(Expression expression)
        {
            // Chooses the typed overload by runtime type, so a subclass can override one overload
            // at a time; numbers and NULL are written directly.
            switch (expression)
            {
                case BinaryExpression binary:
                    return ProcessExpression(binary);
                case BooleanExpression boolean:
                    return ProcessExpression(boolean);
                case FunctionExpression function:
                    return ProcessExpression(function);
                case BracketExpression bracket:
                    return ProcessExpression(bracket);
                case NameExpression name:
                    return ProcessExpression(name);
                case StringExpression str:
                    return ProcessExpression(str);
                case NumberExpression number:
                    // A number keeps its source text, including a folded minus sign.
                    return number.Content;
                case NullExpression _:
                    return "NULL";
                default:
                    throw new NotSupportedException("不支持的表达式：" + expression?.GetType().Name);
            }
        }

        protected virtual string ProcessExpression(BinaryExpression bin)
        {
            // No parentheses are added here. The source's grouping survives only through
            // BracketExpression nodes, so a * (b + c) keeps its parentheses.
            return ProcessExpression(bin.Left) + " " + bin.Operator + " " + ProcessExpression(bin.Right);
        }

        protected virtual string ProcessExpression(BooleanExpression boolean)
        {
            return boolean.Content ? "TRUE" : "FALSE";
        }

        /// <summary>
        /// NOW()写作GetNow，LASTID()写作LastAutoId，其它函数照原样写出
        /// </summary>
        protected virtual string ProcessExpression(FunctionExpression function)
        {
            // Only calls without arguments are replaced, and the name is matched ignoring case, so
            // now() also becomes GetNow.
            if (function.Arguments.Count == 0 && string.Equals(function.Name, "NOW", StringComparison.OrdinalIgnoreCase))
            {
                return GetNow;
            }
            if (function.Arguments.Count == 0 && string.Equals(function.Name, "LASTID", StringComparison.OrdinalIgnoreCase))
            {
                return LastAutoId;
            }
            // Other functions keep their name unquoted, with their arguments joined by a comma and
            // a space.
            return function.Name + "(" + string.Join(", ", function.Arguments.Select(a => ProcessExpression(a))) + ")";
        }

        protected virtual string ProcessExpression(BracketExpression bracket)
        {
            return "(" + ProcessExpression(bracket.Content) + ")";
        }

        protected virtual string ProcessExpression(NameExpression name)
        {
            // Names inside expressions are quoted the same way as column names.
            return SafetiyName(name.Name);
        }

        /// <summary>
        /// 字符串中的单引号写作两个单引号
        /// </summary>
        protected virtual string ProcessExpression(StringExpression str)
        {
            return "'" + str.Content.Replace("'", "''") + "'";
        }
    }
}
