/*
 * Stores system settings as key and value strings in Sys_Configs. It can read one key, write one
 * key, or load the whole table into a dictionary.
 */
using System.Collections.Generic;
using System.Data;
using ObviRex.Data;

namespace ObviRex.Data.DAOS
{
    public class Config_DAO : DAO
    {
        public Config_DAO(Database p_db, int p_userid = -1)
            : base(p_db, p_userid)
        {
        }

        protected override string InitScriptFileName { get { return "config.txt"; } }

        public string GetValue(string key)
        {
            string sql = @"SELECT `cfgValue` FROM `Sys_Configs` WHERE `cfgKey`=@key;";
            return db.ExecuteString(sql, new { key });
        }

        public void SetValue(string key, string value)
        {
            // REPLACE INTO writes the pair whether or not the key already has a row.
            string sql = @"REPLACE INTO `Sys_Configs`(`cfgKey`,`cfgValue`)VALUES(@key,@value);";
            db.ExecuteString(sql, new { key, value });
        }

        public Dictionary<string, string> GetAll()
        {
            string sql = @"SELECT * FROM `Sys_Configs`;";
            DataTable dt = db.ExecuteDataTable(sql, null);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (DataRow dr in dt.Rows)
            {
                // The direct string casts throw on a NULL cfgValue, and Add throws on a repeated
                // cfgKey.
                dic.Add((string)dr["cfgKey"], (string)dr["cfgValue"]);
            }
            return dic;
        }
    }
}
