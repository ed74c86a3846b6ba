/*
 * Abstract base that gives tables and columns a name, an alias and a comment, all freely settable.
 */
using ObviRex;

namespace ObviRex.Data.Schemas
{
    public abstract class AliasObject
    {
        public string Name
        {
            get;
            set;
        }

        public string Alias
        {
            get;
            set;
        }

        public string Comment
        {
            get;
            set;
        }
    }
}
