/*
 * Describes one file entry: id, current and original names, url, width, ext and affixguid, with
 * isimg and status as ints and a msg string.
 */
namespace Model;

public class FileURL
{
    #region

    public string id { get; set; }

    public string currname { get; set; }

    public string origname { get; set; }

    public string url { get; set; }

    public int width { get; set; }

    public int isimg { get; set; }

    public string ext { get; set; }

    public string affixguid { get; set; }

    public int status { get; set; }

    public string msg { get; set; }

    #endregion
}
