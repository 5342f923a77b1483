/*
 * Exposes the sync API over HTTP POST. The JSON body is bound to SyncRequestBase and passed to
 * ISyncApiService.Dispatch. The response is returned with HTTP 200 OK, so failures show only in
 * its Status and Message.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Model;
using System.Text.Json;

namespace Business.SyncApi
{
    public class SyncApiController : ControllerBase
    {
        private readonly FDbcontext _fDbContext;
        private readonly ISyncApiService _syncApiService;
        private readonly Depart.IDepartService _departService;
        private readonly Report.IReportService _reportService;
        public SyncApiController(FDbcontext fDbContext
            , ISyncApiService syncApiService
            , Depart.IDepartService departService
            , Report.IReportService reportService)
        {
            _fDbContext = fDbContext;
            _syncApiService = syncApiService;
            _departService = departService;
            _reportService = reportService;
        }
        

        [HttpPost]
        public IActionResult Dispatch([FromBody] SyncRequestBase dto)
        {
            // Request checks and app authorization all happen inside Dispatch; this action adds
            // none of its own.
            SyncResponseBase result = _syncApiService.Dispatch(dto);
            return Ok(result);
        }
        
    }
}
