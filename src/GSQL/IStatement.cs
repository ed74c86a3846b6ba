namespace ObviRex.Data.GSQL
{
    /// <summary>
    /// GSQL语句
    /// </summary>
    public interface IStatement
    {
    }
}
