using ObviRex.Data.Expressions;
using ObviRex.Data.Tables;
using ObviRex.Data.GSQL;

namespace ObviRex.Data
{
    public class MsSqlTextGenerator : SQLTextGenerator
    {
        /// <summary>
        /// Brackets quote identifiers, so reserved words can be used as table or column names.
        /// </summary>
        public override string SafetiyStartChar => "[";
        public override string SafetiyEndChar => "]";

        public override string LastAutoId => "@@IDENTITY";

        public override string GetNow { get => "GETDATE()"; }

        protected override string ProcessExpression(BinaryExpression bin)
        {
            return base.ProcessExpression(bin);
        }
    }
}
