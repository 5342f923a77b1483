/*
 * Loads the stored properties (elements) of one report structure node and adds display names to
 * some of them before returning them, and deletes a node together with its elements.
 * FetchReportElem reads the structure row, loads every element row with that STRUCTUREID, then
 * uses the node's TYPE to choose a MSG key and which element names to enrich. Each Set*Element
 * helper finds the first element with the given ELEMENTNAME in the shared list, looks up the
 * referenced record(s) through _fDbContext, and rewrites ELEMENTVALUE in place as "id#name", so
 * the list placed in Data carries those changes. DelReportElem removes the structure row first and
 * then, only if that succeeded, its element rows.
 */
using Business.UtilHelper;
using Fdb;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Report
{
    /// <summary>
    /// 报表服务实现
    /// </summary>
    public partial class ReportService : IReportService
    {
        /// <summary>
        /// 获取报表元素
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Result<Rpt_reportelement> FetchReportElem(FetchReportElemDto dto)
        {
            // Any exception below, including a FormatException from Convert.ToInt32 in the
            // helpers, is caught at the end and returned as Success = false with the full
            // exception text.
            Result<Rpt_reportelement> result = new Result<Rpt_reportelement>();
            try
            {
                var id = dto.ID;

                // Both null and an empty ID stop here, before any database access.
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                // Despite the variable name, this is the ID of an Rpt_reportstructure row, and the
                // element list is then loaded by matching STRUCTUREID to it.
                int ReportElement_ID = id.ToInt();

                // A structure that does not exist ends the call with "未找到！" and no elements; an
                // existing structure with no element rows still succeeds with an empty list.
                Rpt_reportstructure rpt_reportstructure = _fDbContext.Rpt_reportstructure.Fetch(ReportElement_ID);
                if (rpt_reportstructure == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                //根据ReportElement_ID(rpt_reportstructure的ID)获取rpt_reportelement
                List<Rpt_reportelement> rpt_reportelement_list = _fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement { STRUCTUREID = rpt_reportstructure.ID.ToInt() });


                //TYPE=1标题
                if (rpt_reportstructure.TYPE == 1)
                {
                    // The TYPE chain only sets MSG, plus KeyList for types 6 and 9, and picks the
                    // element names to enrich. A TYPE with no branch leaves MSG unset and returns
                    // the elements exactly as stored.
                    result.MSG = "common_title";
                }//TYPE=2复杂查询
                else if (rpt_reportstructure.TYPE == 2)
                {
                    result.MSG = "complex_title";

                    #region 表名、报表数据类型的ELEMENTVALUE赋值为："ID#NAME"

                    // Each helper appends "#name" to the value it finds, so it must run at most
                    // once per element on a freshly loaded list; a second pass would hand "5#X" to
                    // Convert.ToInt32 and throw.
                    SetReportDictypeElement(rpt_reportelement_list, "BZDFLBS");
                    #endregion
                }//TYPE=3统计
                else if (rpt_reportstructure.TYPE == 3)
                {
                    result.MSG = "calcu_title";
                }//TYPE=4条件
                else if (rpt_reportstructure.TYPE == 4)
                {
                    result.MSG = "query_where";

                    #region 字段的ELEMENTVALUE赋值为："ID#NAME"
                    SetReportFieldElement(rpt_reportelement_list, "DBDZD");
                    #endregion
                }//TYPE=5小计
                else if (rpt_reportstructure.TYPE == 5)
                {
                    result.MSG = "sum_element";

                    #region 字段的ELEMENTVALUE赋值为："ID#NAME"

                    SetReportFieldElement(rpt_reportelement_list, "EJSZD");
                    #endregion

                    #region 字段的ELEMENTVALUE赋值为："ID#NAME"

                    SetReportFieldElement(rpt_reportelement_list, "EFZTJZD");
                    #endregion
                }//TYPE=6表单字段
                else if (rpt_reportstructure.TYPE == 6)
                {
                    result.MSG = "form_field";

                    #region 表名赋值为："ID#NAME"，如果是标签页下的字段，则标签页也要赋值为："ID#NAME"

                    // Form fields can sit under tab pages, so the report's tab pages are returned
                    // alongside the elements for the caller to show names for them.
                    result.KeyList = SetTabPageKeyList(rpt_reportstructure.REPORTID.ToInt());

                    SetReportFieldElement(rpt_reportelement_list, "HBDZD");
                    #endregion
                }//TYPE=7表单标签页
                else if (rpt_reportstructure.TYPE == 7)
                {
                    result.MSG = "form_tabpage";
                }//TYPE=8表单栏目题头
                else if (rpt_reportstructure.TYPE == 8)
                {
                    result.MSG = "form_col_title";

                    #region 字段的ELEMENTVALUE赋值为："ID#NAME"

                    SetReportFieldElement(rpt_reportelement_list, "KBDZD");
                    #endregion
                }//TYPE=9表单列表
                else if (rpt_reportstructure.TYPE == 9)
                {
                    result.MSG = "form_fromlist";
                    result.KeyList = SetTabPageKeyList(rpt_reportstructure.REPORTID.ToInt());

                    #region 表单ELEMENTVALUE赋值为："ID#NAME"

                    SetReportFromListElement(rpt_reportelement_list, "JCLBXZ");
                    #endregion
                }//TYPE=10分组汇总项
                else if (rpt_reportstructure.TYPE == 10)
                {
                    result.MSG = "group_jh_title";

                    #region 表名的ELEMENTVALUE赋值为："ID#NAME"
                    SetReportTableElement(rpt_reportelement_list, "LLYSJB");
                    #endregion

                    #region 字段的ELEMENTVALUE赋值为："ID#NAME"

                    // Order matters here: the field must be resolved first because its DICTYPEID
                    // or ORGKEY decides how LFZZ is expanded. A dictionary type takes priority
                    // over the org flag, and a missing field leaves LFZZ untouched.
                    Tbl_field tbl_field = SetReportFieldElement(rpt_reportelement_list, "LFZZD");
                    if (tbl_field != null)
                    {
                        if (tbl_field.DICTYPEID > 0)
                        {
                            SetReportDicElement(rpt_reportelement_list, tbl_field.DICTYPEID.ToInt(), "LFZZ");
                        }
                        else if (tbl_field.ORGKEY.ToInt() == 1)
                        {
                            SetReportOrgElement(rpt_reportelement_list, "LFZZ");
                        }
                    }
                    #endregion
                }//TYPE=11分组汇总项
                else if (rpt_reportstructure.TYPE == 11)
                {
                    result.MSG = "group_fh_title";

                    #region 表名的ELEMENTVALUE赋值为："ID#NAME"
                    // Unlike the TYPE 10 call, this passes the report ID, so an empty MLYSJB is
                    // filled from FetchTableByRPTID for this report.
                    SetReportTableElement(rpt_reportelement_list, "MLYSJB", rpt_reportstructure.REPORTID.ToInt());

                    #endregion

                    #region 字段的ELEMENTVALUE赋值为："ID#NAME"
                    Tbl_field tbl_field = SetReportFieldElement(rpt_reportelement_list, "MFZZD");
                    if (tbl_field != null)
                    {
                        if (tbl_field.DICTYPEID.ToInt() >0)
                        {
                            SetReportDicElement(rpt_reportelement_list, tbl_field.DICTYPEID.ToInt(), "MFZZ");
                        }
                        else if (tbl_field.ORGKEY.ToInt() == 1)
                        {
                            SetReportOrgElement(rpt_reportelement_list, "MFZZ");
                        }

                        // For any field TYPE other than 4, MFZFS is forced to an empty value; if
                        // no such element exists, one with only a name and value is added to the
                        // returned list, and nothing here writes it back to the database.
                        if (tbl_field.TYPE != 4)
                        {
                            Rpt_reportelement elem = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == "MFZFS");
                            if (elem != null)
                            {
                                elem.ELEMENTVALUE = "";
                            }
                            else
                            {
                                rpt_reportelement_list.Add(new Rpt_reportelement { ELEMENTNAME = "MFZFS", ELEMENTVALUE = "" });
                            }
                        }
                    }
                    #endregion

                    #region 表名的ELEMENTVALUE赋值为："ID#NAME"
                    // An explicit 0 is passed as the report ID, so an empty MDDDGXB is filled from
                    // FetchTableByRPTID(0).
                    SetReportTableElement(rpt_reportelement_list, "MDDDGXB", 0);
                    #endregion
                }//TYPE=12分组统计
                else if (rpt_reportstructure.TYPE == 12)
                {
                    result.MSG = "group_sum_element";
                    #region 字段的ELEMENTVALUE赋值为："ID#NAME"

                    SetReportFieldElement(rpt_reportelement_list, "NHZZD");
                    #endregion
                }//TYPE=13交叉统计
                else if (rpt_reportstructure.TYPE == 13)
                {
                    result.MSG = "cross_sum_element";

                    #region 字段的ELEMENTVALUE赋值为："ID#NAME"

                    SetReportFieldElement(rpt_reportelement_list, "OHZZD");

                    #endregion
                }//TYPE=14扩展属性
                else if (rpt_reportstructure.TYPE == 14)
                {
                    result.MSG = "form_extendpro";
                }//TYPE=15扩展插件
                else if (rpt_reportstructure.TYPE == 15)
                {
                    result.MSG = "form_extendplugin";
                }//TYPE=16所挂交易
                else if (rpt_reportstructure.TYPE == 16)
                {
                    result.MSG = "form_mountbutton";
                }

                // Reserve carries the owning report ID as text, so the caller knows which report
                // the node belongs to.
                result.Reserve = rpt_reportstructure.REPORTID.ToInt().ToString();

                result.Success = true;
                // Data is the same list the helpers changed in place, so it holds the "id#name"
                // forms.
                result.Data = rpt_reportelement_list;

            }
            catch (Exception ex)
            {
                // ErrorString gets ex.ToString(), which includes the exception type and stack
                // trace, not just the message.
                result.Success = false;
                result.ErrorString = ex.ToString();

            }
            return result;
        }

        /// <summary>
        /// Builds one Key per tab-page structure of the given report, using Type "BQY", the tab's
        /// IBQYMC element value as Name and the structure ID as Code; tabs with no IBQYMC element
        /// are skipped.
        /// </summary>
        public List<Model.Key> SetTabPageKeyList(int rptid)
        {
            List<Model.Key> keyList = new List<Key>();
            // The filter matches both REPORTID and a TYPE of EstructureType.TAB, so other
            // structure types of the same report are excluded.
            List<Rpt_reportstructure> list = _fDbContext.Rpt_reportstructure.FetchList(new Rpt_reportstructure { REPORTID = rptid ,TYPE=(int)EstructureType.TAB });
            foreach (var item in list)
            {
                // One lookup is made per tab structure, so the number of queries grows with the
                // number of tabs.
                Rpt_reportelement element = _fDbContext.Rpt_reportelement.Fetch(new Rpt_reportelement { STRUCTUREID = item.ID.ToInt(), ELEMENTNAME = "IBQYMC" });
                if (element != null)
                {
                    Key k = new Key();
                    k.Type = "BQY";
                    k.Name = element.ELEMENTVALUE;
                    k.Code = item.ID.ToInt().ToString();
                    keyList.Add(k);
                }
            }
            return keyList;
        }

        /// <summary>
        /// Expands a comma-separated list of dictionary codes into "codes#names". Codes are looked
        /// up within dictypeid only, and codes with no matching entry are dropped from the names.
        /// </summary>
        public void SetReportDicElement(List<Model.Rpt_reportelement> rpt_reportelement_list, int dictypeid, string fieldname)
        {
            var m = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == fieldname);
            if (m != null && !string.IsNullOrEmpty(m.ELEMENTVALUE))
            {
                // Example: ELEMENTVALUE "1,3", where code 1 is named "A" and code 3 has no entry,
                // becomes "1,3#A", so the names do not always line up by position with the codes.
                string[] strArr = m.ELEMENTVALUE.Split(',');
                string str_name = "";
                foreach (var item in strArr)
                {
                    Sz_dic element = _fDbContext.Sz_dic.Fetch(new Sz_dic { TYPEID = dictypeid, CODE = item });
                    if (element != null)
                    {
                        if (!string.IsNullOrEmpty(str_name))
                        {
                            str_name += ",";
                        }
                        str_name += element.NAME;
                    }
                }
                // The "#" is appended even when no code matched, giving a value such as "1,3#"
                // with an empty name part.
                m.ELEMENTVALUE = m.ELEMENTVALUE + "#" + str_name;
            }
        }

        /// <summary>
        /// Works like SetReportDicElement but treats each comma-separated item as an Org_depart ID,
        /// for example "2,7" becomes "2,7#Dept2,Dept7" when both departments exist.
        /// </summary>
        public void SetReportOrgElement(List<Model.Rpt_reportelement> rpt_reportelement_list, string fieldname)
        {

            Rpt_reportelement m = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == fieldname);
            if (m != null && !string.IsNullOrEmpty(m.ELEMENTVALUE))
            {
                string[] strArr = m.ELEMENTVALUE.Split(',');
                string str_name = "";
                foreach (var item in strArr)
                {
                    // Each item is converted with ToInt before the lookup, and items that find no
                    // department add nothing to the names.
                    var element = _fDbContext.Org_depart.Fetch(item.ToInt());
                    if (element != null)
                    {
                        if (!string.IsNullOrEmpty(str_name))
                        {
                            str_name += ",";
                        }
                        str_name += element.NAME;
                    }
                }
                m.ELEMENTVALUE = m.ELEMENTVALUE + "#" + str_name;
            }
        }
        /// <summary>
        /// Resolves a table reference and returns the Tbl_table it used, or null when the element
        /// is missing or no table is found.
        /// </summary>
        public Tbl_table SetReportTableElement(List<Model.Rpt_reportelement> rpt_reportelement_list, string tablename, int rptid = 0)
        {
            Rpt_reportelement m = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == tablename);
            // A stored non-empty ID is looked up directly. An empty value is instead filled from
            // the table that FetchTableByRPTID returns for rptid, and in that case the whole value
            // is replaced with "tableID#tableName".
            if (m != null)
            {
                if (!string.IsNullOrEmpty(m.ELEMENTVALUE))
                {
                    // Convert.ToInt32 throws on text that is not a number, and this ends the whole
                    // FetchReportElem call as a failure. A numeric ID with no table leaves the
                    // value unchanged.
                    var element = _fDbContext.Tbl_table.Fetch(Convert.ToInt32(m.ELEMENTVALUE));
                    if (element != null)
                    {
                        m.ELEMENTVALUE = m.ELEMENTVALUE + "#" + element.NAME;
                        return element;
                    }
                }
                else
                {
                    //查询报表所挂载的表名
                    Tbl_table tbl_table = FetchTableByRPTID(rptid);
                    if (tbl_table != null)
                    {
                        m.ELEMENTVALUE = tbl_table.ID.ToString() + "#" + tbl_table.NAME;
                        return tbl_table;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the resolved Tbl_field so callers can inspect DICTYPEID, ORGKEY and TYPE. It
        /// returns null when the element is missing, empty or refers to no field, and in that case
        /// the value stays as stored.
        /// </summary>
        public Tbl_field SetReportFieldElement(List<Model.Rpt_reportelement> rpt_reportelement_list, string fieldname)
        {
            Rpt_reportelement m = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == fieldname);
            if (m != null && !string.IsNullOrEmpty(m.ELEMENTVALUE))
            {

                // The value must be a single numeric field ID. For example "12" becomes
                // "12#FieldName" if field 12 exists.
                var element = _fDbContext.Tbl_field.Fetch(Convert.ToInt32(m.ELEMENTVALUE));
                if (element != null)
                {
                    m.ELEMENTVALUE = m.ELEMENTVALUE + "#" + element.NAME;
                    return element;
                }

            }
            return null;
        }

        /// <summary>
        /// Resolves a dictionary type ID into "id#typeName" by fetching Sz_dictype with a filter
        /// object that holds only ID.
        /// </summary>
        public void SetReportDictypeElement(List<Model.Rpt_reportelement> rpt_reportelement_list, string dictypeName)
        {
            Rpt_reportelement m = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == dictypeName);
            if (m != null && !string.IsNullOrEmpty(m.ELEMENTVALUE))
            {
                // As with the other Convert.ToInt32 lookups, a non-numeric value throws instead of
                // being skipped.
                var element = _fDbContext.Sz_dictype.Fetch(new Sz_dictype { ID = Convert.ToInt32(m.ELEMENTVALUE) });
                if (element != null)
                {
                    m.ELEMENTVALUE = m.ELEMENTVALUE + "#" + element.NAME;
                }
            }
        }
        /// <summary>
        /// Resolves a report ID into "id#reportName" through Rpt_report. Unlike the table and field
        /// helpers, this one converts with ToInt rather than Convert.ToInt32.
        /// </summary>
        public void SetReportFromListElement(List<Model.Rpt_reportelement> rpt_reportelement_list, string fieldname)
        {
            Rpt_reportelement m = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == fieldname);
            if (m != null && !string.IsNullOrEmpty(m.ELEMENTVALUE))
            {

                // A report that is not found leaves the value as stored, without the "#" part.
                var element = _fDbContext.Rpt_report.Fetch(m.ELEMENTVALUE.ToInt());
                if (element != null)
                {
                    m.ELEMENTVALUE = m.ELEMENTVALUE + "#" + element.NAME;
                }
            }
        }


        /// <summary>
        /// 删除报表元素
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Result DelReportElem(DelReportElemDto dto)
        {
            // Same flow as FetchReportElem's input checks: a missing ID, a missing structure, or a
            // structure owned by another user each ends with Success = false before anything is
            // deleted.
            Result result = new Result();
            try
            {
                var id = dto.ID;

                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int int_ReportElement_ID = id.ToInt();

                var old_rpt_reportstructure = _fDbContext.Rpt_reportstructure.Fetch(int_ReportElement_ID);
                if (old_rpt_reportstructure == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                // A structure owned by another user returns the same "未找到！" as a missing one, so
                // the two cases look identical to the caller.
                if (old_rpt_reportstructure.USERID != _currentUserService.GetCurrentUserID())
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                Fdb.Model.ExecuteResult executeResult = _fDbContext.Rpt_reportstructure.Delete(int_ReportElement_ID);

                // Element rows are deleted only after the structure row was deleted successfully;
                // if the structure delete fails, its elements are left in place.
                if (executeResult.Success)
                {
                    //删除元素属性
                    executeResult = _fDbContext.Rpt_reportelement.ExecuteSQLWithResult("delete from Rpt_reportelement where STRUCTUREID=" + int_ReportElement_ID.ToString());
                }

                // The result reflects the last step that ran, so a failed structure delete reports
                // that failure, and otherwise the outcome of the element delete is reported.
                result.Success = executeResult.Success;
                result.ErrorString = executeResult.ResultString;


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
