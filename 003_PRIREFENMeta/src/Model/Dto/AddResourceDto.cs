/*
 * Request body for adding a resource under PID, linked to RPTID and ACTIONID, with TEMPLATENAME,
 * FUNNAME, RESTYPE, ICON, SORT and NOTE; every value is a string, the ids included.
 */
namespace Model;

public class AddResourceDto
{
    #region

    public string ID { get; set; }

    public string PID { get; set; }

    public string NAME { get; set; }

    public string RPTID { get; set; }

    public string ACTIONID { get; set; }

    public string TEMPLATENAME { get; set; }

    public string FUNNAME { get; set; }

    public string RESTYPE { get; set; }

    public string ICON { get; set; }

    public string SORT { get; set; }

    public string NOTE { get; set; }

    #endregion
}
