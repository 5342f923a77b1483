/*
 * Request body for adding a report with NAME, CODE, BBLX, BG, SORT and NOTE, each carried as a
 * string.
 */
namespace Model;

public class AddReportDto
{
    #region

    public string ID { get; set; }

    public string NAME { get; set; }

    public string CODE { get; set; }

    public string BBLX { get; set; }

    public string BG { get; set; }

    public string SORT { get; set; }

    public string NOTE { get; set; }

    #endregion
}
