/*
 * A named table whose Columns array holds its Column definitions.
 */
namespace ObviRex.Data.Schemas
{
    public class Table :AliasObject
    {
        /// <summary>
        /// 所有的列
        /// </summary>
        public Column[] Columns { get; set; }
    }
}
