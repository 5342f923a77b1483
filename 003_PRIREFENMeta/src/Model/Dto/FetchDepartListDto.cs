/*
 * Unlike the sibling list queries, these members are public fields, not properties, which
 * System.Text.Json skips by default.
 */
namespace Model;

public class FetchDepartListDto
{
    public string ORDERBY;

    public string ORDERTYPE;

    /// <summary>
    /// 页码
    /// </summary>
    public string PAGEINDEX;

    public string SHOWINBOX;

    public string NAME;

    public string NOTE;

    public string KEYWORD;
}
