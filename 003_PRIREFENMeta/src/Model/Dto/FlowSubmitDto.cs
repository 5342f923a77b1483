/*
 * Request body carrying RPTID and ID, both held as strings.
 */
namespace Model;

public class FlowSubmitDto
{
    public string RPTID { get; set; }

    public string ID { get; set; }
}
