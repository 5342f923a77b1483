/*
 * Manages user-defined data tables and their fields. Each definition is a row in tbl_table or
 * tbl_field, and each add, update or delete of a row is mirrored onto a real database table or
 * column through FetchBaseDbLogic. The listing methods build a Fdb PagedQuery from the request's
 * page index, sort code, keyword and optional where-clause filters, then run it against a filter
 * object. FetchTableList uses GET_RelationTable_List, which follows foreign-table links
 * recursively, to narrow a list to the tables linked to a report's table. AddTable creates two
 * reports for every new table, and AddField adds elements to those reports through the report
 * service, so the two methods rely on the same report type numbers. Each Result-returning method
 * catches its own exceptions and reports them in the Result rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fdb;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using System.Data;
using Model;
using Microsoft.Extensions.Configuration;
using Business.Report;

namespace Business.Table
{
    /// <summary>
    /// Service behind ITableService; every public method answers with a Result carrying Success,
    /// ErrorString and, where relevant, Data, Total, PageSize, MSG or Reserve.
    /// </summary>
    public class TableService : ITableService
    {
        private readonly FDbcontext _fDbContext;
        private readonly ICurrentUserService _currentUserService;
        private readonly IReportService _reportService;
        /// <summary>
        /// Rows per page for the list methods; they set it to 5 when SHOWINBOX is "true" and send
        /// it back as the response's PageSize.
        /// </summary>
        private int _PageSize = 15;
        /// <summary>
        /// The db context supplies both the typed accessors (Tbl_table, Tbl_field, Rpt_report and
        /// others) and FetchBaseDbLogic, which runs raw SQL and DDL on the physical tables.
        /// </summary>
        public TableService(FDbcontext fDbContext, ICurrentUserService currentUserService, IReportService reportService)
        {
            _fDbContext = fDbContext;
            _currentUserService = currentUserService;
            _reportService = reportService;
        }

        /// <summary>
        /// Returns one page of table definitions, each wrapped in Tbl_table_Ex together with the
        /// number of fields it has. The rows can be filtered by application (APPID to PID), by
        /// keyword on NAME or CODE, and by the report-link filter in the region below.
        /// </summary>
        public Result<Model.Tbl_table_Ex> FetchTableList(FetchTableListDto dto)
        {//~/Table/FetchTableList
            var response = new Result<Model.Tbl_table_Ex>();

            try
            {

                var ORDERBY = dto.ORDERBY;
                var ORDERTYPE = dto.ORDERTYPE;
                var PAGEINDEX = dto.PAGEINDEX;
                var APPID = dto.APPID;

                var sd = new Fdb.Model.PagedQuery();
                sd.IdField = "ID";
                // An empty PAGEINDEX means page 1. Non-numeric text makes Convert.ToInt32 throw,
                // and the catch below turns that into Success false.
                sd.PageIndex = string.IsNullOrEmpty(PAGEINDEX) ? 1 : System.Convert.ToInt32(PAGEINDEX);
                if (!string.IsNullOrEmpty(ORDERBY))
                {
                    // Only the codes "1", "2" and "3" pick a column. ORDERTYPE "0" gives
                    // descending order and any other value gives ascending, so ORDERBY "3" with
                    // ORDERTYPE "0" yields "EDITTIME desc".
                    switch (ORDERBY)
                    {
                        case "1": sd.SortClause = "NAME "; break;
                        case "2": sd.SortClause = "CODE "; break;
                        case "3": sd.SortClause = "EDITTIME "; break;
                    }
                    sd.SortClause += (ORDERTYPE == "0" ? "desc" : "asc");
                }
                else
                {
                    // The default order ends with ID, which fixes the order of rows whose SORT and
                    // CODE are equal.
                    sd.SortClause = "SORT asc,CODE asc,ID asc";
                }

                // th is handed to FetchPageList as the filter object; only the properties the
                // request asks to filter on are filled in.
                var th = new Model.Tbl_table();
                if (!string.IsNullOrEmpty(APPID))
                {
                    th.PID = UtilHelper.ConvertExt.ToInt(APPID);
                }
                var SHOWINBOX = dto.SHOWINBOX;
                var KEYWORD = dto.KEYWORD;

                // SHOWINBOX "true" shrinks the page to 5 rows. Any other value keeps the current
                // _PageSize.
                _PageSize = (SHOWINBOX == "true" ? 5 : _PageSize);
                if (!string.IsNullOrEmpty(KEYWORD))
                {
                    // The keyword is wrapped in % on both sides for LIKE-style matching anywhere
                    // in NAME and CODE; for example, "abc" becomes "%abc%".
                    th.NAME = "%" + KEYWORD + "%";
                    th.CODE = "%" + KEYWORD + "%";
                }
                sd.PageSize = _PageSize;
                #region 在关联报表时，过滤掉关联表格
                // This branch runs for any non-empty SHOWINBOX, not only "true". When ELEM_ID
                // resolves to a report structure, that structure's REPORTID replaces RPT_ID.
                if (!string.IsNullOrEmpty(SHOWINBOX))
                {
                    var elemid = dto.ELEM_ID;
                    var rptid = dto.RPT_ID;
                    if (!string.IsNullOrEmpty(elemid))
                    {
                        // Convert.ToInt32 throws on non-numeric ELEM_ID; the catch below reports
                        // it as a failed response.
                        var structure = _fDbContext.Rpt_reportstructure.Fetch(Convert.ToInt32(elemid));
                        if (structure != null)
                        {
                            rptid = structure.REPORTID.ToString();
                        }
                    }
                    if (!string.IsNullOrEmpty(rptid))
                    {
                        var report = _fDbContext.Rpt_report.Fetch(Convert.ToInt32(rptid));
                        if (report != null)
                        {
                            // Gets the ids of every table reachable from the report's table
                            // through fields that have FTABLEID > 0. The same id can appear more
                            // than once.
                            var li = GET_RelationTable_List(UtilHelper.ConvertExt.ToInt(report.TABLEID));
                            var x = "";
                            // Joins the ids into a comma list; for example, [7, 9] becomes "7,9".
                            foreach (var tableId in li)
                            {
                                if (!string.IsNullOrEmpty(x))
                                {
                                    x += ",";
                                }
                                x += tableId.ToString();
                            }
                            // The report's own table id is appended only when at least one linked
                            // table was found. With ids 7 and 9 and report table 3 the clause is
                            // "id in (7,9,3)". With no links, no WhereClause is set.
                            if (!string.IsNullOrEmpty(x))
                            {
                                sd.WhereClause = "id in (" + x + "," + UtilHelper.ConvertExt.ToInt(report.TABLEID).ToString() + ")";
                            }
                        }
                    }
                }
                #endregion

                // USERID is set on the filter object just before the page is fetched.
                th.USERID = _currentUserService.GetCurrentUserID();
                var data = _fDbContext.Tbl_table.FetchPageList(th, sd);

                response.Data = new List<Model.Tbl_table_Ex>();
                foreach (var d in data)
                {
                    Model.Tbl_table_Ex td = new Model.Tbl_table_Ex(d);
                    // Each returned table costs one extra FetchCount on tbl_field, keyed by the
                    // table's ID, to fill FieldCount.
                    td.FieldCount = _fDbContext.Tbl_field.FetchCount(new Model.Tbl_field { TABLEID = UtilHelper.ConvertExt.ToInt(d.ID) });
                    response.Data.Add(td);

                }
                response.Success = true;
                // Total and PageSize let the client work out the number of pages.
                response.Total = _fDbContext.Tbl_table.FetchCount(sd);
                response.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                response.Success = false;
                // ex.ToString() carries the exception type, message and stack trace. Every
                // Result-returning method in this class reports failures this way.
                response.ErrorString = ex.ToString();
            }

            return response;
        }


        /// <summary>
        /// Builds a flat list of tree nodes. The list holds one root node, one node per application
        /// resource (RESOURCETYPE 1) of the current user, and one node for each table whose PID is
        /// that application's id. The client links nodes by Id and PID; Type 0, 1 and 2 mark root,
        /// application and table.
        /// </summary>
        public Result<Model.fTreeNode> FetchAppTblTree(FetchAppTblTreeDto dto)
        {//~/Table/FetchAppTblTree
            var response = new Result<Model.fTreeNode>();

            try
            {
                List<Model.fTreeNode> ltn = new List<fTreeNode>();
                Model.fTreeNode zd = new Model.fTreeNode();
                // The root takes Id -1 so that it cannot clash with the positive application and
                // table ids.
                zd.Id = -1;
                zd.BizID = 0;
                zd.Type = 0;
                zd.Name = "所有应用";
                zd.PID = 0;
                zd.ParentType = 0;
                zd.Icon = "/images/tree_node_yy.png";
                zd.IsOpen = "true";
                ltn.Add(zd);
                var apps = _fDbContext.Org_resource.FetchList(new Model.Org_resource { RESOURCETYPE = 1, USERID = _currentUserService.GetCurrentUserID() });
                // subid is the largest application id, or 0 when there are no applications,
                // because Max on an empty list would throw. Table node ids are shifted by subid so
                // they never equal an application id. For example, with apps 1 to 4, subid is 4
                // and table 3 becomes node 7.
                var subid = apps.Count == 0 ? 0 : apps.Max(p => UtilHelper.ConvertExt.ToInt(p.ID));
                foreach (var app in apps)
                {
                    Model.fTreeNode td = new Model.fTreeNode();
                    // Application nodes keep their raw id as Id. This lets table nodes point to
                    // them through the table's own PID.
                    td.Id = UtilHelper.ConvertExt.ToInt(app.ID);
                    td.BizID = UtilHelper.ConvertExt.ToInt(app.ID);
                    td.Type = 1;
                    td.Name = app.NAME;
                    td.PID = UtilHelper.ConvertExt.ToInt(app.PID);
                    td.ParentType = 0;
                    td.Icon = "/images/tree_node_yy.png";
                    td.IsOpen = "true";
                    ltn.Add(td);

                    // Runs one query per application to fetch the tables whose PID equals that
                    // application's id.
                    var tbls = _fDbContext.Tbl_table.FetchList(new Model.Tbl_table { PID = UtilHelper.ConvertExt.ToInt(app.ID) });
                    foreach (var tbl in tbls)
                    {
                        Model.fTreeNode dg = new Model.fTreeNode();
                        // BizID keeps the real table id, while Id is the shifted node id.
                        dg.Id = subid + UtilHelper.ConvertExt.ToInt(tbl.ID);
                        dg.BizID = UtilHelper.ConvertExt.ToInt(tbl.ID);
                        dg.Type = 2;
                        dg.Name = tbl.NAME;
                        // tbl.PID holds the application id, which equals the Id of that
                        // application's node.
                        dg.PID = UtilHelper.ConvertExt.ToInt(tbl.PID);
                        dg.ParentType = 0;
                        dg.Icon = "/images/tree_node_green.png";
                        dg.IsOpen = "true";
                        ltn.Add(dg);
                    }
                }
                response.Success = true;
                response.Data = ltn;
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.ErrorString = ex.ToString();
            }

            return response;
        }

        /// <summary>
        /// Creates or updates a table definition, then makes sure the physical table named by its
        /// CODE exists. On success, Data holds the table id.
        /// </summary>
        public Result<int> AddTable(AddTableDto dto)
        {//~/Table/AddTable
            var response = new Result<int>();

            try
            {
                var ID = dto.ID;
                var NAME = dto.NAME;
                var APPID = dto.APPID;
                var SORT = dto.SORT;
                var NOTE = dto.NOTE;
                // A missing NAME returns a failed response with a message, without touching the
                // database.
                if (string.IsNullOrEmpty(NAME))
                {
                    response.Success = false;
                    response.ErrorString = "请输入数据表名称!";

                }
                else
                {
                    Tbl_table td = new Tbl_table();
                    string oldcode = "";
                    if (!string.IsNullOrEmpty(ID))
                    {
                        td.ID = System.Convert.ToInt32(ID);
                        // Reloads the stored row so that columns the request does not send (CODE,
                        // GUID, ADDTIME) survive the Update. A row owned by another user gets the
                        // same answer as a missing one.
                        td = _fDbContext.Tbl_table.Fetch(new Tbl_table { ID = td.ID });
                        if (td == null || td.USERID != _currentUserService.GetCurrentUserID())
                        {
                            response.Success = false;
                            response.ErrorString = "无此ID!";
                            return response;
                        }

                        // oldcode keeps the stored CODE so that a changed code can be applied to
                        // the physical table through ModifyTable.
                        oldcode = td.CODE;
                    }
                    td.NAME = NAME;
                    if (!string.IsNullOrEmpty(APPID))
                    {
                        td.PID = UtilHelper.ConvertExt.ToInt(APPID);
                    }
                    else
                    {
                        td.PID = Int32.MinValue;
                    }
                    // SORT is written only when it is given, so an update without SORT keeps the
                    // stored value.
                    if (!string.IsNullOrEmpty(SORT))
                    {
                        td.SORT = UtilHelper.ConvertExt.ToInt(SORT);

                    }
                    td.NOTE = NOTE;
                    td.USERID = _currentUserService.GetCurrentUserID();
                    td.EDITTIME = DateTime.Now;
                    Fdb.Model.ExecuteResult rs = new Fdb.Model.ExecuteResult();
                    // A fresh Tbl_table carries no positive ID and takes the insert branch.
                    if (td.ID > 0)
                    {
                        rs = _fDbContext.Tbl_table.Update(td);
                        if (oldcode != td.CODE)
                        {
                            rs = _fDbContext.FetchBaseDbLogic().ModifyTable(oldcode, td.CODE);
                        }

                    }
                    else
                    {
                        // The next code number is the largest numeric suffix after the last
                        // underscore among this user's codes, plus one, or 0 when the user has no
                        // tables. For example, user 12 with tbl_12_0 and tbl_12_4 gets count 5,
                        // giving tbl_12_5.
                        var count = Convert.ToInt32(_fDbContext.FetchBaseDbLogic().FetchDataObject("select ifnull(max(cast(substring_index(CODE,'_',-1) as signed))+1,0) from tbl_table where USERID=" + _currentUserService.GetCurrentUserID()));
                        td.CODE = "tbl_" + _currentUserService.GetCurrentUserID().ToString() + "_" + count.ToString();
                        td.ADDTIME = DateTime.Now;
                        td.GUID = System.Guid.NewGuid().ToString();
                        rs = _fDbContext.Tbl_table.Insert(td);
                        if (rs.Success)
                        {
                            // The new row id must be on td before the reports are created, because
                            // they reference the table id.
                            td.ID = rs.ID;

                            //插入新表格后要添加报表
                           _reportService.AddReport("", td.NAME + "表单", "", "1", td.ID.ToString(), "","");
                           // The two reports differ by the type argument, "1" and "2". AddField
                           // later looks up reports of exactly these two types for the table and
                           // adds field elements to them.
                           _reportService.AddReport("", td.NAME + "列表", "", "2", td.ID.ToString(),"", "");
                        }
                    }

                    // This holds the outcome of saving the definition. When the save succeeded, it
                    // is replaced by the outcome of the physical-table step.
                    response.Success = rs.Success;
                    response.ErrorString = rs.ResultString;
                    if (rs.Success)
                    {
                        // The physical table is created only when missing, on both the insert and
                        // update paths. Re-saving an existing table therefore leaves its data in
                        // place.
                        if (!_fDbContext.FetchBaseDbLogic().IsTableExist(td.CODE))//建实际表
                        {
                            rs = _fDbContext.FetchBaseDbLogic().CreateTable(td.CODE);
                            if (!rs.Success)
                            {
                                rs.ResultString = "新建表失败，详情：" + rs.ResultString;
                            }
                        }
                        response.Success = rs.Success;
                        response.ErrorString = rs.ResultString;
                        response.Data = new List<int>();
                        response.Data.Add(UtilHelper.ConvertExt.ToInt(td.ID));
                    }
                }

            }
            catch (Exception ex)
            {
                response.Success = false;
                response.ErrorString = ex.ToString();
            }

            return response;
        }
        /// <summary>
        /// Loads one table definition by id. When the row's PID points to an existing resource,
        /// that resource's NAME is returned in MSG.
        /// </summary>
        public Result<Tbl_table> FetchTable(FetchTableDto dto)
        {//~/Table/FetchTable

            Result<Tbl_table> response = new Result<Tbl_table>();
            try
            {
                var ID = dto.ID;
                if (string.IsNullOrEmpty(ID))
                {
                    response.Success = false;
                    response.ErrorString = "缺少参数！";
                    return response;
                }
                int id = UtilHelper.ConvertExt.ToInt(ID);
                var td = _fDbContext.Tbl_table.Fetch(id);
                if (td == null)
                {
                    response.Success = false;
                    response.ErrorString = "未找到！";
                    return response;
                }
                // PID is nullable. MSG stays unset when PID is empty or no resource matches it.
                if(td.PID.HasValue)
                {
                    var resource= _fDbContext.Org_resource.Fetch(UtilHelper.ConvertExt.ToInt(td.PID));
                    if(resource!=null)
                    {
                        response.MSG = resource.NAME;
                    }
                }
                response.Success = true;
                response.Data = new List<Tbl_table>();
                response.Data.Add(td);
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.ErrorString = ex.ToString();
            }

            return response;
        }
        /// <summary>
        /// Deletes a table definition owned by the current user, then drops the physical table
        /// named by its CODE.
        /// </summary>
        public Result DelTable(DelTableDto dto)
        {//~/Table/DelTable
            var response = new Result();

            try
            {
                int id = dto.ID;
                // dto.ID is already an int here, so zero or a negative value stands for a missing
                // parameter.
                if (id <= 0)
                {
                    response.Success = false;
                    response.ErrorString = "缺少参数！";
                    return response;
                }
                var nFetch = _fDbContext.Tbl_table.Fetch(id);
                if (nFetch == null)
                {
                    response.Success = false;
                    response.ErrorString = "未找到！";
                    return response;
                }
                // A table owned by another user gets the same "not found" answer as a missing one.
                if (nFetch.USERID != _currentUserService.GetCurrentUserID())
                {
                    response.Success = false;
                    response.ErrorString = "未找到！";
                    return response;
                }
                // The definition row is deleted first. DROP TABLE runs only if that delete
                // succeeded, and the response reports the outcome of the DROP.
                var rs = _fDbContext.Tbl_table.Delete(id);
                if (rs.Success)
                {
                    rs = _fDbContext.FetchBaseDbLogic().ExecuteSQLWithResult("DROP TABLE " + nFetch.CODE);
                }

                response.Success = rs.Success;
                response.ErrorString = rs.ResultString;
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.ErrorString = ex.ToString();
            }

            return response;
        }

        /// <summary>
        /// Returns one page of field definitions for a table. Reserve also carries a comma list of
        /// the ids of every field that matches the filter object on any page. The table comes from
        /// PID, or else from the TABLEID of the report given by RPTID. A report element (ELEM_ID or
        /// P_ELEM_ID) can further limit which fields qualify.
        /// </summary>
        public Result<Tbl_field> FetchFieldList(FetchFieldListDto dto)
        {//~/Table/FetchFieldList
            Result<Tbl_field> response = new Result<Tbl_field>();

            try
            {
                var ORDERBY = dto.ORDERBY;
                var ORDERTYPE = dto.ORDERTYPE;
                var PAGEINDEX = dto.PAGEINDEX;
                var SHOWINBOX = dto.SHOWINBOX;
                var ELEM_ID = dto.ELEM_ID;
                var P_ELEM_ID = dto.P_ELEM_ID;
                var PID = dto.PID;//表ID
                var RPTID = dto.RPTID;//报表ID
                var KEYWORD = dto.KEYWORD;
                // If PID and RPTID are both missing, or the report cannot be found, the response
                // fails with no ErrorString.
                if (string.IsNullOrEmpty(PID))//如果是报表进来的，就要传报表ID过来
                {
                    if (string.IsNullOrEmpty(RPTID))
                    {
                        response.Success = false;
                        return response;
                    }
                    if (!string.IsNullOrEmpty(RPTID))
                    {
                        var rpt = _fDbContext.Rpt_report.Fetch(UtilHelper.ConvertExt.ToInt(RPTID));
                        if (rpt == null)
                        {
                            response.Success = false;
                            return response;
                        }
                        PID = UtilHelper.ConvertExt.ToInt(rpt.TABLEID).ToString();
                        if (string.IsNullOrEmpty(PID))
                        {
                            response.Success = false;
                            return response;
                        }
                    }
                }


                var sd = new Fdb.Model.PagedQuery();
                sd.IdField = "ID";

                // Same page-index rule as FetchTableList: empty means page 1, and non-numeric text
                // throws into the catch.
                sd.PageIndex = string.IsNullOrEmpty(PAGEINDEX) ? 1 : System.Convert.ToInt32(PAGEINDEX);
                if (!string.IsNullOrEmpty(ORDERBY))
                {
                    // Only "1" and "2" pick a column here; this list has no EDITTIME choice.
                    // ORDERTYPE "0" still means descending.
                    switch (ORDERBY)
                    {
                        case "1": sd.SortClause = "NAME "; break;
                        case "2": sd.SortClause = "CODE "; break;
                    }
                    sd.SortClause += (ORDERTYPE == "0" ? "desc" : "asc");
                }
                else
                {

                    sd.SortClause = "SORT asc";
                }

                Model.Tbl_field tf = new Model.Tbl_field();
                // tf is the filter object for this table's fields. Non-numeric PID text throws
                // into the catch.
                tf.TABLEID = System.Convert.ToInt32(PID);
                _PageSize = (SHOWINBOX == "true" ? 5 : _PageSize);
                if (!string.IsNullOrEmpty(KEYWORD))
                {
                    tf.NAME = "%" + KEYWORD + "%";
                    tf.CODE = "%" + KEYWORD + "%";
                }
                sd.PageSize = _PageSize;

                // P_ELEM_ID is a fallback, used only when ELEM_ID is empty.
                if (string.IsNullOrEmpty(ELEM_ID) && !string.IsNullOrEmpty(P_ELEM_ID))
                {
                    ELEM_ID = P_ELEM_ID;
                }
                if (!string.IsNullOrEmpty(ELEM_ID))
                {

                    // The root of the element decides which fields qualify. A root TYPE of 100
                    // allows only fields with DICTYPEID > 0. Any other root type also allows TYPE
                    // 1 fields with ORGKEY 1, TYPE 1 fields with FTABLEID > 1, and TYPE 4 fields.
                    var root = _reportService.GETRoot(UtilHelper.ConvertExt.ToInt(ELEM_ID));
                    if (root != null)
                    {
                        if (root.TYPE == 100)
                        {
                            sd.WhereClause = "DICTYPEID>0";
                        }
                        else
                        {
                            sd.WhereClause = "(DICTYPEID>0 or (TYPE=1 and ORGKEY=1) or (TYPE=1 and FTABLEID>1) or TYPE=4)";
                        }
                        // For CJSL and FZ structures, a given FROM_TBLID that differs from the
                        // table of the structure's report narrows the list further. For example,
                        // FROM_TBLID 8 against report table 5 appends " and FTABLEID=8".
                        var structure = this._fDbContext.Rpt_reportstructure.Fetch(UtilHelper.ConvertExt.ToInt(ELEM_ID));
                        if (structure.TYPE == (int)E_Rpt_StructureType.CJSL || structure.TYPE == (int)E_Rpt_StructureType.FZ)
                        {
                            var from_tblid = dto.FROM_TBLID;
                            if (!string.IsNullOrEmpty(from_tblid))
                            {
                                var subtbl = _reportService.FetchTableByRPTID(UtilHelper.ConvertExt.ToInt(structure.REPORTID));
                                if (subtbl != null && (UtilHelper.ConvertExt.ToInt(subtbl.ID) != Convert.ToInt32(from_tblid)))
                                {
                                    sd.WhereClause += " and ";
                                    sd.WhereClause += "FTABLEID=" + Convert.ToInt32(from_tblid).ToString();
                                }
                            }
                        }
                    }
                }

                // Data is filtered by both tf and sd, and Total is counted from sd.
                response.Data = this._fDbContext.Tbl_field.FetchPageList(tf, sd);
                response.Success = true;
                response.Total = this._fDbContext.Tbl_field.FetchCount(sd);
                // Reserve is built from FetchList with tf alone, across all pages; for example,
                // "11,12,15".
                foreach (var data in this._fDbContext.Tbl_field.FetchList(tf))
                {
                    if (!string.IsNullOrEmpty(response.Reserve))
                    {
                        response.Reserve += ",";
                    }
                    response.Reserve += UtilHelper.ConvertExt.ToInt(data.ID).ToString();
                }
                response.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.ErrorString = ex.ToString();
            }

            return response;
        }
        /// <summary>
        /// Creates or updates a field definition, then keeps the physical column in step. The
        /// column is created if missing and altered when its type, scale or length changed. A new
        /// field is also added as elements to the table's type-1 and type-2 reports. On success,
        /// Data holds the field id.
        /// </summary>
        public Result<int> AddField(AddFieldDto dto)
        {//~/Table/AddField
            Result<int> response = new Result<int>();
            try
            {

                var ID = dto.ID;
                var NAME = dto.NAME;
                var TYPE = dto.TYPE;
                var LEN = dto.LEN;
                var DECI = dto.DECI;
                var REQ = dto.REQ;
                var ZDBS = dto.ZDBS;
                var WJ = dto.WJ;
                var ORGKEY = dto.ORGKEY;
                var ISDATANAME = dto.ISDATANAME;
                var ISDATACODE = dto.ISDATACODE;
                var SORT = dto.SORT;
                var PID = dto.PID;//表ID

                // NAME is checked before TYPE, so only the first missing value is reported.
                if (string.IsNullOrEmpty(NAME))
                {
                    response.Success = false;
                    response.ErrorString = "请输入字段名称!";
                }
                else if (string.IsNullOrEmpty(TYPE))
                {
                    response.Success = false;
                    response.ErrorString = "请选择字段类型!";
                }
                else
                {
                    Model.Tbl_field tf = new Model.Tbl_field();//oldtf为原先的字段定义，用来修改实际字段使用，tf为新增的字段定义
                    Model.Tbl_field oldtf = new Model.Tbl_field();//oldtf为原先的字段定义，用来修改实际字段使用，tf为新增的字段定义
                    if (!string.IsNullOrEmpty(ID))
                    {
                        tf.ID = UtilHelper.ConvertExt.ToInt(ID);
                        // tf is replaced by the stored row, so values not sent in the request keep
                        // their stored values. oldtf snapshots the trimmed CODE and the TYPE,
                        // DECIMALS and LENGTH as they were before the new values are applied.
                        tf = this._fDbContext.Tbl_field.Fetch(new Tbl_field { ID = tf.ID });//保存的为老的字段定义类，用作修改使用
                        if (tf == null)
                        {
                            response.Success = false;
                            response.ErrorString = "无此ID!";
                            return response;
                        }
                        oldtf.CODE = tf.CODE.Trim();
                        oldtf.TYPE = tf.TYPE;
                        oldtf.DECIMALS = tf.DECIMALS;
                        oldtf.LENGTH = tf.LENGTH;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(PID))
                        {
                            response.Success = false;
                            response.ErrorString = "未选择数据表!";
                            return response;
                        }
                        // Only a new field takes its table from PID. An update keeps the TABLEID
                        // of the stored row.
                        tf.TABLEID = UtilHelper.ConvertExt.ToInt(PID);
                    }

                    var table = this._fDbContext.Tbl_table.Fetch(UtilHelper.ConvertExt.ToInt(tf.TABLEID));
                    // The table must exist and belong to the current user. Otherwise the answer is
                    // "table does not exist".
                    if (table == null || table.USERID != _currentUserService.GetCurrentUserID())
                    {
                        response.Success = false;
                        response.ErrorString = "数据表不存在!";
                        return response;
                    }
                    tf.NAME = NAME;
                    tf.TYPE = UtilHelper.ConvertExt.ToInt(TYPE);
                    // LEN must pass IsInt. When LEN is empty, type 3 defaults to length 20; other
                    // types keep the stored length on update and leave it unset on insert.
                    if (!string.IsNullOrEmpty(LEN))
                    {
                        if (!UtilHelper.Common.IsInt(LEN))
                        {
                            response.Success = false;
                            response.ErrorString = "字段长度格式不对!";
                            return response;
                        }
                        tf.LENGTH = UtilHelper.ConvertExt.ToInt(LEN);

                    }
                    else if (tf.TYPE == 3)
                    {
                        tf.LENGTH = 20;
                    }
                    // DECI follows the same check-or-default pattern as LEN, with the default
                    // applying only to type 2.
                    if (!string.IsNullOrEmpty(DECI))
                    {
                        if (!UtilHelper.Common.IsInt(DECI))
                        {
                            response.Success = false;
                            response.ErrorString = "字段小数位格式不对!";
                            return response;
                        }
                        tf.DECIMALS = UtilHelper.ConvertExt.ToInt(DECI);

                    }
                    else if (tf.TYPE == 2)//只有数字类型给默认值2
                    {
                        tf.DECIMALS = 2;
                    }
                    // These flags and link ids are converted whether or not they were sent, so an
                    // update overwrites each of them with the request's value.
                    tf.REQUIRED = UtilHelper.ConvertExt.ToInt(REQ);
                    tf.DICTYPEID = UtilHelper.ConvertExt.ToInt(ZDBS);
                    tf.FTABLEID = UtilHelper.ConvertExt.ToInt(WJ);
                    tf.ORGKEY = UtilHelper.ConvertExt.ToInt(ORGKEY);

                    tf.ISDATANAME = UtilHelper.ConvertExt.ToInt(ISDATANAME);
                    tf.ISDATACODE = UtilHelper.ConvertExt.ToInt(ISDATACODE);
                    // SORT is checked only when given, but it is assigned on the next line in
                    // either case.
                    if (!string.IsNullOrEmpty(SORT))
                    {
                        if (!UtilHelper.Common.IsInt(SORT))
                        {
                            response.Success = false;
                            response.ErrorString = "字段排序号格式不对!";
                            return response;
                        }

                    }
                    tf.SORT = UtilHelper.ConvertExt.ToInt(SORT);

                    // oldfield describes the column as it was before the change. It is used only
                    // on the update path, when actCHANGEFIELD is set.
                    Fdb.Model.FieldClass oldfield = new Fdb.Model.FieldClass();
                    oldfield.TableName = table.CODE;
                    oldfield.FieldName = oldtf.CODE;
                    oldfield.FieldType = UtilHelper.ConvertExt.ToInt(oldtf.TYPE);
                    oldfield.FieldScale = UtilHelper.ConvertExt.ToInt(oldtf.DECIMALS);
                    oldfield.FieldLength = UtilHelper.ConvertExt.ToInt(oldtf.LENGTH);

                    Fdb.Model.FieldClass nfield = new Fdb.Model.FieldClass();
                    nfield.TableName = table.CODE;
                    // nfield keeps the old column name, so updating a field never renames its
                    // column. The insert branch replaces FieldName with the new code.
                    nfield.FieldName = oldtf.CODE;
                    nfield.FieldType = UtilHelper.ConvertExt.ToInt(tf.TYPE);
                    nfield.FieldScale = UtilHelper.ConvertExt.ToInt(tf.DECIMALS);
                    nfield.FieldLength = UtilHelper.ConvertExt.ToInt(tf.LENGTH);


                    tf.USERID = _currentUserService.GetCurrentUserID();
                    tf.EDITTIME = DateTime.Now;
                    Fdb.Model.ExecuteResult rs = new Fdb.Model.ExecuteResult();
                    // Set only after a successful Update. It gates the ModifyField step below.
                    bool actCHANGEFIELD = false;
                    if (tf.ID > 0)//update 实际字段是否需要更新
                    {

                        rs = this._fDbContext.Tbl_field.Update(tf);
                        if (rs.Success)
                        {
                            actCHANGEFIELD = true;
                        }
                    }
                    else//新建字段定义
                    {

                        // The next code number is the largest numeric suffix among this table's
                        // field codes, plus one, or 0 when the table has none. For example,
                        // field_0 and field_3 lead to field_4.
                        var count = Convert.ToInt32(_fDbContext.FetchBaseDbLogic().FetchDataObject("select ifnull(max(cast(substring_index(CODE,'_',-1) as signed))+1,0) from tbl_field where TABLEID=" + UtilHelper.ConvertExt.ToInt(table.ID)));
                        tf.CODE = "field_" + count.ToString();
                        tf.ADDTIME = DateTime.Now;
                        tf.GUID = System.Guid.NewGuid().ToString();
                        nfield.FieldName = tf.CODE;
                        rs = this._fDbContext.Tbl_field.Insert(tf);
                        if (rs.Success)//新字段添加成功后，需要给报表 添加 字段要素
                        {

                            tf.ID = rs.ID;


                            // These type-1 and type-2 reports match the pair AddTable creates for
                            // each table.
                            var rpts = this._fDbContext.Rpt_report.FetchList(new Model.Rpt_report() { TABLEID = UtilHelper.ConvertExt.ToInt(tf.TABLEID), TYPE=1});


                            var rptsList = this._fDbContext.Rpt_report.FetchList(new Model.Rpt_report() { TABLEID = UtilHelper.ConvertExt.ToInt(tf.TABLEID), TYPE = 2 });


                            foreach (var x in rpts)
                            {

                                _reportService.BatchAddReportElem(x.ID.ToString(), "form_field", tf.ID.ToString()); //表单字段要素添加

                            }
                            // Each type-2 report gets two elements per new field: a column title
                            // and a query condition.
                            foreach (var x in rptsList)
                            {

                                //报表中添加列的标题要素
                                _reportService.BatchAddReportElem(x.ID.ToString(), "form_col_title", tf.ID.ToString());

                                //报表中添加查询条件要素
                                _reportService.BatchAddReportElem(x.ID.ToString(), "query_where", tf.ID.ToString());
                            }

                        }

                    }

                    // Copies the definition-save result. On failure, the next block replaces the
                    // message with a prefixed one and returns.
                    response.Success = rs.Success;
                    response.ErrorString = rs.ResultString;

                    if (!rs.Success)
                    {
                        response.Success = false;
                        response.ErrorString = "新建字段定义失败:" + rs.ResultString;
                        return response;
                    }

                    // The physical column is created whenever it is missing, on the update path as
                    // well as on insert.
                    if (!_fDbContext.Tbl_field.IsFieldExist(nfield))
                    {

                        rs = this._fDbContext.FetchBaseDbLogic().CreateField(nfield);
                        if (!rs.Success)
                        {

                            response.Success = false;
                            response.ErrorString = "新建实际字段失败:" + rs.ResultString;
                            return response;
                        }
                    }
                    if (actCHANGEFIELD)
                    {

                        // The column is altered only when type, scale or length differs. For
                        // example, length 50 becoming 100 triggers ModifyField, while a change of
                        // NAME alone runs no DDL.
                        if (!(oldfield.FieldType.Equals(nfield.FieldType) && oldfield.FieldScale.Equals(nfield.FieldScale) && oldfield.FieldLength.Equals(nfield.FieldLength)))
                        {
                            rs = this._fDbContext.FetchBaseDbLogic().ModifyField(oldfield, nfield);
                            if (!rs.Success)
                            {
                                response.Success = false;
                                response.ErrorString = "修改实际字段失败:" + rs.ResultString;
                                return response;
                            }//end if
                        }//end if
                    }//end if
                    // Success was already set from the definition save, so reaching this point
                    // means every step succeeded.
                    response.Data = new List<int>();
                    response.Data.Add(UtilHelper.ConvertExt.ToInt(tf.ID));


                }
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.ErrorString = ex.ToString();
            }

            return response;
        }
        /// <summary>
        /// Loads one field definition by id. MSG joins the dictionary type's NAME and the foreign
        /// table's NAME with "#". For example, both present give "A#B", and only a foreign table
        /// gives "#B".
        /// </summary>
        public Result<Tbl_field> FetchField(FetchFieldDto dto)
        {//~/Table/FetchField
            var response = new Result<Tbl_field>();
            try
            {
                var ID = dto.ID;
                if (string.IsNullOrEmpty(ID))
                {
                    response.Success = false;
                    response.ErrorString = "缺少参数！";
                    return response;
                }
                var td = this._fDbContext.Tbl_field.Fetch(UtilHelper.ConvertExt.ToInt(ID));
                if (td == null)
                {
                    response.Success = false;
                    response.ErrorString = "未找到！";
                    return response;
                }
                // MSG starts empty so that the "#" join below never concatenates onto null.
                response.MSG = "";
                if ((td.DICTYPEID) > 0)
                {
                    var dt = this._fDbContext.Sz_dictype.Fetch(UtilHelper.ConvertExt.ToInt(td.DICTYPEID));
                    if (dt != null)
                    {
                        response.MSG = dt.NAME;
                    }
                }
                if ((td.FTABLEID) > 0)
                {
                    var dt = this._fDbContext.Tbl_table.Fetch(UtilHelper.ConvertExt.ToInt(td.FTABLEID));
                    if (dt != null)
                    {
                        response.MSG = response.MSG + "#" + dt.NAME;
                    }
                }
                response.Success = true;
                response.Data = new List<Tbl_field>();
                response.Data.Add(td);
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.ErrorString = ex.ToString();
            }

            return response;
        }
        /// <summary>
        /// Deletes a field definition owned by the current user, then drops its physical column
        /// from the parent table.
        /// </summary>
        public Result DelField(DelFieldDto dto)
        {//~/Table/DelField

            var response = new Result();

            try
            {
                var ID = dto.ID;
                if (string.IsNullOrEmpty(ID))
                {
                    response.Success = false;
                    response.ErrorString = "缺少参数！";
                    return response;
                }
                int id = UtilHelper.ConvertExt.ToInt(ID);
                var nFetch = this._fDbContext.Tbl_field.Fetch(id);
                if (nFetch == null)
                {
                    response.Success = false;
                    response.ErrorString = "未找到！";
                    return response;
                }
                // The parent table is needed because its CODE names the physical table that holds
                // the column.
                var tbl_fetch = this._fDbContext.Tbl_table.Fetch(UtilHelper.ConvertExt.ToInt(nFetch.TABLEID));
                if (tbl_fetch == null)
                {
                    response.Success = false;
                    response.ErrorString = "未找到表格！";
                    return response;
                }

                // Ownership is checked on the field's own USERID. A field owned by another user
                // gets the same "not found" answer.
                if (nFetch.USERID != _currentUserService.GetCurrentUserID())
                {
                    response.Success = false;
                    response.ErrorString = "未找到！";
                    return response;
                }
                // Loads the current user's HBDZD, KBDZD and DBDZD report elements, then keeps in
                // memory only those whose ELEMENTVALUE equals this field's id. Any match blocks
                // the delete.
                var li = this._fDbContext.Rpt_reportelement.FetchList("select * from Rpt_reportelement where (ELEMENTNAME='HBDZD' OR ELEMENTNAME='KBDZD' OR ELEMENTNAME='DBDZD') and userid=" + _currentUserService.GetCurrentUserID().ToString()).Where(p => p.ELEMENTVALUE == UtilHelper.ConvertExt.ToInt(nFetch.ID).ToString());
                if (li.Count() > 0)
                {
                    response.Success = false;
                    response.ErrorString = "字段存在报表要素，暂不可删除！";
                    return response;
                }


                // The definition row is deleted first. DeleteField removes the column only if that
                // delete succeeded, and the response reports the final step.
                var rs = _fDbContext.Tbl_field.Delete(id);
                if (rs.Success)
                {
                    Fdb.Model.FieldClass s = new Fdb.Model.FieldClass();
                    s.TableName = tbl_fetch.CODE;
                    s.FieldName = nFetch.CODE;
                    rs = _fDbContext.FetchBaseDbLogic().DeleteField(s);
                }
                response.Success = rs.Success;
                response.ErrorString = rs.ResultString;
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.ErrorString = ex.ToString();

            }

            return response;
        }


        /// <summary>
        /// Returns the FTABLEID of every field of tblid that has FTABLEID &gt; 0, followed
        /// depth-first by the results for each linked table. parents holds the tables on the
        /// current recursion path and stops cycles. For example, if 1 links to 2 and 2 links to 1
        /// and 3, then call(1) returns [2, 1, 3], and the entry 1 is not expanded again.
        /// </summary>
        public List<int> GET_RelationTable_List(int tblid, List<int> parents = null)
        {
            var li = new List<int>();
            // Callers normally leave parents out. The same list object is then passed down through
            // every recursive call.
            parents = parents ?? new List<int>();
            parents.Add(tblid);
            var lis = _fDbContext.Tbl_field.FetchList("select * from tbl_field where tableid=" + tblid.ToString() + " and ftableid>0");
            foreach (var y in lis)
            {
                int ftableid = UtilHelper.ConvertExt.ToInt(y.FTABLEID);
                // The id is added before the cycle check, so a link that closes a cycle still
                // appears in the result.
                li.Add(ftableid);
                if (parents.Contains(ftableid))
                {
                    continue;//引用自身或上级表时不再展开
                }
                var lisy = GET_RelationTable_List(ftableid, parents);
                li.AddRange(lisy);
            }
            // Removing tblid on exit keeps parents to the current path only. A table reached by
            // two separate paths is therefore expanded once per path, and its ids appear again.
            parents.Remove(tblid);
            return li;

        }


    }
}
