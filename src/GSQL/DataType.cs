/*
 * Column types GSQL accepts. The lexer reads each name as a keyword, and the parser maps it to
 * this enum by name, ignoring case.
 */
namespace ObviRex.Data.GSQL
{
    /// <summary>
    /// GSQL的数据类型
    /// </summary>
    public enum DataType
    {
        Int,
        Long,
        Decimal,
        Boolean,
        Char,
        NChar,
        VarChar,
        NVarChar,
        Text,
        Binary,
        Guid,
        DateTime,
        Date,
        Time
    }
}
