/*
 * Parts of a paged SELECT plus paging state. PageIndex starts at 1 and PageSize at 10.
 * TMPParamList starts as an empty table, whereas ParamList stays null until set. PageRecordCount
 * is a plain integer with no default.
 */
namespace Fdb.Model
{
    /// <summary>
    /// 分页查询：select FieldIDS from TableName t JoinStr where TMPWhereClause order by SortClause，参数取自TMPParamList
    /// </summary>
    public class PagedQuery
    {
        public string IdField { get; set; }

        public string TableName { get; set; }

        public string FieldIDS { get; set; }

        public string JoinStr { get; set; }

        public string SortClause { get; set; }

        public string WhereClause { get; set; }

        public string TMPWhereClause { get; set; }

        public int PageIndex { get; set; } = 1;

        public int PageSize { get; set; } = 10;

        public int PageRecordCount { get; set; }

        public NHashtable ParamList { get; set; }

        public NHashtable TMPParamList { get; set; } = new NHashtable();
    }
}
