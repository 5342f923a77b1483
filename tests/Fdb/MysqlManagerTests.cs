using System.Data;
using Fdb;
using Fdb.Model;
using Xunit;

namespace Tests.Fdb;

public class FdbItem
{
    [DbKey] public long ID { get; set; }
    public string NAME { get; set; }
    public string CODE { get; set; }
    public int? SORT { get; set; }
    public DateTime? ADDTIME { get; set; }
}

/// <summary>
/// Fdb through Logic&lt;T&gt; on the live MariaDB, each test on rows of its own.
/// </summary>
public class MysqlManagerTests
{
    private readonly Logic<FdbItem> items = new Logic<FdbItem> { ConnectionString = Db.ConnectionString, DatabaseType = DatabaseType.Mysql };
    private readonly Logic<object> raw = new Logic<object> { ConnectionString = Db.ConnectionString, DatabaseType = DatabaseType.Mysql };
    private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

    public MysqlManagerTests()
    {
        raw.ExecuteSQLWithResult("create table if not exists FdbItem (ID bigint auto_increment primary key, NAME varchar(50), CODE varchar(50), SORT int, ADDTIME datetime) default charset=utf8mb4");
    }

    private FdbItem Add(string name, int sort)
    {
        var item = new FdbItem { NAME = name, CODE = tag, SORT = sort, ADDTIME = new DateTime(2026, 1, 2, 3, 4, 5) };
        ExecuteResult r = items.Insert(item);
        Assert.True(r.Success, r.ResultString);
        item.ID = r.ID;
        return item;
    }

    [Fact]
    public void InsertFetchUpdateDelete()
    {
        FdbItem item = Add("部门甲", 1);
        Assert.True(item.ID > 0);

        FdbItem fetched = items.Fetch(item.ID);
        Assert.Equal("部门甲", fetched.NAME);
        Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), fetched.ADDTIME);

        fetched.NAME = "部门乙";
        fetched.SORT = int.MinValue; // written as NULL
        Assert.True(items.Update(fetched).Success);
        FdbItem updated = items.Fetch(item.ID);
        Assert.Equal("部门乙", updated.NAME);
        Assert.Null(updated.SORT);

        Assert.True(items.Delete(item.ID).Success);
        Assert.Null(items.Fetch(item.ID));
    }

    [Fact]
    public void QueryByExampleExactAndLike()
    {
        Add("alpha", 1);
        Add("alphabet", 2);
        Add("beta", 2);

        Assert.Single(items.FetchList(new FdbItem { CODE = tag, NAME = "alpha" }));
        Assert.Equal(2, items.FetchList(new FdbItem { CODE = tag, SORT = 2 }).Count);
        Assert.Equal(2, items.FetchCount(new FdbItem { CODE = tag, NAME = "%alph%" }));
        Assert.Equal("beta", items.Fetch(new FdbItem { CODE = tag, NAME = "%eta%" }).NAME);
        Assert.Null(items.Fetch(new FdbItem { CODE = tag, NAME = "gamma" }));
        Assert.Null(items.Fetch(new FdbItem { ID = 3_000_000_000L, CODE = tag })); // a key beyond int
    }

    [Fact]
    public void LongValuesAndBooleanColumns()
    {
        DBHandler<FdbItem> handler = DBHandlerFactory.GetHandler<FdbItem>(Db.ConnectionString, DatabaseType.Mysql);
        Assert.Equal(3_000_000_000L, handler.CreateContentValues(new FdbItem { ID = 3_000_000_000L })["ID"]);

        var table = new DataTable();
        table.Columns.Add("ID", typeof(long));
        table.Columns.Add("NAME");
        table.Columns.Add("CODE");
        table.Columns.Add("SORT", typeof(bool));
        table.Columns.Add("ADDTIME", typeof(DateTime));
        table.Rows.Add(1L, "a", tag, true, DBNull.Value);
        Assert.Equal(1, handler.Fetch(table.Rows[0]).SORT);
    }

    [Fact]
    public void TransactionHandlerWorksInsideTheCallersTransaction()
    {
        using var conn = new MySql.Data.MySqlClient.MySqlConnection(Db.ConnectionString);
        conn.Open();
        using var tx = conn.BeginTransaction();
        DBHandler<FdbItem> handler = DBHandlerFactory.GetHandler<FdbItem>(Db.ConnectionString, DatabaseType.Mysql, tx);
        Assert.True(handler.Insert(new FdbItem { NAME = "rolled back", CODE = tag }).Success);
        tx.Rollback();
        Assert.Null(items.Fetch(new FdbItem { CODE = tag }));
    }

    [Fact]
    public void PagedListWithCount()
    {
        for (int i = 1; i <= 5; i++)
        {
            Add("item" + i, i);
        }
        var query = new PagedQuery { IdField = "ID", PageIndex = 2, PageSize = 2, SortClause = "SORT desc", WhereClause = "SORT > @min", ParamList = new NHashtable { { "min", 1 } } };
        List<FdbItem> page = items.FetchPageList(new FdbItem { CODE = tag }, query);

        Assert.Equal(new[] { "item3", "item2" }, page.Select(p => p.NAME));
        Assert.Equal(4, items.FetchCount(query));
        Assert.Equal(4, items.FetchCount(new FdbItem { CODE = tag }, query));
    }

    [Fact]
    public void RawSql()
    {
        Add("x", 7);
        Add("y", 8);
        var ps = new NHashtable { { "code", tag } };

        Assert.Equal(15, Convert.ToInt32(raw.FetchDataObject("select sum(SORT) from FdbItem where CODE='" + tag + "'")));
        DataTable table = raw.FetchDataTable("select NAME from fdbitem where CODE=@code order by SORT", ps);
        Assert.Equal(new[] { "x", "y" }, table.Rows.Cast<DataRow>().Select(r => r["NAME"].ToString()));

        Assert.True(raw.ExecuteSQLWithResult("update FdbItem set SORT=0 where CODE='" + tag + "'").Success);
        Assert.Equal(0, Convert.ToInt32(raw.FetchDataObject("select sum(SORT) from FdbItem where CODE=@code", ps)));

        ExecuteResult bad = raw.ExecuteSQLWithResult("update NoSuchTable set x=1");
        Assert.False(bad.Success);
        Assert.NotEmpty(bad.ResultString);

        ExecuteResult inserted = raw.Insert("FdbItem", new NHashtable { { "NAME", "z" }, { "CODE", tag } });
        Assert.True(inserted.ID > 0);
        Assert.True(raw.Update("FdbItem", new NHashtable { { "NAME", "zz" }, { "code", tag } }, " where ID=" + inserted.ID + " and CODE=@code").Success);
        Assert.Equal("zz", items.Fetch(inserted.ID).NAME);
    }

    [Fact]
    public void WriteToDbInsertsThenUpdatesGivenFields()
    {
        ExecuteResult added = items.WriteToDb(new FdbItem { NAME = "new", CODE = tag, SORT = 3 });
        Assert.True(added.Success);

        Assert.True(items.WriteToDb(new FdbItem { ID = added.ID, NAME = "changed" }).Success);
        FdbItem row = items.Fetch(added.ID);
        Assert.Equal("changed", row.NAME);
        Assert.Equal(3, row.SORT); // fields left null keep their value
    }

    [Fact]
    public void TableAndFieldDdl()
    {
        string table = "tbl_test_" + tag;
        Assert.False(raw.IsTableExist(table));
        Assert.True(raw.CreateTable(table).Success);
        Assert.True(raw.IsTableExist(table.ToUpper()));

        var field = new FieldClass { TableName = table, FieldName = "field_0", FieldType = 3, FieldLength = 10 };
        Assert.False(raw.IsFieldExist(field));
        Assert.True(raw.CreateField(field).Success);
        Assert.True(raw.IsFieldExist(field));
        ExecuteResult tooLong = raw.Insert(table, new NHashtable { { "field_0", new string('x', 11) } });
        Assert.False(tooLong.Success);

        var number = new FieldClass { TableName = table, FieldName = "field_0", FieldType = 2, FieldLength = 10, FieldScale = 2 };
        Assert.True(raw.ModifyField(field, number).Success);
        Assert.True(raw.Insert(table, new NHashtable { { "field_0", 12.345m }, { "VER", 1 } }).Success);
        Assert.Equal(12.35m, Convert.ToDecimal(raw.FetchDataObject("select field_0 from " + table)));

        Assert.True(raw.DeleteField(number).Success);
        Assert.False(raw.IsFieldExist(number));

        string renamed = table + "_r";
        Assert.True(raw.ModifyTable(table, renamed).Success);
        Assert.False(raw.IsTableExist(table));
        Assert.True(raw.ExecuteSQLWithResult("drop table " + renamed).Success);
    }

    [Fact]
    public void DataClassMapperReadsMariaDb()
    {
        string table = "mapper_" + tag;
        raw.ExecuteSQLWithResult("create table " + table + " (ID bigint auto_increment primary key, TITLE varchar(20) comment '标题', AMOUNT decimal(10,2), DAY datetime not null)");
        var cs = new MySql.Data.MySqlClient.MySqlConnectionStringBuilder(Db.ConnectionString);
        var mapper = new DataClassMapper(new DbInfo { DatabaseType = "mysql", DatabaseName = cs.Database, IP = cs.Server, UserName = cs.UserID, Password = cs.Password }, table);
        try
        {
            Assert.Contains("public readonly Logic<" + char.ToUpper(table[0]) + table.Substring(1) + ">", mapper.CreateDbContextClass());
            string entity = mapper.CreateTableClass(table);
            Assert.Contains("[DbKey]\r\n        public long ID { get; set; }", entity);
            Assert.Contains("/// 标题\r\n        /// </summary>\r\n        public string TITLE { get; set; }", entity);
            Assert.Contains("public decimal? AMOUNT { get; set; }", entity);
            Assert.Contains("public DateTime DAY { get; set; }", entity);
        }
        finally
        {
            raw.ExecuteSQLWithResult("drop table " + table);
        }
    }
}
