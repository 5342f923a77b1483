/*
 * One query-condition field: code, name, control type, expression, dictionary and foreign-table
 * IDs, a Key list and sort order.
 */
namespace Model;

/// <summary>
/// 查询条件字段
/// </summary>
public class QueryField
{
    public string FIELDCODE { get; set; }

    public string FIELDNAME { get; set; }

    public int FTABLEID { get; set; }

    public int CONTROLTYPE { get; set; }

    public string EXP { get; set; }

    public int DICTYPEID { get; set; }

    public List<Key> KEYS { get; set; }

    public int SORT { get; set; }
}
