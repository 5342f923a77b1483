/*
 * Exercises ISettingService through a signed-in Session: dictionary types and their two-level
 * entries, the current user's details and password, and sync apps. A second user's session checks
 * that these records belong to their creator. The last test goes through HTTP instead, requesting
 * a page as a signed-in user and reading the request back from the access log. Codes and app IDs
 * carry the user's ID, so tests sharing the fixture do not collide.
 */
using System.Text.Json;
using Business.Setting;
using Business.UtilHelper;
using Model;
using Xunit;
using static Tests.LeaveDesign;

namespace Tests.Setting;

[Collection("app")]
public class SettingTests
{
    private readonly App app;

    public SettingTests(App app) => this.app = app;

    [Fact]
    public void DictionaryTypesAndDictionaries()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        ISettingService settings = s.Get<ISettingService>();
        string code = "t" + user.ID;

        // Without CODE the type is refused.
        Assert.Equal("请输入类标识!", settings.AddDictype(new AddDictypeDto { NAME = "请假类型" }).ErrorString);
        int type = Id(settings.AddDictype(new AddDictypeDto { NAME = "请假类型", CODE = code, SORT = "1" }));
        Assert.True(type > 0);
        // With ID the call edits the type, here renaming it.
        Id(settings.AddDictype(new AddDictypeDto { ID = type.ToString(), NAME = "假别", CODE = code }));
        Assert.Equal("假别", settings.FetchDictype(new FetchDictypeDto { ID = type.ToString() }).Data[0].NAME);
        Assert.Equal(type, settings.FetchDictypeList(new FetchDictypeListDto { KEYWORD = "假别" }).Data.Single().ID);

        // An entry needs either TYPEID or PID to say where it belongs.
        Assert.Equal("无 TYPEID或PID!", settings.AddDic(new AddDicDto { NAME = "事假", CODE = "1" }).ErrorString);
        int leave = Id(settings.AddDic(new AddDicDto { TYPEID = type.ToString(), NAME = "事假", CODE = "1" }));
        int half = Id(settings.AddDic(new AddDicDto { PID = leave.ToString(), NAME = "半天", CODE = "11" }));
        // The child was given only PID, and takes its TYPEID from the parent entry.
        Assert.Equal(type, settings.FetchDic(new FetchDicDto { ID = half.ToString() }).Data[0].TYPEID);

        List<fTreeNode> tree = settings.FetchDicTreeList().Data;
        // Type 1 nodes are top-level entries whose PID is the type's ID; Type 2 nodes are child
        // entries whose PID is the parent's node Id, not its BizID, hence this lookup.
        long leaveNode = tree.Single(n => n.Type == 1 && n.BizID == leave).Id;
        Assert.Equal(type, tree.Single(n => n.Type == 1 && n.BizID == leave).PID);
        Assert.Equal(leaveNode, tree.Single(n => n.Type == 2 && n.BizID == half).PID);
        // FetchALLDic returns entries as Keys whose Type is the type's CODE and whose PCode is the
        // parent entry's code.
        Key halfKey = settings.FetchALLDic().Data.Single(k => k.Type == code && k.Code == "11");
        Assert.Equal("1", halfKey.PCode);

        var field = new Tbl_field { NAME = "假别", CODE = "field_0", TYPE = 1, DICTYPEID = type };
        // The field is inserted straight into the data layer with DICTYPEID set, because
        // FetchDicList looks entries up by field ID.
        field.ID = app.Data.Tbl_field.Insert(field).ID;
        // Both levels come back, parent first.
        Assert.Equal(new[] { "1", "11" }, settings.FetchDicList(new FetchDicListDto { FIELDID = field.ID.ToString() }).Data.Select(d => d.CODE));
        // This overload finds an entry by type CODE and entry CODE.
        Assert.Equal(leave, settings.FetchDic(code, "1").ID);

        Assert.True(settings.DelDic(new DelDicDto { ID = half.ToString() }).Success);
        Assert.Equal("未找到！", settings.FetchDic(new FetchDicDto { ID = half.ToString() }).ErrorString);
        using (Session other = app.As(app.NewUser()))
        {
            // Another user can neither delete nor edit this user's type or entries.
            Assert.Equal("未找到！", other.Get<ISettingService>().DelDictype(new DelDictypeDto { ID = type.ToString() }).ErrorString);
            Assert.Equal("无此ID!", other.Get<ISettingService>().AddDictype(new AddDictypeDto { ID = type.ToString(), NAME = "他的", CODE = "his" }).ErrorString);
            Assert.Equal("无此ID!", other.Get<ISettingService>().AddDic(new AddDicDto { ID = leave.ToString(), NAME = "他的", CODE = "9" }).ErrorString);
        }
        // The type is deleted while its top-level entry still exists.
        Assert.True(settings.DelDictype(new DelDictypeDto { ID = type.ToString() }).Success);
    }

    [Fact]
    public void CurrentUserDetailsAndPassword()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        ISettingService settings = s.Get<ISettingService>();

        Assert.Equal(user.LOGINNAME, settings.FetchCurrUser().Data[0].LOGINNAME);
        // ZWM, EMAIL and MOBILE are stored as CNNAME, EMAIL and PHONE.
        Assert.True(settings.UpdateCurrUser(new UpdateCurrUserDto { ZWM = "李四", EMAIL = "li@example.com", MOBILE = "139" }).Success);
        Org_user updated = app.Data.Org_user.Fetch(user.ID);
        Assert.Equal(("李四", "li@example.com", "139"), (updated.CNNAME, updated.EMAIL, updated.PHONE));

        Assert.Equal("原密码错误！", settings.UpdatePWD(new UpdatePWDDto { OLDPWD = "wrong1", NEWPWD1 = "new123", NEWPWD2 = "new123" }).ErrorString);
        Assert.Equal("两次密码输入不一致！", settings.UpdatePWD(new UpdatePWDDto { OLDPWD = App.Password, NEWPWD1 = "new123", NEWPWD2 = "new124" }).ErrorString);
        // Passwords are stored as the Md5 of the plain text, and both refused changes left the
        // stored one as it was.
        Assert.Equal(Common.Md5(App.Password), app.Data.Org_user.Fetch(user.ID).PASSWORD);
        Assert.True(settings.UpdatePWD(new UpdatePWDDto { OLDPWD = App.Password, NEWPWD1 = "new123", NEWPWD2 = "new123" }).Success);
        Assert.Equal(Common.Md5("new123"), app.Data.Org_user.Fetch(user.ID).PASSWORD);
    }

    [Fact]
    public void SyncApps()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        ISettingService settings = s.Get<ISettingService>();
        string appId = "app" + user.ID;

        Assert.Equal("请输入应用ID!", settings.AddSyncApp(new AddSyncAppDto { TBFMC = "财务", YYMC = "报销" }).ErrorString);
        // STATUS is sent as a string and stored as an int.
        int id = Id(settings.AddSyncApp(new AddSyncAppDto { TBFMC = "财务", YYMC = "报销", YYID = appId, MY = "secret", STATUS = "1" }));
        Assert.Equal(1, settings.FetchSyncApp(new FetchSyncAppDto { ID = id.ToString() }).Data[0].STATUS);
        // The edit leaves MY out and switches STATUS to 0.
        Id(settings.AddSyncApp(new AddSyncAppDto { ID = id.ToString(), TBFMC = "财务", YYMC = "报销", YYID = appId, STATUS = "0" }));
        Sz_syncapp listed = settings.FetchSyncappList(new FetchSyncappListDto { KEYWORD = appId }).Data.Single();
        // USERID is set to the user who created the app.
        Assert.Equal((0, (int?)user.ID), (listed.STATUS.Value, listed.USERID));

        using (Session other = app.As(app.NewUser()))
        {
            Assert.Equal("未找到！", other.Get<ISettingService>().DelSyncApp(new DelSyncAppDto { ID = id.ToString() }).ErrorString);
            Assert.Equal("无此ID!", other.Get<ISettingService>().AddSyncApp(new AddSyncAppDto { ID = id.ToString(), TBFMC = "他的", YYMC = "他的", YYID = "his" + user.ID }).ErrorString);
        }
        Assert.True(settings.DelSyncApp(new DelSyncAppDto { ID = id.ToString() }).Success);
        Assert.Equal("未找到！", settings.FetchSyncApp(new FetchSyncAppDto { ID = id.ToString() }).ErrorString);
    }

    [Fact]
    public void RequestsOfASignedInUserGoIntoTheAccessLog()
    {
        Org_user user = app.NewUser();
        // The client from app.Client acts as this user, so the page request is logged with the
        // user's ID.
        HttpClient client = app.Client(user);
        client.GetAsync("/Setting/DicTree").Result.EnsureSuccessStatusCode();

        // The log is filtered by URL keyword and by today's date in yyyy-MM-dd form.
        JsonElement list = App.Post(client, "/Setting/FetchLogList", new { KEYWORD = "/Setting/DicTree", DATE = DateTime.Now.ToString("yyyy-MM-dd") });
        // Other tests may have logged the same URL, so the entry is picked by USERID.
        JsonElement entry = list.GetProperty("Data").EnumerateArray().First(e => e.GetProperty("USERID").GetInt32() == user.ID);
        // URL is stored as host and path without the scheme, and PAGENAME names the page.
        Assert.Equal("localhost/Setting/DicTree", entry.GetProperty("URL").GetString());
        Assert.Equal("字典列表页面", entry.GetProperty("PAGENAME").GetString());

        JsonElement one = App.Post(client, "/Setting/FetchLog", new { ID = entry.GetProperty("ID").GetInt64().ToString() });
        Assert.Equal("localhost/Setting/DicTree", one.GetProperty("Data")[0].GetProperty("URL").GetString());
        Assert.Equal("字典列表页面", one.GetProperty("Data")[0].GetProperty("PAGENAME").GetString());
        // An ID with no log entry gives the not-found error.
        Assert.Equal("未找到！", App.Post(client, "/Setting/FetchLog", new { ID = "-5" }).GetProperty("ErrorString").GetString());
    }
}
