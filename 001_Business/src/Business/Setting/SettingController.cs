/*
 * Serves the settings pages and their data calls for dictionary types and entries, a dictionary
 * tree, the current user's profile and password, sync apps and logs. Actions without [HttpPost]
 * only return a Razor view, sometimes copying query values into ViewBag so the page script knows
 * which record to load. POST actions take a JSON body, pass it unchanged to ISettingService and
 * return whatever the service gives back inside a 200 OK.
 */
using Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Model;

namespace Business.Setting
{
    /// <summary>
    /// Placed on the class, so it applies to every action below: requests without an authenticated
    /// user are turned away before any view renders or any service call runs.
    /// </summary>
    [Authorize]
    public class SettingController:Controller
    { 

        private readonly FDbcontext _fDbContext;
        private readonly ISettingService _settingService;

        /// <summary>
        /// Both arguments are supplied by ASP.NET Core dependency injection, and the controller
        /// keeps them in read-only fields.
        /// </summary>
        public SettingController(FDbcontext fDbContext, ISettingService settingService)
        {
            this._fDbContext = fDbContext;
            this._settingService = settingService;
        }
        /// <summary>
        /// The three values are copied into ViewBag as raw strings with no checks; any that is
        /// absent from the request arrives as null. typeid and pid have no [FromQuery], so MVC's
        /// default binding can also fill them from route values or form fields.
        /// </summary>
        public IActionResult DicAdd([FromQuery] string id,string typeid,string pid)
        {
            ViewBag.id = id; ViewBag.typeid = typeid; ViewBag.pid = pid;
            return View();
        }

        public IActionResult DicTree()
        {
            return View();
        }

        /// <summary>
        /// The id from the query string is handed to the view, which uses it to load an existing
        /// dictionary type.
        /// </summary>
        public IActionResult DicTypeAdd([FromQuery] string id)
        {
            ViewBag.id = id;
            return View();
        }

        public IActionResult Log()
        {
            return View();
        }

        public IActionResult LogView()
        {
            return View();
        }

        public IActionResult PwdUpdate()
        {
            return View();
        }

        public IActionResult SyncAppAdd([FromQuery] string id)
        {
            ViewBag.id = id;
            return View();
        }

        public IActionResult SyncAppList()
        {
            return View();
        }

        public IActionResult UserInfo()
        {
            return View();
        }


        /// <summary>
        /// The result is always wrapped in Ok, so anything the service reports inside its result
        /// still reaches the client as HTTP 200, and the caller must read the body to see what
        /// happened.
        /// </summary>
        [HttpPost]
        public IActionResult FetchDictypeList([FromBody] FetchDictypeListDto dto)
        {
            var p = _settingService.FetchDictypeList(dto);
            return Ok(p);
        }

        [HttpPost]
        public IActionResult FetchDicList([FromBody] FetchDicListDto dto)
        {
            var p = _settingService.FetchDicList(dto);
            return Ok(p);
        }

        /// <summary>
        /// This takes no parameters, so an empty POST body is enough to call it.
        /// </summary>
        [HttpPost]
        public IActionResult FetchDicTreeList()
        {
            var p = _settingService.FetchDicTreeList();
            return Ok(p);
        }

        [HttpPost]
        public IActionResult AddDictype([FromBody] AddDictypeDto dto)
        {
            var p = _settingService.AddDictype(dto);
            return Ok(p);
        }

        [HttpPost]
        public IActionResult FetchDictype([FromBody] FetchDictypeDto dto)
        {
            var p = _settingService.FetchDictype(dto);
            return Ok(p);
        }

        [HttpPost]
        public IActionResult AddDic([FromBody] AddDicDto dto)
        {
            var p = _settingService.AddDic(dto);
            return Ok(p);
        }

        [HttpPost]
        public IActionResult FetchDic([FromBody] FetchDicDto dto)
        {
            var p = _settingService.FetchDic(dto);
            return Ok(p);
        }

        [HttpPost]
        public IActionResult DelDictype([FromBody] DelDictypeDto dto)
        {
            var p = _settingService.DelDictype(dto);
            return Ok(p);
        }

        [HttpPost]
        public IActionResult DelDic([FromBody] DelDicDto dto)
        {
            var p = _settingService.DelDic(dto);
            return Ok(p);
        }

        /// <summary>
        /// Takes no body; which entries come back is decided entirely by the service.
        /// </summary>
        [HttpPost]
        public IActionResult FetchALLDic()
        {
            var p = _settingService.FetchALLDic();
            return Ok(p);
        }

        [HttpPost]
        public IActionResult FetchCurrUser()
        {
            var p = _settingService.FetchCurrUser();
            return Ok(p);
        }

        [HttpPost]
        public IActionResult UpdateCurrUser([FromBody] UpdateCurrUserDto dto)
        {
            var p = _settingService.UpdateCurrUser(dto);
            return Ok(p);
        }

        /// <summary>
        /// The DTO goes to the service untouched; the controller reads none of its fields.
        /// </summary>
        [HttpPost]
        public IActionResult UpdatePWD([FromBody] UpdatePWDDto dto)
        {
            var p = _settingService.UpdatePWD(dto);
            return Ok(p);
        }

        [HttpPost]
        public IActionResult FetchSyncappList([FromBody] FetchSyncappListDto dto)
        {
            var p = _settingService.FetchSyncappList(dto);
            return Ok(p);
        }

        [HttpPost]
        public IActionResult AddSyncApp([FromBody] AddSyncAppDto dto)
        {
            var p = _settingService.AddSyncApp(dto);
            return Ok(p);
        }
        [HttpPost]
        public IActionResult FetchSyncApp([FromBody] FetchSyncAppDto dto)
        {
            var p = _settingService.FetchSyncApp(dto);
            return Ok(p);
        }

        [HttpPost]
        public IActionResult DelSyncApp([FromBody] DelSyncAppDto dto)
        {
            var p = _settingService.DelSyncApp(dto);
            return Ok(p);
        }

        /// <summary>
        /// Any filtering or paging for the log list comes from the DTO and is applied by the
        /// service.
        /// </summary>
        [HttpPost]
        public IActionResult FetchLogList([FromBody] FetchLogListDto dto)
        {
            var p = _settingService.FetchLogList(dto);
            return Ok(p);
        }

        [HttpPost]
        public IActionResult FetchLog([FromBody] FetchLogDto dto)
        {
            var p = _settingService.FetchLog(dto);
            return Ok(p);
        }

        
    }
}
