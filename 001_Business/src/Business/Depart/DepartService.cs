/*
 * Serves department (org_depart) and user (org_user) data as tree nodes, paged lists and single
 * records, and saves and deletes them through the FDbcontext tables. Every public operation
 * returns a Result. Validation failures and caught exceptions come back in Success and ErrorString
 * rather than being thrown. Saves follow one pattern: check the inputs, load the stored row when
 * an ID is given, and otherwise resolve the parent from the request or from the current user's
 * department via ICurrentUserService. The row is then updated with an incremented VER or inserted
 * with a new GUID. Department full names come from walking parent links with
 * FetchParentDepartList, and the combined tree offsets user node ids past the largest department
 * id so both kinds share one id space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.UtilHelper;
using Fdb.Model;
using Model;
 



namespace Business.Depart
{
    /// <summary>
    /// 获取组织架构组 
    /// </summary>
    public class DepartService : IDepartService
    {
        /// <summary>
        /// Database context that supplies the Org_depart, Org_user and Org_role tables; every read
        /// and write in the service goes through it.
        /// </summary>
        private readonly FDbcontext _fDbContext; 
        /// <summary>
        /// Gives the current user's ID and department, used for ownership checks, default parents
        /// and the USERID stamp on saved rows.
        /// </summary>
        private readonly ICurrentUserService _currentUserService;
        /// <summary>
        /// Rows per page for FetchDepartList and FetchUserList; FetchDepartList drops it to 5 when
        /// SHOWINBOX is set.
        /// </summary>
        private int _PageSize = 15;

        public DepartService(FDbcontext fDbContext, ICurrentUserService currentUserService)
        {
            this._fDbContext = fDbContext;
            _currentUserService = currentUserService;
        }


        /// <summary>
        /// Returns one tree node per department, linked by PID for the caller to assemble, in SORT
        /// order; with a NAME filter only matching departments are returned.
        /// </summary>
        public Result<fTreeNode> FetchDepartTree(FetchDepartTreeDto dto)
        {
            string commName = dto.NAME;

            // Holds the SQL parameters; it is filled only when a name filter exists, matching the
            // where clause added below.
            NHashtable table = new NHashtable();
            if (!string.IsNullOrEmpty(commName))
            {
                // Wrapping in % makes the like match the text anywhere in the name, e.g. "sales"
                // matches "East sales team".
                table.Add("name", "%" + commName + "%");
            }

            Result<fTreeNode> result = new Result<fTreeNode>();
            try
            {
                result.Data = new List<fTreeNode>();
                // The filter travels as the @name parameter rather than being spliced into the
                // SQL; the where clause and the parameter are gated on the same non-empty check,
                // so they appear together or not at all.
                string sql = "select * from org_depart " + (!string.IsNullOrEmpty(commName) ? " where name like @name" : "") + " order by SORT asc";
                List<Org_depart> listDB = _fDbContext.Org_depart.FetchList(sql, table);

                foreach (var depart in listDB)
                {
                    fTreeNode node = new fTreeNode();
                    node.Id = ConvertExt.ToInt(depart.ID);
                    node.BizID = ConvertExt.ToInt(depart.ID);
                    node.Type = 0;
                    node.Name = depart.NAME;
                    // A matching department's parent may be filtered out of the result, so every
                    // match is placed under 0 so the caller can still show it as a flat top-level
                    // list.
                    node.PID = string.IsNullOrEmpty(commName) ? ConvertExt.ToInt(depart.PID) : 0;//搜索的时候将pid改成0
                    node.ParentType = 0;
                    node.Icon = "/images/tree_node.png";
                    result.Data.Add(node);
                }
                // Tags the kind of result for the caller; FetchDepartList sets "org_list" the same
                // way.
                result.Reserve = "tree";
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Any failure comes back as an unsuccessful result carrying the full exception
                // text instead of being rethrown.
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }


        /// <summary>
        /// 获取组织架构组
        /// </summary>
        /// <returns></returns>
        public Result<Org_depart> FetchDepartList(FetchDepartListDto dto)
        {
            // Pages departments filtered by name and code, or by one keyword across both, with
            // optional sorting and a smaller page for box display.
            Result<Org_depart> result = new Result<Org_depart>();
            try
            {
                string orderby = dto.ORDERBY;
                string ordertype = dto.ORDERTYPE;
                string pageindex = dto.PAGEINDEX;
                string showInBox = dto.SHOWINBOX;
                string commName = dto.NAME;
                string commNote = dto.NOTE;
                string keyWord = dto.KEYWORD;

                PagedQuery pagedQuery = new PagedQuery();
                pagedQuery.IdField = "ID";
                // An absent page index means the first page.
                pagedQuery.PageIndex = string.IsNullOrEmpty(pageindex) ? 1 : ConvertExt.ToInt(pageindex);
                if (!string.IsNullOrEmpty(orderby))
                {
                    // Only "1" selects a column; ordertype "0" then appends desc and any other
                    // value asc, so orderby "1" with ordertype "0" gives "NAME desc".
                    if (orderby == "1")
                    {
                        pagedQuery.SortClause = "NAME ";
                    }
                    pagedQuery.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    // Without an orderby the newest IDs come first.
                    pagedQuery.SortClause = "ID desc";
                }

                Org_depart org_depart = new Org_depart();
                // A keyword takes priority over both separate filters and is matched against NAME
                // and CODE alike; without it, the NOTE input is matched against the CODE column.
                // Empty inputs become "%%" and are passed to the query as they are.
                if (string.IsNullOrEmpty(keyWord))
                {
                    org_depart.NAME = "%" + commName + "%";
                    org_depart.CODE = "%" + commNote + "%";
                }
                else
                {
                    org_depart.NAME = "%" + keyWord + "%";
                    org_depart.CODE = "%" + keyWord + "%";
                }

                // Any non-empty SHOWINBOX value gives 5 rows per page.
                pagedQuery.PageSize = !string.IsNullOrEmpty(showInBox) ? 5 : _PageSize;
                result.Data = _fDbContext.Org_depart.FetchPageList(org_depart, pagedQuery);
                result.Success = true;
                // The count uses the same filter object and query as the page, so Total describes
                // the same rows the pages come from.
                result.Total = _fDbContext.Org_depart.FetchCount(org_depart, pagedQuery);
                result.PageSize = pagedQuery.PageSize;
                result.Reserve = "org_list";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }


        /// <summary>
        /// 增加组织架构组
        /// </summary>
        /// <returns></returns>
        public Result<int> AddDepart(AddDepartDto dto)
        {
            // Creates a department when no ID is given, otherwise updates the stored one, and
            // returns the saved ID as the single item in Data.
            Result<int> result = new Result<int>();
            try
            {
                string id = dto.ID;
                string pid = dto.PID;
                string bmmc = dto.BMMC;
                string bmbm = dto.BMBM;
                string sort = dto.SORT;
                string note = dto.NOTE;
                // The name is the only required field.
                if (string.IsNullOrEmpty(bmmc))
                {
                    result.Success = false;
                    result.ErrorString = "请输入部门名称!";
                    return result;
                }
                Org_depart org_depart = new Org_depart();

                // For an edit the loaded row replaces the new object, so PID and PGUID stay as
                // stored and the PID input is ignored.
                if (!string.IsNullOrEmpty(id))
                {
                    org_depart.ID = ConvertExt.ToInt(id);
                    org_depart = _fDbContext.Org_depart.Fetch(new Org_depart { ID = org_depart.ID });
                    if (org_depart == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }

                }
                else if (!string.IsNullOrEmpty(pid))
                {
                    // The new department goes under the given parent, and the parent's GUID is
                    // copied into PGUID so the link is kept by both id and guid.
                    org_depart.PID = ConvertExt.ToInt(pid);
                    Org_depart theDepart = _fDbContext.Org_depart.Fetch(ConvertExt.ToInt(org_depart.PID));
                    if (theDepart == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此PID!";
                        return result;
                    }
                    org_depart.PGUID = theDepart.GUID;

                }
                else
                {
                    // With neither ID nor PID, the new department takes the parent of the current
                    // user's department, making it a sibling of that department.
                    org_depart.PID = ConvertExt.ToInt(_currentUserService.GetCurrentDepart().PID);
                    org_depart.PGUID = _currentUserService.GetCurrentDepart().PGUID;
                }

                org_depart.NAME = bmmc;
                org_depart.CODE = bmbm;
                org_depart.NOTE = note;
                // SORT is optional, but a non-empty value must pass IsInt or the save is refused
                // before anything is written.
                if (!string.IsNullOrEmpty(sort))
                {
                    if (!Business.UtilHelper.Common.IsInt(sort))
                    {
                        result.Success = false;
                        result.ErrorString = "排序号格式不对!";
                        return result;
                    }

                    org_depart.SORT = ConvertExt.ToInt(sort);
                }
                // The full name is recomputed on every save from NAME and the ancestor chain, so a
                // rename updates this row's FULLNAME; descendants' stored full names are not
                // touched here.
                org_depart.FULLNAME = FetchDepartFullName(org_depart);
                // The current user is stamped on both insert and update; FetchDepart and DelDepart
                // accept only the user recorded here, so an edit moves that ownership to the
                // editor.
                org_depart.USERID = _currentUserService.GetCurrentUserID();
                org_depart.EDITTIME = DateTime.Now;

                ExecuteResult executeResult = new ExecuteResult();
                // ID is above 0 only when a stored row was loaded above.
                if (org_depart.ID > 0)
                {
                    // VER goes up by one on each update and starts at 1 on insert.
                    org_depart.VER++;
                    executeResult = _fDbContext.Org_depart.Update(org_depart);
                }
                else
                {
                    org_depart.ADDTIME = DateTime.Now;
                    org_depart.GUID = Guid.NewGuid().ToString();
                    org_depart.STATUS = 1;
                    org_depart.VER = 1;
                    executeResult = _fDbContext.Org_depart.Insert(org_depart);
                    if (executeResult.Success)
                    {
                        // The generated key is copied back so Data reports the new row's ID.
                        org_depart.ID = executeResult.ID;
                    }
                }

                result.Success = executeResult.Success;
                // The database message is passed through whether or not the write succeeded.
                result.ErrorString = executeResult.ResultString;
                if (executeResult.Success)
                {
                    result.Data = new List<int>();
                    result.Data.Add(ConvertExt.ToInt(org_depart.ID));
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
        /// Builds a backslash-joined path of names from the top of the tree down to this
        /// department. Top-level parts with PID 0 are left out, so a chain A (PID 0) &gt; B &gt; C
        /// gives "B\C".
        /// </summary>
        public string FetchDepartFullName(Org_depart orgDepart)
        {
            string resultValue = string.Empty;
            if (orgDepart.PID == 0)
            {
                // A top-level department's full name is just its own name.
                return orgDepart.NAME;
            }
            // All departments are loaded once so the ancestor walk can run in memory.
            List<Org_depart> orgList = _fDbContext.Org_depart.FetchList();
            List<Org_depart> parentDepartList = FetchParentDepartList(orgList, ConvertExt.ToInt(orgDepart.PID));
            // FetchParentDepartList returns the nearest parent first; reversing puts the root
            // first, and the department itself is then added last.
            parentDepartList.Reverse();
            parentDepartList.Add(orgDepart);
            foreach (Org_depart part in parentDepartList)
            {
                if (part.PID != 0)
                {
                    if (!string.IsNullOrEmpty(resultValue))
                    {
                        resultValue += "\\";
                    }
                    resultValue += part.NAME;
                }
            }
            return resultValue;
        }


        /// <summary>
        /// Collects the department with ID pid and then its ancestors, nearest first, by recursing
        /// on each PID. The walk ends when an ID is not found in the list or a PID of -1 is
        /// reached; a PID of 0 ends it on the next lookup if no department has ID 0.
        /// </summary>
        public List<Org_depart> FetchParentDepartList(List<Org_depart> departList, int pid)
        {
            List<Org_depart> resultList = new List<Org_depart>();
            // If several entries share the ID, the first one is used.
            Org_depart department = departList.FirstOrDefault(p => p.ID == pid);
            if (department != null)
                resultList.Add(department);

            if (department == null || department.PID == -1)
            {
                return resultList;
            }
            List<Org_depart> parentDepartList = FetchParentDepartList(departList, ConvertExt.ToInt(department.PID));
            resultList.AddRange(parentDepartList);
            return resultList;
        }


        /// <summary>
        /// 获取组织架构组
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Result<Org_depart> FetchDepart(FetchDepartDto dto)
        {
            // Returns one department only to the user recorded in its USERID; anyone else gets the
            // same "not found" message as for a missing ID, so the two cases look alike.
            Result<Org_depart> result = new Result<Org_depart>();
            try
            {
                string id = dto.ID;
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int iID = ConvertExt.ToInt(id);
                Org_depart org_depart = _fDbContext.Org_depart.Fetch(iID);
                if (org_depart == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                if (org_depart.USERID != _currentUserService.GetCurrentUserID())
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                result.Success = true;
                result.Data = new List<Org_depart>();
                result.Data.Add(org_depart);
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
        ///  删除组织架构组
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Result DelDepart(DelDepartDto dto)
        {
            // Uses the same lookup and USERID ownership gate as FetchDepart before deleting by ID;
            // departments and users that point at this one are not checked here.
            Result result = new Result();
            try
            {
                string id = dto.ID;
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int iID = ConvertExt.ToInt(id);
                Org_depart org_depart = _fDbContext.Org_depart.Fetch(iID);
                if (org_depart == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                if (org_depart.USERID != _currentUserService.GetCurrentUserID())
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                ExecuteResult executeResult = _fDbContext.Org_depart.Delete(iID);
                result.Success = executeResult.Success;
                result.ErrorString = executeResult.ResultString;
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
        /// Returns the departments exactly targetLevel steps below pid, counting pid's direct
        /// children as currentLevel + 1. For example, (list, rootId, 2, 0) finds the root's
        /// children at level 1, then each child's children at level 2, and returns those. If
        /// targetLevel is not above currentLevel the count never matches, and the result is empty.
        /// </summary>
        public List<Org_depart> FetchDepartListByLevel(List<Org_depart> departlist, int pid, int targetLevel, int currentLevel)
        {
            List<Org_depart> resultList = new List<Org_depart>();
            List<Org_depart> childDepartList = departlist.Where(p => p.PID == pid).ToList();
            // currentLevel is a local copy, so each sibling's recursive call starts from the same
            // level.
            currentLevel++;
            if (targetLevel == currentLevel)
            {
                return childDepartList;
            }
            foreach (Org_depart childDepart in childDepartList)
            {
                List<Org_depart> levelDepartList = FetchDepartListByLevel(departlist, ConvertExt.ToInt(childDepart.ID), targetLevel, currentLevel);
                resultList.AddRange(levelDepartList);
            }
            return resultList;
        }



        #region 用户

        /// <summary>
        /// 增加用户
        /// </summary>
        /// <returns></returns>
        public Result<int> AddUser(AddUserDto dto)
        {
            // Creates a user when no ID is given, otherwise updates the stored one; login name,
            // user type and roles are required, and the saved ID is returned in Data.
            Result<int> result = new Result<int>();
            try
            {
                string id = dto.ID;
                string pid = dto.PID;
                string dlm = dto.DLM;
                string zwm = dto.ZWM;
                string email = dto.EMAIL;
                string mobile = dto.MOBILE;
                string usertype = dto.USERTYPE;
                string roles = dto.ROLES;
                string sort = dto.SORT;
                string note = dto.NOTE;
                // depid starts as the requested PID and is replaced with the current user's
                // department when none is given.
                string depid = pid;
                string depguid = string.Empty;
                if (string.IsNullOrEmpty(dlm))
                {
                    result.Success = false;
                    result.ErrorString = "请输入登录名!";
                    return result;
                }
                if (string.IsNullOrEmpty(usertype))
                {
                    result.Success = false;
                    result.ErrorString = "请选择用户类型!";
                    return result;
                }
                if (string.IsNullOrEmpty(roles))
                {
                    result.Success = false;
                    result.ErrorString = "请选择角色!";
                    return result;
                }

                Org_user org_user = new Org_user();


                // The department is resolved before the user is loaded, so an edit also moves the
                // user to the requested department, or to the current user's department if PID is
                // empty.
                if (!string.IsNullOrEmpty(pid))
                {

                    Org_depart orgdepart = _fDbContext.Org_depart.Fetch(ConvertExt.ToInt(pid));
                    if (orgdepart == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此PID!";
                        return result;
                    }
                    depguid = orgdepart.GUID;

                }
                else
                {
                    int userdepid = ConvertExt.ToInt(_currentUserService.GetCurrentDepart().ID);
                    depid = userdepid.ToString();
                    depguid = _currentUserService.GetCurrentDepart().GUID;

                }

                // For an edit the stored row is loaded and the fields set below overwrite it.
                if (!string.IsNullOrEmpty(id))
                {
                    org_user.ID = ConvertExt.ToInt(id);
                    org_user = _fDbContext.Org_user.Fetch(new Org_user { ID = org_user.ID });
                    if (org_user == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }

                }

                // Login names must be unique: an existing row with the same LOGINNAME is accepted
                // only when it is the user being edited.
                Org_user org_user_old = _fDbContext.Org_user.Fetch(new Org_user { LOGINNAME = dlm });
                if (org_user_old != null)
                {
                    if (org_user.ID != org_user_old.ID)
                    {
                        result.Success = false;
                        result.ErrorString = "登录名重复!";
                        return result;
                    }
                }


                org_user.LOGINNAME = dlm;
                org_user.CNNAME = zwm;
                org_user.DEPARTID = ConvertExt.ToInt(depid);
                org_user.DEPARTGUID = depguid;
                org_user.EMAIL = email;
                //权限
                string rolesstr = string.Empty;
                // Only role IDs found in Org_role are kept, in the given order; "2,9,4" with no
                // role 9 stores "2,4", and if none exist ROLEIDS becomes empty without an error.
                string[] roleIds = roles.Split(',');
                foreach (string roleId in roleIds)
                {
                    Org_role theRole = _fDbContext.Org_role.Fetch(ConvertExt.ToInt(roleId));
                    if (theRole != null)
                    {
                        if (!string.IsNullOrEmpty(rolesstr))
                        {
                            rolesstr += ",";
                        }
                        rolesstr += roleId;
                    }

                }
                // User type 2 marks an admin; any other value gives 0.
                org_user.ISADMIN = ConvertExt.ToInt(usertype) == 2 ? 1 : 0;
                org_user.ROLEIDS = rolesstr;
                org_user.PHONE = mobile;
                org_user.NOTE = note;
                if (!string.IsNullOrEmpty(sort))
                {

                    // Unlike AddDepart, the sort text is converted without an IsInt check.
                    org_user.SORT = ConvertExt.ToInt(sort);
                }
                // USERID records the user who last saved this row.
                org_user.USERID = _currentUserService.GetCurrentUserID();
                org_user.EDITTIME = DateTime.Now;

                ExecuteResult executeResult = new ExecuteResult();
                if (org_user.ID > 0)
                {
                    org_user.VER++;
                    executeResult = _fDbContext.Org_user.Update(org_user);
                }
                else
                {
                    // New users get a fixed default password stored as its Md5 hash; updates keep
                    // the PASSWORD that was loaded.
                    org_user.PASSWORD = Business.UtilHelper.Common.Md5("123456");
                    org_user.STATUS = 1;
                    org_user.VER = 1;
                    org_user.ADDTIME = DateTime.Now;
                    org_user.GUID = Guid.NewGuid().ToString();
                    executeResult = _fDbContext.Org_user.Insert(org_user);
                    if (executeResult.Success)
                    {
                        org_user.ID = executeResult.ID;
                    }
                }

                result.Success = executeResult.Success;
                result.ErrorString = executeResult.ResultString;
                if (executeResult.Success)
                {
                    result.Data = new List<int>();
                    result.Data.Add(ConvertExt.ToInt(org_user.ID));
                }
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
        /// 获取用户列表
        /// </summary>
        /// <returns></returns>
        public Result<Org_user> FetchUserList(FetchUserListDto dto)
        {
            // Pages users with the same page and sort scheme as FetchDepartList, where orderby "1"
            // sorts by CNNAME and the page size is always _PageSize.
            Result<Org_user> result = new Result<Org_user>();
            try
            {
                string orderby = dto.ORDERBY;
                string ordertype = dto.ORDERTYPE;
                string pageindex = dto.PAGEINDEX;
                string keyWord = dto.KEYWORD;


                PagedQuery pagedQuery = new PagedQuery();
                pagedQuery.IdField = "ID";
                pagedQuery.PageIndex = string.IsNullOrEmpty(pageindex) ? 1 : ConvertExt.ToInt(pageindex);
                if (!string.IsNullOrEmpty(orderby))
                {
                    if (orderby == "1")
                    {
                        pagedQuery.SortClause = "CNNAME ";
                    }
                    pagedQuery.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    pagedQuery.SortClause = "ID desc";
                }
                Org_user org_user = new Org_user();
                // Without a keyword the filter object stays empty; with one, both CNNAME and
                // LOGINNAME get the same pattern.
                if (!string.IsNullOrEmpty(keyWord))
                {
                    org_user.CNNAME = "%" + keyWord + "%";
                    org_user.LOGINNAME = "%" + keyWord + "%";

                }

                pagedQuery.PageSize = _PageSize;
                result.Data = _fDbContext.Org_user.FetchPageList(org_user, pagedQuery);
                result.Success = true;
                result.Total = _fDbContext.Org_user.FetchCount(org_user, pagedQuery);
                result.PageSize = _PageSize;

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
        ///  删除用户
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Result DelUser(DelUserDto dto)
        {
            // Deletes a user by ID but refuses the "admin" login and the current user; unlike
            // DelDepart there is no USERID ownership check.
            Result result = new Result();
            try
            {
                string id = dto.ID;
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int iID = ConvertExt.ToInt(id);
                Org_user org_user = _fDbContext.Org_user.Fetch(iID);
                if (org_user == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                if ("admin".Equals(org_user.LOGINNAME))
                {
                    result.Success = false;
                    result.ErrorString = "超级管理员用户不能删除！";
                    return result;
                }

                if (org_user.ID == _currentUserService.GetCurrentUserID())
                {
                    result.Success = false;
                    result.ErrorString = "当前用户不能删除自己！";
                    return result;
                }
                ExecuteResult executeResult = _fDbContext.Org_user.Delete(iID);
                result.Success = executeResult.Success;
                result.ErrorString = executeResult.ResultString;
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }


        public Result<fTreeNode> FetchDepartUserList(FetchDepartUserListDto dto)
        {
            // Returns departments and users together as one flat node list for a combined tree,
            // with departments first.
            Result<fTreeNode> result = new Result<fTreeNode>();
            try
            {
                result.Data = new List<fTreeNode>();
                Org_depart itemDepart = new Org_depart();
                List<Org_depart> departList = _fDbContext.Org_depart.FetchList(itemDepart);
                // Departments are sorted in memory by SORT.
                departList = departList.OrderBy(p => p.SORT).ToList();

                foreach (var depart in departList)
                {
                    fTreeNode node = new fTreeNode();
                    node.Id = ConvertExt.ToInt(depart.ID);
                    node.BizID = ConvertExt.ToInt(depart.ID);
                    node.Type = 0;
                    node.Name = depart.NAME;
                    // Unlike a filtered FetchDepartTree, the real parent ID is always kept here.
                    node.PID = ConvertExt.ToInt(depart.PID);
                    node.ParentType = 0;
                    node.Icon = "/images/tree_node.png";
                    result.Data.Add(node);
                }

                // The largest department ID is the offset for user node Ids; it is 0 when there
                // are no departments.
                int maxID = departList.Count > 0 ? departList.Max(p => ConvertExt.ToInt(p.ID)) : 0;

                List<Org_user> userList = _fDbContext.Org_user.FetchList();

                foreach (var user in userList)
                {
                    fTreeNode node = new fTreeNode();
                    // The offset keeps user node Ids clear of every department node Id, e.g. max
                    // department ID 12 and user ID 3 give node 15; BizID keeps the real user ID.
                    node.Id = maxID + ConvertExt.ToInt(user.ID);
                    node.BizID = ConvertExt.ToInt(user.ID);
                    node.Type = 1;
                    node.Name = user.CNNAME + "(" + user.LOGINNAME + ")";
                    // A user hangs under the node of its department, whose Id equals the
                    // department ID; ParentType 0 marks that parent as a department node.
                    node.PID = ConvertExt.ToInt(user.DEPARTID);
                    node.ParentType = 0;
                    node.Icon = "/images/tree_node_yh.png";
                    // "0" marks exactly the users DelUser refuses to delete, the current user and
                    // the "admin" login; all others get "1".
                    node.More = (user.ID == _currentUserService.GetCurrentUserID() || "admin".Equals(user.LOGINNAME)) ? "0" : "1";
                    result.Data.Add(node);
                }
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }


        public Result<Org_user> FetchUser(FetchUserDto dto)
        {
            // Returns one user by ID with role names added to ROLEIDS and the department name in
            // MSG.
            Result<Org_user> result = new Result<Org_user>();
            try
            {
                string id = dto.ID;
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int iID = ConvertExt.ToInt(id);
                Org_user org_user = _fDbContext.Org_user.Fetch(iID);
                if (org_user == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                // Existing role names are appended after "#" on the returned object only, with
                // nothing written back; "3,5" with roles named X and Y becomes "3,5#X,Y". Missing
                // roles are skipped, and if none are found ROLEIDS is left unchanged.
                if (!string.IsNullOrEmpty(org_user.ROLEIDS))
                {
                    string roleNames = "";
                    string[] ids = org_user.ROLEIDS.Split(',');
                    foreach (string roleId in ids)
                    {
                        Org_role theRole = _fDbContext.Org_role.Fetch(ConvertExt.ToInt(roleId));
                        if (theRole != null)
                        {
                            if (!string.IsNullOrEmpty(roleNames))
                            {
                                roleNames += ",";
                            }
                            roleNames += theRole.NAME;
                        }
                    }
                    if (!string.IsNullOrEmpty(roleNames))
                    {
                        org_user.ROLEIDS = org_user.ROLEIDS + "#" + roleNames;
                    }
                }

                // MSG carries the department's name and stays unset if the department is not
                // found.
                Org_depart itemDepart = _fDbContext.Org_depart.Fetch(ConvertExt.ToInt(org_user.DEPARTID));
                if (itemDepart != null)
                {
                    result.MSG = itemDepart.NAME;
                }

                result.Success = true;
                result.Data = new List<Org_user>();
                result.Data.Add(org_user);
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }
        #endregion

    }
}
