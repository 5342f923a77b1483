/*
 * Carries one record for RptCode and GUID as a list of KeyValue pairs.
 */
namespace Model;

public class SyncAddOrUpdateDataRequest
{
    public string RptCode { get; set; }

    public string GUID { get; set; }

    public List<KeyValue> DataList { get; set; }
}
