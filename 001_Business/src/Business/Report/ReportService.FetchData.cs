/*
 * Builds the data a report-driven form needs to render. FetchData checks the caller's rights
 * through the privilege service and resolves the report's table with FetchTableByRPTID. When a
 * record ID is given, it also checks creator or flow visibility and loads the stored row. It then
 * reads the report's TAB, INFORM and FIELD structures, whose elements act as name/value settings
 * looked up by ELEMENTNAME, and turns them into sorted tabs, sub-lists and form fields carrying
 * current values and option keys. FetchFieldListByRPTID uses the same element lookup to collect
 * the table fields that one named element points to.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text.Json;
using System.Web;
using Fdb;
using Business.UtilHelper;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using System.IO;

namespace Business.Report
{
    /// <summary>
    /// 报表相关
    /// </summary>
    public partial class ReportService : IReportService
    {
        #region 取得数据
        /// <summary>
        /// 取得数据
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Result<FormField> FetchData(FetchDataDto dto)
        {
            // Data starts as an empty list so that fields can be added later; a success with no
            // matching field structures still returns an empty list rather than null.
            Result<FormField> r = new Result<FormField>();
            r.Data = new List<FormField>();
            string id = dto.ID;
            string pid = dto.RPTID;
            //navReportID
            int navReportID = 0;
            bool canAudit = false;
            // RPTID is mandatory, while ID may be empty; an empty ID means the form is for a new
            // record rather than an edit.
            if (string.IsNullOrEmpty(pid))
            {
                r.Success = false;
                r.ErrorString = "rptid为空！";
                return r;
            }
            int _rptid = pid.ToInt();
            try
            {
                //访问权限
                int action_type = 1;
                // action_type is 1 without a record ID and 2 with one. The check below accepts
                // resources whose ACTIONTYPE is action_type or action_type + 2, so a new form
                // needs 1 or 3 and an edit needs 2 or 4.
                Model.ResourceIsPermitDto resourceIsPermitDto = new ResourceIsPermitDto();
                resourceIsPermitDto.rptid = dto.RPTID;
                resourceIsPermitDto.threenavid = dto.THREENAVID;
                resourceIsPermitDto.frptid = dto.FRPTID;
                // The same permission result is used three times: for this report's access, for
                // the audit flag, and for Reserve3, which is returned unchanged to the caller.
                Result<Org_resource> these_navs_auth = _privilegeService.ResourceIsPermit(resourceIsPermitDto);
                if (!these_navs_auth.Success)
                {
                    r.Success = false;
                    r.ErrorString = "    无权！";
                    return r;
                }
                if (!string.IsNullOrEmpty(id))
                {
                    action_type = 2;
                }
                // Only resources with RESOURCETYPE 4 whose REPORTID equals the requested report
                // count here. For example, with an ID present, a resource with ACTIONTYPE 4 passes
                // and one with ACTIONTYPE 1 does not.
                if (these_navs_auth.Data.Where(p => p.REPORTID == _rptid && p.RESOURCETYPE == 4 && (p.ACTIONTYPE - action_type == 0 || p.ACTIONTYPE - action_type == 2)).Count() == 0)//看下是否后台列表中的列表或列表表单或者树形表单的编辑权限
                {
                    r.Success = false;
                    r.ErrorString = "    无权！";
                    return r;
                }
                // Reserve3 of the permission result holds the navigation report id. That id, not
                // _rptid, is used for the audit check and for finding the workflow bound to this
                // page.
                navReportID = these_navs_auth.Reserve3.ToInt();
                #region 审核权限
                // Audit is allowed when any type-4 resource on the navigation report has
                // ACTIONTYPE 5 or 6. The flag is only reported back in Obj4; it does not affect
                // what data is loaded.
                if (these_navs_auth.Data.Where(p => p.RESOURCETYPE == 4 && (p.ACTIONTYPE == 5 || p.ACTIONTYPE == 6) && p.REPORTID == navReportID).Count() > 0)
                {
                    canAudit = true;
                }
                #endregion

                // Without a backing table there is no column set to read, so the request stops
                // here with an error instead of returning an empty form.
                Model.Tbl_table tbl = FetchTableByRPTID(_rptid);
                if (tbl == null)
                {
                    r.Success = false;
                    r.ErrorString = "    未找到表格！";
                    return r;
                }
                #region 修改时多做一步验证  当前登录人是创建人或者是流程提交人
                DataRow dr = null;
                // This block runs only for edits. Convert.ToInt32 throws on a non-numeric ID, and
                // the outer catch turns that into a failed result.
                if (!string.IsNullOrEmpty(id))
                {
                    int idValue = Convert.ToInt32(id);
                    //判断当前人是不是创建人
                    object a1 = _fDbContext.FetchBaseDbLogic().FetchDataObject("select adduserid from " + tbl.CODE + " where id=" + idValue);
                    // The flow check runs only when the row has a non-empty adduserid that differs
                    // from the current user. The creator, a row with no recorded creator, and a
                    // missing row all skip it.
                    if (a1 != null && !string.IsNullOrEmpty(a1.ToString()) && a1.ToString() != _currentUserService.GetCurrentUserID().ToString())
                    {
                        //查询此时这个页面是来自流程中
                        Fw_flow fw_Flow = _fDbContext.Fw_flow.Fetch(new Fw_flow() { REPORTID = navReportID });
                        // If the navigation report has no flow, or the record has no current flow
                        // entry, access is not restricted any further and the row is loaded.
                        if (fw_Flow != null)
                        {
                            Fw_flowcurrent fw_Flowcurrent = _fDbContext.Fw_flowcurrent.Fetch(new Fw_flowcurrent() { FLOWID = fw_Flow.ID.ToInt(), BIZID = Convert.ToInt32(id) });
                            if (fw_Flowcurrent != null)
                            {
                                // The database function IS_VIEWABLE receives the current user, the
                                // role id string, the creator, the flow id, the next step number
                                // and the business status. Only a result of -1 denies access;
                                // null, empty or any other number lets the request continue.
                                object o1 = _fDbContext.FetchBaseDbLogic().FetchDataObject("select IS_VIEWABLE(" + _currentUserService.GetCurrentUserID() + ",'" + _currentUserService.GetCurrentUserRoleIDS() + "'," + a1 + "," + fw_Flow.ID.ToInt() + "," + fw_Flowcurrent.NEXTSN + "," + fw_Flowcurrent.BIZSTATUS + ")");
                                if (o1 != null && !string.IsNullOrEmpty(o1.ToString()) && Convert.ToInt32(o1) == -1)
                                {
                                    r.Success = false;
                                    r.ErrorString = "    无权！";
                                    return r;
                                }
                            }
                        }
                    }
                    // If no row matches, dr stays null, and every field below takes the new-record
                    // branch even though an ID was supplied.
                    DataTable d1 = _fDbContext.FetchBaseDbLogic().FetchDataTable("select * from " + tbl.CODE + " where ID=" + idValue);
                    if (d1 != null && d1.Rows.Count > 0)
                    {
                        dr = d1.Rows[0];
                    }
                }
                #endregion

                #region 标签页配置
                List<Tabpage> li_tab = new List<Tabpage>();
                List<Rpt_reportstructure> li_Rpt_reportstructure_tab = _fDbContext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = _rptid, TYPE = (int)EstructureType.TAB });
                // A TAB structure becomes a tab only if its IBQYMC element has a value; structures
                // without it are skipped silently.
                foreach (Rpt_reportstructure p in li_Rpt_reportstructure_tab)
                {
                    List<Rpt_reportelement> li = _fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = p.ID.ToInt() });
                    Rpt_reportelement el_temp = li.FirstOrDefault(p => p.ELEMENTNAME == Eelementype.IBQYMC.ToString());
                    if (el_temp != null && !string.IsNullOrEmpty(el_temp.ELEMENTVALUE))
                    {
                        Tabpage t = new Tabpage();
                        t.ID = p.ID.ToInt();
                        t.NAME = el_temp.ELEMENTVALUE;
                        el_temp = li.FirstOrDefault(p => p.ELEMENTNAME == Eelementype.ISORT.ToString());
                        // A tab without an ISORT value keeps the default SORT, so it is ordered
                        // among tabs whose SORT is the same default.
                        if (el_temp != null && !string.IsNullOrEmpty(el_temp.ELEMENTVALUE))
                        {
                            t.SORT = el_temp.ELEMENTVALUE.ToInt();
                        }
                        li_tab.Add(t);
                    }
                }
                // The sorted list is returned in Obj and also supplies the fallback tab: li_tab[0]
                // is given to any field that names no tab of its own.
                li_tab = li_tab.OrderBy(p => p.SORT).ToList();
                r.Obj = li_tab;
                #endregion

                #region 从表配置
                List<FromList> li_FromList = new List<FromList>();
                List<Rpt_reportstructure> li_Rpt_reportstructure_input = _fDbContext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = _rptid, TYPE = (int)EstructureType.INFORM });
                // Each INFORM structure with a JCLBXZ value becomes a sub-list entry for that
                // report id, with its tab taken from JSZBQY. The list in Obj2 keeps the order in
                // which the structures were fetched.
                foreach (Rpt_reportstructure p in li_Rpt_reportstructure_input)
                {
                    List<Rpt_reportelement> li = _fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = p.ID.ToInt() });
                    Rpt_reportelement el_temp = li.FirstOrDefault(p => p.ELEMENTNAME == Eelementype.JCLBXZ.ToString());
                    if (el_temp != null && !string.IsNullOrEmpty(el_temp.ELEMENTVALUE))
                    {
                        FromList t = new FromList();
                        t.RPTID = el_temp.ELEMENTVALUE.ToInt();
                        el_temp = li.FirstOrDefault(p => p.ELEMENTNAME == Eelementype.JSZBQY.ToString());
                        if (el_temp != null && !string.IsNullOrEmpty(el_temp.ELEMENTVALUE))
                        {
                            t.TABPAGEID = el_temp.ELEMENTVALUE.ToInt();
                        }
                        li_FromList.Add(t);
                    }
                }
                r.Obj2 = li_FromList;
                #endregion
                #region 字段配置
                List<Rpt_reportstructure> li_Rpt_reportstructure_field = _fDbContext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = _rptid, TYPE = (int)EstructureType.FIELD });
                foreach (Rpt_reportstructure p in li_Rpt_reportstructure_field)
                {
                    List<Rpt_reportelement> li = _fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = p.ID.ToInt() });
                    Rpt_reportelement el_temp = li.FirstOrDefault(p => p.ELEMENTNAME == Eelementype.HBDZD.ToString());
                    // A field structure yields a form field only when HBDZD names an existing
                    // Tbl_field and HKJBXXS gives a control type; if either is missing, the
                    // structure is skipped.
                    if (el_temp != null && !string.IsNullOrEmpty(el_temp.ELEMENTVALUE))
                    {
                        Tbl_field tbl_field = _fDbContext.Tbl_field.Fetch(Convert.ToInt32(el_temp.ELEMENTVALUE));
                        if (tbl_field != null)
                        {

                            el_temp = li.FirstOrDefault(p => p.ELEMENTNAME == Eelementype.HKJBXXS.ToString());
                            if (el_temp != null && !string.IsNullOrEmpty(el_temp.ELEMENTVALUE))
                            {
                                FormField t = new FormField();
                                t.FIELDCODE = tbl_field.CODE;
                                t.FIELDNAME = tbl_field.NAME;
                                t.CONTROLTYPE = el_temp.ELEMENTVALUE.ToInt();
                                t.FTABLEID = tbl_field.FTABLEID.ToInt();
                                // REQUIRED is true only when the stored value is exactly 1; a null
                                // value counts as 0 and makes the field optional.
                                t.REQUIRED = tbl_field.REQUIRED.GetValueOrDefault() == 1;
                                t.SORT = tbl_field.SORT.ToInt();
                                #region 如果记录存在。则赋入的值
                                // DataRow's indexer throws if the column does not exist. A
                                // database NULL arrives as DBNull.Value, which is not null, so it
                                // passes this check and becomes an empty string.
                                if (dr != null && dr[tbl_field.CODE] != null)
                                {
                                    t.FIELDVALUE = dr[tbl_field.CODE].ToString();
                                    // For attachment controls, the stored value is the group GUID
                                    // that the Ot_Affix rows share. Each attachment becomes a key
                                    // with Name "CURNAME#ORINAME", Code set to its GUID and Type
                                    // set to the extension of the original name, for example
                                    // ".pdf".
                                    if (t.CONTROLTYPE == (int)EcontrolType.TXTFILE || t.CONTROLTYPE == (int)EcontrolType.IMGFILE)//如果是附件。则加载附件keys列表
                                    {
                                        t.KEYS = new List<Key>();
                                        if (!string.IsNullOrEmpty(t.FIELDVALUE))
                                        {
                                            List<Ot_Affix> affix_list = _fDbContext.Ot_Affix.FetchList(new Ot_Affix() { AFFIXGUID = t.FIELDVALUE });
                                            if (t.CONTROLTYPE == (int)EcontrolType.IMGFILE)
                                            {
                                                // Only image lists are reordered, newest ADDTIME
                                                // first; text attachments keep the order they were
                                                // fetched in.
                                                affix_list = affix_list.OrderByDescending(p => p.ADDTIME.ToDateTime()).ToList();
                                            }
                                            foreach (Ot_Affix ot_Affix in affix_list)
                                            {
                                                Key key1 = new Key();
                                                key1.Name = ot_Affix.CURNAME + "#" + ot_Affix.ORINAME;
                                                key1.Code = ot_Affix.GUID;
                                                key1.Type = Path.GetExtension(ot_Affix.ORINAME);
                                                t.KEYS.Add(key1);
                                            }
                                        }
                                    }
                                    else if (t.CONTROLTYPE == (int)EcontrolType.关系)
                                    {
                                        if (!string.IsNullOrEmpty(t.FIELDVALUE)) //如果记录存在。则赋入的值
                                        {
                                            // Relation values are rewritten as "display#id", using
                                            // the column marked ISDATANAME = 1 in the foreign
                                            // table, for example "Alpha#15". If that lookup
                                            // returns null, the value becomes "#". If no display
                                            // column is set, the plain id is kept.
                                            Tbl_table tbl_temp = _fDbContext.Tbl_table.Fetch(t.FTABLEID);
                                            if (tbl_temp != null)
                                            {
                                                List<Tbl_field> tbl_field_list = _fDbContext.Tbl_field.FetchList(new Tbl_field() { TABLEID = t.FTABLEID });
                                                Tbl_field tbl_field2 = tbl_field_list.FirstOrDefault(p => p.ISDATANAME == 1);
                                                if (tbl_field2 != null)//如果有配置取得外键列表显示的字段
                                                {
                                                    object a1 = _fDbContext.FetchBaseDbLogic().FetchDataObject("select " + tbl_field2.CODE + " from " + tbl_temp.CODE + " where id=" + Convert.ToInt32(t.FIELDVALUE));
                                                    if (a1 != null)
                                                    {
                                                        t.FIELDVALUE = a1 + "#" + t.FIELDVALUE;
                                                    }
                                                    else
                                                    {
                                                        t.FIELDVALUE = "#";
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    else if (t.CONTROLTYPE == (int)EcontrolType.部门下拉多选)
                                    {
                                        if (!string.IsNullOrEmpty(t.FIELDVALUE))
                                        {
                                            // Department values become "name#id", for example
                                            // "Sales#3". An unknown department id leaves the plain
                                            // stored value in place.
                                            Org_depart org_depart = _fDbContext.Org_depart.Fetch(t.FIELDVALUE.ToInt());

                                            if (org_depart != null)
                                            {
                                                t.FIELDVALUE = org_depart.NAME + "#" + t.FIELDVALUE;
                                            }
                                        }

                                    }
                                }
                                else//如果记录不存在。如果是附件类型则赋一个默认的值
                                {
                                    // A new text-attachment field gets a fresh GUID to serve as
                                    // its attachment group key. A new image field gets no value
                                    // and no key list here.
                                    if (t.CONTROLTYPE == (int)EcontrolType.TXTFILE)
                                    {
                                        t.KEYS = new List<Key>();
                                        t.FIELDVALUE = Guid.NewGuid().ToString();
                                    }
                                    else if (t.CONTROLTYPE == (int)EcontrolType.关系)
                                    {
                                        // On a new record opened from a parent report, a relation
                                        // field is pre-filled only when FRPTID and FID are both
                                        // set and the parent report's table is this field's
                                        // foreign table. The two table ids are compared as int
                                        // strings.
                                        if (tbl_field.FTABLEID > 0)
                                        {
                                            string s1 = dto.FRPTID;
                                            string s2 = dto.FID;
                                            if (!string.IsNullOrEmpty(s1) && !string.IsNullOrEmpty(s2))
                                            {
                                                Tbl_table tbl_table_fid = FetchTableByRPTID(s1.ToInt());
                                                if (tbl_table_fid != null)
                                                {
                                                    if (tbl_field.FTABLEID.ToInt().ToString() == tbl_table_fid.ID.ToInt().ToString())
                                                    {
                                                        t.FIELDVALUE = s2;
                                                        List<Tbl_field> tbl_field_List = _fDbContext.Tbl_field.FetchList(new Tbl_field() { TABLEID = tbl_field.FTABLEID });
                                                        // The display text comes from the foreign table's
                                                        // lowest-SORT field, not from an ISDATANAME column.
                                                        // For FID 8 this gives "Name#8", or "#8" when the
                                                        // lookup returns null, because
                                                        // Convert.ToString(null) is empty.
                                                        tbl_field_List = tbl_field_List.OrderBy(p => p.SORT.ToInt()).ToList();

                                                        if (tbl_field_List.Count > 0)
                                                        {
                                                            object a1 = _fDbContext.FetchBaseDbLogic().FetchDataObject("select " + tbl_field_List[0].CODE + " from " + tbl_table_fid.CODE + " where id=" + Convert.ToInt32(t.FIELDVALUE));
                                                            t.FIELDVALUE = Convert.ToString(a1) + "#" + t.FIELDVALUE;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                #endregion

                                // When the field is tied to a dictionary type, KEYS is replaced
                                // with that dictionary's entries, which discards any attachment
                                // keys built above for the same field.
                                if (tbl_field.DICTYPEID.GetValueOrDefault() > 0)//如果关联字典加载keys里的内容
                                {
                                    t.DICTYPEID = tbl_field.DICTYPEID.ToInt();
                                    t.KEYS = new List<Key>();
                                    List<Sz_dic> sz_dic_list = _fDbContext.Sz_dic.FetchList(new Sz_dic() { TYPEID = tbl_field.DICTYPEID.ToInt() });
                                    foreach (Sz_dic p1 in sz_dic_list)
                                    {
                                        Key key1 = new Key();
                                        key1.Name = p1.NAME;
                                        key1.Code = p1.CODE;
                                        // PCode holds the parent entry's CODE. It is "0" for root
                                        // entries and an empty string when the parent id is not in
                                        // the same dictionary type's list.
                                        if (p1.PID.GetValueOrDefault() > 0)
                                        {
                                            Sz_dic sz_dic1 = sz_dic_list.FirstOrDefault(p => p.ID == p1.PID.ToInt());
                                            key1.PCode = sz_dic1 == null ? "" : sz_dic1.CODE;
                                        }
                                        else
                                        {
                                            key1.PCode = "0";
                                        }
                                        t.KEYS.Add(key1);
                                    }
                                }
                                // HSZBQY chooses the field's tab; otherwise the first sorted tab
                                // is used. With no tabs at all, TABPAGEID keeps its default value.
                                el_temp = li.FirstOrDefault(p => p.ELEMENTNAME == Eelementype.HSZBQY.ToString());
                                if (el_temp != null && !string.IsNullOrEmpty(el_temp.ELEMENTVALUE))
                                {
                                    t.TABPAGEID = Convert.ToInt32(el_temp.ELEMENTVALUE);
                                }
                                else if (li_tab.Count > 0)//如果没设置标签页。则给与默认的标签页
                                {
                                    t.TABPAGEID = li_tab[0].ID;
                                }
                                // EXP is passed through untouched as the configured expression
                                // text for the client; nothing here evaluates it.
                                el_temp = li.FirstOrDefault(p => p.ELEMENTNAME == Eelementype.HGSEXP.ToString());
                                if (el_temp != null && !string.IsNullOrEmpty(el_temp.ELEMENTVALUE))
                                {
                                    t.EXP = el_temp.ELEMENTVALUE;
                                }
                                r.Data.Add(t);

                            }
                        }
                    }
                }
                // Fields are returned ordered by the table field's SORT. OrderBy is stable, so
                // fields with equal SORT keep the order of their structures.
                r.Data = r.Data.OrderBy(p => p.SORT).ToList();

                #endregion
                // The extra outputs are set only on full success: mounted buttons in Obj3, the
                // audit flag in Obj4, and the navigation report id string in Reserve3.
                r.Obj3 = Fetch_MountButton_List(_rptid);
                r.Obj4 = canAudit;
                r.Success = true;
                r.Reserve3 = these_navs_auth.Reserve3;
            }
            catch (Exception ex)
            {
                // Any exception, including parse errors and database errors, becomes a failed
                // result whose ErrorString holds the full exception text instead of being
                // rethrown.
                r.Success = false;
                r.ErrorString = ex.ToString();
            }
            return r;
        }
        /// <summary>
        /// 取得报表的字段列表。根据字段配置名称
        /// </summary>
        /// <param name="rptid"></param>
        /// <returns></returns>
        public List<Tbl_field> FetchFieldListByRPTID(int rptid, string elementname)
        {
            // FetchFieldListByRPTID takes every structure of the report, whatever its type, that
            // has a non-empty element named elementname. That element's value is treated as a
            // Tbl_field id, and fields that cannot be found are skipped.
            List<Tbl_field> r = new List<Tbl_field>();
            List<Rpt_reportstructure> li_Rpt_reportstructure_field = _fDbContext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid });
            foreach (Rpt_reportstructure p in li_Rpt_reportstructure_field)
            {
                List<Rpt_reportelement> li = _fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = p.ID.ToInt() });
                Rpt_reportelement el_temp = li.FirstOrDefault(p => p.ELEMENTNAME == elementname);
                if (el_temp != null && !string.IsNullOrEmpty(el_temp.ELEMENTVALUE))
                {
                    Tbl_field tbl_field = _fDbContext.Tbl_field.Fetch(Convert.ToInt32(el_temp.ELEMENTVALUE));
                    if (tbl_field != null)
                    {
                        r.Add(tbl_field);
                    }
                }
            }
            // The result is ordered by the field's SORT converted through ToInt, and an empty list
            // is returned when nothing matches.
            r = r.OrderBy(p => p.SORT.ToInt()).ToList();
            return r;
        }
        /// <summary>
        /// 取得表
        /// </summary>
        /// <param name="rptid">报表维护主键</param>
        /// <returns></returns>
        public Tbl_table FetchTableByRPTID(int rptid)
        {
            // FetchTableByRPTID returns null when the report does not exist; otherwise it returns
            // whatever table lookup the report's TABLEID gives, which can itself be null.
            Rpt_report rpt_Report = _fDbContext.Rpt_report.Fetch(rptid);
            if (rpt_Report == null)
            {
                return null;
            }
            return _fDbContext.Tbl_table.Fetch(rpt_Report.TABLEID.ToInt());
        }
        #endregion
    }
}
