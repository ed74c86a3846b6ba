namespace ObviRex.Data.Schemas
{
    /// <summary>
    /// 表示一个约束
    /// </summary>
    public interface IConstraint
    {
    }
}
