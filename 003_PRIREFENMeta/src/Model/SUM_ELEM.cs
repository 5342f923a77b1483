/*
 * Summary element with an ID, a PID, a type code and a field ID.
 */
namespace Model;

public class SUM_ELEM
{
    public int ID { get; set; }

    public int PID { get; set; }

    //汇总方式
    public int TYPE { get; set; }

    //汇总字段ID
    public int FIELDID { get; set; }
}
