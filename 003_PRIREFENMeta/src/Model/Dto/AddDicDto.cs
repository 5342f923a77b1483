/*
 * Request body for adding a dictionary entry with TYPEID and PID; every value, SORT included, is a
 * string.
 */
namespace Model;

public class AddDicDto
{
    #region

    public string ID { get; set; }

    public string TYPEID { get; set; }

    public string PID { get; set; }

    public string NAME { get; set; }

    public string CODE { get; set; }

    public string SORT { get; set; }

    public string NOTE { get; set; }

    #endregion
}
