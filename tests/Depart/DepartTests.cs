using Business.Depart;
using Business.UtilHelper;
using Model;
using Xunit;
using static Tests.LeaveDesign;

namespace Tests.Depart;

[Collection("app")]
public class DepartTests
{
    private readonly App app;

    public DepartTests(App app) => this.app = app;

    [Fact]
    public void DepartmentsAddFetchListTreeAndDelete()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        IDepartService departs = s.Get<IDepartService>();
        string tag = user.LOGINNAME;

        int parent = Id(departs.AddDepart(new AddDepartDto { PID = user.DEPARTID.ToString(), BMMC = "研发" + tag, BMBM = "RD", SORT = "1" }));
        int child = Id(departs.AddDepart(new AddDepartDto { PID = parent.ToString(), BMMC = "测试" + tag }));
        Assert.Equal("请输入部门名称!", departs.AddDepart(new AddDepartDto { PID = parent.ToString() }).ErrorString);
        Assert.Equal("排序号格式不对!", departs.AddDepart(new AddDepartDto { BMMC = "x", SORT = "一" }).ErrorString);

        Org_depart fetched = departs.FetchDepart(new FetchDepartDto { ID = child.ToString() }).Data[0];
        Assert.Equal(parent, fetched.PID);
        Assert.Equal("研发" + tag + "\\测试" + tag, fetched.FULLNAME);
        Id(departs.AddDepart(new AddDepartDto { ID = child.ToString(), BMMC = "质量" + tag }));
        Assert.Equal("质量" + tag, departs.FetchDepart(new FetchDepartDto { ID = child.ToString() }).Data[0].NAME);

        fTreeNode node = departs.FetchDepartTree(new FetchDepartTreeDto()).Data.Single(n => n.Id == child);
        Assert.Equal(parent, node.PID);
        Result<Org_depart> page = departs.FetchDepartList(new FetchDepartListDto { KEYWORD = tag, ORDERBY = "1", ORDERTYPE = "1" });
        Assert.Equal(2, page.Total);
        Assert.Equal(new[] { "研发" + tag, "质量" + tag }, page.Data.Select(d => d.NAME));

        Assert.True(departs.DelDepart(new DelDepartDto { ID = child.ToString() }).Success);
        Assert.Equal("未找到！", departs.FetchDepart(new FetchDepartDto { ID = child.ToString() }).ErrorString);
        Assert.DoesNotContain(departs.FetchDepartTree(new FetchDepartTreeDto()).Data, n => n.Id == child);
    }

    [Fact]
    public void AnotherUsersDepartmentIsNotFoundNorDeleted()
    {
        Org_user owner = app.NewUser();
        using Session s = app.As(app.NewUser());
        IDepartService departs = s.Get<IDepartService>();

        Assert.Equal("未找到！", departs.FetchDepart(new FetchDepartDto { ID = owner.DEPARTID.ToString() }).ErrorString);
        Assert.Equal("未找到！", departs.DelDepart(new DelDepartDto { ID = owner.DEPARTID.ToString() }).ErrorString);
    }

    [Fact]
    public void UsersAddFetchListTreeAndDelete()
    {
        Org_user admin = app.NewUser();
        using Session s = app.As(admin);
        IDepartService departs = s.Get<IDepartService>();
        string login = "x" + admin.LOGINNAME;

        Assert.Equal("请选择角色!", departs.AddUser(new AddUserDto { DLM = login, USERTYPE = "1" }).ErrorString);
        int id = Id(departs.AddUser(new AddUserDto { DLM = login, ZWM = "新人", USERTYPE = "1", ROLES = "0" }));
        Org_user added = app.Data.Org_user.Fetch(id);
        Assert.Equal(Common.Md5("123456"), added.PASSWORD);
        Assert.Equal(admin.DEPARTID, added.DEPARTID);
        Assert.Equal(0, added.ISADMIN);

        Assert.Equal("登录名重复!", departs.AddUser(new AddUserDto { DLM = admin.LOGINNAME, USERTYPE = "1", ROLES = "0" }).ErrorString);
        Id(departs.AddUser(new AddUserDto { ID = id.ToString(), PID = admin.DEPARTID.ToString(), DLM = login, ZWM = "老人", USERTYPE = "2", ROLES = "0" }));
        Result<Org_user> fetched = departs.FetchUser(new FetchUserDto { ID = id.ToString() });
        Assert.Equal("老人", fetched.Data[0].CNNAME);
        Assert.Equal(1, fetched.Data[0].ISADMIN);
        Assert.Equal(app.Data.Org_depart.Fetch(admin.DEPARTID.Value).NAME, fetched.MSG);

        Result<Org_user> page = departs.FetchUserList(new FetchUserListDto { KEYWORD = login, ORDERBY = "1", ORDERTYPE = "0" });
        Assert.Equal(id, page.Data.Single().ID);
        fTreeNode node = departs.FetchDepartUserList(new FetchDepartUserListDto()).Data.Single(n => n.Type == 1 && n.BizID == id);
        Assert.Equal(admin.DEPARTID, (int)node.PID);
        Assert.Equal("1", node.More);

        Assert.Equal("当前用户不能删除自己！", departs.DelUser(new DelUserDto { ID = admin.ID.ToString() }).ErrorString);
        Assert.True(departs.DelUser(new DelUserDto { ID = id.ToString() }).Success);
        Assert.Null(app.Data.Org_user.Fetch(id));
    }
}
