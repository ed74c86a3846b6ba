/*
 * Stores accounts, roles, permissions, login devices, login and operation logs, and SMS codes,
 * with each method running one or two SQL statements through the inherited db object. Each role Id
 * is a single power-of-two bit, and a user's RoleFlag is a bitmask of such bits, so GetUserRoles
 * and GetPermissions select rows with a bitwise AND against the flag. After MatchPassword has
 * found the user, SetLoginDevice records or refreshes the device row whose token
 * MatchLoginDeviceToken later checks by age. SMS codes are kept as one row per mobile number and
 * judged against a timeout on the application clock. The tables come from the embedded
 * accounts.txt script through the base class.
 */
using System;
using System.Linq;
using ObviRex.Data;

namespace ObviRex.Data.DAOS
{
    /// <summary>
    /// All queries run against the Database given to the constructor, and in this class only
    /// MatchPassword(string) reads the inherited userid.
    /// </summary>
    public class AccountsDAO : DAO
    {
        /// <summary>
        /// The base class resolves this to the embedded resource ObviRex.Data.DAOS.accounts.txt.
        /// </summary>
        protected override string InitScriptFileName { get { return "accounts.txt"; } }

        public AccountsDAO(Database p_db, int p_userid)
            : base(p_db, p_userid)
        {

        }

        /// <summary>
        /// A row of Account_Roles whose Id must be a single power of two, which InsertRole
        /// enforces, so that it can serve as one bit of a user's RoleFlag.
        /// </summary>
        public class Role
        {
            public Role()
            {
            }
            public Role(int id, string name)
            {
                this.Id = id;
                this.Name = name;
            }
            public int Id { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Filled from Account_Users by GetUser. RoleFlag holds the bits of the user's roles, and a
        /// Status below zero fails EnsureUserStatus.
        /// </summary>
        public class User
        {
            public int Id { get; set; }
            /// <summary>
            /// A GUID string set by InsertAccount, which retries until no other user holds it.
            /// GetUserIdByTicket finds users by this value.
            /// </summary>
            public string Ticket { get; set; }
            public int RoleFlag { get; set; }
            public string Name { get; set; }
            public int Status { get; set; }
            public DateTime CreateTime { get; set; }
            public string DisplayName { get; set; }

            public User()
            {
            }
        }

        /// <summary>
        /// A row of Account_Permissions whose RoleId is one role bit. The Area, Controller and
        /// Action columns that SetPermission writes have no properties here.
        /// </summary>
        public class Permission
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int RoleId { get; set; }
            public bool Enabled { get; set; }

            public Permission()
            {
            }
        }

        #region 角色

        //GET LIST
        public Role[] GetRoles()
        {
            // Returns every role, whoever holds it. GetUserRoles gives the roles of one user.
            string sql = @"SELECT * FROM `Account_Roles`;";
            var ls = db.ExecuteArray<Role>(sql);
            return ls;
        }

        public int GetUserRoleFlag(int uid)
        {
            // Throws when no user row matches, so GetUserRoles never goes on to query roles for a
            // missing user.
            string sql = string.Format("SELECT `RoleFlag` FROM `Account_Users` WHERE `Id`={0};", uid);
            int? roleflag = db.ExecuteScalar<int?>(sql);
            if (roleflag == null)
            {
                throw new Exception("用户不存在。");
            }
            return roleflag.Value;
        }

        public Role[] GetUserRoles(int uid)
        {
            int roleflag = GetUserRoleFlag(uid);
            // A role is selected when its bit is set in the flag. With roleflag 5 (binary 101),
            // roles 1 and 4 match, and role 2 does not because 2 & 5 = 0.
            string sql = @"SELECT * FROM `Account_Roles` WHERE (`Id` & @roleflag)=`Id`;";
            var ls = db.ExecuteArray<Role>(sql, new { roleflag });
            return ls;
        }

        public Role GetRole(int rid)
        {
            string sql = string.Format(@"SELECT * FROM `Account_Roles` WHERE `Id`={0};", rid);
            Role obj = db.ExecuteObject<Role>(sql);
            return obj;
        }

        //CREATE ROLE
        public int InsertRole(int roleid, string rolename)
        {
            // Ids must be positive powers of two so that each role has its own bit in RoleFlag.
            if (roleid <= 0)
            {
                throw new Exception("角色Id不能为0且不能小于0.");
            }
            // n & (n - 1) clears the lowest set bit, so the result is zero only for a power of
            // two. For example, 8 & 7 = 0 passes, while 6 & 5 = 4 is rejected.
            if ((roleid & (roleid - 1)) != 0)
            {
                throw new Exception("角色Id必须是2的N次方。");
            }
            string sql = @"INSERT INTO `Account_Roles`(`Id`,`Name`)VALUES(@Id,@Name);SELECT LAST_INSERT_ID();";
            db.ExecuteNonQuery(sql, new { Id = roleid, Name = rolename });
            // Returns roleid unchanged, since the insert writes the caller's Id explicitly instead
            // of having the table generate one.
            return roleid;
        }

        public void DeleteRole(int roleid)
        {
            // Always throws, so role rows are never removed through this class, and bits already
            // stored in users' RoleFlag values keep a matching role.
            throw new NotSupportedException("正常情况下，角色一经创建就不允许再删除，删除已被用户引用的角色会导致系统逻辑错误。");
        }

        public bool ExistsRoleName(string rname)
        {
            string sql = @"SELECT COUNT(`Id`) FROM `Account_Roles` WHERE `Name`=@Name";
            // InsertRole makes no name check of its own, so this exact-name count is the way to
            // test for a duplicate name before inserting.
            int r = db.ExecuteInt32(sql, new { Name = rname });
            return r > 0;
        }

        public void UpdateRoleName(int roleid, string rolename)
        {
            string sql = @"UPDATE `Account_Roles` SET `Name`=@Name WHERE `Id`=@Id;";
            db.ExecuteNonQuery(sql, new
            {
                Id = roleid,
                Name = rolename
            });
        }

        #endregion 角色

        #region 用户

        /// <summary>
        /// 若账户被封停，抛出异常
        /// </summary>
        public void EnsureUserStatus(int uid)
        {
            // A user passes only when the row exists, Status is zero or greater, and BanTime is
            // NULL or not earlier than the database's NOW(). A missing user also counts 0 and
            // throws the same ban message.
            string sql = string.Format("SELECT Count(*) FROM `Account_Users` WHERE `Id`={0} AND `Status`>=0 AND (`BanTime` IS NULL OR `BanTime`>=NOW());", uid);
            int r = db.ExecuteInt32(sql);
            if (r == 0)
            {
                throw new Exception("账号已被封停。");
            }
        }

        /// <summary>
        /// 取得用户封停时间
        /// 返回null表示没被封停
        /// </summary>
        public DateTime? GetBanTime(int uid)
        {
            string sql = string.Format("SELECT `BanTime` FROM `Account_Users` WHERE `Id`={0};", uid);
            return db.ExecuteScalar<DateTime?>(sql);
        }

        public bool ExistsUser(int uid)
        {
            string sql = string.Format("SELECT Count(*) FROM `Account_Users` WHERE `Id`={0};", uid);
            int r = db.ExecuteInt32(sql);
            return r > 0;
        }

        /// <summary>
        /// 用户名是否已存在
        /// </summary>
        public bool ExitsUserName(string username)
        {
            // Delegates to GetUserIdByName, so "exists" means exactly that a row with this Name
            // yields an Id.
            var id = GetUserIdByName(username);
            return id != null;
        }

        /// <summary>
        /// 根据用户名提取用户Id
        /// </summary>
        /// <returns>
        /// 返回用户Id，不存在用户名返回null
        /// </returns>
        public int? GetUserIdByName(string username)
        {
            string sql = @"SELECT `Id` FROM `Account_Users` WHERE `Name`=@Name;";
            int? uid = db.ExecuteScalar<int?>(sql, new { Name = username });
            return uid;
        }

        public string GetUserName(int uid)
        {
            // -1 is the operator Id the DAO base uses for automatic initialization, so it maps to
            // a fixed label and no query is run.
            if (uid == -1)
            {
                return "*系统账户*";
            }
            string sql = @"SELECT `Name` FROM `Account_Users` WHERE `Id`=@uid;";
            return db.ExecuteString(sql, new { uid });

        }

        /// <summary>
        /// 根据用户ticket提取用户Id
        /// </summary>
        /// <returns>
        /// 返回用户Id，不存在用户名返回null
        /// </returns>
        public int? GetUserIdByTicket(string ticket)
        {
            string sql = @"SELECT `Id` FROM `Account_Users` WHERE `Ticket`=@ticket;";
            int? uid = db.ExecuteScalar<int?>(sql, new { ticket });
            return uid;
        }

        public string GetUserTicket(int uid)
        {
            string sql = @"SELECT `Ticket` FROM `Account_Users` WHERE `Id`=@uid;";
            return db.ExecuteString(sql, new { uid });
        }

        public void SetUserTicket(int uid, string ticket)
        {
            // Writes the ticket without the uniqueness retry that InsertAccount performs, so the
            // caller must pass a value that no other user holds.
            string sql = @"UPDATE `Account_Users` SET `Ticket`=@ticket WHERE `Id`=@uid;";
            db.ExecuteNonQuery(sql, new
            {
                uid,
                ticket
            });
        }

        public int GetUsersCount()
        {
            string sql = @"SELECT COUNT(*) FROM `Account_Users`;";
            int r = db.ExecuteInt32(sql);
            return r;
        }

        /// <summary>
        /// 取得用户数据
        /// </summary>
        public User GetUser(int userid)
        {
            // Status, RoleFlag and Ticket come back on the object, but User has no property for
            // the Password column.
            string sql = string.Format(@"SELECT *  FROM `Account_Users` WHERE `Id`={0};", userid);
            User obj = db.ExecuteObject<User>(sql);
            return obj;
        }

        /// <summary>
        /// 取得用户状态
        /// </summary>
        public int GetUserStatus(int userid)
        {
            string sql = string.Format("SELECT `Status` from `Account_Users` WHERE  `Id`={0};", userid);
            int r = db.ExecuteInt32(sql);
            return r;
        }

        /// <summary>
        /// 创建新账号
        /// </summary>
        public int InsertAccount(string name, string pwd_md5, int roleflag)
        {
            // Draws GUIDs until GetUserIdByTicket finds no user holding one, so the ticket written
            // below was unused when checked. A collision only costs one more pass of the loop.
            string ticket = "";
            while (true)
            {
                ticket = Guid.NewGuid().ToString();
                var x = GetUserIdByTicket(ticket);
                if (x == null)
                {
                    break;
                }
            }

            // The trailing SELECT LAST_INSERT_ID() makes the batch yield the new generated Id,
            // which ExecuteInt32 returns as the account Id. Status, DisplayName and BanTime are
            // not written here.
            string sql = @"INSERT INTO `Account_Users`(`Name`,`Password`,`RoleFlag`,`Ticket`)VALUES(@Name,@Password,@RoleFlag,@Ticket);SELECT LAST_INSERT_ID();";
            int uid = db.ExecuteInt32(sql, new
            {
                Name = name,
                Password = pwd_md5,
                RoleFlag = roleflag,
                Ticket = ticket
            });
            return uid;
        }

        public void UpdateUserName(int uid, string name)
        {
            // No uniqueness check is made. Call ExitsUserName first if names must stay unique,
            // because GetUserIdByName and MatchPassword look users up by Name.
            string sql = @"UPDATE `Account_Users` SET `Name`=@name WHERE `Id`=@uid;";
            db.ExecuteNonQuery(sql, new
            {
                uid,
                name
            });
        }

        public void UpdateUserDisplayName(int uid, string disname)
        {
            string sql = @"UPDATE `Account_Users` SET `DisplayName`=@disname WHERE `Id`=@uid;";
            db.ExecuteNonQuery(sql, new
            {
                uid,
                disname
            });
        }

        public void UpdateUserRoleFlag(int uid, int roleflag)
        {
            // roleflag replaces the whole mask. To add role 4 to a user whose flag is 1, pass 5,
            // not 4.
            string sql = @"UPDATE `Account_Users` SET `RoleFlag`=@roleflag WHERE `Id`=@uid;";
            db.ExecuteNonQuery(sql, new
            {
                uid,
                roleflag
            });
        }

        [Obsolete("一般情况下不允许删除用户数据")]
        public void DeleteUser(int userid)
        {
            string sql = string.Format(@"DELETE FROM `Account_Users` WHERE `Id`={0};", userid);
            db.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 升级或降级用户状态
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="userStatus"></param>
        public void UpdateUserStatus(int uid, int userStatus)
        {
            string sql = string.Format(@"UPDATE `Account_Users` SET `Status`={0} WHERE `Id`={1}", userStatus, uid);
            db.ExecuteNonQuery(sql);
        }

        public void UpdateUserStatus(int uid, UserStatus userStatus)
        {
            // Casts the UserStatus enum to its integer value and stores it through the int
            // overload.
            UpdateUserStatus(uid, (int)userStatus);
        }

        public void UpdateUserPassword(int uid, string pwd_md5)
        {
            string sql = string.Format(@"UPDATE `Account_Users` SET `Password`=@Password WHERE `Id`={0}", uid);
            db.ExecuteNonQuery(sql, new { Password = pwd_md5 });
        }

        /// <summary>
        /// 匹配密码
        /// </summary>
        /// <returns>匹配成功则返回对应的UserId,失败则返回null</returns>
        public int? MatchPassword(string uname, string pwd_md5)
        {
            // The name and the stored password string must both match exactly. pwd_md5 is compared
            // as given, so it must be in the same form that InsertAccount or UpdateUserPassword
            // stored.
            string sql = @"SELECT `Id` FROM `Account_Users` WHERE `Name`=@Name AND `Password`=@Password;";
            int? uid = db.ExecuteScalar<int?>(sql, new
            {
                Name = uname,
                Password = pwd_md5
            });
            return uid;
        }

        /// <summary>
        /// 匹配密码，不匹配则抛出异常
        /// </summary>
        public void MatchPassword(int uid, string pwd_md5)
        {
            // Unlike the name-based overload, this one reports failure by throwing, and a missing
            // Id and a wrong password give the same message.
            string sql = @"SELECT COUNT(*) FROM `Account_Users` WHERE `Id`=@Id AND `Password`=@Password;";
            int uc = db.ExecuteScalar<int>(sql, new
            {
                Id = uid,
                Password = pwd_md5
            });
            if (uc == 0)
            {
                throw new Exception("用户不存在或密码不正确。");
            }
        }

        /// <summary>
        /// 匹配当前用户密码
        /// </summary>
        public void MatchPassword(string pwd_md5)
        {
            // Uses the userid field set at construction, so the check applies to whichever
            // operator this DAO was built for.
            string sql = string.Format(@"SELECT `Id` FROM `Account_Users` WHERE `Password`=@Password AND `Id`={0};", userid);
            int? uid = db.ExecuteScalar<int?>(sql, new { Password = pwd_md5 });
            if (uid == null)
            {
                throw new Exception("当前密码不正确。");
            }
        }
        #endregion 用户

        #region 权限

        public Permission[] GetPermissions(int roleflag)
        {
            // A row applies when its RoleId bit is set in roleflag. With roleflag 6, rows for
            // roles 2 and 4 come back and rows for role 1 do not. Disabled rows are returned too,
            // with Enabled as stored.
            string sql = @"SELECT * FROM `Account_Permissions` WHERE (`RoleId`&@roleflag)=`RoleId`;";
            var ls = db.ExecuteArray<Permission>(sql, new { roleflag });
            return ls;
        }

        /// <summary>
        /// The parameters come in the order action, controller, area, which is the reverse of the
        /// column order Area, Controller, Action in the statements below.
        /// </summary>
        public void SetPermission(int roleid, string action, string controller, string area, bool enabled)
        {
            // One anonymous object supplies the parameters for both the existence check and the
            // write that follows it.
            var vo = new
            {
                roleid,
                area,
                controller,
                action,
                enabled
            };
            // A permission is keyed by Area, Controller, Action and RoleId. The count decides
            // whether a new row is inserted or only Enabled is updated on the existing row.
            string sql0 = @"SELECT COUNT(*) FROM `Account_Permissions` WHERE `Area`=@Area AND `Controller`=@Controller AND `Action`=@Action AND `RoleId`=@RoleId;";
            int c = db.ExecuteInt32(sql0, vo);
            if (c == 0)
            {
                string sql = @"INSERT INTO `Account_Permissions`(`Area`, `Controller`, `Action`,`RoleId`,`Enabled`)VALUES(@Area,@Controller,@Action,@RoleId,@Enabled);";
                db.ExecuteNonQuery(sql, vo);
            }
            else
            {
                string sql = @"UPDATE `Account_Permissions` SET `Enabled`=@Enabled WHERE `Area`=@Area AND `Controller`=@Controller AND `Action`=@Action AND `RoleId`=@RoleId;";
                db.ExecuteNonQuery(sql, vo);
            }
        }

        #endregion 权限

        #region 登录设备管理

        /// <summary>
        /// 设置登录设备（完成登录操作后调用）
        /// </summary>
        /// <returns>返回登录设备Id</returns>
        public int SetLoginDevice(int UserId, string DeviceType, string Fingerprint, string DeviceData, string Display, string Token)
        {
            // A device is identified by the pair UserId and Fingerprint, so the same fingerprint
            // used by two users gives two separate rows.
            string sql = @"SELECT `Id` FROM `Account_LoginDevice` WHERE `UserId`=@UserId AND `Fingerprint`=@Fingerprint;";
            int? eid = db.ExecuteScalar<int?>(sql, new
            {
                Fingerprint,
                UserId,
            });

            if (eid != null)
            {
                // Reuses the existing row and sets both TokenUpdateTime and LastLoginTime to the
                // database's NOW(), which restarts the token age that MatchLoginDeviceToken
                // checks.
                string sql2 = @"UPDATE `Account_LoginDevice` SET `DeviceType`=@DeviceType,`DeviceData`=@DeviceData,`Display`=@Display,`Token`=@Token,`TokenUpdateTime`=NOW(),`LastLoginTime`=NOW() WHERE `Id`=@Id;";
                db.ExecuteNonQuery(sql2,
                    new
                    {
                        Id = eid.Value,
                        UserId,
                        DeviceType,
                        Fingerprint,
                        DeviceData,
                        Display,
                        Token
                    }
                    );
                return eid.Value;
            }
            else
            {
                // A new row's Id comes from SELECT LAST_INSERT_ID(). TokenUpdateTime and
                // LastLoginTime are not written by this statement.
                string sql3 = @"INSERT INTO `Account_LoginDevice`(`UserId`,`DeviceType`,`Fingerprint`,`DeviceData`,`Display`,`Token`)VALUES(@UserId,@DeviceType,@Fingerprint,@DeviceData,@Display,@Token);SELECT LAST_INSERT_ID();";
                int nid = db.ExecuteInt32(sql3, new
                {
                    UserId,
                    DeviceType,
                    Fingerprint,
                    DeviceData,
                    Display,
                    Token
                });
                return nid;
            }
        }

        public int DeleteLoginDevice(int Id)
        {
            string sql = @"DELETE FROM `Account_LoginDevice` WHERE `Id`=@Id;";
            return db.ExecuteNonQuery(sql, new { Id });

        }

        public void UpdateDeviceLastLoginTime(int Id)
        {
            // Changes only LastLoginTime and leaves the token and its age as they were.
            string sql = @"UPDATE `Account_LoginDevice` SET `LastLoginTime`=NOW() WHERE `Id`=@Id;";
            db.ExecuteNonQuery(sql, new { Id });
        }

        /// <summary>
        /// 更新登录设备的Token信息
        /// </summary>
        public void UpdateLoginDeviceToken(int UserId, string Fingerprint, string Token)
        {
            // Matches by UserId and Fingerprint, as SetLoginDevice does, and resets
            // TokenUpdateTime so the token's validity window starts again. If no such row exists,
            // no row is changed.
            string sql = @"UPDATE `Account_LoginDevice` SET Token=@Token,`TokenUpdateTime`=NOW() WHERE `UserId`=@UserId AND `Fingerprint`=@Fingerprint;";
            db.ExecuteNonQuery(sql, new
            {
                UserId,
                Fingerprint,
                Token
            });
        }

        /// <summary>
        /// 匹配登录设备Token
        /// </summary>
        /// <param name="tokenIndate">Token有效期</param>
        /// <param name="loginDeviceId">返回的登录设备Id</param>
        /// <returns>返回的登录设备对应的用户Id</returns>
        public int MatchLoginDeviceToken(string Fingerprint, string Token, TimeSpan tokenIndate, out int loginDeviceId)
        {
            // Finds the device by Fingerprint and Token only, not by user, and takes the user Id
            // from the matched row.
            string sql = @"SELECT `Id`,`UserId`,`TokenUpdateTime`,NOW() AS `dbNow` FROM `Account_LoginDevice` WHERE `Fingerprint`=@Fingerprint AND Token=@Token;";
            var obj = db.ExecuteObject<LoginDeviceModel>(sql, new
            {
                Fingerprint,
                Token
            });
            // No row means the fingerprint and token pair is unknown, so the caller has to log in
            // again.
            if (obj == null)
            {
                throw new Exception("无效的设备信息，请重新登录。");
            }
            loginDeviceId = obj.Id;
            // The token's age is the application's DateTime.Now minus TokenUpdateTime. With a
            // tokenIndate of 7 days, a token refreshed 8 days ago throws, while one refreshed 6
            // days ago returns the user Id.
            DateTime dbNow = DateTime.Now;
            if (dbNow - obj.TokenUpdateTime > tokenIndate)
            {
                throw new Exception("设备登录信息已过期，请重新登录。");
            }
            return obj.UserId;
        }

        #endregion 登录设备管理

        /// <summary>
        /// 写入登录日志
        /// </summary>
        public void InsertLoginLog(int UserId, bool IsSuccess, string Message, DateTime LoginTime, string IpAddress, string DeviceType, string DeviceFingerprint, string DeviceData, string DeviceDisplay)
        {
            // Writes one row per attempt with the values as given. LoginTime comes from the
            // caller, not from the database clock.
            string sql = @"INSERT INTO `Account_LoginLog`(`UserId`,`IsSuccess`,`Message`,`LoginTime`,`IpAddress`,`DeviceType`,`DeviceFingerprint`,`DeviceData`,`DeviceDisplay`)VALUES(@UserId,@IsSuccess,@Message,@LoginTime,@IpAddress,@DeviceType,@DeviceFingerprint,@DeviceData,@DeviceDisplay);";
            db.ExecuteNonQuery(sql, new
            {
                UserId,
                IsSuccess,
                Message,
                LoginTime,
                IpAddress,
                DeviceType,
                DeviceFingerprint,
                DeviceData,
                DeviceDisplay
            });
        }

        /// <summary>
        /// 写入操作日志
        /// </summary>
        /// <param name="uid">帐户Id</param>
        /// <param name="opruid">操作人帐户Id</param>
        /// <param name="opname">操作名称</param>
        /// <param name="remark">备注</param>
        public void InsertOpeartionLog(int uid, int opruid, string opname, string remark)
        {
            string sql = @"INSERT INTO `Account_OperationLog`(`UserId`,`OperatorUserId`,`OperationName`,`Remark`)VALUES(@uid,@opruid,@opname,@remark);";
            db.ExecuteNonQuery(sql, new
            {
                uid,
                opruid,
                opname,
                remark
            });
        }

        #region SMS
        public void SetSMSCode(string mobile, string code)
        {
            // Keeps one code per mobile number. An existing row gets the new code and a fresh
            // GenTime, and otherwise a row with only Mobile and CODE is inserted.
            string sql = @"SELECT COUNT(*) FROM `Account_SMSCode` WHERE Mobile=@mobile;";
            int r = db.ExecuteInt32(sql, new { mobile });
            if (r > 0)
            {
                sql = "UPDATE `Account_SMSCode` SET CODE=@code,GenTime=NOW() WHERE Mobile=@mobile;";
            }
            else
            {
                sql = @"INSERT INTO `Account_SMSCode`( Mobile, CODE) VALUES(@mobile,@code);";
            }
            db.ExecuteNonQuery(sql, new
            {
                mobile,
                code
            });
        }

        public DateTime GetLastSMSTime(string mobile)
        {
            string sql = @"SELECT GenTime FROM `Account_SMSCode` WHERE Mobile=@mobile;";
            // Reads the GenTime stored by SetSMSCode, from which CheckAllowSendSMS measures the
            // resend interval.
            DateTime t = db.ExecuteScalar<DateTime>(sql, new { mobile });
            return t;
        }

        /// <summary>
        /// 检查发送验证码时间
        /// </summary>
        /// <param name="mobile"></param>
        /// <param name="timeSpan"></param>
        /// <returns>返回0则允许立即发送，否则应提示：timeSpan-n过一会再发</returns>
        public double CheckAllowSendSMS(string mobile, TimeSpan timeSpan)
        {
            DateTime lt = GetLastSMSTime(mobile);
            // Example: with a timeSpan of 60 seconds and a code sent 45 seconds ago, n is 45
            // seconds and the method returns 15. At 60 seconds or later it returns 0.
            TimeSpan n = DateTime.Now - lt;
            if (n < timeSpan)
            {
                return (timeSpan - n).TotalSeconds;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 返回null则没有或超时
        /// </summary>
        public string GetSMSCode(string mobile, TimeSpan timeout)
        {
            string sql = @"SELECT `CODE`,`GenTime` FROM `Account_SMSCode` WHERE Mobile=@mobile;";
            var obj = db.ExecuteObject<SMSCodeModel>(sql, new
            {
                mobile
            });

            if (obj == null)
            {
                return null;
            }
            // Example: with a 5-minute timeout, a code generated 6 minutes ago is treated as
            // absent and null is returned.
            if (DateTime.Now - obj.GenTime > timeout)
            {
                return null;
            }

            return obj.CODE;
        }

        public bool MatchSMSCode(string mobile, string code, TimeSpan timeout)
        {
            // Rejects null or empty input first. Without this check, a null code would equal the
            // null that GetSMSCode returns for a missing or expired entry and would pass.
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }
            string s = GetSMSCode(mobile, timeout);
            // String == compares ordinally, so the match is case-sensitive and exact.
            return code == s;
        }

        public void EnsureSMSCode(string mobile, string code, TimeSpan timeout)
        {
            // A wrong, missing or expired code all throw the same message.
            if (!MatchSMSCode(mobile, code, timeout))
            {
                throw new Exception("短信验证码错误。");
            }
        }
        #endregion SMS
    }
}
