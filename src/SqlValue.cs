/*
 * Wraps one value for use in a SQL query, turning SqlTypes and other INullable inputs into a plain
 * CLR value or DBNull.Value at construction. ToSqlValue maps that value back to a matching
 * System.Data.SqlTypes instance. ToTSqlText and ToString render it as inline T-SQL through
 * SqlUtility.ConvertToTSqlText. IsSqlDbType tests whether any object is already in one of these
 * SQL-aware forms.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Reflection;
using ObviRex;

namespace ObviRex.Data
{
    /// <summary>
    /// 表示直接在SQL查询中拼写出的值(例如User_name='111' and Time=getdate())
    /// 要避免注入可以使用SqlExpression改装一下
    /// </summary>
    public class SqlValue : INullable
    {
        private object value;

        public SqlValue(object data)
        {
            // Copying the inner value flattens nesting, so new SqlValue(new SqlValue(5)) holds 5
            // rather than a wrapper.
            if (data is SqlValue sqlValue)
            {
                value = sqlValue.value;
            }
            else if (data is INullable sqlT)
            {
                // A null SqlTypes instance is stored as DBNull.Value, so IsNull and the converters
                // treat it like database null.
                if (sqlT.IsNull)
                {
                    value = DBNull.Value;
                }
                else
                {
                    //尝试判断是否是SqlT类型
                    PropertyInfo propertyInfo = data.GetType().GetProperty("Value", BindingFlags.Instance | BindingFlags.Public);
                    // SqlTypes such as SqlInt32 expose their content through a public Value
                    // property. Reading it turns a SqlInt32 holding 7 into a boxed int 7.
                    if (propertyInfo != null)
                    {
                        value = propertyInfo.GetValue(sqlT);
                    }
                    else
                    {
                        throw new Exception("[" + data.GetType().FullName + "]中没有属性“Value”。");
                    }
                }
            }
            else
            {
                value = data;
            }
        }

        public bool IsNull
        {
            get
            {
                return value == null || value == DBNull.Value;
            }
        }



        /// <summary>
        /// 转换成SqlXXXType类型
        /// </summary>
        /// <returns></returns>
        public object ToSqlValue()
        {
            // Checked first, so null and DBNull both become DBNull.Value before any type test.
            if (IsNull)
            {
                return DBNull.Value;
            }
            else if (value is string stringVal)
            {
                return new SqlString(stringVal);
            }
            else if (value is bool boolVal)
            {
                return new SqlBoolean(boolVal);
            }
            else if (value is byte byteVal)
            {
                return new SqlByte(byteVal);
            }
            else if (value is short shortVal)
            {
                return new SqlInt16(shortVal);
            }
            else if (value is int intVal)
            {
                return new SqlInt32(intVal);
            }
            else if (value is long longVal)
            {
                return new SqlInt64(longVal);
            }
            else if (value is DateTime dateTimeVal)
            {
                return new SqlDateTime(dateTimeVal);
            }
            else if (value is float floatVal)
            {
                return new SqlSingle(floatVal);
            }
            else if (value is double doubleVal)
            {
                return new SqlDouble(doubleVal);
            }
            else if (value is decimal decimalVal)
            {
                return new SqlDecimal(decimalVal);
            }
            else if (value is Money moneyVal)
            {
                // Money's decimal value is what SqlMoney receives.
                return new SqlMoney(moneyVal.ToDecimal());
            }
            else if (value is Guid guidVal)
            {
                return new SqlGuid(guidVal);
            }
            else if (value is byte[] binaryVal)
            {
                return new SqlBinary(binaryVal);
            }
            else
            {
                // Types without a branch, such as sbyte, uint, char or enums, become a SqlString
                // of their ToString text, so an enum becomes its member name.
                return new SqlString(this.value.ToString());
            }
        }

        /// <summary>
        /// 转换为TSQL的SQL字符串
        /// </summary>
        /// <returns></returns>
        public string ToTSqlText()
        {
            return SqlUtility.ConvertToTSqlText(this.value);
        }


        public override string ToString()
        {
            // Returning SQL text lets string interpolation embed the value directly, e.g. the
            // string O'Neil appears as 'O''Neil'.
            return ToTSqlText();
        }


        /// <summary>
        /// 判断给定的值是否是一个SQL支持的数据类型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsSqlDbType(object value)
        {
            // Only SQL-aware forms count. Plain CLR values such as an int or a string return
            // false, and so does null.
            if (value == DBNull.Value) return true;
            if (value is SqlValue) return true;
            if (value is INullable) return true;
            else return false;
        }
    }
}
