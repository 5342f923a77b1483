/*
 * Serves the report-maintenance pages and a set of POST JSON endpoints for reports, report
 * elements, data import and group values. The view actions copy query values into ViewBag for the
 * page to read. Each POST action binds the JSON body, passes it unchanged to IReportService and
 * returns the service's Result in a 200 response. The CSV download instead builds a one-line
 * header from the service's field list and returns it as a file.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Model;

namespace Business.Report
{
    /// <summary>
    /// Placed on the class, so unauthenticated requests reach none of the actions, including the
    /// plain view pages.
    /// </summary>
    [Authorize]
    public class ReportController : Controller
    {
        private readonly FDbcontext _fDbContext;
        private readonly IReportService _reportService;

        /// <summary>
        /// Both dependencies come from the dependency-injection container, so they must be
        /// registered for this controller to be constructed.
        /// </summary>
        public ReportController(
            FDbcontext fDbContext,
            IReportService reportService
        )
        {
            _fDbContext = fDbContext;
            _reportService = reportService;
        }

        #region View

        public IActionResult AppRptTree()
        {
            return View();
        }

        /// <summary>
        /// Only id is bound strictly from the query string; pid uses default binding, so it can
        /// also come from route or form values. Neither is validated, and a missing value reaches
        /// the view as null.
        /// </summary>
        public IActionResult ReportAdd([FromQuery] string id, string pid)
        {
            ViewBag.id = id;
            ViewBag.pid = pid;
            return View();
        }

        public IActionResult ReportDesign([FromQuery] string rptid)
        {
            ViewBag.rptid = rptid;
            return View();
        }

        /// <summary>
        /// As with ReportAdd, only id is query-bound; the other three values use default binding
        /// and go to the view unchecked.
        /// </summary>
        public IActionResult ReportElemAdd([FromQuery] string id, string pid, string rptid, string setting_type)
        {
            ViewBag.id = id;
            ViewBag.pid = pid;
            ViewBag.rptid = rptid;
            ViewBag.setting_type = setting_type;
            return View();
        }

        public IActionResult ReportList()
        {
            return View();
        }

        public IActionResult ReportPreview()
        {
            return View();

        }

        #endregion

        #region 報表清單

        /// <summary>
        /// Ok always sends HTTP 200, so any failure the service reports must be read from the
        /// Result body rather than the status code.
        /// </summary>
        [HttpPost]
        public IActionResult FetchReportList([FromBody] FetchReportListDto dto)
        {
            Result<Rpt_report_EX> result = _reportService.FetchReportList(dto);
            return Ok(result);
        }

        #endregion

        #region APP報表樹

        [HttpPost]
        public IActionResult FetchApRptTree([FromBody] FetchApRptTreeDto dto)
        {
            Result<fTreeNode> result = _reportService.FetchApRptTree(dto);
            return Ok(result);
        }

        #endregion

        #region 報表檔-報表
        [HttpPost]
        public IActionResult AddReport([FromBody] AddReportDto dto)
        {
            Result<int> result = _reportService.AddReport(dto);
            return Ok(result);
        }

        [HttpPost]
        public IActionResult FetchReport([FromBody] FetchReportDto dto)
        {
            Result<Rpt_report> result = _reportService.FetchReport(dto);
            return Ok(result);
        }

        [HttpPost]
        public IActionResult DelReport([FromBody] DelReportDto dto)
        {
            Result result = _reportService.DelReport(dto);
            return Ok(result);
        }

        #endregion

        #region 報表檔-報表元素

        [HttpPost]
        public IActionResult FetchReportElemList([FromBody] FetchReportElemListDto dto)
        {
            Result<fTreeNode> result = _reportService.FetchReportElemList(dto);
            return Ok(result);
        }

        // 批次新增

        [HttpPost]
        public IActionResult BatchAddReportElem([FromBody] BatchAddReportElemDto dto)
        {
            Result<int> result = _reportService.BatchAddReportElem(dto);
            return Ok(result);
        }
        /// <summary>
        /// The body binds to a dynamic object rather than a DTO, so no shape is checked at binding.
        /// The service method call is also resolved at run time against whatever object arrived.
        /// </summary>
        [HttpPost]
        public IActionResult AddReportElem([FromBody] dynamic dto)
        {
            Result<int> result = _reportService.AddReportElem(dto);
            return Ok(result);
        }
        [HttpPost]
        public IActionResult FetchKeyList([FromBody] FetchKeyListDto dto)
        {
            Result<object> result = _reportService.FetchKeyList(dto);
            return Ok(result);
        }
        [HttpPost]
        public IActionResult FetchReportElem([FromBody] FetchReportElemDto dto)
        {
            Result<Rpt_reportelement> result = _reportService.FetchReportElem(dto);
            return Ok(result);
        }

        [HttpPost]
        public IActionResult DelReportElem([FromBody] DelReportElemDto dto)
        {
            Result result = _reportService.DelReportElem(dto);
            return Ok(result);
        }

        [HttpPost]
        public IActionResult FetchQueryFieldList([FromBody] FetchQueryFieldListDto dto)
        {
            Result<QueryField> result = _reportService.FetchQueryFieldList(dto);
            return Ok(result);
        }

        [HttpPost]
        public IActionResult FetchColFieldList([FromBody] FetchColFieldListDto dto)
        {
            Result<ColField> result = _reportService.FetchColFieldList(dto);
            return Ok(result);
        }

        #endregion

        #region 資料儲存

        [HttpPost]
        public IActionResult DelData([FromBody] DelDataDto dto)
        {
            Result result = _reportService.DelData(dto);
            return Ok(result);
        }

        [HttpPost]
        public IActionResult ImportData([FromBody] ImportDataDto dto)
        {
            Result result = _reportService.ImportData(dto);
            return Ok(result);
        }

        [HttpPost]
        public IActionResult ImportDataOK([FromBody] ImportDataOKDto dto)
        {
            Result result = _reportService.ImportDataOK(dto);
            return Ok(result);
        }

        #endregion

        #region 報表資料
        /// <summary>
        /// The return type is object, so the response's JSON shape is set entirely by what the
        /// service returns.
        /// </summary>
        [HttpPost]
        public IActionResult Fetch_GroupVal_List([FromBody] FetchGroupValListDto dto)
        {
            object result = _reportService.Fetch_GroupVal_List(dto);
            return Ok(result);
        }
        #endregion

        #region 下載報表

        [HttpPost]
        public IActionResult Down_IMPTL([FromBody] DownIMPTLDto dto)
        {
            // If RPTID holds text that is not an integer, Convert.ToInt32 throws and the request
            // fails before the service is called. Field names are joined unquoted, so fields named
            // A, B and C give "A,B,C\r\n", and a name that contains a comma would split into extra
            // columns.
            string header = string.Join(",", _reportService.FetchFieldListByRPTID(Convert.ToInt32(dto.RPTID), "HBDZD").Select(p => p.NAME)) + "\r\n";
            // The UTF-8 byte-order mark is placed before the header bytes so spreadsheet programs
            // read non-ASCII field names as UTF-8. The file name makes the response a download
            // named import.csv.
            return File(System.Text.Encoding.UTF8.GetPreamble().Concat(System.Text.Encoding.UTF8.GetBytes(header)).ToArray(), "text/csv", "import.csv");

        }


        #endregion
    }
}
