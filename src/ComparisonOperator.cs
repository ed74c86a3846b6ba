/*
 * Relational operators a condition can use: equality and ordering, the LIKE-style Contains,
 * StartWith and EndWith, and the set test In.
 */
namespace ObviRex.Data
{
    /// <summary>
    /// 比较（关系）操作符。
    /// </summary>
    public enum ComparisonOperator
    {
        Equal,
        Unequal,
        Greater,
        Less,
        GreaterOrEqual,
        LessOrEqual,
        Contains,
        StartWith,
        EndWith,
        In
    }
}
