/*
 * An authenticated MVC controller for app pages and their Ajax calls. Page actions copy incoming
 * values into ViewBag and render the view named after the action. The POST actions read JSON
 * bodies, fill request DTOs and pass them to IAppService. Each POST action returns the service's
 * Result wrapped in 200 OK. The three actions taking a dynamic body also pass the raw JsonElement,
 * so the service sees the whole request alongside the named fields.
 */
using System.Collections;
using System.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Model;
using Business.UtilHelper;

namespace Business.App;

/// <summary>
/// Applied at class level, so every action here, Ajax endpoints included, needs a signed-in user.
/// </summary>
[Authorize]
public class AppController:Controller
{
    /// <summary>
    /// Only Manage reads the context directly; the other actions reach data through the service.
    /// </summary>
    private readonly FDbcontext _fDbContext;
    private readonly IAppService _appService;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public AppController(FDbcontext fDbContext,IAppService appService,IHttpContextAccessor httpContextAccessor)
    {
        _fDbContext = fDbContext;
        _appService = appService;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Only three_navid is pinned to the query string; the other parameters use default binding,
    /// which also checks form fields and route values. Any value not supplied reaches the view as
    /// null.
    /// </summary>
    public IActionResult Add([FromQuery] string three_navid,string rptid,string id,string frptid,string fid) 
    {
        ViewBag.three_navid = three_navid;
        ViewBag.rptid = rptid;
        ViewBag.id = id;
        ViewBag.frptid = frptid;
        ViewBag.fid = fid;
        return View();
    }
    /// <summary>
    /// Same pattern as Add, adding onekey_audit for the view.
    /// </summary>
    public IActionResult Audit([FromQuery] string three_navid,string rptid,string id,string onekey_audit) 
    {
        ViewBag.three_navid = three_navid;
        ViewBag.rptid = rptid;
        ViewBag.id = id;
        ViewBag.onekey_audit = onekey_audit;
        return View();
    }
    public IActionResult DataList([FromQuery] string three_navid,string rptid,string frptid,string fid) 
    {
        ViewBag.three_navid = three_navid;
        ViewBag.rptid = rptid;
        ViewBag.frptid = frptid;
        ViewBag.fid = fid;
        return View();
    }
    public IActionResult Import()
    {
        return View();
    }
    /// <summary>
    /// Fetch is given an example record with RESOURCETYPE 1 and CODE set to id.
    /// </summary>
    public IActionResult Manage(string id)
    {
        // 根据代码找到对应的应用
            Org_resource app = _fDbContext.Org_resource.Fetch(new Org_resource { RESOURCETYPE = 1,CODE = id });
            // When nothing matches, a blank record stands in so that reading app.ID cannot throw;
            // the view then gets that blank record's default ID.
            if(app == null)  app = new Org_resource();
            ViewBag.appid = app.ID;
        return View();
    }
    public IActionResult Portal(string appid)
    {
        ViewBag.appid = appid;
        return View();
    }
    public IActionResult Report([FromQuery] string three_navid,string rptid) 
    {
        ViewBag.three_navid = three_navid;
        ViewBag.rptid = rptid;
        return View();
    }
    public IActionResult DataView([FromQuery] string three_navid,string rptid,string id) 
    {
        ViewBag.three_navid = three_navid;
        ViewBag.rptid = rptid;
        ViewBag.id = id;
        return View();
    }
#region Ajax
    [HttpPost]
    public IActionResult FetchAppNAVList([FromBody] FetchAppNAVListDto dto)
    {
        // The response is 200 OK whatever the Result holds, so callers must inspect the Result for
        // the outcome.
        Result<NAV> result = _appService.FetchAppNAVList(dto); 
        return Ok(result);      
    }
    [HttpPost]
    public IActionResult FetchDataList([FromBody] dynamic dto)
    {
        // This cast works because System.Text.Json binds a dynamic body as a JsonElement.
        System.Text.Json.JsonElement data = dto;
        FetchDataListDto fetchDataListDto = new FetchDataListDto();
        // Each known field is copied from the body by its upper-case property name.
        fetchDataListDto.PAGEINDEX = Common.GetJsonElementValue(data, "PAGEINDEX"); 
        fetchDataListDto.FRPTID = Common.GetJsonElementValue(data, "FRPTID"); 
        fetchDataListDto.FID = Common.GetJsonElementValue(data, "FID"); 
        fetchDataListDto.RPTID = Common.GetJsonElementValue(data, "RPTID"); 
        fetchDataListDto.TABLEID = Common.GetJsonElementValue(data, "TABLEID");
        fetchDataListDto.THREENAVID = Common.GetJsonElementValue(data, "THREENAVID"); 
        fetchDataListDto.SHOWINBOX = Common.GetJsonElementValue(data, "SHOWINBOX"); 
        fetchDataListDto.KEYWORD = Common.GetJsonElementValue(data, "KEYWORD"); 
        fetchDataListDto.ORDERBY = Common.GetJsonElementValue(data, "ORDERBY"); 
        fetchDataListDto.ORDERTYPE = Common.GetJsonElementValue(data, "ORDERTYPE"); 
        fetchDataListDto.EXPORT = Common.GetJsonElementValue(data, "EXPORT"); 



        // The raw element goes along with the DTO, so the service can also read properties the DTO
        // does not copy.
        Result<ArrayList> result = _appService.FetchDataList(fetchDataListDto,data); 
        return Ok(result);      
    }
    [HttpPost]
    public IActionResult FetchData([FromBody] FetchDataDto dto)
    {
        Result<FormField> result = _appService.FetchData(dto); 
        return Ok(result);      
    }
    [HttpPost]
    public IActionResult AddData([FromBody] dynamic dto)
    {
        System.Text.Json.JsonElement data = dto;
        AddDataDto addDataDto = new AddDataDto();
        // Only ID, RPTID and THREENAVID are copied here; every other submitted value travels only
        // in the raw element.
        addDataDto.ID = Common.GetJsonElementValue(data, "ID"); 
        addDataDto.RPTID = Common.GetJsonElementValue(data, "RPTID"); 
        addDataDto.THREENAVID = Common.GetJsonElementValue(data, "THREENAVID"); 

        Result<int> result = _appService.AddData(addDataDto,data); 
        return Ok(result);      
    }
    [HttpPost]
    public IActionResult Statistic([FromBody] dynamic dto)
    {
        System.Text.Json.JsonElement data = dto;
        StatisticDto statisticDto = new StatisticDto();
        // PREVIEW is read like RPTID; everything else in the body reaches the service only through
        // data.
        statisticDto.RPTID = Common.GetJsonElementValue(data, "RPTID"); 
        statisticDto.PREVIEW = Common.GetJsonElementValue(data, "PREVIEW"); 

        Result<ArrayList> result = _appService.Statistic(statisticDto,data); 
        return Ok(result);      
    }
  

    #endregion
}
