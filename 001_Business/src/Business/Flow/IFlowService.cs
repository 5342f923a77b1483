/*
 * The contract for workflows: flows and their nodes with list, fetch, add and delete, a flow tree,
 * chart data, and the submit, cancel and handle actions. Helpers give a flow's next serial number,
 * the node for a current step, real and history node lists for a flow and business ID, and two
 * Process overloads, one taking an extra where string.
 */
using Fdb.Model;
using Model;

namespace Business.Flow
{
    public interface IFlowService
    {
        Result<Fw_flow> FetchFlowList(FetchFlowListDto dto);
        Result<fTreeNode> FetchAppFlowTree();
        Result<int> AddFlow(AddFlowDto dto);
        Result<Fw_flow> FetchFlow(FetchFlowDto dto);
        Result DelFlow(DelFlowDto dto);
        Result<Fw_flownode> FetchFlowNodeList(FetchFlowNodeListDto dto);
        Result<int> AddFlowNode(AddFlowNodeDto dto);
        Result<Fw_flownode> FetchFlowNode(FetchFlowNodeDto dto);
        Result DelFlowNode(DelFlowNodeDto dto);
        Result<FlowChartDS> FetchFlowChartDS(FetchFlowChartDSDto dto);
        Result Submit(FlowSubmitDto dto);
        Result Cancel(FlowCancelDto dto);
        Result Handle(FlowHandleDto dto);
        int FetchMaxSN(int flowid);
        Fw_flownode FetchProcessNode(Fw_flowcurrent fw_flowcurrent);
        string FetchBIZGUID(string flowview, int bizid);
        List<FlowNode> FetchRealFlowNodeList(int flowid, int bizid);
        List<FlowNode> FetchHistoryFlowNodeList(int flowid, int bizid);
        ExecuteResult Process(Fw_flowhistory fw_flowhistory_obj);
        ExecuteResult Process(Fw_flowhistory fw_flowhistory_obj, string where);
    }
}
