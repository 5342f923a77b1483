/*
 * Serves the table and field editing pages and their JSON endpoints. View actions copy query
 * values into ViewBag for the page to read, then return the page. Each POST action binds its JSON
 * body to a request object, passes it to the injected ITableService, and wraps whatever the
 * service returns in a 200 OK response. The controller adds no logic or state of its own beyond
 * the service it is given.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Model;

namespace Business.Table
{
    /// <summary>
    /// Placed on the class, this applies to every action, both the views and the POST endpoints, so
    /// an unauthenticated request never reaches the service.
    /// </summary>
    [Authorize]
    public class TableController : Controller
    {
        private readonly ITableService _tableService;

        public TableController(ITableService tableService)
        {
            _tableService = tableService;
        }

        #region View

        public IActionResult AppTblTree()
        {
            return View();
        }

        /// <summary>
        /// Only id carries [FromQuery]; appid has no attribute, so it uses the default binding
        /// sources and may come from the route or a form as well as the query string.
        /// </summary>
        public IActionResult TableAdd([FromQuery] string id, string appid)
        {
            ViewBag.id = id;
            ViewBag.appid = appid;
            return View();
        }

        public IActionResult FieldList([FromQuery] string pid)
        {
            ViewBag.pid = pid;
            return View();
        }

        public IActionResult FieldAdd([FromQuery] string id, string pid)
        {
            ViewBag.id = id;
            ViewBag.pid = pid;
            return View();
        }

        #endregion

        [HttpPost]
        public IActionResult FetchTableList([FromBody] FetchTableListDto dto)
        {
            return Ok(_tableService.FetchTableList(dto));
        }

        [HttpPost]
        public IActionResult FetchAppTblTree([FromBody] FetchAppTblTreeDto dto)
        {
            return Ok(_tableService.FetchAppTblTree(dto));
        }

        [HttpPost]
        public IActionResult AddTable([FromBody] AddTableDto dto)
        {
            return Ok(_tableService.AddTable(dto));
        }

        [HttpPost]
        public IActionResult FetchTable([FromBody] FetchTableDto dto)
        {
            return Ok(_tableService.FetchTable(dto));
        }

        [HttpPost]
        public IActionResult DelTable([FromBody] DelTableDto dto)
        {
            return Ok(_tableService.DelTable(dto));
        }

        [HttpPost]
        public IActionResult FetchFieldList([FromBody] FetchFieldListDto dto)
        {
            return Ok(_tableService.FetchFieldList(dto));
        }

        [HttpPost]
        public IActionResult AddField([FromBody] AddFieldDto dto)
        {
            return Ok(_tableService.AddField(dto));
        }

        [HttpPost]
        public IActionResult FetchField([FromBody] FetchFieldDto dto)
        {
            return Ok(_tableService.FetchField(dto));
        }

        [HttpPost]
        public IActionResult DelField([FromBody] DelFieldDto dto)
        {
            return Ok(_tableService.DelField(dto));
        }

        /// <summary>
        /// With [FromBody] on an int, the request body must be a bare JSON number such as 5, not an
        /// object wrapping tblid.
        /// </summary>
        [HttpPost]
        public IActionResult GET_RelationTable_List([FromBody] int tblid)
        {
            return Ok(_tableService.GET_RelationTable_List(tblid));
        }
    }
}
