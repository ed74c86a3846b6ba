/*
 * Runs SQL through ADO.NET using a provider factory and a connection string, and maps result rows
 * onto objects by matching column names to writable public properties. Every execute method goes
 * through Execute, which uses the open transaction's connection when there is one, and otherwise
 * opens a fresh connection and disposes it after the call. Parameters come from the public
 * properties of a plain or anonymous object. GSQL scripts are converted to this database's dialect
 * through the SQLTextGenerator given at construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using ObviRex.Data.GSQL;

namespace ObviRex.Data
{
    /// <summary>
    /// 通过ADO.NET执行SQL。参数对象的每个公共属性成为同名的@参数；事务进行中时，所有调用都在该事务的连接上执行。
    /// </summary>
    public class Database
    {
        private readonly DbProviderFactory factory;
        private readonly string connectionString;
        private readonly SQLTextGenerator textGenerator;
        /// <summary>
        /// Null when no transaction is active. BeginTransaction sets it, and the wrapper's end
        /// callback clears it; while it is set, every call on this instance runs on that
        /// transaction.
        /// </summary>
        private DbTransaction transaction = null;

        /// <summary>
        /// 例如MariaDB：new Database(MySqlClientFactory.Instance, 连接字符串, new MySqlTextGenerator())
        /// </summary>
        public Database(DbProviderFactory factory, string connectionString, SQLTextGenerator textGenerator)
        {
            this.factory = factory;
            this.connectionString = connectionString;
            this.textGenerator = textGenerator;
        }

        public SQLBuilder CreateNativeSQLBuilder()
        {
            return new SQLBuilder(textGenerator);
        }

        /// <summary>
        /// 开始事务；提交或回滚之前，本对象的所有调用都使用该事务的连接。
        /// </summary>
        public TransactionWarpper BeginTransaction()
        {
            // This connection stays open for the whole transaction. Only the callback passed to
            // TransactionWarpper closes it, and the same callback clears the field so that later
            // calls open their own connections.
            DbConnection conn = OpenConnection();
            transaction = conn.BeginTransaction();
            return new TransactionWarpper(transaction, () =>
            {
                transaction = null;
                conn.Close();
            });
        }

        public int ExecuteNonQuery(NativeSQLCommandScript sql, object paras = null)
        {
            return Execute(sql, paras, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// 先将GSQL脚本转换为本数据库的SQL再执行
        /// </summary>
        public int ExecuteNonQuery(GSQLCommandScript gsql, object paras = null)
        {
            return ExecuteNonQuery(gsql.ToSql(textGenerator), paras);
        }

        /// <summary>
        /// 没有行或值为NULL时返回default(T)
        /// </summary>
        public T ExecuteScalar<T>(NativeSQLCommandScript sql, object paras = null)
        {
            return SqlUtility.ConvertToTargetType<T>(Execute(sql, paras, cmd => cmd.ExecuteScalar()));
        }

        public int ExecuteInt32(NativeSQLCommandScript sql, object paras = null)
        {
            return ExecuteScalar<int>(sql, paras);
        }

        public string ExecuteString(NativeSQLCommandScript sql, object paras = null)
        {
            return ExecuteScalar<string>(sql, paras);
        }

        public DataTable ExecuteDataTable(NativeSQLCommandScript sql, object paras = null)
        {
            return Execute(sql, paras, cmd =>
            {
                using (var reader = cmd.ExecuteReader())
                {
                    var table = new DataTable();
                    table.Load(reader);
                    return table;
                }
            });
        }

        /// <summary>
        /// 返回第一行对应的对象，没有行时返回null
        /// </summary>
        public T ExecuteObject<T>(NativeSQLCommandScript sql, object paras = null) where T : new()
        {
            return Execute(sql, paras, cmd =>
            {
                using (var reader = cmd.ExecuteReader())
                {
                    // The column-to-property mapping is built once from the reader. Only the first
                    // row is read; with no rows, default(T) is returned, which is null for
                    // reference types.
                    return reader.Read() ? ReadObject<T>(reader, GetColumnProperties(reader, typeof(T))) : default(T);
                }
            });
        }

        public T[] ExecuteArray<T>(NativeSQLCommandScript sql, object paras = null) where T : new()
        {
            // Treats the whole result as one page of int.MaxValue rows, so every row is turned
            // into an object.
            return ExecutePagination<T>(sql, int.MaxValue, 1, paras).PageData;
        }

        /// <summary>
        /// 分页查询，pageindex从1开始；AllDataCount为整个查询的行数，PageData为该页的行。
        /// </summary>
        public SqlPagination<T> ExecutePagination<T>(NativeSQLCommandScript sql, int countOnPage, int pageindex, object paras = null) where T : new()
        {
            return Execute(sql, paras, cmd =>
            {
                using (var reader = cmd.ExecuteReader())
                {
                    var properties = GetColumnProperties(reader, typeof(T));
                    var list = new List<T>();
                    // Rows before start are read and counted but skipped. For example, pageindex 3
                    // with countOnPage 10 gives start 20, so zero-based rows 20 to 29 are kept.
                    // The long cast keeps the product from overflowing int.
                    long start = (long)(pageindex - 1) * countOnPage;
                    int count = 0;
                    // The reader runs to the end, so count covers the whole query and not just the
                    // page.
                    while (reader.Read())
                    {
                        if (count >= start && count < start + countOnPage)
                        {
                            list.Add(ReadObject<T>(reader, properties));
                        }
                        count++;
                    }
                    // PageCount is a ceiling division done in long. For example, 25 rows at 10 per
                    // page gives (25+9)/10 = 3, and 0 rows gives 0. With countOnPage int.MaxValue,
                    // any nonzero count gives 1.
                    return new SqlPagination<T>
                    {
                        CurrentPage = pageindex,
                        PageCount = (int)((count + (long)countOnPage - 1) / countOnPage),
                        AllDataCount = count,
                        PageData = list.ToArray()
                    };
                }
            });
        }

        private DbConnection OpenConnection()
        {
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = connectionString;
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 在事务的连接上，或在新取得的连接上执行命令，不在事务中时用完即归还连接
        /// </summary>
        private T Execute<T>(NativeSQLCommandScript sql, object paras, Func<DbCommand, T> action)
        {
            // The field is copied once, so the choice of connection and the dispose decision in
            // finally agree even if the field changes during the call.
            DbTransaction tran = transaction;
            DbConnection conn = tran == null ? OpenConnection() : tran.Connection;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    // Assigning the script relies on NativeSQLCommandScript converting implicitly
                    // to string.
                    cmd.CommandText = sql;
                    // Outside a transaction tran is null, so the command is not enlisted in any
                    // transaction.
                    cmd.Transaction = tran;
                    AddParameters(cmd, paras);
                    // The action runs while the connection is still open, so readers must be fully
                    // consumed inside it, as the callers do with using blocks.
                    return action(cmd);
                }
            }
            finally
            {
                if (tran == null)
                {
                    // Only connections opened here are disposed; a transaction's connection is
                    // left for its end callback.
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// null写作DBNull，枚举写作其数值
        /// </summary>
        private static void AddParameters(DbCommand cmd, object paras)
        {
            if (paras == null)
            {
                return;
            }
            // Every public instance property becomes a parameter, whether or not the SQL text uses
            // it. For example, new { Id = 5, Name = (string)null } adds @Id = 5 and @Name =
            // DBNull.
            foreach (PropertyInfo property in paras.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = property.GetValue(paras);
                if (value == null)
                {
                    value = DBNull.Value;
                }
                else if (value.GetType().IsEnum)
                {
                    // Enums are passed as their underlying integer value, so UserStatus.Blocked is
                    // sent as -1.
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
                }
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = "@" + property.Name;
                parameter.Value = value;
                cmd.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// 按列名（不区分大小写）找到可写的属性，没有对应属性的列为null
        /// </summary>
        private static PropertyInfo[] GetColumnProperties(DbDataReader reader, Type type)
        {
            var properties = new PropertyInfo[reader.FieldCount];
            for (int i = 0; i < properties.Length; i++)
            {
                // The match ignores case, so a column named userid fills a property UserId.
                PropertyInfo property = type.GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                // Read-only properties are treated as absent, so ReadObject never tries to set
                // them.
                properties[i] = property != null && property.CanWrite ? property : null;
            }
            return properties;
        }

        private static T ReadObject<T>(DbDataReader reader, PropertyInfo[] properties) where T : new()
        {
            // T is held as object, so when T is a value type, SetValue writes into one boxed
            // instance, and the final unboxing returns the filled values rather than an untouched
            // copy.
            object obj = new T();
            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i] != null)
                {
                    // Each value goes through SqlUtility.ConvertToTargetType for the property's
                    // type; columns without a matching property are skipped.
                    properties[i].SetValue(obj, SqlUtility.ConvertToTargetType(reader.GetValue(i), properties[i].PropertyType));
                }
            }
            return (T)obj;
        }
    }
}
