/*
 * Administrative area levels, numbered from 1 for country to 5 for street, with 0 for none.
 */
namespace ObviRex.Data.DAOS
{
    /// <summary>
    /// 行政区域级别
    /// </summary>
    public enum DistrictAreaLevel
    {
        None = 0,
        Country = 1,
        Province = 2,
        City = 3,
        District = 4,
        Street = 5
    }
}
