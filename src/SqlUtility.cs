/*
 * Converts values between CLR types, inline T-SQL text and DbType. ConvertToTargetType first
 * handles null and unwraps Nullable<T>. It then tries, in order, enums, IConvertible, type
 * converters and a static Parse; ToObject and the generic overload both lead into it.
 * ConvertToTSqlText renders a value as a T-SQL literal, recursing into collections for IN lists,
 * and SqlValue.ToTSqlText relies on it. CLRTypeToDbType and DbTypeToCLRType map between CLR types
 * and System.Data.DbType, independently of the other methods.
 */
using ObviRex;
using ObviRex.Data.Schemas;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.ComponentModel;
using System.Collections;
using System.Globalization;

namespace ObviRex.Data
{
    public static class SqlUtility
    {
        /// <summary>
        /// Extension form of ConvertToTargetType&lt;T&gt;, so any object, including DBNull.Value,
        /// can be converted in place, e.g. cell.ToObject&lt;int?&gt;().
        /// </summary>
        public static T ToObject<T>(this object obj)
        {
            return ConvertToTargetType<T>(obj);
        }

        public static T ConvertToTargetType<T>(object obj)
        {
            Type type = typeof(T);
            // Null and DBNull short-circuit to default(T), e.g. 0 for int, and null for string or
            // int?.
            if (obj == null || obj == DBNull.Value)
            {
                return default(T);
            }
            else
                return (T)ConvertToTargetType(obj, type);
        }


        public static object ConvertToTargetType(object obj, Type targetType)
        {
            if (targetType == null)
            {
                // The missing target is rejected before the input is even inspected, so this
                // throws for null input too.
                throw new Exception("必须指定目标类型。");
            }


            Type type = targetType;

            object result;

            if (obj == null || obj == DBNull.Value)
            {
                // Value types get their zero value, e.g. 0 for int or false for bool; reference
                // types get null.
                result = targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
            }
            else if (obj.GetType() == type)
            {
                // An exact runtime type match returns the input unchanged, and so does an object
                // target on the next branch.
                result = obj;
            }
            else if (targetType == typeof(object))
            {
                result = obj;
            }
            else
            {
                #region 一些特殊判断

                // Nullable<T> targets are converted as T. For an int? target and a long 5, type
                // becomes int, the result is a boxed int 5, and the generic caller unboxes that as
                // int?.
                if (type.IsConstructedGenericType && typeof(Nullable<>).Equals(type.GetGenericTypeDefinition()))
                {
                    var args = type.GenericTypeArguments;
                    if (args.Length == 1)
                    {
                        type = args[0];
                    }
                    else
                    {
                        throw new Exception("无法处理带有多个类型参数的泛型。");
                    }
                }

                #endregion

                // Enums accept a name or numeric string through Enum.Parse and integral values
                // through Enum.ToObject; a string that names no member makes Enum.Parse throw.
                if (type.IsEnum)
                {
                    if (obj is string)
                    {
                        result = Enum.Parse(type, obj as string);
                    }
                    else
                    {
                        result = Enum.ToObject(type, obj);
                    }
                }
                else
                {
                    // Convert.ChangeType covers primitive conversions using the current culture,
                    // e.g. the string "42" to int gives 42. If it throws, the exception is
                    // discarded and the converter and Parse steps below get a turn.
                    if (obj is IConvertible)
                    {
                        try
                        {
                            return Convert.ChangeType(obj, type);
                        }
                        catch (Exception)
                        {
                            //无法使用Convert进行转换
                            //do nothing here
                        }
                    }

                    // Reached when ChangeType was unavailable or failed. A Guid, which is not
                    // IConvertible, gets its text form here.
                    if (targetType == typeof(string))
                    {
                        result = Convert.ToString(obj);
                    }
                    else
                    {
                        //优先使用目标类型的转换器，支持自定义类型转换
                        Type sourceType = obj.GetType();

                        // The target's converter is asked first. So for a string to Guid, where
                        // ChangeType throws, the Guid converter does the work here.
                        var typeConverter = TypeDescriptor.GetConverter(type);
                        if (typeConverter != null && typeConverter.CanConvertFrom(sourceType))
                        {
                            result = typeConverter.ConvertFrom(obj);
                        }
                        else
                        {
                            // Otherwise the source type's own converter may know how to produce
                            // the target type.
                            typeConverter = TypeDescriptor.GetConverter(sourceType);
                            if (typeConverter != null && typeConverter.CanConvertTo(type))
                            {
                                result = typeConverter.ConvertTo(obj, type);
                            }
                            else
                            {
                                //尝试使用目标类型的静态Parse方法
                                MethodInfo parse = type.GetMethod("Parse", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new[] { typeof(string) }, null);
                                // Last resort is a public static Parse(string) on the target, fed
                                // obj.ToString(). Without one, the conversion throws with a
                                // message naming both types.
                                if (parse != null)
                                {
                                    result = parse.Invoke(null, new object[] { obj.ToString() });
                                }
                                else
                                    throw new Exception("暂不支持的转换：" + obj.GetType().FullName + "->" + type.FullName);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 将对象转换为TSQL文本
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ConvertToTSqlText(object value)
        {
            // Null becomes the unquoted keyword NULL; DBNull.Value reaches the same text through
            // its type code below.
            if (value == null)
                return "NULL";

            var type = value.GetType();

            // Enums are written as their underlying number, not their name, e.g. a member with
            // value 3 gives 3.
            if (type.IsEnum)
                return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);

            string content = null;

            // Byte arrays become a binary literal: the text from HexHelper.BytesToHexString with a
            // 0x prefix, unquoted.
            if (type == typeof(byte[]))
            {
                var bytes = (byte[])value;
                return "0x" + HexHelper.BytesToHexString(bytes, "");
            }
            else if (type != typeof(string) && value is IEnumerable enumerable)
            {
                //处理例如IN('1','2','3')
                var list = new List<string>();
                // Each item is rendered by this same method, so new[] { 1, 2 } gives (1,2), the
                // strings "a" and "b" give ('a','b'), and an empty collection gives (). The string
                // check before this keeps strings, which are enumerable, from being split into
                // characters.
                foreach (var tempItem in enumerable)
                {
                    list.Add(ConvertToTSqlText(tempItem));
                }

                return "(" + string.Join(',', list) + ")";
            }
            else
            {
                // Scalars are chosen by TypeCode. Quoted cases break out to the single-quote
                // wrapping at the end, and the others return early.
                var typeCode = Type.GetTypeCode(type);
                switch (typeCode)
                {
                    case TypeCode.DBNull:
                        return "NULL";
                    // Doubling single quotes keeps the text inside one literal, e.g. O'Neil
                    // becomes 'O''Neil'. Types with TypeCode.Object, such as Guid, are quoted
                    // using their ToString text.
                    case TypeCode.Empty:
                    case TypeCode.Object:
                    case TypeCode.Char:
                    case TypeCode.String:
                        content = Convert.ToString(value).Replace("'", "''");
                        break;
                    case TypeCode.Boolean:
                        // Booleans become the bit values 1 and 0, unquoted.
                        return ((bool)value) ? "1" : "0";
                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        // Numbers are left unquoted and formatted with the invariant culture.
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                    case TypeCode.DateTime:
                        DateTime temp = (DateTime)value;
                        // This format drops fractional seconds, and the invariant culture keeps
                        // the separators fixed whatever the thread culture is.
                        content = temp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                        break;
                    default:
                        throw new Exception("转换StringSqlValue时遇到无法识别的类型：" + typeCode.ToString());
                }

                return "'" + content + "'";
            }
        }

        /// <summary>
        /// CLR类型与DbType之间的转换
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DbType CLRTypeToDbType(Type type)
        {
            DbType dbType;
            // Four type codes are mapped explicitly. All others rely on the TypeCode name matching
            // a DbType name, e.g. Int64 gives DbType.Int64 and Decimal gives DbType.Decimal.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String:
                    dbType = DbType.String;
                    break;
                case TypeCode.Int32:
                    dbType = DbType.Int32;
                    break;
                case TypeCode.DateTime:
                    dbType = DbType.DateTime;
                    break;
                case TypeCode.Boolean:
                    dbType = DbType.Boolean;
                    break;
                default:
                    // Enum.Parse throws ArgumentException when no DbType has that name, as for
                    // Char. Guid and nullable types have TypeCode.Object, so they map to
                    // DbType.Object.
                    dbType = (DbType)Enum.Parse(typeof(DbType), Type.GetTypeCode(type).ToString());
                    break;
            }
            return dbType;
        }

        /// <summary>
        /// DbType与CLR类型映射 
        /// http://social.msdn.microsoft.com/Forums/en-US/adodotnetdataproviders/thread/feca6532-676c-4be0-80c1-aa03f8d068fe
        /// </summary>
        /// <param name="dbtype"></param>
        /// <returns></returns>
        public static Type DbTypeToCLRType(DbType dbtype)
        {
            // Any DbType not listed below, for example Xml, returns typeof(DBNull).
            Type clrtype = typeof(DBNull);
            // Several DbTypes share a CLR type: Date, DateTime and Time give DateTime, the four
            // string variants give string, and Decimal, VarNumeric and Currency give decimal.
            switch (dbtype)
            {
                case DbType.UInt64:
                    clrtype = typeof(UInt64);
                    break;

                case DbType.Int64:
                    clrtype = typeof(Int64);
                    break;

                case DbType.Int32:
                    clrtype = typeof(Int32);
                    break;

                case DbType.UInt32:
                    clrtype = typeof(UInt32);
                    break;

                case DbType.Single:
                    clrtype = typeof(Single);
                    break;

                case DbType.Date:
                case DbType.DateTime:
                case DbType.Time:
                    clrtype = typeof(DateTime);
                    break;

                case DbType.AnsiString:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                    clrtype = typeof(string);
                    break;

                case DbType.UInt16:
                    clrtype = typeof(UInt16);
                    break;

                case DbType.Int16:
                    clrtype = typeof(Int16);
                    break;

                case DbType.Byte:
                    clrtype = typeof(Byte);
                    break;

                case DbType.SByte:
                    clrtype = typeof(SByte);
                    break;

                case DbType.Object:
                    clrtype = typeof(Object);
                    break;

                case DbType.Decimal:
                case DbType.VarNumeric:
                    clrtype = typeof(Decimal);
                    break;

                case DbType.Currency:
                    clrtype = typeof(Decimal);
                    break;

                case DbType.Binary:
                    clrtype = typeof(Byte[]);
                    break;

                case DbType.Double:
                    clrtype = typeof(Double);
                    break;

                case DbType.Guid:
                    clrtype = typeof(Guid);
                    break;

                case DbType.Boolean:
                    clrtype = typeof(Boolean);
                    break;
            }
            return clrtype;
        }
    }
}
