/*
 * Where a LIKE pattern may match in the text: anywhere, at the start, or at the end.
 */
namespace ObviRex.Data
{
    /// <summary>
    /// LIKE匹配方式。
    /// </summary>
    public enum LikeMode
    {
        Contains,
        StartWith,
        EndWith
    }
}
