/*
 * Serves the privilege administration pages and their JSON endpoints for applications, resources
 * and roles. Page actions copy query values into ViewBag and render the matching view. Each POST
 * action binds a JSON body to a DTO, hands it to the privilege service and returns whatever the
 * service produces inside a 200 response. The controller keeps no state beyond its injected
 * services, so endpoints can be called in any order.
 */
using Business.Setting;
using IPlugin;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Model;
using MySql.Data.MySqlClient;
using System.Data.Common;
using System.Text.Json;

namespace Business.Privilege;

/// <summary>
/// Applies to every action below, so pages and POST endpoints alike require an authenticated user.
/// </summary>
[Authorize]
public class PrivilegeController : Controller
{

    private readonly FDbcontext _fDbContext;
    private readonly IPrivilegeService _privilegeService;
    private readonly ISettingService _settingService;


    public PrivilegeController(FDbcontext fDbContext, IPrivilegeService privilegeService, ISettingService settingService)
    {
        _fDbContext = fDbContext;
        _privilegeService = privilegeService;
        _settingService = settingService;
    }

    public IActionResult AppList()
    {
        return View();
    }

    /// <summary>
    /// Only id carries [FromQuery]. pid and restype fall back to default model binding, which also
    /// reads the query string, so all three reach the view as raw strings, null when absent.
    /// </summary>
    public IActionResult PrivilegeAdd([FromQuery] string id, string pid, string restype)
    {
        ViewBag.id = id;
        ViewBag.pid = pid;
        ViewBag.restype = restype;
        return View();
    }

    public IActionResult PrivilegeTree([FromQuery] string appid)
    {
        ViewBag.appid = appid;
        return View();
    }


    /// <summary>
    /// appid is bound the same way as pid in PrivilegeAdd, by default model binding rather than an
    /// explicit [FromQuery].
    /// </summary>
    public IActionResult RoleAdd([FromQuery] string id, string appid)
    {
        ViewBag.id = id;
        ViewBag.appid = appid;
        return View();
    }

    public IActionResult RoleList()
    {
        return View();
    }



    #region 后台接口
    /// <summary>
    /// Every endpoint in this region wraps the service result in Ok, so failures reported by the
    /// service still arrive as HTTP 200 and callers must inspect the payload.
    /// </summary>
    [HttpPost]
    public IActionResult FetchApplicationList([FromBody] FetchApplicationListDto dto)
    {
        var m = _privilegeService.FetchApplicationList(dto);
        return Ok(m);
    }



    [HttpPost]
    public IActionResult FetchResourceList([FromBody] FetchResourceListDto dto)
    {
        var m = _privilegeService.FetchResourceList(dto);
        return Ok(m);
    }


    [HttpPost]
    public IActionResult AddResource([FromBody] AddResourceDto dto)
    {
        var m = _privilegeService.AddResource(dto);
        return Ok(m);
    }



    [HttpPost]
    public IActionResult FetchResource([FromBody] FetchResourceDto dto)
    {

        var m = _privilegeService.FetchResource(dto);
        return Ok(m);
    }



    [HttpPost]
    public IActionResult DelResource([FromBody] DelResourceDto dto)
    {

        var m = _privilegeService.DelResource(dto);
        return Ok(m);
    }


    [HttpPost]
    public IActionResult FetchRoleList([FromBody] FetchRoleListDto dto)
    {
        var m = _privilegeService.FetchRoleList(dto);
        return Ok(m);
    }

    [HttpPost]
    public IActionResult AddRole([FromBody] AddRoleDto dto)
    {
        var m = _privilegeService.AddRole(dto);
        return Ok(m);
    }




    [HttpPost]
    public IActionResult FetchRole([FromBody] FetchRoleDto dto)
    {
        var m = _privilegeService.FetchRole(dto);
        return Ok(m);
    }



    [HttpPost]
    public IActionResult DelRole([FromBody] DelRoleDto dto)
    {
        var m = _privilegeService.DelRole(dto);
        return Ok(m);
    }





    /// <summary>
    /// Takes no body, unlike its siblings, so it can be posted with an empty request.
    /// </summary>
    [HttpPost]
    public IActionResult FetchPortalOBJ()
    {
        var m = _privilegeService.FetchPortalOBJ();
        return Ok(m);
    }




    [HttpPost]
    public IActionResult FetchPortalOBJApp([FromBody] FetchPortalOBJAppDto dto)
    {
        var m = _privilegeService.FetchPortalOBJApp(dto);
        return Ok(m);
    }





    [HttpPost]
    public IActionResult ResourceIsPermit([FromBody] ResourceIsPermitDto dto)
    {
        var m = _privilegeService.ResourceIsPermit(dto);
        return Ok(m);
    }



    #endregion




}
