/*
 * Drives the SyncApi dispatch endpoint over HTTP, the way an outside system would. Each request
 * names an app ID, a function and a JSON-encoded payload, and the reply carries Status, Message,
 * Sign and a JSON string in Data. SyncApp prepares a user, a LeaveDesign and an enabled sync app,
 * but its session closes on return, so a test that needs the service layer afterwards opens a new
 * one. The tests cover refused apps and functions, versioned departments and users, written and
 * paged records, and a record's flow status.
 */
using System.Text.Json;
using Business.Flow;
using Business.Setting;
using Business.UtilHelper;
using Model;
using Xunit;
using static Tests.LeaveDesign;

namespace Tests.SyncApi;

[Collection("app")]
public class SyncApiTests
{
    private readonly App app;

    public SyncApiTests(App app) => this.app = app;

    /// <summary>
    /// app.CreateClient gives a client with no signed-in user, so the AppID alone names the caller;
    /// the payload travels as a JSON string inside the JSON body.
    /// </summary>
    private JsonElement Dispatch(string appId, string function, object data) =>
        App.Post(app.CreateClient(), "/SyncApi/Dispatch", new { AppID = appId, FunctionName = function, Data = JsonSerializer.Serialize(data) });

    /// <summary>
    /// Checks for Status 0, then parses Data, which the reply holds as a JSON string, into a
    /// document.
    /// </summary>
    private static JsonElement Data(JsonElement r)
    {
        Assert.Equal(0, r.GetProperty("Status").GetInt32());
        return JsonDocument.Parse(r.GetProperty("Data").GetString()).RootElement;
    }

    /// <summary>
    /// A user with the leave design and an enabled sync app; the app's id.
    /// </summary>
    private (Org_user user, LeaveDesign d, string appId) SyncApp()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        var d = new LeaveDesign(app, s);
        string appId = "app" + user.ID;
        Id(s.Get<ISettingService>().AddSyncApp(new AddSyncAppDto { TBFMC = "财务", YYMC = "报销", YYID = appId, MY = "secret", STATUS = "1" }));
        return (user, d, appId);
    }

    [Fact]
    public void UnknownOrDisabledAppsAndFunctionsAreRefused()
    {
        var (user, _, appId) = SyncApp();
        // An unknown app ID and an unknown function name each get their own message.
        Assert.Equal("未授权", Dispatch("none" + appId, "getdepart", new { }).GetProperty("Message").GetString());
        Assert.Equal("接口方法不存在", Dispatch(appId, "nosuch", new { }).GetProperty("Message").GetString());

        // Disabling goes straight through the data layer, after which the app is refused with
        // Status -1.
        Sz_syncapp syncapp = app.Data.Sz_syncapp.Fetch(new Sz_syncapp { APPID = appId });
        syncapp.STATUS = 0;
        app.Data.Sz_syncapp.Update(syncapp);
        JsonElement refused = Dispatch(appId, "getdepart", new { });
        Assert.Equal((-1, "授权失效"), (refused.GetProperty("Status").GetInt32(), refused.GetProperty("Message").GetString()));
    }

    [Fact]
    public void DepartsAndUsersAreAddedUpdatedAndReadSinceAVersion()
    {
        var (_, _, appId) = SyncApp();
        string dept = "d" + appId, person = "u" + appId;
        // Anonymous objects support with, which copies one and changes the named properties, so
        // later calls can vary a single field.
        var depart = new { DeptGUID = dept, PDeptGUID = "", DeptName = "财务部", DeptCode = "FIN", Status = 1 };
        Assert.Equal("成功", Dispatch(appId, "addorupdatedepart", depart).GetProperty("Message").GetString());
        Dispatch(appId, "addorupdatedepart", depart with { DeptName = "财务中心" });
        Org_depart saved = app.Data.Org_depart.Fetch(new Org_depart { GUID = dept });
        Assert.Equal(("财务中心", 2), (saved.NAME, saved.VER.Value));

        JsonElement departs = Dispatch(appId, "getdepart", new { });
        // Sign is the Md5 of the Data string exactly as sent.
        Assert.Equal(Common.Md5(departs.GetProperty("Data").GetString()), departs.GetProperty("Sign").GetString());
        Assert.Contains(Data(departs).EnumerateArray(), x => x.GetProperty("DeptGUID").GetString() == dept && x.GetProperty("Ver").GetInt32() == 2);

        // a department under another: its status alone, then its parent, changes
        Dispatch(appId, "addorupdatedepart", new { DeptGUID = dept + "p", PDeptGUID = "", DeptName = "总部", DeptCode = "HQ", Status = 1 });
        var child = new { DeptGUID = dept + "c", PDeptGUID = dept + "p", DeptName = "出纳", DeptCode = "CASH", Status = 1 };
        Assert.Equal("成功", Dispatch(appId, "addorupdatedepart", child).GetProperty("Message").GetString());
        // Sending the same department again changes nothing, while a status change alone, and then
        // a parent change, each count as a change.
        Assert.Equal("未变化", Dispatch(appId, "addorupdatedepart", child).GetProperty("Message").GetString());
        Assert.Equal("成功", Dispatch(appId, "addorupdatedepart", child with { Status = 0 }).GetProperty("Message").GetString());
        Assert.Equal("成功", Dispatch(appId, "addorupdatedepart", child with { Status = 0, PDeptGUID = dept }).GetProperty("Message").GetString());
        Org_depart moved = app.Data.Org_depart.Fetch(new Org_depart { GUID = dept + "c" });
        // The parent GUID is resolved to that department's ID in PID.
        Assert.Equal((0, (int)saved.ID), (moved.STATUS.Value, moved.PID.Value));

        var user = new { GUID = person, DeptGUID = dept, Code = person, Name = "张三", Email = "z@example.com", Phone = "139", Status = 1 };
        Assert.Equal("成功", Dispatch(appId, "addorupdateuser", user).GetProperty("Message").GetString());
        Assert.Equal("未变化", Dispatch(appId, "addorupdateuser", user).GetProperty("Message").GetString());
        Dispatch(appId, "addorupdateuser", user with { Name = "张三丰" });
        Org_user synced = app.Data.Org_user.Fetch(new Org_user { GUID = person });
        // DeptGUID is resolved to DEPARTID, and VER is 2 after the create and the rename, the
        // repeated unchanged call having left it alone.
        Assert.Equal(("张三丰", 2, (int)saved.ID), (synced.CNNAME, synced.VER.Value, synced.DEPARTID.Value));
        // Changing Code alone counts as a change and is stored as LOGINNAME.
        Assert.Equal("成功", Dispatch(appId, "addorupdateuser", user with { Name = "张三丰", Code = person + "z" }).GetProperty("Message").GetString());
        Assert.Equal("成功", Dispatch(appId, "addorupdateuser", user with { Name = "张三丰", Code = person + "z", DeptGUID = dept + "c" }).GetProperty("Message").GetString());
        synced = app.Data.Org_user.Fetch(new Org_user { GUID = person });
        Assert.Equal((person + "z", (int)moved.ID), (synced.LOGINNAME, synced.DEPARTID.Value));

        // Reads users through getuser for a given Ver and keeps only this test's user.
        Func<int, IEnumerable<JsonElement>> since = ver => Data(Dispatch(appId, "getuser", new { Ver = ver })).EnumerateArray().Where(x => x.GetProperty("UserGUID").GetString() == person);
        Assert.Equal("张三丰", since(1).Single().GetProperty("Name").GetString());
        Assert.Empty(since(4));
    }

    [Fact]
    public void RecordsAreAddedUpdatedAndReadSinceAVersion()
    {
        var (user, d, appId) = SyncApp();
        // Records are written with the form's code and read with the list's code.
        string form = app.Data.Rpt_report.Fetch(d.FormId).CODE, list = app.Data.Rpt_report.Fetch(d.ListId).CODE;
        // DataList pairs field CODEs with values, and an empty GUID asks for a new record.
        object Record(string guid, string reason, string days) => new { RptCode = form, GUID = guid, DataList = new[] { new { Key = d.Reason.CODE, Val = reason }, new { Key = d.Days.CODE, Val = days }, new { Key = d.Start.CODE, Val = "2026-04-01" } } };

        Assert.Equal("新建成功", Dispatch(appId, "addorupdatedata", Record("", "同步", "1")).GetProperty("Message").GetString());
        // The user's table holds only this record, so the first GUID read is its own.
        string guid = app.Data.FetchBaseDbLogic().FetchDataObject("select GUID from " + d.TableCode).ToString();
        Assert.Equal("编辑成功", Dispatch(appId, "addorupdatedata", Record(guid, "同步修改", "2")).GetProperty("Message").GetString());
        // A list's code is refused for writing.
        Assert.Equal("表单编码不存在", Dispatch(appId, "addorupdatedata", new { RptCode = list, GUID = "", DataList = new object[0] }).GetProperty("Message").GetString());

        // Reading from Ver 1 finds a single record: the create and the edit were made to the same
        // row.
        JsonElement page = Data(Dispatch(appId, "getdata", new { RptCode = list, Ver = 1, PageIndex = 1 }));
        Assert.Equal(1, page.GetProperty("Total").GetInt32());
        JsonElement row = page.GetProperty("Model")[0];
        // Rows are keyed by field CODE, and ADDUSERID is the user who owns the sync app.
        Assert.Equal(("同步修改", guid, (int)user.ID), (row.GetProperty(d.Reason.CODE).GetString(), row.GetProperty("GUID").GetString(), row.GetProperty("ADDUSERID").GetInt32()));
        Assert.Equal(0, Data(Dispatch(appId, "getdata", new { RptCode = list, Ver = 2, PageIndex = 1 })).GetProperty("Total").GetInt32());
    }

    [Fact]
    public void FlowStatusOfARecord()
    {
        var (user, d, appId) = SyncApp();
        string list = app.Data.Rpt_report.Fetch(d.ListId).CODE;
        // Until a flow is bound to the list, getflowstatus is refused.
        Assert.Equal("该列表未绑定流程", Dispatch(appId, "getflowstatus", new { RptCode = list, GUID = "", Ver = 0 }).GetProperty("Message").GetString());
        // SyncApp's session is closed by now, so a new one is opened to add a flow bound to the
        // list through RPTID.
        using (Session s = app.As(user))
        {
            Id(s.Get<IFlowService>().AddFlow(new AddFlowDto { NAME = "审批", CODE = "sync" + user.ID, RPTID = d.ListId.ToString() }));
        }
        Dispatch(appId, "addorupdatedata", new { RptCode = app.Data.Rpt_report.Fetch(d.FormId).CODE, GUID = "", DataList = new[] { new { Key = d.Reason.CODE, Val = "看病" } } });
        string guid = app.Data.FetchBaseDbLogic().FetchDataObject("select GUID from " + d.TableCode).ToString();

        JsonElement status = Data(Dispatch(appId, "getflowstatus", new { RptCode = list, GUID = guid, Ver = 0 })).EnumerateArray().Single();
        // Status properties are lower-case, and a record that was never submitted reports status
        // 1.
        Assert.Equal((guid, 1, "未提交"), (status.GetProperty("bizguid").GetString(), status.GetProperty("status").GetInt32(), status.GetProperty("statustxt").GetString()));
        // With Ver 1 the record is no longer returned.
        Assert.Empty(Data(Dispatch(appId, "getflowstatus", new { RptCode = list, GUID = guid, Ver = 1 })).EnumerateArray());
    }
}
