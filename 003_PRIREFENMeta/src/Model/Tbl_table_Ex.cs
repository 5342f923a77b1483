/*
 * Table row plus FieldCount, which starts at 0; properties are copied by reflection.
 */
namespace Model;

/// <summary>
/// 数据表（含字段数）
/// </summary>
public class Tbl_table_Ex : Tbl_table
{
    public Tbl_table_Ex(Tbl_table source)
    {
        foreach (var p in typeof(Tbl_table).GetProperties())
        {
            p.SetValue(this, p.GetValue(source));
        }
    }

    public int FieldCount { get; set; }
}
