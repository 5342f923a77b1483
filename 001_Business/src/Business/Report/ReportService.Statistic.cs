/*
 * Builds a cross-tab statistical report from stored report definitions. Statistic loads the
 * report, its table, title lists and structure rows, then finds the X axis root (TYPE 100) and the
 * Y axis root (TYPE 200). From those roots it derives leaf lists, full title lists, dependencies
 * and child counts for both axes. It then calls Build_Where to turn the posted query values into a
 * WHERE clause and a parameter table, and builds, combines and fills the region data sources. One
 * Cross_Report object carries all of this state from step to step, so the order of calls in
 * Statistic matters. Fetch_GroupVal_List picks a value list for a field, and GETRoot climbs
 * structure parents up to an axis root.
 */
using System.Text.Json;
using System.Security.Cryptography;

using Model;
using Fdb.Model;
using Business.UtilHelper;
using Business.Setting;
using Business.Depart;
using System.Collections;

namespace Business.Report;
public partial class ReportService:IReportService
{

    /// <summary>
    /// Adds conditions to cross_report.WhereClause, joined with " and ", and puts their named
    /// parameters into a fresh WhereHashtable. Which condition a field gets depends on its TYPE and
    /// on its DKJBXXS setting, called the mode below.
    /// </summary>
    public void Build_Where( Cross_Report cross_report,JsonElement postJSON)
    {
        // For report TYPE 4, the first field with a positive FTABLEID leads to a TYPE 2 report on
        // the linked table. If that report has a flow, the rows are limited by a subquery on the
        // flow's view.
        if(cross_report.Rpt_Report.TYPE==4)//DBDZD
        {
            List<Tbl_field> fieldList= _fDbContext.Tbl_field.FetchList(new Tbl_field(){TABLEID=ConvertExt.ToInt(cross_report.Tbl_Table.ID) });
            Tbl_field fkField= fieldList.Where(p=>p.FTABLEID!=null&&p.FTABLEID>0).FirstOrDefault();

            if(fkField!=null)
            {
                Rpt_report rpt_Report= _fDbContext.Rpt_report.Fetch(new Rpt_report(){ TABLEID=ConvertExt.ToInt(fkField.FTABLEID),TYPE=2 });//参数报表
                if(rpt_Report!=null)
                {            

                    Fw_flow fw_flow= _fDbContext.Fw_flow.Fetch(new Fw_flow(){ REPORTID=ConvertExt.ToInt(rpt_Report.ID)});

                    if(fw_flow!=null)
                    {

                       // This is an assignment, not an append, so the clause starts here. It keeps
                       // only bizid values from v_<flow CODE> where bizstatus>1 and NEXTSN equals
                       // CURRFLOWNODESN, filtered by IS_VIEWABLE with the current user id and role
                       // ids. Conditions added later are appended after it with " and ".
                       cross_report.WhereClause=fkField.CODE+" in (select bizid from v_"+fw_flow.CODE+" where IS_VIEWABLE("+_currentUserService.GetCurrentUserID()+",'"+_currentUserService.GetCurrentUserRoleIDS()+"',adduserid,flowid,NEXTSN,bizstatus) and bizstatus>1 and NEXTSN = CURRFLOWNODESN)";  
                    }
                }
            }
        }
        // The parameter table is recreated on every call, so parameters from an earlier build are
        // not carried over. Keys are field codes, or the codes with a min_ or max_ prefix for
        // range bounds.
        cross_report.WhereHashtable=new  NHashtable(); 

        // Elements of kind 4 hold the per-field settings read below: DKJBXXS gives the mode and
        // DGSEXP gives the date format.
        List<Rpt_reportelement> rpt_Reportelement_List1 = FetchElements( ConvertExt.ToInt(cross_report.Rpt_Report.ID),4);

        List<Tbl_field> tbl_field_List=FetchFieldListByRPTID( ConvertExt.ToInt(cross_report.Rpt_Report.ID),"DBDZD");//是否查找条件
        foreach(Tbl_field tbl_field0 in tbl_field_List)
        {
            string select=FetchElementValue(rpt_Reportelement_List1, "DBDZD", 
                    tbl_field0.ID.ToString(),"DKJBXXS");

            string expformat=FetchElementValue(rpt_Reportelement_List1, "DBDZD", 
                    tbl_field0.ID.ToString(),"DGSEXP");

            string val=Common.GetJsonElementValue(postJSON,tbl_field0.CODE);

            // An empty value gets a default only for a TYPE 4 field in mode 3, which uses the
            // current year as four digits.
            if(string.IsNullOrEmpty(val))
            {
                if(tbl_field0.TYPE==4&&select=="3")//年份类型
                {
                   
                    val=DateTime.Now.Year.ToString();
                }
            }                      
            // Modes 2 and 7 go on even when the value is empty, because their bounds come from the
            // min_ and max_ keys. In every other mode a field with no value is skipped.
            if(!string.IsNullOrEmpty(val)||select=="2"||select=="7")
            {
                if(tbl_field0.TYPE==1||tbl_field0.TYPE==2)
                {
                    // Modes 1, 3, 4 and 5 give an equality test. For example, field CODE "AMT"
                    // with the value "10" adds "AMT = @AMT" and the parameter AMT→"10".
                    if(select=="1"||select=="3"||select=="4"||select=="5")//等于类
                    {
                        if(!string.IsNullOrEmpty(cross_report.WhereClause))
                        {
                           cross_report.WhereClause=cross_report.WhereClause+" and ";
                        }
                        cross_report.WhereClause=cross_report.WhereClause+tbl_field0.CODE+" = @"+tbl_field0.CODE;

                        cross_report.WhereHashtable.Add(tbl_field0.CODE, val);
                    }
                    else if(select=="2")//范围
                    {
                        // Each bound is optional. If only min_AMT is posted, the result is just
                        // "AMT>= @min_AMT", with no upper limit.
                        string val1=Common.GetJsonElementValue(postJSON,"min_"+tbl_field0.CODE);
                        string val2=Common.GetJsonElementValue(postJSON,"max_"+tbl_field0.CODE);

                        if(!string.IsNullOrEmpty(val1))
                        {
                            if(!string.IsNullOrEmpty(cross_report.WhereClause))
                            {
                                cross_report.WhereClause=cross_report.WhereClause+" and ";
                            }
                            cross_report.WhereClause=cross_report.WhereClause+tbl_field0.CODE+">= @min_"+tbl_field0.CODE;

                            cross_report.WhereHashtable.Add("min_"+tbl_field0.CODE, val1);
                        }
                        if(!string.IsNullOrEmpty(val2))
                        {
                            if(!string.IsNullOrEmpty(cross_report.WhereClause))
                            {
                                cross_report.WhereClause=cross_report.WhereClause+" and ";
                            }
                            cross_report.WhereClause=cross_report.WhereClause+tbl_field0.CODE+"<= @max_"+tbl_field0.CODE;

                            cross_report.WhereHashtable.Add("max_"+tbl_field0.CODE,val2);
                        }
                    }
                }
                else if(tbl_field0.TYPE==3)
                {
                    if(!string.IsNullOrEmpty(cross_report.WhereClause))
                    {
                        cross_report.WhereClause=cross_report.WhereClause+" and ";
                    }
                    // TYPE 3 does a substring match, so a posted "abc" is stored as the parameter
                    // "%abc%".
                    cross_report.WhereClause=cross_report.WhereClause+tbl_field0.CODE+" like @"+tbl_field0.CODE;  

                    cross_report.WhereHashtable.Add(tbl_field0.CODE,"%"+val+"%");       

                }
                else if(tbl_field0.TYPE==4)//时间类型
                {
                    // Turns the stored format into a .NET format string. Tracing "YYYY-mm-dd
                    // HH:MM": it becomes "yyyy-mm-dd HH:MM", then "yyyy-MM-dd HH:MM", then
                    // "yyyy-MM-dd HH:mm", and after the separators are removed, "yyyyMMdd HHmm".
                    // The space is kept.
                    if(!string.IsNullOrEmpty(expformat))
                    {
                        expformat=expformat.Replace("YYYY","yyyy").Replace("-mm","-MM").Replace(":MM",":mm");
                        expformat=expformat.Replace("-","");
                        expformat=expformat.Replace(":","");
                    }
                    else
                    {
                        expformat="yyyyMMdd";
                    }
                    if(select=="3")//年份
                    {
                        if(!string.IsNullOrEmpty(cross_report.WhereClause))
                        {
                           cross_report.WhereClause=cross_report.WhereClause+" and ";
                        }
                        // Compares only the year part of the column with the posted value, or with
                        // the default year set above.
                        cross_report.WhereClause=cross_report.WhereClause+"year("+tbl_field0.CODE+")= @"+tbl_field0.CODE;

                        cross_report.WhereHashtable.Add(tbl_field0.CODE, val);
                    } 
                    else if(select=="6")//年月
                    {
                        
                        if(!string.IsNullOrEmpty(cross_report.WhereClause))
                        {
                           cross_report.WhereClause=cross_report.WhereClause+" and ";
                        }

                        // The column is printed as compact digits through DATE_FORMAT, and the
                        // parameter is the posted date in expformat wrapped in %. With the default
                        // yyyyMMdd, the eight date digits match any stored time on that day. If
                        // val cannot be parsed, Convert.ToDateTime throws, and Statistic's catch
                        // block handles the exception.
                        cross_report.WhereClause=cross_report.WhereClause+
                                                "DATE_FORMAT("+tbl_field0.CODE+",'%Y%m%d%H%i%s') like @"+tbl_field0.CODE;
                        
                        cross_report.WhereHashtable.Add(tbl_field0.CODE, "%"+Convert.ToDateTime(val).ToString(expformat)+"%");
                                                                
                    } 
                    else if(select=="7")//日期范围
                    {

                        string val1=Common.GetJsonElementValue(postJSON,"min_"+tbl_field0.CODE);
                        string val2=Common.GetJsonElementValue(postJSON,"max_"+tbl_field0.CODE);

                        if(!string.IsNullOrEmpty(val1))
                        {
                            if(!string.IsNullOrEmpty(cross_report.WhereClause))
                            {
                                cross_report.WhereClause=cross_report.WhereClause+" and ";
                            }
                            cross_report.WhereClause=cross_report.WhereClause+tbl_field0.CODE+">= @min_"+tbl_field0.CODE;

                            // The bounds are formatted with expformat as well, so the posted dates
                            // are sent as compact digit strings and not as DateTime values.
                            cross_report.WhereHashtable.Add("min_"+tbl_field0.CODE, Convert.ToDateTime(val1).ToString(expformat));
                        }
                        if(!string.IsNullOrEmpty(val2))
                        {
                            if(!string.IsNullOrEmpty(cross_report.WhereClause))
                            {
                                cross_report.WhereClause=cross_report.WhereClause+" and ";
                            }
                            cross_report.WhereClause=cross_report.WhereClause+tbl_field0.CODE+"<= @max_"+tbl_field0.CODE;

                            cross_report.WhereHashtable.Add("max_"+tbl_field0.CODE,  Convert.ToDateTime(val2).ToString(expformat));                            
                        }                                                      
                    } 
                }                   
            }
        }
    }

    /// <summary>
    /// On success, Model holds the data rows, Obj and Obj2 hold the X and Y titles, Obj3 holds the
    /// query fields, and the three Reserve values hold level and branch counts. Any exception ends
    /// up in ErrorString with Success set to false.
    /// </summary>
    public Result<ArrayList> Statistic(StatisticDto dto, JsonElement postJSON)
    {
        Result<ArrayList> r = new Result<ArrayList>();

        var RPTID=dto.RPTID;
        var EXPORT=dto.EXPORT;

        try
        {
            int rptint=0;

            if(string.IsNullOrEmpty(RPTID))
            {
                r.Success=false;
                r.ErrorString="无rptid";
                return r;
            }

            rptint= ConvertExt.ToInt(RPTID);


            Cross_Report cross_report=new Cross_Report();
            // Each check from here to the Y leaf check returns at once with its own message. None
            // of them throws.
            cross_report.Rpt_Report=_fDbContext.Rpt_report.Fetch(rptint);
            if(cross_report.Rpt_Report==null)
            {
                r.Success=false;r.ErrorString="不存在 rptid的报表";
                return r;
            }

            cross_report.Tbl_Table=FetchTableByRPTID(rptint);

            if(cross_report.Tbl_Table==null)
            {
                r.Success=false;r.ErrorString="不存在 rptid的报表对应的表格";
                return r;
            }
            
            cross_report.Jh_Title_List= Fetch_JH_TITLE_List(rptint);

            cross_report.Fh_Title_List= Fetch_FH_TITLE_List(rptint);  

            cross_report.Sum_Elem_List= Fetch_SUM_ELEM_List(rptint);

            cross_report.Calcu_Title_List= Fetch_CALCU_TITLE_List(rptint);

            cross_report.All_Structure_List=_fDbContext.Rpt_reportstructure.FetchList(new Rpt_reportstructure(){REPORTID=rptint});



            // The first structure row with TYPE 100 is the X root and the first with TYPE 200 is
            // the Y root. If either is missing, the method stops with an error.
            cross_report.X_Root=cross_report.All_Structure_List.Where(p=>p.TYPE==100).FirstOrDefault();//获取横坐标
            if(cross_report.X_Root==null)
            {
                r.Success=false;r.ErrorString="无 x";return r;
            }

            cross_report.Y_Root=cross_report.All_Structure_List.Where(p=>p.TYPE==200).FirstOrDefault();//获取竖坐标
            if(cross_report.Y_Root==null)
            {
                r.Success=false;r.ErrorString="无 y";return r;
            }


            cross_report.X_Leaf_Title_List= Fetch_Leaf_Title_List(cross_report,ConvertExt.ToInt(cross_report.X_Root.ID),1);//获取横坐标所有叶子节点

            cross_report.Y_Leaf_Title_List= Fetch_Leaf_Title_List(cross_report,ConvertExt.ToInt(cross_report.Y_Root.ID),2);//获取竖坐标所有叶子节点

            Rpt_reportstructure rpt_Reportstructure_y=cross_report.Y_Leaf_Title_List.FirstOrDefault();//获取竖坐标第一个叶子节点
            if(rpt_Reportstructure_y==null)
            {
                r.Success=false;r.ErrorString="Y方向无标题定义";return r;
            }
            else
            {
                // If the group field of the first Y leaf has ORGKEY 1, the Y leaf list is rebuilt
                // with Fetch_Structure_Title_List in place of the plain leaf list.
                Tbl_field rpt_groupfield=Fetch_GroupField(rpt_Reportstructure_y , cross_report);
                if(rpt_groupfield.ORGKEY==1)
                {
                    //同时是树状结构
                    cross_report.Y_Leaf_Title_List=Fetch_Structure_Title_List(cross_report,ConvertExt.ToInt(cross_report.Y_Root.ID),2);
                }
            }

            // Fetch_Title_List fills cross_report.TempKeyList. That list is taken as the X titles
            // and replaced with a new list before the Y pass, so the Y titles do not include the X
            // keys.
            Fetch_Title_List(cross_report,ConvertExt.ToInt(cross_report.X_Root.ID),1);
            cross_report.X_Title_List=cross_report.TempKeyList;
            cross_report.TempKeyList=new List<Key>();
            Fetch_Title_List(cross_report,ConvertExt.ToInt(cross_report.Y_Root.ID),1);
            cross_report.Y_Title_List=cross_report.TempKeyList;
            BuildTitleDependency(cross_report,ConvertExt.ToInt(cross_report.X_Root.ID).ToString(),1);
            BuildTitleDependency(cross_report,ConvertExt.ToInt(cross_report.Y_Root.ID).ToString(),2);



            BuildCalcuTitle(cross_report,1);            
            BuildCalcuTitle(cross_report,2);

            BuildTitleChildCount(cross_report,ConvertExt.ToInt(cross_report.X_Root.ID).ToString(),1);
            BuildTitleChildCount(cross_report,ConvertExt.ToInt(cross_report.Y_Root.ID).ToString(),2);

            // Starts at 1 and is updated by ref in BuildYBranchNO. Reserve2 reports it minus one
            // unless it is still 1: a final value of 4 gives "3", and 1 gives "1".
            int maxbranchesno=1;
            BuildYBranchNO(cross_report,ConvertExt.ToInt(cross_report.Y_Root.ID).ToString(),ref maxbranchesno);

            // Keys whose parent is the axis root are given PCode "0", so the top-level titles on
            // each axis share one parent code.
            foreach(Key key in cross_report.X_Title_List)//xy周的根节点直接赋值为0开始
            {
                if(key.PCode==ConvertExt.ToInt(cross_report.X_Root.ID).ToString())
                {
                    key.PCode = "0";
                }
            }
            foreach(Key key in cross_report.Y_Title_List)
            {
                if(key.PCode==ConvertExt.ToInt(cross_report.Y_Root.ID).ToString())
                {
                    key.PCode  = "0";
                }
            }

                        
            // Runs after all title processing and before the three data-source steps, which
            // receive the same cross_report.
            Build_Where(cross_report,postJSON);

            cross_report.Region_Ds_List=Build_Region_DS(cross_report);

            cross_report.DataSource=  Combin_Region_DS(cross_report);//组合的数据源

            cross_report.DataSource=Fill_Calcu_Region_DS(cross_report);//计算项数据填充

            // When EXPORT is "true", none of the display fields are filled, and only Success is
            // set below.
            if(EXPORT!="true")//如果是正常基本计算展示
            {                
                r.Model=Common.DataTableToArrayList(cross_report.DataSource);

                r.Obj=cross_report.X_Title_List;//行标题

                r.Reserve=GETMaxLevel(cross_report,1).ToString();
                r.Obj2=cross_report.Y_Title_List;//列标题

                Result<QueryField> queryFieldResult=FetchQueryFieldList(new FetchQueryFieldListDto(){RPTID=rptint.ToString()});
                if(queryFieldResult.Success)
                {
                    r.Obj3=queryFieldResult.Data;//报表查询条件字段列表
                }
                else
                {
                    // Model and the titles are already set at this point, but a non-empty
                    // ErrorString makes the check below set Success to false.
                    r.Success=false;r.ErrorString=queryFieldResult.ErrorString;
                }

                r.Reserve2= maxbranchesno!=1?(maxbranchesno-1).ToString():"1";//y轴标签分支数量
                r.Reserve3=GETMaxLevel(cross_report,2).ToString();
            }


            // Success depends only on whether any step wrote an ErrorString.
            r.Success=string.IsNullOrEmpty(r.ErrorString);

        }
        catch(Exception e)
        {
            r.Success=false;r.ErrorString=e.ToString();
        }
        return r;
    }

    //取分组字段值列表
    public object Fetch_GroupVal_List(FetchGroupValListDto dto)
    {
        // The checks run in order DICTYPEID>0, ORGKEY==1, FTABLEID>0, and the first match decides
        // which service's result is returned. If none match, the Result created here is returned
        // without Success being set.
        Result r=new Result();


        string FIELDID=dto.FIELDID;

        if(string.IsNullOrEmpty(FIELDID))
        {
            r.Success=false;r.ErrorString="FIELDID空！";return r;
        }

        Tbl_field field=_fDbContext.Tbl_field.Fetch(ConvertExt.ToInt(FIELDID));
        if(field==null)
        {
            r.Success=false;r.ErrorString="未找到！";return r;
        }

        if(field.DICTYPEID>0)//字典项
        {
            return _settingService.FetchDicList(new FetchDicListDto(){FIELDID=field.ID.ToString(),SHOWINBOX="true"});
        }  
        else if(field.ORGKEY==1)//组织机构
        {
            return _departService.FetchDepartList(new FetchDepartListDto(){SHOWINBOX="true"});
        }
        else if(field.FTABLEID>0)//外键
        {
            FetchDataListDto dto1=new FetchDataListDto();
            dto1.TABLEID=field.FTABLEID.ToString();
            dto1.SHOWINBOX="true";
            // Passes default(JsonElement), whose ValueKind is Undefined, in place of posted JSON.
            return FetchDataList(dto1, default(JsonElement));
        }  
        return r;
    }


    /// <summary>
    /// Loads the element, then its parent by PID. If the parent is TYPE 100 or 200, the parent is
    /// returned; otherwise the search repeats from the parent. For leaf→group→root, this returns
    /// the root on the second level. It returns null when a row or its parent is not found,
    /// including when elemID is itself a root with no parent row.
    /// </summary>
    public Rpt_reportstructure GETRoot(int elemID)
    {
        Rpt_reportstructure structure= _fDbContext.Rpt_reportstructure.Fetch(elemID);

        if(structure!=null)
        {
            Rpt_reportstructure p_structure= _fDbContext.Rpt_reportstructure.Fetch(ConvertExt.ToInt(structure.PID));
            if(p_structure!=null)
            {
                if(p_structure.TYPE==100||p_structure.TYPE==200)
                {
                    return p_structure;
                }
                else
                {
                    return GETRoot(ConvertExt.ToInt(p_structure.ID));
                }
            }
        }
        return null;
    }
}
