/*
 * Adapts the shared SQL generator to MySQL: LAST_INSERT_ID() and NOW() for the last id and current
 * time, and MySQL names for several types, with the base deciding the rest. Quote characters,
 * autoincrement and boolean rendering are left to the base.
 */
using System;
using ObviRex.Data.Expressions;
using ObviRex.Data.Tables;
using ObviRex.Data.GSQL;

namespace ObviRex.Data
{
    public class MySqlTextGenerator : SQLTextGenerator
    {
        public override string LastAutoId => "LAST_INSERT_ID()";
        public override string GetNow { get => "NOW()"; }

        protected override string ProcessExpression(BinaryExpression bin)
        {
            return base.ProcessExpression(bin);
        }
        protected override string ProcessDataType(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Binary:
                    return "LONGBLOB";
                case DataType.Long:
                    return "BIGINT";
                case DataType.DateTime:
                    return "DATETIME";
                case DataType.Date:
                    return "DATE";
                case DataType.Time:
                    return "TIME";
                case DataType.Guid:
                    // A Guid is 128 bits, so its sixteen raw bytes fit this column exactly.
                    return "BINARY(16)";
                case DataType.Text:
                    return "LONGTEXT";
                case DataType.Boolean:
                    return "BIT";
            }
            return base.ProcessDataType(dataType);
        }
    }
}
