/*
 * A row of Account_LoginDevice. MatchLoginDeviceToken reads only Id, UserId and TokenUpdateTime
 * into it.
 */
using System;

namespace ObviRex.Data.DAOS
{
    public class LoginDeviceModel
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string DeviceType { get; set; }
        public string Fingerprint { get; set; }
        public string DeviceData { get; set; }
        public string Display { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Time of the last token refresh, from which token expiry is measured.
        /// </summary>
        public DateTime TokenUpdateTime { get; set; }
        public DateTime LastLoginTime { get; set; }
    }
}
