using System.Collections;
using System.Net.Http.Json;
using System.Text.Json;
using Business.App;
using Business.Report;
using Model;
using Xunit;
using static Tests.LeaveDesign;

namespace Tests.Application;

[Collection("app")]
public class AppTests
{
    private readonly App app;

    public AppTests(App app) => this.app = app;

    private static JsonElement Json(object o) => JsonSerializer.SerializeToElement(o);

    private int Add(IAppService apps, LeaveDesign d, string id, string reason, string days, string kind = "1") =>
        Id(apps.AddData(new AddDataDto { ID = id, RPTID = d.FormId.ToString(), THREENAVID = d.Menu.ToString() },
            Json(new Dictionary<string, string> { [d.Reason.CODE] = reason, [d.Days.CODE] = days, [d.Start.CODE] = "2026-03-01", [d.Kind.CODE] = kind })));

    [Fact]
    public void NavigationOfTheApplication()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        var d = new LeaveDesign(app, s).WithMenu(app, s, user);

        List<NAV> nav = s.Get<IAppService>().FetchAppNAVList(new FetchAppNAVListDto { appid = d.AppId.ToString() }).Data;
        Assert.Equal(2, nav.Single(n => n.ID == d.Catalogue).TYPE);
        Assert.Equal("/App/DataList?rptid=" + d.ListId + "&three_navid=" + d.Menu, nav.Single(n => n.ID == d.Menu).URL);
        Assert.Equal(new[] { "/App/Add?rptid=" + d.FormId, "/App/Add?rptid=" + d.FormId, "/App/DataView?rptid=" + d.FormId, "/App/Audit?rptid=" + d.FormId, "/App/Import?rptid=" + d.FormId },
            nav.Where(n => n.PID == d.Menu).OrderBy(n => -n.TYPE).Select(n => n.URL));
    }

    [Fact]
    public void RecordsAddFetchUpdateListAndDelete()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        var d = new LeaveDesign(app, s).WithMenu(app, s, user);
        IAppService apps = s.Get<IAppService>();

        int first = Add(apps, d, "", "回家%20探亲", "3");
        Add(apps, d, "", "看病", "2", "2");
        Add(apps, d, "", "办事", "1.5");
        Add(apps, d, first.ToString(), "回家 探亲", "4");

        List<FormField> form = apps.FetchData(new FetchDataDto { ID = first.ToString(), RPTID = d.FormId.ToString(), THREENAVID = d.Menu.ToString() }).Data;
        Assert.Equal(("回家 探亲", "4.0"), (form.Single(f => f.FIELDCODE == d.Reason.CODE).FIELDVALUE, form.Single(f => f.FIELDCODE == d.Days.CODE).FIELDVALUE));
        Assert.Equal(new[] { true, false, false, false }, form.Select(f => f.REQUIRED));
        Assert.Equal(new[] { "1", "2" }, form.Single(f => f.FIELDCODE == d.Kind.CODE).KEYS.Select(k => k.Code));
        Assert.Equal(2, Convert.ToInt32(app.Data.FetchBaseDbLogic().FetchDataObject("select VER from " + d.TableCode + " where ID=" + first)));

        var query = new Dictionary<string, string> { ["RPTID"] = d.ListId.ToString(), ["THREENAVID"] = d.Menu.ToString(), ["ORDERBY"] = d.Days.ID.ToString(), ["ORDERTYPE"] = "1", [d.Kind.CODE] = "1" };
        var dto = new FetchDataListDto { RPTID = query["RPTID"], THREENAVID = query["THREENAVID"], ORDERBY = query["ORDERBY"], ORDERTYPE = "1" };
        Result<ArrayList> page = apps.FetchDataList(dto, Json(query));
        Assert.Equal(2, page.Total);
        Assert.Equal(new[] { "办事", "回家 探亲" }, page.Model.Cast<Dictionary<string, object>>().Select(r => r[d.Reason.CODE].ToString()));
        Assert.Equal(d.Kind.CODE, ((List<QueryField>)page.Obj).Last().FIELDCODE);

        IReportService reports = s.Get<IReportService>();
        using (Session other = app.As(app.NewUser()))
        {
            Assert.Equal("    无权！", other.Get<IReportService>().DelData(new DelDataDto { ID = first.ToString(), RPTID = d.ListId.ToString(), THREENAVID = d.Menu.ToString() }).ErrorString);
        }
        Assert.True(reports.DelData(new DelDataDto { ID = first.ToString(), RPTID = d.ListId.ToString(), THREENAVID = d.Menu.ToString() }).Success);
        Assert.Equal(1, apps.FetchDataList(dto, Json(query)).Total);
        Assert.Equal("未找到！", reports.DelData(new DelDataDto { ID = first.ToString(), RPTID = d.ListId.ToString(), THREENAVID = d.Menu.ToString() }).ErrorString);
    }

    [Fact]
    public void StatisticSumsByDictionaryValue()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        var d = new LeaveDesign(app, s).WithMenu(app, s, user);
        IAppService apps = s.Get<IAppService>();
        IReportService reports = s.Get<IReportService>();
        Add(apps, d, "", "a", "3");
        Add(apps, d, "", "b", "2", "2");
        Add(apps, d, "", "c", "1.5");

        int stat = Id(reports.AddReport(new AddReportDto { NAME = "统计", BBLX = "4", BG = d.TableId.ToString() }));
        List<Rpt_reportstructure> roots = app.Data.Rpt_reportstructure.FetchList(new Rpt_reportstructure { REPORTID = stat });
        int x = (int)roots.Single(r => r.TYPE == 100).ID, y = (int)roots.Single(r => r.TYPE == 200).ID;
        int title = Id(reports.AddReportElem(Json(new { RPTID = stat.ToString(), PID = x.ToString(), TYPE = "group_jh_title", LBTMC = "天数", LLYSJB = d.TableId.ToString() })));
        Id(reports.AddReportElem(Json(new { RPTID = stat.ToString(), PID = title.ToString(), TYPE = "cross_sum_element", OHZFS = "1", OHZZD = d.Days.ID.ToString() })));
        int kinds = Id(reports.AddReportElem(Json(new { RPTID = stat.ToString(), PID = y.ToString(), TYPE = "group_fh_title", MLYSJB = d.TableId.ToString(), MFZZD = d.Kind.ID.ToString() })));

        Result<ArrayList> r = apps.Statistic(new StatisticDto { RPTID = stat.ToString() }, Json(new { }));
        Assert.True(r.Success, r.ErrorString);
        Assert.Equal(4.5m, Convert.ToDecimal(RowOf(r, kinds + "_1")["f_" + title]));
        Assert.Equal(2.0m, Convert.ToDecimal(RowOf(r, kinds + "_2")["f_" + title]));
        Assert.Equal(new[] { "事假", "病假" }, ((List<Key>)r.Obj2).Select(k => k.Name));
    }

    private static Dictionary<string, object> RowOf(Result<ArrayList> r, string keycode) =>
        r.Model.Cast<Dictionary<string, object>>().Single(row => row["keycode"].ToString() == keycode);

    [Fact]
    public void ImportRowsFromTheTemplate()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        var d = new LeaveDesign(app, s).WithMenu(app, s, user);
        HttpClient client = app.Client(user);
        HttpResponseMessage template = client.PostAsJsonAsync("/Report/Down_IMPTL", new { RPTID = d.FormId.ToString() }).Result;
        string header = template.Content.ReadAsStringAsync().Result.TrimStart('\uFEFF');
        Assert.Equal("事由,天数,开始,假别\r\n", header);

        string file = "import_" + user.ID + ".csv";
        Directory.CreateDirectory(Path.Combine(App.WebRoot, "Affix", "file"));
        File.WriteAllText(Path.Combine(App.WebRoot, "Affix", "file", file), header + "\"出差, 休假\",4,2026-03-01,1\r\n调休,0.5,2026-03-15,2\r\n");
        string guid = Guid.NewGuid().ToString();
        app.Data.Ot_Affix.Insert(new Ot_Affix { GUID = guid, CURNAME = file, USERID = (int)user.ID });
        IReportService reports = s.Get<IReportService>();

        var rows = (List<Dictionary<string, string>>)reports.ImportData(new ImportDataDto { RPTID = d.FormId.ToString(), FILEGUID = guid }).Obj;
        Assert.Equal(new[] { "出差, 休假", "调休" }, rows.Select(r => r[d.Reason.CODE]));
        Assert.Equal("未找到导入文件！", reports.ImportData(new ImportDataDto { RPTID = d.FormId.ToString(), FILEGUID = "none" }).ErrorString);

        Result ok = reports.ImportDataOK(new ImportDataOKDto { RPTID = d.FormId.ToString(), THREENAVID = d.Menu.ToString(), FILEGUID = guid });
        Assert.True(ok.Success, ok.ErrorString);
        Assert.Equal(2, ok.Obj);
        Assert.Equal(4.5m, Convert.ToDecimal(app.Data.FetchBaseDbLogic().FetchDataObject("select sum(" + d.Days.CODE + ") from " + d.TableCode)));
    }

    [Fact]
    public void ExtendProcedureAndPluginCanRefuseARecord()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        var d = new LeaveDesign(app, s).WithMenu(app, s, user);
        IAppService apps = s.Get<IAppService>();
        IReportService reports = s.Get<IReportService>();

        Id(reports.AddReportElem(Json(new { RPTID = d.FormId.ToString(), TYPE = "form_extendpro", PKZGCMC = "days_" + user.ID, PKZGCRC = "", PKZGCCC = "", PKZTRIGGER = "1",
            PKZGCT = "if JSON_VALUE(strin, '$." + d.Days.CODE + "') > 10 then set result = '不能超过10天'; end if;" })));
        string dll = Directory.GetFiles(AppContext.BaseDirectory, "ExtendPlugin.dll", SearchOption.AllDirectories).First();
        Directory.CreateDirectory(Path.Combine(App.WebRoot, "plugins"));
        File.Copy(dll, Path.Combine(App.WebRoot, "plugins", "ExtendPlugin.dll"), true);
        Id(reports.AddReportElem(Json(new { RPTID = d.FormId.ToString(), TYPE = "form_extendplugin", QKZDLLMC = "ExtendPlugin.dll", QKZLXMC = "ExtendPlugin.RefusePlugin", QKZTRIGGER = "6" })));

        var form = new AddDataDto { RPTID = d.FormId.ToString(), THREENAVID = d.Menu.ToString() };
        Assert.Equal("不能超过10天", apps.AddData(form, Json(new Dictionary<string, string> { [d.Days.CODE] = "20" })).ErrorString);
        Assert.Equal("插件拒绝保存", apps.AddData(form, Json(new Dictionary<string, string> { [d.Reason.CODE] = "拒绝", [d.Days.CODE] = "2" })).ErrorString);
        Assert.True(apps.AddData(form, Json(new Dictionary<string, string> { [d.Reason.CODE] = "准", [d.Days.CODE] = "2" })).Success);
        Assert.Equal(0, Convert.ToInt32(app.Data.FetchBaseDbLogic().FetchDataObject("select count(*) from " + d.TableCode + " where " + d.Days.CODE + "=20")));
    }
}
