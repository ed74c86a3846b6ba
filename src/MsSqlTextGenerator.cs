/*
 * Adapts the shared SQL generator to SQL Server: bracket pairs for SafetiyStartChar and
 * SafetiyEndChar, @@IDENTITY and GETDATE() for the last id and current time, IDENTITY(1,1) for
 * autoincrement, its own type names, booleans as 1 or 0, and no column comments.
 */
using ObviRex.Data.Expressions;
using ObviRex.Data.Tables;
using ObviRex.Data.GSQL;

namespace ObviRex.Data
{
    public class MsSqlTextGenerator : SQLTextGenerator
    {
        public override string SafetiyStartChar => "[";
        public override string SafetiyEndChar => "]";

        public override string LastAutoId => "@@IDENTITY";

        public override string GetNow { get => "GETDATE()"; }

        protected override string ProcessExpression(BinaryExpression bin)
        {
            return base.ProcessExpression(bin);
        }

        /// <summary>
        /// SQL Server writes an identity column as IDENTITY(seed, step).
        /// </summary>
        protected override string ColumnAutoincrement()
        {
            return "IDENTITY(1,1)";
        }

        protected override string ProcessColumnDefine(ColumnDefine columnDefine)
        {
            // This clears Comment on the caller's ColumnDefine itself, so the object has lost its
            // comment after rendering.
            columnDefine.Comment = null;//SQL Server不支持在列定义中添加注释.
            return base.ProcessColumnDefine(columnDefine);
        }

        /// <summary>
        /// SQL Server's names for the types whose GSQL names it lacks; the rest fall back to the base.
        /// </summary>
        protected override string ProcessDataType(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Long:
                    return "BIGINT";
                case DataType.Boolean:
                    return "BIT";
                case DataType.Text:
                    return "NVARCHAR(MAX)";
                case DataType.Binary:
                    return "VARBINARY(MAX)";
                case DataType.Guid:
                    return "UNIQUEIDENTIFIER";
            }
            return base.ProcessDataType(dataType);
        }

        protected override string ProcessExpression(BooleanExpression boolean)
        {
            // SQL Server has no TRUE or FALSE literals and Boolean maps to BIT, so true renders as
            // 1.
            return boolean.Content ? "1" : "0";
        }
    }
}
