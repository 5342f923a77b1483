/*
 * Pairs an RPTID with a TABPAGEID, both held as ints.
 */
namespace Model;

public class FromList
{
    public int RPTID { get; set; }
    public int TABPAGEID { get; set; }
}
