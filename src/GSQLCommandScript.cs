/*
 * Holds GSQL text and turns it into dialect SQL: ToSql parses CommandText with GSQLAnalyzer, has
 * the given SQLTextGenerator render each statement, and joins the pieces into a
 * NativeSQLCommandScript. String conversions let a script stand for its text.
 */
using ObviRex.Data.GSQL;
using ObviRex.Data.Tables;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObviRex.Data
{
    public class GSQLCommandScript
    {
        public GSQLCommandScript()
        {
        }
        public GSQLCommandScript(string gsqltxt)
        {
            this.CommandText = gsqltxt;
        }

        public NativeSQLCommandScript ToSql(SQLTextGenerator stg)
        {
            GSQLAnalyzer an = new GSQLAnalyzer(this.CommandText);
            List<IStatement> statements = an.ReadStatements();
            StringBuilder sb = new StringBuilder();
            foreach(var stat in statements)
            {
                // Each piece ends with ';' and a line break, so two statements give two lines.
                sb.Append((string)stg.ProcessStatement(stat)).AppendLine(";");
            }
            return new NativeSQLCommandScript(sb.ToString());
        }

        public string CommandText { get; set; }


        public static implicit operator string(GSQLCommandScript gsql)
        {
            return gsql.CommandText;
        }
        public static explicit operator GSQLCommandScript(string gsqltxt)
        {
            GSQLCommandScript gsql = new GSQLCommandScript();
            gsql.CommandText = gsqltxt;
            return gsql;
        }
    }
}
