/*
 * Request body carrying RPTID and ID, same shape as FlowSubmitDto.
 */
namespace Model;

public class FlowCancelDto
{
    #region

    public string RPTID { get; set; }

    public string ID { get; set; }

    #endregion
}
