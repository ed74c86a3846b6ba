/*
 * Abstract key-value configuration with a read-through cache. Subclasses fill buffer in OnInit and
 * OnLoadValue, and persist values in OnSaveValue.
 */
using System.Collections.Generic;

namespace ObviRex.Data
{
    /// <summary>
    /// 配置信息基类：读取时先查缓存，缓存中没有的键通过OnLoadValue载入；写入时先保存再缓存。
    /// </summary>
    public abstract class ConfigBase
    {
        protected Dictionary<string, string> buffer = new Dictionary<string, string>();

        protected abstract void OnInit();

        protected abstract void OnLoadValue(string key);

        protected abstract void OnSaveValue(string key, string value);

        /// <summary>
        /// 载入全部配置到缓存
        /// </summary>
        public void Init()
        {
            OnInit();
        }

        public string this[string key]
        {
            get
            {
                // A key is loaded only on a cache miss. If OnLoadValue does not add the key, the
                // getter returns null, and the next read tries the load again.
                if (!buffer.ContainsKey(key))
                {
                    OnLoadValue(key);
                }
                return buffer.TryGetValue(key, out string value) ? value : null;
            }
            set
            {
                // Saving comes first, so if OnSaveValue throws, the cache keeps its old value.
                OnSaveValue(key, value);
                buffer[key] = value;
            }
        }
    }
}
