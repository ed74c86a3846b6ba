/*
 * Builds INSERT, UPDATE, SELECT and DELETE text for one SQL dialect, chosen by the
 * SQLTextGenerator handed to the internal constructor. Table and column names pass through its
 * SafetiyName, and values are written as @column placeholders. WHERE clauses come from a
 * caller-supplied action that fills a QueryConditionBuilder sharing the same generator.
 */
using System.Collections.Generic;
using System.Text;

namespace ObviRex.Data.GSQL
{
    public class SQLBuilder
    {
        private readonly SQLTextGenerator sqlTextGenerator;
        internal SQLBuilder(SQLTextGenerator textGenerator)
        {
            this.sqlTextGenerator = textGenerator;
        }

        /// <summary>
        /// 查询最后更改的主键id的SQL
        /// </summary>
        /// <returns></returns>
        public string SelectLastId()
        {
            // Picks the last-id query by the generator's concrete type; any other generator type
            // throws NotSupportedException.
            switch (sqlTextGenerator)
            {
                case MySqlTextGenerator _:
                    return "SELECT LAST_INSERT_ID();";
                case SqliteTextGenerator _:
                    return "SELECT LAST_INSERT_ROWID();";
                case MsSqlTextGenerator _:
                    return "SELECT @@IDENTITY;";
                default:
                    throw new System.NotSupportedException();
            }
        }
        private void ProcessWhere(System.Action<QueryConditionBuilder> action, StringBuilder sb)
        {
            // A null action still emits WHERE followed by (1 = 1), so the statement stays valid
            // and applies to every row.
            sb.Append(" WHERE ");
            if (action != null)
            {
                // A fresh condition builder is made for every statement, so conditions never carry
                // over between calls.
                var subBuilder = new QueryConditionBuilder(this.sqlTextGenerator);
                action(subBuilder);
                sb.Append(subBuilder.ToText());
            }
            else
                sb.Append("(1 = 1)");
        }
        /// <summary>
        /// 生成插入SQL
        /// </summary>
        /// <param name="table"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public string BuildInsert(string table, params string[] columns)
        {
            StringBuilder sb = new StringBuilder("INSERT INTO ");
            sb.Append(sqlTextGenerator.SafetiyName(table));
            sb.Append('(');
            List<string> columnList = new List<string>(columns.Length);
            List<string> parameterList = new List<string>(columns.Length);
            foreach (var column in columns)
            {
                columnList.Add(sqlTextGenerator.SafetiyName(column));
                // Placeholders use the raw column name while the column list uses SafetiyName's
                // form, so BuildInsert("t","a","b") gives INSERT INTO t(a,b)VALUES(@a,@b), with
                // the names as SafetiyName returns them.
                parameterList.Add("@" + column);
            }
            sb.Append(string.Join(',', columnList));
            sb.Append(")VALUES(");
            sb.Append(string.Join(',', parameterList));
            sb.Append(");");
            return sb.ToString();
        }
        /// <summary>
        /// 构建更新SQL语句
        /// </summary>
        /// <param name="table"></param>
        /// <param name="columns"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public string BuildUpdate(string table, string[] columns, System.Action<QueryConditionBuilder> action)
        {
            StringBuilder sb = new StringBuilder("UPDATE ");
            sb.Append(sqlTextGenerator.SafetiyName(table));
            sb.Append(" SET ");
            var list = new List<string>(columns.Length);
            foreach (var column in columns)
            {
                // Each column becomes its SafetiyName form followed by = @column, e.g. a = @a.
                list.Add(sqlTextGenerator.SafetiyName(column) + " = @" + column);
            }
            sb.Append(string.Join(',', list));
            ProcessWhere(action, sb);
            sb.Append(";");
            return sb.ToString();
        }
        public string BuildSelect(string table, string[] columns, System.Action<QueryConditionBuilder> action)
        {
            StringBuilder sb = new StringBuilder("SELECT ");
            // Passing null for columns selects every column with *.
            if (columns == null)
                sb.Append("*");
            else
            {
                var list = new List<string>(columns.Length);
                foreach (var column in columns)
                {
                    list.Add(sqlTextGenerator.SafetiyName(column));
                }
                sb.Append(string.Join(',', list));
            }
            sb.Append(" FROM ");
            sb.Append(sqlTextGenerator.SafetiyName(table));
            ProcessWhere(action, sb);
            sb.Append(";");
            return sb.ToString();
        }
        public string BuildDelete(string table, System.Action<QueryConditionBuilder> action)
        {
            // A null action makes this statement delete every row, since ProcessWhere substitutes
            // (1 = 1).
            StringBuilder sb = new StringBuilder("DELETE FROM ");
            sb.Append(sqlTextGenerator.SafetiyName(table));
            ProcessWhere(action, sb);
            sb.Append(";");
            return sb.ToString();
        }
    }
}
