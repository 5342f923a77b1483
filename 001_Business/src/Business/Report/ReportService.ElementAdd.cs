/*
 * Creates and updates report structure rows and the named element rows attached to them, through
 * _fDbContext. BatchAddReportElem turns a comma-separated list of field IDs into one structure
 * insert per field. Each of those structures gets a field element and, for two of the kinds, a
 * second element whose value is worked out from the field's definition. AddReportElem inserts or
 * updates a single structure from posted JSON and saves its elements by name. It also checks
 * grouping rules for one kind and, for the extension-procedure kind, checks the posted body and
 * recreates a database stored procedure from it. FetchKeyList returns lookup keys for two kinds,
 * based on the table tied to a report, and all three methods report problems through Result,
 * turning caught exceptions into failure results.
 */
using Fdb;
using Fdb.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Business.Report
{
    public partial class ReportService : IReportService
    {
        /// <summary>
        /// Adds one structure and its elements for each ID in fieldids, for the given kind, and
        /// returns Success with no Data set. The kinds handled are form_field, form_col_title and
        /// query_where. Any other type leaves the element list empty, so nothing is written and the
        /// call still reports success.
        /// </summary>
        public Result<int> BatchAddReportElem(string rptid, string type, string fieldids)
        {
            // The result starts unset; every exit path below sets Success itself.
            Result<int> result = new Result<int>();

            try
            {
                // Elements built by the switch below; each one gets its own structure insert in
                // the loop further down.
                List<Rpt_reportelement> li = new List<Rpt_reportelement>();
                ExecuteResult er = new ExecuteResult();
                
                Rpt_report rpt = new Rpt_report();
                Rpt_reportstructure l_reportstructure = new Rpt_reportstructure();
                // rptid is optional: when it is empty, no report lookup happens and REPORTID keeps
                // the default of a new Rpt_reportstructure.
                if (!string.IsNullOrEmpty(rptid))
                {
                    rpt.ID = UtilHelper.ConvertExt.ToInt(rptid);
                    // A null fetch result ends the call with a failure before anything is written.
                    rpt = _fDbContext.Rpt_report.Fetch(rpt);
                    if (rpt == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    // Every structure inserted below carries this REPORTID, because the same
                    // structure object is reused for each insert.
                    l_reportstructure.REPORTID = UtilHelper.ConvertExt.ToInt(rpt.ID);
                }

                switch (type)
                {
                    // Each case maps the kind to a TYPE number (form_field 6, form_col_title 8,
                    // query_where 4) and a fixed ELEMENTNAME, then makes one element per
                    // comma-separated entry. For example, fieldids "12,15" gives two elements with
                    // values "12" and "15".
                    case "form_field":
                        // Only a null or empty list is rejected here. A list with an empty entry,
                        // such as "12,,15", passes, and the blank entry becomes an element with an
                        // empty value.
                        if (string.IsNullOrEmpty(fieldids))
                        {
                            result.Success = false;
                            result.ErrorString = "未选择字段!";
                            return result;
                        }
                        l_reportstructure.TYPE = 6;
                        // The entries stay as text; they are not trimmed or checked as numbers at
                        // this point.
                        String[] l_fids = fieldids.Split(',');
                        for (int i = 0; i < l_fids.Length; i++)
                        {
                            String l_fid = l_fids[i];
                            li.Add(new Rpt_reportelement() { ELEMENTNAME = "HBDZD", ELEMENTVALUE = l_fid });
                        }
                        break;
                    case "form_col_title":
                        if (string.IsNullOrEmpty(fieldids))
                        {
                            result.Success = false;
                            result.ErrorString = "未选择字段!";
                            return result;
                        }
                        l_reportstructure.TYPE = 8;
                        l_fids = fieldids.Split(',');
                        for (int i = 0; i < l_fids.Length; i++)
                        {
                            String l_fid = l_fids[i];
                            li.Add(new Rpt_reportelement() { ELEMENTNAME = "KBDZD", ELEMENTVALUE = l_fid });
                        }
                        break;
                    case "query_where":
                        if (string.IsNullOrEmpty(fieldids))
                        {
                            result.Success = false;
                            result.ErrorString = "未选择字段!";
                            return result;
                        }
                        l_reportstructure.TYPE = 4;
                        l_fids = fieldids.Split(',');
                        for (int i = 0; i < l_fids.Length; i++)
                        {
                            String l_fid = l_fids[i];
                            li.Add(new Rpt_reportelement() { ELEMENTNAME = "DBDZD", ELEMENTVALUE = l_fid });
                        }
                        break;
                }
                
                // For each element the loop inserts a structure, then inserts the element under
                // that structure's ID, then for TYPE 4 and 6 inserts a second, derived element.
                // Any failure returns at once, and rows already written for earlier elements stay
                // in place.
                foreach (Rpt_reportelement lreportelement in li)
                {
                    // PID, USERID and ADDTIME are set again on the shared object before every
                    // insert, so each structure is placed at the top level with PID 0.
                    l_reportstructure.PID = 0;
                    l_reportstructure.USERID = _currentUserService.GetCurrentUserID();
                    l_reportstructure.ADDTIME = DateTime.Now;
                    er = _fDbContext.Rpt_reportstructure.Insert(l_reportstructure);
                    if (!er.Success)
                    {
                        result.Success = er.Success;
                        result.ErrorString = er.ResultString;
                        return result;
                    }
                    // STRUCTUREID comes from the structure insert just above, so the two inserts
                    // must stay in this order.
                    lreportelement.STRUCTUREID = er.ID;
                    lreportelement.USERID = _currentUserService.GetCurrentUserID();
                    lreportelement.ADDTIME = DateTime.Now;
                    lreportelement.EDITTIME = DateTime.Now;

                    er = _fDbContext.Rpt_reportelement.Insert(lreportelement);

                    if (!er.Success)
                    {
                        result.Success = er.Success;
                        result.ErrorString = er.ResultString;
                        return result;
                    }

                    // Only query_where (4) and form_field (6) add a second element; form_col_title
                    // (8) stops after the first.
                    if (l_reportstructure.TYPE == 4 || l_reportstructure.TYPE == 6)
                    {
                        // The first element's value is read as a field ID. Convert.ToInt32 throws
                        // FormatException on a blank or non-numeric entry, and the outer catch
                        // turns that into a failure after the earlier rows have already been
                        // written.
                        Model.Tbl_field l_field = _fDbContext.Tbl_field.Fetch(Convert.ToInt32(lreportelement.ELEMENTVALUE));
                        // When no field has that ID, no second element is added and the loop moves
                        // on to the next entry.
                        if (l_field != null)
                        {
                            // The same element object is reused: its name and value are
                            // overwritten with a code derived from the field, and then it is
                            // inserted again.
                            if (l_reportstructure.TYPE == 4)
                            {
                                // Codes for TYPE 4: a TYPE 1 field with DICTYPEID above 0 gives
                                // "3", a TYPE 1 field with FTABLEID above 0 gives "1", any other
                                // TYPE 1 field gives "2", TYPE 2 gives "2", and every other type
                                // gives "1". The DICTYPEID check comes first, so a field with both
                                // IDs set gets "3".
                                lreportelement.ELEMENTNAME = "DKJBXXS";
                                if (l_field.TYPE == 1)
                                {
                                    if (l_field.DICTYPEID != null && l_field.DICTYPEID > 0)
                                    {
                                        lreportelement.ELEMENTVALUE = "3";
                                    }
                                    else if (l_field.FTABLEID != null && l_field.FTABLEID > 0)
                                    {
                                        lreportelement.ELEMENTVALUE = "1";
                                    }
                                    else
                                    {
                                        lreportelement.ELEMENTVALUE = "2";
                                    }
                                }
                                else if (l_field.TYPE == 2)
                                {
                                    lreportelement.ELEMENTVALUE = "2";
                                }
                                else
                                {
                                    lreportelement.ELEMENTVALUE = "1";
                                }
                            }
                            else if (l_reportstructure.TYPE == 6)
                            {
                                // Codes for TYPE 6: a TYPE 1 field with DICTYPEID above 0 gives
                                // "3". Otherwise a TYPE 1 field gives "7" when FTABLEID is above
                                // 0, "9" when ORGKEY is 1, and "1" in any other case. TYPE 4 gives
                                // "8", and anything else gives "1". For example, a TYPE 1 field
                                // with no DICTYPEID, no FTABLEID and ORGKEY 1 gets "9".
                                lreportelement.ELEMENTNAME = "HKJBXXS";
                                if (l_field.TYPE == 1 && l_field.DICTYPEID != null && l_field.DICTYPEID > 0)
                                {
                                    lreportelement.ELEMENTVALUE = "3";
                                }
                                else if (l_field.TYPE == 1)
                                {
                                    if (l_field.FTABLEID != null && l_field.FTABLEID > 0)
                                    {
                                        lreportelement.ELEMENTVALUE = "7";
                                    }
                                    else if (l_field.ORGKEY == 1)
                                    {
                                        lreportelement.ELEMENTVALUE = "9";
                                    }
                                    else
                                    {
                                        lreportelement.ELEMENTVALUE = "1";
                                    }
                                }
                                else if (l_field.TYPE == 4)
                                {
                                    lreportelement.ELEMENTVALUE = "8";
                                }
                                else
                                {
                                    lreportelement.ELEMENTVALUE = "1";
                                }
                            }
                            // This is the second Insert of the same object under the same
                            // STRUCTUREID, so that structure ends up with two element rows.
                            er = _fDbContext.Rpt_reportelement.Insert(lreportelement);
                            if (!er.Success)
                            {
                                result.Success = er.Success;
                                result.ErrorString = er.ResultString;
                                return result;
                            }
                        }


                    }
                }
                // Reached only when every insert succeeded, or when no elements were built at all.
                result.Success = true;

            }
            catch (Exception ex)
            {
                // ex.ToString() puts the full exception text, including the stack trace, into
                // ErrorString.
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }


        /// <summary>
        /// Saves one structure and its elements from posted JSON and returns the structure ID in
        /// Data on success. With an ID in the JSON, the stored structure is updated; without one, a
        /// new structure is inserted under RPTID and PID. The calcu_title and group_fh_title checks
        /// run before anything is written, while the form_extendpro checks run after the rows are
        /// saved.
        /// </summary>
        public Result<int> AddReportElem(JsonElement postJSON)
        {
            Result<int> result = new Result<int>();

            try
            {
                // ID chooses between update and insert, PID only matters for new structures, RPTID
                // names the owning report and TYPE picks the element set.
                String l_ID = UtilHelper.Common.GetJsonElementValue(postJSON, "ID");
                String l_PID = UtilHelper.Common.GetJsonElementValue(postJSON, "PID");
                String l_RPTID = UtilHelper.Common.GetJsonElementValue(postJSON, "RPTID");
                String l_TYPE = UtilHelper.Common.GetJsonElementValue(postJSON, "TYPE");
                
                Rpt_report rpt = new Rpt_report();
                Rpt_reportstructure l_reportstructure = new Rpt_reportstructure();
                // RPTID is checked first, so an unknown report fails the call even when ID is also
                // given.
                if (!string.IsNullOrEmpty(l_RPTID))
                {
                    rpt.ID = UtilHelper.ConvertExt.ToInt(l_RPTID);
                    rpt = _fDbContext.Rpt_report.Fetch(rpt);
                    if (rpt == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    l_reportstructure.REPORTID = UtilHelper.ConvertExt.ToInt(rpt.ID);
                }
                if (!string.IsNullOrEmpty(l_ID))
                {
                    // With an ID, the fetched structure replaces the one built above, so its
                    // stored REPORTID wins over the posted RPTID. Convert.ToInt32 throws on a
                    // non-numeric ID, and the catch below turns that into a failure.
                    l_reportstructure = _fDbContext.Rpt_reportstructure.Fetch(Convert.ToInt32(l_ID));
                    if (l_reportstructure == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                }

                // There is one local per element name; each case below reads only its own names
                // from the JSON.
                String ELEMENTNAME_DKJBXXS;
                String ELEMENTNAME_DGSEXP;
                String ELEMENTNAME_HKJBXXS;
                String ELEMENTNAME_HGSEXP;
                String ELEMENTNAME_HSZBQY;
                String ELEMENTNAME_HKJTS;
                String ELEMENTNAME_IBQYMC;
                String ELEMENTNAME_ISORT;
                String ELEMENTNAME_JCLBXZ;
                String ELEMENTNAME_JSZBQY;
                String ELEMENTNAME_PKZGCMC;
                String ELEMENTNAME_PKZGCRC;
                String ELEMENTNAME_PKZGCCC;
                String ELEMENTNAME_PKZGCT;
                String ELEMENTNAME_PKZTRIGGER;
                String ELEMENTNAME_QKZDLLMC;
                String ELEMENTNAME_QKZLXMC;
                String ELEMENTNAME_QKZTRIGGER;
                String ELEMENTNAME_RGZANMC;
                String ELEMENTNAME_RMBYSXH;
                String ELEMENTNAME_RMBWJMC;
                String ELEMENTNAME_RFUNNAME;
                String ELEMENTNAME_RMBID;
                String ELEMENTNAME_KGSEXP;
                String ELEMENTNAME_LBTMC;
                String ELEMENTNAME_LLYSJB;
                String ELEMENTNAME_LFZZD;
                String ELEMENTNAME_LFZZ;
                String ELEMENTNAME_NBTMC;
                String ELEMENTNAME_NHZFS;
                String ELEMENTNAME_NHZZD;
                String ELEMENTNAME_MLYSJB;
                String ELEMENTNAME_MFZZD;
                String ELEMENTNAME_MFZZ;
                String ELEMENTNAME_MDDDGXB;
                String ELEMENTNAME_MFZFS;
                String ELEMENTNAME_CBTMC;
                String ELEMENTNAME_CJSFS;
                String ELEMENTNAME_CJSEXP;
                String ELEMENTNAME_CSORT;
                String ELEMENTNAME_OHZFS;
                String ELEMENTNAME_OHZZD;

                // Elements are kept in the order each case adds them, and the form_extendpro
                // handling further down picks values out of this list by index.
                List<Rpt_reportelement> lrpt_reportelements = new List<Rpt_reportelement>();
                // Each case sets TYPE, overwriting the TYPE of a fetched structure, and adds one
                // element per posted property whatever its value. An unmatched TYPE adds no
                // elements and leaves TYPE as fetched or at its default, yet the structure is
                // still saved below.
                switch (l_TYPE)
                {
                    case "form_field":
                        ELEMENTNAME_HKJBXXS = UtilHelper.Common.GetJsonElementValue(postJSON, "HKJBXXS");
                        ELEMENTNAME_HGSEXP = UtilHelper.Common.GetJsonElementValue(postJSON, "HGSEXP");
                        ELEMENTNAME_HSZBQY = UtilHelper.Common.GetJsonElementValue(postJSON, "HSZBQY");
                        ELEMENTNAME_HKJTS = UtilHelper.Common.GetJsonElementValue(postJSON, "HKJTS");
                        l_reportstructure.TYPE = 6;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "HKJBXXS", ELEMENTVALUE = ELEMENTNAME_HKJBXXS });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "HGSEXP", ELEMENTVALUE = ELEMENTNAME_HGSEXP });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "HSZBQY", ELEMENTVALUE = ELEMENTNAME_HSZBQY });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "HKJTS", ELEMENTVALUE = ELEMENTNAME_HKJTS });
                        break;
                    case "form_tabpage":
                        ELEMENTNAME_IBQYMC = UtilHelper.Common.GetJsonElementValue(postJSON, "IBQYMC");
                        ELEMENTNAME_ISORT = UtilHelper.Common.GetJsonElementValue(postJSON, "ISORT");
                        l_reportstructure.TYPE = 7;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "IBQYMC", ELEMENTVALUE = ELEMENTNAME_IBQYMC });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "ISORT", ELEMENTVALUE = ELEMENTNAME_ISORT });
                        break;
                    case "form_fromlist":
                        ELEMENTNAME_JCLBXZ = UtilHelper.Common.GetJsonElementValue(postJSON, "JCLBXZ");
                        ELEMENTNAME_JSZBQY = UtilHelper.Common.GetJsonElementValue(postJSON, "JSZBQY");
                        l_reportstructure.TYPE = 9;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "JCLBXZ", ELEMENTVALUE = ELEMENTNAME_JCLBXZ });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "JSZBQY", ELEMENTVALUE = ELEMENTNAME_JSZBQY });
                        break;
                    case "form_extendpro":
                        ELEMENTNAME_PKZGCMC = UtilHelper.Common.GetJsonElementValue(postJSON, "PKZGCMC");
                        ELEMENTNAME_PKZGCRC = UtilHelper.Common.GetJsonElementValue(postJSON, "PKZGCRC");
                        ELEMENTNAME_PKZGCCC = UtilHelper.Common.GetJsonElementValue(postJSON, "PKZGCCC");
                        ELEMENTNAME_PKZGCT = UtilHelper.Common.GetJsonElementValue(postJSON, "PKZGCT");
                        ELEMENTNAME_PKZTRIGGER = UtilHelper.Common.GetJsonElementValue(postJSON, "PKZTRIGGER");
                        l_reportstructure.TYPE = 14;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "PKZGCMC", ELEMENTVALUE = ELEMENTNAME_PKZGCMC });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "PKZGCRC", ELEMENTVALUE = ELEMENTNAME_PKZGCRC });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "PKZGCCC", ELEMENTVALUE = ELEMENTNAME_PKZGCCC });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "PKZGCT", ELEMENTVALUE = ELEMENTNAME_PKZGCT });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "PKZTRIGGER", ELEMENTVALUE = ELEMENTNAME_PKZTRIGGER });
                        break;
                    case "form_extendplugin":
                        ELEMENTNAME_QKZDLLMC = UtilHelper.Common.GetJsonElementValue(postJSON, "QKZDLLMC");
                        ELEMENTNAME_QKZLXMC = UtilHelper.Common.GetJsonElementValue(postJSON, "QKZLXMC");
                        ELEMENTNAME_QKZTRIGGER = UtilHelper.Common.GetJsonElementValue(postJSON, "QKZTRIGGER");
                        l_reportstructure.TYPE = 15;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "QKZDLLMC", ELEMENTVALUE = ELEMENTNAME_QKZDLLMC });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "QKZLXMC", ELEMENTVALUE = ELEMENTNAME_QKZLXMC });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "QKZTRIGGER", ELEMENTVALUE = ELEMENTNAME_QKZTRIGGER });
                        break;
                    case "form_mountbutton":
                        ELEMENTNAME_RGZANMC = UtilHelper.Common.GetJsonElementValue(postJSON, "RGZANMC");
                        ELEMENTNAME_RMBYSXH = UtilHelper.Common.GetJsonElementValue(postJSON, "RMBYSXH");
                        ELEMENTNAME_RMBWJMC = UtilHelper.Common.GetJsonElementValue(postJSON, "RMBWJMC");
                        ELEMENTNAME_RMBID = UtilHelper.Common.GetJsonElementValue(postJSON, "RMBID");
                        ELEMENTNAME_RFUNNAME = UtilHelper.Common.GetJsonElementValue(postJSON, "RFUNNAME");
                        l_reportstructure.TYPE = 16;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "RGZANMC", ELEMENTVALUE = ELEMENTNAME_RGZANMC });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "RMBYSXH", ELEMENTVALUE = ELEMENTNAME_RMBYSXH });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "RMBWJMC", ELEMENTVALUE = ELEMENTNAME_RMBWJMC });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "RMBID", ELEMENTVALUE = ELEMENTNAME_RMBID });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "RFUNNAME", ELEMENTVALUE = ELEMENTNAME_RFUNNAME });
                        break;
                    case "form_col_title":
                        ELEMENTNAME_KGSEXP = UtilHelper.Common.GetJsonElementValue(postJSON, "KGSEXP");
                        l_reportstructure.TYPE = 8;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "KGSEXP", ELEMENTVALUE = ELEMENTNAME_KGSEXP });
                        break;
                    case "group_jh_title":
                        ELEMENTNAME_LBTMC = UtilHelper.Common.GetJsonElementValue(postJSON, "LBTMC");
                        ELEMENTNAME_LLYSJB = UtilHelper.Common.GetJsonElementValue(postJSON, "LLYSJB");
                        ELEMENTNAME_LFZZD = UtilHelper.Common.GetJsonElementValue(postJSON, "LFZZD");
                        ELEMENTNAME_LFZZ = UtilHelper.Common.GetJsonElementValue(postJSON, "LFZZ");
                        l_reportstructure.TYPE = 10;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "LBTMC", ELEMENTVALUE = ELEMENTNAME_LBTMC });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "LLYSJB", ELEMENTVALUE = ELEMENTNAME_LLYSJB });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "LFZZD", ELEMENTVALUE = ELEMENTNAME_LFZZD });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "LFZZ", ELEMENTVALUE = ELEMENTNAME_LFZZ });
                        break;
                    case "group_sum_element":
                        ELEMENTNAME_NBTMC = UtilHelper.Common.GetJsonElementValue(postJSON, "NBTMC");
                        ELEMENTNAME_NHZFS = UtilHelper.Common.GetJsonElementValue(postJSON, "NHZFS");
                        ELEMENTNAME_NHZZD = UtilHelper.Common.GetJsonElementValue(postJSON, "NHZZD");
                        l_reportstructure.TYPE = 12;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "NBTMC", ELEMENTVALUE = ELEMENTNAME_NBTMC });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "NHZFS", ELEMENTVALUE = ELEMENTNAME_NHZFS });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "NHZZD", ELEMENTVALUE = ELEMENTNAME_NHZZD });
                        break;
                    case "group_fh_title":
                        ELEMENTNAME_MLYSJB = UtilHelper.Common.GetJsonElementValue(postJSON, "MLYSJB");
                        ELEMENTNAME_MFZZD = UtilHelper.Common.GetJsonElementValue(postJSON, "MFZZD");
                        ELEMENTNAME_MFZZ = UtilHelper.Common.GetJsonElementValue(postJSON, "MFZZ");
                        ELEMENTNAME_MDDDGXB = UtilHelper.Common.GetJsonElementValue(postJSON, "MDDDGXB");
                        ELEMENTNAME_MFZFS = UtilHelper.Common.GetJsonElementValue(postJSON, "MFZFS");
                        l_reportstructure.TYPE = 11;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "MLYSJB", ELEMENTVALUE = ELEMENTNAME_MLYSJB });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "MFZZD", ELEMENTVALUE = ELEMENTNAME_MFZZD });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "MFZZ", ELEMENTVALUE = ELEMENTNAME_MFZZ });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "MDDDGXB", ELEMENTVALUE = ELEMENTNAME_MDDDGXB });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "MFZFS", ELEMENTVALUE = ELEMENTNAME_MFZFS });
                        break;
                    case "calcu_title":
                        ELEMENTNAME_CBTMC = UtilHelper.Common.GetJsonElementValue(postJSON, "CBTMC");
                        ELEMENTNAME_CJSFS = UtilHelper.Common.GetJsonElementValue(postJSON, "CJSFS");
                        ELEMENTNAME_CJSEXP = UtilHelper.Common.GetJsonElementValue(postJSON, "CJSEXP");
                        ELEMENTNAME_CSORT = UtilHelper.Common.GetJsonElementValue(postJSON, "CSORT");

                        // calcu_title is the only kind here that requires values. CBTMC and CJSFS
                        // must both be non-empty, and the call fails before any write if either is
                        // missing.
                        if (string.IsNullOrEmpty(ELEMENTNAME_CBTMC))
                        {
                            result.Success = false;
                            result.ErrorString = "请输入标题名称!";
                            return result;
                        }
                        if (string.IsNullOrEmpty(ELEMENTNAME_CJSFS))
                        {
                            result.Success = false;
                            result.ErrorString = "请选择计算方式!";
                            return result;
                        }

                        l_reportstructure.TYPE = 3;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "CBTMC", ELEMENTVALUE = ELEMENTNAME_CBTMC });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "CJSFS", ELEMENTVALUE = ELEMENTNAME_CJSFS });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "CJSEXP", ELEMENTVALUE = ELEMENTNAME_CJSEXP });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "CSORT", ELEMENTVALUE = ELEMENTNAME_CSORT });
                        break;
                    case "query_where":
                        ELEMENTNAME_DKJBXXS = UtilHelper.Common.GetJsonElementValue(postJSON, "DKJBXXS");
                        ELEMENTNAME_DGSEXP = UtilHelper.Common.GetJsonElementValue(postJSON, "DGSEXP");

                        l_reportstructure.TYPE = 4;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "DKJBXXS", ELEMENTVALUE = ELEMENTNAME_DKJBXXS });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "DGSEXP", ELEMENTVALUE = ELEMENTNAME_DGSEXP });

                        break;
                    case "cross_sum_element":
                        ELEMENTNAME_OHZFS = UtilHelper.Common.GetJsonElementValue(postJSON, "OHZFS");
                        ELEMENTNAME_OHZZD = UtilHelper.Common.GetJsonElementValue(postJSON, "OHZZD");

                        l_reportstructure.TYPE = 13;
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "OHZFS", ELEMENTVALUE = ELEMENTNAME_OHZFS });
                        lrpt_reportelements.Add(new Rpt_reportelement() { ELEMENTNAME = "OHZZD", ELEMENTVALUE = ELEMENTNAME_OHZZD });
                        break;

                }

                // An existing structure keeps its stored PID; a new one takes the posted PID, or 0
                // when none was posted.
                if (l_reportstructure.ID > 0)
                {
                    l_PID = l_reportstructure.PID.ToString();
                }
                else
                {
                    if (!string.IsNullOrEmpty(l_PID))
                    {
                        l_reportstructure.PID = UtilHelper.ConvertExt.ToInt(l_PID);
                    }
                    else
                    {
                        l_reportstructure.PID = 0;
                    }
                }

                // Grouping-field rules for group_fh_title, checked before any write.
                if (l_TYPE == "group_fh_title")
                {
                    // Collects every LFZZD or MFZZD element in the other structures of the same
                    // report. The current structure is left out when it already has an ID, so
                    // saving it again does not compare it against itself.
                    List<Rpt_reportelement> group_flelement = _fDbContext.Rpt_reportelement.FetchList("select * from Rpt_reportelement where STRUCTUREID in (select ID from Rpt_reportstructure where REPORTID=" + l_reportstructure.REPORTID + (l_reportstructure.ID == 0 ? "" : " and ID<>" + l_reportstructure.ID) + ") and (ELEMENTNAME = 'LFZZD' OR ELEMENTNAME = 'MFZZD')");
                    // The posted MFZZD value is read as the ID of the field being grouped on; when
                    // there is no such element, the checks are skipped.
                    Rpt_reportelement groupelement = lrpt_reportelements.Where(p => p.ELEMENTNAME == "MFZZD").FirstOrDefault();
                    if (groupelement != null)
                    {
                        Tbl_field groupfield = _fDbContext.Tbl_field.Fetch(UtilHelper.ConvertExt.ToInt(groupelement.ELEMENTVALUE));
                        if (groupfield != null)
                        {
                            // A DateTime grouping field must be the only grouping field in the
                            // report, so any other LFZZD or MFZZD element fails the call.
                            if (groupfield.TYPE == (int)EFormType.DateTime)
                            {
                                if (group_flelement.Count > 0)
                                {
                                    result.Success = false;
                                    result.ErrorString = "Y方向当存在日期型分组字段时，不能再有其他分组字段！";
                                    return result;
                                }

                            }
                            else if (groupfield.ORGKEY == 1)
                            {
                                // A field with ORGKEY 1 is allowed only when every other grouping
                                // element points to the same field. For field 12, others with
                                // values 12 and 12 pass (2 of 2 match), values 12 and 15 fail (1
                                // of 2), and no others pass (0 of 0).
                                if (group_flelement.Where(p => p.ELEMENTVALUE == groupfield.ID.ToString()).Count() != group_flelement.Count)
                                {
                                    result.Success = false;
                                    result.ErrorString = "Y方向当存在组织型分组字段时，必须是同一个组织型分组字段，不能再有其他分组字段！";
                                    return result;
                                }
                            }
                            else if (groupfield.DICTYPEID > 0)
                            {
                                // A field with DICTYPEID above 0 is refused when any other
                                // grouping element points to a field with ORGKEY 1. Elements with
                                // blank values or unknown fields are skipped. Fields that match
                                // none of these three branches are not checked at all.
                                foreach (Rpt_reportelement loop_group_flelement in group_flelement)
                                {
                                    if (!string.IsNullOrEmpty(loop_group_flelement.ELEMENTVALUE))
                                    {
                                        Tbl_field loop_group_field = _fDbContext.Tbl_field.Fetch(UtilHelper.ConvertExt.ToInt(loop_group_flelement.ELEMENTVALUE));
                                        if (loop_group_field != null)
                                        {
                                            if (loop_group_field.ORGKEY == 1)
                                            {
                                                result.Success = false;
                                                result.ErrorString = "Y方向当存在组织型分组字段时，必须是同一个组织型分组字段，不能再有其他分组字段！";
                                                return result;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }

                ExecuteResult er1;
                // Update keeps the existing ID: er1.ID is set by hand, so the step below reads the
                // same value on both paths.
                if (l_reportstructure.ID > 0)
                {
                    l_reportstructure.EDITTIME = DateTime.Now;
                    er1 = _fDbContext.Rpt_reportstructure.Update(l_reportstructure);
                    er1.ID = UtilHelper.ConvertExt.ToInt(l_reportstructure.ID);
                }
                else
                {
                    // Only new structures get USERID and ADDTIME; an update changes EDITTIME
                    // alone.
                    l_reportstructure.USERID = _currentUserService.GetCurrentUserID();
                    l_reportstructure.ADDTIME = DateTime.Now;
                    er1 = _fDbContext.Rpt_reportstructure.Insert(l_reportstructure);
                }
                if (er1.Success)
                {
                    // The ID from the save is written back, so after an insert the elements get
                    // their new parent ID.
                    l_reportstructure.ID = er1.ID;
                    foreach (Rpt_reportelement lreportelement in lrpt_reportelements)
                    {
                        if (l_reportstructure.ID > 0)
                        {
                            // Elements are matched to stored rows by STRUCTUREID and ELEMENTNAME.
                            // Saving a name again therefore updates its row instead of adding a
                            // duplicate, and stored names not posted this time keep their rows.
                            Rpt_reportelement existing_reportelement = _fDbContext.Rpt_reportelement.Fetch(new Rpt_reportelement() { STRUCTUREID = UtilHelper.ConvertExt.ToInt(l_reportstructure.ID), ELEMENTNAME = lreportelement.ELEMENTNAME });
                            if (existing_reportelement != null)
                            {
                                lreportelement.ID = existing_reportelement.ID;
                            }
                        }
                        // A matched element is updated in place; an unmatched one is inserted
                        // under this structure with the current user and timestamps.
                        if (lreportelement.ID > 0)
                        {
                            lreportelement.EDITTIME = DateTime.Now;
                            er1 = _fDbContext.Rpt_reportelement.Update(lreportelement);
                        }
                        else
                        {
                            lreportelement.STRUCTUREID = UtilHelper.ConvertExt.ToInt(l_reportstructure.ID);
                            lreportelement.USERID = _currentUserService.GetCurrentUserID();
                            lreportelement.ADDTIME = DateTime.Now;
                            lreportelement.EDITTIME = DateTime.Now;
                            er1 = _fDbContext.Rpt_reportelement.Insert(lreportelement);
                        }
                        // The loop stops at the first failed write, leaving er1 holding that
                        // failure; element writes made before it are kept.
                        if (!er1.Success)
                        {
                            break;
                        }
                    }
                }

                // The result reflects the last write. A failed structure save skips the element
                // loop, and its failure lands here directly.
                result.Success = er1.Success;
                result.ErrorString = er1.ResultString;
                if (er1.Success)
                {
                    // Procedure handling for TYPE 14. It runs after the structure and elements are
                    // already saved, so any failure below leaves those rows in place.
                    if (l_reportstructure.TYPE == 14)
                    {
                        // The form_extendpro case always adds five elements, so the count is 5 on
                        // that path. A structure fetched with TYPE 14 but posted with an unmatched
                        // TYPE has no elements and ends in the else branch.
                        if (lrpt_reportelements.Count == 5)
                        {
                            // Following the add order in the form_extendpro case, index 0 is
                            // PKZGCMC, used as the procedure name, and index 3 is PKZGCT, used as
                            // the procedure body.
                            String func_name = lrpt_reportelements[0].ELEMENTVALUE;
                            String func_content = lrpt_reportelements[3].ELEMENTVALUE;
                            // Wraps the name in backticks and doubles any backtick inside it, so
                            // the name is read as one quoted identifier; for example, a`b becomes
                            // `a``b`.
                            String quoted_func_name = "`" + (func_name ?? "").Replace("`", "``") + "`";
                            if (string.IsNullOrEmpty(func_name))
                            {
                                result.Success = false;
                                result.ErrorString = "扩展过程名称不能为空！";
                                return result;
                            }

                            if (string.IsNullOrEmpty(func_content))
                            {
                                result.Success = false;
                                result.ErrorString = "扩展过程体不能为空！";
                                return result;
                            }
                            else
                            {
                                // The check is case-insensitive and covers the whole body, so the
                                // letters delete anywhere, even inside a longer word, fail the
                                // call.
                                if (func_content.ToLower().IndexOf("delete") > -1)
                                {
                                    result.Success = false;
                                    result.ErrorString = "扩展过程体中不能包含delete关键字！";
                                    return result;
                                }
                            }

                            // Scans the lowercased body for each occurrence of "update " with one
                            // trailing space and checks the table named after it; the body itself
                            // is never changed.
                            int last_index = func_content.ToLower().IndexOf("update ");
                            while (last_index > -1)
                            {
                                // Moves past the seven characters of "update ", then the loop
                                // below skips any further spaces to reach the start of the table
                                // name.
                                last_index += 7;
                                int loop_index = last_index;
                                for (; loop_index < func_content.ToLower().Length; loop_index++)
                                {
                                    if (func_content.ToLower()[loop_index] != ' ')
                                    {
                                        break;
                                    }
                                }

                                //检查table
                                int table_split_index = func_content.ToLower().IndexOf(" ", loop_index);
                                // The table name runs to the next space, so a name with no space
                                // after it, as in a body ending in "update orders", counts as a
                                // syntax error. Example: "UPDATE  orders SET x=1" matches at 0,
                                // skips to index 8, finds the next space at 14 and reads "orders".
                                if (table_split_index == -1)
                                {
                                    result.Success = false;
                                    result.ErrorString = "扩展过程体语法错误！";
                                    return result;
                                }
                                String table_code = func_content.ToLower().Substring(loop_index, table_split_index - loop_index);
                                // Tables are looked up by CODE using the lowercased name, and the
                                // table found must belong to the current user.
                                Tbl_table tble = _fDbContext.Tbl_table.Fetch(new Tbl_table() { CODE = table_code });
                                if (tble == null)
                                {
                                    result.Success = false;
                                    result.ErrorString = "扩展过程体中表【" + table_code + "】不存在！";
                                    return result;
                                }
                                else if (tble.USERID != _currentUserService.GetCurrentUserID())
                                {
                                    result.Success = false;
                                    result.ErrorString = "扩展过程体无权对表【" + table_code + "】进行编辑操作！";
                                    return result;
                                }

                                //判断是否存在还有别的对表操作
                                if (last_index >= func_content.ToLower().Length)
                                {
                                    break;
                                }
                                else
                                {
                                    // The next search starts just past the previous match, so each
                                    // occurrence is visited once and the loop ends when none
                                    // remains.
                                    last_index = func_content.ToLower().IndexOf("update ", last_index);
                                }
                            }

                            // The old procedure is dropped before the new one is created, so a
                            // failed create leaves no procedure under that name. Both statements
                            // use MySQL syntax: backtick identifiers and DROP PROCEDURE IF EXISTS.
                            ExecuteResult el_Result = _fDbContext.FetchBaseDbLogic().ExecuteSQLWithResult("drop procedure if exists " + quoted_func_name);
                            if (!el_Result.Success)
                            {
                                result.Success = false;
                                result.ErrorString = "删除存储过程失败！";
                                return result;
                            }
                            String createfuncsql = "";
                            // The procedure takes one text input named strin and one text output
                            // named result. The posted body sits inside a labelled begin and end
                            // block, so it can exit early with LEAVE pro_label.
                            createfuncsql += "create procedure " + quoted_func_name + "(in strin text,out result text)\n";

                            createfuncsql += "pro_label:begin\n";
                            createfuncsql += func_content + "\n";
                            createfuncsql += "end\n";
                            ExecuteResult t_Result = _fDbContext.FetchBaseDbLogic().ExecuteSQLWithResult(createfuncsql);
                            if (!t_Result.Success)
                            {
                                result.Success = false;
                                result.ErrorString = "新建存储过程失败！";
                                return result;
                            }
                        }
                        else
                        {
                            // This failure does not return, so the code still falls through and
                            // sets Data with the structure ID, unlike the returns above.
                            result.Success = false;
                            result.ErrorString = "参数不全";
                        }
                    }

                    // Data holds exactly one item, the saved structure's ID.
                    result.Data = new List<int>();
                    result.Data.Add(UtilHelper.ConvertExt.ToInt(l_reportstructure.ID));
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
        /// 获取关键字信息
        /// </summary>
        public Result<object> FetchKeyList(FetchKeyListDto dto)
        {
            // Returns keys for two kinds only: form_fromlist gets the list built by
            // SetTabPageKeyList for the report, and group_fh_title gets one key for the report's
            // table. Any other TYPE still succeeds, with KeyList and MSG left unset.
            Result<object> result = new Result<object>();

            try
            {
                String l_RPTID = dto.RPTID;
                String l_TYPE = dto.TYPE;

                // RPTID must be present, and FetchTableByRPTID must find a table for it, before
                // any kind is handled; either failure returns early.
                if (string.IsNullOrEmpty(l_RPTID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数RPTID！";
                    return result;
                }
                Model.Tbl_table mtbl_table = FetchTableByRPTID(UtilHelper.ConvertExt.ToInt(l_RPTID));
                if (mtbl_table == null)
                {
                    result.Success = false;
                    result.ErrorString = "关联的表格不存在！";
                    return result;
                }


                switch (l_TYPE)
                {
                    case "form_fromlist":
                        // MSG echoes the handled kind back to the caller.
                        result.MSG = "form_fromlist";
                        result.KeyList = SetTabPageKeyList(UtilHelper.ConvertExt.ToInt(l_RPTID));
                        break;
                    case "group_fh_title":
                        result.MSG = "group_fh_title";
                        result.KeyList = new List<Key>();
                        // The single key uses the table's NAME as Name and its numeric ID, as
                        // text, as Code.
                        Key groupkey = new Key();
                        groupkey.Name = mtbl_table.NAME;
                        groupkey.Code = mtbl_table.ID.ToString();
                        result.KeyList.Add(groupkey);
                        break;
                }
                result.Success = true;

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions, such as those from the lookups above, become a failure carrying the
                // full exception text.
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }
    }
}
