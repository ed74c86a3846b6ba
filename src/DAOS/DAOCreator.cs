/*
 * Turns the text of CREATE TABLE statements into C# source for a data-access class and its model
 * classes. Generate parses the schema with GSQLAnalyzer. For each table statement it asks the
 * Create*Method helpers for an insert, update, delete and select method, then closes the class and
 * appends one model class per table. Each helper calls resolTable afresh on the same statement to
 * get the table name, the primary key list, the non-auto-increment columns and a column-to-C#-type
 * map. The matching Create*Sql helper builds the MySQL-style statement that the emitted method
 * embeds. Nothing is compiled or written to disk here; the result comes back as one string.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using ObviRex.Data.GSQL;
using System.Collections.Generic;
using System.Linq;

namespace ObviRex.Data.DAOS
{
    public static class DAOCreator
    {
        /// <summary>
        /// Emits the DAL class first and then, after its closing brace, one model class per table,
        /// so the model classes sit beside the DAL class rather than nested inside it.
        /// </summary>
        public static string Generate(string schemaCreate,string name)
        {
            StringBuilder sb = new StringBuilder();
            // A name such as "Order" yields a class OrderDAL whose constructor passes the Database
            // and user id straight to the DAO base constructor.
            sb.AppendLine(spc(1)+"public class "+ name+ "DAL:ObviRex.Data.DAOS.DAO");
            sb.AppendLine(spc(1) + "{");
            sb.AppendLine(spc(2) + "public " + name + "DAL(Database p_db, int p_userid) : base(p_db, p_userid) { }");
            // The generated override points InitScriptFileName at the lower-cased name plus ".txt",
            // so "Order" becomes "order.txt".
            sb.AppendLine(spc(2) + "protected override string InitScriptFileName => \"" + name.ToLower() + ".txt\";");
            GSQLAnalyzer analyzer = new GSQLAnalyzer(schemaCreate);
            var stts = analyzer.ReadStatements();
            // When ReadStatements gives null, the result is a class with only the constructor and
            // the InitScriptFileName override, and no models follow.
            if(stts!=null)
                foreach (var stt in stts)
                {
                    // Only CreateTableStatement entries produce code, and any other statement kind
                    // in the script is skipped. For a table without a primary key, the update,
                    // delete and select helpers return an empty string, so only blank lines are
                    // appended for them.
                    if(stt is CreateTableStatement cts)
                    {
                        string s = CreateInsertMethod(cts);
                        sb.AppendLine(s);
                        sb.AppendLine();
                        s = CreateUpdateMethod(cts);
                        sb.AppendLine(s);
                        sb.AppendLine();
                        s = CreateDeleteMethod(cts);
                        sb.AppendLine(s);
                        sb.AppendLine();
                        s = CreateSelectMethod(cts);
                        sb.AppendLine(s);
                        sb.AppendLine();
                    }
                }
            sb.AppendLine(spc(1) + "}");
            sb.AppendLine();
            // The statements are walked a second time so that every model class comes after the
            // DAL class's closing brace.
            if (stts != null)
                foreach (var stt in stts)
                {
                    if (stt is CreateTableStatement cts)
                    {
                        string s = CreateTableModel(cts);
                        sb.AppendLine(s);
                        sb.AppendLine();
                    }
                }
            return sb.ToString();
        }
        /// <summary>
        /// GetResFile reads the schema from an embedded resource and throws when resname is not
        /// found. The text then goes to the string overload, with dalname as the class prefix.
        /// </summary>
        public static string Generate(Assembly _assembly, string resname, string dalname)
        {
            string schemaCreate = GetResFile(_assembly, resname);
            return Generate(schemaCreate, dalname);
        }
        /// <summary>
        /// Four spaces per indent level, so spc(2) gives eight spaces and spc(0) an empty string.
        /// </summary>
        private static string spc(int count = 1)
        {
            return "".PadRight(count*4,' ');
        }
        #region 生成Model类
        public static string CreateTableModel(CreateTableStatement cts)
        {
            // Only tableName and colswithType are used here.
            resolTable(cts, out string tableName, out bool hasauto, out string pk, out var cols, out var colswithType);
            StringBuilder sb = new StringBuilder();
            // Append rather than AppendLine puts the indented opening brace on the same line as
            // the class header, e.g. "    public class UserModel    {".
            sb.Append(spc(1)+"public class " + tableName + "Model");
            sb.AppendLine(spc(1) + "{");
            foreach (var kv in colswithType)
            {
                // Each column becomes an auto-property named after the column, with the C# type
                // chosen in resolTable; a nullable INT column id gives "public int? id
                // {get;set;}".
                sb.AppendLine(spc(2)+$"public {kv.Value} {kv.Key} "+"{get;set;}");
            }
            sb.AppendLine(spc(1) + "}");
            return sb.ToString();
        }
        #endregion
        #region 生成INSERT方法
        public static string CreateInsertMethod(CreateTableStatement cts)
        {
            resolTable(cts, out string tableName, out bool hasauto, out string pk, out var cols, out var colswithType);
            // CreateInsertSql reassigns hasauto from its own resolTable call, with the same value.
            // When it is true, the SQL ends with SELECT LAST_INSERT_ID().
            string insertsql=CreateInsertSql(cts,out hasauto);
            StringBuilder sb = new StringBuilder();
            // The primary key is left out of the parameters only when the insert SQL leaves it out,
            // that is when it is auto-increment.
            var arg = getArgList(out string obj,colswithType, Array.IndexOf(cols, pk) < 0 ? pk : null);
            // With an auto-increment key id, cols lacks id, so exp is "id" and id drops out of the
            // parameters. A composite key "a,b" is not a map key, so nothing is removed. The
            // method returns int (the new id) when any column is auto-increment, otherwise void.
            sb.AppendLine(spc(2) + $"public "+(hasauto? "int": "void") + " Insert" + tableName + "("+arg+")");
            sb.AppendLine(spc(2) + "{");
            // The SQL is emitted inside a verbatim interpolated string literal. obj is an
            // anonymous object whose members carry the parameter names, so each @column
            // placeholder binds to the parameter of the same name.
            sb.AppendLine(spc(3) + "var sql=$@\"" + insertsql + "\";");
            if (hasauto)
            {
                sb.AppendLine(spc(3) + "return db.ExecuteInt32(sql," + obj + ");");
            }
            else
            {
                sb.AppendLine(spc(3) + "db.ExecuteNonQuery(sql," + obj + ");");
            }
            sb.AppendLine(spc(2) + "}");
            return sb.ToString();
        }
        #endregion
        #region 生成UPDATE方法
        public static string CreateUpdateMethod(CreateTableStatement cts)
        {
            resolTable(cts, out string tableName, out bool hasauto, out string pk, out var cols, out var colswithType);
            string sql = CreateUpdateSql(cts, out bool haspk);
            // Tables without a primary key get no update method; Generate still appends the empty
            // string as a blank line.
            if (!haspk) return "";
            StringBuilder sb = new StringBuilder();
            // No column is excluded, so the emitted method takes every column, including the key
            // and any auto-increment column. The key columns feed the WHERE clause, while SET
            // covers only non-auto-increment columns.
            var arg = getArgList(out string obj,colswithType);
            sb.AppendLine(spc(2) + "public int Update" + tableName + "(" + arg + ")");
            sb.AppendLine(spc(2) + "{");
            sb.AppendLine(spc(3) + "var sql=$@\"" + sql + "\";");
            sb.AppendLine(spc(3) + "return db.ExecuteNonQuery(sql," + obj + ");");
            sb.AppendLine(spc(2) + "}");
            return sb.ToString();
        }
        #endregion
        #region 生成DELETE方法
        public static string CreateDeleteMethod(CreateTableStatement cts)
        {
            resolTable(cts, out string tableName, out bool hasauto, out string pk, out var cols, out var colswithType);
            string sql = CreateDeleteSql(cts, out bool haspk);
            if (!haspk) return "";
            // pkArgs turns pk into typed parameters, so a key "a,b" typed int and string gives
            // "int a,string b".
            string arg = pkArgs(pk, colswithType);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(spc(2) + "public int Delete" + tableName + "("+ arg+")");
            sb.AppendLine(spc(2) + "{");
            sb.AppendLine(spc(3) + "var sql=$@\"" + sql + "\";");
            // Writing pk inside new{...} relies on its comma-joined form: pk "a,b" becomes
            // new{a,b}, an anonymous object whose members match the @a and @b placeholders from
            // pkWhere.
            sb.AppendLine(spc(3) + "return db.ExecuteNonQuery(sql,new{"+pk+"});");
            sb.AppendLine(spc(2) + "}");
            return sb.ToString();
        }
        #endregion
        #region 生成SELECT 方法
        public static string CreateSelectMethod(CreateTableStatement cts)
        {
            resolTable(cts, out string tableName, out bool hasauto, out string pk, out var cols, out var colswithType);
            string sql = CreateSelectSql(cts, out bool haspk);
            if (!haspk) return "";
            string arg = pkArgs(pk, colswithType);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(spc(2) + "public " + tableName+ "Model Get" + tableName + "(" + arg + ")");
            sb.AppendLine(spc(2) + "{");
            sb.AppendLine(spc(3) + "var sql=$@\"" + sql + "\";");
            // The selected columns match the model's properties, because both come from the keys
            // of colswithType.
            sb.AppendLine(spc(3) + "return db.ExecuteObject<" + tableName + "Model>(sql,new{" + pk + "});");
            sb.AppendLine(spc(2) + "}");
            return sb.ToString();
        }
        #endregion

        #region private
        /// <summary>
        /// Builds the parameter list text and, through objstr, the matching anonymous-object
        /// expression; columns x int and y string give "int x,string y" and "new {x,y}". exp names
        /// a column to drop and is removed from the dictionary passed in, which every caller builds
        /// fresh through resolTable.
        /// </summary>
        private static string getArgList(out string objstr, Dictionary<string, string> colswithType, string exp = null)
        {
            if (!string.IsNullOrEmpty(exp)&&colswithType.ContainsKey(exp))
                colswithType.Remove(exp);
            var arglist = new List<string>();
            var argnamelist = new List<string>();
            foreach (var kv in colswithType)
            {
                arglist.Add(kv.Value + " " + kv.Key);
                argnamelist.Add(kv.Key);
            }
            objstr = "new {" + string.Join(",", argnamelist) + "}";
            string arg = string.Join(",", arglist);
            return arg;
        }
        /// <summary>
        /// Columns and parameters come from cols, so auto-increment columns are left out of the
        /// INSERT and their values come from the database.
        /// </summary>
        private static string CreateInsertSql(CreateTableStatement cts,out bool hasauto)
        {
            #region 生成INSERT语句
            resolTable(cts, out string tableName, out hasauto, out string pk, out var cols, out var colswithType);
            var sb = new StringBuilder();
            sb.Append("INSERT INTO ");
            sb.Append("`" + tableName + "`");
            sb.Append("(");
            var columnList = new List<string>();
            var parameterList = new List<string>();
            foreach (var col in cols)
            {
                columnList.Add("`" + col + "`");
                parameterList.Add("@" + col);
            }
            sb.Append(string.Join(",", columnList));
            sb.Append(")VALUES(");
            sb.Append(string.Join(",", parameterList));
            sb.Append(");");
            // The appended LAST_INSERT_ID query lets one round trip both insert the row and return
            // the generated id, which the emitted Insert method reads with ExecuteInt32.
            if (hasauto)
                sb.Append("SELECT LAST_INSERT_ID();");
            #endregion
            return sb.ToString();
        }
        private static string CreateUpdateSql(CreateTableStatement cts,out bool haspk)
        {
            #region 生成UPDATE语句
            resolTable(cts, out string tableName, out bool hasauto, out string pk, out var cols, out var colswithType);
            // When haspk is false the method returns null, and its caller checks haspk before
            // using the SQL.
            haspk = !string.IsNullOrEmpty(pk);
            if (!haspk) return null;
            var sb = new StringBuilder();
            sb.Append("UPDATE ");
            sb.Append("`" + tableName + "`");
            sb.Append(" SET ");
            var list = new List<string>();
            // Every non-auto-increment column is assigned as column=@column, key columns included
            // when they are not auto-increment.
            foreach (var col in cols)
            {
                list.Add("`" + col + "`=@" + col);
            }
            sb.Append(string.Join(",", list));
            sb.Append(" WHERE " + pkWhere(pk) + ";");
            #endregion
            return sb.ToString();
        }
        private static string CreateDeleteSql(CreateTableStatement cts, out bool haspk)
        {
            #region 生成DELETE语句
            resolTable(cts, out string tableName, out bool hasauto, out string pk, out var cols, out var colswithType);
            haspk = !string.IsNullOrEmpty(pk);
            if (!haspk) return null;
            var sb = new StringBuilder();
            sb.Append("DELETE FROM `" + tableName + "`");
            sb.Append(" WHERE " + pkWhere(pk) + ";");
            #endregion
            return sb.ToString();
        }
        private static string CreateSelectSql(CreateTableStatement cts, out bool haspk)
        {
            #region 生成SELECT语句
            resolTable(cts, out string tableName, out bool hasauto, out string pk, out var cols, out var colswithType);
            haspk = !string.IsNullOrEmpty(pk);
            if (!haspk) return null;
            var columnList = new List<string>();
            // Reads from the keys of colswithType rather than cols, so auto-increment columns are
            // read back too.
            foreach (var col in colswithType.Keys)
            {
                columnList.Add("`" + col + "`");
            }
            var sb = new StringBuilder();
            sb.Append("SELECT " + string.Join(",", columnList) + " FROM `" + tableName + "`");
            sb.Append(" WHERE " + pkWhere(pk) + ";");
            #endregion
            return sb.ToString();
        }
        /// <summary>
        /// 分析表格的成分
        /// </summary>
        /// <param name="cts"></param>
        /// <param name="tableName"></param>
        /// <param name="hasauto"></param>
        /// <param name="pk"></param>
        /// <param name="cols"></param>
        /// <param name="colswithType"></param>
        private static void resolTable(CreateTableStatement cts, out string tableName, out bool hasauto,out string pk, out string [] cols, out Dictionary<string, string> colswithType)
        {
            // When several columns are marked primary key, pk lists them all, joined by commas.
            hasauto = false;
            // All six outputs are filled in one pass over the column definitions. A null
            // ColumnDefines list yields an empty map, an empty cols array and a null pk.
            tableName = cts.Table.Name;
            var clist = new List<string>();
            pk = null;
            colswithType = new Dictionary<string, string>();
            if (cts.ColumnDefines != null)
                foreach (var cd in cts.ColumnDefines)
                {
                    // Entries of any other kind in ColumnDefines are ignored.
                    if (cd is ColumnDefine cds)
                    {
                        string tname;
                        // Maps the column type to a C# type name. Only value types get a trailing
                        // ? for a nullable column, since string and byte[] already accept null.
                        switch (cds.Type)
                        {
                            case DataType.Guid:
                            case DataType.Char:
                            case DataType.NChar:
                            case DataType.VarChar:
                            case DataType.NVarChar:
                            case DataType.Text:
                                tname = "string";
                                break;
                            case DataType.Int:
                                tname = "int" + (cds.Nullable ? "?" : "");
                                break;
                            case DataType.Long:
                                tname = "long" + (cds.Nullable ? "?" : "");
                                break;
                            // Decimal columns map to double, not decimal.
                            case DataType.Decimal:
                                tname = "double" + (cds.Nullable ? "?" : "");
                                break;
                            case DataType.Boolean:
                                tname = "bool" + (cds.Nullable ? "?" : "");
                                break;
                            case DataType.Binary:
                                tname = "byte[]";
                                break;
                            case DataType.DateTime:
                            case DataType.Date:
                            case DataType.Time:
                                tname = "DateTime" + (cds.Nullable ? "?" : "");
                                break;
                            default:
                                // Any other type yields a bracketed marker holding the type name
                                // instead of a C# type, and that marker lands unchanged in the
                                // emitted code.
                                tname = "[未知类型:" + cds.Type.ToString() + "]";
                                break;
                        }
                        // Dictionary.Add throws ArgumentException when two definitions share a
                        // column name.
                        colswithType.Add(cds.Name.Name, tname);
                        // An auto-increment column stays in the type map but is kept out of cols,
                        // which drives the INSERT column list and the UPDATE SET list.
                        if (cds.Autoincrement)
                        {
                            hasauto = true;
                        }
                        else
                        {
                            clist.Add(cds.Name.Name);
                        }
                        if (cds.IsPrimaryKey)
                        {
                            pk = pk == null ? cds.Name.Name : pk + "," + cds.Name.Name;
                        }
                    }
                }
            cols = clist.ToArray();
        }
        /// <summary>
        /// 主键条件，多列主键以AND连接
        /// </summary>
        private static string pkWhere(string pk)
        {
            // Each key part is backtick-quoted and paired with its placeholder, so pk a,b gives
            // a=@a AND b=@b with both names quoted.
            return string.Join(" AND ", pk.Split(',').Select(k => "`" + k + "`=@" + k));
        }
        /// <summary>
        /// 主键参数列表，例如int a,int b
        /// </summary>
        private static string pkArgs(string pk, Dictionary<string, string> colswithType)
        {
            // Each key name is looked up in colswithType, which always holds it, because pk is
            // built only from names added to that map.
            return string.Join(",", pk.Split(',').Select(k => colswithType[k] + " " + k));
        }
        /// <summary>
        /// 读取资源文件，要求文件为内嵌
        /// </summary>
        /// <param name="_assembly"></param>
        /// <param name="resname"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string GetResFile(Assembly _assembly, string resname)
        {
            // GetManifestResourceStream returns null when no resource has exactly this manifest
            // name, which the check below turns into an exception.
            var s = _assembly.GetManifestResourceStream(resname);
            if (s == null)
            {
                throw new Exception("资源文件不存在:[" + resname + "]");
            }
            // The text is decoded as UTF-8, and disposing the reader also disposes the resource
            // stream.
            using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
        #endregion
    }
}
