using System.Data.Common;
using Fdb;
using Fdb.Model;
using Xunit;

namespace Tests.Fdb;

/// <summary>
/// No SQL Server or Oracle server can be had here: their managers' SQL is read as text.
/// </summary>
public class OtherManagerSqlTests
{
    internal class SqlServerText : global::Fdb.SqlServer.Manager<FdbItem>
    {
        public SqlServerText() : base("Data Source=none", DatabaseType.SqlServer) { }
        public string Page(string sort) => PageSql("select t.* from FdbItem t", sort, 20, 10);
        public string IdSql => NewIdSql;
        public DbConnection Connection => CreateConnection(connectionString);
        public string Sql;
        public override ExecuteResult ExecuteSQLWithResult(string sql) { Sql = sql; return new ExecuteResult { Success = true }; }
    }

    internal class OracleText : global::Fdb.Oracle.Manager<SeqItem>
    {
        public OracleText() : base("Data Source=none", DatabaseType.Oracle) { }
        public string Page(string sort) => PageSql("select t.* from SeqItem t", sort, 20, 10);
        public string IdSql => NewIdSql;
        public DbCommand Command(NHashtable ht) => CreateCommand(CreateConnection(connectionString), "select 1 from dual where ID=:ID", ht);
        public string Sql;
        public override ExecuteResult ExecuteSQLWithResult(string sql) { Sql = sql; return new ExecuteResult { Success = true }; }
    }

    public class SeqItem
    {
        [DbKey("SEQ_SeqItem", true)] public decimal ID { get; set; }
        public string NAME { get; set; }
    }

    [Fact]
    public void FactoryHandsOutEachManager()
    {
        Assert.IsType<global::Fdb.Mysql.Manager<FdbItem>>(DBHandlerFactory.GetHandler<FdbItem>("x", DatabaseType.Mysql));
        Assert.IsType<global::Fdb.SqlServer.Manager<FdbItem>>(DBHandlerFactory.GetHandler2<FdbItem>("x", DatabaseType.SqlServer));
        Assert.IsType<global::Fdb.Oracle.Manager<FdbItem>>(DBHandlerFactory.GetHandler<FdbItem>("x", DatabaseType.Oracle));
        Assert.IsType<global::Fdb.Oracle.Manager<FdbItem>>(DBHandlerFactory.GetHandler<FdbItem>("x", DatabaseType.Oracle, null));
    }

    [Fact]
    public void SqlServerPagesWithOffsetAndReadsScopeIdentity()
    {
        var m = new SqlServerText();
        Assert.Equal("select t.* from FdbItem t order by ID desc offset 20 rows fetch next 10 rows only", m.Page("ID desc"));
        Assert.Equal("select t.* from FdbItem t order by (select null) offset 20 rows fetch next 10 rows only", m.Page(null));
        Assert.Equal("select SCOPE_IDENTITY()", m.IdSql);
        Assert.IsType<Microsoft.Data.SqlClient.SqlConnection>(m.Connection);
        Assert.Equal("ID=@ID", m.BuildWhere(new FdbItem { ID = 5 }));
    }

    [Fact]
    public void OracleBindsByNameWithColons()
    {
        var m = new OracleText();
        Assert.Equal("select t.* from SeqItem t order by NAME offset 20 rows fetch next 10 rows only", m.Page("NAME"));
        Assert.Null(m.IdSql);
        Assert.Equal("ID=:ID and (NAME like :NAME)", m.BuildWhere(new SeqItem { ID = 5, NAME = "%a%" }));
        var cmd = (global::Oracle.ManagedDataAccess.Client.OracleCommand)m.Command(new NHashtable { { "ID", 5 } });
        Assert.True(cmd.BindByName);
        Assert.Equal("ID", cmd.Parameters[0].ParameterName);
    }
}
