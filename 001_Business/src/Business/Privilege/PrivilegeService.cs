/*
 * Manages privilege data: resource records (applications, second-level catalogs, third-level menus
 * and type-4 entries linked by PID), roles, the links between them, and checks of what the current
 * user may reach. Public operations catch exceptions and report through a Result object's Success
 * and ErrorString instead of throwing. The current user service supplies the user ID, role ID list
 * and department. These feed the role-resource join queries in FetchAppList and FetchAllResource
 * and the data-scope WHERE fragments. ResourceIsPermit builds one application's permitted menu
 * list from FetchAllResource, then checks button rights using the HTTP Referer. Saving a role
 * replaces all of its role-resource link rows.
 */
using System;
using System.Collections.Generic;
using Business.UtilHelper;
using System.Linq;
using Model;

using Business.PluginHelper;
using Microsoft.AspNetCore.Http;

namespace Business.Privilege
{
    /// <summary>
    /// Holds the database context, the current user service and the HTTP context accessor for all
    /// operations, plus one piece of mutable state, _PageSize, which stays for the life of the
    /// instance.
    /// </summary>
    public class PrivilegeService : IPrivilegeService
    {
        private readonly FDbcontext _fDbContext;
        private readonly ICurrentUserService _currentUserService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Page size for list queries, 15 by default. FetchApplicationList only reads it.
        /// FetchRoleList sets it to 5 when SHOWINBOX is non-empty, and later calls on the same
        /// instance then read that value.
        /// </summary>
        private int _PageSize = 15;
        /// <summary>
        /// Only stores the three dependencies; nothing is queried until a method is called.
        /// </summary>
        public PrivilegeService(FDbcontext fDbContext, ICurrentUserService currentUserService, IHttpContextAccessor httpContextAccessor)
        {
            _fDbContext = fDbContext;
            _currentUserService = currentUserService;
            _httpContextAccessor = httpContextAccessor;

        }
        /// <summary>
        /// Returns one page of application resources for the current user, together with the total
        /// count and the page size used, all taken from the same filter and paging settings.
        /// </summary>
        public Result<Org_resource> FetchApplicationList(FetchApplicationListDto dto)
        {
            Result<Org_resource> rs = new Result<Org_resource>();
            try
            {
                string ORDERBY = dto.ORDERBY;
                string ORDERTYPE = dto.ORDERTYPE;
                string PAGEINDEX = dto.PAGEINDEX;
                string KEYWORD = dto.KEYWORD;
                string SHOWINBOX = dto.SHOWINBOX;



                Fdb.Model.PagedQuery pqy = new Fdb.Model.PagedQuery();
                pqy.IdField = "ID";
                // An empty PAGEINDEX means page 1. Otherwise Convert.ToInt32 throws on non-numeric
                // text, and the catch below turns that into an error result.
                pqy.PageIndex = string.IsNullOrEmpty(PAGEINDEX) ? 1 : Convert.ToInt32(PAGEINDEX);
                if (!string.IsNullOrEmpty(ORDERBY))
                {
                    // Only codes 1, 2 and 3 pick a column, NAME, NOTE or EDITTIME. Each column
                    // carries a trailing space so the direction can be appended directly.
                    switch (ORDERBY)
                    {
                        case "1":
                            pqy.SortClause = "NAME ";
                            break;
                        case "2":
                            pqy.SortClause = "NOTE ";
                            break;
                        case "3":
                            pqy.SortClause = "EDITTIME ";
                            break;
                    }
                    // ORDERTYPE "0" sorts descending; any other value, null included, sorts
                    // ascending. Example: ORDERBY "3" with ORDERTYPE "0" gives "EDITTIME desc".
                    pqy.SortClause += (ORDERTYPE == "0" ? "desc" : "asc");

                }
                else
                {
                    // With no ORDERBY, rows sort by SORT, then NAME, then ID. ID comes last so
                    // rows that tie on the first two keys still have a fixed order between pages.
                    pqy.SortClause = "SORT asc,NAME asc,ID asc";
                }
                /////////// 
                Org_resource sv = new Org_resource();
                // sv acts as the filter passed to both FetchPageList and FetchCount, so the page
                // and the total are computed from the same values. Here it selects application
                // resources only.
                sv.RESOURCETYPE = (int)RESOURCETYPE.APP;
                if (!string.IsNullOrEmpty(KEYWORD))
                {
                    // The keyword is wrapped in % wildcards for both NAME and NOTE. For example,
                    // "abc" becomes "%abc%".
                    sv.NAME = "%" + KEYWORD + "%";
                    sv.NOTE = "%" + KEYWORD + "%";

                }
                // Only the exact, case-sensitive string "true" selects the 5-row box size;
                // anything else uses _PageSize.
                pqy.PageSize = ("true".Equals(SHOWINBOX) ? 5 : _PageSize);


                // The current user's ID is added to the filter before either query runs.
                sv.USERID = _currentUserService.GetCurrentUserID();
                rs.Data = _fDbContext.Org_resource.FetchPageList(sv, pqy);
                rs.Success = true;
                // The total uses the same sv and pqy as the page, so pagers built from Total and
                // PageSize agree with Data.
                rs.Total = _fDbContext.Org_resource.FetchCount(sv, pqy);
                rs.PageSize = pqy.PageSize;

            }
            catch (Exception ex)
            {
                rs.Success = false;
                // ex.ToString() puts the full exception text, stack trace included, into
                // ErrorString.
                rs.ErrorString = ex.ToString();
            }
            return rs;
        }
        /// <summary>
        /// Collects every descendant of pid from an in-memory list into childList and returns that
        /// same list. At each node, all direct children are added before recursing into them.
        /// Example: pid 1 has children 2 and 3, 2 has child 4, and 3 has child 5; the result is
        /// 2,3,4,5. pid itself is never added. PID links must not form a cycle, since no node is
        /// marked as visited.
        /// </summary>
        public List<Org_resource> FetchResourceChildNodeList(long pid, List<Org_resource> orgResourceList, List<Org_resource> childList)
        {
            List<Org_resource> lv = (from p in orgResourceList
                                     where p.PID == pid
                                     select p).ToList();
            childList.AddRange(lv);

            foreach (Org_resource pv in lv)
            {
                // The recursion appends to the shared childList, so the return value of the inner
                // calls is not needed.
                this.FetchResourceChildNodeList(pv.ID, orgResourceList, childList);
            }
            return childList;

        }
        /// <summary>
        /// Builds a flat list of tree nodes: a root node first, then one node per resource carrying
        /// its PID. The client can rebuild the hierarchy from those PIDs. An empty APPID covers all
        /// resources; a given APPID covers only that application's descendants.
        /// </summary>
        public Result<fTreeNode> FetchResourceList(FetchResourceListDto dto)
        {
            Result<fTreeNode> rs = new Result<fTreeNode>();
            string appid = dto.APPID;
            int appidInt = appid.ToInt();
            List<fTreeNode> nodes = new List<fTreeNode>();

            Org_resource sv = new Org_resource();
            fTreeNode node = new fTreeNode();
            try
            {
                // With no APPID, a synthetic root with Id -1, BizID 0 and Type 0 stands for all
                // applications.
                if (string.IsNullOrEmpty(appid))
                {
                    node.Id = -1;
                    node.BizID = 0;
                    node.Type = 0;
                    node.Name = "所有应用";
                    node.PID = 0;
                    node.ParentType = 0;
                    node.Icon = "/images/tree_node_yy.png";
                    nodes.Add(node);
                }
                else
                {
                    // The application is loaded by ID; if it is missing, the method returns an
                    // error and no nodes.
                    Org_resource app = _fDbContext.Org_resource.Fetch(appidInt);

                    if (app == null)
                    {
                        rs.Success = false;
                        rs.ErrorString = "未找到id=" + appidInt + "的记录";
                        return rs;
                    }

                    // The real application becomes the root node, with Type 1 and its own ID as
                    // both Id and BizID.
                    node.Id = appidInt;
                    node.BizID = appidInt;
                    node.Type = 1;
                    node.Name = app.NAME;
                    node.PID = 0;
                    node.ParentType = 0;
                    node.Icon = "/images/tree_node_yy.png";

                    nodes.Add(node);
                }

                // Loads resources with an empty probe object. Narrowing to one application is done
                // in memory below.
                List<Org_resource> lv = _fDbContext.Org_resource.FetchList(sv);
                List<Org_resource> newlv = new List<Org_resource>();
                // A positive app ID keeps only that application's descendants. Because
                // FetchResourceChildNodeList never adds pid itself, the application is not listed
                // twice alongside the root node added above. Otherwise every loaded resource is
                // used.
                if (appidInt > 0)
                {
                    this.FetchResourceChildNodeList(appidInt, lv, newlv);
                }
                else
                {
                    newlv = lv;
                }

                foreach (Org_resource resource in newlv)
                {
                    node = new fTreeNode();
                    // Id and BizID both hold the resource ID. FetchRole matches role links against
                    // BizID to set Checked.
                    node.Id = resource.ID.ToInt();
                    node.BizID = resource.ID.ToInt();
                    node.Type = resource.RESOURCETYPE.ToInt();
                    node.Name = resource.NAME;
                    node.PID = resource.PID.ToInt();
                    node.ParentType = 0;

                    // The icon follows RESOURCETYPE: application, second-level catalog,
                    // third-level menu, or the literal type 4. Any other type gets no icon
                    // assigned.
                    if (resource.RESOURCETYPE == (int)RESOURCETYPE.APP)
                    {
                        node.Icon = "/images/tree_node_yy.png";
                    }
                    else if (resource.RESOURCETYPE == (int)RESOURCETYPE.CATALOGTWO)
                    {
                        node.Icon = "/images/tree_node_lm.png";
                    }
                    else if (resource.RESOURCETYPE == (int)RESOURCETYPE.CATEGORYTOTHREE)
                    {
                        node.Icon = "/images/tree_node_cd.png";
                    }
                    else if (resource.RESOURCETYPE == 4)
                    {
                        node.Icon = "/images/tree_node_an.png";
                    }
                    nodes.Add(node);
                }



                rs.Success = true;
                rs.Data = nodes;
            }
            catch (Exception ex)
            {
                rs.Success = false;
                rs.ErrorString = ex.ToString();
            }
            return rs;
        }

        /// <summary>
        /// Creates or updates a resource. A non-empty ID loads and updates the existing row.
        /// Otherwise a new row is inserted under PID, or under -1 when PID is empty. On success,
        /// Data holds the row's ID.
        /// </summary>
        public Result<int> AddResource(AddResourceDto dto)
        {
            Result<int> rs = new Result<int>();
            try
            {
                string ID = dto.ID;
                string PID = dto.PID;
                string NAME = dto.NAME;
                string RPTID = dto.RPTID;
                string ACTIONID = dto.ACTIONID;
                string TEMPLATENAME = dto.TEMPLATENAME;
                string FUNNAME = dto.FUNNAME;
                string RESTYPE = dto.RESTYPE;
                string ICON = dto.ICON;
                string SORT = dto.SORT;
                string NOTE = dto.NOTE;


                Org_resource sv = new Org_resource();
                // A name is required for both create and update.
                if (string.IsNullOrEmpty(NAME))
                {
                    rs.Success = false;
                    rs.ErrorString = "请输入资源名称!";
                    return rs;
                }
                if (!string.IsNullOrEmpty(ID))
                {
                    sv.ID = ID.ToInt();
                    // sv is replaced by the stored record, so fields not set below keep their
                    // saved values. PID and RESOURCETYPE are never changed on update.
                    sv = _fDbContext.Org_resource.Fetch(new Org_resource() { ID = sv.ID });
                    if (sv == null)
                    {
                        rs.Success = false;
                        rs.ErrorString = "无此ID!";
                        return rs;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(PID))
                    {
                        sv.PID = PID.ToInt();
                    }
                    else
                    {
                        // PID -1 marks a top-level application. FetchAppList selects only
                        // resources with PID -1.
                        sv.PID = -1;
                    }
                }


                sv.NAME = NAME;
                if (!string.IsNullOrEmpty(RPTID))
                {
                    sv.REPORTID = RPTID.ToInt();
                }

                if (!string.IsNullOrEmpty(ACTIONID))
                {
                    // An action type below 100 clears TEMPLATENAME and FUNNAME. For example,
                    // ACTIONID "5" empties both, while "120" stores the submitted values. With no
                    // ACTIONID, an update keeps all three stored values.
                    sv.ACTIONTYPE = ACTIONID.ToInt();
                    //类型小于100为目录类型
                    sv.TEMPLATENAME = sv.ACTIONTYPE < 100 ? string.Empty : TEMPLATENAME;
                    sv.FUNNAME = sv.ACTIONTYPE < 100 ? string.Empty : FUNNAME;
                }


                // ICON and NOTE are always overwritten, even with null or empty input.
                sv.ICON = ICON;
                sv.NOTE = NOTE;
                if (!string.IsNullOrEmpty(SORT))
                {
                    // A non-empty SORT must be an integer, or the save stops with an error. An
                    // empty SORT leaves the current value.
                    if (!SORT.IsInt())
                    {
                        rs.Success = false;
                        rs.ErrorString = "排序号格式不对!";
                        return rs;
                    }
                    else
                    {
                        sv.SORT = SORT.ToInt();
                    }

                }

                // Both insert and update stamp the current user and time, so on update USERID
                // becomes the last editor.
                sv.USERID = _currentUserService.GetCurrentUserID();
                sv.EDITTIME = DateTime.Now;

                Fdb.Model.ExecuteResult er = new Fdb.Model.ExecuteResult();
                // A positive ID, which is only possible after a successful load above, selects
                // Update; otherwise a new row is inserted.
                if (sv.ID > 0)
                {

                    er = _fDbContext.Org_resource.Update(sv);

                }
                else
                {
                    // CODE and GUID each get a separate new GUID. A non-empty CODE matters because
                    // FetchAppList drops applications whose CODE is empty. RESOURCETYPE is set
                    // only at insert time.
                    sv.CODE = Guid.NewGuid().ToString();
                    if (!string.IsNullOrEmpty(RESTYPE))
                    {
                        sv.RESOURCETYPE = RESTYPE.ToInt();
                    }

                    sv.ADDTIME = DateTime.Now;
                    sv.GUID = Guid.NewGuid().ToString();
                    er = _fDbContext.Org_resource.Insert(sv);
                    if (er.Success)
                    {
                        // The generated key is copied back so the returned Data holds the new
                        // row's ID.
                        sv.ID = er.ID;
                    }
                }
                // Success and message come from the database result; Data is filled only when the
                // save succeeded.
                rs.Success = er.Success;
                rs.ErrorString = er.ResultString;

                if (er.Success)
                {
                    rs.Data = new List<int>();
                    rs.Data.Add(sv.ID.ToInt());
                }
            }
            catch (Exception ex)
            {
                rs.Success = false;
                rs.ErrorString = ex.ToString();
            }
            return rs;

        }
        /// <summary>
        /// Returns one resource as a single-item Data list. If it links to a report that exists,
        /// MSG is set to "id#name"; for example, report 12 named X gives "12#X".
        /// </summary>
        public Result<Org_resource> FetchResource(FetchResourceDto dto)
        {
            Result<Org_resource> Rs = new Result<Org_resource>();
            try
            {
                string ID = dto.ID;

                if (string.IsNullOrEmpty(ID))
                {
                    Rs.Success = false;
                    Rs.ErrorString = "缺少参数！";
                    return Rs;
                }
                int IDInt = ID.ToInt();
                Org_resource sv = _fDbContext.Org_resource.Fetch(IDInt);
                if (sv == null)
                {
                    Rs.Success = false;
                    Rs.ErrorString = "未找到！";
                    return Rs;
                }
                // Only a positive REPORTID triggers the report lookup. A report that cannot be
                // found leaves MSG unset but still succeeds.
                if (sv.REPORTID > 0)
                {
                    ////////rpt_定义
                    Rpt_report rr = _fDbContext.Rpt_report.Fetch(sv.REPORTID.ToInt());
                    if (rr != null)
                    {
                        Rs.MSG = rr.ID.ToInt().ToString() + "#" + rr.NAME;
                    }
                }



                Rs.Success = true;
                Rs.Data = new List<Org_resource>();
                Rs.Data.Add(sv);
            }
            catch (Exception ex)
            {
                Rs.Success = false;
                Rs.ErrorString = ex.ToString();
            }
            return Rs;
        }

        /// <summary>
        /// Deletes a resource by integer ID. A non-positive ID or a missing record is rejected
        /// before Delete is called, so those cases get a fixed message rather than the database
        /// result.
        /// </summary>
        public Result DelResource(DelResourceDto dto)
        {
            Result Rs = new Result();
            try
            {
                int ID = dto.ID;

                if (ID <= 0)
                {
                    Rs.Success = false;
                    Rs.ErrorString = "缺少参数！";
                    return Rs;
                }
                Org_resource sv = _fDbContext.Org_resource.Fetch(ID);
                if (sv == null)
                {
                    Rs.Success = false;
                    Rs.ErrorString = "未找到！";
                    return Rs;
                }
                Fdb.Model.ExecuteResult er = _fDbContext.Org_resource.Delete(ID);
                Rs.Success = er.Success;
                Rs.ErrorString = er.ResultString;
            }
            catch (Exception ex)
            {
                Rs.Success = false;
                Rs.ErrorString = ex.ToString();
            }
            return Rs;
        }
        /// <summary>
        /// Returns one page of roles plus the total count, using the same paging pattern as
        /// FetchApplicationList but with its own sort codes and filter fields.
        /// </summary>
        public Result<Org_role> FetchRoleList(FetchRoleListDto dto)
        {
            Result<Org_role> rs = new Result<Org_role>();
            try
            {
                string ORDERBY = dto.ORDERBY;
                string ORDERTYPE = dto.ORDERTYPE;
                string PAGEINDEX = dto.PAGEINDEX;
                string SHOWINBOX = dto.SHOWINBOX;
                string NAME = dto.NAME;
                string NOTE = dto.NOTE;
                string KEYWORD = dto.KEYWORD;




                Fdb.Model.PagedQuery pqy = new Fdb.Model.PagedQuery();
                pqy.IdField = "ID";
                pqy.PageIndex = string.IsNullOrEmpty(PAGEINDEX) ? 1 : Convert.ToInt32(PAGEINDEX);
                if (!string.IsNullOrEmpty(ORDERBY))
                {
                    // Only ORDERBY "1" selects NAME; the direction is appended as in
                    // FetchApplicationList.
                    if (ORDERBY == "1")
                    {
                        pqy.SortClause = "NAME ";
                    }
                    pqy.SortClause += (ORDERTYPE == "0" ? "desc" : "asc");
                }
                else
                {
                    // With no ORDERBY, roles are listed highest ID first.
                    pqy.SortClause = "ID desc";
                }
                /////////// 
                Org_role sv = new Org_role();
                // Any non-empty SHOWINBOX, unlike the exact "true" used for applications, switches
                // to separate NAME and NOTE filters. A null input still yields "%%", because
                // concatenating null adds nothing.
                if (!string.IsNullOrEmpty(SHOWINBOX))
                {
                    sv.NAME = "%" + NAME + "%";
                    sv.NOTE = "%" + NOTE + "%";
                    // The 5 is written to the instance field, not to a local, so later calls on
                    // this instance also page by 5.
                    _PageSize = 5;
                }
                else
                {
                    sv.NAME = "%" + KEYWORD + "%";
                    sv.NOTE = "%" + KEYWORD + "%";
                }
                pqy.PageSize = _PageSize;
                rs.Data = _fDbContext.Org_role.FetchPageList(sv, pqy);
                rs.Success = true;
                rs.Total = _fDbContext.Org_role.FetchCount(sv, pqy);
                rs.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                rs.Success = false;
                rs.ErrorString = ex.ToString();
            }
            return rs;
        }
        /// <summary>
        /// Creates or updates a role, then rewrites its resource links from RES. An update requires
        /// the stored role to belong to the current user. On success, Data holds the role ID.
        /// </summary>
        public Result<int> AddRole(AddRoleDto dto)
        {
            Result<int> rs = new Result<int>();
            try
            {
                string ID = dto.ID;
                string NAME = dto.NAME;
                string NOTE = dto.NOTE;
                string RES = dto.RES;
                string DATASCOPETYPE = dto.DATASCOPETYPE;
                if (string.IsNullOrEmpty(NAME))
                {
                    rs.Success = false;
                    rs.ErrorString = "请输入角色名称!";
                    return rs;
                }

                Org_role sv = new Org_role();
                if (!string.IsNullOrEmpty(ID))
                {
                    sv.ID = ID.ToInt();
                    sv = _fDbContext.Org_role.Fetch(new Org_role() { ID = sv.ID });
                    // A role owned by another user gets the same message as a missing ID.
                    if (sv == null || sv.USERID != _currentUserService.GetCurrentUserID())
                    {
                        rs.Success = false;
                        rs.ErrorString = "无此ID!";
                        return rs;
                    }
                }

                sv.NAME = NAME;
                sv.NOTE = NOTE;
                // DATASCOPETYPE is read by GetDataScopeWhere: 3 grants all rows, 2 grants
                // department rows, and anything else grants only the user's own rows.
                sv.DATASCOPETYPE = DATASCOPETYPE.ToInt();
                sv.USERID = _currentUserService.GetCurrentUserID();
                sv.EDITTIME = DateTime.Now;
                Fdb.Model.ExecuteResult er = new Fdb.Model.ExecuteResult();
                if (sv.ID > 0)
                {

                    er = _fDbContext.Org_role.Update(sv);

                }
                else
                {
                    sv.ADDTIME = DateTime.Now;
                    sv.GUID = Guid.NewGuid().ToString();
                    er = _fDbContext.Org_role.Insert(sv);
                    if (er.Success)
                    {
                        sv.ID = er.ID;
                    }
                }

                rs.Success = er.Success;
                rs.ErrorString = er.ResultString;

                // Links are rewritten only after the role itself saved. All existing links are
                // deleted first, so RES always becomes the complete set.
                if (er.Success)
                {
                    rs.Data = new List<int>();
                    rs.Data.Add(sv.ID.ToInt());

                    ////删除原有

                    er = _fDbContext.Org_role_resource.ExecuteSQLWithResult("delete from org_role_resource where ROLEID=" + sv.ID.ToInt().ToString());
                    // No transaction is opened here. If the delete or a later insert fails, the
                    // method returns at once and the rows already written stay as they are.
                    if (er.Success == false)
                    {
                        rs.Success = er.Success;
                        rs.ErrorString = er.ResultString;
                        return rs;
                    }
                    if (!string.IsNullOrEmpty(RES))
                    {
                        // RES holds entries separated by '#', each comma-separated with the
                        // resource ID in the second field. For example, "0,12,0#0,15,0" links
                        // resources 12 and 15. This is the same format FetchRole builds. An entry
                        // with no comma throws on rsv[1], and the catch reports the error.
                        string[] rev = RES.Split('#');
                        foreach (string rse in rev)
                        {
                            if (!string.IsNullOrEmpty(rse)) {
                            string[] rsv = rse.Split(',');
                            Org_role_resource spv = new Org_role_resource();
                            spv.ROLEID = sv.ID.ToInt();
                            spv.RESOURCEID = rsv[1].ToInt();
                            spv.USERID = _currentUserService.GetCurrentUserID();
                            spv.ADDTIME = DateTime.Now;
                            er = _fDbContext.Org_role_resource.Insert(spv);
                            if (er.Success == false)
                            {
                                rs.Success = er.Success;
                                rs.ErrorString = er.ResultString;
                                return rs;
                            }
                            }
                        }
                    }


               

                }
            }
            catch (Exception ex)
            {
                rs.Success = false;
                rs.ErrorString = ex.ToString();
            }
            return rs;
        }
        /// <summary>
        /// Returns a role together with the full resource tree, with Checked set on linked nodes,
        /// and its links in Res using the format AddRole accepts. The client can send Res back
        /// unchanged.
        /// </summary>
        public Result<Org_role_ex> FetchRole(FetchRoleDto dto)
        {
            Result<Org_role_ex> Rs = new Result<Org_role_ex>();
            try
            {
                Org_role_ex srv = new Org_role_ex();

                string ID = dto.ID;

                if (string.IsNullOrEmpty(ID))
                {
                    Rs.Success = false;
                    Rs.ErrorString = "缺少参数！";
                    return Rs;
                }
                int IDInt = ID.ToInt();
                Org_role sv = _fDbContext.Org_role.Fetch(IDInt);
                if (sv == null)
                {
                    Rs.Success = false;
                    Rs.ErrorString = "未找到！";
                    return Rs;
                }
                srv.Org_role = sv;

                ////得到当前所有资源树
                srv.ResourceTree = this.FetchResourceList(new FetchResourceListDto()).Data;

                ///得到当前角色所有资源

                List<Org_role_resource> lrrv = _fDbContext.Org_role_resource.FetchList(new Org_role_resource() { ROLEID = IDInt });
                // A node is checked when any link's RESOURCEID equals its BizID. The synthetic
                // root has BizID 0, so only a link to ID 0 would check it.
                foreach (fTreeNode node in srv.ResourceTree)
                {
                    if (lrrv.FindIndex(p => p.RESOURCEID == node.BizID) > -1)
                    {
                        node.Checked = "true";
                    }
                }
                srv.Res = "";
                foreach (Org_role_resource rv in lrrv)
                {
                    if (!string.IsNullOrEmpty(srv.Res))
                    {
                        srv.Res += "#";
                    }
                    // Each link adds "0,id,0", joined by '#'. For example, links 12 and 15 give
                    // "0,12,0#0,15,0".
                    srv.Res += "0," + rv.RESOURCEID + ",0";
                }
                Rs.Success = true;
                Rs.Data = new List<Org_role_ex>();
                Rs.Data.Add(srv);
                return Rs;
            }
            catch (Exception ex)
            {
                Rs.Success = false;
                Rs.ErrorString = ex.ToString();
                return Rs;
            }
        }


        /// <summary>
        /// Deletes a role after confirming it exists and belongs to the current user. A role owned
        /// by someone else gets the same not-found message.
        /// </summary>
        public Result DelRole(DelRoleDto dto)
        {
            Result Rs = new Result();
            try
            {
                string ID = dto.ID;

                if (string.IsNullOrEmpty(ID))
                {
                    Rs.Success = false;
                    Rs.ErrorString = "缺少参数！";
                    return Rs;
                }
                int IDInt = ID.ToInt();
                Org_role sv = _fDbContext.Org_role.Fetch(IDInt);
                if (sv == null)
                {
                    Rs.Success = false;
                    Rs.ErrorString = "未找到！";
                    return Rs;
                }
                if (sv.USERID != _currentUserService.GetCurrentUserID()) {
                    Rs.Success = false;
                    Rs.ErrorString = "未找到！";
                    return Rs;
                }
                Fdb.Model.ExecuteResult er = _fDbContext.Org_role.Delete(IDInt);
                Rs.Success = er.Success;
                Rs.ErrorString = er.ResultString;
            }
            catch (Exception ex)
            {
                Rs.Success = false;
                Rs.ErrorString = ex.ToString();
            }
            return Rs;
        }
        /// <summary>
        /// Wraps the applications reachable through the current user's roles into a single portal
        /// object.
        /// </summary>
        public Result<PORTAL_OBJ> FetchPortalOBJ()
        {
            Result<PORTAL_OBJ> Rs = new Result<PORTAL_OBJ>();
            try
            {
                PORTAL_OBJ DataOBj = new PORTAL_OBJ();
                DataOBj.Org_Resource_App_List = FetchAppList();
                Rs.Data = new List<PORTAL_OBJ>();
                Rs.Data.Add(DataOBj);
                Rs.Success = true;
            }
            catch (Exception e)
            {
                Rs.Success = false;
                Rs.ErrorString = e.ToString();
            }
            return Rs;
        }
        /// <summary>
        /// Same as FetchPortalOBJ, but drops the application whose ID text equals APPID. For
        /// example, APPID "7" removes application 7, while a null APPID removes nothing.
        /// </summary>
        public Result<PORTAL_OBJ> FetchPortalOBJApp(FetchPortalOBJAppDto dto)
        {
            Result<PORTAL_OBJ> Rs = new Result<PORTAL_OBJ>();
            try
            {
                PORTAL_OBJ DataOBj = new PORTAL_OBJ();
                string APPID = dto.APPID;
                DataOBj.Org_Resource_App_List = FetchAppList();
                DataOBj.Org_Resource_App_List = (from p in DataOBj.Org_Resource_App_List
                                                 where  p.ID.ToInt().ToString().Equals(APPID) == false
                                                 select p).ToList();
                Rs.Data = new List<PORTAL_OBJ>();
                Rs.Data.Add(DataOBj);
                Rs.Success = true;
            }
            catch (Exception e)
            {
                Rs.Success = false;
                Rs.ErrorString = e.ToString();
            }
            return Rs;
        }
        /// <summary>
        /// Lists top-level resources (PID -1) linked to any of the given roles, ordered by SORT.
        /// When roleIDS is empty, the current user's roles are used. The IN subquery returns each
        /// resource once, even when several roles link to it.
        /// </summary>
        public List<Org_resource> FetchAppList(string roleIDS = "")
        {
            string sql = "select * from Org_resource ";
            sql += "where ID in (select b.ID ";
            sql += "from  Org_role_resource a,Org_resource b ";
            sql += "where a.ROLEID ";
            // Each role ID goes through ToIdList, which reformats every comma-separated entry with
            // ToInt before it is joined into the IN list.
            sql += "in (" + ToIdList(string.IsNullOrEmpty(roleIDS) ? _currentUserService.GetCurrentUserRoleIDS() : roleIDS) + ") ";
            sql += "and a.RESOURCEID=b.ID ";
            sql += "and b.PID=-1) order by SORT asc";

            List<Org_resource> ss = _fDbContext.Org_resource.FetchList(sql);
            // Entries with an empty CODE are dropped after loading.
            return (from p in ss
                    where string.IsNullOrEmpty(p.CODE) == false
                    select p).ToList();

        }
        /// <summary>
        /// 检查是否有资源的权限
        /// </summary>
        /// <param name="rptid">报表ID</param>
        /// <param name="appid">系统ID</param>
        /// <param name="threenavid">三级菜单iD</param>
        /// <param name="frptid">来源rptid</param>
        /// <returns></returns>
        public Result<Org_resource> ResourceIsPermit(ResourceIsPermitDto dto)
        {
            // Works out the application, collects its permitted menu entries, and checks report
            // and button rights. Without appid, the application is found by walking up from a
            // third-level menu, given either directly by threenavid or through the menu whose
            // report is frptid. On success, Reserve holds appid and Reserve2 holds threenavid.
            // Reserve3 is set only when appid was missing, and holds the third-level menu's report
            // ID.
            string rptid = dto.rptid;
            string appid = dto.appid;
            string three_navid = dto.threenavid;
            string frptid = dto.frptid;


            Result<Org_resource> Rs = new Result<Org_resource>();
            try
            {
                // Every lookup below searches only the resources linked to the user's roles, so a
                // menu the user cannot reach is treated as missing.
                List<Org_resource> ors = FetchAllResource();

                List<Model.Org_resource> Org_resource_permission_list = new List<Org_resource>();


                if (string.IsNullOrEmpty(appid))
                {
                    // When appid is missing, rptid is required.
                    if (string.IsNullOrEmpty(rptid))
                    {
                        Rs.Success = false;
                        Rs.ErrorString = "rptid为空";
                        return Rs;
                    }
                    if (string.IsNullOrEmpty(three_navid))
                    {

                        if (string.IsNullOrEmpty(frptid))
                        {
                            Rs.Success = false;
                            Rs.ErrorString = "appid、threenavid为空";
                            return Rs;
                        }
                        // Finds the third-level menu whose report is frptid; its ID then stands in
                        // as threenavid.
                        Org_resource from_three_res = ors.FirstOrDefault(p => p.REPORTID.ToInt().ToString() == frptid && p.RESOURCETYPE == (int)RESOURCETYPE.CATEGORYTOTHREE);
                        if (from_three_res == null)
                        {
                            Rs.Success = false;
                            Rs.ErrorString = "fromrptid无效";
                            return Rs;
                        }
                        three_navid = from_three_res.ID.ToInt().ToString();
                    }
                    ////查三级菜单无效
                    Org_resource three_org_res = ors.FirstOrDefault(p => p.ID.ToInt() == Convert.ToInt32(three_navid));
                    if (three_org_res == null || three_org_res.RESOURCETYPE != (int)RESOURCETYPE.CATEGORYTOTHREE)
                    {
                        Rs.Success = false;
                        Rs.ErrorString = "threenavid无效";
                        return Rs;
                    }
                    Rs.Reserve3 = three_org_res.REPORTID.ToInt().ToString();

                    ////查二级菜单无效
                    Org_resource two_org_res = ors.FirstOrDefault(p => p.ID.ToInt() == three_org_res.PID.ToInt());
                    // Walks up from the third-level menu to the catalog and then to the
                    // application, checking each type. Any broken link returns the same threenavid
                    // error.
                    if (two_org_res == null || two_org_res.RESOURCETYPE != (int)RESOURCETYPE.CATALOGTWO)
                    {
                        Rs.Success = false;
                        Rs.ErrorString = "threenavid无效";
                        return Rs;
                    }
                    ////查应用无效
                    Org_resource app_res = ors.FirstOrDefault(p => p.ID.ToInt() == two_org_res.PID.ToInt());
                    if (app_res == null || app_res.RESOURCETYPE != (int)RESOURCETYPE.APP)
                    {
                        Rs.Success = false;
                        Rs.ErrorString = "threenavid无效";
                        return Rs;
                    }
                    // The ID is taken as an absolute value and compared below with the absolute
                    // value of each PID. For example, application 7 matches catalogs whose PID is
                    // 7 or -7.
                    appid = Math.Abs(app_res.ID.ToInt()).ToString();
                }

                ////系统内的所有菜单
                List<Org_resource> oResourceList = (from p in ors
                        where Math.Abs(p.PID.ToInt()).ToString() == appid && p.RESOURCETYPE == (int)RESOURCETYPE.CATALOGTWO
                        select p).ToList();


                // For each second-level catalog, adds the catalog, then each of its children, each
                // followed by that child's own children. Levels deeper than that are not
                // collected.
                foreach (Org_resource two_res in oResourceList)
                {
                    ///一级菜单已经添加
                    Org_resource_permission_list.Add(two_res);

                    ////////////目录ID
                    List<Org_resource> three_resList = (from p in ors
                                where p.PID == two_res.ID
                                select p).ToList();
                    foreach (Org_resource three_res in three_resList)
                    {
                        ////三级菜单已经添加
                        Org_resource_permission_list.Add(three_res);

                        List<Org_resource> four_resList = (from p in ors
                                                where p.PID == three_res.ID
                                                select p).ToList();

                        foreach (Org_resource fourres in four_resList)
                        {
                            Org_resource_permission_list.Add(fourres);
                        }
                    }
                }


                Org_resource FindOne_b = new Org_resource();

                // A given rptid must belong to some collected entry. When appid was supplied and
                // rptid is empty, this check is skipped.
                if (!string.IsNullOrEmpty(rptid))
                {
                    FindOne_b = Org_resource_permission_list.FirstOrDefault(p => p.REPORTID.ToInt().ToString() == rptid);

                    if (FindOne_b == null)
                    {
                        Rs.Success = false;
                        Rs.ErrorString = "rptid  无权";
                        return Rs;
                    }
                }


                // Reads the Referer of the current request, which requires an active HTTP context.
                HttpRequest request = _httpContextAccessor.HttpContext.Request;
                if (request.Headers.Referer.Count > 0)
                {

                    string referer = request.Headers["Referer"];

                    if (!string.IsNullOrEmpty(referer))
                    {
                        // The query string is cut off and the last path segment kept. For example,
                        // a Referer ending in /Add?id=5 gives the page name Add.
                        string[] pv = referer.Split('?');
                        if (pv.Length > 0)
                        {
                            pv = pv[0].Split('/');
                            if (pv.Length > 0)
                            {
                                string pageName = pv[pv.Length - 1];
                                int btntype = -1;
                                switch (pageName)
                                {
                                    // Add with an id parameter requires the modify button; Add
                                    // without one, and other pages, need no button check. Audit
                                    // requires the audit button.
                                    case "Add":
                                        if (!string.IsNullOrEmpty(HttpHelper.GetParamValue(referer,"id")))
                                        {
                                            btntype = (int)ACTIONTYPE.MODIRY;
                                        }
                                        break;
                                    case "Audit":
                                        btntype = (int)ACTIONTYPE.AUDIT;
                                        break;
                                }
                                /////检查按钮权限
                                if (btntype > -1)
                                {
                                    // Requires an entry with the same rptid and the required
                                    // action type. With an empty rptid, nothing matches, because
                                    // ToInt().ToString() never yields an empty string.
                                    FindOne_b = Org_resource_permission_list.FirstOrDefault(p => p.REPORTID.ToInt().ToString() == rptid && p.ACTIONTYPE == btntype);

                                    if (FindOne_b == null)
                                    {
                                        Rs.Success = false;
                                        Rs.ErrorString = "  无权";
                                        return Rs;
                                    }
                                }
                            }
                        }
                    }

                }
                // On success, Data holds the whole collected list for the application.
                Rs.Data = Org_resource_permission_list;
                Rs.Reserve = appid;
                Rs.Reserve2 = three_navid;
                Rs.Success = true;
            }
            catch (Exception ex)
            {
                Rs.Success = false;
                Rs.ErrorString = ex.ToString();
            }
            return Rs;
        }

        /// <summary>
        /// Loads every resource linked to any of the current user's roles, at any level, ordered by
        /// SORT. Each resource appears once.
        /// </summary>
        public List<Org_resource> FetchAllResource()
        {
            string sql = "select * from Org_resource ";
            sql += "where ID in (select b.ID ";
            sql += "from  Org_role_resource a,Org_resource b ";
            sql += "where a.ROLEID ";
            sql += "in (" + ToIdList(this._currentUserService.GetCurrentUserRoleIDS()) + ") ";
            sql += "and a.RESOURCEID=b.ID ";
            sql += ") order by SORT asc";
            return _fDbContext.Org_resource.FetchList(sql);
        }
        /// <summary>
        /// Splits on commas, trims each entry and converts it with ToInt before rejoining with
        /// commas, so spaces around entries are dropped. A null input is treated as an empty
        /// string.
        /// </summary>
        private static string ToIdList(string ids)
        {
            return string.Join(",", (ids ?? string.Empty).Split(',').Select(p => p.Trim().ToInt()));
        }
        /// <summary>
        /// Returns a SQL condition limiting rows to the current user's data scope. The widest scope
        /// among the user's roles wins: 3 gives all rows, 2 gives the department condition, and
        /// anything else gives only rows added by the user. The fragments use the aliases t and u,
        /// which the caller's query must define.
        /// </summary>
        public string GetDataScopeWhere() {
        
            string roleIDS = _currentUserService.GetCurrentUserRoleIDS();
            if (string.IsNullOrEmpty(roleIDS))
            {
                // A user with no roles sees only rows they added.
                return "t.adduserid=" + this._currentUserService.GetCurrentUserID().ToString();
            }

            string[] roleIds = roleIDS.Split(',');
            List<Org_role> ors = new List<Org_role>();
            foreach (string roleId in roleIds) {
                // Roles are loaded one at a time; IDs with no matching role are skipped.
                Org_role or = _fDbContext.Org_role.Fetch(roleId.ToInt());
                if (or != null) {
                    ors.Add(or);
                }
            }

            // The checks run from widest to narrowest. The default of 1 also covers roles with
            // other scope values and the case where no role loaded.
            int pageScope = 1;
            if (ors.Count(p => p.DATASCOPETYPE == 3) > 0) {
                pageScope = 3;
            } else if(ors.Count(p => p.DATASCOPETYPE == 2) > 0)
            {
                pageScope = 2;
            }else if(ors.Count(p => p.DATASCOPETYPE == 1) > 0)
            {
                pageScope = 1;
            }

            if (pageScope == 3) {
                return "1=1";
            }
            else if (pageScope == 2)
            {
                return this.GetDeptScopeWhere();
            }
            else {
                return "t.adduserid=" + this._currentUserService.GetCurrentUserID().ToString();
            }
        
        }
        /// <summary>
        /// Builds an OR of "u.departid in (...)" conditions covering the current department's child
        /// department IDs. These come as one comma-separated string from the database function
        /// FETCH_CHILD_DEPIDS.
        /// </summary>
        public string GetDeptScopeWhere() {
            string WHERE = string.Empty;
            object resultObj = _fDbContext.FetchBaseDbLogic().FetchDataObject("select FETCH_CHILD_DEPIDS("+this._currentUserService.GetCurrentDepart().ID.ToString()+")");
            // A null or empty result becomes "-1", which yields "(u.departid in (-1))".
            if (resultObj == null || string.IsNullOrEmpty(resultObj.ToString())) {
                resultObj="-1";
            }
            string[] resultObjs = resultObj.ToString().Split(',');
            // Splits the IDs into batches of 100 using ceiling division. For example, 250 IDs give
            // 3 batches of 100, 100 and 50.
            int deptSubIDNUM = resultObjs.Length / 100;
            if ((resultObjs.Length % 100) > 0)
            {
                deptSubIDNUM++;
            }
            for (int i = 0; i < deptSubIDNUM; i++)
            {
                string WHERE_A = "u.departid in (";
                string[] batchIds = resultObjs.Skip(i * 100).Take(100).ToArray();
                WHERE_A += string.Join(",", batchIds);
                WHERE_A += ")";
                if (!string.IsNullOrEmpty(WHERE))
                {
                    WHERE += " or ";
                }
                WHERE += WHERE_A;
            }
            // Split always returns at least one element, so there is at least one batch and the
            // parentheses are always added. They keep the ORs grouped when the caller combines
            // this with AND.
            if (deptSubIDNUM > 0)
            {
                WHERE = "(" + WHERE  + ")";
            }
            return WHERE;
        }
    }

}
