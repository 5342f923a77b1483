/*
 * Runs against the database directly through FDbcontext on Db.ConnectionString, outside the "app"
 * collection. Covers an entity round trip, the department tree function, and the flow functions
 * IS_WAIT_FOR_AUDIT, IS_VIEWABLE and FETCH_OPCODE, tried on a three-node flow at each state.
 */
using Fdb.Model;
using Model;
using Xunit;

namespace Tests.Model;

/// <summary>
/// The entities and stored functions of db/schema.sql, as loaded by db/start-mariadb.sh.
/// </summary>
public class SchemaTests
{
    private readonly FDbcontext db = new FDbcontext(Db.ConnectionString);

    private object Scalar(string sql) => db.FetchBaseDbLogic().FetchDataObject(sql);

    [Fact]
    public void EntityRoundTripsThroughFDbcontext()
    {
        // ADDTIME has no fraction of a second, so the equality check doesn't depend on sub-second
        // storage.
        var user = new Org_user { LOGINNAME = "u" + Guid.NewGuid().ToString("N").Substring(0, 10), CNNAME = "张三", ISADMIN = 1, ROLEIDS = "1,2", ADDTIME = new DateTime(2026, 5, 6, 7, 8, 9) };
        ExecuteResult r = db.Org_user.Insert(user);
        Assert.True(r.Success, r.ResultString);

        Org_user back = db.Org_user.Fetch(new Org_user { LOGINNAME = user.LOGINNAME });
        Assert.Equal(r.ID, back.ID);
        Assert.Equal("张三", back.CNNAME);
        Assert.Equal(1, back.ISADMIN);
        // A DEPARTID that was never set reads back as null.
        Assert.Null(back.DEPARTID);
        Assert.Equal(user.ADDTIME, back.ADDTIME);
        Assert.True(db.Org_user.Delete(back.ID).Success);
    }

    [Fact]
    public void FetchChildDepidsFollowsTheTree()
    {
        int top = db.Org_depart.Insert(new Org_depart { NAME = "总部", PID = 0 }).ID;
        int middle = db.Org_depart.Insert(new Org_depart { NAME = "分部", PID = top }).ID;
        int bottom = db.Org_depart.Insert(new Org_depart { NAME = "小组", PID = middle }).ID;
        int other = db.Org_depart.Insert(new Org_depart { NAME = "别处", PID = 0 }).ID;

        // The function returns a comma list of the department and all its descendants. The top
        // gives three ids, the middle gives two, and a department with no children gives only
        // itself.
        Assert.Equal(new[] { top, middle, bottom }, Scalar("select FETCH_CHILD_DEPIDS(" + top + ")").ToString().Split(',').Select(int.Parse));
        Assert.Equal(middle + "," + bottom, Scalar("select FETCH_CHILD_DEPIDS(" + middle + ")"));
        Assert.Equal(other.ToString(), Scalar("select FETCH_CHILD_DEPIDS(" + other + ")"));
    }

    [Fact]
    public void AuditFunctionsFollowTheFlowState()
    {
        // A random flow id keeps these nodes apart from rows left by earlier runs.
        int flow = new Random().Next(100000, 900000);
        int submitter = 9001, first = 9002, second = 9003;
        db.Fw_flownode.Insert(new Fw_flownode { FLOWID = flow, SN = 1, ROLEIDS = submitter.ToString() });
        // Node 2 holds two roles, so the functions must find a role within a comma list.
        db.Fw_flownode.Insert(new Fw_flownode { FLOWID = flow, SN = 2, ROLEIDS = "8000," + first });
        db.Fw_flownode.Insert(new Fw_flownode { FLOWID = flow, SN = 3, ROLEIDS = second.ToString() });
        // Arguments in order: role, flow, current node, next node, status.
        int Wait(int role, int curr, int next, int status) => Convert.ToInt32(Scalar($"select IS_WAIT_FOR_AUDIT('{role}',{flow},{curr},{next},{status})"));
        int View(int role, int next, int status) => Convert.ToInt32(Scalar($"select IS_VIEWABLE(77,'{role}',5,{flow},{next},{status})"));

        // not submitted: nobody audits, only the adder sees it
        Assert.Equal(0, Wait(first, 0, 1, 1));
        // In these cases, a role on a node gets the next node's number back and a role on no node
        // gets -1.
        Assert.Equal(-1, View(first, 1, 1));
        Assert.Equal(1, Convert.ToInt32(Scalar($"select IS_VIEWABLE(5,'{submitter}',5,{flow},1,1)")));

        // submitted: node 2 audits
        Assert.Equal(1, Wait(first, 1, 2, 2));
        Assert.Equal(0, Wait(second, 1, 2, 2));
        Assert.Equal(2, View(first, 2, 2));

        // after node 2 approved: node 3 audits, node 2 still sees it
        Assert.Equal(0, Wait(first, 2, 3, 3));
        Assert.Equal(1, Wait(second, 2, 3, 3));
        Assert.Equal(3, View(first, 3, 3));
        Assert.Equal(-1, View(4242, 3, 3));

        // returned: nobody audits
        Assert.Equal(0, Wait(second, 3, 3, 0));
        Assert.Equal(3, Convert.ToInt32(Scalar($"select FETCH_OPCODE(77,'{second}',5,3,{flow},2,3)")));
        Assert.Equal(1, Convert.ToInt32(Scalar($"select FETCH_OPCODE(5,'{submitter}',5,0,{flow},3,3)")));
    }
}
