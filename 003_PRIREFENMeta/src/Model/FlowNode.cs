/*
 * One flow step: node name, STATUS code, opinion, actor name, a nullable ACTTIME and a KEYS list.
 */
namespace Model;

public class FlowNode
{
    public string NODENAME { get; set; }

    public int STATUS { get; set; }

    public string OPINION { get; set; }

    public string ACTORNAME { get; set; }

    public DateTime? ACTTIME { get; set; }

    public List<Key> KEYS { get; set; }
}
