/*
 * Renders GSQL itself: last generated id as LASTID(), current time as NOW().
 */
using ObviRex.Data.Expressions;
using ObviRex.Data.Tables;
using ObviRex.Data.GSQL;

namespace ObviRex.Data
{
    public class GSQLTextGenerator : SQLTextGenerator
    {
        public override string LastAutoId => "LASTID()";

        public override string GetNow => "NOW()";
    }
}
