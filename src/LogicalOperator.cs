namespace ObviRex.Data
{
    /// <summary>
    /// 逻辑操作符。
    /// </summary>
    public enum LogicalOperator
    {
        And,
        Or
    }
}
