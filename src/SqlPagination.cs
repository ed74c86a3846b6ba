/*
 * Holds one page of query results with its page number and totals.
 */
namespace ObviRex.Data
{
    public class SqlPagination<TModel>
    {
        public int CurrentPage { get; set; }
        public int PageCount { get; set; }
        public int AllDataCount { get; set; }
        public TModel[] PageData { get; set; }
    }
}
