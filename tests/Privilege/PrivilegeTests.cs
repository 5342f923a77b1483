using Business.Privilege;
using Model;
using Xunit;
using static Tests.LeaveDesign;

namespace Tests.Privilege;

[Collection("app")]
public class PrivilegeTests
{
    private readonly App app;

    public PrivilegeTests(App app) => this.app = app;

    /// <summary>
    /// An application with a catalogue, a menu on report 7 and an add button, made by a new administrator.
    /// </summary>
    private (Org_user admin, int appId, int catalogue, int menu, int button) MakeApp(IPrivilegeService privileges, Org_user admin)
    {
        int appId = Id(privileges.AddResource(new AddResourceDto { NAME = "应用" + admin.LOGINNAME, RESTYPE = "1", SORT = "1" }));
        int catalogue = Id(privileges.AddResource(new AddResourceDto { PID = appId.ToString(), NAME = "目录", RESTYPE = "2" }));
        // The menu and the button both point at report 7, which the permission checks ask for.
        int menu = Id(privileges.AddResource(new AddResourceDto { PID = catalogue.ToString(), NAME = "菜单", RESTYPE = "3", RPTID = "7" }));
        int button = Id(privileges.AddResource(new AddResourceDto { PID = menu.ToString(), NAME = "新增", RESTYPE = "4", RPTID = "7", ACTIONID = "1" }));
        return (admin, appId, catalogue, menu, button);
    }

    [Fact]
    public void ResourcesAddFetchTreeListAndDelete()
    {
        Org_user admin = app.NewUser();
        using Session s = app.As(admin);
        IPrivilegeService privileges = s.Get<IPrivilegeService>();
        var (_, appId, catalogue, menu, button) = MakeApp(privileges, admin);
        Assert.Equal("请输入资源名称!", privileges.AddResource(new AddResourceDto { RESTYPE = "1" }).ErrorString);
        // A non-numeric SORT is refused with its own message.
        Assert.Equal("排序号格式不对!", privileges.AddResource(new AddResourceDto { NAME = "x", SORT = "a" }).ErrorString);

        Result<Org_resource> apps = privileges.FetchApplicationList(new FetchApplicationListDto());
        Assert.Equal(appId, apps.Data.Single().ID);
        // The application list shows PID -1, while the tree below shows the same application with
        // PID 0.
        Assert.Equal(-1, apps.Data[0].PID);

        List<fTreeNode> tree = privileges.FetchResourceList(new FetchResourceListDto { APPID = appId.ToString() }).Data;
        Assert.Equal(new long[] { appId, catalogue, menu, button }, tree.Select(n => n.Id));
        Assert.Equal(new long[] { 0, appId, catalogue, menu }, tree.Select(n => n.PID));
        Assert.Equal(new[] { 1, 2, 3, 4 }, tree.Select(n => n.Type));

        // Passing an ID updates the resource. REPORTID stays 7 although the update leaves RPTID
        // out.
        Id(privileges.AddResource(new AddResourceDto { ID = menu.ToString(), NAME = "菜单二" }));
        Org_resource fetched = privileges.FetchResource(new FetchResourceDto { ID = menu.ToString() }).Data[0];
        Assert.Equal("菜单二", fetched.NAME);
        Assert.Equal(7, fetched.REPORTID);

        Assert.True(privileges.DelResource(new DelResourceDto { ID = button }).Success);
        Assert.Equal("未找到！", privileges.FetchResource(new FetchResourceDto { ID = button.ToString() }).ErrorString);
        // An empty DTO gets the missing-parameter message.
        Assert.Equal("缺少参数！", privileges.DelResource(new DelResourceDto()).ErrorString);
    }

    [Fact]
    public void RolesAddFetchListAndDelete()
    {
        Org_user admin = app.NewUser();
        using Session s = app.As(admin);
        IPrivilegeService privileges = s.Get<IPrivilegeService>();
        var (_, appId, catalogue, _, _) = MakeApp(privileges, admin);

        Assert.Equal("请输入角色名称!", privileges.AddRole(new AddRoleDto()).ErrorString);
        int role = Id(privileges.AddRole(new AddRoleDto { NAME = "角色" + admin.LOGINNAME, DATASCOPETYPE = "2", RES = "0," + appId + ",0#0," + catalogue + ",0" }));
        Org_role_ex fetched = privileges.FetchRole(new FetchRoleDto { ID = role.ToString() }).Data[0];
        Assert.Equal(2, fetched.Org_role.DATASCOPETYPE);
        Assert.Equal("0," + appId + ",0#0," + catalogue + ",0", fetched.Res);
        // In the role's resource tree, a held resource is marked with the string "true".
        Assert.Equal("true", fetched.ResourceTree.Single(n => n.Id == catalogue).Checked);

        // Updating the role replaces its RES entirely, leaving only the application.
        Id(privileges.AddRole(new AddRoleDto { ID = role.ToString(), NAME = "角色" + admin.LOGINNAME, RES = "0," + appId + ",0" }));
        Assert.Equal("0," + appId + ",0", privileges.FetchRole(new FetchRoleDto { ID = role.ToString() }).Data[0].Res);
        Result<Org_role> listed = privileges.FetchRoleList(new FetchRoleListDto { KEYWORD = admin.LOGINNAME });
        Assert.Equal((role, 1), (listed.Data.Single().ID, listed.Total));

        // Another user can neither update nor delete the role: the update reports no such ID and
        // the delete reports it was not found.
        using (Session other = app.As(app.NewUser()))
        {
            Assert.Equal("无此ID!", other.Get<IPrivilegeService>().AddRole(new AddRoleDto { ID = role.ToString(), NAME = "他的" }).ErrorString);
            Assert.Equal("未找到！", other.Get<IPrivilegeService>().DelRole(new DelRoleDto { ID = role.ToString() }).ErrorString);
        }
        Assert.True(privileges.DelRole(new DelRoleDto { ID = role.ToString() }).Success);
        Assert.Equal("未找到！", privileges.FetchRole(new FetchRoleDto { ID = role.ToString() }).ErrorString);
    }

    [Fact]
    public void PortalAndPermissionFollowTheUsersRoles()
    {
        Org_user admin = app.NewUser();
        Org_user worker = app.NewUser();
        int appId, menu, role;
        using (Session s = app.As(admin))
        {
            IPrivilegeService privileges = s.Get<IPrivilegeService>();
            (_, appId, int catalogue, menu, int button) = MakeApp(privileges, admin);
            role = Id(privileges.AddRole(new AddRoleDto { NAME = "r", RES = string.Join("#", new[] { appId, catalogue, menu, button }.Select(x => "0," + x + ",0")) }));
            // the administrator holds no role: no application in its portal, no permission
            Assert.Empty(privileges.FetchPortalOBJ().Data[0].Org_Resource_App_List);
            // The administrator holds no role, so even the menu it made is rejected.
            Assert.Equal("threenavid无效", privileges.ResourceIsPermit(new ResourceIsPermitDto { rptid = "7", threenavid = menu.ToString() }).ErrorString);
        }

        var permit = new ResourceIsPermitDto { rptid = "7", threenavid = menu.ToString() };
        using (Session s = app.As(worker))
        {
            Assert.Empty(s.Get<IPrivilegeService>().FetchPortalOBJ().Data[0].Org_Resource_App_List);
        }
        // The new role is saved before a new Session opens, so that session sees it.
        worker.ROLEIDS = role.ToString();
        app.Data.Org_user.Update(worker);
        using (Session s = app.As(worker))
        {
            IPrivilegeService privileges = s.Get<IPrivilegeService>();
            Assert.Equal(appId, privileges.FetchPortalOBJ().Data[0].Org_Resource_App_List.Single().ID);
            Assert.Empty(privileges.FetchPortalOBJApp(new FetchPortalOBJAppDto { APPID = appId.ToString() }).Data[0].Org_Resource_App_List);

            Result<Org_resource> ok = privileges.ResourceIsPermit(permit);
            Assert.True(ok.Success, ok.ErrorString);
            // On success, Reserve carries the application id and Reserve3 the report id.
            Assert.Equal(appId.ToString(), ok.Reserve);
            Assert.Equal("7", ok.Reserve3);
            // The menu points at report 7, so report 8 is refused.
            Assert.Equal("rptid  无权", privileges.ResourceIsPermit(new ResourceIsPermitDto { rptid = "8", threenavid = menu.ToString() }).ErrorString);

            // a page that audits needs an audit button of the report
            s.Context.Request.Headers.Referer = "http://localhost/App/Audit?rptid=7";
            // The role's only button is the add button (action 1), so an Audit referer is refused.
            // The message's leading spaces are part of the exact comparison.
            Assert.Equal("  无权", privileges.ResourceIsPermit(permit).ErrorString);
        }
    }
}
