/*
 * Exercises the application runtime end to end through one shared App and database. Each test
 * makes a fresh user, opens a Session as that user and builds a LeaveDesign: a dictionary, a leave
 * table with four fields, and the form and list reports generated for it. WithMenu then adds a
 * menu, buttons and a role for that user. Records go in through the Add helper and are read back
 * through IAppService and IReportService. Results are checked on the returned Result objects and,
 * where only storage can tell, with plain SQL on the generated table. RowOf picks one statistic
 * row by its keycode.
 */
using System.Collections;
using System.Net.Http.Json;
using System.Text.Json;
using Business.App;
using Business.Report;
using Business.Table;
using Fdb.Model;
using Model;
using Xunit;
using static Tests.LeaveDesign;

namespace Tests.Application;

/// <summary>
/// xUnit supplies the constructor's App from the "app" collection fixture, and classes in that
/// collection never run in parallel with one another.
/// </summary>
[Collection("app")]
public class AppTests
{
    private readonly App app;

    public AppTests(App app) => this.app = app;

    /// <summary>
    /// The services take the submitted form as a JsonElement next to the DTO, so dictionaries and
    /// anonymous objects are serialized into one here.
    /// </summary>
    private static JsonElement Json(object o) => JsonSerializer.SerializeToElement(o);

    /// <summary>
    /// Keys are the field CODEs of the LeaveDesign fields. The start date is fixed at 2026-03-01,
    /// which the month and year statistics below depend on. Kind defaults to dictionary code "1".
    /// An empty id inserts a row and an existing id updates it. Id asserts success and returns the
    /// new or updated row id.
    /// </summary>
    private int Add(IAppService apps, LeaveDesign d, string id, string reason, string days, string kind = "1") =>
        Id(apps.AddData(new AddDataDto { ID = id, RPTID = d.FormId.ToString(), THREENAVID = d.Menu.ToString() },
            Json(new Dictionary<string, string> { [d.Reason.CODE] = reason, [d.Days.CODE] = days, [d.Start.CODE] = "2026-03-01", [d.Kind.CODE] = kind })));

    [Fact]
    public void NavigationOfTheApplication()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        // WithMenu gives this user the role holding the menu and all five buttons, so the
        // navigation below is visible to them.
        var d = new LeaveDesign(app, s).WithMenu(app, s, user);

        List<NAV> nav = s.Get<IAppService>().FetchAppNAVList(new FetchAppNAVListDto { appid = d.AppId.ToString() }).Data;
        // The catalogue resource comes back with TYPE 2.
        Assert.Equal(2, nav.Single(n => n.ID == d.Catalogue).TYPE);
        // The menu opens the list report and carries its own id as three_navid, so the list page
        // can check permission against it.
        Assert.Equal("/App/DataList?rptid=" + d.ListId + "&three_navid=" + d.Menu, nav.Single(n => n.ID == d.Menu).URL);
        // The five buttons from WithMenu are actions 1, 2, 4, 5 and 7. Add and edit both lead to
        // the Add page. LINQ OrderBy is stable, so any buttons with equal TYPE keep the order the
        // service returned.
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

        // Kinds and days are chosen for the list below: kind 1 holds 3 days (later 4) and 1.5
        // days, and kind 2 holds 2 days.
        int first = Add(apps, d, "", "回家%20探亲", "3");
        Add(apps, d, "", "看病", "2", "2");
        Add(apps, d, "", "办事", "1.5");
        // Passing the first id updates that row instead of adding a fourth one.
        Add(apps, d, first.ToString(), "回家 探亲", "4");

        List<FormField> form = apps.FetchData(new FetchDataDto { ID = first.ToString(), RPTID = d.FormId.ToString(), THREENAVID = d.Menu.ToString() }).Data;
        // Days is declared with one decimal (DECI "1"), so the stored 4 reads back as "4.0".
        Assert.Equal(("回家 探亲", "4.0"), (form.Single(f => f.FIELDCODE == d.Reason.CODE).FIELDVALUE, form.Single(f => f.FIELDCODE == d.Days.CODE).FIELDVALUE));
        // Fields come back in SORT order, and only the reason field was declared with REQ "1".
        Assert.Equal(new[] { true, false, false, false }, form.Select(f => f.REQUIRED));
        // The dictionary field carries its entries' codes as KEYS: the two made by LeaveDesign.
        Assert.Equal(new[] { "1", "2" }, form.Single(f => f.FIELDCODE == d.Kind.CODE).KEYS.Select(k => k.Code));
        // One insert and one update leave VER at 2.
        Assert.Equal(2, Convert.ToInt32(app.Data.FetchBaseDbLogic().FetchDataObject("select VER from " + d.TableCode + " where ID=" + first)));
        // Without THREENAVID, the permission is reached through the list report passed as FRPTID.
        Assert.True(apps.FetchData(new FetchDataDto { ID = first.ToString(), RPTID = d.FormId.ToString(), FRPTID = d.ListId.ToString() }).Success); // opened from its list

        // one who may only edit adds nothing, not even with the id 0
        Org_user editor = app.NewUser();
        // The edit button is the menu's child with ACTIONTYPE 2.
        long edit = app.Data.Org_resource.FetchList(new Org_resource { PID = d.Menu }).Single(b => b.ACTIONTYPE == 2).ID;
        // Roles list resources as "0,id,0" entries joined by '#', the same form
        // LeaveDesign.WithMenu uses. This role gets the path down to the menu plus the edit button
        // only.
        editor.ROLEIDS = Id(s.Get<Business.Privilege.IPrivilegeService>().AddRole(new AddRoleDto { NAME = "改", DATASCOPETYPE = "3", RES = string.Join("#", new long[] { d.AppId, d.Catalogue, d.Menu, edit }.Select(x => "0," + x + ",0")) })).ToString();
        app.Data.Org_user.Update(editor);
        using (Session e = app.As(editor))
        {
            // The expected message starts with four spaces, and the assertion compares it exactly.
            Assert.Equal("    无权！", e.Get<IAppService>().AddData(new AddDataDto { ID = "0", RPTID = d.FormId.ToString(), THREENAVID = d.Menu.ToString() }, Json(new Dictionary<string, string> { [d.Reason.CODE] = "新" })).ErrorString);
        }

        // The filter keeps kind "1", and the list is ordered by the days field with ORDERTYPE "1".
        // Kind 1 holds 1.5 days (办事) and 4 days (the updated first row), so Total is 2 and 1.5
        // comes first, which means ascending order.
        var query = new Dictionary<string, string> { ["RPTID"] = d.ListId.ToString(), ["THREENAVID"] = d.Menu.ToString(), ["ORDERBY"] = d.Days.ID.ToString(), ["ORDERTYPE"] = "1", [d.Kind.CODE] = "1" };
        var dto = new FetchDataListDto { RPTID = query["RPTID"], THREENAVID = query["THREENAVID"], ORDERBY = query["ORDERBY"], ORDERTYPE = "1" };
        // The DTO carries report, menu and ordering, while the JSON carries the field filters.
        Result<ArrayList> page = apps.FetchDataList(dto, Json(query));
        Assert.Equal(2, page.Total);
        Assert.Equal(new[] { "办事", "回家 探亲" }, page.Model.Cast<Dictionary<string, object>>().Select(r => r[d.Reason.CODE].ToString()));
        // Obj holds the list's query fields, and the dictionary field, with SORT 4, comes last.
        Assert.Equal(d.Kind.CODE, ((List<QueryField>)page.Obj).Last().FIELDCODE);

        IReportService reports = s.Get<IReportService>();
        // A user with no role is refused the delete.
        using (Session other = app.As(app.NewUser()))
        {
            Assert.Equal("    无权！", other.Get<IReportService>().DelData(new DelDataDto { ID = first.ToString(), RPTID = d.ListId.ToString(), THREENAVID = d.Menu.ToString() }).ErrorString);
        }
        // Deleting the first row leaves one kind-1 row, so the same query now totals 1. A second
        // delete of that id reports that the row was not found.
        Assert.True(reports.DelData(new DelDataDto { ID = first.ToString(), RPTID = d.ListId.ToString(), THREENAVID = d.Menu.ToString() }).Success);
        Assert.Equal(1, apps.FetchDataList(dto, Json(query)).Total);
        Assert.Equal("未找到！", reports.DelData(new DelDataDto { ID = first.ToString(), RPTID = d.ListId.ToString(), THREENAVID = d.Menu.ToString() }).ErrorString);
    }

    [Fact]
    public void ListFiltersOnForeignKeysAndTheInboxKeyword()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        var d = new LeaveDesign(app, s).WithMenu(app, s, user);
        ITableService tables = s.Get<ITableService>();
        // Two extra tables serve as foreign-key targets: a project table and a place table.
        int project = Id(tables.AddTable(new AddTableDto { NAME = "项目" })), place = Id(tables.AddTable(new AddTableDto { NAME = "地点" }));
        // Only the project field is marked ISDATANAME. Its foreign keys are filtered below by the
        // name "甲", while the place key is filtered by the row id.
        Id(tables.AddField(new AddFieldDto { PID = project.ToString(), NAME = "名称", TYPE = "3", ISDATANAME = "1" }));
        Id(tables.AddField(new AddFieldDto { PID = place.ToString(), NAME = "地名", TYPE = "3" }));
        string Code(int id) => app.Data.Tbl_field.Fetch(id).CODE;
        // TYPE "1" with WJ makes a field reference rows of the given table. Two fields point at
        // the same project table.
        string from = Code(Id(tables.AddField(new AddFieldDto { PID = d.TableId.ToString(), NAME = "项目", TYPE = "1", WJ = project.ToString() })));
        string to = Code(Id(tables.AddField(new AddFieldDto { PID = d.TableId.ToString(), NAME = "转入项目", TYPE = "1", WJ = project.ToString() })));
        string where = Code(Id(tables.AddField(new AddFieldDto { PID = d.TableId.ToString(), NAME = "地点", TYPE = "1", WJ = place.ToString() })));
        string note = Code(Id(tables.AddField(new AddFieldDto { PID = d.TableId.ToString(), NAME = "备注", TYPE = "3" })));
        // Rows for the referenced tables are inserted straight into their generated tables,
        // bypassing the services.
        int projectRow = app.Data.FetchBaseDbLogic().Insert(app.Data.Tbl_table.Fetch(project).CODE, new NHashtable { { "field_0", "甲" } }).ID;
        int placeRow = app.Data.FetchBaseDbLogic().Insert(app.Data.Tbl_table.Fetch(place).CODE, new NHashtable { { "field_0", "北京" } }).ID;
        IAppService apps = s.Get<IAppService>();
        // This record fills every foreign key and the text note. The record added next fills none,
        // so each filter must exclude it.
        Id(apps.AddData(new AddDataDto { RPTID = d.FormId.ToString(), THREENAVID = d.Menu.ToString() },
            Json(new Dictionary<string, string> { [d.Reason.CODE] = "出差", [from] = projectRow.ToString(), [to] = projectRow.ToString(), [where] = placeRow.ToString(), [note] = "三天" })));
        Add(apps, d, "", "看病", "1");

        var query = new Dictionary<string, string> { [from] = "甲", [to] = "甲", [where] = placeRow.ToString() };
        Result<ArrayList> page = apps.FetchDataList(new FetchDataListDto { RPTID = d.ListId.ToString(), THREENAVID = d.Menu.ToString() }, Json(query));
        Assert.True(page.Success, page.ErrorString);
        // Single fails unless exactly the fully linked record passes all three filters.
        Assert.Equal("出差", page.Model.Cast<Dictionary<string, object>>().Single()[d.Reason.CODE]);

        // The inbox form names the table directly, with no report or menu, and searches by keyword
        // with an empty field filter.
        var inbox = new FetchDataListDto { SHOWINBOX = "true", TABLEID = d.TableId.ToString(), KEYWORD = "出差" };
        page = apps.FetchDataList(inbox, Json(new { }));
        Assert.True(page.Success, page.ErrorString);
        Assert.Equal(1, page.Total); // the keyword in one of the text fields
        using (Session other = app.As(app.NewUser()))
        {
            // This no-permission message has no leading spaces, unlike the ones from AddData and
            // DelData.
            Assert.Equal("无权！", other.Get<IAppService>().FetchDataList(inbox, Json(new { })).ErrorString);
        }
    }

    [Fact]
    public void StatisticSumsByDictionaryValue()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        var d = new LeaveDesign(app, s).WithMenu(app, s, user);
        IAppService apps = s.Get<IAppService>();
        IReportService reports = s.Get<IReportService>();
        // Worked totals: kind 1 has 3 + 1.5 = 4.5 days and kind 2 has 2 days.
        Add(apps, d, "", "a", "3");
        Add(apps, d, "", "b", "2", "2");
        Add(apps, d, "", "c", "1.5");

        // AddReport with BBLX "4" creates two root structure nodes, told apart by TYPE 100 and
        // 200. Elements are attached under them by PID.
        int stat = Id(reports.AddReport(new AddReportDto { NAME = "统计", BBLX = "4", BG = d.TableId.ToString() }));
        List<Rpt_reportstructure> roots = app.Data.Rpt_reportstructure.FetchList(new Rpt_reportstructure { REPORTID = stat });
        int x = (int)roots.Single(r => r.TYPE == 100).ID, y = (int)roots.Single(r => r.TYPE == 200).ID;
        // A title under the TYPE 100 root with a sum element beneath it, summing the days field.
        int title = Id(reports.AddReportElem(Json(new { RPTID = stat.ToString(), PID = x.ToString(), TYPE = "group_jh_title", LBTMC = "天数", LLYSJB = d.TableId.ToString() })));
        Id(reports.AddReportElem(Json(new { RPTID = stat.ToString(), PID = title.ToString(), TYPE = "cross_sum_element", OHZFS = "1", OHZZD = d.Days.ID.ToString() })));
        // A group under the TYPE 200 root on the kind field. Each row's keycode is this element's
        // id, "_" and a dictionary code, and the title's values sit in column "f_" plus the title
        // id.
        int kinds = Id(reports.AddReportElem(Json(new { RPTID = stat.ToString(), PID = y.ToString(), TYPE = "group_fh_title", MLYSJB = d.TableId.ToString(), MFZZD = d.Kind.ID.ToString() })));

        Result<ArrayList> r = apps.Statistic(new StatisticDto { RPTID = stat.ToString() }, Json(new { }));
        Assert.True(r.Success, r.ErrorString);
        Assert.Equal(4.5m, Convert.ToDecimal(RowOf(r, kinds + "_1")["f_" + title]));
        Assert.Equal(2.0m, Convert.ToDecimal(RowOf(r, kinds + "_2")["f_" + title]));
        // Obj2 lists the kind dictionary's entries by name, in code order.
        Assert.Equal(new[] { "事假", "病假" }, ((List<Key>)r.Obj2).Select(k => k.Name));
    }

    [Fact]
    public void StatisticGroupsByMonthOrYearAndByLetterCodes()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        var d = new LeaveDesign(app, s).WithMenu(app, s, user);
        // A third kind with the letter code "n" tests grouping values that are not numeric.
        Id(s.Get<Business.Setting.ISettingService>().AddDic(new AddDicDto { TYPEID = d.DicType.ToString(), NAME = "年假", CODE = "n" }));
        IAppService apps = s.Get<IAppService>();
        IReportService reports = s.Get<IReportService>();
        // Both rows start on 2026-03-01: kind 1 with 3 days and kind 2 with 2 days.
        Add(apps, d, "", "a", "3");
        Add(apps, d, "", "b", "2", "2");

        (int stat, int x, int y) Report()
        {
            int stat = Id(reports.AddReport(new AddReportDto { NAME = "统计", BBLX = "4", BG = d.TableId.ToString() }));
            List<Rpt_reportstructure> roots = app.Data.Rpt_reportstructure.FetchList(new Rpt_reportstructure { REPORTID = stat });
            return (stat, (int)roots.Single(r => r.TYPE == 100).ID, (int)roots.Single(r => r.TYPE == 200).ID);
        }
        int Elem(object o) => Id(reports.AddReportElem(Json(o)));
        Result<ArrayList> Run(int stat) => apps.Statistic(new StatisticDto { RPTID = stat.ToString() }, Json(new { }));

        // by month (the title holds a group value too), then by kind
        var (stat, x, y) = Report();
        // A month group on the start date, with the kind group nested beneath it.
        int months = Elem(new { RPTID = stat.ToString(), PID = y.ToString(), TYPE = "group_fh_title", MLYSJB = d.TableId.ToString(), MFZZD = d.Start.ID.ToString(), MFZZ = "3", MFZFS = "1" });
        int kinds = Elem(new { RPTID = stat.ToString(), PID = months.ToString(), TYPE = "group_fh_title", MLYSJB = d.TableId.ToString(), MFZZD = d.Kind.ID.ToString(), MFZZ = "1,2" });
        int title = Elem(new { RPTID = stat.ToString(), PID = x.ToString(), TYPE = "group_jh_title", LBTMC = "天数", LLYSJB = d.TableId.ToString() });
        Elem(new { RPTID = stat.ToString(), PID = title.ToString(), TYPE = "cross_sum_element", OHZFS = "1", OHZZD = d.Days.ID.ToString() });
        Result<ArrayList> r = Run(stat);
        Assert.True(r.Success, r.ErrorString);
        List<decimal> sums = r.Model.Cast<Dictionary<string, object>>().Select(row => Convert.ToDecimal(row["f_" + title])).ToList();
        // Twelve months times two kinds gives 24 rows, and 3 + 2 = 5 days in total.
        Assert.Equal((24, 5m), (sums.Count, sums.Sum()));
        // Months 1 and 2 fill rows 0 to 3, so March is rows 4 and 5.
        Assert.Equal(new[] { 3m, 2m }, sums.Skip(4).Take(2)); // March: 事假, 病假

        // by year, summed for the kinds 1 and n
        (stat, x, y) = Report();
        // A year group with no MFZFS gives a row keycoded with the year itself, here 2026.
        int years = Elem(new { RPTID = stat.ToString(), PID = y.ToString(), TYPE = "group_fh_title", MLYSJB = d.TableId.ToString(), MFZZD = d.Start.ID.ToString() });
        // The title limits the sum to kinds 1 and n. Kind 2's 2 days drop out and no row has kind
        // n, so the 2026 total is 3.
        title = Elem(new { RPTID = stat.ToString(), PID = x.ToString(), TYPE = "group_jh_title", LBTMC = "天数", LLYSJB = d.TableId.ToString(), LFZZD = d.Kind.ID.ToString(), LFZZ = "1,n" });
        Elem(new { RPTID = stat.ToString(), PID = title.ToString(), TYPE = "cross_sum_element", OHZFS = "1", OHZZD = d.Days.ID.ToString() });
        r = Run(stat);
        Assert.True(r.Success, r.ErrorString);
        Assert.Equal(3m, Convert.ToDecimal(RowOf(r, years + "_2026")["f_" + title]));

        // across by month, with no group values
        (stat, x, y) = Report();
        // Now the month group hangs under the TYPE 100 root, so months become columns named "f_",
        // the group id, "_" and the month number.
        months = Elem(new { RPTID = stat.ToString(), PID = x.ToString(), TYPE = "group_fh_title", MLYSJB = d.TableId.ToString(), MFZZD = d.Start.ID.ToString(), MFZFS = "1" });
        kinds = Elem(new { RPTID = stat.ToString(), PID = y.ToString(), TYPE = "group_fh_title", MLYSJB = d.TableId.ToString(), MFZZD = d.Kind.ID.ToString(), MFZZ = "1,2" });
        Elem(new { RPTID = stat.ToString(), PID = months.ToString(), TYPE = "cross_sum_element", OHZFS = "1", OHZZD = d.Days.ID.ToString() });
        r = Run(stat);
        Assert.True(r.Success, r.ErrorString);
        // March ("_3") holds 3 days for kind 1 and 2 days for kind 2.
        Assert.Equal((3m, 2m), (Convert.ToDecimal(RowOf(r, kinds + "_1")["f_" + months + "_3"]), Convert.ToDecimal(RowOf(r, kinds + "_2")["f_" + months + "_3"])));
    }

    /// <summary>
    /// Single fails if no row or more than one row has the keycode.
    /// </summary>
    private static Dictionary<string, object> RowOf(Result<ArrayList> r, string keycode) =>
        r.Model.Cast<Dictionary<string, object>>().Single(row => row["keycode"].ToString() == keycode);

    [Fact]
    public void ImportRowsFromTheTemplate()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        var d = new LeaveDesign(app, s).WithMenu(app, s, user);
        HttpClient client = app.Client(user);
        // The template is fetched over HTTP with the user's signed-in client.
        HttpResponseMessage template = client.PostAsJsonAsync("/Report/Down_IMPTL", new { RPTID = d.FormId.ToString() }).Result;
        // The body starts with a byte-order mark, which is stripped before comparing. The header
        // lists field names in SORT order.
        string header = template.Content.ReadAsStringAsync().Result.TrimStart('\uFEFF');
        Assert.Equal("事由,天数,开始,假别\r\n", header);

        // The user id makes the file name unique per test run of this user.
        string file = "import_" + user.ID + ".csv";
        Directory.CreateDirectory(Path.Combine(App.WebRoot, "Affix", "file"));
        File.WriteAllText(Path.Combine(App.WebRoot, "Affix", "file", file), header + "\"出差, 休假\",4,2026-03-01,1\r\n调休,0.5,2026-03-15,2\r\n");
        string guid = Guid.NewGuid().ToString();
        // The attachment row ties the GUID to the file name, and ImportData looks the file up by
        // that GUID.
        app.Data.Ot_Affix.Insert(new Ot_Affix { GUID = guid, CURNAME = file, USERID = (int)user.ID });
        IReportService reports = s.Get<IReportService>();

        // ImportData only parses. After ImportDataOK the days sum is 4 + 0.5 = 4.5, which shows
        // the preview stored nothing.
        var rows = (List<Dictionary<string, string>>)reports.ImportData(new ImportDataDto { RPTID = d.FormId.ToString(), FILEGUID = guid }).Obj;
        Assert.Equal(new[] { "出差, 休假", "调休" }, rows.Select(r => r[d.Reason.CODE]));
        Assert.Equal("未找到导入文件！", reports.ImportData(new ImportDataDto { RPTID = d.FormId.ToString(), FILEGUID = "none" }).ErrorString);

        Result ok = reports.ImportDataOK(new ImportDataOKDto { RPTID = d.FormId.ToString(), THREENAVID = d.Menu.ToString(), FILEGUID = guid });
        Assert.True(ok.Success, ok.ErrorString);
        // Obj holds the number of rows saved.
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

        // The procedure name includes the user id so that each test user gets its own procedure.
        // Its body reads the submitted JSON from strin and sets result to a message when days
        // exceeds 10.
        Id(reports.AddReportElem(Json(new { RPTID = d.FormId.ToString(), TYPE = "form_extendpro", PKZGCMC = "days_" + user.ID, PKZGCRC = "", PKZGCCC = "", PKZTRIGGER = "1",
            PKZGCT = "if JSON_VALUE(strin, '$." + d.Days.CODE + "') > 10 then set result = '不能超过10天'; end if;" })));
        // The plugin assembly is found in the test output and copied into the web root's plugins
        // folder, where the element below names it.
        string dll = Directory.GetFiles(AppContext.BaseDirectory, "ExtendPlugin.dll", SearchOption.AllDirectories).First();
        Directory.CreateDirectory(Path.Combine(App.WebRoot, "plugins"));
        File.Copy(dll, Path.Combine(App.WebRoot, "plugins", "ExtendPlugin.dll"), true);
        Id(reports.AddReportElem(Json(new { RPTID = d.FormId.ToString(), TYPE = "form_extendplugin", QKZDLLMC = "ExtendPlugin.dll", QKZLXMC = "ExtendPlugin.RefusePlugin", QKZTRIGGER = "6" })));

        var form = new AddDataDto { RPTID = d.FormId.ToString(), THREENAVID = d.Menu.ToString() };
        // 20 days is refused with the procedure's message.
        Assert.Equal("不能超过10天", apps.AddData(form, Json(new Dictionary<string, string> { [d.Days.CODE] = "20" })).ErrorString);
        // With this reason the test expects the plugin's refusal message.
        Assert.Equal("插件拒绝保存", apps.AddData(form, Json(new Dictionary<string, string> { [d.Reason.CODE] = "拒绝", [d.Days.CODE] = "2" })).ErrorString);
        Assert.True(apps.AddData(form, Json(new Dictionary<string, string> { [d.Reason.CODE] = "准", [d.Days.CODE] = "2" })).Success);
        // No row with 20 days was stored, so the refusal happened before the insert.
        Assert.Equal(0, Convert.ToInt32(app.Data.FetchBaseDbLogic().FetchDataObject("select count(*) from " + d.TableCode + " where " + d.Days.CODE + "=20")));
    }
}
