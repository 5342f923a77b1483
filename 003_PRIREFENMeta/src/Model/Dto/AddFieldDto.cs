/*
 * Request body for adding a field under PID; LEN, DECI, REQ, SORT and the remaining values all
 * arrive as strings, so any numeric reading is left to the caller.
 */
namespace Model;

public class AddFieldDto
{
    #region

    public string ID { get; set; }

    public string NAME { get; set; }

    public string TYPE { get; set; }

    public string LEN { get; set; }

    public string DECI { get; set; }

    public string REQ { get; set; }

    public string ZDBS { get; set; }

    public string WJ { get; set; }

    public string ORGKEY { get; set; }

    public string ISDATANAME { get; set; }

    public string ISDATACODE { get; set; }
    public string SORT { get; set; }

    public string PID { get; set; }
    

    #endregion
}
