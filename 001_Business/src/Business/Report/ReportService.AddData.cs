/*
 * Saves one row of a report's backing table and builds the field lists a report screen uses for
 * querying and for columns. AddData checks the report id and the caller's rights, and for an
 * existing row also checks who added it. It then turns the posted JSON into a column-to-value map
 * and inserts or updates the row. Around the write it runs the report's stored-procedure and
 * plugin extensions at fixed trigger points, stopping at the first one that fails. RunExtendPro
 * and RunExtendPlugin both send the row id plus the map as JSON. FetchQueryFieldList and
 * FetchColFieldList read report structure elements and attach the option keys for each field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Fdb.Model;
using IPlugin;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Model;
using MySql.Data.MySqlClient;

namespace Business.Report
{
    public partial class ReportService : IReportService
    {
        /// <summary>
        /// Insert or edit is decided by dto.ID: an empty ID gives idpk -1 and an insert, "15" gives
        /// an edit of row 15. An ID of "0" still goes through the owner and version reads at the
        /// idpk &gt; -1 check, but then takes the insert branch at idpk &lt;= 0.
        /// </summary>
        public Result<int> AddData(AddDataDto dto, JsonElement postJSON)
        {
            // Declared outside both branches so the trigger-6 step and the final result can read
            // the outcome of whichever write ran.
            Fdb.Model.ExecuteResult r = new Fdb.Model.ExecuteResult();

            // Each extension run replaces this object, so a later successful run overwrites the
            // text of earlier ones.
            Model.Result<int> result = new Model.Result<int>();

            try
            {


                string id = dto.ID;
                int idpk = -1;
                string rptid = dto.RPTID;
                int rptid_pk = -1;
                int ver = 0;

                // The report id is the only required input; without it nothing is looked up.
                if(string.IsNullOrEmpty(rptid)) {
                    result.Success = false;
                    result.ErrorString = "参数不全！";
                    return result;
                }

                if (!string.IsNullOrEmpty(id)) {
                    // A non-numeric ID throws here, and the outer catch returns the exception text
                    // as the error.
                    idpk = Convert.ToInt32(id);

                }

                rptid_pk = Business.UtilHelper.ConvertExt.ToInt(rptid);

                // Permission action: 1 for adding, switched to 2 below when an existing row id is
                // given.
                int action_type = 1;

                // The privilege service has to succeed first; its Data is then searched for a
                // matching resource entry.
                Model.Result<Model.Org_resource> orgResource_result = _privilegeService.ResourceIsPermit(new ResourceIsPermitDto() { rptid = rptid, threenavid = dto.THREENAVID });
                if (!orgResource_result.Success)
                {
                    result.Success = false;
                    result.ErrorString = "    无权！";
                    return result;
                }
                if (idpk > 0)
                {
                    action_type = 2;
                }

                // At least one entry must match this report, resource type 4 and the action type.
                // For example, ID "15" sets action_type to 2, so only an entry with ACTIONTYPE 2
                // lets the edit through.
                if (orgResource_result.Data.Count(p => p.REPORTID == rptid_pk && p.RESOURCETYPE == 4 && p.ACTIONTYPE == action_type) == 0)
                {
                    result.Success = false;
                    result.ErrorString = "    无权！";
                    return result;
                }

               
                // dt.CODE is used as the table name in every later read and write.
                Model.Tbl_table dt = FetchTableByRPTID(rptid_pk);
                if (dt == null)
                {
                    result.Success = false;
                    result.ErrorString = "无tblid！";
                    return result;
                }

               


                // This block also runs for idpk 0, even though the write below treats that case as
                // an insert.
                if (idpk > -1)
                {
                  
                    //判断添加人


                        if (!_currentUserService.IsAdmin())
                        {
                            // Non-admins may only change rows they added. A row with an empty or
                            // null adduserid skips the check. The ids are compared as strings.
                            object userid = _fDbContext.FetchBaseDbLogic().FetchDataObject("select adduserid from " + dt.CODE + " where id=" + idpk);
                            if (userid != null && !string.IsNullOrEmpty(userid.ToString()))
                            {
                                if (userid.ToString() != _currentUserService.GetCurrentUserID().ToString())
                                {
                                    result.Success = false;
                                    result.ErrorString = "    无权！";
                                    return result;
                                }
                            }
                        }
                        // The stored version is read so the update can write it plus one. If it is
                        // null or empty, ver stays 0 and the edit writes VER 1.
                        object ver_o = _fDbContext.FetchBaseDbLogic().FetchDataObject("select ver from " + dt.CODE + " where id=" + idpk);
                    
                        if (ver_o != null && !string.IsNullOrEmpty(ver_o.ToString()))
                        {
                            ver = Business.UtilHelper.ConvertExt.ToInt(ver_o);
                        }
                    

                }

                 
                    // Only fields returned for the "HBDZD" element are read from the post. Any
                    // other posted property is ignored.
                    List<Tbl_field> fields = FetchFieldListByRPTID(rptid_pk, "HBDZD");

                    // Only non-empty posted values go into the map, so an empty value leaves that
                    // column out of the insert or update.
                    NHashtable hs_kv = new NHashtable();

                    foreach (Tbl_field f in fields)
                    {
                        string v = UtilHelper.Common.GetJsonElementValue(postJSON, f.CODE);

                        // Type 3 values are URL-decoded before the empty check, so an encoded
                        // value that decodes to nothing is dropped.
                        if(f.TYPE==3)
                        {
                            v = System.Web.HttpUtility.UrlDecode(v);
                        }
                        if (!string.IsNullOrEmpty(v))
                        {
                            // Date fields are stored as DateTime. Text that does not parse throws,
                            // and the outer catch reports it.
                            if(f.TYPE==(int)EFormType.DateTime)
                            {

                                hs_kv.Add(f.CODE, System.Convert.ToDateTime(v));
                            }
                            else
                            {
                                hs_kv.Add(f.CODE, v);
                            }
                        
                        }
                    }


                // Both extension lists are fetched once and then filtered by TRIGGER at each step.
                List<ExtendPro> ExtendProList = Fetch_ExtendPro_List(rptid_pk);//存储过程的扩展
                List<ExtendPro> ExtendProList_action = ExtendProList.Where(p => p.TRIGGER == 5).ToList();//当前操作之前触发
                // Trigger 5 runs before either branch, so for a new row the extensions receive ID
                // -1 (or 0).
                result = RunExtendPro(ExtendProList_action, idpk, hs_kv);
                if (!result.Success)
                {
                    return result;
                }

                List<ExtendPlugin> ExtendPluginList = Fetch_ExtendPlugin_List(rptid_pk);//插件的扩展
                List<ExtendPlugin> ExtendPluginList_action = ExtendPluginList.Where(p => p.TRIGGER == 5).ToList();//当前操作之前触发
                // Plugins run after the procedures at each trigger point, and only when every
                // procedure passed.
                result = RunExtendPlugin(ExtendPluginList_action, idpk, hs_kv);


                if (!result.Success)
                {
                    return result;
                }


                // Insert path: trigger 1 extensions, system columns, insert, then trigger 2
                // extensions with the new id.
                if (idpk <= 0)
                {
                    //添加
                    ExtendProList_action = ExtendProList.Where(p => p.TRIGGER == 1).ToList();//添加之前触发
                    result = RunExtendPro(ExtendProList_action, idpk, hs_kv);
                    if (!result.Success)
                    {
                        return result;
                    }

                    ExtendPluginList_action = ExtendPluginList.Where(p => p.TRIGGER == 1).ToList();//添加之前触发
                    result = RunExtendPlugin(ExtendPluginList_action, idpk, hs_kv);
                    if (!result.Success)
                    {
                        return result;
                    }


                    // The system columns are added after the trigger-1 extensions run, so those
                    // extensions do not see GUID, user or time values.
                    hs_kv.Add("GUID", System.Guid.NewGuid().ToString());
                    hs_kv.Add("ADDUSERID", _currentUserService.GetCurrentUserID());
                    hs_kv.Add("ADDTIME", DateTime.Now);
                    hs_kv.Add("EDITUSERID", _currentUserService.GetCurrentUserID());
                    hs_kv.Add("EDITTIME", DateTime.Now);
                    hs_kv.Add("VER", 1);

                    // On success r.ID carries the new row's id.
                    r = _fDbContext.FetchBaseDbLogic().Insert(dt.CODE, hs_kv);

                    if (r.Success)
                    {
                        // From here on the after-add extensions and the returned Data get the new
                        // id instead of -1.
                        idpk = r.ID;

                        ExtendProList_action = ExtendProList.Where(p => p.TRIGGER == 2).ToList();//添加之后触发
                        // hs_kv now also holds GUID, ADDUSERID, ADDTIME, EDITUSERID, EDITTIME and
                        // VER, so after-add extensions receive them.
                        result = RunExtendPro(ExtendProList_action, idpk, hs_kv);
                        if (!result.Success)
                        {
                            return result;
                        }

                        ExtendPluginList_action = ExtendPluginList.Where(p => p.TRIGGER == 2).ToList();//添加之后触发
                        result = RunExtendPlugin(ExtendPluginList_action, idpk, hs_kv);
                        if (!result.Success)
                        {
                            return result;
                        }
                    }


                }
                else
                {
                    //编辑

                    ExtendProList_action = ExtendProList.Where(p => p.TRIGGER == 3).ToList();//修改之前
                    // Edit path: trigger 3 runs before the update, with the same map the user
                    // posted.
                    result = RunExtendPro(ExtendProList_action, idpk, hs_kv);
                    if (!result.Success)
                    {
                        return result;
                    }

                    ExtendPluginList_action = ExtendPluginList.Where(p => p.TRIGGER == 3).ToList();//修改之前
                    result = RunExtendPlugin(ExtendPluginList_action, idpk, hs_kv);
                    if (!result.Success)
                    {
                        return result;
                    }


                    hs_kv.Add("EDITUSERID", _currentUserService.GetCurrentUserID());
                    hs_kv.Add("EDITTIME", DateTime.Now);
                    // Example: a stored ver of 3 is written back as 4.
                    hs_kv.Add("VER", ver + 1);

                    // Only the row with this ID is updated, using the map's columns.
                    r = _fDbContext.FetchBaseDbLogic().Update(dt.CODE, hs_kv, (" where ID=" + idpk.ToString()));


                    // After-edit extensions (trigger 4) run only when the update succeeded, and
                    // they see the edit columns and new VER.
                    if (r.Success)
                    {
                        ExtendProList_action = ExtendProList.Where(p => p.TRIGGER == 4).ToList();//修改之后
                        result = RunExtendPro(ExtendProList_action, idpk, hs_kv);
                        if (!result.Success)
                        {
                            return result;
                        }

                        ExtendPluginList_action = ExtendPluginList.Where(p => p.TRIGGER == 4).ToList();//修改之后
                        result = RunExtendPlugin(ExtendPluginList_action, idpk, hs_kv);
                        if (!result.Success)
                        {
                            return result;
                        }
                    }

                }
                // Trigger 6 follows either branch, but only when the insert or update itself
                // succeeded.
                if (r.Success)
                {
                    ExtendProList_action = ExtendProList.Where(p => p.TRIGGER == 6).ToList();//当前操作之后触发
                    result = RunExtendPro(ExtendProList_action, idpk, hs_kv);
                    if (!result.Success)
                    {
                        return result;
                    }

                    ExtendPluginList_action = ExtendPluginList.Where(p => p.TRIGGER == 6).ToList();//当前操作之后触发
                    result = RunExtendPlugin(ExtendPluginList_action, idpk, hs_kv);
                    if (!result.Success)
                    {
                        return result;
                    }
                }

                // When the write failed, its ResultString becomes the error. Data then holds the
                // id that was sent in, such as -1 for a failed insert.
                result.Success = r.Success;
                result.ErrorString = r.ResultString;
                result.Data = new List<int>();
                result.Data.Add(idpk);
                return result;

            }
            catch (Exception ex)
            {
                // Any exception in the steps above, including conversion errors, ends here with
                // its full text as the error.
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// Each stored procedure gets the same JSON payload in "strin", and its "result" output
        /// parameter is read back. An empty list returns success.
        /// </summary>
        public Result<int> RunExtendPro(List<ExtendPro> extendProList, int id, NHashtable nhst)
        {
            Result<int> result = new Result<int>();
            // A copy is used so the "ID" entry is not added to the caller's map, which is reused
            // for the next trigger and the write.
            NHashtable hst_jo = new NHashtable();
            hst_jo.Add("ID", id);
            foreach (string k in nhst.Keys)
            {
                hst_jo.Add(k, nhst[k]);
            }

            
            foreach (ExtendPro p in extendProList)
            {
                // The output parameter is VarChar(20), so any message a procedure returns through
                // it is limited to that size.
                MySqlParameter[] pars = { 
                        new MySqlParameter("strin", MySqlDbType.Text),
                        new MySqlParameter("result", MySqlDbType.VarChar,20) };
                pars[0].Value = System.Text.Json.JsonSerializer.Serialize(hst_jo);

                pars[0].Direction = System.Data.ParameterDirection.Input;
                // The output starts empty, so success means the procedure left it empty.
                pars[1].Value = "";
                pars[1].Direction = System.Data.ParameterDirection.Output;

               
                try
                {
                   
                    int rt = _fDbContext.FetchBaseDbLogic().RunProcedure(p.NAME, pars);
                    object o = pars[1].Value;
                    // && binds first: a procedure fails when it returns 0 or less, or when it
                    // wrote any non-empty text to the output. For example, a return of 1 with an
                    // empty output passes, while a return of 1 with an output of "err" fails with
                    // that text.
                    if (rt <= 0 || o != null && !string.IsNullOrEmpty(o.ToString()))
                    {
                        result.Success = false;
                        result.ErrorString = o != null ? o.ToString() : string.Empty;
                    }
                    else
                    {
                        result.Success = true;
                    }
                }
                catch(Exception ex)
                {
                    result.Success = false;
                    // The error text starts with the procedure name so the caller can tell which
                    // extension threw.
                    result.ErrorString = p.NAME + "扩展过程执行失败！" + ex.ToString();
                }
                // Stops at the first failing procedure, and later ones in the list are not run.
                if (!result.Success)
                {
                    return result;
                }
            }
           
            // Reached only when every procedure passed or the list was empty.
            result.Success = true;
            result.ErrorString = "";
            return result;
        }


        /// <summary>
        /// 执行插件
        /// </summary>
        /// <param name="extendPluginList"></param>
        /// <param name="id"></param>
        /// <param name="nhst"></param>
        /// <returns></returns>

        public Result<int> RunExtendPlugin(List<ExtendPlugin> extendPluginList, int id, NHashtable nhst)
        {
            Result<int> result = new Result<int>();

            // As in RunExtendPro, the payload is a copy of the map with "ID" added, so the
            // caller's map is unchanged.
            NHashtable hst_jo = new NHashtable();
            hst_jo.Add("ID", id);
            foreach (string k in nhst.Keys)
            {
                hst_jo.Add(k, nhst[k]);
            }

            foreach (var ep in extendPluginList)
            {
                // The plugin assembly is looked up by DLLNAME under the web root's plugins folder,
                // and NAME is the class to create from it.
                string dll_path = _webHostEnvironment.WebRootPath + "/plugins/" + ep.DLLNAME;
                string classname = ep.NAME;
                try
                {
                    // The created object must implement IExtendPlugin. A failed cast or load
                    // throws and is reported by the catch below with the path and class.
                    var plugin = (IExtendPlugin)UtilHelper.Common.GetObjectFromDll(dll_path, classname);
                    string jsonString = System.Text.Json.JsonSerializer.Serialize(hst_jo);
                    // Any non-empty string returned by Execute is treated as an error message and
                    // stops the remaining plugins.
                    string r_string = plugin.Execute(jsonString);
                    if (!string.IsNullOrEmpty(r_string))
                    {
                        result.Success = false;
                        result.ErrorString = r_string;
                        return result;
                    }
                }
                catch(Exception ex) {
                    result.Success = false;
                    result.ErrorString = "插件【"+dll_path+classname+"】调用异常 "+ex.ToString();
                   
                    return result;
                }




            }
            // Reached only when each plugin returned an empty string or the list was empty.
            result.Success = true;
            result.ErrorString = "";
            return result;
        }


       
        /// <summary>
        /// 获取查询字段
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Result<QueryField> FetchQueryFieldList(FetchQueryFieldListDto dto)
        {
            // Data starts as an empty list, so early returns and failures still give the caller a
            // list.
            Result<QueryField> result = new Result<QueryField>();
            result.Data = new List<QueryField>();
            try
            {
                Model.Tbl_table dt = FetchTableByRPTID(Business.UtilHelper.ConvertExt.ToInt(dto.RPTID));
                if (dt == null)
                {
                    // Returns without setting Success, so the caller gets the default Success
                    // value and no fields.
                    result.ErrorString = "未找到表格";
                    return result;
                }

                

                // Each type-4 structure of the report can describe one query field through its
                // elements.
                foreach (var q in _fDbContext.Rpt_reportstructure.FetchList(new Rpt_reportstructure { REPORTID = Business.UtilHelper.ConvertExt.ToInt(dto.RPTID), TYPE = 4 }))
                {
                    List<Rpt_reportelement> elements = _fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement { STRUCTUREID = Business.UtilHelper.ConvertExt.ToInt(q.ID) });


                    // The "DBDZD" element holds the field id. Structures without it, or whose
                    // field is missing, are skipped.
                    Rpt_reportelement e = elements.FirstOrDefault(p => p.ELEMENTNAME == "DBDZD");

                    if (e != null && !string.IsNullOrEmpty(e.ELEMENTVALUE))
                    {
                        // A non-numeric element value throws and makes the whole call fail through
                        // the catch.
                        Tbl_field f = _fDbContext.Tbl_field.Fetch(Convert.ToInt32(e.ELEMENTVALUE));
                        if (f != null)
                        {
                            // A field is only listed when the structure also has a "DKJBXXS"
                            // value, which is parsed as the control type.
                            e = elements.FirstOrDefault(p => p.ELEMENTNAME == "DKJBXXS");
                            if (e != null && !string.IsNullOrEmpty(e.ELEMENTVALUE))
                            {
                                QueryField qf = new QueryField();
                                qf.FIELDCODE = f.CODE;
                                qf.FIELDNAME = f.NAME;
                                qf.FTABLEID = Business.UtilHelper.ConvertExt.ToInt(f.FTABLEID);
                                qf.CONTROLTYPE = Convert.ToInt32(e.ELEMENTVALUE);
                                qf.SORT = Business.UtilHelper.ConvertExt.ToInt(f.SORT);
                                // The "DGSEXP" expression is optional and left unset when absent.
                                e = elements.FirstOrDefault(p => p.ELEMENTNAME == "DGSEXP");
                                if (e != null && !string.IsNullOrEmpty(e.ELEMENTVALUE))
                                {
                                    qf.EXP = e.ELEMENTVALUE;
                                }
                                // Fields with a dictionary type get the dictionary entries as
                                // keys. Other date fields get a year list, and the rest get no
                                // keys.
                                if (f.DICTYPEID > 0)
                                {
                                    qf.DICTYPEID = Business.UtilHelper.ConvertExt.ToInt(f.DICTYPEID);
                                    qf.KEYS = new List<Key>();
                                    List<Sz_dic> dics = _fDbContext.Sz_dic.FetchList(new Sz_dic { TYPEID = Business.UtilHelper.ConvertExt.ToInt(f.DICTYPEID) });
                                    foreach (var d in dics)
                                    {
                                        Key k = new Key();
                                        k.Name = d.NAME;
                                        k.Code = d.CODE;
                                        // A child entry's PCode is its parent's code, found in the
                                        // same type's list. A parent outside that list gives "",
                                        // and a top-level entry gives "0".
                                        if (d.PID > 0)
                                        {
                                            Sz_dic d2 = dics.FirstOrDefault(p => p.ID == Business.UtilHelper.ConvertExt.ToInt(d.PID));
                                            k.PCode = d2 == null ? "" : d2.CODE;
                                        }
                                        else
                                        {
                                            k.PCode = "0";
                                        }
                                        qf.KEYS.Add(k);
                                    }
                                }
                                else if (f.TYPE == (int)EFormType.DateTime)//年
                                {
                                    qf.KEYS = new List<Key>();
                                    // The year range comes from the table's data. For example, min
                                    // 2019 and max 2021 give keys 2019, 2020 and 2021.
                                    object o_min = _fDbContext.FetchBaseDbLogic().FetchDataObject("select min(year(" + f.CODE + ")) from " + dt.CODE);
                                    object o_max = _fDbContext.FetchBaseDbLogic().FetchDataObject("select max(year(" + f.CODE + ")) from " + dt.CODE);
                                    // For an empty table MIN returns DBNull, whose text is empty,
                                    // so no year keys are added.
                                    if (o_min != null && !string.IsNullOrEmpty(o_min.ToString()))
                                    {
                                        int min = Convert.ToInt32(o_min);
                                        int max = Convert.ToInt32(o_max);
                                        for (int j = min; j <= max; j++)
                                        {

                                            Key k = new Key();
                                            k.Name = j.ToString();
                                            k.Code = j.ToString();
                                            k.PCode = "0";

                                            qf.KEYS.Add(k);
                                        }
                                    }
                                }

                                result.Data.Add(qf);
                            }

                        }

                    }
                }
                // Fields are returned in the field's SORT order, not in structure order. Ties keep
                // structure order because OrderBy is stable.
                result.Data = result.Data.OrderBy(p => p.SORT).ToList();


                result.Success = true;



            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }


        public Result<ColField> FetchColFieldList(FetchColFieldListDto dto)
        {
            // Same shape as FetchQueryFieldList, but it reads type-8 structures and the "KBDZD"
            // and "KGSEXP" elements.
            Result<ColField> result = new Result<ColField>();
            result.Data = new List<ColField>();
            try
            {
                Model.Tbl_table dt = FetchTableByRPTID(Business.UtilHelper.ConvertExt.ToInt(dto.RPTID));
                if (dt == null)
                {
                    result.ErrorString = "没找到表格";
                    return result;
                }

                foreach (var q in _fDbContext.Rpt_reportstructure.FetchList(new Rpt_reportstructure { REPORTID = Business.UtilHelper.ConvertExt.ToInt(dto.RPTID), TYPE = 8 }))
                {


                    List<Rpt_reportelement> elements = _fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement { STRUCTUREID = Business.UtilHelper.ConvertExt.ToInt(q.ID) });

                    Rpt_reportelement e = elements.FirstOrDefault(p => p.ELEMENTNAME == "KBDZD");

                    if (e != null && !string.IsNullOrEmpty(e.ELEMENTVALUE))
                    {
                        // A non-numeric "KBDZD" value throws and fails the whole call through the
                        // catch.
                        Tbl_field f = _fDbContext.Tbl_field.Fetch(Convert.ToInt32(e.ELEMENTVALUE));
                        if (f != null)
                        {
                            ColField cf = new ColField();
                            cf.FIELDID = Business.UtilHelper.ConvertExt.ToInt(f.ID);
                            cf.FIELDCODE = f.CODE;
                            cf.FIELDNAME = f.NAME;
                            cf.SORT = Business.UtilHelper.ConvertExt.ToInt(f.SORT);
                            e = elements.FirstOrDefault(p => p.ELEMENTNAME == "KGSEXP");
                            if (e != null && !string.IsNullOrEmpty(e.ELEMENTVALUE))
                            {
                                cf.EXP = e.ELEMENTVALUE;
                            }



                            // A dictionary type takes precedence over ORGKEY. Dictionary keys here
                            // carry no parent code.
                            if (f.DICTYPEID > 0)
                            {
                                cf.KEYS = new List<Key>();
                                foreach (var d in _fDbContext.Sz_dic.FetchList(new Sz_dic { TYPEID = Business.UtilHelper.ConvertExt.ToInt(f.DICTYPEID) }))
                                {
                                    Key k = new Key();
                                    k.Name = d.NAME;
                                    k.Code = d.CODE;

                                    cf.KEYS.Add(k);
                                }
                            }
                            else if (f.ORGKEY == 1)
                            {
                                cf.KEYS = new List<Key>();
                                foreach (var depart in _fDbContext.Org_depart.FetchList())
                                {
                                    Key k = new Key();
                                    k.Name = depart.FULLNAME;
                                    k.Code = Business.UtilHelper.ConvertExt.ToInt(depart.ID).ToString();
                                 
                                    cf.KEYS.Add(k);
                                }
                            }


                            // Fields with neither a dictionary nor ORGKEY are still added, with
                            // KEYS not set here.
                            result.Data.Add(cf);
                        }

                    }
                }
                // Sorted by the field's SORT so the columns appear in field order.
                result.Data = result.Data.OrderBy(p => p.SORT).ToList();


                result.Success = true;



            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// 根据报表id和报表结构类型查询结构要素
        /// </summary>
        /// <param name="rptid"></param>
        /// <param name="structtype"></param>
        /// <returns></returns>
        public List<Model.Rpt_reportelement> FetchElements(int rptid, int structtype)
        {
            // One query fetches the elements of all structures of the given report and type,
            // instead of one query per structure.
            string strsql = "select * from Rpt_reportelement where STRUCTUREID in (select id from Rpt_reportstructure where reportid="+rptid.ToString()+" and type="+structtype.ToString()+")";

            return _fDbContext.Rpt_reportelement.FetchList(strsql);
        }


        /// <summary>
        /// Two-step lookup. First it finds the element named bd_field_elementname whose value is
        /// bd_field_elementvalue, then it returns the value of the element named elementname in the
        /// same structure. For example, with "DBDZD", "12" and "DGSEXP" it returns the DGSEXP value
        /// of the structure whose DBDZD is "12".
        /// </summary>
        public string FetchElementValue(List<Model.Rpt_reportelement> elements, string bd_field_elementname, string bd_field_elementvalue, string elementname)
        {

            Model.Rpt_reportelement field_element = elements.FirstOrDefault(p => p.ELEMENTNAME == bd_field_elementname && p.ELEMENTVALUE == bd_field_elementvalue);

            // If no element matches, an empty string is returned instead of null.
            if (field_element == null)
            {
                return "";
            }

            Model.Rpt_reportelement value_element = elements.FirstOrDefault(p => p.STRUCTUREID == field_element.STRUCTUREID && p.ELEMENTNAME == elementname);

            if (value_element == null)
            {
                // If the structure lacks the requested element, an empty string is returned as
                // well.
                return "";
            }
            return value_element.ELEMENTVALUE;
        }

    }
}
