/*
 * Exposes the attachment endpoints. Each upload, merge, delete and chunk action turns the request
 * into a DTO, or passes it through, hands it to IAffixService and returns the result object in a
 * 200 response. Because of that, failures show up only in the fields of the returned object.
 * Download reads the record itself and streams the stored file from the Affix/file folder under
 * the web root.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Model;

namespace Business.Affix
{
    public class AffixController : Controller
    {
        private readonly FDbcontext _fDbContext;
        private readonly IAffixService _affixService;
        private readonly IWebHostEnvironment _webHostEnvironment;

        public AffixController(FDbcontext fDbContext, 
                                IAffixService affixService, IWebHostEnvironment webHostEnvironment)
        {
            _fDbContext = fDbContext;
            _affixService = affixService;
            _webHostEnvironment = webHostEnvironment;
        }

        /// <summary>
        /// Returns a fixed greeting with success true and does nothing with the posted body.
        /// </summary>
        [HttpPost]
        public IActionResult HelloWorld([FromBody] object dto)
        {
            var r = new { success = true, data = "你好，世界！" };
            return Ok(r);
        }
        public IActionResult Login()
        {
            ViewBag.VER = 1;
            return View("Login");
        }


        /// <summary>
        /// Builds the DTO by hand from the form fields issmall and affixguid. It also passes the
        /// whole form on, because the service reads the files from it.
        /// </summary>
        [HttpPost]
        public IActionResult Upload([FromForm] IFormCollection formCollection)
        {
            UploadDto dto = new UploadDto();
            dto.issmall = formCollection["issmall"];
            dto.affixguid = formCollection["affixguid"];
            FileURL r = _affixService.Upload(dto, formCollection);
            return Ok(r);
        }

        [HttpPost]
        public IActionResult UploadOK([FromBody] UploadOKDto dto)
        {
            FileURL r = _affixService.UploadOK(dto);
            return Ok(r);
        }

        [HttpPost]
        public IActionResult DelFile([FromBody] DelFileDto dto)
        {
            Result r = _affixService.DelFile(dto);
            return Ok(r);
        }

        [HttpPost]
        public IActionResult UploadFile([FromForm] UploadFileDto dto, IFormFile file)
        {
            Result<FileURL> r = _affixService.UploadFile(dto, file);
            return Ok(r);
        }

        #region Download
        /// <summary>
        /// Requires an authenticated user. The record is found by its GUID, then CanReadAffix must
        /// find a record with the same stored name for the current user. A missing record, a failed
        /// check or a missing file on disk all give 404.
        /// </summary>
        [Authorize]
        public IActionResult Download([FromQuery] string fileGuid)
        {
            Ot_Affix ot_affix = _fDbContext.Ot_Affix.Fetch(new Ot_Affix { GUID = fileGuid });
            if (ot_affix == null || !_affixService.CanReadAffix(ot_affix.CURNAME))
            {
                return NotFound();
            }
            string fileFullName = Path.Combine(_webHostEnvironment.WebRootPath, "Affix", "file", ot_affix.CURNAME);
            if (!System.IO.File.Exists(fileFullName))
            {
                return NotFound();
            }
            // The file is stored under CURNAME, but the browser is offered ORINAME, the name it
            // had when uploaded.
            return PhysicalFile(fileFullName, "application/octet-stream", ot_affix.ORINAME);
        }
        #endregion

    }
}
