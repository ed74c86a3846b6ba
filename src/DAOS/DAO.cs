/*
 * Base class for the data access objects. It holds the Database and the operator's user Id passed
 * to the constructor, and it can create a subclass's tables by running an SQL script embedded in
 * the assembly. InitSchema reads the resource named by InitScriptFileName and executes it as one
 * script. The static InitSchema<T> builds a T with operator Id -1 to do the same.
 */
using System;
using System.Reflection;
using ObviRex.Data;
using ObviRex.Data.GSQL;


namespace ObviRex.Data.DAOS
{
    /// <summary>
    /// 数据访问操作基类
    /// </summary>
    public abstract class DAO : IDisposable
    {
        /// <summary>
        /// 数据库操作对象
        /// </summary>
        protected Database db;
        /// <summary>
        /// The SQLBuilder that nsb returns, created on first access and then kept.
        /// </summary>
        private SQLBuilder _nsb = null;
        protected int userid;

        /// <summary>
        /// 嵌入的SQL脚本文件名
        /// </summary>
        protected abstract string InitScriptFileName { get; }

        /// <summary>
        /// 构造DAO
        /// </summary>
        /// <param name="p_userid">操作人帐号Id，-1表示自动初始化</param>
        public DAO(Database p_db, int p_userid = -1)
        {
            this.db = p_db;
            this.userid = p_userid;
        }

        protected SQLBuilder nsb
        {
            get
            {
                // If db is null, the result stays null and creation is tried again on the next
                // access.
                if (_nsb == null)
                {
                    _nsb = db?.CreateNativeSQLBuilder();
                }
                return _nsb;
            }
        }

        public Database Database { get { return db; } }

        /// <summary>
        /// 获取嵌入的资源文件
        /// </summary>
        protected System.IO.Stream getResFile(string name)
        {
            Type t = this.GetType();
            string ns = t.Namespace;
            Assembly assem = t.Assembly;
            // The name is the runtime type's namespace plus the file name, for example
            // ObviRex.Data.DAOS.config.txt for Config_DAO, and it is searched in that type's
            // assembly.
            string resname = ns + "." + name;
            // GetManifestResourceStream returns null when no such resource exists, and
            // InitSchemaByScriptFile turns that into an exception.
            var stream = assem.GetManifestResourceStream(resname);
            return stream;
        }

        /// <summary>
        /// 根据模式定义文件名初始化模式
        /// </summary>
        protected virtual void InitSchemaByScriptFile(string schemaFile)
        {
            var stream = getResFile(schemaFile);
            if (stream == null)
            {
                throw new Exception("[" + schemaFile + "]数据结构资源文件不存在，请检查是否存在此文件且已设置文件生成操作为【嵌入的资源】。");
            }
            using (System.IO.StreamReader sr = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
            {
                try
                {
                    string sql = sr.ReadToEnd();
                    db.ExecuteNonQuery(new GSQLCommandScript(sql));
                }
                catch (Exception e)
                {
                    // Rethrows with the script name in front of the message so the failing script
                    // can be identified.
                    throw new Exception(schemaFile + " --> " + e.Message);
                }
            }
        }

        /// <summary>
        /// 初始化模式
        /// </summary>
        public virtual void InitSchema()
        {
            InitSchemaByScriptFile(this.InitScriptFileName);
        }

        /// <summary>
        /// 初始化模式（静态方法），创建指定模式类型的新实例， 随后调用其InitSchema函数
        /// </summary>
        public static void InitSchema<T>(Database database)
            where T : DAO
        {
            // T must have a public constructor that takes a Database and an int, or CreateInstance
            // throws.
            T obj = (T)Activator.CreateInstance(typeof(T), new object[] { database, -1 });
            obj.InitSchema();
        }

        /// <summary>
        /// 实现对IDispose的操作
        /// </summary>
        public void Dispose()
        {

        }
    }
}
