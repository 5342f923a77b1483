/*
 * Holds four lower-case ID strings, all of them null until set.
 */
namespace Model;

public class ResourceIsPermitDto
{
    public string rptid { get; set; }

    public string appid { get; set; }

    public string threenavid { get; set; }

    public string frptid { get; set; }
}
