namespace ObviRex.Data
{
    /// <summary>
    /// 查询条件。
    /// </summary>
    public interface IQueryCondition
    {
        string ToText();
    }
}
