/*
 * Carries ready SQL text for one database, as produced by GSQLCommandScript.ToSql; implicit
 * conversions both ways let it pass for a plain string.
 */
namespace ObviRex.Data
{
    public class NativeSQLCommandScript
    {
        public NativeSQLCommandScript(string text)
        {
            CommandText = text;
        }
        public string CommandText { get; set; }

        public static implicit operator string(NativeSQLCommandScript sql)
        {
            return sql.CommandText;
        }
        public static implicit operator NativeSQLCommandScript(string text)
        {
            return new NativeSQLCommandScript(text);
        }
    }
}
