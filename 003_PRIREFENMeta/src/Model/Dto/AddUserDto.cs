/*
 * Request body for adding a user under PID; it carries both ROLES and ROLE as separate strings,
 * and USERTYPE, SORT and every other value are strings too.
 */
namespace Model;

public class AddUserDto
{
    #region

    public string ID { get; set; }

    public string PID { get; set; }

    public string DLM { get; set; }

    public string ZWM { get; set; }

    public string EMAIL { get; set; }

    public string MOBILE { get; set; }

    public string USERTYPE { get; set; }

    public string ROLES { get; set; }

    public string ROLE { get; set; }

    public string SORT { get; set; }

    public string NOTE { get; set; }

    #endregion
}
