/*
 * Checks that ITableService keeps the database schema in step with its records: adding a table
 * creates a physical table and two reports, fields become columns whose types follow TYPE, LEN and
 * DECI, and deletes drop them again. ColumnType reads a column's type from information_schema, so
 * the tests can look at the schema itself. The last test builds foreign-key fields between three
 * tables and reads the related tables back, including through HTTP and around a loop.
 */
using System.Net.Http.Json;
using Business.Report;
using Business.Table;
using Fdb.Model;
using Model;
using Xunit;
using static Tests.LeaveDesign;

namespace Tests.Table;

[Collection("app")]
public class TableTests
{
    private readonly App app;

    public TableTests(App app) => this.app = app;

    /// <summary>
    /// The ?. turns a missing column into null, which the field-delete check relies on.
    /// </summary>
    private string ColumnType(string table, string column) => app.Data.FetchBaseDbLogic().FetchDataObject(
        "select column_type from information_schema.columns where table_schema=database() and table_name='" + table + "' and column_name='" + column + "'")?.ToString();

    [Fact]
    public void TablesFollowTheDatabase()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        ITableService tables = s.Get<ITableService>();
        // An app resource to place the table under; Data[0] is its ID.
        int appId = s.Get<Business.Privilege.IPrivilegeService>().AddResource(new AddResourceDto { NAME = "应用", RESTYPE = "1" }).Data[0];

        Assert.Equal("请输入数据表名称!", tables.AddTable(new AddTableDto { APPID = appId.ToString() }).ErrorString);
        int id = Id(tables.AddTable(new AddTableDto { NAME = "请假", APPID = appId.ToString(), SORT = "1" }));
        Tbl_table table = tables.FetchTable(new FetchTableDto { ID = id.ToString() }).Data[0];
        // The user's first table gets the code tbl_, then the user's ID, then _0.
        Assert.Equal("tbl_" + user.ID + "_0", table.CODE);
        Assert.True(app.Data.FetchBaseDbLogic().IsTableExist(table.CODE));
        // Adding a table also adds two reports for it, of TYPE 1 and 2.
        Assert.Equal(new[] { 1, 2 }, app.Data.Rpt_report.FetchList(new Rpt_report { TABLEID = id }).Select(r => r.TYPE.Value).OrderBy(t => t));

        using (Session other = app.As(app.NewUser()))
        {
            Assert.Equal("无此ID!", other.Get<ITableService>().AddTable(new AddTableDto { ID = id.ToString(), NAME = "他的" }).ErrorString);
        }
        // Without a session the controller answers with a redirect; auto-redirect is turned off so
        // that the status itself can be seen.
        Assert.Equal(System.Net.HttpStatusCode.Redirect, app.CreateClient(new() { AllowAutoRedirect = false }).PostAsJsonAsync("/Table/AddTable", new { NAME = "匿名" }).Result.StatusCode);
        Id(tables.AddTable(new AddTableDto { ID = id.ToString(), NAME = "请假单", APPID = appId.ToString() }));
        Assert.Equal("请假单", tables.FetchTable(new FetchTableDto { ID = id.ToString() }).Data[0].NAME);
        Assert.Equal(id, tables.FetchTableList(new FetchTableListDto { APPID = appId.ToString() }).Data.Single().ID);
        fTreeNode node = tables.FetchAppTblTree(new FetchAppTblTreeDto()).Data.Single(n => n.Type == 2 && n.BizID == id);
        // Table nodes are Type 2, under the app's ID.
        Assert.Equal(appId, node.PID);

        // DelTableDto takes the ID as an int, and the delete drops the physical table too.
        Assert.True(tables.DelTable(new DelTableDto { ID = id }).Success);
        Assert.False(app.Data.FetchBaseDbLogic().IsTableExist(table.CODE));
        Assert.Equal("未找到！", tables.FetchTable(new FetchTableDto { ID = id.ToString() }).ErrorString);
    }

    [Fact]
    public void FieldsFollowTheDatabase()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        ITableService tables = s.Get<ITableService>();
        // APPID may be left out.
        int tableId = Id(tables.AddTable(new AddTableDto { NAME = "请假" }));
        string code = tables.FetchTable(new FetchTableDto { ID = tableId.ToString() }).Data[0].CODE;
        AddFieldDto Field(string name, string type, string len = null, string deci = null) => new AddFieldDto { PID = tableId.ToString(), NAME = name, TYPE = type, LEN = len, DECI = deci };

        Assert.Equal("请选择字段类型!", tables.AddField(Field("事由", null)).ErrorString);
        // LEN must be a number.
        Assert.Equal("字段长度格式不对!", tables.AddField(Field("事由", "3", "长")).ErrorString);
        int text = Id(tables.AddField(Field("事由", "3")));
        int number = Id(tables.AddField(Field("天数", "2", "6", "1")));
        int date = Id(tables.AddField(Field("开始", "4")));
        // Columns are named field_0, field_1 and so on, in the order the fields are added, and a
        // text field without LEN gets 20 characters.
        Assert.Equal(("varchar(20)", "decimal(6,1)", "datetime"), (ColumnType(code, "field_0"), ColumnType(code, "field_1"), ColumnType(code, "field_2")));

        using (Session other = app.As(app.NewUser()))
        {
            // Another user's edit is refused as if the table did not exist.
            Assert.Equal("数据表不存在!", other.Get<ITableService>().AddField(new AddFieldDto { ID = text.ToString(), NAME = "他的", TYPE = "3", LEN = "5" }).ErrorString);
        }
        // Changing LEN alters the column.
        Id(tables.AddField(new AddFieldDto { ID = text.ToString(), NAME = "请假事由", TYPE = "3", LEN = "200" }));
        Assert.Equal("varchar(200)", ColumnType(code, "field_0"));
        Assert.Equal("请假事由", tables.FetchField(new FetchFieldDto { ID = text.ToString() }).Data[0].NAME);
        Result<Tbl_field> list = tables.FetchFieldList(new FetchFieldListDto { PID = tableId.ToString(), ORDERBY = "2", ORDERTYPE = "1" });
        Assert.Equal(new[] { "field_0", "field_1", "field_2" }, list.Data.Select(f => f.CODE));
        // Reserve holds the listed field IDs joined by commas.
        Assert.Equal(string.Join(",", text, number, date), list.Reserve);

        // a field that reports use cannot go; once its report elements are gone it can, with its column
        Assert.Equal("字段存在报表要素，暂不可删除！", tables.DelField(new DelFieldDto { ID = number.ToString() }).ErrorString);
        IReportService reports = s.Get<IReportService>();
        // Elements whose value is this field's ID and whose ELEMENTNAME ends in BDZD are removed
        // through their structure, which frees the field for deletion.
        foreach (Rpt_reportelement e in app.Data.Rpt_reportelement.FetchList(new Rpt_reportelement { ELEMENTVALUE = number.ToString(), USERID = (int)user.ID }).Where(e => e.ELEMENTNAME.EndsWith("BDZD")))
        {
            Assert.True(reports.DelReportElem(new DelReportElemDto { ID = e.STRUCTUREID.ToString() }).Success);
        }
        Assert.True(tables.DelField(new DelFieldDto { ID = number.ToString() }).Success);
        Assert.Null(ColumnType(code, "field_1"));

        // a field added after that gets a column of its own
        int note = Id(tables.AddField(Field("备注", "3", "50")));
        // Codes are not reused: the freed field_1 stays unused, the new field takes field_3, and
        // field_2 is left as it was.
        Assert.Equal("field_3", tables.FetchField(new FetchFieldDto { ID = note.ToString() }).Data[0].CODE);
        Assert.Equal(("varchar(50)", "datetime"), (ColumnType(code, "field_3"), ColumnType(code, "field_2")));
    }

    [Fact]
    public void RelatedTablesFollowForeignKeyFields()
    {
        Org_user user = app.NewUser();
        using Session s = app.As(user);
        ITableService tables = s.Get<ITableService>();
        int top = Id(tables.AddTable(new AddTableDto { NAME = "项目" }));
        int middle = Id(tables.AddTable(new AddTableDto { NAME = "任务" }));
        int bottom = Id(tables.AddTable(new AddTableDto { NAME = "工时" }));
        // WJ names the table that the field refers to.
        Id(tables.AddField(new AddFieldDto { PID = middle.ToString(), NAME = "项目", TYPE = "1", WJ = top.ToString() }));
        Id(tables.AddField(new AddFieldDto { PID = bottom.ToString(), NAME = "任务", TYPE = "1", WJ = middle.ToString() }));

        // Relations are followed along the chain, nearest table first.
        Assert.Equal(new[] { middle, top }, tables.GET_RelationTable_List(bottom));
        Assert.Empty(tables.GET_RelationTable_List(top));
        // Over HTTP the body is the bare table ID, and the reply is a JSON array.
        Assert.Equal(top, App.Post(app.Client(user), "/Table/GET_RelationTable_List", middle)[0].GetInt32());

        Id(tables.AddField(new AddFieldDto { PID = top.ToString(), NAME = "工时", TYPE = "1", WJ = bottom.ToString() })); // a loop
        // With the loop in place, the list for top reaches back to top itself and still comes to
        // an end.
        Assert.Equal(new[] { bottom, middle, top }, tables.GET_RelationTable_List(top));
    }
}
