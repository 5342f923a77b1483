using System.Text.Json;
using Business.App;
using Business.Flow;
using Business.Privilege;
using Model;
using Xunit;
using static Tests.LeaveDesign;

namespace Tests.Flow;

[Collection("app")]
public class FlowTests
{
    private readonly App app;

    public FlowTests(App app) => this.app = app;

    /// <summary>
    /// A leave application whose list report has a three-node flow: 1 submit (the worker's role),
    /// 2 and 3 approve (a role each); the worker adds a record.
    /// </summary>
    private (LeaveDesign d, string view, Org_user worker, Org_user first, Org_user second, int record, int visitor) Approval()
    {
        Org_user admin = app.NewUser(), worker = app.NewUser(), first = app.NewUser(), second = app.NewUser();
        using Session s = app.As(admin);
        var d = new LeaveDesign(app, s).WithMenu(app, s, worker, first, second);
        IPrivilegeService privileges = s.Get<IPrivilegeService>();
        int roleOne = Id(privileges.AddRole(new AddRoleDto { NAME = "一审", RES = "" }));
        int roleTwo = Id(privileges.AddRole(new AddRoleDto { NAME = "二审", RES = "" }));
        int visitor = Id(privileges.AddRole(new AddRoleDto { NAME = "访客", RES = privileges.FetchRole(new FetchRoleDto { ID = d.Role.ToString() }).Data[0].Res }));
        first.ROLEIDS = d.Role + "," + roleOne;
        second.ROLEIDS = d.Role + "," + roleTwo;
        app.Data.Org_user.Update(first);
        app.Data.Org_user.Update(second);
        IFlowService flows = s.Get<IFlowService>();
        int flow = Id(flows.AddFlow(new AddFlowDto { NAME = "请假审批", CODE = "leave" + admin.ID, RPTID = d.ListId.ToString() }));
        Id(flows.AddFlowNode(new AddFlowNodeDto { PID = flow.ToString(), NAME = "提交", SN = "1", ROLES = d.Role.ToString(), OKMSG = "已提交", REMSG = "退回" }));
        Id(flows.AddFlowNode(new AddFlowNodeDto { PID = flow.ToString(), NAME = "一审", SN = "2", ROLES = roleOne.ToString(), OKMSG = "一审通过", REMSG = "一审退回" }));
        Id(flows.AddFlowNode(new AddFlowNodeDto { PID = flow.ToString(), NAME = "二审", SN = "3", ROLES = roleTwo.ToString(), OKMSG = "二审通过", REMSG = "二审退回" }));
        using Session w = app.As(worker);
        int record = Id(w.Get<IAppService>().AddData(new AddDataDto { RPTID = d.FormId.ToString(), THREENAVID = d.Menu.ToString() },
            JsonSerializer.SerializeToElement(new Dictionary<string, string> { [d.Reason.CODE] = "婚假", [d.Days.CODE] = "5" })));
        return (d, "v_leave" + admin.ID, worker, first, second, record, visitor);
    }

    private (int status, int next, string text) State(string view, int record)
    {
        var row = app.Data.FetchBaseDbLogic().FetchDataTable("select BIZSTATUS, NEXTSN, BIZSTATUS_TXT from " + view + " where ID=" + record).Rows;
        return (Convert.ToInt32(row[0][0]), Convert.ToInt32(row[0][1]), row[0][2].ToString());
    }

    private Result Act(Org_user user, Func<IFlowService, Result> act)
    {
        using Session s = app.As(user);
        return act(s.Get<IFlowService>());
    }

    [Fact]
    public void FlowsAndNodes()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        var d = new LeaveDesign(app, s);
        IFlowService flows = s.Get<IFlowService>();

        Assert.Equal("流程标识只能包含字母、数字和下划线!", flows.AddFlow(new AddFlowDto { NAME = "审批", CODE = "a-b" }).ErrorString);
        int flow = Id(flows.AddFlow(new AddFlowDto { NAME = "审批", CODE = "flow" + user.ID, RPTID = d.ListId.ToString() }));
        Assert.True(app.Data.FetchBaseDbLogic().IsTableExist("v_flow" + user.ID));
        Assert.Equal(d.ListId + "#请假列表", flows.FetchFlow(new FetchFlowDto { ID = flow.ToString() }).MSG);
        Assert.Contains(flows.FetchFlowList(new FetchFlowListDto { KEYWORD = "flow" + user.ID }).Data, f => f.ID == flow);
        Assert.Equal(d.AppId, flows.FetchAppFlowTree().Data.Single(n => n.Type == 2 && n.BizID == flow).PID);

        Assert.Equal("请输入节点序列号!", flows.AddFlowNode(new AddFlowNodeDto { PID = flow.ToString(), NAME = "提交" }).ErrorString);
        int role = Id(s.Get<IPrivilegeService>().AddRole(new AddRoleDto { NAME = "审核员" }));
        int node = Id(flows.AddFlowNode(new AddFlowNodeDto { PID = flow.ToString(), NAME = "提交", SN = "1", ROLES = role.ToString() }));
        Assert.Equal(role + "#审核员", flows.FetchFlowNode(new FetchFlowNodeDto { ID = node.ToString() }).Data[0].ROLEIDS);
        Assert.Equal(node, flows.FetchFlowNodeList(new FetchFlowNodeListDto { PID = flow.ToString() }).Data.Single().ID);

        Assert.Equal("未找到！", Act(app.NewUser(), f => f.DelFlowNode(new DelFlowNodeDto { ID = node.ToString() })).ErrorString);
        Assert.Equal("无此ID!", Act(app.NewUser(), f => f.AddFlow(new AddFlowDto { ID = flow.ToString(), NAME = "他的", CODE = "his" + user.ID })).ErrorString);
        Assert.True(flows.DelFlowNode(new DelFlowNodeDto { ID = node.ToString() }).Success);
        Assert.True(flows.DelFlow(new DelFlowDto { ID = flow.ToString() }).Success);
        Assert.Equal("未找到！", flows.FetchFlow(new FetchFlowDto { ID = flow.ToString() }).ErrorString);
    }

    [Fact]
    public void ARecordPassesTheNodesIsReturnedAndResubmitted()
    {
        var (d, view, worker, first, second, record, _) = Approval();
        var key = new { RPTID = d.ListId.ToString(), ID = record.ToString() };
        FlowHandleDto Handle(string status) => new FlowHandleDto { RPTID = key.RPTID, ID = key.ID, STATUS = status, OPINION = status == "0" ? "退回" : "同意" };

        Assert.Equal((1, 1, "未提交"), State(view, record));
        Assert.True(Act(worker, f => f.Submit(new FlowSubmitDto { RPTID = key.RPTID, ID = key.ID })).Success);
        Assert.Equal((2, 2, "已提交"), State(view, record));
        Assert.Equal("无权！", Act(second, f => f.Handle(Handle("1"))).ErrorString); // the first node's turn
        Assert.True(Act(first, f => f.Handle(Handle("1"))).Success);
        Assert.Equal((3, 3, "一审通过"), State(view, record));
        Assert.True(Act(second, f => f.Handle(Handle("0"))).Success);
        Assert.Equal((0, 3, "二审退回"), State(view, record));

        // resubmitted, it goes straight back to the node that returned it
        Assert.True(Act(worker, f => f.Submit(new FlowSubmitDto { RPTID = key.RPTID, ID = key.ID })).Success);
        Assert.Equal((2, 3, "已提交"), State(view, record));
        Assert.True(Act(second, f => f.Handle(Handle("1"))).Success);
        Assert.Equal((4, 3, "二审通过"), State(view, record));

        using Session s = app.As(worker);
        FlowChartDS chart = s.Get<IFlowService>().FetchFlowChartDS(new FetchFlowChartDSDto { RPTID = key.RPTID, ID = key.ID }).Data[0];
        // (the history is ordered by a time of whole seconds: the order of one second's steps is not fixed)
        Assert.Equal(new[] { "提交", "一审", "二审" }, chart.REALDS.Select(n => n.NODENAME));
        Assert.Equal(new[] { first.CNNAME, second.CNNAME, second.CNNAME, worker.CNNAME, worker.CNNAME }.OrderBy(x => x), chart.HISTORYDS.Select(n => n.ACTORNAME).OrderBy(x => x));
        Assert.Equal(new[] { 0, 1, 1, 1, 1 }, chart.HISTORYDS.Select(n => n.STATUS).OrderBy(x => x));
        Assert.Equal("无 flow！", s.Get<IFlowService>().FetchFlowChartDS(new FetchFlowChartDSDto { RPTID = d.FormId.ToString(), ID = key.ID }).ErrorString);
    }

    [Fact]
    public void OnlyASubmittedRecordCanBeCancelled()
    {
        var (d, view, worker, _, _, record, _) = Approval();
        var cancel = new FlowCancelDto { RPTID = d.ListId.ToString(), ID = record.ToString() };

        Assert.Equal("审核中的数据无法回撤！", Act(worker, f => f.Cancel(cancel)).ErrorString);
        Act(worker, f => f.Submit(new FlowSubmitDto { RPTID = cancel.RPTID, ID = cancel.ID }));
        Assert.True(Act(worker, f => f.Cancel(cancel)).Success);
        Assert.Equal((1, 2, "未提交"), State(view, record));
        Assert.Equal("审核中的数据无法回撤！", Act(worker, f => f.Cancel(cancel)).ErrorString);
    }

    [Fact]
    public void OneKeyAuditHandlesWhatWaitsForTheUsersRole()
    {
        var (d, view, worker, first, second, record, _) = Approval();
        Act(worker, f => f.Submit(new FlowSubmitDto { RPTID = d.ListId.ToString(), ID = record.ToString() }));
        var all = new FlowHandleDto { RPTID = d.ListId.ToString(), ONEKEY_AUDIT = "true", STATUS = "1", OPINION = "批量" };

        Assert.True(Act(second, f => f.Handle(all)).Success);
        Assert.Equal((2, 2, "已提交"), State(view, record));
        Assert.True(Act(first, f => f.Handle(all)).Success);
        Assert.Equal((3, 3, "一审通过"), State(view, record));
    }

    [Fact]
    public void OnlyWhomTheRecordConcernsMayOpenItForAudit()
    {
        var (d, _, worker, first, _, record, visitor) = Approval();
        Act(worker, f => f.Submit(new FlowSubmitDto { RPTID = d.ListId.ToString(), ID = record.ToString() }));
        Org_user stranger = app.NewUser();
        stranger.ROLEIDS = visitor.ToString();
        app.Data.Org_user.Update(stranger);
        var open = new FetchDataDto { ID = record.ToString(), RPTID = d.FormId.ToString(), THREENAVID = d.Menu.ToString() };

        using (Session s = app.As(first))
        {
            s.Context.Request.Headers.Referer = "http://localhost/App/Audit?rptid=" + d.FormId;
            Assert.True(s.Get<IAppService>().FetchData(open).Success);
        }
        using (Session s = app.As(stranger))
        {
            s.Context.Request.Headers.Referer = "http://localhost/App/Audit?rptid=" + d.FormId;
            Assert.Equal("    无权！", s.Get<IAppService>().FetchData(open).ErrorString);
        }
    }
}
