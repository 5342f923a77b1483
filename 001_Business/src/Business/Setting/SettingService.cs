/*
 * Serves the settings screens: dictionary types and items, the current user's profile and
 * password, sync-app records and the access log. It reads and writes each of these through the
 * FDbcontext table accessors. Every public method wraps its work in try/catch and reports through
 * a Result with Success and ErrorString instead of throwing. Writes and deletes are tied to the
 * user id from ICurrentUserService. List methods turn string DTO fields into a PagedQuery and
 * share the _PageSize field, which the two dictionary list methods can lower to 5. Log rows get a
 * page name through CreateLogEX, which matches them against CreateURLList and needs a live
 * HttpContext.
 */
using Fdb.Model;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Business.UtilHelper;
using Fdb;


namespace Business.Setting
{
    public class SettingService : ISettingService
    {
        readonly FDbcontext _fDbContext;
        readonly ICurrentUserService _currentUserService;
        readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Page size for every paged list in this class, starting at 15. FetchDictypeList and
        /// FetchDicList assign 5 to the field itself when SHOWINBOX is "true". Later list calls on
        /// the same instance, including FetchSyncappList and FetchLogList, then read that value.
        /// </summary>
        private int _PageSize = 15;
        /// <summary>
        /// The three dependencies are stored for use by all methods. The HTTP context accessor is
        /// read only by CreateLogEX, which takes the request host from it.
        /// </summary>
        public SettingService(FDbcontext fDbContext, ICurrentUserService currentUserService, IHttpContextAccessor httpContextAccessor)
        {
            _fDbContext = fDbContext;
            _currentUserService = currentUserService;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Returns one page of dictionary types owned by the current user, with Total and the
        /// PageSize actually used. The same filter model and PagedQuery go to both FetchPageList
        /// and FetchCount, so the total is taken under the same conditions as the page.
        /// </summary>
        public Result<Sz_dictype> FetchDictypeList(FetchDictypeListDto dto)
        {
            var result = new Result<Sz_dictype>();
            try
            {
                var orderBy = dto.ORDERBY;
                var orderType = dto.ORDERTYPE;
                var pageIndex = dto.PAGEINDEX;

                var pagedQuery = new PagedQuery { IdField = "ID" };
                // An empty or null PAGEINDEX means page 1; any other text goes through ToInt.
                pagedQuery.PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : pageIndex.ToInt();
                // ORDERBY "1" sorts by NAME and "2" by CODE. ORDERTYPE "0" appends desc, and any
                // other value, null included, appends asc. For example, ORDERBY "2" with ORDERTYPE
                // "0" gives "CODE desc". With no ORDERBY, the highest IDs come first.
                if (!string.IsNullOrEmpty(orderBy))
                {
                    switch (orderBy)
                    {
                        case "1":
                            pagedQuery.SortClause = "NAME ";
                            break;
                        case "2":
                            pagedQuery.SortClause = "CODE ";
                            break;
                    }
                    pagedQuery.SortClause += orderType == "0" ? "desc" : "asc";
                }
                else
                {
                    pagedQuery.SortClause = "ID desc";
                }
                // Putting the current user id on the filter model limits the query to that user's
                // types.
                var model = new Sz_dictype { USERID = _currentUserService.GetCurrentUserID() };
                var keyword = dto.KEYWORD;
                var showInBox = dto.SHOWINBOX;
                // Only the exact, case-sensitive string "true" switches the page size to 5; any
                // other value leaves the field as it was.
                _PageSize = showInBox == "true" ? 5 : _PageSize;
                // The keyword is wrapped in % on both sides, so "abc" becomes "%abc%", and it is
                // set on both NAME and CODE. With no keyword, both fields stay unset.
                if (!string.IsNullOrEmpty(keyword))
                {
                    model.NAME = "%" + keyword + "%";
                    model.CODE = "%" + keyword + "%";
                }
                // The page size is assigned after the SHOWINBOX check, so the query uses the
                // updated value, and that same value is reported back in result.PageSize.
                pagedQuery.PageSize = _PageSize;
                result.Data = _fDbContext.Sz_dictype.FetchPageList(model, pagedQuery);

                result.Success = true;
                result.Total = _fDbContext.Sz_dictype.FetchCount(model, pagedQuery);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                // ErrorString receives the whole exception text, stack trace included, and Success
                // is reset to false even if it was already set before the throw.
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }
        /// <summary>
        /// Lists the items of the dictionary type bound to a table field. The chain is FIELDID,
        /// then the Tbl_field row, then its DICTYPEID, then the Sz_dictype row, then the items with
        /// that TYPEID. Each broken link returns Success false with its own message before any item
        /// query runs.
        /// </summary>
        public Result<Sz_dic> FetchDicList(FetchDicListDto dto)
        {
            var result = new Result<Sz_dic>();
            try
            {
                var fieldId = dto.FIELDID;
                // FIELDID is required and is checked before any database call.
                if (string.IsNullOrEmpty(fieldId))
                {
                    result.Success = false;
                    result.ErrorString = "FIELDID 空！";
                    return result;
                }

                var orderBy = dto.ORDERBY;
                var orderType = dto.ORDERTYPE;
                var pageIndex = dto.PAGEINDEX;

                var pagedQuery = new PagedQuery { IdField = "ID" };
                pagedQuery.PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : pageIndex.ToInt();
                if (!string.IsNullOrEmpty(orderBy))
                {
                    switch (orderBy)
                    {
                        case "1":
                            pagedQuery.SortClause = "NAME ";
                            break;
                        case "2":
                            pagedQuery.SortClause = "CODE ";
                            break;

                    }
                    pagedQuery.SortClause += orderType == "0" ? "desc" : "asc";
                }
                else
                {
                    // Without ORDERBY, items are ordered by SORT and then CODE, both ascending.
                    // The type list instead defaults to highest ID first.
                    pagedQuery.SortClause = "sort asc,code asc";
                }

                var tableField = _fDbContext.Tbl_field.Fetch(fieldId.ToInt());
                // A field that exists but has no DICTYPEID value gets the same "field not found"
                // answer as a missing field.
                if (tableField == null || !tableField.DICTYPEID.HasValue)
                {
                    result.Success = false;
                    result.ErrorString = "未找到字段！";
                    return result;
                }
                // A DICTYPEID pointing at a type row that no longer exists stops here with its own
                // message.
                var dictype = _fDbContext.Sz_dictype.Fetch(tableField.DICTYPEID.ToInt());
                if (dictype == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到字典类型！";
                    return result;
                }
                var showInBox = dto.SHOWINBOX;
                var keyword = dto.KEYWORD;
                _PageSize = showInBox == "true" ? 5 : _PageSize;
                // The TYPEID filter comes from the fetched type row, so items are only listed for
                // a type that was actually found.
                var model = new Sz_dic { TYPEID = dictype.ID.ToInt() };

                if (!string.IsNullOrEmpty(keyword))
                {
                    model.NAME = "%" + keyword + "%";
                    model.CODE = "%" + keyword + "%";
                }

                pagedQuery.PageSize = _PageSize;
                result.Data = _fDbContext.Sz_dic.FetchPageList(model, pagedQuery);
                // Reserve is set to "list" only on this success path.
                result.Reserve = "list";
                result.Success = true;
                result.Total = _fDbContext.Sz_dic.FetchCount(model, pagedQuery);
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
        /// 获取字典树。
        /// </summary>
        public Result<fTreeNode> FetchDicTreeList()
        {
            // Builds a flat list of tree nodes linked by PID. It holds one root, one node per
            // dictionary type of the current user, and one node per item. Node Type is -1 for the
            // root, 0 for a type, 1 for a top-level item and 2 for a nested item.
            var result = new Result<fTreeNode>();
            try
            {
                result.Data = new List<fTreeNode>();

                // The root has Id -1, which every type node uses as its PID.
                var root = new fTreeNode { Id = -1, BizID = 0, Type = -1, Name = "字典", PID = 0, ParentType = -1, Icon = "/images/tree_node.png" };
                result.Data.Add(root);

                var model = new Sz_dictype();
                model.USERID = _currentUserService.GetCurrentUserID();
                // The type list is filtered by the current user through USERID on the model.
                var dictypeList = _fDbContext.Sz_dictype.FetchList(model);

                foreach (var o in dictypeList)
                {
                    // Type nodes use the type ID as both Id and BizID, so an item's TYPEID can
                    // serve directly as a parent node id.
                    root = new fTreeNode
                    {
                        Id = o.ID.ToInt(),
                        BizID = o.ID.ToInt(),
                        Type = 0,
                        Name = o.NAME,
                        PID = -1,
                        ParentType = 0,
                        Icon = "/images/tree_node.png"
                    };
                    result.Data.Add(root);
                }

                // Item node ids are shifted by the largest type ID so they cannot collide with
                // type node ids. For example, types 3 and 7 give an offset of 7. Item 2 then
                // becomes node 9, and a child item whose PID is 2 gets node PID 9. With no types,
                // the offset is 0.
                var maxTypeID = dictypeList.Count > 0 ? dictypeList.Max(p => p.ID.ToInt()) : 0;
                // The item list is fetched without a filter model, unlike the type query above.
                var dicList = _fDbContext.Sz_dic.FetchList();
                foreach (var o in dicList)
                {
                    root = new fTreeNode
                    {
                        Id = maxTypeID + o.ID.ToInt(),
                        BizID = o.ID.ToInt(),
                        Type = 1,
                        Name = o.NAME
                    };
                    // Items with a positive PID nest under the parent item's shifted node id. All
                    // other items hang directly under their type node, whose Id equals the TYPEID.
                    if (o.PID > 0)
                    {
                        root.Type = 2;
                        root.PID = maxTypeID + o.PID.ToInt();
                    }
                    else
                    {
                        root.Type = 1;
                        root.PID = o.TYPEID.ToInt();
                    }
                    // BizID keeps the unshifted item ID, so callers can map a node back to its
                    // row.
                    root.Icon = "/images/tree_node.png";
                    result.Data.Add(root);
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

        public Result<int> AddDictype(AddDictypeDto dto)
        {
            // Creates or updates a dictionary type. With an ID, it loads the stored row, refuses a
            // missing row or one owned by another user, and then overwrites the editable fields.
            // Without an ID, it inserts a fresh row. On success, Data holds the row's ID.
            var result = new Result<int>();
            try
            {
                var id = dto.ID;
                var name = dto.NAME;
                var code = dto.CODE;
                var sort = dto.SORT;
                var note = dto.NOTE;

                // Name and code are both required and are checked before any database access, so a
                // rejected edit changes nothing.
                if (string.IsNullOrEmpty(name))
                {
                    result.Success = false;
                    result.ErrorString = "请输入类名称!";
                    return result;
                }
                if (string.IsNullOrEmpty(code))
                {
                    result.Success = false;
                    result.ErrorString = "请输入类标识!";
                    return result;
                }

                var model = new Sz_dictype();
                if (!string.IsNullOrEmpty(id))
                {
                    // Convert.ToInt32 throws on non-numeric ID text, and the catch below turns
                    // that into Success false with the exception text.
                    model.ID = Convert.ToInt32(id);
                    // Fetch replaces the model with the stored row. Fields not assigned below,
                    // such as ADDTIME and GUID, therefore keep their stored values on an update.
                    model = _fDbContext.Sz_dictype.Fetch(new Sz_dictype { ID = model.ID });
                    // A row owned by a different user gets the same "无此ID!" answer as a missing
                    // one.
                    if (model == null || model.USERID != _currentUserService.GetCurrentUserID())
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                }

                model.NAME = name;
                model.CODE = code;
                // An empty SORT leaves the sort value untouched: the stored value on an edit, the
                // model default on an insert.
                if (!string.IsNullOrEmpty(sort))
                {
                    model.SORT = Convert.ToInt32(sort);
                }

                model.NOTE = note;
                model.USERID = _currentUserService.GetCurrentUserID();
                model.EDITTIME = DateTime.Now;
                var rlt = new ExecuteResult();
                // The choice between update and insert rests on ID: a loaded row carries its
                // positive ID, while a fresh model keeps its default and falls to insert.
                if (model.ID > 0)
                {
                    rlt = _fDbContext.Sz_dictype.Update(model);
                }
                else
                {
                    // ADDTIME and a new GUID are set only on insert, so edits keep the originals.
                    model.ADDTIME = DateTime.Now;
                    model.GUID = Guid.NewGuid().ToString();
                    rlt = _fDbContext.Sz_dictype.Insert(model);
                    // The ID from the insert result is copied back so it can be returned in Data
                    // below.
                    model.ID = rlt.ID;
                }
                result.Success = rlt.Success;
                result.ErrorString = rlt.ResultString;
                // Data is filled only when the write succeeded. On failure, ErrorString carries
                // the ResultString from the table accessor.
                if (rlt.Success)
                {
                    result.Data = new List<int>();
                    result.Data.Add(model.ID.ToInt());
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }
        public Result<Sz_dictype> FetchDictype(FetchDictypeDto dto)
        {
            // Reads one dictionary type by ID and returns it as a single-element list. An empty ID
            // or no matching row gives Success false with its own message.
            var result = new Result<Sz_dictype>();
            try
            {
                var id = dto.ID;
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                var pkid = id.ToInt();
                var obj = _fDbContext.Sz_dictype.Fetch(pkid);
                if (obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                result.Success = true;
                result.Data = new List<Sz_dictype>();
                result.Data.Add(obj);
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        public Result<int> AddDic(AddDicDto dto)
        {
            // Creates or updates a dictionary item, following the pattern of AddDictype. On
            // create, TYPEID comes from the DTO or, when that is empty, from the parent item named
            // by PID. On edit, the stored TYPEID and PID are kept, and the DTO's TYPEID and PID
            // are not read.
            var result = new Result<int>();
            try
            {
                var id = dto.ID;
                var typeId = dto.TYPEID;
                var pId = dto.PID;

                var name = dto.NAME;
                var code = dto.CODE;
                var sort = dto.SORT;
                var note = dto.NOTE;

                if (string.IsNullOrEmpty(name))
                {
                    result.Success = false;
                    result.ErrorString = "请输入项名称!";
                    return result;
                }
                if (string.IsNullOrEmpty(code))
                {
                    result.Success = false;
                    result.ErrorString = "请输入项标识!";
                    return result;
                }

                var model = new Sz_dic();
                if (!string.IsNullOrEmpty(id))
                {
                    model.ID = id.ToInt();
                    model = _fDbContext.Sz_dic.Fetch(new Sz_dic { ID = model.ID });
                    if (model == null || model.USERID != _currentUserService.GetCurrentUserID())
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                }
                else
                {
                    // When both TYPEID and PID are given for a new item, only TYPEID is used and
                    // PID stays unset on the model.
                    if (!string.IsNullOrEmpty(typeId))
                    {
                        model.TYPEID = typeId.ToInt();
                    }
                    else
                    {
                        // A new item needs either a TYPEID or a PID; with neither, nothing is
                        // written.
                        if (string.IsNullOrEmpty(pId))
                        {
                            result.Success = false;
                            result.ErrorString = "无 TYPEID或PID!";
                            return result;
                        }
                        model.PID = pId.ToInt();
                        // The parent item is fetched so the child inherits its TYPEID and lands in
                        // the same type. If no parent row is found, PID is still stored but TYPEID
                        // stays at its default.
                        var parent = _fDbContext.Sz_dic.Fetch(new Sz_dic { ID = model.PID.ToInt() });
                        if (parent != null)
                        {
                            model.TYPEID = parent.TYPEID;
                        }
                    }
                }



                model.NAME = name;
                model.CODE = code;
                if (!string.IsNullOrEmpty(sort))
                {
                    model.SORT = sort.ToInt();
                }

                model.NOTE = note;
                // USERID is reassigned to the current user on every save. The ownership check
                // above already guarantees it matches on edits.
                model.USERID = _currentUserService.GetCurrentUserID();
                model.EDITTIME = DateTime.Now;
                var rlt = new ExecuteResult();
                if (model.ID > 0)
                {
                    rlt = _fDbContext.Sz_dic.Update(model);
                }
                else
                {
                    model.ADDTIME = DateTime.Now;
                    model.GUID = Guid.NewGuid().ToString();
                    rlt = _fDbContext.Sz_dic.Insert(model);
                    model.ID = rlt.ID;
                }
                result.Success = rlt.Success;
                result.ErrorString = rlt.ResultString;
                if (rlt.Success)
                {
                    result.Data = new List<int>();
                    result.Data.Add(model.ID.ToInt());

                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        public Result<Sz_dic> FetchDic(FetchDicDto dto)
        {
            // Reads one dictionary item by ID as a single-element list. Each branch returns
            // directly, including the catch.
            var result = new Result<Sz_dic>();
            try
            {
                var id = dto.ID;
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                var pkid = id.ToInt();
                var obj = _fDbContext.Sz_dic.Fetch(pkid);
                if (obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                result.Success = true;
                result.Data = new List<Sz_dic>();
                result.Data.Add(obj);
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }


        public Result DelDictype(DelDictypeDto dto)
        {
            // Deletes one dictionary type owned by the current user. An empty ID, a missing row or
            // another owner gives Success false. Only the Sz_dictype row is passed to Delete here;
            // items with that TYPEID are not touched by this method.
            var result = new Result();
            try
            {
                var id = dto.ID;
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                var pkid = id.ToInt();
                var model = _fDbContext.Sz_dictype.Fetch(pkid);
                if (model == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                // Another user's row gets the same "未找到！" message as a missing one, so the caller
                // cannot tell the two cases apart.
                if (model.USERID != _currentUserService.GetCurrentUserID())
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                var rlt = _fDbContext.Sz_dictype.Delete(pkid);
                result.Success = rlt.Success;
                result.ErrorString = rlt.ResultString;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }
        public Result DelDic(DelDicDto dto)
        {
            // Deletes one dictionary item owned by the current user, with the same checks and
            // messages as DelDictype. Only this row is passed to Delete; items whose PID points at
            // it are not touched here.
            var result = new Result();
            try
            {
                var id = dto.ID;
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                var pkid = id.ToInt();
                var model = _fDbContext.Sz_dic.Fetch(pkid);
                if (model == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                if (model.USERID != _currentUserService.GetCurrentUserID())
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                var rlt = _fDbContext.Sz_dic.Delete(pkid);
                result.Success = rlt.Success;
                result.ErrorString = rlt.ResultString;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        public Sz_dic FetchDic(string dictype, string diccode)
        {
            // Backslashes are doubled and then single quotes are doubled before the type code goes
            // inside the quoted SQL literal below, so O'K becomes O''K. A null type code becomes
            // an empty string.
            var safeDictype = (dictype ?? "").Replace("\\", "\\\\").Replace("'", "''");
            // The SQL selects the items of the first type whose code matches. In memory, the
            // method then returns the first item whose CODE equals diccode by case-sensitive
            // ordinal string.Equals. It returns null when no type or no item matches.
            return _fDbContext.Sz_dic.FetchList("select * from Sz_dic where TYPEID=(select id from Sz_dictype where code='" + safeDictype + "' limit 1)").FirstOrDefault(p => diccode.Equals(p.CODE));
        }

        public Result<Key> FetchALLDic()
        {
            // Flattens every item into a Key carrying Name, Code, the parent's code as PCode and
            // the type's code as Type. Both tables are loaded once and matched in memory. Each
            // lookup is a linear scan, so the work grows with items times the size of both lists.
            var result = new Result<Key>();
            result.Data = new List<Key>();

            try
            {
                var typeList = _fDbContext.Sz_dictype.FetchList();
                var dicList = _fDbContext.Sz_dic.FetchList();
                foreach (var o in dicList)
                {
                    var key = new Key();
                    key.Name = o.NAME;
                    key.Code = o.CODE;

                    // PCode "0" marks a top-level item, while an empty PCode marks a PID whose
                    // parent is not in the loaded list.
                    if (o.PID > 0)
                    {
                        var p = dicList.FirstOrDefault(p => p.ID == o.PID.ToInt());
                        key.PCode = p == null ? "" : p.CODE;
                    }
                    else
                    {
                        key.PCode = "0";
                    }

                    // Type is left unset when the item's TYPEID matches no loaded type.
                    var type = typeList.FirstOrDefault(p => p.ID == o.TYPEID.ToInt());
                    if (type != null)
                    {
                        key.Type = type.CODE;
                    }

                    result.Data.Add(key);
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

        public Result<Org_user> FetchCurrUser()
        {
            // Returns the current user's row. When none is found, it returns an empty Org_user
            // with Success true, so a successful result always holds exactly one element.
            var result = new Result<Org_user>();
            try
            {

                var user = _fDbContext.Org_user.Fetch(_currentUserService.GetCurrentUserID());
                if (user == null)
                {
                    user = new Org_user();
                }

                result.Success = true;
                result.Data = new List<Org_user> { user };
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// 更新当前登录人基础信息。
        /// </summary>
        public Result<int> UpdateCurrUser(UpdateCurrUserDto dto)
        {
            // Copies ZWM to CNNAME, EMAIL to EMAIL and MOBILE to PHONE without emptiness checks,
            // so empty values blank the stored fields. Only Success and ErrorString are set; Data
            // stays empty even on success.
            var result = new Result<int>();
            try
            {
                var zwm = dto.ZWM;
                var email = dto.EMAIL;
                var phone = dto.MOBILE;
                var user = _fDbContext.Org_user.Fetch(_currentUserService.GetCurrentUserID());
                if (user == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到当前用户对象";
                    return result;
                }
                user.CNNAME = zwm;
                user.EMAIL = email;
                user.PHONE = phone;

                // The current user id and the edit time are stamped on the row just before the
                // update.
                user.USERID = _currentUserService.GetCurrentUserID();
                user.EDITTIME = DateTime.Now;
                var rlt = _fDbContext.Org_user.Update(user);

                result.Success = rlt.Success;
                result.ErrorString = rlt.ResultString;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        public Result UpdatePWD(UpdatePWDDto dto)
        {
            // Checks run in a fixed order: old, new and confirmation passwords non-empty; the two
            // new entries equal; the user row present; the old password matching. The first
            // failure returns its own message, and nothing is written.
            var result = new Result();
            try
            {
                var oldpwd = dto.OLDPWD;
                var newpwd1 = dto.NEWPWD1;
                var newpwd2 = dto.NEWPWD2;

                if (string.IsNullOrEmpty(oldpwd))
                {
                    result.Success = false;
                    result.ErrorString = "请输入原密码！";
                    return result;
                }

                if (string.IsNullOrEmpty(newpwd1))
                {
                    result.Success = false;
                    result.ErrorString = "请输入新密码！";
                    return result;
                }

                if (string.IsNullOrEmpty(newpwd2))
                {
                    result.Success = false;
                    result.ErrorString = "请输入确认新密码！";
                    return result;
                }

                if (newpwd1 != newpwd2)
                {
                    result.Success = false;
                    result.ErrorString = "两次密码输入不一致！";
                    return result;
                }

                var user = _fDbContext.Org_user.Fetch(_currentUserService.GetCurrentUserID());
                if (user == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到当前用户对象";
                    return result;
                }

                // The stored PASSWORD is compared with Common.Md5 of the typed old password, so
                // the column holds that function's output. The new password goes through the same
                // function so later checks still match.
                if (Common.Md5(oldpwd) != user.PASSWORD)
                {
                    result.Success = false;
                    result.ErrorString = "原密码错误！";
                    return result;
                }

                user.PASSWORD = Common.Md5(newpwd1);
                user.EDITTIME = DateTime.Now;
                var rlt = _fDbContext.Org_user.Update(user);

                result.Success = rlt.Success;
                result.ErrorString = rlt.ResultString;
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        public Result<Sz_syncapp> FetchSyncappList(FetchSyncappListDto dto)
        {
            // Returns a page of sync-app records. ORDERBY "1", "2" and "3" sort by THIRDNAME,
            // APPNAME and APPID, and the keyword applies to all three fields. No USERID is put on
            // the filter model. The page size is whatever _PageSize currently holds.
            var result = new Result<Sz_syncapp>();
            try
            {
                var orderBy = dto.ORDERBY;
                var orderType = dto.ORDERTYPE;
                var pageIndex = dto.PAGEINDEX;
                var keyword = dto.KEYWORD;

                var pagedQuery = new PagedQuery { IdField = "ID" };
                pagedQuery.PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : pageIndex.ToInt();
                if (!string.IsNullOrEmpty(orderBy))
                {
                    switch (orderBy)
                    {
                        case "1":
                            pagedQuery.SortClause = "THIRDNAME ";
                            break;
                        case "2":
                            pagedQuery.SortClause = "APPNAME ";
                            break;
                        case "3":
                            pagedQuery.SortClause = "APPID ";
                            break;
                    }
                    pagedQuery.SortClause += orderType == "0" ? "desc" : "asc";
                }
                else
                {
                    pagedQuery.SortClause = "ID desc";
                }
                var model = new Sz_syncapp();

                if (!string.IsNullOrEmpty(keyword))
                {
                    model.THIRDNAME = "%" + keyword + "%";
                    model.APPNAME = "%" + keyword + "%";
                    model.APPID = "%" + keyword + "%";
                }

                pagedQuery.PageSize = _PageSize;
                result.Data = _fDbContext.Sz_syncapp.FetchPageList(model, pagedQuery);

                result.Success = true;
                result.Total = _fDbContext.Sz_syncapp.FetchCount(model, pagedQuery);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        public Result<int> AddSyncApp(AddSyncAppDto dto)
        {
            // Creates or updates a sync-app record, with the same ownership check as the
            // dictionary saves. TBFMC goes to THIRDNAME, YYMC to APPNAME and YYID to APPID, and
            // all three are required. MY goes to APPSECRET exactly as given and may be empty.
            var result = new Result<int>();
            try
            {
                var id = dto.ID;
                var tbfmc = dto.TBFMC;
                var yymc = dto.YYMC;
                var yyid = dto.YYID;
                var my = dto.MY;
                var status = dto.STATUS;

                if (string.IsNullOrEmpty(tbfmc))
                {
                    result.Success = false;
                    result.ErrorString = "请输入同步方名称!";
                    return result;
                }
                if (string.IsNullOrEmpty(yymc))
                {
                    result.Success = false;
                    result.ErrorString = "请输入应用名称!";
                    return result;
                }
                if (string.IsNullOrEmpty(yyid))
                {
                    result.Success = false;
                    result.ErrorString = "请输入应用ID!";
                    return result;
                }

                var model = new Sz_syncapp();
                if (!string.IsNullOrEmpty(id))
                {
                    model.ID = id.ToInt();
                    model = _fDbContext.Sz_syncapp.Fetch(new Sz_syncapp { ID = model.ID });
                    if (model == null || model.USERID != _currentUserService.GetCurrentUserID())
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                }

                model.THIRDNAME = tbfmc;
                model.APPNAME = yymc;
                model.APPID = yyid;
                model.APPSECRET = my;
                // STATUS becomes 1 only for the exact string "1". Anything else, null included,
                // gives 0, so an edit sent without STATUS stores 0.
                model.STATUS = ("1".Equals(status) ? 1 : 0);

                model.USERID = _currentUserService.GetCurrentUserID();
                model.EDITTIME = DateTime.Now;
                var rlt = new ExecuteResult();
                if (model.ID > 0)
                {
                    rlt = _fDbContext.Sz_syncapp.Update(model);
                }
                else
                {
                    // Only ADDTIME is set on insert; unlike the dictionary rows, no GUID is
                    // assigned.
                    model.ADDTIME = DateTime.Now;
                    rlt = _fDbContext.Sz_syncapp.Insert(model);
                    model.ID = rlt.ID;
                }
                result.Success = rlt.Success;
                result.ErrorString = rlt.ResultString;
                if (rlt.Success)
                {
                    result.Data = new List<int>();
                    result.Data.Add(model.ID.ToInt());
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        public Result<Sz_syncapp> FetchSyncApp(FetchSyncAppDto dto)
        {
            // Reads one sync-app record by ID as a single-element list, with the same messages as
            // the other single-row fetches.
            var result = new Result<Sz_syncapp>();
            try
            {
                var id = dto.ID;
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                var pkid = id.ToInt();
                var obj = _fDbContext.Sz_syncapp.Fetch(pkid);
                if (obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                result.Success = true;
                result.Data = new List<Sz_syncapp>();
                result.Data.Add(obj);
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        public Result DelSyncApp(DelSyncAppDto dto)
        {
            // Deletes one sync-app record owned by the current user. A missing row and another
            // owner both answer "未找到！".
            var result = new Result();
            try
            {
                var id = dto.ID;
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                var pkid = id.ToInt();
                var model = _fDbContext.Sz_syncapp.Fetch(pkid);
                if (model == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                if (model.USERID != _currentUserService.GetCurrentUserID())
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                var rlt = _fDbContext.Sz_syncapp.Delete(pkid);
                result.Success = rlt.Success;
                result.ErrorString = rlt.ResultString;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        public Result<Sz_accesslog_EX> FetchLogList(FetchLogListDto dto)
        {
            // Returns a page of access-log rows, each turned into an Sz_accesslog_EX with a page
            // name by CreateLogEX. Possible filters are owner, keyword on URL and IP, one calendar
            // day and a module number. Data starts as an empty list, so it is never null even when
            // an exception is caught.
            var result = new Result<Sz_accesslog_EX> { Data = new List<Sz_accesslog_EX>() };
            try
            {
                var pageIndex = dto.PAGEINDEX;
                var module = dto.MODULE;
                var keyword = dto.KEYWORD;
                var date = dto.DATE;
                var orderBy = dto.ORDERBY;
                var orderType = dto.ORDERTYPE;

                var pagedQuery = new PagedQuery { IdField = "ID" };
                pagedQuery.SortClause = "ID desc";
                // Convert.ToInt32 throws on non-numeric page text; the catch reports it.
                pagedQuery.PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : Convert.ToInt32(pageIndex);
                var model = new Sz_accesslog();
                // Admins get no USERID filter and see every user's rows; everyone else sees only
                // their own.
                if (!_currentUserService.IsAdmin())
                {
                    model.USERID = _currentUserService.GetCurrentUserID();
                }
                pagedQuery.PageSize = _PageSize;
                if (!string.IsNullOrEmpty(keyword))
                {
                    model.URL = "%" + keyword + "%";
                    model.IP = "%" + keyword + "%";
                }
                if (!string.IsNullOrEmpty(date))
                {
                    // DATE is parsed by Convert.ToDateTime using the current culture, and
                    // unparseable text throws into the catch. Only the date part is used. A value
                    // on day d of month m in year y produces "year(addtime)=y and month(addtime)=m
                    // and day(addtime)=d" as a raw WhereClause.
                    var dd = Convert.ToDateTime(date);
                    pagedQuery.WhereClause = "year(addtime)=" + dd.Year + " and month(addtime)=" + dd.Month + " and day(addtime)=" + dd.Day;
                }

                if (!string.IsNullOrEmpty(module))
                {
                    // MODULE must be numeric text; Convert.ToInt32 throws otherwise.
                    model.MODULE = Convert.ToInt32(module);
                }
                if (!string.IsNullOrEmpty(orderBy))
                {
                    // ORDERBY "1", "2" and "3" sort by MODULE, ADDTIME and IP, with the same
                    // desc/asc rule as the other lists.
                    switch (orderBy)
                    {
                        case "1":
                            pagedQuery.SortClause = "MODULE ";
                            break;
                        case "2":
                            pagedQuery.SortClause = "ADDTIME ";
                            break;
                        case "3":
                            pagedQuery.SortClause = "IP ";
                            break;
                    }
                    pagedQuery.SortClause += orderType == "0" ? "desc" : "asc";
                }
                else
                {
                    pagedQuery.SortClause = "id desc";
                }
                // Every row on the page goes through CreateLogEX, which reads the request host and
                // rebuilds the URL list on each call.
                foreach (var o in _fDbContext.Sz_accesslog.FetchPageList(model, pagedQuery))
                {
                    result.Data.Add(CreateLogEX(o));
                }
                result.Success = true;
                result.Total = _fDbContext.Sz_accesslog.FetchCount(model, pagedQuery);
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
        /// 日志项及其页面名：本站URL以页面的action结尾的，取该页面名，否则为“其他”
        /// </summary>
        private Sz_accesslog_EX CreateLogEX(Sz_accesslog o)
        {
            // The host comes from the current request, so this works only while an HttpContext
            // exists, that is, during a request.
            var host = _httpContextAccessor.HttpContext.Request.Host.Value;
            var arr = CreateURLList();
            var e = new Sz_accesslog_EX(o);
            // Every entry is tested and a later match overwrites an earlier one, so the last match
            // in list order wins. For example, a URL ending "/AddDepart" matches both "部门新建" and
            // "部门编辑" and ends up as "部门编辑".
            foreach (var m in arr)
            {
                // The leading "/" forces a match on the whole last path segment. A URL ending
                // "/AddDictype" therefore does not match the code "AddDic". The comparison ignores
                // case, so "/adddepart" still matches.
                var s = "/" + m.Code;

                // The URL must also begin with the current host value, so rows recorded under any
                // other host fall through to "其他".
                if (o.URL.StartsWith(host) && o.URL.EndsWith(s, StringComparison.OrdinalIgnoreCase))
                {
                    e.PAGENAME = m.Name;
                }
            }
            if (string.IsNullOrEmpty(e.PAGENAME))
            {
                e.PAGENAME = "其他";
            }
            return e;
        }

        public List<Key> CreateURLList()
        {
            // Builds a new list on every call, mapping a URL's last segment to a display name. The
            // entries are grouped by module: list page, add page, create, edit and delete. Create
            // and edit share the same code, so CreateLogEX, which keeps the last match, always
            // shows the edit name for them. Reordering entries changes which name is shown.
            var rlt = new List<Key>();

            var key = new Key { Code = "DepartTree", Name = "部门列表页面" };
            rlt.Add(key);
            key = new Key { Code = "DepartAdd", Name = "部门新建页面" };
            rlt.Add(key);
            key = new Key { Code = "AddDepart", Name = "部门新建" };
            rlt.Add(key);
            key = new Key { Code = "AddDepart", Name = "部门编辑" };
            rlt.Add(key);
            key = new Key { Code = "DelDepart", Name = "部门删除" };
            rlt.Add(key);

            key = new Key { Code = "UserTree", Name = "用户列表页面" };
            rlt.Add(key);
            key = new Key { Code = "UserAdd", Name = "用户新建页面" };
            rlt.Add(key);
            key = new Key { Code = "AddUser", Name = "用户新建" };
            rlt.Add(key);
            key = new Key { Code = "AddUser", Name = "用户编辑" };
            rlt.Add(key);
            key = new Key { Code = "DelUser", Name = "用户删除" };
            rlt.Add(key);

            key = new Key { Code = "DicTree", Name = "字典列表页面" };
            rlt.Add(key);
            key = new Key { Code = "DictypeAdd", Name = "字典类新建页面" };
            rlt.Add(key);
            key = new Key { Code = "AddDictype", Name = "字典类新建" };
            rlt.Add(key);
            key = new Key { Code = "AddDictype", Name = "字典类编辑" };
            rlt.Add(key);
            key = new Key { Code = "DelDictype", Name = "字典类删除" };
            rlt.Add(key);

            key = new Key { Code = "DicAdd", Name = "字典项新建页面" };
            rlt.Add(key);
            key = new Key { Code = "AddDic", Name = "字典项新建" };
            rlt.Add(key);
            key = new Key { Code = "AddDic", Name = "字典项编辑" };
            rlt.Add(key);
            key = new Key { Code = "DelDic", Name = "字典项删除" };
            rlt.Add(key);

            key = new Key { Code = "FlowList", Name = "流程列表页面" };
            rlt.Add(key);
            key = new Key { Code = "FlowAdd", Name = "流程新建页面" };
            rlt.Add(key);
            key = new Key { Code = "AddFlow", Name = "流程新建" };
            rlt.Add(key);
            key = new Key { Code = "AddFlow", Name = "流程编辑" };
            rlt.Add(key);
            key = new Key { Code = "DelFlow", Name = "流程删除" };
            rlt.Add(key);

            key = new Key { Code = "NodeList", Name = "流程设计页面" };
            rlt.Add(key);
            key = new Key { Code = "NodeAdd", Name = "流程节点新建页面" };
            rlt.Add(key);
            key = new Key { Code = "AddFlowNode", Name = "流程节点新建" };
            rlt.Add(key);
            key = new Key { Code = "AddFlowNode", Name = "流程节点编辑" };
            rlt.Add(key);
            key = new Key { Code = "DelFlowNode", Name = "流程节点删除" };
            rlt.Add(key);

            key = new Key { Code = "TableList", Name = "表格列表页面" };
            rlt.Add(key);
            key = new Key { Code = "TableAdd", Name = "表格新建页面" };
            rlt.Add(key);
            key = new Key { Code = "AddTable", Name = "表格新建" };
            rlt.Add(key);
            key = new Key { Code = "AddTable", Name = "表格编辑" };
            rlt.Add(key);
            key = new Key { Code = "DelTable", Name = "表格删除" };
            rlt.Add(key);

            key = new Key { Code = "FieldList", Name = "表格设计页面" };
            rlt.Add(key);
            key = new Key { Code = "FieldAdd", Name = "字段新建页面" };
            rlt.Add(key);
            key = new Key { Code = "AddField", Name = "字段新建" };
            rlt.Add(key);
            key = new Key { Code = "AddField", Name = "字段编辑" };
            rlt.Add(key);
            key = new Key { Code = "DelField", Name = "字段删除" };
            rlt.Add(key);

            key = new Key { Code = "PrivilegeTree", Name = "资源树页面" };
            rlt.Add(key);
            key = new Key { Code = "PrivilegeAdd", Name = "资源新建页面" };
            rlt.Add(key);
            key = new Key { Code = "AddResource", Name = "资源新建" };
            rlt.Add(key);
            key = new Key { Code = "AddResource", Name = "资源编辑" };
            rlt.Add(key);
            key = new Key { Code = "DelResource", Name = "资源删除" };
            rlt.Add(key);

            key = new Key { Code = "RoleList", Name = "角色列表页面" };
            rlt.Add(key);
            key = new Key { Code = "RoleAdd", Name = "角色新建页面" };
            rlt.Add(key);
            key = new Key { Code = "AddRole", Name = "角色新建" };
            rlt.Add(key);
            key = new Key { Code = "AddRole", Name = "角色编辑" };
            rlt.Add(key);
            key = new Key { Code = "DelRole", Name = "角色删除" };
            rlt.Add(key);


            key = new Key { Code = "ReportList", Name = "报表列表页面" };
            rlt.Add(key);
            key = new Key { Code = "ReportAdd", Name = "报表新建页面" };
            rlt.Add(key);
            key = new Key { Code = "AddReport", Name = "报表新建" };
            rlt.Add(key);
            key = new Key { Code = "AddReport", Name = "报表编辑" };
            rlt.Add(key);
            key = new Key { Code = "DelReport", Name = "报表删除" };
            rlt.Add(key);

            key = new Key { Code = "ReportDesign", Name = "报表设计页面" };
            rlt.Add(key);
            key = new Key { Code = "ReportElemAdd", Name = "报表元素新建页面" };
            rlt.Add(key);
            key = new Key { Code = "AddReportElem", Name = "报表元素新建" };
            rlt.Add(key);
            key = new Key { Code = "AddReportElem", Name = "报表元素编辑" };
            rlt.Add(key);
            key = new Key { Code = "DelReportElem", Name = "报表元素删除" };
            rlt.Add(key);

            // The log screen has a single list-page entry with no create, edit or delete actions.
            key = new Key { Code = "Log", Name = "日志列表页面" };
            rlt.Add(key);

            // Entries for the current user's own pages and the two actions that update the profile
            // and the password.
            key = new Key { Code = "PwdUpdate", Name = "密码修改页面" };
            rlt.Add(key);
            key = new Key { Code = "Userinfo", Name = "我的页面" };
            rlt.Add(key);
            key = new Key { Code = "UpdateCurruserpwd", Name = "密码修改" };
            rlt.Add(key);
            key = new Key { Code = "UpdateCurruser", Name = "我的基础信息修改" };
            rlt.Add(key);

            return rlt;
        }

        public Result<Sz_accesslog_EX> FetchLog(FetchLogDto data)
        {
            // Reads one access-log row by ID and returns it with its page name from CreateLogEX.
            // Missing ID and missing row return the same messages as the other single-row fetches.
            var result = new Result<Sz_accesslog_EX>();
            try
            {
                var id = data.ID;
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                var obj = _fDbContext.Sz_accesslog.Fetch(id.ToInt());
                if (obj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                result.Success = true;
                result.Data = new List<Sz_accesslog_EX>();
                result.Data.Add(CreateLogEX(obj));
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }
    }
}
