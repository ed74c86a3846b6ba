/*
 * Backs the ConfigBase hooks with the database: OnInit replaces the inherited buffer with every
 * stored entry, OnLoadValue refreshes one key from storage, and OnSaveValue writes one value
 * through.
 */
using ObviRex.Data.DAOS;

namespace ObviRex.Data
{
    /// <summary>
    /// 从数据库中读取指定配置信息。
    /// </summary>
    public class ConfigInDatabase: ConfigBase
    {
        Config_DAO dal;
        public ConfigInDatabase(Database database)
        {
            dal = new Config_DAO(database, -1);
        }

        protected override void OnInit()
        {
            buffer = dal.GetAll();
        }

        protected override void OnLoadValue(string key)
        {
            var value = dal.GetValue(key);
            // Checked first because Add throws on an existing key, so a reload updates present
            // keys and adds absent ones.
            if (buffer.ContainsKey(key))
            {
                buffer[key] = value;
            }
            else
            {
                buffer.Add(key, value);
            }
        }

        protected override void OnSaveValue(string key, string value)
        {
            dal.SetValue(key, value);
        }
    }
}
