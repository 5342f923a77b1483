/*
 * Manages approval workflows: it saves and deletes flow definitions (fw_flow) and their numbered
 * nodes (fw_flownode), and it moves business records through those nodes. Saving a flow that is
 * linked to a report rebuilds a database view named v_ plus the flow CODE. The view joins the
 * report's table to fw_flowcurrent and fw_flownode, and Submit, Handle, FetchBIZGUID and the batch
 * Process read a record's state from it. Submit and Handle build a fw_flowhistory entry and pass
 * it to Process, which loads or creates the record's fw_flowcurrent row, picks the node, updates
 * BIZSTATUS and NEXTSN, then appends the history row. Most public methods turn exceptions into
 * Result.ErrorString instead of throwing, and the two list methods share the _PageSize field.
 */
using Business.UtilHelper;
using Fdb.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;


namespace Business.Flow
{
    /// <summary>
    /// Every method reads the database through the injected context, and the current user's id,
    /// name and role ids come from ICurrentUserService, so ownership and audit rights are checked
    /// against the caller.
    /// </summary>
    public class FlowService : IFlowService
    {
        /// <summary>
        /// Used for typed table access (Fw_flow, Fw_flownode and others) and, through
        /// FetchBaseDbLogic, for raw SQL against the flow views.
        /// </summary>
        private readonly FDbcontext _fDbContext;
        private readonly ICurrentUserService _currentUserService;
        private readonly IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// The default is 15, but it is instance state: FetchFlowList overwrites it with 5 when
        /// SHOWINBOX is "true", and FetchFlowNodeList on the same instance then pages with whatever
        /// value is left.
        /// </summary>
        private int _PageSize = 15; //列表每页显示多少条数据

        public FlowService(FDbcontext fDbContext, ICurrentUserService currentUserService, IHttpContextAccessor httpContextAccessor)
        {
            _fDbContext = fDbContext;
            _currentUserService = currentUserService;
            _httpContextAccessor = httpContextAccessor;
        }
        /// <summary>
        /// Returns one page of flows plus the total count; Total is counted with the same query
        /// object and paging settings, so it matches the filter used for Data.
        /// </summary>
        public Result<Fw_flow> FetchFlowList(FetchFlowListDto dto)
        {
            Result<Fw_flow> result = new Result<Fw_flow>();
            try
            {
                string orderby = dto.ORDERBY;
                string orderType = dto.ORDERTYPE;
                string pageindex = dto.PAGEINDEX;
                string showInBox = dto.SHOWINBOX;
                string keyWord = dto.KEYWORD;
                
                PagedQuery query = new PagedQuery();
                query.IdField = "ID";
                // An empty PAGEINDEX means page 1; other text goes through ToInt.
                query.PageIndex = String.IsNullOrEmpty(pageindex) ? 1 : pageindex.ToInt();
                // ORDERBY "1" sorts by NAME and "2" by CODE. For any other value the switch sets
                // nothing, and the direction is appended to whatever SortClause already holds.
                if (!String.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            query.SortClause = "NAME ";
                            break;
                        case "2":
                            query.SortClause = "CODE ";
                            break;
                    }
                    // ORDERTYPE "0" gives descending order and any other value ascending, so
                    // ORDERBY "2" with ORDERTYPE "0" gives "CODE desc".
                    query.SortClause += (orderType == "0" ? "desc" : "asc");
                }
                else
                {
                    query.SortClause ="ID desc";
                }
                Fw_flow queryObj = new Fw_flow();

                // The assignment stays on the field after this call returns, which is why a later
                // FetchFlowNodeList on the same instance can also use 5.
                _PageSize = showInBox == "true" ? 5 : _PageSize;

                // The keyword is wrapped in % on both NAME and CODE of the query object; with no
                // keyword, both stay unset and no text filter is applied.
                if (!String.IsNullOrEmpty(keyWord))
                {
                    queryObj.NAME = "%" + keyWord + "%";
                    queryObj.CODE = "%" + keyWord + "%";
                }
               
                query.PageSize = _PageSize;

              
                // FetchPageList and FetchCount receive the same queryObj and query, which keeps
                // the page contents and Total consistent.
                result.Data = _fDbContext.Fw_flow.FetchPageList(queryObj, query);
                result.Success = true;
                result.Total = _fDbContext.Fw_flow.FetchCount(queryObj, query);
                result.PageSize = _PageSize;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }
            return result;
        }

        /// <summary>
        /// Builds a flat node list for a client tree: a root, one node per resource of RESOURCETYPE
        /// 1, and under each resource the flows whose report's table has that resource as PID.
        /// </summary>
        public Result<fTreeNode> FetchAppFlowTree()
        {
            Result<fTreeNode> result = new Result<fTreeNode>();

            try
            {
                List<fTreeNode> fTreeNodeList = new List<fTreeNode>();
                // The root has Id -1, so no resource id can clash with it. BizID and Type 0 mark
                // it as neither a resource nor a flow.
                fTreeNode fTreeNode_obj = new fTreeNode();
                fTreeNode_obj.Id = -1;
                fTreeNode_obj.BizID = 0;
                fTreeNode_obj.Type = 0;
                fTreeNode_obj.Name = "所有应用";
                fTreeNode_obj.PID = 0;
                fTreeNode_obj.IsOpen = "true";
                fTreeNode_obj.ParentType = 0;
                fTreeNode_obj.Icon = "/images/tree_node_yy.png";
                fTreeNodeList.Add(fTreeNode_obj);


                List<Org_resource> resourceList = _fDbContext.Org_resource.FetchList(new Org_resource() { RESOURCETYPE = 1 });
                // The highest resource id is used to shift flow node ids out of the resource id
                // range. With no resources it is 0, and the loop below never runs.
                int maxResourceId = resourceList.Count == 0 ? 0 : resourceList.Max(p => p.ID.ToInt());

                foreach (Org_resource resource in resourceList)
                {
                    fTreeNode_obj = new fTreeNode();
                    fTreeNode_obj.Id = resource.ID.ToInt();
                    fTreeNode_obj.BizID = resource.ID.ToInt();
                    fTreeNode_obj.Type = 1;    // 表示资源(app or module)
                    fTreeNode_obj.Name = resource.NAME;
                    fTreeNode_obj.PID = resource.PID.ToInt();
                    fTreeNode_obj.ParentType = 0;
                    fTreeNode_obj.Icon = "/images/tree_node_yy.png";
                    fTreeNode_obj.IsOpen = "true";
                    fTreeNodeList.Add(fTreeNode_obj);

                    // A nested lookup: tables whose pid is the resource, then reports on those
                    // tables, then flows on those reports. A resource with no matching tables or
                    // reports contributes no flow nodes.
                    string sql = "select * from fw_flow where REPORTID in (select id from rpt_report where TABLEID in (select id from tbl_table where pid = " + resource.ID.ToString() + "))";
                    List<Fw_flow> flowList = _fDbContext.Fw_flow.FetchList(sql);
                    foreach (Fw_flow f in flowList)
                    {
                        fTreeNode_obj = new fTreeNode();
                        // Flow ids are offset so they do not collide with resource ids in the same
                        // tree. With resources up to id 40, flow 3 becomes node 43, while BizID
                        // keeps the real id 3.
                        fTreeNode_obj.Id = maxResourceId + f.ID.ToInt();
                        fTreeNode_obj.BizID = f.ID.ToInt();
                        fTreeNode_obj.Type = 2;
                        fTreeNode_obj.Name = f.NAME;
                        // The parent link uses the resource's own id, which is the Id that
                        // resource received above, so the client nests each flow under its
                        // resource.
                        fTreeNode_obj.PID = resource.ID;
                        fTreeNode_obj.ParentType = 0;
                        fTreeNode_obj.Icon = "/images/tree_node_green.png";
                        fTreeNode_obj.IsOpen = "true";
                        fTreeNodeList.Add(fTreeNode_obj);
                    }

                }

                result.Data = fTreeNodeList;
                result.Success = true;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }

            return result;
        }
        /// <summary>
        /// Creates or updates a flow and returns its id. When the flow has a REPORTID, it also
        /// recreates the flow view that the approval methods query. The view step runs after the
        /// save because it needs the flow's final ID.
        /// </summary>
        public Result<Int32> AddFlow(AddFlowDto dto)
        {
            Result<int> result = new Result<int>();
            try
            {
                string id = dto.ID;
                string name = dto.NAME;
                string code = dto.CODE;
                string reportid = dto.RPTID;
                string sort = dto.SORT;
              
                string note = dto.NOTE;

                if (String.IsNullOrEmpty(name))
                {
                    result.Success = false;
                    result.ErrorString = "请输入流程名称!";
                    return result;
                }
                if (String.IsNullOrEmpty(code))
                {
                    result.Success = false;
                    result.ErrorString = "请输入流程标识!";
                    return result;
                }
                // Only word characters are allowed because CODE becomes part of the view name
                // v_CODE. In .NET, \w also matches Unicode letters and digits, not just ASCII.
                if (!Regex.IsMatch(code, @"^\w+$"))
                {
                    result.Success = false;
                    result.ErrorString = "流程标识只能包含字母、数字和下划线!";
                    return result;
                }

                Fw_flow fw_flow_obj = new Fw_flow();
                // Editing needs an existing row owned by the caller. A missing row and someone
                // else's row give the same error, so the caller cannot tell them apart.
                if (!String.IsNullOrEmpty(id))
                {
                    fw_flow_obj.ID = id.ToInt();
                    fw_flow_obj = _fDbContext.Fw_flow.Fetch(new Fw_flow() { ID = fw_flow_obj.ID });
                    if (fw_flow_obj == null || fw_flow_obj.USERID != _currentUserService.GetCurrentUserID())
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                }
                fw_flow_obj.NAME = name;
                fw_flow_obj.CODE = code;
                // An empty RPTID or SORT leaves the loaded value unchanged on edit. Because of
                // that, an edited flow keeps its report and still gets its view rebuilt.
                if (!String.IsNullOrEmpty(reportid))
                {
                    fw_flow_obj.REPORTID = reportid.ToInt();
                }
                if (!String.IsNullOrEmpty(sort))
                {
                    fw_flow_obj.SORT = sort.ToInt();
                }
                fw_flow_obj.NOTE = note;
                fw_flow_obj.USERID = _currentUserService.GetCurrentUserID();
                fw_flow_obj.EDITTIME = DateTime.Now;

                ExecuteResult execResult = new ExecuteResult();
                // A positive ID comes only from the edit path above. New flows have no ID, so they
                // get ADDTIME and a fresh GUID and are inserted.
                if (fw_flow_obj.ID > 0)
                {
                    execResult = _fDbContext.Fw_flow.Update(fw_flow_obj);
                }
                else
                {
                    fw_flow_obj.ADDTIME = DateTime.Now;
                    fw_flow_obj.GUID = Guid.NewGuid().ToString();
                    execResult = _fDbContext.Fw_flow.Insert(fw_flow_obj);

                    // The id returned by the insert is stored so it can replace #flowid# in the
                    // view SQL and be returned in Data.
                    fw_flow_obj.ID = execResult.ID;
                }

                if (execResult.Success)
                {
                    // With no report linked, only the row is saved and no view is created.
                    if (fw_flow_obj.REPORTID.HasValue)
                    {
                        string flowViewSql = "DROP VIEW IF EXISTS #viewname#;";
                        // The view returns each row of the report's table together with its
                        // approval state. When the row has no fw_flowcurrent entry yet, it uses
                        // defaults: FLOWNODEID 0, BIZSTATUS 1, NEXTSN 1, the row's own GUID and ID
                        // as BIZGUID and BIZID, and CURRFLOWNODESN 0. BIZSTATUS_TXT shows the
                        // node's OK_TEXT when the status is above 1 and RE_TEXT otherwise.
                        flowViewSql += @"CREATE VIEW #viewname#
                            as
                            select
                            t.*,
                             #flowid# as FLOWID,
                             IF(o.FLOWNODEID IS NULL, 0, o.FLOWNODEID) as FLOWNODEID,
                             IF(o.FLOWNODEID IS NULL, '', n.ROLEIDS) as ROLEIDS,
                             IF(o.FLOWNODEID IS NULL, '', o.LATESTNODEMSG) as LATESTNODEMSG,
                             IF(o.BIZGUID IS NULL, t.GUID, o.BIZGUID) as BIZGUID,
                             IF(o.BIZID IS NULL, t.ID, o.BIZID) AS BIZID,
                               IF(o.BIZSTATUS IS NULL, 1, o.BIZSTATUS) AS BIZSTATUS,
                                IF(o.NEXTSN IS NULL, 1, o.NEXTSN) AS NEXTSN,
                                 IF(o.BIZSTATUS IS NULL, '未提交', IF(o.BIZSTATUS > 1, n.OK_TEXT, RE_TEXT)) AS BIZSTATUS_TXT,
                                       IF(n.SN IS NULL, 0, n.SN) AS CURRFLOWNODESN
                            from #tablecode# t
                            left
                            join fw_flowcurrent o
                            on t.guid = o.BIZGUID and o.flowid = #flowid#
                            left join fw_flownode n
                            on o.FLOWNODEID = n.ID and n.flowid = #flowid#";
                        // #viewname# and #flowid# are filled in now, but #tablecode# stays until
                        // the report and its table have been found below.
                        flowViewSql = flowViewSql.Replace("#viewname#", "v_" + fw_flow_obj.CODE);
                        flowViewSql = flowViewSql.Replace("#flowid#", fw_flow_obj.ID.ToInt().ToString());
                        // A missing report or table only marks execResult as failed. The flow row
                        // saved above is not rolled back, so the caller gets an error for a flow
                        // that was in fact stored.
                        Rpt_report rptReportObj = _fDbContext.Rpt_report.Fetch(fw_flow_obj.REPORTID.ToInt());
                        if (rptReportObj == null)
                        {
                            execResult.Success = false;
                            execResult.ResultString = "未找到关联的报表！";
                        }
                        else
                        {
                            Tbl_table tableObj = _fDbContext.Tbl_table.Fetch(rptReportObj.TABLEID.ToInt());
                            if (tableObj == null)
                            {
                                execResult.Success = false;
                                execResult.ResultString = "未找到关联的数据表！";
                            }
                            else
                            {
                                flowViewSql = flowViewSql.Replace("#tablecode#", tableObj.CODE);
                                // DROP and CREATE go together in one batch, so each save replaces
                                // the view with one built from the current CODE, flow id and
                                // table.
                                execResult = _fDbContext.FetchBaseDbLogic().ExecuteSQLWithResult(flowViewSql);
                            }
                           
                        }
                        
                    }

                }

                // The outcome is the view step's result when it ran, otherwise the save's result.
                // Data holds the flow id only on success.
                result.Success = execResult.Success;
                result.ErrorString = execResult.ResultString;
                if (execResult.Success)
                {
                    result.Success = execResult.Success;
                    result.ErrorString = execResult.ResultString;
                    result.Data = new List<Int32>();
                    result.Data.Add(fw_flow_obj.ID.ToInt());
                }
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }

            return result;
        }
        /// <summary>
        /// Loads a single flow by id. When it has a report, the report is returned in MSG as
        /// id#name, for example "12#Sales", for the caller to split.
        /// </summary>
        public Result<Fw_flow> FetchFlow(FetchFlowDto dto)
        {
            Result<Fw_flow> result = new Result<Fw_flow>();

            try
            {
                string flowID = dto.ID;
                if (String.IsNullOrEmpty(flowID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                Int32 _Id = flowID.ToInt();
                Fw_flow fw_flow_obj = _fDbContext.Fw_flow.Fetch(_Id);
                if (fw_flow_obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                //查找视图信息
                if (fw_flow_obj.REPORTID > 0)
                {
                    // A report id that no longer resolves leaves MSG unset and still returns the
                    // flow with Success true.
                    Rpt_report rptReportObj = _fDbContext.Rpt_report.Fetch(fw_flow_obj.REPORTID.ToInt());
                    if (rptReportObj != null)
                    {
                        result.MSG = rptReportObj.ID.ToInt() + "#" + rptReportObj.NAME;
                    }
                }
               
                result.Success = true;
                result.Data = new List<Fw_flow>();
                result.Data.Add(fw_flow_obj);

            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }

            return result;
        }

        /// <summary>
        /// Deletes a flow only when the caller created it. Its nodes, history and view are not
        /// touched here.
        /// </summary>
        public Result DelFlow(DelFlowDto dto)
        {
            Result result = new Result();

            try
            {
                string flowID = dto.ID;
                if (String.IsNullOrEmpty(flowID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                Int32 _Id = flowID.ToInt();
                Fw_flow fw_flow_obj = _fDbContext.Fw_flow.Fetch(_Id);
                if (fw_flow_obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                // A flow owned by another user returns the same "未找到" text as a missing one.
                if (fw_flow_obj.USERID != _currentUserService.GetCurrentUserID())
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }


                ExecuteResult execResult = _fDbContext.Fw_flow.Delete(_Id);
                result.Success = execResult.Success;
                result.ErrorString = execResult.ResultString;

            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }

            return result;
        }

        /// <summary>
        /// Pages the nodes of one flow, PID being the flow id. It keeps only nodes whose USERID is
        /// the current user.
        /// </summary>
        public Result<Fw_flownode> FetchFlowNodeList(FetchFlowNodeListDto dto)
        {
            Result<Fw_flownode> result = new Result<Fw_flownode>();
            try
            {
                string orderby = dto.ORDERBY;
                string orderType = dto.ORDERTYPE;
                string pageindex = dto.PAGEINDEX;
               
                string pid = dto.PID;
                if (String.IsNullOrEmpty(pid))
                {
                    result.Success = false;
                    result.ErrorString = "pid空！";
                    return result;
                }

                Fdb.Model.PagedQuery query = new Fdb.Model.PagedQuery();
                query.IdField = "ID";
                query.PageIndex = String.IsNullOrEmpty(pageindex) ? 1 : pageindex.ToInt();
                // ORDERBY "1" sorts by NAME and "2" by SN; without ORDERBY, nodes come in SN
                // order, which is their approval order.
                if (!String.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            query.SortClause = "NAME ";
                            break;
                        case "2":
                            query.SortClause = "SN ";
                            break;
                    }
                    query.SortClause += (orderType == "0" ? "desc" : "asc");
                }
                else
                {
                    query.SortClause = "SN asc";
                }

                Fw_flownode fw_flownode_obj = new Fw_flownode();
                fw_flownode_obj.FLOWID = pid.ToInt();
                fw_flownode_obj.USERID = _currentUserService.GetCurrentUserID();

                // Uses the shared _PageSize, which may still hold 5 from an earlier FetchFlowList
                // call on this instance.
                query.PageSize = _PageSize;

                result.Data = _fDbContext.Fw_flownode.FetchPageList(fw_flownode_obj, query);
                result.Success = true;
                result.Total = _fDbContext.Fw_flownode.FetchCount(fw_flownode_obj, query);
                result.PageSize = _PageSize;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }
            return result;
        }

        /// <summary>
        /// Creates or updates one node of a flow. SN is the node's position in the approval order,
        /// and Process and FetchProcessNode move records from SN to SN.
        /// </summary>
        public Result<Int32> AddFlowNode(AddFlowNodeDto dto)
        {
            Result<Int32> result = new Result<Int32>();
            try
            {
                string id = dto.ID;
                string name = dto.NAME;
                string sn = dto.SN;
                string roles = dto.ROLES;
                string okMsg = dto.OKMSG;
                string reMsg = dto.REMSG;
                string notes = dto.NOTE;
                string fatherID = dto.PID;
                if (String.IsNullOrEmpty(name))
                {
                    result.Success = false;
                    result.ErrorString = "请输入节点名称!";
                    return result;
                }
                if (String.IsNullOrEmpty(sn))
                {
                    result.Success = false;
                    result.ErrorString = "请输入节点序列号!";
                    return result;
                }
                Fw_flownode fw_flownode_obj = new Fw_flownode();
                // On edit the node is reloaded, so its FLOWID comes from the stored row and PID is
                // ignored.
                if (!String.IsNullOrEmpty(id))
                {
                    fw_flownode_obj.ID = id.ToInt();
                    fw_flownode_obj = _fDbContext.Fw_flownode.Fetch(new Fw_flownode() { ID = fw_flownode_obj.ID });
                    if (fw_flownode_obj == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                }
                else
                {
                    // A new node must name its flow through PID.
                    if (String.IsNullOrEmpty(fatherID))
                    {
                        result.Success = false;
                        result.ErrorString = "未选择流程!";
                        return result;
                    }
                    fw_flownode_obj.FLOWID = fatherID.ToInt();
                }
                // Both paths check that the flow exists before anything is written.
                Fw_flow flowObj = _fDbContext.Fw_flow.Fetch(fw_flownode_obj.FLOWID.ToInt());
                if(flowObj == null)
                {
                    result.Success = false;
                    result.ErrorString = "流程不存在!";
                    return result;
                }
                fw_flownode_obj.NAME = name;
                // Convert.ToInt32 throws on text that is not a number, and the catch below turns
                // that into ErrorString.
                fw_flownode_obj.SN = Convert.ToInt32( sn);
                fw_flownode_obj.ROLEIDS = roles;
                fw_flownode_obj.OK_TEXT = okMsg;
                fw_flownode_obj.RE_TEXT = reMsg;
                fw_flownode_obj.NOTE = notes;
           
                fw_flownode_obj.USERID = _currentUserService.GetCurrentUserID();
                fw_flownode_obj.EDITTIME = DateTime.Now;

                ExecuteResult execResult = new ExecuteResult();
                if (fw_flownode_obj.ID > 0)
                {
                    execResult = _fDbContext.Fw_flownode.Update(fw_flownode_obj);
                }
                else
                {
                    fw_flownode_obj.ADDTIME = DateTime.Now;
                    fw_flownode_obj.GUID = Guid.NewGuid().ToString();
                    execResult = _fDbContext.Fw_flownode.Insert(fw_flownode_obj);
                    // The id is copied only when the insert succeeds, so Data is not filled from a
                    // failed insert.
                    if (execResult.Success)
                    {
                        fw_flownode_obj.ID = execResult.ID;
                    }
                }
                result.Success = execResult.Success;
                result.ErrorString = execResult.ResultString;
                if (execResult.Success)
                {
                    result.Data = new List<Int32>();
                    result.Data.Add(fw_flownode_obj.ID.ToInt());
                }
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }

            return result;
        }
        /// <summary>
        /// Loads a node and, when it has roles, adds the role names to ROLEIDS for display.
        /// </summary>
        public Result<Fw_flownode> FetchFlowNode(FetchFlowNodeDto dto)
        {
            Result<Fw_flownode> result = new Result<Fw_flownode>();

            try
            {
                string id = dto.ID;

                if (String.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                Int32 _Id = id.ToInt();
                Fw_flownode fw_flownode_obj = _fDbContext.Fw_flownode.Fetch(_Id);
                if (fw_flownode_obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                //ROLEIDS
                if (!String.IsNullOrEmpty(fw_flownode_obj.ROLEIDS))
                {
                    String rolenames = "";
                    // ROLEIDS is a comma-separated list of ids. Ids with no matching role are left
                    // out of the names, so the two lists can differ in length.
                    foreach (string roleid in fw_flownode_obj.ROLEIDS.Split(','))
                    {
                        Org_role org_role_obj = _fDbContext.Org_role.Fetch(roleid.ToInt());
                        if (org_role_obj != null)
                        {
                            if (!String.IsNullOrEmpty(rolenames))
                            {
                                rolenames += ",";
                            }
                            rolenames += org_role_obj.NAME;
                        }
                        
                    }
                    if (!String.IsNullOrEmpty(rolenames))
                    {
                        // The returned ROLEIDS becomes ids#names, for example "1,3#Admin,Audit".
                        // The stored row is not changed because nothing is saved here.
                        fw_flownode_obj.ROLEIDS = fw_flownode_obj.ROLEIDS + "#" + rolenames;
                    }
                }
               
                result.Success = true;
                result.Data = new List<Fw_flownode>();
                result.Data.Add(fw_flownode_obj);

                return result;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
                return result;
            }

        }

        /// <summary>
        /// Deletes a node only when the caller owns the flow the node belongs to.
        /// </summary>
        public Result DelFlowNode(DelFlowNodeDto dto)
        {
            Result result = new Result();

            try
            {
                string id = dto.ID;
                if (String.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                Int32 _Id = id.ToInt();
                Fw_flownode fw_flownode_obj = _fDbContext.Fw_flownode.Fetch(_Id);

                if (fw_flownode_obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                //权限验证(看是否是当前流程的创建者)
                Fw_flow fw_flow_obj = _fDbContext.Fw_flow.Fetch(fw_flownode_obj.FLOWID.ToInt());
                if (fw_flow_obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到流程！";
                    return result;
                }

                // Ownership comes from the parent flow's USERID, not the node's own, and a
                // mismatch reuses the not-found message.
                if (fw_flow_obj.USERID != _currentUserService.GetCurrentUserID())
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
            
                ExecuteResult execResult = _fDbContext.Fw_flownode.Delete(_Id);
                result.Success = execResult.Success;
                result.ErrorString = execResult.ResultString;

            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }

            return result;
        }


        /// <summary>
        /// Returns, for one business record, the per-node status list and the full action history,
        /// which together draw its flow chart.
        /// </summary>
        public Result<FlowChartDS> FetchFlowChartDS(FetchFlowChartDSDto dto)
        {
            Result<FlowChartDS> result = new Result<FlowChartDS>();

            
            try
            {
                string rptID = dto.RPTID;
                string bizID = dto.ID;

                if (String.IsNullOrEmpty(rptID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 rptid！";
                    return result;
                }
                int intRptID = rptID.ToInt();

                if (String.IsNullOrEmpty(bizID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 id！";
                    return result;
                }
                int intBizID = bizID.ToInt();

                // The flow is found by its report id, so a record is identified by RPTID plus its
                // BIZID in the report's table.
                Fw_flow fw_flow_obj = _fDbContext.Fw_flow.Fetch(new Fw_flow() { REPORTID = intRptID});
                if (fw_flow_obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "无 flow！";
                    return result;
                }

                result.Data = new List<FlowChartDS>();
                FlowChartDS obj = new FlowChartDS();
                // REALDS has one entry per node in SN order with its latest action; HISTORYDS
                // lists every action, newest first.
                obj.REALDS = FetchRealFlowNodeList(fw_flow_obj.ID.ToInt(), intBizID);
                obj.HISTORYDS = FetchHistoryFlowNodeList(fw_flow_obj.ID.ToInt(), intBizID);
                result.Data.Add(obj);

                result.Success = true;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }

            return result;


        }

        /// <summary>
        /// Starts the approval of one record: it records a "提交" action with status 1 and lets
        /// Process move the record to its first node.
        /// </summary>
        public Result Submit(FlowSubmitDto dto)
        {
            Result result = new Result();

            try
            {
                string rptID = dto.RPTID;
                string bizID = dto.ID;

                if (String.IsNullOrEmpty(rptID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 rptid！";
                    return result;
                }
                int intRptID = rptID.ToInt();

                if (String.IsNullOrEmpty(bizID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 id！";
                    return result;
                }
                int intBizID = bizID.ToInt();

                Fw_flow fw_flow_obj = _fDbContext.Fw_flow.Fetch(new Fw_flow() { REPORTID = intRptID });
                if (fw_flow_obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "无 flow！";
                    return result;
                }
                Fw_flowhistory fw_flowhistory_obj = new Fw_flowhistory();
                fw_flowhistory_obj.BIZID = intBizID;
                // The GUID is read from the flow's view, which falls back to the table row's own
                // GUID before the record has a fw_flowcurrent row.
                fw_flowhistory_obj.BIZGUID = FetchBIZGUID("v_" +fw_flow_obj.CODE, intBizID);
                fw_flowhistory_obj.FLOWID = fw_flow_obj.ID.ToInt();

                // Any status other than 0 counts as going forward in Process, and on a new record
                // FetchProcessNode picks SN 1, so the record reaches BIZSTATUS 2.
                fw_flowhistory_obj.BIZSTATUS = 1;
                fw_flowhistory_obj.OPINION = "提交";
                ExecuteResult execResult = Process(fw_flowhistory_obj);

                result.Success = execResult.Success;
                result.ErrorString = execResult.ResultString;
                return result;

            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Withdraws a submission while it is still in status 2, meaning submitted but not yet
        /// approved past the first node.
        /// </summary>
        public Result Cancel(FlowCancelDto dto)
        {
            Result result = new Result();

            try
            {
                string rptID = dto.RPTID;
                if (String.IsNullOrEmpty(rptID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 rptid！";
                    return result;
                }
                int intRptID = rptID.ToInt();

                string bizID = dto.ID;
                if (String.IsNullOrEmpty(bizID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 id！";
                    return result;
                }
                int intBizID = bizID.ToInt();

                Fw_flow fw_flow_obj = _fDbContext.Fw_flow.Fetch(new Fw_flow() { REPORTID = intRptID });
                if (fw_flow_obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "无 flow！";
                    return result;
                }
                // FetchFlowCurrent never returns null. A record that was never submitted gets a
                // default with BIZSTATUS 1, fails the check below, and nothing is written.
                Fw_flowcurrent fw_flowcurrent_obj = FetchFlowCurrent(fw_flow_obj.ID.ToInt(),intBizID);

                // Statuses 0, 1, 3 and 4 are all refused with the same message, so a withdraw is
                // only possible before the second node has acted.
                if (fw_flowcurrent_obj.BIZSTATUS != 2)
                {
                    result.Success = false;
                    result.ErrorString = "审核中的数据无法回撤！";
                    return result;
                }
                // Int32.MinValue and FLOWNODEID 0 are written to the existing row instead of
                // deleting it, and the row keeps its NEXTSN.
                fw_flowcurrent_obj.BIZSTATUS = Int32.MinValue;
                fw_flowcurrent_obj.FLOWNODEID = 0;
                fw_flowcurrent_obj.LATESTNODEMSG = "取消提交";
                fw_flowcurrent_obj.EDITTIME = DateTime.Now;
                fw_flowcurrent_obj.EDITUSERID = _currentUserService.GetCurrentUserID();
                ExecuteResult execResult = _fDbContext.Fw_flowcurrent.Update(fw_flowcurrent_obj);
            

                result.Success = execResult.Success;
                result.ErrorString = execResult.ResultString;

            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }

            return result;
        }

        /// <summary>
        /// Records an approval or rejection for one record, or for every record waiting on the
        /// caller's roles when ONEKEY_AUDIT is "true".
        /// </summary>
        public Result Handle(FlowHandleDto dto)
        {
            Result result = new Result();
            try
            {
                string rptID = dto.RPTID;
                if (String.IsNullOrEmpty(rptID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 rptid！";
                    return result;
                }
                int intRptID = rptID.ToInt();

                string auditAll = dto.ONEKEY_AUDIT;

                string bizID = dto.ID;
                // In one-key mode no id is read and -1 stays. The batch Process then ignores this
                // value and picks records from the view instead.
                int intBizID = -1;
                if (auditAll != "true")
                {
                    if (String.IsNullOrEmpty(bizID))
                    {
                        result.Success = false;
                        result.ErrorString = "缺少参数 id！";
                        return result;
                    }
                    intBizID = bizID.ToInt();
                }
                
                string bizStatus = dto.STATUS;
                if (String.IsNullOrEmpty(bizStatus))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 STATUS！";
                    return result;
                }
                // STATUS 0 is a rejection in Process; any other number moves the record forward.
                int intBizStatus = bizStatus.ToInt();

                string opinion = dto.OPINION;
                if (String.IsNullOrEmpty(opinion))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 opinion！";
                    return result;
                }
                string affixGuid = dto.AFFIXGUID;

                Fw_flow fw_flow_obj = _fDbContext.Fw_flow.Fetch(new Fw_flow() { REPORTID = intRptID});
                if (fw_flow_obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "无 flow！";
                    return result;
                }
                Fw_flowhistory fw_flowhistory_obj = new Fw_flowhistory();
                fw_flowhistory_obj.BIZID = intBizID;
                fw_flowhistory_obj.BIZGUID = FetchBIZGUID("v_" + fw_flow_obj.CODE, intBizID);
                fw_flowhistory_obj.FLOWID = fw_flow_obj.ID.ToInt();
                fw_flowhistory_obj.BIZSTATUS = intBizStatus;
                fw_flowhistory_obj.OPINION = opinion;
                fw_flowhistory_obj.AFFIXGUID = affixGuid;
                ExecuteResult execResult = new ExecuteResult();

                // For a single record, the view is asked whether that record is waiting for one of
                // the caller's roles. Only a result of 1 lets the action go on.
                if(auditAll != "true")
                {
                    //单条审批也只处理等待当前用户角色审批的数据
                    if (_fDbContext.FetchBaseDbLogic().FetchDataObject("select IS_WAIT_FOR_AUDIT('" + _currentUserService.GetCurrentUserRoleIDS() + "',flowid,currflownodesn,nextsn,bizstatus) from v_" + fw_flow_obj.CODE + " where BIZID=" + intBizID).ToInt() != 1)
                    {
                        result.Success = false;
                        result.ErrorString = "无权！";
                        return result;
                    }
                    // The history entry carries the opinion and attachment GUID, and Process
                    // stores it after updating the record's current state.
                    execResult = Process(fw_flowhistory_obj);
                }
                else
                {
                    // An empty where means the batch method filters only by the caller's roles.
                    execResult = Process(fw_flowhistory_obj, string.Empty); //技术人员的情况下，传来的where肯定为空
                }

                result.Success = execResult.Success;
                result.ErrorString = execResult.ResultString;
                return result;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
                return result;
            }
        }

        #region process 

        /***************
         * desc: 对fw_flowcurrent 表进行提交数据
         *          然后增加 fw_flowhistory 的历史记录
         *******/
        public ExecuteResult Process(Fw_flowhistory fw_flowhistory_obj)
        {
            // Moves one record one step. It loads or creates the fw_flowcurrent row, picks the
            // node that is acting now, sets the new status, saves the row, and only then inserts
            // the history entry.
            ExecuteResult result = new ExecuteResult();

            // A missing row comes back as a new default with ID 0, so the save below inserts it.
            Fw_flowcurrent fw_flowcurrent_obj = FetchFlowCurrent(fw_flowhistory_obj.FLOWID.ToInt(), fw_flowhistory_obj.BIZID.ToInt());
            if (fw_flowcurrent_obj == null)
            {
                result.Success = false;
                result.ResultString = "current信息缺失";
                return result;
            }
            // Null means the node the current state points to, or the next one, has no fw_flownode
            // row, so nothing is written.
            Fw_flownode fw_flownode_obj = FetchProcessNode(fw_flowcurrent_obj);
            if (fw_flownode_obj == null)
            {
                result.Success = false;
                result.ResultString = "flownode信息缺失";
                return result;
            }
            
            // The current row is bound to the node that just acted; FetchProcessNode uses this
            // FLOWNODEID next time to find the following node.
            fw_flowcurrent_obj.BIZID = fw_flowhistory_obj.BIZID;
            fw_flowcurrent_obj.BIZGUID = fw_flowhistory_obj.BIZGUID;
            fw_flowcurrent_obj.FLOWID = fw_flownode_obj.FLOWID.ToInt();
           
            fw_flowcurrent_obj.FLOWNODEID = fw_flownode_obj.ID.ToInt();

            // Worked trace for a flow with nodes SN 1 to 3. Submit acts at SN 1, giving status 2
            // and NEXTSN 2. The SN 2 approval gives status 3 and NEXTSN 3. The SN 3 approval gives
            // status 4. A rejection at SN 3 sets status 0 and leaves NEXTSN at 3, so after
            // resubmitting, FetchProcessNode jumps straight back to SN 3.
            if (fw_flowhistory_obj.BIZSTATUS == 0)      //不同意，那么BIZSTATUS 为0，下一步的步骤变成重新提交的步骤
            {
                fw_flowcurrent_obj.BIZSTATUS = 0;
            }
            else if (fw_flownode_obj.SN < FetchMaxSN(fw_flownode_obj.FLOWID.ToInt()))
            {
                // NEXTSN is only raised from 1. After a rejection it keeps its old value, which is
                // how a resubmitted record returns to the node that rejected it.
                if(fw_flownode_obj.SN == 1)
                {
                    //流程刚开始走
                    fw_flowcurrent_obj.BIZSTATUS = 2;
                    if(fw_flowcurrent_obj.NEXTSN == 1)
                    {
                        fw_flowcurrent_obj.NEXTSN = 2;
                    }
                }
                else
                {
                    // Intermediate nodes move NEXTSN forward by one from its stored value, not
                    // from the node's SN.
                    fw_flowcurrent_obj.BIZSTATUS = 3;
                    fw_flowcurrent_obj.NEXTSN = fw_flowcurrent_obj.NEXTSN + 1;
                }
                
            }
            else
            {
                // Reached when the acting node has the highest SN of its flow. With a single-node
                // flow, even the submission lands here.
                fw_flowcurrent_obj.BIZSTATUS = 4;   //技术上的全通过的绿色
            }
            // The message names the caller and says "提交" when the acting node is SN 1 and "审批" for
            // any later node.
            fw_flowcurrent_obj.LATESTNODEMSG = _currentUserService.GetCurrentUserName() + (fw_flownode_obj.SN == 1 ? "提交" : "审批");

            // A positive ID means the row already exists. New rows also get ADD fields and a GUID.
            if (fw_flowcurrent_obj.ID > 0)
            {
                fw_flowcurrent_obj.EDITTIME = DateTime.Now;
                fw_flowcurrent_obj.EDITUSERID = _currentUserService.GetCurrentUserID();
                result = _fDbContext.Fw_flowcurrent.Update(fw_flowcurrent_obj);
               
            }
            else
            {
                fw_flowcurrent_obj.ADDTIME = DateTime.Now;
                fw_flowcurrent_obj.ADDUSERID = _currentUserService.GetCurrentUserID();
                fw_flowcurrent_obj.EDITTIME = DateTime.Now;
                fw_flowcurrent_obj.EDITUSERID = _currentUserService.GetCurrentUserID();
                fw_flowcurrent_obj.GUID = Guid.NewGuid().ToString();
                result = _fDbContext.Fw_flowcurrent.Insert(fw_flowcurrent_obj);
                
            }

            // The history row is written only after the current state has been saved, so a failed
            // update leaves no history entry. Its FLOWID and FLOWNODEID come from the node that
            // acted.
            if (result.Success)
            {
                //插入到历史表中去
                fw_flowhistory_obj.FLOWID = fw_flownode_obj.FLOWID.ToInt();
                fw_flowhistory_obj.FLOWNODEID = fw_flownode_obj.ID.ToInt();
                fw_flowhistory_obj.GUID = Guid.NewGuid().ToString();
                fw_flowhistory_obj.ADDUSERID = _currentUserService.GetCurrentUserID();
                fw_flowhistory_obj.ADDTIME = DateTime.Now;
                result = _fDbContext.Fw_flowhistory.Insert(fw_flowhistory_obj);

            }
            return result;
        }
        /************
         * desc: 批量通过，就需要传入条件了
         */
        public ExecuteResult Process(Fw_flowhistory fw_flowhistory_obj, string where)
        {
            // Batch form: it finds the matching records in the flow's view and runs the
            // single-record Process on each of them.
            ExecuteResult result = new ExecuteResult();

            // A positive BIZID replaces the where argument completely and targets just that
            // record.
            if (fw_flowhistory_obj.BIZID > 0)
            {
                where = " BIZID=" + fw_flowhistory_obj.BIZID.ToString();
            }
            else
            {
                // Without a record id, the caller's condition is joined with a role filter, so
                // only records waiting for the caller's roles are picked.
                if (!String.IsNullOrEmpty(where))
                {
                    where += " and ";
                }
                //根据角色查找它是否需要审批进入的流程
                where += "IS_WAIT_FOR_AUDIT('" + _currentUserService.GetCurrentUserRoleIDS() + "',flowid,currflownodesn,nextsn,bizstatus)=1";
            }
            // The flow is loaded again to get CODE, which names the view to query.
            Fw_flow fw_flow_obj = _fDbContext.Fw_flow.Fetch(new Fw_flow() { ID = fw_flowhistory_obj.FLOWID.ToInt() });
            if (fw_flow_obj == null)
            {
                result.Success = false;
                result.ResultString = "无 flowid";
                return result;
            }
            // The where text becomes part of the SQL, so it must be a valid condition on the
            // view's columns.
            string sql = "select * from v_" + fw_flow_obj.CODE + " where " + where;
            // Each row gives its own BIZID and BIZGUID, while opinion, status and attachment GUID
            // are copied from the template to every record.
            foreach (DataRow readDr in _fDbContext.FetchBaseDbLogic().FetchDataTable(sql).Rows)
            {
                Fw_flowhistory fw_flowhistory_obj2 = new Fw_flowhistory()
                {
                    BIZID = Convert.ToInt32(readDr["BIZID"]),
                    BIZGUID = readDr["BIZGUID"] == null ? "" : readDr["BIZGUID"].ToString(),
                    FLOWID = fw_flowhistory_obj.FLOWID,
                    OPINION = fw_flowhistory_obj.OPINION,
                    BIZSTATUS = fw_flowhistory_obj.BIZSTATUS,
                    AFFIXGUID = fw_flowhistory_obj.AFFIXGUID
                };
                // The loop stops at the first failure. Records processed before it stay changed
                // and keep their history rows.
                result = Process(fw_flowhistory_obj2);
                if (!result.Success)
                {
                    return result;
                }
            }
            // With no matching rows the loop never runs and the call still reports success.
            result.Success = true;
            return result;
        }
        //取得某流程最大的SN
        public int FetchMaxSN(int flowid)
        {
            // Returns the highest SN among the flow's nodes, or 0 when the flow has none.
            string sql = "select max(SN) from Fw_flownode where flowid=" + flowid.ToString();
            Object obj = _fDbContext.Fw_flownode.FetchDataObject(sql);
            // MAX over no rows gives a database NULL, which arrives as DBNull. Its ToString is
            // empty, so this check returns 0 instead of failing in Convert.
            if (obj != null && !String.IsNullOrEmpty(obj.ToString()))
            {
                return Convert.ToInt32(obj);
            }
            return 0;
        }
        /// <summary>
        /// Returns the stored fw_flowcurrent row for a flow and record, or an unsaved default with
        /// ID 0 that callers can insert.
        /// </summary>
        public Fw_flowcurrent FetchFlowCurrent(int flowid, int bizid)
        {
            string sql = "select * from Fw_flowcurrent where FLOWID=" + flowid.ToString() + " and BIZID=" + bizid.ToString();
            Fw_flowcurrent fw_flowcurrent_obj = _fDbContext.Fw_flowcurrent.Fetch(sql);
            // The default state BIZSTATUS 1 and NEXTSN 1 matches what the flow view shows for a
            // record with no fw_flowcurrent row.
            if (fw_flowcurrent_obj == null)
            {
                fw_flowcurrent_obj = new Fw_flowcurrent()
                {
                    FLOWID = flowid,
                    BIZID = bizid,
                    BIZSTATUS = 1,
                    NEXTSN = 1      // 对应是fw_flownode的
                };
                return fw_flowcurrent_obj;
            }
            else
            {
                // A stored row with a null status is treated as 1, so FetchProcessNode starts it
                // again at SN 1.
                if (!fw_flowcurrent_obj.BIZSTATUS.HasValue)
                {
                    fw_flowcurrent_obj.BIZSTATUS = 1;
                }
            }
            return fw_flowcurrent_obj;
        }

        /// <summary>
        /// Chooses the node that acts now. A record with status 1 or lower, or null, starts at SN
        /// 1; otherwise it goes to the node after the stored FLOWNODEID, or further when NEXTSN is
        /// higher.
        /// </summary>
        public Fw_flownode FetchProcessNode(Fw_flowcurrent fw_flowcurrent)
        {
            Fw_flownode fw_flownode_obj = new Fw_flownode();
            int sn = 1;
            // Status 0 after a rejection also falls through to SN 1, so the next action is a
            // resubmission.
            if (fw_flowcurrent.BIZSTATUS > 1)
            {
                fw_flownode_obj = _fDbContext.Fw_flownode.Fetch(fw_flowcurrent.FLOWNODEID.ToInt());
                if (fw_flownode_obj == null)
                {
                    return null;
                }
                int maxSN = FetchMaxSN(fw_flowcurrent.FLOWID.ToInt());
                // At the last node the SN stays the same, so a record already at status 4 would be
                // handled by the last node again.
                if (maxSN == fw_flownode_obj.SN.ToInt())
                {
                    sn = maxSN;
                }
                else
                {
                    sn = fw_flownode_obj.SN.ToInt() + 1;
                    // After a resubmission the stored node is SN 1, so sn would be 2, but a NEXTSN
                    // of 3 raises it to 3 and skips nodes that had already approved.
                    if (fw_flowcurrent.NEXTSN > sn)
                    {
                        sn = fw_flowcurrent.NEXTSN.ToInt();
                    }
                }
            }
            // The node is looked up by flow and SN; a missing SN returns null, which Process
            // reports as missing node information.
            fw_flownode_obj = _fDbContext.Fw_flownode.Fetch(new Fw_flownode() { FLOWID = fw_flowcurrent.FLOWID.ToInt(), SN = sn });

            return fw_flownode_obj;
        }

        /*************
         * desc:  取到数据表对应的业务GUID
         */
        public string FetchBIZGUID(string flowview, int bizid)
        {
            // Reads BIZGUID for one record from the given view, which holds the table row's GUID
            // until a fw_flowcurrent row supplies its own.
            string sql = @"select BIZGUID from " + flowview + " where BIZID=" + bizid.ToString();
            Object obj = _fDbContext.FetchBaseDbLogic().FetchDataObject(sql);
            // A null result becomes an empty string, so a record missing from the view gets an
            // empty BIZGUID instead of an exception.
            if (obj == null)
            {
                return String.Empty;
            }
            return obj.ToString();
        }
        #endregion
        #region 流程状态相关
        /// <summary>
        /// Builds one FlowNode per node of the flow in SN order, each with the latest action on
        /// that node for the record.
        /// </summary>
        public List<FlowNode> FetchRealFlowNodeList(int flowid, int bizid)
        {
            List<FlowNode> result = new List<FlowNode>();
            List<Fw_flownode> queryList = _fDbContext.Fw_flownode.FetchList(new Fw_flownode() { FLOWID = flowid });
            foreach (var query in queryList.OrderBy(p=>p.SN.ToInt()).ToList())
            {
                FlowNode obj = new FlowNode();
                 obj.NODENAME = query.NAME;
                // History is ordered newest first, so when Fetch takes the first row, the latest
                // action is the one shown.
                Fw_flowhistory history_obj = _fDbContext.Fw_flowhistory.Fetch("select * from Fw_flowhistory where flowid=" + flowid.ToString() + " and flownodeid=" + query.ID.ToInt().ToString() + " and BIZID=" + bizid.ToString() + " order by AddTime desc");
                if (history_obj == null)
                {
                    // -1 marks a node with no action for this record. Other values are the
                    // BIZSTATUS stored on the history row.
                    obj.STATUS = -1;
                }
                else
                {
                    Org_user user_obj = _fDbContext.Org_user.Fetch(new Org_user() { ID = history_obj.ADDUSERID.ToInt() });
                    if (user_obj != null)
                    {
                        obj.ACTORNAME = user_obj.CNNAME;
                    }
                    obj.STATUS = history_obj.BIZSTATUS.ToInt();
                    obj.OPINION = history_obj.OPINION;
                    obj.ACTTIME = history_obj.ADDTIME;
                }
                result.Add(obj);
            }
            return result;
        }
        //查找一个单据的历史记录
        public List<FlowNode> FetchHistoryFlowNodeList(int flowid, int bizid)
        {
            List<FlowNode> result = new List<FlowNode>();
            // Every action on the record, newest first. Rows from earlier rounds before a
            // rejection are included too.
            List<Fw_flowhistory> queryList = _fDbContext.Fw_flowhistory.FetchList("select * from Fw_flowhistory where flowid=" + flowid.ToString() + " and bizid=" + bizid.ToString() + " order by AddTime desc");
            foreach (Fw_flowhistory query in queryList)
            {
                FlowNode obj = new FlowNode();
                // A deleted node or user leaves NODENAME or ACTORNAME unset instead of dropping
                // the entry.
                Fw_flownode fw_flownode_obj = _fDbContext.Fw_flownode.Fetch(new Fw_flownode() { ID = query.FLOWNODEID.ToInt() });
                if (fw_flownode_obj != null)
                {
                    obj.NODENAME = fw_flownode_obj.NAME;
                }
                Org_user user_obj = _fDbContext.Org_user.Fetch(new Org_user() { ID = query.ADDUSERID.ToInt() });
                if (user_obj != null)
                {
                    obj.ACTORNAME = user_obj.CNNAME;
                }
                obj.STATUS = query.BIZSTATUS.ToInt();
                obj.OPINION = query.OPINION;
                obj.ACTTIME = query.ADDTIME;
                obj.KEYS = new List<Key>();
                //附件
                if (!String.IsNullOrEmpty(query.AFFIXGUID))
                {
                    // Attachments are linked through the AFFIXGUID saved with the action. In batch
                    // mode, every record shares the same GUID and so shows the same files.
                    List<Ot_Affix> alAffix = _fDbContext.Ot_Affix.FetchList(new Ot_Affix() { AFFIXGUID = query.AFFIXGUID });
                    if (alAffix.Count > 0)
                    {
                        foreach (Ot_Affix affix in alAffix)
                        {
                            Key key = new Key();
                            // Name carries the stored name and the original name joined by #. Type
                            // is the original name's extension with its dot, such as ".pdf".
                            key.Name = affix.CURNAME + "#" + affix.ORINAME;
                            key.Code = affix.ID.ToInt().ToString();
                            key.Type = Path.GetExtension(affix.ORINAME);
                            obj.KEYS.Add(key);
                        }
                    }
                }
                result.Add(obj);
              
            }
            return result;
        }
        #endregion
    }
}
