/*
 * Adapts the shared SQL generator to SQLite: bracket pairs for SafetiyStartChar and
 * SafetiyEndChar, LAST_INSERT_ROWID() and a local datetime for the last id and current time,
 * INTEGER for whole numbers, 1 or 0 for booleans, no column comments, and no constraint
 * definitions.
 */
using ObviRex.Data.Tables;
using System;
using ObviRex.Data.Expressions;
using ObviRex.Data.GSQL;

namespace ObviRex.Data
{
    public class SqliteTextGenerator : SQLTextGenerator
    {
        public override string SafetiyStartChar => "[";
        public override string SafetiyEndChar => "]";

        public override string LastAutoId => "LAST_INSERT_ROWID()";

        /// <summary>
        /// datetime('now') gives UTC; the 'localtime' modifier shifts it to the local zone.
        /// </summary>
        public override string GetNow => "(datetime('now', 'localtime'))";

        protected override string ProcessColumnDefine(ColumnDefine columnDefine)
        {
            columnDefine.Comment = null;//sqlite不支持创建表时强制添加列注释.
            return base.ProcessColumnDefine(columnDefine);
        }
        protected override string ColumnAutoincrement()
        {
            return "AUTOINCREMENT";
        }

        protected override string ProcessDataType(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Int:
                case DataType.Long:
                    // SQLite accepts AUTOINCREMENT only on an INTEGER PRIMARY KEY, so Int and Long
                    // both map to INTEGER.
                    return "INTEGER";
            }
            return base.ProcessDataType(dataType);
        }
        protected override string ProcessExpression(BooleanExpression boolean)
        {
            return boolean.Content ? "1" : "0";
        }

        protected override NativeSQLCommandScript ProcessStatement(CreateTableStatement statement)
        {    
            return base.ProcessStatement(statement);
        }
        protected override string ProcessConstraintDefine(ConstraintDefine constraintDefine)
        {
            throw new Exception("SQLITE不支持复杂的约束.");
        }
    }
}
