using System.Reflection;
using Fdb;
using Fdb.Model;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace Tests.Fdb;

/// <summary>
/// A context and entity classes that DataClassMapper writes from a database compile, and the context's
/// CreateTable() makes those tables in an empty database: MariaDB and SQLite run, SQL Server and Oracle as text.
/// </summary>
public class GeneratedContextTests
{
    private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>
    /// Compiles the mapper's context and entity sources, makes the context on the empty database and runs its CreateTable().
    /// </summary>
    private static ExecuteResult CreateFromSource(DataClassMapper mapper, string table, string emptyDb)
    {
        string[] sources = { mapper.CreateDbContextClass(), mapper.CreateTableClass(table) };
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
            .Append(typeof(Logic<>).Assembly.Location).Select(f => MetadataReference.CreateFromFile(f));
        var compilation = CSharpCompilation.Create("Generated" + Guid.NewGuid().ToString("N"), sources.Select(s => CSharpSyntaxTree.ParseText(s)),
            references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        using var dll = new MemoryStream();
        var emitted = compilation.Emit(dll);
        Assert.True(emitted.Success, string.Join("\n", emitted.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));
        Type context = Assembly.Load(dll.ToArray()).GetTypes().Single(t => t.Name.EndsWith("_DbContext"));
        return (ExecuteResult)context.GetMethod("CreateTable").Invoke(Activator.CreateInstance(context, emptyDb), null);
    }

    private static string[] Columns(DataClassMapper mapper, string table) =>
        mapper.BaseDbContext.FetchBaseDbLogic().GetTblFieldListByConnString(mapper.DbInfo.DatabaseName, mapper.DbInfo.DatabaseType, table)
            .Select(f => f.FieldName.ToUpper() + " " + f.FieldTypeName + (f.IsPrimaryKey ? " key" : "")).ToArray();

    [Fact]
    public void GeneratedContextCreatesItsTablesInAnEmptyDatabase()
    {
        string[] expected = { "ID long key", "TITLE string", "AMOUNT decimal?", "QTY int?", "DAY DateTime?" };

        var raw = new Logic<object> { ConnectionString = Db.ConnectionString, DatabaseType = DatabaseType.Mysql };
        var cs = new MySql.Data.MySqlClient.MySqlConnectionStringBuilder(Db.ConnectionString);
        string table = "gen_" + tag, empty = cs.Database + "_" + tag;
        raw.ExecuteSQLWithResult("create table " + table + " (ID bigint auto_increment primary key, TITLE varchar(20), AMOUNT decimal(10,2), QTY int, DAY datetime)");
        Assert.True(raw.ExecuteSQLWithResult("create database " + empty).Success);
        try
        {
            DbInfo info = new DbInfo { DatabaseType = "mysql", DatabaseName = cs.Database, IP = cs.Server, UserName = cs.UserID, Password = cs.Password };
            ExecuteResult r = CreateFromSource(new DataClassMapper(info, table), table, new MySql.Data.MySqlClient.MySqlConnectionStringBuilder(Db.ConnectionString) { Database = empty }.ConnectionString);
            Assert.True(r.Success, r.ResultString);
            info.DatabaseName = empty;
            Assert.Equal(expected, Columns(new DataClassMapper(info, table), table));
        }
        finally
        {
            raw.ExecuteSQLWithResult("drop table " + table);
            raw.ExecuteSQLWithResult("drop database " + empty);
        }

        string file = Path.Combine(Path.GetTempPath(), "gen_" + tag + ".db"), emptyFile = Path.Combine(Path.GetTempPath(), "gen_" + tag + "_empty.db");
        try
        {
            new Logic<object> { ConnectionString = "Data Source=" + file, DatabaseType = DatabaseType.SQLite }
                .ExecuteSQLWithResult("create table Gen (ID integer primary key autoincrement, TITLE text, AMOUNT decimal(10,2), QTY int, DAY datetime)");
            ExecuteResult r = CreateFromSource(new DataClassMapper(new DbInfo { DatabaseType = "sqlite", DatabaseName = "demo", IP = file }), "Gen", "Data Source=" + emptyFile);
            Assert.True(r.Success, r.ResultString);
            Assert.Equal(expected, Columns(new DataClassMapper(new DbInfo { DatabaseType = "sqlite", DatabaseName = "demo", IP = emptyFile }), "Gen"));
        }
        finally
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(file);
            File.Delete(emptyFile);
        }

        var sqlServer = new OtherManagerSqlTests.SqlServerText();
        sqlServer.CreateTable();
        Assert.Equal("create table FdbItem (ID bigint identity(1,1) primary key, NAME nvarchar(255), CODE nvarchar(255), SORT int, ADDTIME datetime)", sqlServer.Sql);
        var oracle = new OtherManagerSqlTests.OracleText();
        oracle.CreateTable();
        Assert.Equal("create table SeqItem (ID number(19) generated by default as identity primary key, NAME nvarchar2(255))", oracle.Sql);
    }
}
