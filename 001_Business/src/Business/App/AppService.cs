/*
 * Builds the application's navigation menu and passes data list, single record, add and statistics
 * requests straight to the report service. FetchAppNAVList takes the resources the privilege
 * service permits and turns each into a NAV node. When a resource is tied to a report, it picks a
 * page URL from the node type and the report type. All report rows are loaded once per call and
 * matched in memory.
 */
using Business.UtilHelper;
using Model;

namespace Business.App
{
    public class AppService : IAppService
    {
        private readonly FDbcontext _fDbContext;
        private readonly Business.Privilege.IPrivilegeService _privilegeService;
        private readonly ICurrentUserService _currentUserService;
        private readonly Business.Report.IReportService _reportService;

        public AppService(FDbcontext fDbContext, 
                            Business.Privilege.IPrivilegeService privilegeService, 
                            ICurrentUserService currentUserService,
                            Business.Report.IReportService reportService)
        {
            _fDbContext = fDbContext;
            _privilegeService = privilegeService;
            _currentUserService = currentUserService;
            _reportService = reportService;
        }
        #region Resource
        /// <summary>
        /// 采编导航菜单
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Result<NAV> FetchAppNAVList(FetchAppNAVListDto dto)
        {
            // A failure from the permission lookup is returned with its message. On success,
            // Reserve and Reserve2 are copied from it unchanged at the end.
            Result<NAV> r = new Result<NAV>();
            try
            {
                List<NAV> navDataList = new List<NAV>();
                List<Org_resource> orgResourceList = new List<Org_resource>();

                Result<Org_resource> resultResource = _privilegeService.ResourceIsPermit(dto);

                if(resultResource.Success==false)
                {
                    r.Success = false;
                    r.ErrorString = resultResource.ErrorString;
                    return r;
                }

                orgResourceList = resultResource.Data;

                List<Rpt_report> rptReportList = _fDbContext.Rpt_report.FetchList();

                foreach (Org_resource res in orgResourceList)
                {
                    NAV nav = new NAV();
                    nav.ID = res.ID.ToInt();
                    nav.PID = res.PID.ToInt();
                    nav.NAME = res.NAME;
                    nav.ICON = res.ICON;
                    // Resource types below 4 become positive node types, with default icons for
                    // types 2 and 3 when none is set. Types 4 and above become action nodes whose
                    // TYPE is the negated ACTIONTYPE (action type 5 gives -5), and they carry
                    // their template and function names.
                    if (res.RESOURCETYPE < 4)
                    {
                        nav.TYPE = res.RESOURCETYPE.ToInt();
                        if (nav.TYPE == 2)
                        {
                            nav.ICON = string.IsNullOrEmpty(nav.ICON) ? "nav_zt" : nav.ICON;
                        }
                        else if (nav.TYPE == 3)
                        {
                            nav.ICON = string.IsNullOrEmpty(nav.ICON) ? "nav_cd0" : nav.ICON;
                        }
                    }
                    else
                    {
                        nav.TYPE = -1 * res.ACTIONTYPE.ToInt();
                        nav.TEMPLATENAME = res.TEMPLATENAME;
                        nav.FUNNAME = res.FUNNAME;
                    }

                    // A link is built only when REPORTID is positive and that report exists; the
                    // URL then defaults to "/". Positive node types choose by report type: 1 is
                    // add, 2 is data list and 4 is report, each with three_navid. Zero or negative
                    // types choose by action: -1 or -2 is add, -4 is data view, -5 or -10 is
                    // audit, and -7 is import. For example, report 12 of type 2 under node 40
                    // gives /App/DataList?rptid=12&three_navid=40.
                    if (res.REPORTID > 0)
                    {
                        Rpt_report rpt_report_item = rptReportList.FirstOrDefault(p => p.ID == res.REPORTID);
                        if (rpt_report_item != null)
                        {
                            nav.URL = "/";
                            if (nav.TYPE > 0)
                            {
                                if (rpt_report_item.TYPE == 1)
                                {
                                    nav.URL = "/App/Add?rptid=" + rpt_report_item.ID + "&three_navid=" + nav.ID;
                                }
                                else if (rpt_report_item.TYPE == 2)
                                {
                                    nav.URL = "/App/DataList?rptid=" + rpt_report_item.ID + "&three_navid=" + nav.ID;
                                }
                                else if (rpt_report_item.TYPE == 3)
                                {

                                }
                                else if (rpt_report_item.TYPE == 4)
                                {
                                    nav.URL = "/App/Report?rptid=" + rpt_report_item.ID + "&three_navid=" + nav.ID;
                                }
                            }
                            else
                            {
                                switch (nav.TYPE)
                                {
                                    case -1:
                                    case -2:
                                        nav.URL = "/App/Add?rptid=" + rpt_report_item.ID;
                                        break;
                                    case -4:
                                        nav.URL = "/App/DataView?rptid=" + rpt_report_item.ID;
                                        break;
                                    case -10:
                                    case -5:
                                        nav.URL = "/App/Audit?rptid=" + rpt_report_item.ID;
                                        break;
                                    case -7:
                                        nav.URL = "/App/Import?rptid=" + rpt_report_item.ID;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }

                    navDataList.Add(nav);
                }
                r.Data = navDataList;
                r.Reserve = resultResource.Reserve;
                r.Reserve2 = resultResource.Reserve2;
                r.Success = true;
            }
            catch (Exception ex)
            {
                // Any exception gives Success false with the full exception text.
                r.Success = false;
                r.ErrorString = ex.ToString();
            }
            return r;
        }
        #endregion

        /// <summary>
        /// This and the next three methods only forward to IReportService, so their behaviour is
        /// defined there.
        /// </summary>
        public Result<System.Collections.ArrayList> FetchDataList(FetchDataListDto dto, System.Text.Json.JsonElement postJSON)
        {
            return _reportService.FetchDataList(dto, postJSON);
        }

        public Result<Model.FormField> FetchData(FetchDataDto dto)
        {
            return _reportService.FetchData(dto);
        }

        public Result<int> AddData(AddDataDto dto, System.Text.Json.JsonElement postJSON)
        {
            return _reportService.AddData(dto, postJSON);
        }
        public Result<System.Collections.ArrayList> Statistic(StatisticDto dto, System.Text.Json.JsonElement postJSON)
        {
            return _reportService.Statistic(dto, postJSON);
        }
    }
}
