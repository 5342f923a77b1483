/*
 * Serves the self-service report list and its data upkeep. FetchDataList checks the caller's
 * rights for a report and loads its table and field lists. It then turns posted JSON filters,
 * sort, paging and keyword into a PagedQuery, building the select list, where clause and
 * parameters as text before one data fetch and one count. DelData removes a single row after a
 * rights and ownership check. ImportData parses an uploaded CSV through Fetch_Import_Rows, and
 * ImportDataOK parses it again and saves each row through AddData. The other Fetch_* methods read
 * a report's structure rows of one type and fill small objects from their named element values.
 */
using Fdb;
using Fdb.Model;
using Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;
using Business.Privilege;
using Business.UtilHelper;
using System.Linq;
using Business.Report;

namespace Business.Report
{
    /// <summary>
    /// 自助查询报表
    /// </summary>
    public partial class ReportService:IReportService
    {
        /**
         * 取列表数据
         * @threenavid 三级菜单ID
         * @frptid 若是前导REPORT模块传值
         * @tblid前导REPORT模块的表
         * @rptid报表编码
         * @keyword关键字
         */
        public Result<ArrayList> FetchDataList(FetchDataListDto dto, JsonElement postJSON)
        {
            Result<ArrayList> r = new Result<ArrayList>();
            var paramPageIndex = dto.PAGEINDEX; var paramFRPTID = dto.FRPTID; var paramFID = dto.FID; var paramRPTID = dto.RPTID;
            var paramTABLEID = dto.TABLEID; var paramTHREENAVID = dto.THREENAVID; var paramSHOWINBOX = dto.SHOWINBOX; var paramKEYWORD = dto.KEYWORD;
            var paramORDERBY = dto.ORDERBY; var paramORDERTYPE = dto.ORDERTYPE; var paramEXPORT = dto.EXPORT;
            
            // nTableID stays 0 unless an FRPTID resolves to a parent table; later it decides
            // between the data-scope filter (0) and the foreign-key filter (above 0). sKeyID holds
            // that foreign-key column.
            int nTableID = 0; string sKeyID = "";
            PagedQuery query = new PagedQuery();
            Result<Org_resource> resourceIsPermitResult = new Result<Org_resource>();
            // bFlow switches the query from the report's own table to the flow view and adds flow
            // columns; it is set only in the RPTID branch.
            bool bFlow = false;
            try
            {
                // With no RPTID, only the inbox case (SHOWINBOX "true") can recover one, by
                // finding the report bound to TABLEID.
                if (string.IsNullOrEmpty(paramRPTID))
                {
                    if (paramSHOWINBOX == "true")
                    {//代办列表特殊处理，只有TABLEID即可
                        if (string.IsNullOrEmpty(paramTABLEID)) { r.Success = false; r.ErrorString = "无 rptid"; return r; }
                        //通过TABLEID查RPT返回RPTID
                        Rpt_report rptEntity = _fDbContext.Rpt_report.Fetch(new Rpt_report { TABLEID = paramTABLEID.ToInt(), TYPE = 2 });
                        if(rptEntity==null){ r.Success = false; r.ErrorString = "无 tblid无对应rptid！"; return r; }
                        //设计者本人，或角色中有该列表资源的用户才可取
                        if (rptEntity.USERID != _currentUserService.GetCurrentUserID() && _privilegeService.FetchAllResource().Count(p => p.REPORTID == rptEntity.ID) == 0)
                        { r.Success = false; r.ErrorString = "无权！"; return r; }
                        // The found report ID is written back into paramRPTID so the shared code
                        // below runs as if RPTID had been posted.
                        paramRPTID = rptEntity.ID.ToInt().ToString();
                    }
                }
                else
                {//权限只检查直接权限即一级资源
                    // The rights check passes FRPTID and THREENAVID along with RPTID; on failure
                    // nothing else is read.
                    resourceIsPermitResult = _privilegeService.ResourceIsPermit(new ResourceIsPermitDto() { frptid = paramFRPTID, rptid = paramRPTID, threenavid = paramTHREENAVID });
                    if (!resourceIsPermitResult.Success)
                    { r.Success = false; r.ErrorString = "无权！"; return r; }
                    //判断是否特权
                    if (resourceIsPermitResult.Data.Count(p => (p.RESOURCETYPE == 4 && (p.ACTIONTYPE == 5 || p.ACTIONTYPE == 6)) && p.REPORTID == paramRPTID.ToInt()) > 0)
                    {
                        bFlow = true;
                    }
                    if (!string.IsNullOrEmpty(paramFRPTID))
                    {
                        // A parent report ID marks an embedded child list; its table ID is later
                        // matched against the foreign keys of this report's table.
                        Tbl_table tblF = FetchTableByRPTID(paramFRPTID.ToInt());
                        if (tblF != null)
                        {
                            nTableID = tblF.ID.ToInt();
                        }
                    }
                }
                int nReportID = paramRPTID.ToInt();
                var tblEntity = FetchTableByRPTID(nReportID);
                if (tblEntity == null) { r.Success = false; r.ErrorString = "无 tbl"; return r; }

                // The KBDZD fields make up the list's columns; a report with none cannot be
                // listed.
                var listKBDZD = FetchFieldListByRPTID(nReportID, "KBDZD");
                if (listKBDZD.Count == 0) { r.Success = false; r.ErrorString = "无 KBDZD"; return r; }

                var listDBDZD = FetchFieldListByRPTID(nReportID, "DBDZD");
                // DBDZD fields missing from the KBDZD list (compared by ID) are appended, so a
                // field that is only a filter still goes through the select and where loop below,
                // and no field is added twice.
                foreach (var wherefield in listDBDZD)
                {
                    if (listKBDZD.Count(p => p.ID == wherefield.ID.ToInt()) == 0)
                    {
                        listKBDZD.Add(wherefield);
                    }
                }

                // These elements are searched by FetchElementValue for each field's DKJBXXS value
                // (the filter mode) and DGSEXP value (the date format).
                var listElements = FetchElements(nReportID, 4);//取数方式								

                if (bFlow)//特权不受其他业务限制
                {
                    var flowEntity = _fDbContext.Fw_flow.Fetch(new Fw_flow { REPORTID = nReportID });
                    if (flowEntity == null) { r.Success = false; r.ErrorString = "无 流程"; return r; }
                    //如果传入流程状态参数，则作为查询条件
                    string sFLOW_STATUS= Common.GetJsonElementValue(postJSON, "FLOW_STATUS");
                    // The flow view is named "v_" plus the flow's CODE, and the IS_VIEWABLE call
                    // gets the current user ID, the role ID string and the row's flow columns.
                    query.TableName = "v_" + flowEntity.CODE;
                    query.WhereClause = (string.IsNullOrEmpty(query.WhereClause) ? "" : query.WhereClause + " and ") + "IS_VIEWABLE(" + _currentUserService.GetCurrentUserID() + ",'" + _currentUserService.GetCurrentUserRoleIDS() + "',t.adduserid,t.flowid,t.NEXTSN,t.bizstatus)";
                    // The IS_VIEWABLE result is compared, not just called: no FLOW_STATUS gives
                    // ">0", and a posted FLOW_STATUS of "3" gives "=3" after ToInt.
                    query.WhereClause += (string.IsNullOrEmpty(sFLOW_STATUS)?">0": ("="+ sFLOW_STATUS.ToInt()));
                }
                else
                {
                    query.TableName = tblEntity.CODE;
                    //自动过滤 nTableID==0表明不是内嵌页面则根据数据起始公司过滤，如果是代办列表和所有顶层页面
                    if (nTableID == 0)
                        query.WhereClause = _privilegeService.GetDataScopeWhere();
                }
                    //查询字段
                query.FieldIDS = "t.ID";
                query.IdField = "t.ID";
                // Default order, kept when ORDERBY is empty or names a field not in the list.
                query.SortClause = "t.ID desc";
                //父子页面查询，需要找到外键写入查询条件
                if (nTableID > 0)
                {
                    // Finds the column of this table whose FTABLEID is the parent table, and
                    // filters on it with FID, e.g. CUSTID with FID 7 adds "CUSTID=7".
                    Tbl_field tblfield = _fDbContext.Tbl_field.Fetch(new Tbl_field { TABLEID = tblEntity.ID.ToInt(), FTABLEID = nTableID });
                    if (tblfield != null)
                    {
                        sKeyID = tblfield.CODE;
                        if (!string.IsNullOrEmpty(sKeyID))
                        {
                            query.WhereClause = (string.IsNullOrEmpty(query.WhereClause) ? "" : query.WhereClause + " and ") + sKeyID + "=" + paramFID.ToInt();
                        }
                    }
                }
                //---------分页
                if (!string.IsNullOrEmpty(paramPageIndex))
                {
                    // When no page index is posted, the PageIndex given by PagedQuery is left in
                    // place.
                    query.PageIndex = paramPageIndex.ToInt();
                }
                //---------排序
                if (!string.IsNullOrEmpty(paramORDERBY))
                {
                    // ORDERBY "0" sorts by edit time; any other value must equal a field ID as
                    // text. ORDERTYPE "0" means descending and anything else ascending, so ORDERBY
                    // "12" with ORDERTYPE "1" on field 12 coded NAME gives "t.NAME asc".
                    if (paramORDERBY == "0")
                    {
                        query.SortClause = "t.edittime ";
                        query.SortClause += paramORDERTYPE == "0" ? "desc" : "asc";
                    }
                    else
                    {
                        Tbl_field sortField = listKBDZD.FirstOrDefault(p => p.ID.ToInt().ToString() == paramORDERBY);
                        if (sortField != null)
                        {
                            // This runs before the loop adds "t." to each CODE. If the sort moved
                            // after the loop, the prefix would be doubled.
                            query.SortClause = "t." + sortField.CODE + " ";
                            query.SortClause += paramORDERTYPE == "0" ? "desc" : "asc";
                        }
                    }
                }
                //代办中默认显示5行20行
                query.PageSize = paramSHOWINBOX == "true" ? 5 : 20;

                //---------where从json取值----params-POSTOBJ=String.Format("{}",CODE,VALUE)--
                query.ParamList = new NHashtable();
                // j counts fields in the inbox case: the first two codes become the NAME and CODE
                // columns. The "-1" defaults stand when fewer fields exist and no display field
                // overrides them.
                int j = 0; string sNameKey = "-1", sOtherValKey = "-1", sKeywordWhere = "";
                foreach (Tbl_field tmpTbl_field in listKBDZD)//KBDZD字段都要展示在列表中--select开始
                {
                    // The field object's CODE is changed in place to carry the "t." alias, which
                    // later reads of listKBDZD (such as the display field) rely on. tmpCode keeps
                    // the bare code, used as the JSON key, parameter name and column alias.
                    var tmpCode = tmpTbl_field.CODE; tmpTbl_field.CODE = "t." + tmpTbl_field.CODE;
                    // The full list builds columns and typed filters; the inbox list only collects
                    // keyword conditions.
                    if (paramSHOWINBOX != "true")
                    {
                        string select = FetchElementValue(listElements, "DBDZD", tmpTbl_field.ID.ToString(), "DKJBXXS");
                        string selected = FetchElementValue(listElements, "DBDZD", tmpTbl_field.ID.ToString(), "DGSEXP");
                        if (!string.IsNullOrEmpty(query.FieldIDS))
                        {
                            query.FieldIDS += ",";
                        }
                        Tbl_table fTable = new Tbl_table();
                        Tbl_field fField = new Tbl_field();
                        if (tmpTbl_field.FTABLEID > 0)
                        {
                            fTable = _fDbContext.Tbl_table.Fetch(tmpTbl_field.FTABLEID.ToInt());
                            if (fTable != null)
                            {
                                List<Tbl_field> fields = _fDbContext.Tbl_field.FetchList(new Tbl_field { TABLEID =fTable.ID.ToInt() });
                                fField = fields.FirstOrDefault(p => p.ISDATANAME == 1);//替代显示字段
                                if (fField != null)
                                {
                                    // A foreign-key field shows its target row's display field
                                    // under the field's own name. For example, CUSTID pointing at
                                    // table CUST with display field CNAME gives "(select CNAME
                                    // from CUST CUST2 where CUST2.id = t.CUSTID) as CUSTID".
                                    query.FieldIDS += "(select " + fField.CODE + " from " + fTable.CODE + " " + fTable.CODE + "2 where " + fTable.CODE + "2.id = " + tmpTbl_field.CODE + ") as " + tmpCode;
                                }
                                else
                                {
                                    query.FieldIDS += tmpTbl_field.CODE;
                                }
                            }
                            else
                            {
                                query.FieldIDS += tmpTbl_field.CODE;
                            }
                        }
                        else
                        {
                            query.FieldIDS += tmpTbl_field.CODE;
                        }
                        //"", "1:等于(下拉选择框)", "2:介于区间(数字框起止)", "3:包含(输入框)",
                        //"4:日期介于(日程控件)", "5:动态日期介于(动态数字及日期)", "6:动态日期等于(日期或是begin+n天end)," +
                        //"7:手输日期介于(两个日期框)", "8:手输日期等于(一个日期控件)", "9:下拉框为现有值列表"};
                        //--------取JSON中的值
                        string JsonVal = Common.GetJsonElementValue(postJSON, tmpCode);
                        // Range modes 2 and 7 read "min_" and "max_" keys, not the field's own
                        // key, so they must be entered even when the field's own value is empty.
                        if (!string.IsNullOrEmpty(JsonVal) || select == "2" || select == "7")
                        {
                            // For TYPE 1 and 2 fields, modes 1, 3, 4 and 5 become an equality
                            // test. Mode 2 is an inclusive range. Modes 8 and 9 are also equality.
                            // Other modes add nothing.
                            if (tmpTbl_field.TYPE == 1 || tmpTbl_field.TYPE == 2)//数字整数
                            {
                                if (select == "1" || select == "3" || select == "4" || select == "5")
                                {
                                    if (!string.IsNullOrEmpty(query.WhereClause))
                                    {
                                        query.WhereClause += " and ";
                                    }
                                    // A TYPE 1 field pointing at a table with a display field is
                                    // filtered by a LIKE on that display text, matching every
                                    // referenced row whose name contains the posted value.
                                    if (tmpTbl_field.TYPE == 1 && tmpTbl_field.FTABLEID > 0 && fTable != null && fField != null)
                                    {
                                        query.WhereClause += tmpTbl_field.CODE+" in (select id from " + fTable.CODE+" where "+ fField.CODE +" like @"+tmpCode+")";
                                        query.ParamList.Add(tmpCode, "%" + JsonVal + "%");
                                    }
                                    else
                                    {
                                        query.WhereClause += tmpTbl_field.CODE + " = @" + tmpCode;
                                        query.ParamList.Add(tmpCode, JsonVal);
                                    }
                                }
                                else if (select == "2")
                                {
                                    string min = Common.GetJsonElementValue(postJSON, "min_" + tmpCode);
                                    string max = Common.GetJsonElementValue(postJSON, "max_" + tmpCode);
                                    // Each bound is added only if posted, so a min alone gives an
                                    // open upper end and the reverse.
                                    if (!string.IsNullOrEmpty(min))
                                    {
                                        if (!string.IsNullOrEmpty(query.WhereClause))
                                        {
                                            query.WhereClause += " and ";
                                        }
                                        query.WhereClause += tmpTbl_field.CODE + ">= @min_" + tmpCode;
                                        query.ParamList.Add("min_" + tmpCode, min);
                                    }
                                    if (!string.IsNullOrEmpty(max))
                                    {
                                        if (!string.IsNullOrEmpty(query.WhereClause))
                                        {
                                            query.WhereClause += " and ";
                                        }
                                        query.WhereClause += tmpTbl_field.CODE + "<= @max_" + tmpCode;
                                        query.ParamList.Add("max_" + tmpCode, max);
                                    }
                                }
                                else if (select == "8")
                                {
                                    if (!string.IsNullOrEmpty(query.WhereClause))
                                    {
                                        query.WhereClause += " and ";
                                    }
                                    query.WhereClause += tmpTbl_field.CODE + "=@" + tmpCode;
                                    query.ParamList.Add(tmpCode, JsonVal);
                                }
                                else if (select == "9")
                                {
                                    if (!string.IsNullOrEmpty(query.WhereClause))
                                    {
                                        query.WhereClause += " and ";
                                    }
                                    query.WhereClause += tmpTbl_field.CODE + "=@" + tmpCode;
                                    query.ParamList.Add(tmpCode, JsonVal);
                                }
                            }
                            else if (tmpTbl_field.TYPE == 3)
                            {
                                // TYPE 3 fields always get a contains match, whatever the mode.
                                // The value is wrapped in % and passed as a parameter.
                                if (!string.IsNullOrEmpty(query.WhereClause))
                                {
                                    query.WhereClause += " and ";
                                }
                                query.WhereClause += tmpTbl_field.CODE + " like @" + tmpCode;
                                query.ParamList.Add(tmpCode, "%" + JsonVal + "%");
                            }
                            else if (tmpTbl_field.TYPE == 4)
                            {
                                string format = "";
                                if (!string.IsNullOrEmpty(selected))
                                {
                                    // The DGSEXP pattern is turned into .NET format letters and
                                    // stripped of separators, so "YYYY-mm-dd" becomes "yyyy-MM-dd"
                                    // and then "yyyyMMdd". With no pattern, "yyyyMMdd" is used.
                                    format = selected.Replace("YYYY", "yyyy").Replace("-mm", "-MM").Replace(":MM", ":mm");
                                    format = format.Replace("-", "");
                                    format = format.Replace(":", "");
                                }
                                else
                                    format = "yyyyMMdd";
                                if (select == "6")
                                {
                                    if (!string.IsNullOrEmpty(query.WhereClause))
                                    {
                                        query.WhereClause += " and ";
                                    }
                                    // The column is printed as one run of digits (year through
                                    // second) and matched with LIKE, so a compact date string
                                    // matches any time within that value's span.
                                    query.WhereClause += "DATE_FORMAT(" + tmpTbl_field.CODE + ",'%Y%m%d%H%i%s') like @" + tmpCode;
                                    // Convert.ToDateTime throws on a value it cannot parse; the
                                    // catch below turns that into a failed result.
                                    query.ParamList.Add(tmpCode, "%" + Convert.ToDateTime(JsonVal).ToString(format) + "%");
                                }
                                else if (select == "7")
                                {
                                    string min = Common.GetJsonElementValue(postJSON, "min_" + tmpCode);
                                    string max = Common.GetJsonElementValue(postJSON, "max_" + tmpCode);
                                    // The date range bounds are formatted with the same compact
                                    // pattern before being bound; either bound may be missing.
                                    if (!string.IsNullOrEmpty(min))
                                    {
                                        if (!string.IsNullOrEmpty(query.WhereClause))
                                        {
                                            query.WhereClause += " and ";
                                        }
                                        query.WhereClause += tmpTbl_field.CODE + ">= @min_" + tmpCode;
                                        query.ParamList.Add("min_" + tmpCode, Convert.ToDateTime(min).ToString(format));
                                    }
                                    if (!string.IsNullOrEmpty(max))
                                    {
                                        if (!string.IsNullOrEmpty(query.WhereClause))
                                        {
                                            query.WhereClause += " and ";
                                        }
                                        query.WhereClause += tmpTbl_field.CODE + "<= @max_" + tmpCode;
                                        query.ParamList.Add("max_" + tmpCode, Convert.ToDateTime(max).ToString(format));
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        if (j == 0)
                        {
                            sNameKey = tmpTbl_field.CODE;
                        }
                        else if (j == 1)
                        {
                            sOtherValKey = tmpTbl_field.CODE;
                        }
                        // A keyword is tested only against TYPE 3 fields, each bound under its own
                        // bare code.
                        if (!string.IsNullOrEmpty(paramKEYWORD))
                        {
                            if (tmpTbl_field.TYPE == 3)
                            {
                                if (!string.IsNullOrEmpty(sKeywordWhere))
                                {
                                    sKeywordWhere += " or ";
                                }
                                sKeywordWhere += tmpTbl_field.CODE + " like @" + tmpCode;
                                query.ParamList.Add(tmpCode, "%" + paramKEYWORD + "%");
                            }
                        }
                        ++j;
                    }
                }
                if (!string.IsNullOrEmpty(sKeywordWhere))
                {//关键字匹配任一文本字段即可
                    // The keyword conditions are joined with OR inside one set of parentheses, so
                    // a row matches if any text field contains the keyword, and that group is
                    // ANDed with the other filters.
                    query.WhereClause = (string.IsNullOrEmpty(query.WhereClause) ? "" : query.WhereClause + " and ") + "(" + sKeywordWhere + ")";
                }

                Tbl_field dispfield = listKBDZD.FirstOrDefault(p => p.ISDATANAME == 1);
                if (dispfield != null)
                {
                    // The display field's CODE already carries "t." from the loop. With a display
                    // field, the CODE column becomes an empty string literal.
                    sNameKey = dispfield.CODE;
                    sOtherValKey = "''";
                }
                query.TMPWhereClause = query.WhereClause;
                query.TMPParamList = query.ParamList;
                if (paramSHOWINBOX == "true")
                {
                    // The inbox returns just ID, NAME and CODE, replacing any columns built
                    // earlier.
                    query.FieldIDS = "t.ID," + sNameKey + " as NAME," + sOtherValKey + " as CODE";
                }
                else
                {
                    if (query.FieldIDS != "*") //添加所有基础属性
                    {
                        //寻找外键字段
                        List<Tbl_field> allFields = _fDbContext.Tbl_field.FetchList(new Tbl_field { TABLEID = tblEntity.ID.ToInt() });
                        // Only the first field of this table with a foreign key is used. Its
                        // target table's TYPE 2 report and that report's flow supply a
                        // flow_bizstatus column, read from the flow view by matching bizid to the
                        // key.
                        Tbl_field fkField = allFields.FirstOrDefault(p => p.FTABLEID > 0);
                        if (fkField != null)
                        {
                            Rpt_report fRptReportEntity = _fDbContext.Rpt_report.Fetch(new Rpt_report { TABLEID = fkField.FTABLEID.ToInt(), TYPE = 2 });
                            if (fRptReportEntity != null) { 
                                Fw_flow ffwentity = _fDbContext.Fw_flow.Fetch(new Fw_flow { REPORTID = fRptReportEntity.ID.ToInt() });//子表对应流程
                                if (ffwentity != null) {
                                    query.FieldIDS += ",(select bizstatus from v_" + ffwentity.CODE + " v_" + ffwentity.CODE + "2 where v_" + ffwentity.CODE + "2.bizid = t." + fkField.CODE + ") as flow_bizstatus"; 
                                }
                            }
                        }
                        // u.departid comes from the org_user join added below; that join is added
                        // in every case.
                        query.FieldIDS += ",t.ADDUSERID,t.ADDTIME,t.EDITUSERID,t.EDITTIME,t.GUID,u.departid";
                        if (bFlow)
                        {//仅流程数据才加入
                            query.FieldIDS += ",t.bizstatus_txt,t.latestnodemsg,t.roleids,";
                            // FETCH_OPCODE gets the current user and role IDs plus the row's flow
                            // columns; its result is returned as for_user_status.
                            query.FieldIDS += "FETCH_OPCODE(" + _currentUserService.GetCurrentUserID() + ",'" + _currentUserService.GetCurrentUserRoleIDS() + "',t.adduserid,t.bizstatus,t.FLOWID,t.CURRFLOWNODESN,t.NEXTSN) as for_user_status,t.CURRFLOWNODESN,t.NEXTSN";
                        }
                    }
                }
                query.JoinStr += "left join org_user u on t.ADDUSERID=u.id";
                // When EXPORT is "true" the query is built but neither fetched nor counted, and r
                // is returned as it was built.
                if (paramEXPORT != "true")
                {
                    r.Success = true;
                    // The rows are fetched before the column metadata, so a failed metadata call
                    // leaves Model filled but Success false.
                    r.Model = Common.DataTableToArrayList(_fDbContext.FetchBaseDbLogic().FetchDataTable(query));
                    Result<QueryField> queryFieldResult = FetchQueryFieldList(new FetchQueryFieldListDto() { RPTID = nReportID.ToString() });
                    Result<ColField> colFieldResult = new Result<ColField>();
                    if (!queryFieldResult.Success)
                    {
                        r.Success = false; r.ErrorString = queryFieldResult.ErrorString;
                    }
                    else
                    {
                        colFieldResult = FetchColFieldList(new FetchColFieldListDto() { RPTID = nReportID.ToString() });
                        if (!colFieldResult.Success)
                        {
                            r.Success = false; r.ErrorString = colFieldResult.ErrorString;
                        }
                    }
                    // Obj and Obj2 carry the query and column field lists only when both calls
                    // succeeded.
                    if (r.Success)
                    {
                        r.Obj = queryFieldResult.Data;
                        r.Obj2 = colFieldResult.Data;
                    }
                    r.Obj3 = bFlow;//true 表示特权视图
                    r.PageSize = query.PageSize;
                    // The total comes from a separate count on the same query, apart from page
                    // index and size.
                    r.Total = _fDbContext.FetchBaseDbLogic().FetchCount(query);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including failed date parsing or database errors, becomes Success
                // false with the full exception text.
                r.Success = false; r.ErrorString = ex.ToString();
            }
            return r;
        }
        /// <summary>
        /// 删除一条数据：与修改数据相同，需有报表的菜单权限，非管理员只能删除自己添加的数据
        /// </summary>
        public Result DelData(DelDataDto data)
        {
            Result r = new Result();
            try
            {
                // The same report and menu rights check as the list is required before anything is
                // read.
                if (!_privilegeService.ResourceIsPermit(new ResourceIsPermitDto() { rptid = data.RPTID, threenavid = data.THREENAVID }).Success)
                { r.Success = false; r.ErrorString = "    无权！"; return r; }
                var tblEntity = FetchTableByRPTID(data.RPTID.ToInt());
                if (tblEntity == null) { r.Success = false; r.ErrorString = "无 tbl"; return r; }
                // The row's adduserid is read first. No row means "not found", and a non-admin may
                // delete only rows whose adduserid equals their own user ID.
                object adduserid = _fDbContext.FetchBaseDbLogic().FetchDataObject("select adduserid from " + tblEntity.CODE + " where id=" + data.ID.ToInt());
                if (adduserid == null) { r.Success = false; r.ErrorString = "未找到！"; return r; }
                if (!_currentUserService.IsAdmin() && adduserid.ToString() != _currentUserService.GetCurrentUserID().ToString())
                { r.Success = false; r.ErrorString = "    无权！"; return r; }
                // The row ID goes through ToInt before being put into the delete statement.
                var er = _fDbContext.FetchBaseDbLogic().ExecuteSQLWithResult("delete from " + tblEntity.CODE + " where id=" + data.ID.ToInt());
                r.Success = er.Success; r.ErrorString = er.ResultString;
            }
            catch (Exception ex)
            {
                r.Success = false; r.ErrorString = ex.ToString();
            }
            return r;
        }

        /// <summary>
        /// 读取上传的导入文件（CSV，首行为表单字段名称），Obj为各行按字段编码的值
        /// </summary>
        public Result ImportData(ImportDataDto data)
        {
            Result r = new Result();
            try
            {
                // Obj is the row dictionaries from Fetch_Import_Rows; nothing is saved here.
                r.Obj = Fetch_Import_Rows(data.RPTID.ToInt(), data.FILEGUID);
                r.Success = true;
            }
            catch (Exception ex)
            {
                r.Success = false; r.ErrorString = ex.Message;
            }
            return r;
        }

        /// <summary>
        /// 确认导入：导入文件的每一行按添加数据保存，Obj为导入的行数
        /// </summary>
        public Result ImportDataOK(ImportDataOKDto data)
        {
            Result r = new Result();
            try
            {
                int count = 0;
                // The file is parsed again rather than reusing an earlier preview, so the rows
                // saved are the file's current contents.
                foreach (var row in Fetch_Import_Rows(data.RPTID.ToInt(), data.FILEGUID))
                {
                    // Each row dictionary is serialized to a JsonElement and passed to AddData as
                    // if it were a posted form, with the same RPTID and THREENAVID.
                    Result<int> added = AddData(new AddDataDto() { RPTID = data.RPTID, THREENAVID = data.THREENAVID }, JsonSerializer.SerializeToElement(row));
                    // The first failure stops the import with a 1-based row number (the header not
                    // counted). This method does not undo rows AddData already saved.
                    if (!added.Success) { r.Success = false; r.ErrorString = "第" + (count + 1) + "行：" + added.ErrorString; return r; }
                    count++;
                }
                r.Obj = count;
                r.Success = true;
            }
            catch (Exception ex)
            {
                r.Success = false; r.ErrorString = ex.Message;
            }
            return r;
        }

        /// <summary>
        /// Reads the stored file of the given attachment GUID and returns one dictionary per data
        /// row, keyed by the CODE of the HBDZD field whose NAME matches each header cell. It throws
        /// if the attachment or any data line is missing.
        /// </summary>
        public List<Dictionary<string, string>> Fetch_Import_Rows(int rptid, string fileguid)
        {
            Ot_Affix affix = _fDbContext.Ot_Affix.Fetch(new Ot_Affix { GUID = fileguid });
            if (affix == null) { throw new Exception("未找到导入文件！"); }
            List<Tbl_field> fields = FetchFieldListByRPTID(rptid, "HBDZD");
            List<List<string>> lines = new List<List<string>>();
            List<string> line = new List<string>();
            // A trailing "\n" is added so the last line is flushed by the newline branch even when
            // the file does not end with one.
            string text = System.IO.File.ReadAllText(System.IO.Path.Combine(_webHostEnvironment.WebRootPath, "Affix", "file", affix.CURNAME)) + "\n";
            string cell = "";
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Inside quotes, a doubled quote is one literal quote, e.g. "a ""b""" gives a "b".
                // A single quote toggles quoted mode and is not kept, and commas or newlines
                // inside quotes stay in the cell.
                if (quoted && c == '"' && i + 1 < text.Length && text[i + 1] == '"') { cell += c; i++; }
                else if (c == '"') { quoted = !quoted; }
                else if (!quoted && c == ',') { line.Add(cell); cell = ""; }
                else if (!quoted && c == '\n') { line.Add(cell.TrimEnd('\r')); cell = ""; if (line.Exists(v => v != "")) { lines.Add(line); } line = new List<string>(); }
                else { cell += c; }
            }
            // The first kept line is the header; a file with only blank lines fails here.
            if (lines.Count == 0) { throw new Exception("导入文件为空！"); }
            // Header names are trimmed and matched to field NAMEs. A header with no matching field
            // maps to null, and its column is dropped.
            var codes = lines[0].Select(name => fields.FirstOrDefault(f => f.NAME == name.Trim())?.CODE).ToList();
            // Rows shorter than the header get "" for missing cells. If two headers match the same
            // field, ToDictionary throws on the duplicate key.
            return lines.Skip(1).Select(l => codes.Select((code, i) => new { code, value = i < l.Count ? l[i] : "" })
                .Where(x => x.code != null).ToDictionary(x => x.code, x => x.value)).ToList();
        }
		/// <summary>
		/// Loads every structure row of TYPE 14 for the report and builds one ExtendPro from each,
		/// in the order FetchList returns them.
		/// </summary>
		public List<ExtendPro> Fetch_ExtendPro_List(int rptid)
		{
			List<ExtendPro> result = new List<ExtendPro>();
			Rpt_reportstructure rpt_reportstructure = new Rpt_reportstructure();
			rpt_reportstructure.REPORTID = rptid;
			rpt_reportstructure.TYPE = 14;
			foreach (Rpt_reportstructure currententity in this._fDbContext.Rpt_reportstructure.FetchList(rpt_reportstructure))
			{
				// Each structure costs one more element query inside Fetch_ExtendPro.
				ExtendPro item = this.Fetch_ExtendPro(currententity.ID.ToInt());
				result.Add(item);
			}
			return result;
		}

		/// <summary>
		/// Fills an ExtendPro from the elements of one structure: PKZGCMC gives NAME and PKZTRIGGER
		/// gives TRIGGER through ToInt. A missing element leaves that member at its default.
		/// </summary>
		public ExtendPro Fetch_ExtendPro(int structureid)
		{
			ExtendPro result = new ExtendPro();
			result.ID = structureid;
			List<Rpt_reportelement> list = this._fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement
			{
				STRUCTUREID = structureid
			});
			Rpt_reportelement rpt_reportelement = list.FirstOrDefault(p => p.ELEMENTNAME == "PKZGCMC");
			if (rpt_reportelement != null)
			{
				result.NAME = rpt_reportelement.ELEMENTVALUE;
			}
			rpt_reportelement = list.FirstOrDefault(p => p.ELEMENTNAME == "PKZTRIGGER");
			if (rpt_reportelement != null)
			{
				result.TRIGGER = rpt_reportelement.ELEMENTVALUE.ToInt();
			}
			return result;
		}

		/// <summary>
		/// Same pattern as Fetch_ExtendPro_List, but with structure TYPE 15 and ExtendPlugin
		/// objects.
		/// </summary>
		public List<ExtendPlugin> Fetch_ExtendPlugin_List(int rptid)
		{
			List<ExtendPlugin> result = new List<ExtendPlugin>();
			Rpt_reportstructure rpt_reportstructure = new Rpt_reportstructure();
			rpt_reportstructure.REPORTID = rptid;
			rpt_reportstructure.TYPE = 15;
			foreach (Rpt_reportstructure currententity in this._fDbContext.Rpt_reportstructure.FetchList(rpt_reportstructure))
			{
				ExtendPlugin item = this.Fetch_ExtendPlugin(currententity.ID.ToInt());
				result.Add(item);
			}
			return result;
		}

		/// <summary>
		/// QKZDLLMC gives DLLNAME, QKZLXMC gives NAME and QKZTRIGGER gives TRIGGER. Only the first
		/// element with each name is used, and absent ones leave defaults.
		/// </summary>
		public ExtendPlugin Fetch_ExtendPlugin(int structureid)
		{
			ExtendPlugin result = new ExtendPlugin();
			result.ID = structureid;
			List<Rpt_reportelement> list = this._fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement
			{
				STRUCTUREID = structureid
			});
			Rpt_reportelement rpt_reportelement = list.FirstOrDefault(p => p.ELEMENTNAME == "QKZDLLMC");
			if (rpt_reportelement != null)
			{
				result.DLLNAME = rpt_reportelement.ELEMENTVALUE;
			}
			rpt_reportelement = list.FirstOrDefault(p => p.ELEMENTNAME == "QKZLXMC");
			if (rpt_reportelement != null)
			{
				result.NAME = rpt_reportelement.ELEMENTVALUE;
			}
			rpt_reportelement = list.FirstOrDefault(p => p.ELEMENTNAME == "QKZTRIGGER");
			if (rpt_reportelement != null)
			{
				result.TRIGGER = rpt_reportelement.ELEMENTVALUE.ToInt();
			}
			return result;
		}

		/// <summary>
		/// Same pattern with structure TYPE 16, building one MountButton per structure.
		/// </summary>
		public List<MountButton> Fetch_MountButton_List(int rptid)
		{
			List<MountButton> result = new List<MountButton>();
			Rpt_reportstructure rpt_reportstructure = new Rpt_reportstructure();
			rpt_reportstructure.REPORTID = rptid;
			rpt_reportstructure.TYPE = 16;
			foreach (Rpt_reportstructure currententity in this._fDbContext.Rpt_reportstructure.FetchList(rpt_reportstructure))
			{
				MountButton item = this.Fetch_MountButton(currententity.ID.ToInt());
				result.Add(item);
			}
			return result;
		}

		/// <summary>
		/// Each element named RGZANMC, RMBYSXH, RMBWJMC, RMBID or RFUNNAME is copied as text into
		/// the member of the same name. Only the first match per name counts.
		/// </summary>
		public MountButton Fetch_MountButton(int structureid)
		{
			MountButton result = new MountButton();
			result.ID = structureid;
			List<Rpt_reportelement> list = this._fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement
			{
				STRUCTUREID = structureid
			});
			Rpt_reportelement rpt_reportelement = list.FirstOrDefault(p => p.ELEMENTNAME == "RGZANMC");
			if (rpt_reportelement != null)
			{
				result.RGZANMC = rpt_reportelement.ELEMENTVALUE;
			}
			rpt_reportelement = list.FirstOrDefault(p => p.ELEMENTNAME == "RMBYSXH");
			if (rpt_reportelement != null)
			{
				result.RMBYSXH = rpt_reportelement.ELEMENTVALUE;
			}
			rpt_reportelement = list.FirstOrDefault(p => p.ELEMENTNAME == "RMBWJMC");
			if (rpt_reportelement != null)
			{
				result.RMBWJMC = rpt_reportelement.ELEMENTVALUE;
			}
			rpt_reportelement = list.FirstOrDefault(p => p.ELEMENTNAME == "RMBID");
			if (rpt_reportelement != null)
			{
				result.RMBID = rpt_reportelement.ELEMENTVALUE;
			}
			rpt_reportelement = list.FirstOrDefault(p => p.ELEMENTNAME == "RFUNNAME");
			if (rpt_reportelement != null)
			{
				result.RFUNNAME = rpt_reportelement.ELEMENTVALUE;
			}
			return result;
		}
		public List<JH_TITLE> Fetch_JH_TITLE_List(int rptid)
		{
			List<JH_TITLE> result = new List<JH_TITLE>();
			Rpt_reportstructure rpt_reportstructure = new Rpt_reportstructure();
			rpt_reportstructure.REPORTID = rptid;
			// Here the structure type comes from the E_Rpt_StructureType.CJSL enum value, not a
			// numeric literal as in the other list methods.
			rpt_reportstructure.TYPE = (int)E_Rpt_StructureType.CJSL;
			foreach (Rpt_reportstructure currententity in this._fDbContext.Rpt_reportstructure.FetchList(rpt_reportstructure))
			{
				JH_TITLE item = this.Fetch_JH_TITLE(currententity.ID.ToInt());
				result.Add(item);
			}
			return result;
		}
	}
}
