namespace Model;

/// <summary>
/// All ids are ints, so an unset table or field id reads 0.
/// </summary>
public class FH_TITLE
{
    //ID
    public int ID { get; set; }

    //FROM_TABLEID 链接表
    public int FROM_TABLEID { get; set; }

    //GROUP_FIELDID 分组关键字 字段ID
    public int GROUP_FIELDID { get; set; }

    //提取分组的值(有限制)
    public string GROUP_VALS { get; set; }

    //RELATION_TABLEID 链接表
    public int RELATION_TABLEID { get; set; }

    //GROUP_TYPE       0 是制定值  1,2,3,4  是系统分级标识
    public int GROUP_TYPE { get; set; }
}
