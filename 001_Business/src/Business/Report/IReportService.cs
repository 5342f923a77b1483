/*
 * Declares the report service contract: managing report definitions and their elements, reading
 * and writing form data, running extension procedures and plugins, and building cross-tab
 * statistics. Request-level members mostly take a DTO and return a Result wrapper, and several
 * also take a JsonElement holding the posted payload. Alongside these sit helper members that work
 * on plain ids, names and lists. A large group of them all receive the same Cross_Report argument,
 * which is the only object those calls share through their signatures, and they return void, ints
 * or tables. The interface itself fixes no call order among them.
 */
using Model;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace Business.Report
{
    /// <summary>
    /// Request-level members report their outcome through Result or Result&lt;T&gt;. The helper
    /// members further down return model objects, lists, tables or nothing, so any failure they hit
    /// cannot travel back in a Result.
    /// </summary>
    public interface IReportService
    {
        /// <summary>
        /// 获取报表列表
        /// </summary>
        /// <param name="dto">获取报表列表参数</param>
        /// <returns>报表列表扩展</returns>
        Result<Rpt_report_EX> FetchReportList(FetchReportListDto dto);

        /// <summary>
        /// 获取应用报表树结构
        /// </summary>
        /// <param name="dto">获取应用报表树结构参数</param>
        /// <returns>树节点</returns>
        Result<fTreeNode> FetchApRptTree(FetchApRptTreeDto dto);

        /// <summary>
        /// 添加报表
        /// </summary>
        /// <param name="dto">添加报表参数</param>
        /// <returns>添加影响行数</returns>
        Result<int> AddReport(AddReportDto dto);

        /// <summary>
        /// This overload passes every report attribute as its own string, sort included. Any
        /// numeric parsing or checking therefore happens in the implementation rather than in a
        /// DTO.
        /// </summary>
        Result<int> AddReport(string id, string name, string code, string bblx, string bg, string sort, string note);

        /// <summary>
        /// 查看报表
        /// </summary>
        /// <param name="dto">查看报表参数</param>
        /// <returns>报表对象</returns>
        Result<Rpt_report> FetchReport(FetchReportDto dto);

        /// <summary>
        /// 删除报表
        /// </summary>
        /// <param name="dto">删除报表参数</param>
        /// <returns>删除影响行数</returns>
        Result DelReport(DelReportDto dto);

        /// <summary>
        /// 获取报表字段列表
        /// </summary>
        /// <param name="dto">获取报表字段列表参数</param>
        /// <returns>字段数据树</returns>
        Result<fTreeNode> FetchReportElemList(FetchReportElemListDto dto);

        /// <summary>
        /// 批量添加报表字段
        /// </summary>
        /// <param name="dto">批量添加报表字段参数</param>
        /// <returns>添加记录数量</returns>
        Result<int> BatchAddReportElem(BatchAddReportElemDto dto);

        /// <summary>
        /// This overload names the whole batch of fields with one fieldids string rather than a
        /// list.
        /// </summary>
        Result<int> BatchAddReportElem(string rptid, string type, string fieldids);

        /// <summary>
        /// 添加报表字段
        /// </summary>
        /// <param name="postJSON">报表字段JSON</param>
        /// <returns>添加影响行数</returns>
        Result<int> AddReportElem(JsonElement postJSON);

        /// <summary>
        /// 获取报表关键字列表
        /// </summary>
        /// <param name="dto">获取报表关键字列表参数</param>
        /// <returns>关键字key对象集合、关键字表</returns>
        Result<object> FetchKeyList(FetchKeyListDto dto);

        /// <summary>
        /// 获取报表字段
        /// </summary>
        /// <param name="dto">报表字段参数</param>
        /// <returns>报表字段对象</returns>
        Result<Rpt_reportelement> FetchReportElem(FetchReportElemDto dto);

        /// <summary>
        /// This line declares two members. The Set...Element members from here on take the element
        /// list as their first argument. Those that return void can only deliver their result by
        /// changing that caller-owned list.
        /// </summary>
        List<Key> SetTabPageKeyList(int rptid); void SetReportDicElement(List<Rpt_reportelement> rpt_reportelement_list, int dictypeid, string fieldname);
        void SetReportOrgElement(List<Rpt_reportelement> rpt_reportelement_list, string fieldname);
        /// <summary>
        /// Callers that leave out rptid pass 0, so an implementation must treat 0 as a real
        /// possible input.
        /// </summary>
        Tbl_table SetReportTableElement(List<Rpt_reportelement> rpt_reportelement_list, string tablename, int rptid = 0);
        /// <summary>
        /// The matching field comes back as the return value, while element changes go into the
        /// supplied list.
        /// </summary>
        Tbl_field SetReportFieldElement(List<Rpt_reportelement> rpt_reportelement_list, string fieldname);

        /// <summary>
        /// Unlike the dictionary variant above, these two take only a name and no numeric
        /// dictionary id.
        /// </summary>
        void SetReportDictypeElement(List<Rpt_reportelement> rpt_reportelement_list, string dictypeName);
        void SetReportFromListElement(List<Rpt_reportelement> rpt_reportelement_list, string fieldname);

        /// <summary>
        /// 删除报表字段
        /// </summary>
        /// <param name="dto">删除报表字段参数</param>
        /// <returns>删除影响行数</returns>
        Result DelReportElem(DelReportElemDto dto);
        /// <summary>
        /// 获取表单数据
        /// </summary>
        /// <param name="dto">获取表单数据参数</param>
        /// <returns>表单域集合</returns>
        Result<FormField> FetchData(FetchDataDto dto);

        /// <summary>
        /// The report id together with an element name narrows the field list, so the same report
        /// can yield different lists per element.
        /// </summary>
        List<Tbl_field> FetchFieldListByRPTID(int rptid, string elementname);

        /// <summary>
        /// A single table is returned per report id, not a list.
        /// </summary>
        Tbl_table FetchTableByRPTID(int rptid);


        /// <summary>
        /// 新增表单数据
        /// </summary>
        /// <param name="dto">新增表单参数</param>
        /// <param name="postJSON">表单数据集</param>
        /// <returns>操作影响行数</returns>
        Result<int> AddData(AddDataDto dto, JsonElement postJSON);

        /// <summary>
        /// 运行扩展方法
        /// </summary>
        /// <param name="id"></param>
        /// <param name="nhst"></param>
        /// <returns></returns>
        Result<int> RunExtendPro(List<ExtendPro> extendProList, int id, Fdb.Model.NHashtable nhst);

        /// <summary>
        /// 运行扩展插件
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Result<int> RunExtendPlugin(List<ExtendPlugin> extendPluginList, int id, Fdb.Model.NHashtable nhst);

        /// <summary>
        /// 获取查询条件字段集合
        /// </summary>
        /// <param name="dto">获取查询条件字段集合参数</param>
        /// <returns>查询条件字段集合</returns>
        Result<QueryField> FetchQueryFieldList(FetchQueryFieldListDto dto);

        /// <summary>
        /// 获取数据列表的列头集合
        /// </summary>
        /// <param name="dto">获取数据列表的列头集合参数</param>
        /// <returns></returns>
        Result<ColField> FetchColFieldList(FetchColFieldListDto dto);

        /// <summary>
        /// 获取数据列表elements
        /// </summary>
        /// <param name="rptid">报表ID</param>
        /// <param name="structtype">0-所有、1-左边、2-右边</param>
        /// <returns></returns>
        List<Rpt_reportelement> FetchElements(int rptid, int structtype);

        /// <summary>
        /// 获取元素值
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="bd_field_elementname"></param>
        /// <param name="bd_field_elementvalue"></param>
        /// <param name="elementname"></param>
        /// <returns></returns>
        string FetchElementValue(List<Rpt_reportelement> elements, string bd_field_elementname, string bd_field_elementvalue, string elementname);

        /// <summary>
        /// 取数据列表
        /// </summary>
        /// <param name="dto">取数据列表参数</param>
        /// <param name="postJSON">查询参数集</param>
        /// <returns>报表数据列表集合</returns>
        Result<ArrayList> FetchDataList(FetchDataListDto dto, JsonElement postJSON);

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="dto">删除数据参数</param>
        /// <returns>删除影响行数</returns>
        Result DelData(DelDataDto dto);    /// <summary>
        /// 导入数据
        /// 场景:将已有数据导入到其他表中，过程中不进行数据验证，比如复制新增采购意见到采购计划表
        /// </summary>
        Result ImportData(ImportDataDto dto);

        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="dto">导入数据参数</param>
        /// <returns>受影响的行数</returns>
        Result ImportDataOK(ImportDataOKDto dto);

        /// <summary>
        /// From here, each structure kind has a pair of getters: a list for a whole report by
        /// rptid, and a single item by structureid.
        /// </summary>
        List<ExtendPro> Fetch_ExtendPro_List(int rptid);
        ExtendPro Fetch_ExtendPro(int structureid);
        List<ExtendPlugin> Fetch_ExtendPlugin_List(int rptid);
        ExtendPlugin Fetch_ExtendPlugin(int structureid);
        List<MountButton> Fetch_MountButton_List(int rptid);
        MountButton Fetch_MountButton(int structureid);
        List<JH_TITLE> Fetch_JH_TITLE_List(int rptid);
        JH_TITLE Fetch_JH_TITLE(int structureid);
        List<FH_TITLE> Fetch_FH_TITLE_List(int rptid);
        FH_TITLE Fetch_FH_TITLE(int structureid);
        List<SUM_ELEM> Fetch_SUM_ELEM_List(int rptid);
        /// <summary>
        /// SUM_ELEM is the only kind whose single getter needs a second id, p_structureid, besides
        /// its own structureid.
        /// </summary>
        SUM_ELEM Fetch_SUM_ELEM(int structureid, int p_structureid);
        List<CALCU_TITLE> Fetch_CALCU_TITLE_List(int rptid);
        CALCU_TITLE Fetch_CALCU_TITLE(int structureid);

        /// <summary>
        /// These two list getters take the same three arguments. Which titles each returns is left
        /// to the implementation.
        /// </summary>
        List<Rpt_reportstructure> Fetch_Leaf_Title_List(Cross_Report cross_report, int pid, int x_or_y);
        List<Rpt_reportstructure> Fetch_Structure_Title_List(Cross_Report cross_report, int pid, int x_or_y);
        /// <summary>
        /// The builders from here that return void can only leave their results on the Cross_Report
        /// they receive. A caller must therefore run them before members that read that state back.
        /// </summary>
        void BuildCalcuTitle(Cross_Report cross_report, int x_or_y);
        void Fetch_Title_List(Cross_Report cross_report, int root_structure_id, int level);
        void BuildTitleDependency(Cross_Report cross_report, string rootcode, int x_or_y);
        void BuildTitleChildCount(Cross_Report cross_report, string rootcode, int x_or_y);
        /// <summary>
        /// Unlike the Build... member above it, this returns the count directly instead of storing
        /// it.
        /// </summary>
        int GETChildCount(Cross_Report cross_report, string rootcode, int x_or_y);
        /// <summary>
        /// Because branchNO is passed by ref, the implementation can advance the caller's counter.
        /// A running number threaded through repeated calls keeps whatever value each call leaves
        /// in it.
        /// </summary>
        void BuildYBranchNO(Cross_Report cross_report, string rootcode, ref int branchNO);
        int GETMaxLevel(Cross_Report cross_report, int x_or_y);
        Tbl_field Fetch_GroupField(Rpt_reportstructure title, Cross_Report cross_report);
        Tbl_table Fetch_FromTable(Rpt_reportstructure title, Cross_Report cross_report);
        /// <summary>
        /// The collected fields go into the caller-supplied group_fields list, so the caller owns
        /// and allocates it before the call.
        /// </summary>
        void Fetch_Y_GROUP_FIELDS(Cross_Report cross_report, Rpt_reportstructure y_title, List<Tbl_field> group_fields);
        /// <summary>
        /// These two overloads differ in shape: one returns a new list of regions for the report,
        /// and the other works on a single REGION_DS passed in.
        /// </summary>
        List<REGION_DS> Build_Region_DS(Cross_Report cross_report);
        void Build_Region_DS(Cross_Report cross_report, REGION_DS region_ds);
        /// <summary>
        /// Matching rows come back as an array, and a caller must handle an empty array when
        /// nothing matches.
        /// </summary>
        System.Data.DataRow[] GETRows(Key key, System.Data.DataTable ds);
        /// <summary>
        /// Both this and the next member return a DataTable built from state already on the
        /// Cross_Report.
        /// </summary>
        System.Data.DataTable Combin_Region_DS(Cross_Report cross_report);
        System.Data.DataTable Fill_Calcu_Region_DS(Cross_Report cross_report);
        bool ISOrgKEYReport(Cross_Report cross_report);
        /// <summary>
        /// Results are appended to the caller-owned detailNODES list rather than returned, and
        /// pcode selects where in titlelist to start.
        /// </summary>
        void GET_Detail_NODES(List<Key> titlelist, string pcode, List<Key> detailNODES);
        /// <summary>
        /// The posted JSON is turned into a where condition held on the Cross_Report, since the
        /// method returns nothing.
        /// </summary>
        void Build_Where(Cross_Report cross_report, JsonElement postJSON);

        /// <summary>
        /// 基于传入的参数，对数据进行统计
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="postJSON"></param>
        /// <returns></returns>
        Result<ArrayList> Statistic(StatisticDto dto, JsonElement postJSON);

        /// <summary>
        /// 获取分组字段的值,例如:按zdrq,zduserid分组，则返回""2025-06-23",1",也可以筛选字段的值，比如:指定分组字段等于zdrq,则返回""2025-06-23";可接受where条件筛选
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        object Fetch_GroupVal_List(FetchGroupValListDto dto);

        /// <summary>
        /// The structure is looked up from an element id, not from a report id like most getters
        /// above.
        /// </summary>
        Rpt_reportstructure GETRoot(int elemID);
    }
}
