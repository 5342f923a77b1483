/*
 * Groups one region's DataTable with its title structure IDs and grouping fields.
 */
using System.Data;

namespace Model;

public class REGION_DS
{
    //横向标题结构ID
    public int X_ID { get; set; }

    //纵向标题结构ID
    public int Y_ID { get; set; }

    //纵向分组字段
    public List<Tbl_field> Y_GROUP_FIELDS { get; set; }

    //区域数据
    public DataTable DS { get; set; }
}
