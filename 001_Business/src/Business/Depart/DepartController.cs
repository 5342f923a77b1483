/*
 * Serves department and user pages and a JSON API for the same data, and every action requires an
 * authenticated user. Page actions only render their views, and the two add pages also receive id
 * and pid through ViewBag. POST actions bind a JSON body to a request DTO, hand it to the injected
 * IDepartService, and wrap whatever Result it returns in an HTTP 200 response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Model;

namespace Business.Depart
{
    [Authorize]
    public class DepartController : Controller
    {
        private readonly FDbcontext _fDbContext;
        private readonly IDepartService _departService;

        /// <summary>
        /// Both dependencies come from dependency injection and are stored unchanged for this
        /// controller instance.
        /// </summary>
        public DepartController(FDbcontext fDbContext, IDepartService departService)
        {
            _fDbContext = fDbContext;
            _departService = departService;
        }
        /// <summary>
        /// id is read only from the query string, while pid has no source attribute and so uses
        /// default binding from route, form or query values; whatever each binds to, including a
        /// missing value, goes to the view unchanged.
        /// </summary>
        public IActionResult DepartAdd([FromQuery] string id, string pid) {
            ViewBag.id = id;
            ViewBag.pid = pid;
            return View();
        }

        public IActionResult DepartList()
        {
            return View();
        }

        public IActionResult DepartTree()
        {
            return View();
        }

        public IActionResult UserAdd([FromQuery] string id, string pid)
        {
            ViewBag.id = id;
            ViewBag.pid = pid;
            return View();
        }

        public IActionResult UserList()
        {
            return View();
        }

        public IActionResult UserTree()
        {
            return View();
        }

        /// <summary>
        /// None of these POST actions inspects the Result, so a failed operation still reaches the
        /// client as HTTP 200, and the client must read the Result body to tell success from
        /// failure.
        /// </summary>
        [HttpPost]
        public IActionResult FetchDepartTree([FromBody] FetchDepartTreeDto dto)
        {
            Result<fTreeNode> re = _departService.FetchDepartTree(dto);
            return Ok(re);
        }

        [HttpPost]
        public IActionResult FetchDepartList([FromBody] FetchDepartListDto dto)
        {
            Result<Org_depart> re = _departService.FetchDepartList(dto);
            return Ok(re);
        }

        [HttpPost]
        public IActionResult AddDepart([FromBody] AddDepartDto dto) {
            Result<int> re = _departService.AddDepart(dto);
            return Ok(re);
        }

        [HttpPost]
        public IActionResult FetchDepart([FromBody] FetchDepartDto dto) {
            Result<Org_depart> re = _departService.FetchDepart(dto);
            return Ok(re);
        }
        [HttpPost]
        public IActionResult DelDepart([FromBody] DelDepartDto dto) {
            Result re = _departService.DelDepart(dto);
            return Ok(re);
        }
        [HttpPost]
        public IActionResult AddUser([FromBody] AddUserDto dto) {
            Result<int> re = _departService.AddUser(dto);
            return Ok(re);
        }
        [HttpPost]
        public IActionResult FetchUserList([FromBody] FetchUserListDto dto) {
            Result<Org_user> re = _departService.FetchUserList(dto);
            return Ok(re);
        }
        [HttpPost]
        public IActionResult FetchDepartUserList([FromBody] FetchDepartUserListDto dto) {
            Result<fTreeNode> re = _departService.FetchDepartUserList(dto);
            return Ok(re);
        }
        [HttpPost]
        public IActionResult FetchUser([FromBody] FetchUserDto dto) {
            Result<Org_user> re = _departService.FetchUser(dto);
            return Ok(re);
        }
        [HttpPost]
        public IActionResult DelUser([FromBody] DelUserDto dto) {
            Result re = _departService.DelUser(dto);
            return Ok(re);
        }

    }
}
