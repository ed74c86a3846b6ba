/*
 * Account status values: Normal is 0 and Blocked is -1.
 */
namespace ObviRex.Data.DAOS
{
    /// <summary>
    /// 用户状态，小于0表示账号不可用
    /// </summary>
    public enum UserStatus
    {
        Normal = 0,
        Blocked = -1
    }
}
