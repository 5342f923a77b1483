/*
 * Describes one calculated title entry: an ID, a NAME, a TYPE code, an EXP string and a SORT
 * order.
 */
namespace Model;

public class CALCU_TITLE
{
    public int ID { get; set; }
    public string NAME { get; set; }

    //TYPE 0：普通  1：横向新增   2：纵向新增
    public int TYPE { get; set; }
    public string EXP { get; set; }

    public int SORT { get; set; }
}
