/*
 * Pairs two FlowNode lists, REALDS and HISTORYDS; neither has an initializer, so either may be
 * null.
 */
namespace Model;

public class FlowChartDS
{
    public List<FlowNode> REALDS { get; set; }

    public List<FlowNode> HISTORYDS { get; set; }
}
