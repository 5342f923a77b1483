/*
 * Serves a sync API through which a calling application, identified by an app ID registered in
 * Sz_syncapp, reads and writes departments, users, form data and workflow status. Either Dispatch
 * overload validates the request and checks that the app record exists with a nonzero STATUS. It
 * then stores that record's USERID in _UserID, picks a handler by the lower-cased FunctionName,
 * and deserializes the JSON Data string into that handler's own request type. Handlers report
 * success as Status 0 or failure as -1, with any caught exception written into Message. GetUser,
 * GetData and GetFlowStatus return only rows whose version is above the caller's Ver, and the
 * write handlers raise VER, so a caller can fetch just what changed since its last sync.
 */
using Fdb;
using Fdb.Model;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Business.UtilHelper;

namespace Business.SyncApi
{
    public class SyncApiService : ISyncApiService
    {
        /// <summary>
        /// USERID of the app behind the current call. Dispatch sets it before any handler runs, and
        /// the add/update handlers stamp it onto new or edited rows. Calling those handlers without
        /// Dispatch leaves whatever an earlier call set, or 0 on a fresh instance.
        /// </summary>
        private int _UserID;
        private readonly FDbcontext _fDbContext;
        private readonly Report.IReportService _reportService;
        private readonly Depart.IDepartService _departService;
        public SyncApiService(FDbcontext fDbContext
            , Report.IReportService reportService
            , Depart.IDepartService departService)
        {
            _fDbContext = fDbContext;
            _reportService = reportService;
            _departService = departService;
        }
        /// <summary>
        /// Entry point for an already-bound request. It returns Status -1 early when the body or
        /// its Data is null, AppID is empty, the app is unknown, or the app's STATUS is 0; each
        /// case has its own message.
        /// </summary>
        public SyncResponseBase Dispatch(SyncRequestBase dto)
        {
            SyncResponseBase result = new SyncResponseBase();
            if (dto == null || dto.Data == null)
            {
                result.Status = -1;
                result.Message = "请求格式不对";
                return result;
            }
            if (string.IsNullOrEmpty(dto.AppID))
            {
                result.Status = -1;
                result.Message = "应用ID空";
                return result;
            }
            // Looks the app up with a probe record that carries only APPID.
            Sz_syncapp sz_syncapp = _fDbContext.Sz_syncapp.Fetch(new Sz_syncapp()
                                                                        {
                                                                            APPID = dto.AppID
                                                                        });
            if (sz_syncapp == null || sz_syncapp.STATUS == 0)
            {
                result.Status = -1;
                // An unregistered app and a registered but disabled app get different messages.
                result.Message = sz_syncapp == null ? "未授权" : "授权失效";
                return result;
            }
            // Must run before the switch, because the add/update handlers read _UserID.
            _UserID = sz_syncapp.USERID.ToInt();
            // Matching is case-insensitive: "GetDepart" and "getdepart" reach the same case.
            switch (dto.FunctionName.ToStringEx().ToLower()) 
            {
                case "getdepart":
                    // Data is itself a JSON string, deserialized a second time into the handler's
                    // request type. Malformed Data text throws JsonException here rather than
                    // producing a Status -1 response.
                    SyncGetDepartRequest syncGetDepartRequest = JsonSerializer.Deserialize<SyncGetDepartRequest>(dto.Data);
                    result = GetDepart(syncGetDepartRequest);
                    break;
                case "getuser":
                    SyncGetUserRequest syncGetUserRequest = JsonSerializer.Deserialize<SyncGetUserRequest>(dto.Data);
                    result = GetUser(syncGetUserRequest);
                    break;
                case "addorupdatedepart":
                    SyncAddOrUpdateDepartRequest syncAddOrUpdateDepartRequest = JsonSerializer.Deserialize<SyncAddOrUpdateDepartRequest>(dto.Data);
                    result = AddOrUpdateDepart(syncAddOrUpdateDepartRequest);
                    break;
                case "addorupdateuser":
                    SyncAddOrUpdateUserRequest syncAddOrUpdateUserRequest = JsonSerializer.Deserialize<SyncAddOrUpdateUserRequest>(dto.Data);
                    result = AddOrUpdateUser(syncAddOrUpdateUserRequest);
                    break;
                case "getdata":
                    SyncGetDataRequest syncGetDataRequest = JsonSerializer.Deserialize<SyncGetDataRequest>(dto.Data);
                    result = GetData(syncGetDataRequest);
                    break;
                case "addorupdatedata":
                    SyncAddOrUpdateDataRequest syncAddOrUpdateDataRequest = JsonSerializer.Deserialize<SyncAddOrUpdateDataRequest>(dto.Data);
                    result = AddOrUpdateData(syncAddOrUpdateDataRequest);
                    break;
                case "getflowstatus":
                    SyncGetFlowStatusRequest syncGetFlowStatusRequest = JsonSerializer.Deserialize<SyncGetFlowStatusRequest>(dto.Data);
                    result = GetFlowStatus(syncGetFlowStatusRequest);
                    break;
                // An unrecognized FunctionName yields Status -1 and no Data.
                default:
                    result.Status = -1;
                    result.Message = "接口方法不存在";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Same checks and dispatch as the other overload, but for raw JSON text. An empty string
        /// is rejected first.
        /// </summary>
        public SyncResponseBase Dispatch(string request)
        {
            SyncResponseBase result = new SyncResponseBase();
            if (string.IsNullOrEmpty(request))
            {
                result.Status = -1;
                result.Message = "空请求";
                return result;
            }
            SyncRequestBase dto = null;
            try
            {
                // Parse errors are swallowed so they fall into the same bad-format response as a
                // null body. A literal JSON null also yields a null dto.
                dto = JsonSerializer.Deserialize<SyncRequestBase>(request);
            }
            catch (JsonException)
            {
            }
            if (dto == null || dto.Data == null)
            {
                result.Status = -1;
                result.Message = "请求格式不对";
                return result;
            }
            if (string.IsNullOrEmpty(dto.AppID))
            {
                result.Status = -1;
                result.Message = "应用ID空";
                return result;
            }
            Sz_syncapp sz_syncapp = _fDbContext.Sz_syncapp.Fetch(new Sz_syncapp()
            {
                APPID = dto.AppID
            });
            if (sz_syncapp == null || sz_syncapp.STATUS == 0)
            {
                result.Status = -1;
                result.Message = sz_syncapp == null ? "未授权" : "授权失效";
                return result;
            }
            // As above, this must be set before any handler in the switch runs.
            _UserID = sz_syncapp.USERID.ToInt();
            switch (dto.FunctionName.ToStringEx().ToLower())
            {
                case "getdepart":
                    SyncGetDepartRequest syncGetDepartRequest = JsonSerializer.Deserialize<SyncGetDepartRequest>(dto.Data);
                    result = GetDepart(syncGetDepartRequest);
                    break;
                case "getuser":
                    SyncGetUserRequest syncGetUserRequest = JsonSerializer.Deserialize<SyncGetUserRequest>(dto.Data);
                    result = GetUser(syncGetUserRequest);
                    break;
                case "addorupdatedepart":
                    SyncAddOrUpdateDepartRequest syncAddOrUpdateDepartRequest = JsonSerializer.Deserialize<SyncAddOrUpdateDepartRequest>(dto.Data);
                    result = AddOrUpdateDepart(syncAddOrUpdateDepartRequest);
                    break;
                case "addorupdateuser":
                    SyncAddOrUpdateUserRequest syncAddOrUpdateUserRequest = JsonSerializer.Deserialize<SyncAddOrUpdateUserRequest>(dto.Data);
                    result = AddOrUpdateUser(syncAddOrUpdateUserRequest);
                    break;
                case "getdata":
                    SyncGetDataRequest syncGetDataRequest = JsonSerializer.Deserialize<SyncGetDataRequest>(dto.Data);
                    result = GetData(syncGetDataRequest);
                    break;
                case "addorupdatedata":
                    SyncAddOrUpdateDataRequest syncAddOrUpdateDataRequest = JsonSerializer.Deserialize<SyncAddOrUpdateDataRequest>(dto.Data);
                    result = AddOrUpdateData(syncAddOrUpdateDataRequest);
                    break;
                case "getflowstatus":
                    SyncGetFlowStatusRequest syncGetFlowStatusRequest = JsonSerializer.Deserialize<SyncGetFlowStatusRequest>(dto.Data);
                    result = GetFlowStatus(syncGetFlowStatusRequest);
                    break;
                default:
                    result.Status = -1;
                    result.Message = "接口方法不存在";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns every department, ignoring the request's contents and its Ver. Each row is
        /// mapped to its GUID, parent GUID, name, code, status and version.
        /// </summary>
        public SyncResponseBase GetDepart(SyncGetDepartRequest syncGetDepartRequest)
        {
            SyncResponseBase result = new SyncResponseBase();
            List<SyncGetDepartResponseData> lst_SyncGetDepartResponseData = new List<SyncGetDepartResponseData>();
            try
            { 
                // Departments come back in whatever order FetchList yields them.
                foreach(Org_depart org_Depart in _fDbContext.Org_depart.FetchList())
                {
                    SyncGetDepartResponseData syncGetDepartResponseData = new SyncGetDepartResponseData()
                    {
                        DeptGUID = org_Depart.GUID,
                        PDeptGUID = org_Depart.PGUID,
                        DeptName = org_Depart.NAME,
                        DeptCode = org_Depart.CODE,
                        Status = org_Depart.STATUS,
                        Ver = org_Depart.VER
                    };
                    lst_SyncGetDepartResponseData .Add(syncGetDepartResponseData);
                }
                result.Status = 0;
                result.Message = "成功";
                result.Data = JsonSerializer.Serialize<List<SyncGetDepartResponseData>>(lst_SyncGetDepartResponseData);
                // Sign is computed from the final Data string, so Data must not change after this
                // line or the two would no longer match.
                result.Sign = Common.Md5(result.Data);


            }
            catch (Exception ex)
            {
                result.Status = -1;
                // Message carries the full exception text, including the stack trace. Data and
                // Sign stay unset.
                result.Message = "失败 " + ex.ToString();
            }
            return result;
        }
        /// <summary>
        /// Returns only users whose VER is greater than the request's Ver. With Ver 5, rows at VER
        /// 6 and above come back; with Ver 0, every user with a positive version. A null request
        /// throws inside the try and ends as Status -1.
        /// </summary>
        public SyncResponseBase GetUser(SyncGetUserRequest syncGetUserRequest)
        {
            SyncResponseBase result = new SyncResponseBase();
            List<SyncGetUserResponseData> lst_SyncGetUserResponseData = new List<SyncGetUserResponseData>();
            try
            {
                foreach (Org_user org_User in _fDbContext.Org_user.FetchList("select * from Org_user where ver > " + syncGetUserRequest.Ver))
                {
                    // CNNAME is returned as Name and LOGINNAME as Code.
                    SyncGetUserResponseData syncGetUserResponseData = new SyncGetUserResponseData()
                    {
                        DeptGUID = org_User.DEPARTGUID,
                        UserGUID = org_User.GUID,
                        Name = org_User.CNNAME,
                        Code = org_User.LOGINNAME,
                        Email = org_User.EMAIL,
                        Phone = org_User.PHONE,
                        Status = org_User.STATUS,
                        Ver = org_User.VER
                    };
                    lst_SyncGetUserResponseData.Add(syncGetUserResponseData);
                }
                result.Status = 0;
                result.Message = "成功";
                result.Data = JsonSerializer.Serialize<List<SyncGetUserResponseData>>(lst_SyncGetUserResponseData);
                result.Sign = Common.Md5(result.Data);


            }
            catch (Exception ex)
            {
                result.Status = -1;
                result.Message = "失败 " + ex.ToString();
            }
            return result;

        }
        /// <summary>
        /// Creates or updates a department keyed by DeptGUID. For an existing row, name, code,
        /// status and parent GUID are compared with the request. If none differ, nothing is written
        /// and Message reports no change; VER was still incremented in memory, but that value is
        /// never saved. New rows start at VER 1 with _UserID as owner. Existing rows that are
        /// written get VER plus one, e.g. VER 4 becomes 5.
        /// </summary>
        public SyncResponseBase AddOrUpdateDepart(SyncAddOrUpdateDepartRequest syncAddOrUpdateDepartRequest)
        {
            SyncResponseBase result = new SyncResponseBase();
            bool isChange = false;
            try
            {
                
                Org_depart org_depart = _fDbContext.Org_depart.Fetch(new Org_depart()
                {
                    GUID = syncAddOrUpdateDepartRequest.DeptGUID,
                });
                // The parent is looked up separately; a missing parent is handled below rather
                // than rejected.
                Org_depart org_depart_pid = _fDbContext.Org_depart.Fetch(new Org_depart()
                {
                    GUID = syncAddOrUpdateDepartRequest.PDeptGUID,
                });
                // A new department always counts as changed, so it is always written.
                if (org_depart == null)
                {
                    
                    org_depart = new Org_depart();
                    org_depart.USERID = _UserID;
                    org_depart.ADDTIME = DateTime.Now;
                    org_depart.VER = 1;
                    isChange = true;
                }
                else
                {
                    if (!syncAddOrUpdateDepartRequest.DeptName.ToStringEx().Equals(org_depart.NAME))
                    {
                        isChange = true;
                    }
                    if (!syncAddOrUpdateDepartRequest.DeptCode.ToStringEx().Equals(org_depart.CODE))
                    {
                        isChange = true;
                    }
                    if (syncAddOrUpdateDepartRequest.Status != org_depart.STATUS)
                    {
                        isChange = true;
                    }
                    string org_depart_pid_GUID = org_depart.PGUID.ToStringEx();
                    if (!syncAddOrUpdateDepartRequest.PDeptGUID.ToStringEx().Equals(org_depart_pid_GUID))
                    {
                        isChange = true;
                    }
                    org_depart.VER = org_depart.VER + 1;
                }
                // Request values are copied even when unchanged; only isChange decides whether
                // anything is saved.
                org_depart.NAME = syncAddOrUpdateDepartRequest.DeptName;
                org_depart.CODE = syncAddOrUpdateDepartRequest.DeptCode;
                org_depart.GUID = syncAddOrUpdateDepartRequest.DeptGUID;
                org_depart.PGUID = syncAddOrUpdateDepartRequest.PDeptGUID;
                // When the parent exists, PID takes the parent's numeric ID.
                if (org_depart_pid != null)
                {
                    org_depart.PID = org_depart_pid.ID.ToInt();
                }
                else//如果父节点没找，就找根节点，如没有，就新建根节点
                {

                    // Falls back to the record whose PID is 0, which is used here as the root.
                    Org_depart org_depart_pid_default = _fDbContext.Org_depart.Fetch(new Org_depart()
                    {
                        PID = 0,
                    });
                    // The ID check keeps the root from becoming its own parent when the request
                    // targets the root itself. In that case, or when no root exists, PID becomes 0
                    // and the department sits at the top. Attaching under the root counts as a
                    // change even when the stored parent GUID matched the request.
                    if (org_depart_pid_default != null && org_depart_pid_default.ID != org_depart.ID)
                    {
                        org_depart.PGUID = org_depart_pid_default.GUID;
                        org_depart.PID = org_depart_pid_default.ID.ToInt();
                        if (!isChange)
                        {
                            isChange = true;
                        }
                    }
                    else
                    {
                        org_depart.PID = 0;
                    }
                }
                // Called only after PID and PGUID are settled, because the record passed in
                // carries them.
                org_depart.FULLNAME = _departService.FetchDepartFullName(org_depart);
                org_depart.STATUS = syncAddOrUpdateDepartRequest.Status;
                org_depart.EDITTIME = DateTime.Now;
                if (isChange)
                {
                    ExecuteResult executeResult = _fDbContext.Org_depart.WriteToDb(org_depart);
                    // Success maps to 0; a failed write maps to -1 with the store's ResultString
                    // appended to Message.
                    result.Status = executeResult.Success ?0:-1;
                    result.Message = executeResult.Success ? "成功" : "失败 " + executeResult.ResultString;
                }
                else
                {
                    result.Status = 0;
                    result.Message = "未变化";
                }
            }
            catch (Exception ex)
            {
                result.Status = -1;
                result.Message = "失败 " + ex.ToString();
            }
            return result;
        }
        /// <summary>
        /// Creates or updates a user keyed by GUID, comparing name, email, phone, status, login
        /// code and department GUID. Versioning matches departments: new rows start at VER 1 with
        /// _UserID as owner, and existing rows get VER plus one when a change is written.
        /// </summary>
        public SyncResponseBase AddOrUpdateUser(SyncAddOrUpdateUserRequest syncAddOrUpdateUserRequest)
        {
            SyncResponseBase result = new SyncResponseBase();
            bool isChange = false;
            try
            {
                Org_user org_user = _fDbContext.Org_user.Fetch(new Org_user()
                {
                    GUID = syncAddOrUpdateUserRequest.GUID,
                });
                Org_depart org_depart = _fDbContext.Org_depart.Fetch(new Org_depart()
                {
                    GUID = syncAddOrUpdateUserRequest.DeptGUID,
                });
                if (org_user == null)
                {

                    org_user = new Org_user();
                    org_user.USERID = _UserID;
                    org_user.ADDTIME = DateTime.Now;
                    org_user.VER = 1;
                    isChange = true;
                }
                else
                {
                    if (!syncAddOrUpdateUserRequest.Name.ToStringEx().Equals(org_user.CNNAME))
                    {
                        isChange = true;
                    }
                    if (!syncAddOrUpdateUserRequest.Email.ToStringEx().Equals(org_user.EMAIL))
                    {
                        isChange = true;
                    }
                    if (!syncAddOrUpdateUserRequest.Phone.ToStringEx().Equals(org_user.PHONE))
                    {
                        isChange = true;
                    }
                    if (syncAddOrUpdateUserRequest.Status != org_user.STATUS)
                    {
                        isChange = true;
                    }
                    if (!syncAddOrUpdateUserRequest.Code.ToStringEx().Equals(org_user.LOGINNAME))
                    {
                        isChange = true;
                    }
                    string org_depart_GUID = org_user.DEPARTGUID.ToStringEx();
                    if (!syncAddOrUpdateUserRequest.DeptGUID.ToStringEx().Equals(org_depart_GUID))
                    {
                        isChange = true;
                    }
                    org_user.VER = org_user.VER + 1;
                }
                // Department ID and GUID are replaced only when DeptGUID matches a department.
                // Otherwise the previous values stay, or stay unset for a new user, even though a
                // differing DeptGUID still counted as a change.
                if (org_depart != null)
                {
                    org_user.DEPARTID = org_depart.ID.ToInt();
                    org_user.DEPARTGUID = org_depart.GUID;
                }

                org_user.GUID = syncAddOrUpdateUserRequest.GUID;
                org_user.LOGINNAME = syncAddOrUpdateUserRequest.Code;
                org_user.CNNAME = syncAddOrUpdateUserRequest.Name;
                org_user.EMAIL = syncAddOrUpdateUserRequest.Email;
                org_user.PHONE = syncAddOrUpdateUserRequest.Phone;
                org_user.STATUS = syncAddOrUpdateUserRequest.Status;
                org_user.EDITTIME = DateTime.Now;
                if (isChange)
                {
                    ExecuteResult executeResult = _fDbContext.Org_user.WriteToDb(org_user);
                    result.Status = executeResult.Success ? 0 : -1;
                    result.Message = executeResult.Success ? "成功" : "失败 " + executeResult.ResultString;
                }
                else
                {
                    result.Status = 0;
                    result.Message = "未变化";
                }
            }
            catch (Exception ex)
            {
                result.Status = -1;
                result.Message = "失败 " + ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// Reads one page of rows from the table behind a list report, found by RptCode with TYPE
        /// List. Columns are six system columns plus each field returned for the report under
        /// "KBDZD". Rows are limited to VER above the request's Ver, sorted newest ID first, at 500
        /// per page starting from the requested PageIndex. Data holds a serialized Result with the
        /// rows, the page size and the total match count; a Total of 1200 means three pages of 500,
        /// 500 and 200.
        /// </summary>
        public SyncResponseBase GetData(SyncGetDataRequest syncGetDataRequest)
        {
            SyncResponseBase result = new SyncResponseBase();
            Result<ArrayList> resultBase = new Result<ArrayList>();
            PagedQuery pagedQuery = new PagedQuery();
            // An empty code is rejected before any database access.
            if (string.IsNullOrEmpty(syncGetDataRequest.RptCode))
            {
                result.Status = -1;
                result.Message = "列表编码空";
                return result;
            }

            try
            {
                Rpt_report rpt_report = _fDbContext.Rpt_report.Fetch(new Rpt_report()
                {
                    CODE = syncGetDataRequest.RptCode,
                    TYPE = (int)FWReportType.List,
                });
                if (rpt_report == null)
                {
                    result.Status = -1;
                    result.Message = "列表编码不存在";
                    return result;
                }
                // The report's TABLEID selects the physical table whose CODE is queried.
                Tbl_table tbl_table = _fDbContext.Tbl_table.Fetch(rpt_report.TABLEID.ToInt());
                if (tbl_table == null)
                {
                    result.Status = -1;
                    result.Message = "表格不存在";
                    return result;
                }
                List<Tbl_field> lst_Tbl_field = _reportService.FetchFieldListByRPTID(rpt_report.ID.ToInt(), "KBDZD");
                // A report with no configured fields is rejected rather than returning system
                // columns only.
                if (lst_Tbl_field.Count == 0)
                {
                    result.Status = -1;
                    result.Message = "没有获取到列标题字段";
                    return result;
                }
                pagedQuery.TableName = tbl_table.CODE;
                pagedQuery.FieldIDS = "GUID,ID,ADDUSERID,ADDTIME,EDITUSERID,EDITTIME";
                pagedQuery.IdField = "ID";
                pagedQuery.SortClause = "ID desc";
                pagedQuery.WhereClause = "VER > " + syncGetDataRequest.Ver;
                pagedQuery.PageIndex = syncGetDataRequest.PageIndex;
                pagedQuery.PageSize = 500;
                // Each field code is appended after a comma. Fields NAME and AMOUNT would give
                // "GUID,ID,ADDUSERID,ADDTIME,EDITUSERID,EDITTIME,NAME,AMOUNT".
                foreach (Tbl_field tbl_field in lst_Tbl_field)
                {
                    if (!string.IsNullOrEmpty(pagedQuery.FieldIDS))
                    {
                        pagedQuery.FieldIDS +=  ",";
                    }
                    pagedQuery.FieldIDS += tbl_field.CODE ;
                }
                // Copies the version filter into TMPWhereClause before both the data query and the
                // count query read pagedQuery.
                pagedQuery.TMPWhereClause = pagedQuery.WhereClause;
                ArrayList dataList = Common.DataTableToArrayList(_fDbContext.FetchBaseDbLogic().FetchDataTable(pagedQuery));
                resultBase.Success = true;
                resultBase.Model = dataList;
                resultBase.PageSize = pagedQuery.PageSize;
                // The count is a separate query using the same filter, so Total covers every page,
                // not just the returned one.
                resultBase.Total = _fDbContext.FetchBaseDbLogic().FetchCount(pagedQuery);
                result.Status = 0;
                result.Message = "成功";
                result.Data = JsonSerializer.Serialize<Result<ArrayList>>(resultBase);
                
            }
            catch (Exception ex)
            {
                result.Status = -1;
                result.Message = "失败 " + ex.ToString();
            }
            return result;
        }
        /// <summary>
        /// Inserts or updates one row in the table behind a form report, found by RptCode with TYPE
        /// Form. Values come from DataList, matched by case-insensitive key to the report's "HBDZD"
        /// fields. Empty or missing values are left out, so an update never clears a column.
        /// Without a GUID a new row is inserted with a fresh GUID, audit columns and VER 1. With a
        /// GUID, the row with that guid is updated and VER is set to its stored version plus one.
        /// </summary>
        public SyncResponseBase AddOrUpdateData(SyncAddOrUpdateDataRequest syncAddOrUpdateDataRequest)
        {
            SyncResponseBase result = new SyncResponseBase();
            ExecuteResult executeResult = new ExecuteResult();
            int ver = 0;
            if (string.IsNullOrEmpty(syncAddOrUpdateDataRequest.RptCode))
            {
                result.Status = -1;
                result.Message = "表单编码空";
                return result;
            }
            try
            {
                Rpt_report rpt_report = _fDbContext.Rpt_report.Fetch(new Rpt_report()
                {
                    CODE = syncAddOrUpdateDataRequest.RptCode,
                    TYPE = (int)FWReportType.Form,
                });
                if (rpt_report == null)
                {
                    result.Status = -1;
                    result.Message = "表单编码不存在";
                    return result;
                }
                Tbl_table tbl_table = _fDbContext.Tbl_table.Fetch(rpt_report.TABLEID.ToInt());
                if (tbl_table == null)
                {
                    result.Status = -1;
                    result.Message = "表格不存在";
                    return result;
                }
                // Reads the target row's current ver. If the row or its ver is absent, ver stays 0
                // and the update writes VER 1.
                if (!string.IsNullOrEmpty(syncAddOrUpdateDataRequest.GUID))
                {
                    NHashtable paras = new NHashtable();
                    paras.Add("guid", syncAddOrUpdateDataRequest.GUID);

                    object verObj = _fDbContext.FetchBaseDbLogic().FetchDataObject(string.Format("select ver from {0} where guid=@guid", tbl_table.CODE), paras);
                    if (verObj != null && !string.IsNullOrEmpty(verObj.ToString()))
                    {
                        ver = verObj.ToInt();
                    }
                }
                
                List<Tbl_field> lst_Tbl_field = _reportService.FetchFieldListByRPTID(rpt_report.ID.ToInt(), "HBDZD");
                NHashtable dic = new NHashtable();
                foreach (Tbl_field tbl_field in lst_Tbl_field)
                {
                    string val = string.Empty;
                    // When DataList repeats a key, the first match wins. Keys that name none of
                    // the report's fields are ignored.
                    KeyValue keyValue = syncAddOrUpdateDataRequest.DataList.FirstOrDefault(p => {
                        return tbl_field.CODE.ToStringEx().ToLower().Equals(p.Key.ToStringEx().ToLower());
                    });
                    if (keyValue != null)
                    {
                        val = keyValue.Val;
                    }
                    if (!string.IsNullOrEmpty(val))
                    {
                        // DateTime fields are parsed by Convert.ToDateTime under the current
                        // culture. Text it cannot parse throws FormatException, which is caught
                        // below as Status -1.
                        if (tbl_field.TYPE == (int)EFormType.DateTime)
                        {
                            dic.Add(tbl_field.CODE, Convert.ToDateTime(val));
                        }
                        else
                        {
                            dic.Add(tbl_field.CODE, val);
                        }

                    }

                }
                if (string.IsNullOrEmpty(syncAddOrUpdateDataRequest.GUID))
                {
                    // Insert path: the server creates the GUID and fills both the add and edit
                    // audit columns.
                    dic.Add("GUID", Guid.NewGuid().ToString());
                    dic.Add("ADDUSERID", _UserID);
                    dic.Add("ADDTIME", DateTime.Now);
                    dic.Add("EDITUSERID", _UserID);
                    dic.Add("EDITTIME", DateTime.Now);
                    dic.Add("VER", 1);
                    executeResult = _fDbContext.FetchBaseDbLogic().Insert(tbl_table.CODE, dic);
                    result.Message = executeResult.Success ? "新建成功" : "新建失败 " + executeResult.ResultString;
                }
                else
                {
                    // Update path: ADDUSERID and ADDTIME are left untouched.
                    dic.Add("EDITUSERID", _UserID);
                    dic.Add("EDITTIME", DateTime.Now);
                    dic.Add("VER", ver + 1);
                    // GUID is placed among the values, and the where clause selects the row by
                    // guid.
                    dic.Add("GUID", syncAddOrUpdateDataRequest.GUID);
                    executeResult = _fDbContext.FetchBaseDbLogic().Update(tbl_table.CODE, dic, " where guid=@guid");
                    result.Message = executeResult.Success ? "编辑成功" : "编辑失败 " + executeResult.ResultString;
                }
                // The same success flag decides Status on both the insert and update paths.
                result.Status = executeResult.Success ? 0 : -1;
                
            }
            catch (Exception ex)
            {
                result.Status = -1;
                result.Message = "失败 " + ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// Returns workflow status for records in a list report. It finds the report by RptCode,
        /// then the flow bound to it by REPORTID, then queries that flow's view, named v_ plus the
        /// flow code. Rows are limited to VER above the request's Ver and, when GUID is given, to
        /// that one business record.
        /// </summary>
        public SyncResponseBase GetFlowStatus(SyncGetFlowStatusRequest syncGetFlowStatusRequest)
        {
            SyncResponseBase result = new SyncResponseBase();
            List<SyncGetFlowStatusResponseData> lst_SyncGetFlowStatusResponseData = new List<SyncGetFlowStatusResponseData>();
            if (string.IsNullOrEmpty(syncGetFlowStatusRequest.RptCode))
            {
                result.Status = -1;
                result.Message = "列表编码空";
                return result;
            }
            try
            {
                Rpt_report rpt_report = _fDbContext.Rpt_report.Fetch(new Rpt_report()
                {
                    CODE = syncGetFlowStatusRequest.RptCode,
                    TYPE = (int)FWReportType.List,
                });
                if (rpt_report == null)
                {
                    result.Status = -1;
                    result.Message = "列表编码不存在";
                    return result;
                }
                Fw_flow fw_flow = _fDbContext.Fw_flow.Fetch(new Fw_flow()
                {
                    REPORTID = rpt_report.ID.ToInt(),
                });
                // A list report with no bound flow is rejected, because there is no view to query.
                if (fw_flow == null)
                {
                    result.Status = -1;
                    result.Message = "该列表未绑定流程";
                    return result;
                }
                string viewName = @"v_" + fw_flow.CODE;
                NHashtable paras = new NHashtable();
                // View columns are renamed by alias (status, statustxt, message) before the rows
                // are read into SyncGetFlowStatusResponseData.
                string sql = "select bizguid,bizstatus as status,bizstatus_txt as statustxt,note as message,adduserid,addtime,edituserid,edittime from " + viewName +" where ver > " + syncGetFlowStatusRequest.Ver ;
                if (!string.IsNullOrEmpty(syncGetFlowStatusRequest.GUID))
                {
                    // The GUID filter is bound as the @bizguid parameter and narrows the result to
                    // a single record.
                    sql += " and bizguid=@bizguid";
                    paras.Add("bizguid", syncGetFlowStatusRequest.GUID);
                }
                lst_SyncGetFlowStatusResponseData = _fDbContext.FetchDbLogic<SyncGetFlowStatusResponseData>().FetchList(sql, paras);
                

                // The rows go into Data as a JSON array.
                result.Data = JsonSerializer.Serialize<List<SyncGetFlowStatusResponseData>>(lst_SyncGetFlowStatusResponseData);

            }
            catch (Exception ex)
            {
                result.Status = -1;
                result.Message = "失败 " + ex.ToString();
            }
            return result;
        }
    }

}
