using Fdb;
using Fdb.Model;
using Xunit;

namespace Tests.Fdb;

/// <summary>
/// Fdb through Sqlite.Manager&lt;T&gt; on a database file made by the test.
/// </summary>
public class SqliteManagerTests : IDisposable
{
    private readonly string file = Path.Combine(Path.GetTempPath(), "fdb_" + Guid.NewGuid().ToString("N") + ".db");
    private readonly Logic<FdbItem> items;

    public SqliteManagerTests()
    {
        items = new Logic<FdbItem> { ConnectionString = "Data Source=" + file, DatabaseType = DatabaseType.SQLite };
        new Logic<object> { ConnectionString = items.ConnectionString, DatabaseType = DatabaseType.SQLite }
            .ExecuteSQLWithResult("create table FdbItem (ID integer primary key autoincrement, NAME text, CODE varchar(50), SORT int not null default 0, ADDTIME datetime)");
    }

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(file);
    }

    [Fact]
    public void CrudQueryByExampleAndPaging()
    {
        Assert.IsType<global::Fdb.Sqlite.Manager<FdbItem>>(DBHandlerFactory.GetHandler<FdbItem>(items.ConnectionString, DatabaseType.SQLite));
        for (int i = 1; i <= 5; i++)
        {
            ExecuteResult r = items.Insert(new FdbItem { NAME = "名称" + i, CODE = i % 2 == 0 ? "even" : "odd", SORT = i, ADDTIME = new DateTime(2026, 3, i) });
            Assert.True(r.Success, r.ResultString);
            Assert.Equal(i, r.ID);
        }

        FdbItem third = items.Fetch(3);
        Assert.Equal("名称3", third.NAME);
        Assert.Equal(new DateTime(2026, 3, 3), third.ADDTIME);
        third.NAME = "changed";
        Assert.True(items.Update(third).Success);
        Assert.Equal("changed", items.Fetch(new FdbItem { CODE = "odd", NAME = "%hang%" }).NAME);
        Assert.Equal(2, items.FetchCount(new FdbItem { CODE = "even" }));

        var query = new PagedQuery { PageIndex = 2, PageSize = 2, SortClause = "SORT asc" };
        Assert.Equal(new[] { 5 }, items.FetchPageList(new FdbItem { CODE = "odd" }, query).Select(p => p.SORT.Value));
        Assert.Equal(3, items.FetchCount(query));

        Assert.True(items.Delete(3).Success);
        Assert.Null(items.Fetch(3));

        var context = new BaseDbContext(items.ConnectionString) { _DatabaseType = DatabaseType.SQLite };
        Assert.Equal(4, context.FetchDbLogic<FdbItem>().FetchCount(new FdbItem()));
        Assert.Equal(4L, context.FetchBaseDbLogic().FetchDataObject("select count(*) from FdbItem"));
    }

    [Fact]
    public void DataClassMapperReadsTheFile()
    {
        var mapper = new DataClassMapper(new DbInfo { DatabaseType = "sqlite", DatabaseName = "demo", IP = file });

        string context = mapper.CreateDbContextClass();
        Assert.Contains("public class Demo_DbContext : BaseDbContext", context);
        Assert.Contains("Logic<FdbItem> FdbItem = new Logic<FdbItem>()", context);
        Assert.Contains("DatabaseType.SQLite", context);

        string entity = mapper.CreateTableClass("FdbItem");
        Assert.Contains("[DbKey]\r\n        public long ID { get; set; }", entity);
        Assert.Contains("public string NAME { get; set; }", entity);
        Assert.Contains("public int SORT { get; set; }", entity);
        Assert.Contains("public DateTime? ADDTIME { get; set; }", entity);
    }
}
