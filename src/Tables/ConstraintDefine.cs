using System.Collections.Generic;

namespace ObviRex.Data.Tables
{
    /// <summary>
    /// 表约束：[CONSTRAINT name] PRIMARY KEY (cols) 或 UNIQUE (cols)
    /// </summary>
    public class ConstraintDefine
    {
        /// <summary>
        /// 约束名，未命名时为null
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// true为主键约束，false为唯一约束
        /// </summary>
        public bool IsPrimaryKey { get; set; }

        public List<string> Columns { get; } = new List<string>();
    }
}
