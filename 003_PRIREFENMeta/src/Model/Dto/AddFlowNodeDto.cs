/*
 * Request body for adding a flow node under PID, with its SN, ROLES, OKMSG and REMSG, every value
 * held as a string.
 */
namespace Model;

public class AddFlowNodeDto
{
    #region

    public string ID { get; set; }

    public string NAME { get; set; }

    public string SN { get; set; }

    public string ROLES { get; set; }

    public string OKMSG { get; set; }

    public string REMSG { get; set; }

    public string NOTE { get; set; }

    public string PID { get; set; }

    #endregion
}
