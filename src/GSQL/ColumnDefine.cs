/*
 * One parsed column of a CREATE TABLE statement: its name, its GSQL type with optional length and
 * scale, and the flags, default and comment that the generator writes back out.
 */
using ObviRex.Data.Expressions;

namespace ObviRex.Data.GSQL
{
    /// <summary>
    /// 列定义
    /// </summary>
    public class ColumnDefine
    {
        public NameExpression Name { get; set; }

        public DataType Type { get; set; }

        /// <summary>
        /// 长度或精度
        /// </summary>
        public int? Length { get; set; }

        /// <summary>
        /// 小数位数
        /// </summary>
        public int? Scale { get; set; }

        /// <summary>
        /// 未写NULL或NOT NULL时可为空，主键列不可为空
        /// </summary>
        public bool Nullable { get; set; } = true;

        public bool Autoincrement { get; set; }

        public bool IsPrimaryKey { get; set; }

        /// <summary>
        /// Null when the column has no DEFAULT clause.
        /// </summary>
        public Expression Default { get; set; }

        public string Comment { get; set; }
    }
}
