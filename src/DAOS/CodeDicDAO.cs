/*
 * Reads and writes named code dictionaries. A CodeDic row names a dictionary, and its
 * CodeDic_Values rows hold key and value pairs under that dicid. Lookups by name first resolve the
 * dicid through GetCodeDicId and then query the value rows, so an unknown dictionary is caught
 * before any value query runs. The tables come from the embedded codedic.txt script.
 */
using System.Collections.Generic;
using System.Data;
using System;
using ObviRex.Data;

namespace ObviRex.Data.DAOS
{
    public class CodeDicDAO : DAO
    {
        public CodeDicDAO(Database p_db, int p_userid)
            : base(p_db, p_userid)
        {
        }

        protected override string InitScriptFileName { get { return "codedic.txt"; } }

        public CodeDicModel[] GetAllCodeDic()
        {
            string sql = @"SELECT * FROM `CodeDic`;";
            return db.ExecuteArray<CodeDicModel>(sql);
        }

        /// <summary>
        /// 获取代码字典
        /// 不存在时抛出异常
        /// </summary>
        public Dictionary<string, string> GetCodeDic(string dicname)
        {
            // Resolving the name first makes an unknown dictionary throw instead of yielding an
            // empty result.
            int? dicid = GetCodeDicId(dicname);
            if (dicid != null)
            {
                string sql = @"SELECT `dickey`,`dicvalue` FROM `CodeDic_Values` WHERE `dicid`=@dicid;";
                DataTable t = db.ExecuteDataTable(sql, new { dicid });
                Dictionary<string, string> r = new Dictionary<string, string>();
                foreach (DataRow dr in t.Rows)
                {
                    // Add throws ArgumentException if two rows share a dickey, and a NULL column
                    // becomes an empty string through DBNull's ToString.
                    r.Add(dr["dickey"].ToString(), dr["dicvalue"].ToString());
                }
                return r;
            }
            else
            {
                throw new Exception("不存在代码字典：[" + dicname + "]");
            }
        }

        /// <summary>
        /// 判断代码字典是否存在
        /// </summary>
        public bool ExistsCodeDic(string dicname)
        {
            string sql = @"SELECT COUNT(dicid) FROM `CodeDic` WHERE `dicname`=@dicname;";
            int eid = db.ExecuteInt32(sql, new { dicname });
            return eid > 0;
        }

        /// <summary>
        /// 获取代码字典Id
        /// </summary>
        /// <returns>存在则返回Id，不存在则返回null</returns>
        public int? GetCodeDicId(string dicname)
        {
            string sql = "SELECT `dicid` FROM `CodeDic` WHERE `dicname`=@dicname";
            int? dicid = db.ExecuteScalar<int?>(sql, new { dicname });
            return dicid;
        }

        /// <summary>
        /// 获取代码字典的值
        /// </summary>
        /// <returns>存在则返回值，不存在则返回Null</returns>
        public string GetCodeDicValue(string dicname, string dickey)
        {
            // Returns null for an unknown dictionary name without querying the values table.
            int? dicid = GetCodeDicId(dicname);
            if (dicid != null)
            {
                string sql = @"SELECT `dicvalue` FROM `CodeDic_Values` WHERE `dicid`=@dicid AND `dickey`=@dickey;";
                return db.ExecuteString(sql, new { dicid, dickey });
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 创建代码字典
        /// </summary>
        /// <returns>返回新代码字典描述Id</returns>
        public int InsertCodeDic(string dicname, string display = null, string remark = null)
        {
            // The trailing SELECT LAST_INSERT_ID() yields the new dictionary's generated dicid,
            // which becomes the return value.
            string sql = @"INSERT INTO `CodeDic`(`dicname`,`display`,`remark`)VALUES(@dicname,@display,@remark);SELECT LAST_INSERT_ID();";
            return db.ExecuteInt32(sql, new { dicname, display, remark });
        }

        public void InsertCodeDicValue(string dicid, string dickey, string dicvalue, string display = null, string remark = null)
        {
            // dicid is taken as a string here, so the int returned by InsertCodeDic must be
            // converted before it is passed.
            string sql = @"INSERT INTO `CodeDic_Values`(`dicid`,`dickey`,`dicvalue`,`display`,`remark`)VALUES(@dicid,@dickey,@dicvalue,@display,@remark);";
            db.ExecuteNonQuery(sql, new { dicid, dickey, dicvalue, display, remark });
        }
    }
}
