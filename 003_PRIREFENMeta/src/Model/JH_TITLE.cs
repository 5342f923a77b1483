namespace Model;

public class JH_TITLE
{
    //ID
    public int ID { get; set; }

    //名称
    public string NAME { get; set; }

    //FROM_TABLEID 链接表
    public int FROM_TABLEID { get; set; }

    //GROUP_FIELDID 分组关键字 字段ID
    public int GROUP_FIELDID { get; set; }

    //提取分组的值
    public string GROUP_VALS { get; set; }
}
