using Business.Privilege;
using Business.Setting;
using Business.Table;
using Model;
using Xunit;

namespace Tests;

/// <summary>
/// What a designer makes through the services for the report, app, flow and sync tests: an application
/// with a leave table (a required text, a number, a date and a dictionary field) and the form and list
/// reports that AddTable makes for it.
/// </summary>
public class LeaveDesign
{
    public int AppId, TableId, FormId, ListId, DicType, Catalogue, Menu, Role;
    public string TableCode;
    public Tbl_field Reason, Days, Start, Kind;

    public LeaveDesign(App app, Session s)
    {
        ISettingService settings = s.Get<ISettingService>();
        // The code carries a Guid, so each design gets its own dictionary type.
        DicType = Id(settings.AddDictype(new AddDictypeDto { NAME = "假别", CODE = "kind" + Guid.NewGuid().ToString("N") }));
        // The codes "1" and "2" are the keys the report tests expect on the dictionary field.
        Id(settings.AddDic(new AddDicDto { TYPEID = DicType.ToString(), NAME = "事假", CODE = "1" }));
        Id(settings.AddDic(new AddDicDto { TYPEID = DicType.ToString(), NAME = "病假", CODE = "2" }));

        AppId = Id(s.Get<IPrivilegeService>().AddResource(new AddResourceDto { NAME = "办公", RESTYPE = "1" }));
        ITableService tables = s.Get<ITableService>();
        TableId = Id(tables.AddTable(new AddTableDto { NAME = "请假", APPID = AppId.ToString() }));
        // AddTable makes the table's CODE itself, so it is read back from the table row.
        TableCode = app.Data.Tbl_table.Fetch(TableId).CODE;
        // SORT 1 to 4 fixes the order in which query and column fields come back.
        Reason = Field(app, tables, new AddFieldDto { NAME = "事由", TYPE = "3", REQ = "1", SORT = "1" });
        Days = Field(app, tables, new AddFieldDto { NAME = "天数", TYPE = "2", LEN = "6", DECI = "1", SORT = "2" });
        Start = Field(app, tables, new AddFieldDto { NAME = "开始", TYPE = "4", SORT = "3" });
        // ZDBS links the dictionary field to the dictionary type made above.
        Kind = Field(app, tables, new AddFieldDto { NAME = "假别", TYPE = "1", ZDBS = DicType.ToString(), SORT = "4" });
        // AddTable has already made the form report (TYPE 1) and the list report (TYPE 2) for the
        // table.
        FormId = (int)app.Data.Rpt_report.Fetch(new Rpt_report { TABLEID = TableId, TYPE = 1 }).ID;
        ListId = (int)app.Data.Rpt_report.Fetch(new Rpt_report { TABLEID = TableId, TYPE = 2 }).ID;
    }

    /// <summary>
    /// A catalogue and a menu on the list report with buttons on the form report (add 1, edit 2, view 4,
    /// audit 5, import 7), a role holding all of them with the whole data scope, given to the users.
    /// </summary>
    public LeaveDesign WithMenu(App app, Session s, params Org_user[] users)
    {
        IPrivilegeService privileges = s.Get<IPrivilegeService>();
        Catalogue = Id(privileges.AddResource(new AddResourceDto { PID = AppId.ToString(), NAME = "日常", RESTYPE = "2" }));
        Menu = Id(privileges.AddResource(new AddResourceDto { PID = Catalogue.ToString(), NAME = "请假", RESTYPE = "3", RPTID = ListId.ToString() }));
        var ids = new List<int> { AppId, Catalogue, Menu };
        foreach (string action in new[] { "1", "2", "4", "5", "7" })
        {
            // Each button sits under the menu, points at the form report and carries one action
            // id.
            ids.Add(Id(privileges.AddResource(new AddResourceDto { PID = Menu.ToString(), NAME = "按钮" + action, RESTYPE = "4", RPTID = FormId.ToString(), ACTIONID = action })));
        }
        // RES lists each resource as "0,id,0", joined by '#'.
        Role = Id(privileges.AddRole(new AddRoleDto { NAME = "员工", DATASCOPETYPE = "3", RES = string.Join("#", ids.Select(x => "0," + x + ",0")) }));
        foreach (Org_user user in users)
        {
            // This replaces any roles the user had; it does not add to them.
            user.ROLEIDS = Role.ToString();
            app.Data.Org_user.Update(user);
        }
        return this;
    }

    private Tbl_field Field(App app, ITableService tables, AddFieldDto dto)
    {
        // Fields hang under the table, so TableId must be set before Field is called.
        dto.PID = TableId.ToString();
        return app.Data.Tbl_field.Fetch(Id(tables.AddField(dto)));
    }

    public static int Id(Result<int> r)
    {
        // Fails the test with the service's own error message; Data[0] is the new row's id.
        Assert.True(r.Success, r.ErrorString);
        return r.Data[0];
    }
}
