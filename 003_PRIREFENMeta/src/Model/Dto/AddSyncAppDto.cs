/*
 * Request body for adding a sync app record; TBFMC, YYMC, YYID, MY and STATUS are all strings.
 */
namespace Model;

public class AddSyncAppDto
{
    #region

    public string ID { get; set; }

    public string TBFMC { get; set; }

    public string YYMC { get; set; }

    public string YYID { get; set; }

    public string MY { get; set; }

    public string STATUS { get; set; }

    #endregion
}
