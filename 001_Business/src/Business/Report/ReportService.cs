/*
 * Manages report definitions for the signed-in user: paging and filtering them, building
 * navigation trees, saving, loading and deleting them, and listing the structure nodes of one
 * report. All reads and writes go through the FDbcontext entity sets, and the current user's ID
 * from ICurrentUserService is used both as a query filter and for ownership checks on edit and
 * delete. Most methods catch any exception and return a Result with Success false and the
 * exception text, rather than throwing. The DTO overloads only unpack their fields and call the
 * string-based overloads. A type-4 report saved through AddReport gets row and column root
 * structures, which FetchReportElemList later shows as nodes.
 */
using Model;
using Fdb;
using Fdb.Model;
using System.Collections.Generic;
using System;
using System.Linq;
using Business.Privilege;
using System.Data;
using Business.Depart;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using System.Web;
using Business.Setting;
using Business.UtilHelper;

namespace Business.Report;

public partial class ReportService : IReportService
{

    /// <summary>
    /// Database context shared by every method here; each query and insert goes through its entity
    /// sets.
    /// </summary>
    private readonly FDbcontext _fDbContext;
    private readonly IDepartService _departService;
    private readonly IPrivilegeService _privilegeService;
    private readonly ISettingService _settingService;
    private readonly ICurrentUserService _currentUserService;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IWebHostEnvironment _webHostEnvironment;
    /// <summary>
    /// Rows per page for FetchReportList: 15 by default, and 5 when the request's showinbox query
    /// value is "true".
    /// </summary>
    private int _PageSize = 15;


    /// <summary>
    /// Takes every collaborator by injection and stores it without validation; no method here
    /// checks these fields for null.
    /// </summary>
    public ReportService(FDbcontext fDbContext, IDepartService departService, ICurrentUserService currentUserService, IPrivilegeService privilegeService,ISettingService settingService,IHttpContextAccessor httpContextAccessor, IWebHostEnvironment webHostEnvironment)
    {
        this._fDbContext = fDbContext;
        this._departService = departService;
        this._currentUserService = currentUserService;
        this._privilegeService = privilegeService;
        this._settingService = settingService;
        this._httpContextAccessor = httpContextAccessor;
        this._webHostEnvironment = webHostEnvironment;
    }



    /// <summary>
    /// Returns one page of reports as Rpt_report_EX rows with a type label and table name added,
    /// plus the total count under the same filter so the caller can page.
    /// </summary>
    public Result<Rpt_report_EX> FetchReportList(FetchReportListDto dto)
    {
        Result<Rpt_report_EX> result = new Result<Rpt_report_EX>();
        result.Data = new List<Rpt_report_EX>();


        try
        {


            var orderby= dto.ORDERBY;
            var ordertype = dto.ORDERTYPE;
            var pageindex = dto.PAGEINDEX;
            // showinbox comes from the raw request query string, not from the DTO, so it needs a
            // live HttpContext.
            string showinbox = _httpContextAccessor.HttpContext.Request.Query["showinbox"];
            var keyword = dto.KEYWORD;
            var rptid = dto.RPTID;
            var appid = dto.APPID;


            var query = new PagedQuery();
            query.IdField = "ID";
            // A missing page index means page 1; otherwise the string is converted with
            // ConvertExt.ToInt.
            query.PageIndex = string.IsNullOrEmpty(pageindex) ? 1 : UtilHelper.ConvertExt.ToInt(pageindex);

            // ORDERBY picks a column by code: 1 NAME, 2 CODE, 3 TYPE, 4 TABLEID, 5 EDITTIME. For
            // example, ORDERBY "5" with ORDERTYPE "0" gives "EDITTIME desc".
            if (!string.IsNullOrEmpty(orderby))
            {
                switch (orderby)
                {
                    case "1":
                        query.SortClause = "NAME ";
                        break;
                    case "2":
                        query.SortClause = "CODE ";
                        break;
                    case "3":
                        query.SortClause = "TYPE ";
                        break;
                    case "4":
                        query.SortClause = "TABLEID ";
                        break;
                    case "5":
                        query.SortClause = "EDITTIME ";
                        break;
                }
                // Only the exact value "0" sorts descending; any other ORDERTYPE, including empty,
                // sorts ascending.
                query.SortClause += ordertype == "0" ? "desc" : "asc";
            }
            else
            {
                // Default order when no ORDERBY is given: SORT first, then CODE and ID as
                // tie-breakers.
                query.SortClause = "SORT asc,CODE asc,ID asc";
            }




            Rpt_report report = new Rpt_report();
            // In the inbox view, RPTID limits the list to type-2 reports on tables that hold a
            // field pointing to that report's table. PID limits it to the table of the report
            // behind an org_resource row.
            if (!string.IsNullOrEmpty(showinbox))
            {
                if (!string.IsNullOrEmpty(rptid)) query.WhereClause = "TYPE = 2 and TABLEID in (select tableid from tbl_field where ftableid = (select tableid from rpt_report where id=" + Convert.ToInt32(rptid) + "))";

                string pid = dto.PID;

                if (!string.IsNullOrEmpty(pid))
                {
                    // Each condition is joined with " and " only when a clause already exists.
                    // With both RPTID and APPID set, the result is "TYPE = 2 and ... and TABLEID
                    // in (...)".
                    if (!string.IsNullOrEmpty(query.WhereClause)) query.WhereClause += " and ";
                    query.WhereClause += "TABLEID = (select tableid from rpt_report where id = (select reportid from org_resource where id=" + Convert.ToInt32(pid) + "))";
                }
            }

            // APPID keeps reports whose table belongs to that application, matched through
            // tbl_table.pid.
            if (!string.IsNullOrEmpty(appid))
            {
                if (!string.IsNullOrEmpty(query.WhereClause)) query.WhereClause += " and ";
                query.WhereClause += "TABLEID in (select id from tbl_table where pid=" + appid.ToInt() + ")";
            }

            // The non-empty check above decides whether the inbox filters apply. Only the exact
            // value "true" switches the page size to 5.
            _PageSize = showinbox == "true" ? 5 : _PageSize;
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword is wrapped in % wildcards on both NAME and CODE of the filter object
                // passed to FetchPageList and FetchCount.
                report.NAME = "%" + keyword + "%";
                report.CODE = "%" + keyword + "%";
            }

            query.PageSize = _PageSize;
            // The current user's ID is part of the filter object, so both the page query and the
            // count use it.
            report.USERID = _currentUserService.GetCurrentUserID();

            var reports = _fDbContext.Rpt_report.FetchPageList(report, query);
            // All tables are loaded once, so the loop below resolves table names in memory instead
            // of querying once per report.
            var tables = _fDbContext.Tbl_table.FetchList();
            foreach (var rpt in reports)
            {
                Rpt_report_EX rpt_Report_EX = new Rpt_report_EX(rpt);
                // Only types 1, 2 and 4 get a display label; any other type keeps TYPE_TEXT unset.
                switch (rpt_Report_EX.TYPE)
                {
                    case 1:
                        rpt_Report_EX.TYPE_TEXT = "表单页面";
                        break;
                    case 2:
                        rpt_Report_EX.TYPE_TEXT = "列表页面";
                        break;
                    case 4:
                        rpt_Report_EX.TYPE_TEXT = "统计页面";
                        break;
                    default:
                        break;
                }
                // A report whose TABLEID matches no loaded table is still returned, just without
                // TABLE_NAME.
                var v_table = tables.FirstOrDefault(p => p.ID == rpt_Report_EX.TABLEID.ToInt());
                if (v_table != null)
                {
                    rpt_Report_EX.TABLE_NAME = v_table.NAME;
                }
                result.Data.Add(rpt_Report_EX);
            }
            result.Success = true;
            // The count uses the same filter object and query as the page, so Total covers all
            // matching reports, not just this page.
            result.Total = _fDbContext.Rpt_report.FetchCount(report, query);

            result.PageSize = _PageSize;

        }
        catch (Exception ex)
        {
            result.Success = false;
            result.ErrorString = ex.ToString();
        }

        return result;



    }

    /// <summary>
    /// Builds a flat list of tree nodes: one fixed root, then each resource of type 1 belonging to
    /// the current user, then under each resource the reports whose table belongs to it.
    /// </summary>
    public Result<fTreeNode> FetchApRptTree(FetchApRptTreeDto dto)
    {
        Result<fTreeNode> result = new Result<fTreeNode>();
        try
        {
            var list = new List<fTreeNode>();
            //添加显示所有系统导航
            fTreeNode tn0 = new fTreeNode();
            // The fixed root uses Id -1 so it cannot clash with a database ID.
            tn0.Id = -1;
            tn0.BizID = 0;
            tn0.Type = 0;
            tn0.Name = "所有应用";
            tn0.PID = 0;
            tn0.ParentType = 0;
            tn0.Icon = "/images/tree_node_yy.png";
            tn0.IsOpen = "true";
            list.Add(tn0);

            var resources = _fDbContext.Org_resource.FetchList(new Org_resource() { RESOURCETYPE = 1, USERID = _currentUserService.GetCurrentUserID() });

            // The largest resource ID becomes an offset for report node IDs; with no resources it
            // is 0 and the loop below does not run.
            var maxid = resources.Count == 0 ? 0 : resources.Max(p => p.ID.ToInt());

            foreach (var item in resources)
            {
                //添加显示应用

                fTreeNode tn = new fTreeNode();
                tn.Id = item.ID.ToInt();
                tn.BizID = item.ID.ToInt();

                tn.Type = 1;
                tn.Name = item.NAME;

                // Resource nodes keep their own stored PID, so nesting among resources follows the
                // data.
                tn.PID = item.PID.ToInt();
                tn.ParentType = 0;

                tn.Icon = "/images/tree_node_yy.png";
                tn.IsOpen = "true";
                list.Add(tn);

                //添加显示报表

                var sql_rpt_s = "select * from rpt_report where TABLEID in (select ID from tbl_table where pid="+item.ID.ToString()+")";
                foreach (var item_rpt in _fDbContext.Rpt_report.FetchList(sql_rpt_s))
                {
                    fTreeNode tn_rpt = new fTreeNode();
                    // Report IDs are shifted past every resource ID so that nodes of both kinds
                    // can share one Id space. For example, with maxid 12, report 3 becomes node
                    // 15, while BizID keeps 3 for lookups.
                    tn_rpt.Id = maxid + item_rpt.ID.ToInt();
                    tn_rpt.BizID = item_rpt.ID.ToInt();

                    tn_rpt.Type = 2;
                    tn_rpt.Name = item_rpt.NAME;

                    // A report node hangs under its resource by the resource's unshifted ID, which
                    // is also that resource node's Id.
                    tn_rpt.PID = item.ID;
                    tn_rpt.ParentType = 0;

                    tn_rpt.Icon = "/images/tree_node_green.png";
                    tn_rpt.IsOpen = "true";
                    list.Add(tn_rpt);
                }

            }
            result.Success = true;
            result.Data = list;

        }
        catch (Exception ex)
        {

            result.Success = false;
            result.ErrorString = ex.ToString();
        }

        return result;

    }

    /// <summary>
    /// Unpacks the DTO and passes the fields to the string overload; BBLX is the report type and BG
    /// the table ID.
    /// </summary>
    public Result<int> AddReport(AddReportDto dto)
    {
        var id = dto.ID;
        var name = dto.NAME;
        var code = dto.CODE;
        var bblx = dto.BBLX;
        var bg = dto.BG;
        var sort = dto.SORT;
        var note = dto.NOTE;
        return AddReport(id, name, code, bblx, bg, sort, note);


    }

    /// <summary>
    /// Inserts a report when id is empty, or updates an existing one when it is given. It returns
    /// the saved report ID in Data on success, or an error message otherwise.
    /// </summary>
    public Result<int> AddReport(string id, string name, string code, string bblx, string bg, string sort, string note)
    {
        Result<int> result = new Result<int>();
        try
        {
            // A name is required for both insert and update; the check runs before any database
            // access.
            if (string.IsNullOrEmpty(name))
            {
                result.Success = false;
                result.ErrorString = "请输入报表名称!";
                return result;
            }
            Rpt_report report = new Rpt_report();
            if (!string.IsNullOrEmpty(id))
            {
                // For an edit, the stored row replaces the new object, so fields not set below
                // keep their saved values. A missing row and a row owned by another user both give
                // the same error.
                report.ID = Convert.ToInt32(id);
                report = _fDbContext.Rpt_report.Fetch(new Rpt_report() { ID = report.ID });
                if (report == null || report.USERID != _currentUserService.GetCurrentUserID())
                {
                    result.Success = false;
                    result.ErrorString = "无此ID!";
                    return result;
                }
            }
            report.NAME = name;

            report.CODE = code;


            if (!string.IsNullOrEmpty(bg))
            {
                // Convert.ToInt32 throws on a non-numeric bg, and the catch below turns that into
                // an error result.
                report.TABLEID = Convert.ToInt32(bg);

                var table =  _fDbContext.Tbl_table.Fetch(report.TABLEID.ToInt());
                var count = _fDbContext.Rpt_report.FetchCount(new Rpt_report() { TABLEID = report.TABLEID });
                // A code is generated only when the table exists and the report ID is 0: the table
                // code plus one more than the number of reports already on that table. For
                // example, table code "ORD" with 2 reports gives "ORD_3". An update keeps the code
                // that was passed in.
                if (table != null && report.ID == 0)
                {
                    report.CODE = table.CODE + "_" + (count + 1).ToString();
                }
            }
            else
            {
                // With no table given, TABLEID is set to Int32.MinValue rather than left as it
                // was.
                report.TABLEID = Int32.MinValue;
            }

            if (!string.IsNullOrEmpty(bblx))
            {
                report.TYPE = Convert.ToInt32(bblx);
            }

            if (!string.IsNullOrEmpty(sort))
            {
                // A non-numeric sort number stops the save with an error before anything is
                // written.
                if (!sort.IsInt())
                {
                    result.Success = false;
                    result.ErrorString = "排序号格式不对!";
                    return result;
                }
                report.SORT = Convert.ToInt32(sort);

            }


            report.NOTE = note;
            report.USERID = _currentUserService.GetCurrentUserID();
            report.EDITTIME = DateTime.Now;
            var ret = new ExecuteResult();
            // A positive ID means update; any other ID inserts a new row with a fresh GUID and
            // creation time.
            if (report.ID > 0)
            {
                ret = _fDbContext.Rpt_report.Update(report);
            }
            else
            {
                report.ADDTIME = DateTime.Now;
                report.GUID = Guid.NewGuid().ToString();
                ret = _fDbContext.Rpt_report.Insert(report);
                // The new ID is read from the insert result, so structure rows below and the
                // returned Data point to the inserted report.
                report.ID = ret.ID;
                if (ret.Success)
                {
                    // A type-4 report is seeded with two root structures: row root TYPE 100 with
                    // element FXMC "X", and column root TYPE 200 with element FXMC "Y". Each
                    // insert runs only if the one before it succeeded.
                    if (report.TYPE== 4)
                    {
                        //插入行根元素
                        var rps = new Rpt_reportstructure();
                        rps.TYPE = 100;
                        rps.REPORTID = report.ID.ToInt();
                        rps.PID = 0;
                        rps.USERID = _currentUserService.GetCurrentUserID();
                        rps.ADDTIME = DateTime.Now;
                        rps.EDITTIME = DateTime.Now;
                        ret = _fDbContext.Rpt_reportstructure.Insert(rps);
                        if (ret.Success)
                        {
                            //插入行根元素子节点文本
                            var rpe = new Rpt_reportelement();
                            rpe.ELEMENTNAME = "FXMC";
                            rpe.ELEMENTVALUE = "X";
                            // The element hangs off the structure just inserted, using the ID
                            // returned by that insert.
                            rpe.STRUCTUREID = ret.ID.ToInt();
                            rpe.USERID = rps.USERID;
                            rpe.ADDTIME = DateTime.Now;
                            rpe.EDITTIME = DateTime.Now;
                            ret = _fDbContext.Rpt_reportelement.Insert(rpe);
                            if (ret.Success)
                            {
                                //插入列根元素
                                rps = new Rpt_reportstructure();
                                rps.TYPE = 200;
                                rps.REPORTID = report.ID.ToInt();
                                rps.PID = 0;
                                rps.USERID = _currentUserService.GetCurrentUserID();
                                rps.ADDTIME = DateTime.Now;
                                rps.EDITTIME = DateTime.Now;
                                ret = _fDbContext.Rpt_reportstructure.Insert(rps);
                                if (ret.Success)
                                {
                                    //插入列根元素子节点文本
                                    rpe = new Rpt_reportelement();
                                    rpe.ELEMENTNAME = "FXMC";
                                    rpe.ELEMENTVALUE = "Y";
                                    rpe.STRUCTUREID = ret.ID.ToInt();
                                    rpe.USERID = rps.USERID;
                                    rpe.ADDTIME = DateTime.Now;
                                    rpe.EDITTIME = DateTime.Now;
                                    ret = _fDbContext.Rpt_reportelement.Insert(rpe);
                                }
                            }
                        }

                    }
                }
            }
            // ret holds the result of the last step that ran, so a failure in any seeding insert
            // makes the whole call report failure.
            result.Success = ret.Success;
            result.ErrorString = ret.ResultString;
            if (ret.Success)
            {
                result.Data = new List<int>();
                result.Data.Add(report.ID.ToInt());
            }

        }
        catch (Exception ex)
        {
            result.Success = false;
            result.ErrorString = ex.ToString();

        }

        return result;



    }

    /// <summary>
    /// Loads one report by ID and returns it in Data. MSG packs table details as
    /// "tableName#displayFields#groupField#fgroupField".
    /// </summary>
    public Result<Rpt_report> FetchReport(FetchReportDto dto)
    {
        Result<Rpt_report> result = new Result<Rpt_report>();


        try
        {
            var id=dto.ID;

            if (string.IsNullOrEmpty(id))
            {
                result.Success = false;
                result.ErrorString = "缺少参数！";
                return result;
            }

            // The ID is converted with ToInt before the lookup; a report that is not found gives
            // the error result below.
            var idd = id.ToInt();

            var item = _fDbContext.Rpt_report.Fetch(idd);
            if (item == null)
            {
                result.Success = false;
                result.ErrorString = "未找到！";
                return result;
            }

            // When the table row is missing, MSG starts with an empty name, giving for example
            // "#A,C##".
            if (item.TABLEID != null)
            {
                var table = _fDbContext.Tbl_table.Fetch(item.TABLEID.ToInt());

                if (table != null)
                {
                    result.MSG = table.NAME;
                }
                result.MSG += "#";
                var fields = "";
                var gwhere = "";

                var fgwhere = "";


                var fs = _fDbContext.Tbl_field.FetchList(new Tbl_field() { TABLEID = item.TABLEID.ToInt() });
                if(fs.Count > 0)
                {
                    foreach (var f in fs)
                    {
                        // Commas are added on both sides of the list and of the ID, so only whole
                        // IDs match. For example, field 1 does not match "11,12", while with
                        // DSFIELDIDS "3,15" fields 3 and 15 are kept.
                        if (("," + item.DSFIELDIDS + ",").IndexOf("," + f.ID.ToString() + ",") > -1)
                        {
                            if (!string.IsNullOrEmpty(fields))
                            {
                                fields += ",";
                            }
                            fields += f.NAME;
                        }
                    }

                    // The group field IDs are looked up only among this table's fields; an ID from
                    // elsewhere leaves the part empty.
                    var gwhereField = fs.FirstOrDefault(p => p.ID == item.GROUPWHEREFIELDID.ToInt());

                    if (gwhereField != null)
                    {
                        gwhere = gwhereField.NAME;
                    }

                    var fgwhereField = fs.FirstOrDefault(p => p.ID == item.FGROUPWHEREFIELDID.ToInt());
                    if (fgwhereField != null)
                    {
                        fgwhere = fgwhereField.NAME;
                    }
                }

                result.MSG += fields +"#"+ gwhere+"#"+ fgwhere;
            }
            else
            {
                // Without a table, all four parts are empty, but the separators stay so callers
                // can still split on '#'.
                result.MSG = "###";
            }






            result.Success = true;
            result.Data = new List<Rpt_report>();
            result.Data.Add(item);
            return result;


        }
        catch (Exception ex)
        {
            result.Success = false;
            result.ErrorString = ex.ToString();
            return result;
        }



    }

    /// <summary>
    /// Deletes a report by ID, but only if it exists and belongs to the current user; otherwise it
    /// returns the same not-found error either way.
    /// </summary>
    public Result DelReport(DelReportDto dto)
    {
        Result result = new Result();


        try
        {
            var id=dto.ID;

            if (string.IsNullOrEmpty(id))
            {
                result.Success = false;
                result.ErrorString = "缺少参数！";
                return result;
            }

            var idd = id.ToInt();

            var item = _fDbContext.Rpt_report.Fetch(idd);
            if (item == null || (item.USERID != _currentUserService.GetCurrentUserID()))
            {
                result.Success = false;
                result.ErrorString = "未找到！";
                return result;
            }


            var ret = _fDbContext.Rpt_report.Delete(idd);
            result.Success = ret.Success;
            result.ErrorString = ret.ResultString;


        }
        catch (Exception ex)
        {
            result.Success = false;
            result.ErrorString = ex.ToString();
        }
        return result;


    }

    /// <summary>
    /// Returns the report as a root node with Id -1, then one node per structure row, each labeled
    /// by its type and the value of its key element. MSG is set to the report type.
    /// </summary>
    public Result<fTreeNode> FetchReportElemList(FetchReportElemListDto dto)
    {
        var rptid = 0;
        var report_id = dto.RPTID;
        Result<fTreeNode> result = new Result<fTreeNode>();
        try
        {

            if (string.IsNullOrEmpty(report_id))
            {
                // A missing RPTID and an unknown report are both thrown as exceptions and returned
                // through the catch as error results.
                throw new Exception("无报表！");
            }
            rptid = Convert.ToInt32(report_id);



            result.Data = new List<fTreeNode>();

            var rptitem = _fDbContext.Rpt_report.Fetch(rptid);

            if (rptitem == null)
            {
                throw new Exception("无报表！");
            }

            fTreeNode tn0 = new fTreeNode();
            tn0.Id = -1;
            tn0.BizID = rptitem.ID.ToInt();
            tn0.Type = 0;
            tn0.Name = rptitem.NAME;
            tn0.PID = 0;
            tn0.IsOpen = "true";
            // ParentType on the root and on each child carries the report's own type, so the
            // client can tell which kind of report it is showing.
            tn0.ParentType = rptitem.TYPE.ToInt();
            tn0.Icon = "/images/tree_node.png";
            result.Data.Add(tn0);



            var rpts = _fDbContext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid });

            // Structures are ordered by TYPE, so the row and column roots (100 and 200) come after
            // the numbered kinds.
            foreach (var rpt in rpts.OrderBy(p => p.TYPE).ToList())
            {
                var tn = "未知";
                var elemname = "";

                // The structure's elements are loaded once; the switch then picks which element
                // name holds its display value.
                var items = _fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = rpt.ID.ToInt() });
                switch (rpt.TYPE)
                {
                    case 1:
                        tn = "普通标题";
                        elemname = "ABTMC";
                        break;
                    case 2:
                        tn = "复合标题";
                        elemname = "BBTMC";
                        break;
                    case 3:
                        tn = "计算标题";
                        elemname = "CBTMC";
                        break;
                    case 4:
                        tn = "查询条件";
                        elemname = "DBDZD";
                        break;
                    case 5:
                        tn = "汇总要素";
                        elemname = "EJSFS";
                        break;
                    case 6:
                        tn = "表单域";
                        elemname = "HBDZD";
                        break;
                    case 7:
                        tn = "标签页";
                        elemname = "IBQYMC";
                        break;
                    case 8:
                        tn = "列标题";
                        elemname = "KBDZD";
                        break;
                    case 9:
                        tn = "从列表";
                        elemname = "JCLBXZ";
                        break;
                    case 10:
                        tn = "聚合标题";
                        elemname = "LBTMC";
                        break;
                    case 11:
                        tn = "复合标题";
                        elemname = "MFZZD";
                        break;
                    case 12:
                        tn = "汇总要素";
                        elemname = "NBTMC";
                        break;
                    case 13:
                        tn = "汇总要素";
                        elemname = "OHZZD";
                        break;
                    case 14:
                        tn = "扩展过程";
                        elemname = "PKZGCMC";
                        break;
                    case 15:
                        tn = "扩展插件";
                        elemname = "QKZLXMC";
                        break;
                    case 16:
                        tn = "挂载按钮";
                        elemname = "RGZANMC";
                        break;
                    case 100:
                        tn = "方向";
                        elemname = "FXMC";
                        break;
                    case 200:
                        tn = "方向";
                        elemname = "FXMC";
                        break;
                    // An unlisted type keeps the label "未知" and an empty element name, so only an
                    // element with an empty name would match.
                    default:
                        break;
                }
                var item = items.FirstOrDefault(p => p.ELEMENTNAME == elemname);
                if (item != null)
                {
                    switch (rpt.TYPE)
                    {
                        // For summary type 5, element value "1" is shown as SUM and any other
                        // value as COUNT.
                        case 5:
                            tn += "_"+(item.ELEMENTVALUE == "1"?"SUM":"COUNT");
                            break;

                        case 4:
                        case 6:
                        case 8:
                        case 11:
                        case 13:
                            if (!string.IsNullOrEmpty(item.ELEMENTVALUE))
                            {
                                // For these types, the element value is a Tbl_field ID whose name
                                // is appended to the label. A non-numeric value throws and ends
                                // the whole call with an error result.
                                var tablefield = _fDbContext.Tbl_field.Fetch(Convert.ToInt32(item.ELEMENTVALUE));
                                if (tablefield != null)
                                {
                                    tn += "_" + tablefield.NAME;
                                    // Type 11 also tags the field's kind, checked in this order:
                                    // DateTime form type, then dictionary, org key, and foreign
                                    // table. Only the first match is added.
                                    if (rpt.TYPE == 11)
                                    {
                                        if (tablefield.TYPE == (int)EFormType.DateTime)
                                        {
                                            tn += "_日期型";
                                        }
                                        else if (tablefield.DICTYPEID > 0)
                                        {
                                            tn += "_字典型";
                                        }
                                        else if (tablefield.ORGKEY == 1)
                                        {
                                            tn += "_组织型";
                                        }
                                        else if (tablefield.FTABLEID > 0)
                                        {
                                            tn += "_外键型";
                                        }
                                    }
                                }
                            }
                            break;
                        case 9:
                            if (!string.IsNullOrEmpty(item.ELEMENTVALUE))
                            {
                                // Type 9 stores another report's ID; that report's name is
                                // appended when it exists.
                                var rptitem1 = _fDbContext.Rpt_report.Fetch(Convert.ToInt32(item.ELEMENTVALUE));

                                if (rptitem1 != null)
                                {
                                    tn += "_"+rptitem1.NAME;
                                }
                            }
                            break;
                        default:
                            // Other types append the raw value. For example, the row root from
                            // AddReport shows as "方向_X".
                            tn += "_" + item.ELEMENTVALUE;
                            break;
                    }


                }




                fTreeNode tn1 = new fTreeNode();
                tn1.Id = rpt.ID.ToInt();
                tn1.BizID = rpt.ID.ToInt();
                tn1.Type = rpt.TYPE.ToInt();
                tn1.Name = tn;
                // Structures with PID 0 are attached to the root node, whose Id is -1.
                tn1.PID = rpt.PID.ToInt() == 0 ? -1 : rpt.PID.ToInt();
                tn1.ParentType = rptitem.TYPE.ToInt();
                tn1.Icon = "/images/tree_node.png";
                tn1.IsOpen = "true";
                // More carries the TYPE of the structure that GETRoot returns for this ID, and is
                // left unset when it returns null.
                var root = GETRoot(rpt.ID.ToInt());
                if (root != null)
                {
                    tn1.More = root.TYPE.ToString();
                }
                result.Data.Add(tn1);
            }
            result.MSG = rptitem.TYPE.ToInt().ToString();
            result.Success = true;

        }
        catch (Exception ex)
        {
            result.Success = false;
            result.ErrorString = ex.ToString();

        }


        return result;


    }

    /// <summary>
    /// Unpacks the DTO and delegates to the three-argument overload; the local result object is not
    /// used.
    /// </summary>
    public Result<int> BatchAddReportElem(BatchAddReportElemDto dto)
    {
        Result<int> result = new Result<int>();

        var rptid = dto.RPTID;
        var type = dto.TYPE;
        var fieldids = dto.FIELDIDS;

        return BatchAddReportElem(rptid, type, fieldids);


    }
}
