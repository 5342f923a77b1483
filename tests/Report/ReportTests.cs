/*
 * Exercises IReportService through a signed-in Session. Reports are added, edited, listed, placed
 * in the app tree and deleted. Form elements are batch-added, moved onto a tab page and removed,
 * list query and column fields are read, and an extend-procedure element is checked in the
 * database. Each test makes its own user and a LeaveDesign on that user's session, and asserts
 * against its table, form, list and fields. Calls from a second user's session check that one
 * user's reports are out of another's reach.
 */
using System.Text.Json;
using Business.Report;
using Model;
using Xunit;
using static Tests.LeaveDesign;

namespace Tests.Report;

/// <summary>
/// Classes in the "app" collection share one App fixture, and xUnit does not run them in parallel
/// with each other.
/// </summary>
[Collection("app")]
public class ReportTests
{
    private readonly App app;

    public ReportTests(App app) => this.app = app;

    /// <summary>
    /// AddReportElem takes a JsonElement rather than a DTO, so anonymous objects are serialized to
    /// one here.
    /// </summary>
    private static JsonElement Json(object o) => JsonSerializer.SerializeToElement(o);

    [Fact]
    public void ReportsAddFetchListTreeAndDelete()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        IReportService reports = s.Get<IReportService>();
        // Before LeaveDesign adds anything, the new user's tree holds a single node, with Id -1.
        Assert.Equal(new long[] { -1 }, reports.FetchApRptTree(new FetchApRptTreeDto()).Data.Select(n => n.Id));
        var d = new LeaveDesign(app, s);

        Assert.Equal("请输入报表名称!", reports.AddReport(new AddReportDto { BBLX = "1", BG = d.TableId.ToString() }).ErrorString);
        // Creating this report also adds two structure rows for it, of TYPE 100 and 200.
        int stat = Id(reports.AddReport(new AddReportDto { NAME = "统计", BBLX = "4", BG = d.TableId.ToString() }));
        Rpt_report fetched = reports.FetchReport(new FetchReportDto { ID = stat.ToString() }).Data[0];
        Assert.Equal(d.TableCode + "_3", fetched.CODE);
        Assert.Equal(new[] { 100, 200 }, app.Data.Rpt_reportstructure.FetchList(new Rpt_reportstructure { REPORTID = stat }).Select(x => x.TYPE.Value).OrderBy(t => t));

        using (Session other = app.As(app.NewUser()))
        {
            // With ID set, AddReport edits; for another user's report it returns the no-such-ID
            // error and changes nothing.
            Assert.Equal("无此ID!", other.Get<IReportService>().AddReport(new AddReportDto { ID = stat.ToString(), NAME = "他的", BBLX = "4" }).ErrorString);
        }
        Id(reports.AddReport(new AddReportDto { ID = stat.ToString(), NAME = "请假统计", BBLX = "4", BG = d.TableId.ToString() }));
        List<Rpt_report_EX> listed = reports.FetchReportList(new FetchReportListDto { KEYWORD = "请假统计" }).Data;
        Assert.Equal(("统计页面", "请假"), (listed.Single().TYPE_TEXT, listed[0].TABLE_NAME));
        List<fTreeNode> tree = reports.FetchApRptTree(new FetchApRptTreeDto()).Data;
        // Report nodes are Type 2 under the app node, and the order is checked: the design's form,
        // its list, then the new report.
        Assert.Equal(new[] { d.FormId, d.ListId, stat }, tree.Where(n => n.Type == 2 && n.PID == d.AppId).Select(n => (int)n.BizID));

        using (Session other = app.As(app.NewUser()))
        {
            Assert.Equal("未找到！", other.Get<IReportService>().DelReport(new DelReportDto { ID = stat.ToString() }).ErrorString);
        }
        Assert.True(reports.DelReport(new DelReportDto { ID = stat.ToString() }).Success);
        Assert.Equal("未找到！", reports.FetchReport(new FetchReportDto { ID = stat.ToString() }).ErrorString);
    }

    [Fact]
    public void FormElementsBatchAddFetchAndDelete()
    {
        using Session s = app.As(app.NewUser());
        IReportService reports = s.Get<IReportService>();
        var d = new LeaveDesign(app, s);
        int form = Id(reports.AddReport(new AddReportDto { NAME = "另一表单", BBLX = "1", BG = d.TableId.ToString() }));

        Assert.Equal("未选择字段!", reports.BatchAddReportElem(new BatchAddReportElemDto { RPTID = form.ToString(), TYPE = "form_field" }).ErrorString);
        // FIELDIDS is a comma-separated list of field IDs, here the design's reason and kind
        // fields.
        Assert.True(reports.BatchAddReportElem(new BatchAddReportElemDto { RPTID = form.ToString(), TYPE = "form_field", FIELDIDS = d.Reason.ID + "," + d.Kind.ID }).Success);
        int tab = Id(reports.AddReportElem(Json(new { RPTID = form.ToString(), TYPE = "form_tabpage", IBQYMC = "基本信息", ISORT = "1" })));

        List<fTreeNode> tree = reports.FetchReportElemList(new FetchReportElemListDto { RPTID = form.ToString() }).Data;
        fTreeNode kind = tree.Single(n => n.Name == "表单域_假别");
        // Form fields are Type 6 nodes and tab pages Type 7; PID -1 means the kind element is not
        // on a tab page yet.
        Assert.Equal((6, -1L), (kind.Type, kind.PID));
        Assert.Contains(tree, n => n.Type == 7 && n.Name == "标签页_基本信息");

        // the batch chose the dictionary control for the dictionary field; the element can move to the tab page
        Result<Rpt_reportelement> elem = reports.FetchReportElem(new FetchReportElemDto { ID = kind.Id.ToString() });
        // MSG carries the element's TYPE, and Data has one row per setting, named by ELEMENTNAME.
        Assert.Equal("form_field", elem.MSG);
        Assert.Equal("3", elem.Data.Single(e => e.ELEMENTNAME == "HKJBXXS").ELEMENTVALUE);
        // HBDZD joins the field's ID and name with "#".
        Assert.Equal(d.Kind.ID + "#假别", elem.Data.Single(e => e.ELEMENTNAME == "HBDZD").ELEMENTVALUE);
        // KeyList offers the tab page as a target, with its element ID as Code.
        Assert.Equal(tab.ToString(), elem.KeyList.Single().Code);
        // Saving with ID edits the element, and setting HSZBQY to the tab's ID places it on that
        // page.
        Id(reports.AddReportElem(Json(new { ID = kind.Id.ToString(), RPTID = form.ToString(), TYPE = "form_field", HKJBXXS = "3", HSZBQY = tab.ToString() })));
        Assert.Equal(tab.ToString(), reports.FetchReportElem(new FetchReportElemDto { ID = kind.Id.ToString() }).Data.Single(e => e.ELEMENTNAME == "HSZBQY").ELEMENTVALUE);
        Assert.Equal("基本信息", reports.FetchKeyList(new FetchKeyListDto { RPTID = form.ToString(), TYPE = "form_fromlist" }).KeyList.Single().Name);

        Assert.True(reports.DelReportElem(new DelReportElemDto { ID = kind.Id.ToString() }).Success);
        // The node's Id is the STRUCTUREID of the element's rows, and the delete removes every one
        // of them.
        Assert.Empty(app.Data.Rpt_reportelement.FetchList(new Rpt_reportelement { STRUCTUREID = (int)kind.Id }));
        Assert.Equal("未找到！", reports.FetchReportElem(new FetchReportElemDto { ID = kind.Id.ToString() }).ErrorString);
    }

    [Fact]
    public void ListQueryAndColumnFieldsAndGroupValues()
    {
        using Session s = app.As(app.NewUser());
        IReportService reports = s.Get<IReportService>();
        var d = new LeaveDesign(app, s);

        List<QueryField> query = reports.FetchQueryFieldList(new FetchQueryFieldListDto { RPTID = d.ListId.ToString() }).Data;
        Assert.Equal(new[] { d.Reason.CODE, d.Days.CODE, d.Start.CODE, d.Kind.CODE }, query.Select(q => q.FIELDCODE));
        // Reason and start get control type 1, days 2 and the dictionary field 3.
        Assert.Equal(new[] { 1, 2, 1, 3 }, query.Select(q => q.CONTROLTYPE));
        Assert.Equal(new[] { "1", "2" }, query.Single(q => q.FIELDCODE == d.Kind.CODE).KEYS.Select(k => k.Code));
        List<ColField> cols = reports.FetchColFieldList(new FetchColFieldListDto { RPTID = d.ListId.ToString() }).Data;
        Assert.Equal(new[] { "事由", "天数", "开始", "假别" }, cols.Select(c => c.FIELDNAME));
        Assert.Equal(new[] { "事假", "病假" }, cols.Last().KEYS.Select(k => k.Name));

        // The caller casts the result: to Result<Sz_dic> for the field's dictionary entries, and
        // to Result for the error.
        var dics = (Result<Sz_dic>)reports.Fetch_GroupVal_List(new FetchGroupValListDto { FIELDID = d.Kind.ID.ToString() });
        Assert.Equal(new[] { "1", "2" }, dics.Data.Select(x => x.CODE));
        Assert.Equal("FIELDID空！", ((Result)reports.Fetch_GroupVal_List(new FetchGroupValListDto())).ErrorString);
    }

    [Fact]
    public void ExtendProcedureElementCreatesTheProcedure()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        IReportService reports = s.Get<IReportService>();
        var d = new LeaveDesign(app, s);
        // The name carries the user's ID, so each run creates a routine of its own.
        string name = "pro_" + user.ID;
        // An id of 0 leaves ID empty, which adds the element; any other id edits that element.
        object Element(string body, int id = 0) => new { ID = id == 0 ? "" : id.ToString(), RPTID = d.FormId.ToString(), TYPE = "form_extendpro", PKZGCMC = name, PKZGCRC = "", PKZGCCC = "", PKZGCT = body, PKZTRIGGER = "1" };

        Assert.Equal("扩展过程体中不能包含delete关键字！", reports.AddReportElem(Json(Element("delete from x;"))).ErrorString);
        Assert.Equal("扩展过程体中表【tbl_none】不存在！", reports.AddReportElem(Json(Element("update tbl_none set a=1;"))).ErrorString);
        // The update names the design's table but changes no rows, since its condition is 1=0.
        int pro = Id(reports.AddReportElem(Json(Element("update " + d.TableCode + " set NOTE='x' where 1=0; set result='';"))));
        Assert.Equal("扩展过程体中不能包含delete关键字！", reports.AddReportElem(Json(Element("delete from x;", pro))).ErrorString); // the procedure stays

        // Exactly one routine of this name in the current schema has a definition containing
        // pro_label:begin, so the procedure was created and the refused edit left it in place.
        Assert.Equal(1, Convert.ToInt32(app.Data.FetchBaseDbLogic().FetchDataObject(
            "select count(*) from information_schema.routines where routine_schema=database() and routine_name='" + name + "' and routine_definition like '%pro_label:begin%'")));
    }
}
