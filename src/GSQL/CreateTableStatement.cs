/*
 * One parsed CREATE TABLE statement: the target table plus its column and constraint entries.
 */
using System.Collections.Generic;
using ObviRex.Data.Schemas;

namespace ObviRex.Data.GSQL
{
    /// <summary>
    /// CREATE TABLE语句
    /// </summary>
    public class CreateTableStatement : IStatement
    {
        /// <summary>
        /// The parser sets only the table's Name.
        /// </summary>
        public Table Table { get; set; }

        /// <summary>
        /// 列定义（ColumnDefine）和约束定义（ConstraintDefine），按书写顺序
        /// </summary>
        public List<object> ColumnDefines { get; } = new List<object>();
    }
}
