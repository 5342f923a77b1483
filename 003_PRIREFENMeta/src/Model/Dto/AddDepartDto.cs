/*
 * Request body for adding a department; every value, SORT included, arrives as a string.
 */
namespace Model;

public class AddDepartDto
{
    #region

    public string ID { get; set; }

    public string PID { get; set; }

    public string BMMC { get; set; }

    public string BMBM { get; set; }

    public string SORT { get; set; }

    public string NOTE { get; set; }

    #endregion
}
