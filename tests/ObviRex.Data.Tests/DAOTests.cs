/*
 * Runs the account, code dictionary, config, district area and server file DAOs against a MariaDB
 * test database. DAOFixture opens that database once for the class and creates every table from
 * the DAOs' init scripts, and all tests here share its data. Failures are checked by a substring
 * of the exception message through the Throws helper. Most DAOs are built with user id -1.
 * AccountsDAO is also built with a real id when it checks the current user's password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObviRex.Data.DAOS;
using Xunit;

namespace ObviRex.Data.Tests
{
    /// <summary>
    /// Shared by every test in DAOTests through IClassFixture, so the schema is created once for
    /// the class.
    /// </summary>
    public class DAOFixture
    {
        public Database Db { get; } = TestDatabase.Open("obvirex_test_daos");

        public DAOFixture()
        {
            // Each InitSchema call runs that DAO's schema script, and the first test expects
            // exactly the twelve tables these five calls create.
            DAO.InitSchema<AccountsDAO>(Db);
            DAO.InitSchema<CodeDicDAO>(Db);
            DAO.InitSchema<Config_DAO>(Db);
            DAO.InitSchema<DistrictAreaDAO>(Db);
            DAO.InitSchema<ServerFileDAO>(Db);
        }
    }

    /// <summary>
    /// Points InitSchema at a script name with no resource behind it, so the error path can be
    /// tested.
    /// </summary>
    public class MissingScriptDAO : DAO
    {
        public MissingScriptDAO(Database db, int userid) : base(db, userid)
        {
        }

        protected override string InitScriptFileName => "missing.txt";
    }

    /// <summary>The five DAOs against MariaDB.</summary>
    public class DAOTests : IClassFixture<DAOFixture>
    {
        /// <summary>
        /// Past is a negative lifetime, so anything checked against it counts as already expired.
        /// </summary>
        private static readonly TimeSpan Hour = TimeSpan.FromHours(1), Past = TimeSpan.FromSeconds(-5);
        private readonly Database db;

        public DAOTests(DAOFixture f)
        {
            db = f.Db;
        }

        /// <summary>
        /// Accepts any exception type and checks only that its message contains the given text.
        /// </summary>
        private static void Throws(string message, Action a)
        {
            Assert.Contains(message, Assert.ThrowsAny<Exception>(a).Message);
        }

        [Fact]
        public void InitSchemaCreatesTablesAndRejectsMissingScript()
        {
            // Table names are lowercased and sorted, so the check does not depend on how the
            // server cases them.
            Assert.Equal("account_logindevice,account_loginlog,account_operationlog,account_permissions,account_roles,account_smscode,account_users,codedic,codedic_values,data_districtarea,server_files,sys_configs",
                db.ExecuteString("SELECT GROUP_CONCAT(LOWER(TABLE_NAME) ORDER BY 1) FROM information_schema.TABLES WHERE TABLE_SCHEMA=DATABASE()"));
            Throws("[missing.txt]数据结构资源文件不存在", () => DAO.InitSchema<MissingScriptDAO>(db));
        }

        [Fact]
        public void RolesUsersAndPasswords()
        {
            var dao = new AccountsDAO(db, -1);
            // Role ids must be powers of two, and InsertRole returns the id it was given.
            foreach (int r in new[] { 1, 2, 4 })
            {
                Assert.Equal(r, dao.InsertRole(r, "role" + r));
            }
            // 3 is refused as not a power of two, and 0 is refused with its own message.
            Throws("2的N次方", () => dao.InsertRole(3, "bad"));
            Throws("不能为0", () => dao.InsertRole(0, "bad"));
            Assert.Throws<NotSupportedException>(() => dao.DeleteRole(1));

            // The last argument is a role mask: 5 = 1 | 4, which GetUserRoles returns as roles 1
            // and 4.
            int uid = dao.InsertAccount("alice", "pw", 5);
            int other = dao.InsertAccount("bob", "pw", 2);
            Assert.Equal(new[] { 1, 4 }, dao.GetUserRoles(uid).Select(r => r.Id).OrderBy(i => i));
            // Each account gets its own GUID ticket, and the ticket looks up back to the user id.
            string ticket = dao.GetUser(uid).Ticket;
            Assert.True(Guid.TryParse(ticket, out _));
            Assert.NotEqual(ticket, dao.GetUser(other).Ticket);
            Assert.Equal(uid, dao.GetUserIdByTicket(ticket));
            Assert.Equal(uid, dao.GetUserIdByName("alice"));

            dao.UpdateUserName(uid, "alice2");
            // After a rename, the old name no longer resolves.
            Assert.Null(dao.GetUserIdByName("alice"));
            // MatchPassword by name returns the user id or null. The id form throws on a mismatch.
            // The one-argument form checks the DAO's own user.
            Assert.Equal(uid, dao.MatchPassword("alice2", "pw"));
            Assert.Null(dao.MatchPassword("alice2", "bad"));
            dao.MatchPassword(uid, "pw");
            Throws("用户不存在或密码不正确。", () => dao.MatchPassword(uid, "bad"));
            var own = new AccountsDAO(db, uid);
            own.MatchPassword("pw");
            Throws("当前密码不正确。", () => own.MatchPassword("bad"));

            dao.EnsureUserStatus(uid);
            dao.UpdateUserStatus(uid, UserStatus.Blocked);
            // The Blocked status reads back as -1. EnsureUserStatus passes before the change and
            // throws after it.
            Assert.Equal(-1, dao.GetUserStatus(uid));
            Throws("账号已被封停。", () => dao.EnsureUserStatus(uid));
            // 2^29 is a power of two that a floating-point test would refuse.
            dao.InsertRole(1 << 29, "big");
            Assert.Equal("big", dao.GetRole(1 << 29).Name);
        }

        [Fact]
        public void PermissionsDevicesAndLogs()
        {
            var dao = new AccountsDAO(db, -1);
            // Setting the same role, action and controller again updates the row, so the later
            // false wins.
            dao.SetPermission(1, "Index", "Home", "", true);
            dao.SetPermission(1, "Index", "Home", "", false);
            dao.SetPermission(4, "Edit", "Home", "", true);
            var p = dao.GetPermissions(1).Single();
            Assert.False(p.Enabled);
            // Asking for 5 returns the permissions set for roles 1 and 4 (5 = 1 | 4). Role 2 has
            // none.
            Assert.Equal(2, dao.GetPermissions(5).Length);
            Assert.Empty(dao.GetPermissions(2));

            // The same user, platform and fingerprint reuse the device row and return the same id;
            // only the token changes.
            int id = dao.SetLoginDevice(9, "web", "fp", "d", "Chrome", "t1");
            Assert.Equal(id, dao.SetLoginDevice(9, "web", "fp", "d", "Chrome", "t2"));
            // Returns the user id and gives the device id through out. The replaced token t1 is
            // invalid, and a negative lifetime reports expiry.
            Assert.Equal(9, dao.MatchLoginDeviceToken("fp", "t2", Hour, out int dev));
            Assert.Equal(id, dev);
            Throws("无效的设备信息", () => dao.MatchLoginDeviceToken("fp", "t1", Hour, out dev));
            Throws("已过期", () => dao.MatchLoginDeviceToken("fp", "t2", Past, out dev));

            dao.InsertLoginLog(9, true, "ok", DateTime.Now, "127.0.0.1", "web", "fp", null, "Chrome");
            dao.InsertOpeartionLog(9, 1, "lock", null);
            // IsSuccess alone in the WHERE clause tests the boolean column.
            Assert.Equal(1, db.ExecuteInt32("SELECT COUNT(*) FROM Account_LoginLog WHERE UserId=9 AND IsSuccess AND IpAddress='127.0.0.1'"));
            Assert.Equal(1, db.ExecuteInt32("SELECT COUNT(*) FROM Account_OperationLog WHERE UserId=9 AND OperatorUserId=1 AND OperationName='lock'"));
        }

        [Fact]
        public void SmsCodes()
        {
            var dao = new AccountsDAO(db, -1);
            const string m = "13800000000";
            // A second code for the same mobile replaces the first, and GetSMSCode returns the
            // latest.
            dao.SetSMSCode(m, "1111");
            dao.SetSMSCode(m, "2222");
            Assert.Equal("2222", dao.GetSMSCode(m, Hour));
            Assert.True(dao.MatchSMSCode(m, "2222", Hour));
            Assert.False(dao.MatchSMSCode(m, "2222", Past));
            // An unknown number with a null code yields false rather than throwing.
            Assert.False(dao.MatchSMSCode("139", null, Hour));
            dao.EnsureSMSCode(m, "2222", Hour);
            Throws("短信验证码错误。", () => dao.EnsureSMSCode(m, "1111", Hour));
            // Right after a send with a 60 s interval, the remaining wait is a little under 60 s.
            // With a zero interval it is 0.
            double wait = dao.CheckAllowSendSMS(m, TimeSpan.FromSeconds(60));
            Assert.InRange(wait, 55, 60);
            Assert.Equal(0, dao.CheckAllowSendSMS(m, TimeSpan.Zero));
        }

        [Fact]
        public void CodeDictionaries()
        {
            var dao = new CodeDicDAO(db, -1);
            // Values are added under the dictionary id as a string, while reads go by dictionary
            // name.
            int id = dao.InsertCodeDic("sex", "性别");
            dao.InsertCodeDicValue(id.ToString(), "1", "男");
            dao.InsertCodeDicValue(id.ToString(), "2", "女");
            Assert.Equal(new Dictionary<string, string> { ["1"] = "男", ["2"] = "女" }, dao.GetCodeDic("sex"));
            Assert.Equal("女", dao.GetCodeDicValue("sex", "2"));
            // An unknown code gives null. For an unknown dictionary, GetCodeDic throws but
            // GetCodeDicValue returns null.
            Assert.Null(dao.GetCodeDicValue("sex", "9"));
            Assert.True(dao.ExistsCodeDic("sex"));
            Assert.False(dao.ExistsCodeDic("none"));
            var all = dao.GetAllCodeDic().Single();
            Assert.Equal((id, "sex", "性别"), (all.dicid, all.dicname, all.display));
            Throws("不存在代码字典：[none]", () => dao.GetCodeDic("none"));
            Assert.Null(dao.GetCodeDicValue("none", "1"));
        }

        [Fact]
        public void ConfigValues()
        {
            // Config_DAO takes no user id.
            var dao = new Config_DAO(db);
            dao.SetValue("a", "1");
            // SetValue on an existing key replaces its value.
            dao.SetValue("a", "2");
            dao.SetValue("b", "x");
            Assert.Equal("2", dao.GetValue("a"));
            Assert.Null(dao.GetValue("zz"));
            Assert.Equal(new Dictionary<string, string> { ["a"] = "2", ["b"] = "x" }, dao.GetAll());
        }

        private static DistrictAreaInfo Area(string code, string name, DistrictAreaLevel level)
        {
            return new DistrictAreaInfo { areaCode = code, areaName = name, level = level };
        }

        [Fact]
        public void DistrictAreas()
        {
            var dao = new DistrictAreaDAO(db, -1);
            var prov = Area("110000", "北京市", DistrictAreaLevel.Province);
            var city = Area("110100", "市辖区", DistrictAreaLevel.City);
            // UpdateDistrictArea stores an area and its children, and each child's parentCode
            // comes from the area passed in.
            dao.UpdateDistrictArea(prov, new[] { city });
            dao.UpdateDistrictArea(city, new[] { Area("110101", "东城区", DistrictAreaLevel.District), Area("110102", "西城区", DistrictAreaLevel.District) });
            Assert.Equal(new[] { "110101", "110102" }, dao.GetChildren("110100").Select(a => a.areaCode).OrderBy(c => c));
            Assert.Equal(new[] { "110101", "110102" }, dao.GetLevel(DistrictAreaLevel.District).Select(a => a.areaCode).OrderBy(c => c));
            Assert.Equal("110000", dao.GetLevel(DistrictAreaLevel.Province).Single().areaCode);
            var a = dao.GetArea("110101");
            // Children written here carry an updateTime in year 1990. The city, written again as a
            // parent, gets the current time, as the next check shows.
            Assert.Equal(("东城区", DistrictAreaLevel.District, "110100", 1990), (a.areaName, a.level, a.parentCode, a.updateTime.Year));
            Assert.True(dao.GetArea("110100").updateTime > DateTime.Now.AddHours(-1));
            // GetFullName walks up from the code to the top level. An unknown code gives an empty
            // array.
            Assert.Equal(new[] { "北京市", "市辖区", "东城区" }, dao.GetFullName("110101"));
            Assert.Empty(dao.GetFullName("999999"));
            Assert.Equal("110100", dao.GetParentCode("110102"));
            Assert.Null(dao.GetArea("999999"));
        }

        [Fact]
        public void ServerFiles()
        {
            var dao = new ServerFileDAO(db, -1);
            int f1 = dao.InsertServerFile(7, null, "a1", "Photo.JPG", "h1", null, "r");
            int f2 = dao.InsertServerFile(7, 3, "a2", "doc.txt", "h2", "t", null);
            int f3 = dao.InsertServerFile(7, 3, "a3", "c.png", "h4", null, null);
            var m = dao.GetServerFile(f1);
            // The extension is lowercased with its dot, isImage follows the extension, and
            // visitName is the file id joined to the third argument by an underscore.
            Assert.Equal((".jpg", true, f1 + "_a1", (int?)null, false), (m.extensionName, m.isImage, m.visitName, m.folderid, m.isDelete));

            // ExistsFileHash matches the folder (null meaning no folder), the hash and the third
            // argument together, and returns the file id or null through out.
            Assert.True(dao.ExistsFileHash(null, "h1", null, out int? found));
            Assert.Equal(f1, found);
            Assert.False(dao.ExistsFileHash(3, "h1", null, out found));
            Assert.Null(found);
            Assert.True(dao.ExistsFileHash(3, "h2", "t", out found));
            Assert.Equal(f2, found);
            Assert.False(dao.ExistsFileHash(3, "h2", null, out found));

            // UpdateServerFile changes the name, hash and remark, and the extension and isImage
            // are recomputed from the new name.
            Assert.Equal(1, dao.UpdateServerFile(f2, "Readme.MD", "h3", "rr"));
            m = dao.GetServerFile("a2");
            Assert.Equal((f2, ".md", "h3", "rr", false), (m.fileid, m.extensionName, m.hash, m.remark, m.isImage));
            // After moving to no folder, the file is found under a null folder.
            dao.ChangeFolder(f2, null);
            Assert.True(dao.ExistsFileHash(null, "h3", "t", out found));
            Assert.Equal(f2, found);

            // Deletion is soft: the row stays with isDelete and deleteTime set, and it no longer
            // matches in hash lookups.
            Assert.Equal(1, dao.DeleteServerFile(f1));
            m = dao.GetServerFile(f1);
            Assert.True(m.isDelete);
            Assert.NotNull(m.deleteTime);
            Assert.False(dao.ExistsFileHash(null, "h1", null, out found));

            // Deleted files are still returned when fetched by id.
            Assert.Equal(new[] { f1, f3 }, dao.GetServerFiles(new[] { f1, f3 }).Select(x => x.fileid).OrderBy(i => i));
            Assert.Empty(dao.GetServerFiles(new int[0]));
            // Page 2 of size 2 over user 7's three files gives 2 pages with one row on the last,
            // and the deleted file is counted.
            var page = dao.GetServerFilesByUser(7, 2, 2);
            Assert.Equal((3, 2, 1), (page.AllDataCount, page.PageCount, page.PageData.Length));
            Assert.Equal(0, dao.GetServerFilesByUser(8, 1, 2).AllDataCount);
            // A WHERE fragment with anonymous-object parameters filters the page. f2 has left
            // folder 3, so only f3 matches.
            page = dao.GetServerFiles("`folderid`=@fo", new { fo = 3 }, 1, 10);
            Assert.Equal(new[] { f3 }, page.PageData.Select(x => x.fileid));
            // With no filter, all three files come back, highest id first.
            page = dao.GetServerFiles(null, null, 1, 2);
            Assert.Equal(3, page.AllDataCount);
            Assert.Equal(new[] { f3, f2 }, page.PageData.Select(x => x.fileid));
        }
    }
}
