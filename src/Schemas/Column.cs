/*
 * Column metadata built on the shared name, alias and comment. It adds key and auto-increment
 * flags, an optional seed, and the column that a foreign key points at. The constraint classes
 * hold no data, except the name on UniqueConstraint.
 */
using ObviRex;

namespace ObviRex.Data.Schemas
{
    /// <summary>
    /// 表示一个列
    /// </summary>
    public class Column : AliasObject
    {
        public bool IsPrimaryKey
        {
            get;
            set;
        }

        public bool IsAutoIncrement
        {
            get;
            set;
        }

        /// <summary>
        /// 自动增加的种子
        /// </summary>
        public int? AutoIncrementSeed { get; set; }

        public Column ForeignKey
        {
            get;
            set;
        }
    }

    public class ForeignKeyConstraint
    {
    }

    class NotNullConstraint
    {
    }

    public class PrimaryKeyConstraint
    {
    }

    public class UniqueConstraint : IConstraint
    {
        public string Name
        {
            get;
            set;
        }
    }
}
