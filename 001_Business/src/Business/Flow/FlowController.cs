/*
 * Exposes the workflow module over MVC: GET actions render pages for the flow tree, flow list,
 * flow editor, node list and node editor, and POST actions accept JSON bodies for the flow and
 * node records, the flow-chart data and the submit, cancel and handle operations. Every POST
 * action hands its DTO to the injected IFlowService unchanged and returns the service's result as
 * a 200 response. The controller holds no state of its own beyond that service reference, so all
 * rules and persistence live in the service.
 */
using Business.UtilHelper;
using Fdb;
using Model;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Business.Flow
{
    /// <summary>
    /// Applied at class level, so every action here, page or data endpoint, requires an
    /// authenticated user.
    /// </summary>
    [Authorize]
    public class FlowController : Controller
    {
        /// <summary>
        /// The only dependency; every data endpoint forwards to it.
        /// </summary>
        private readonly IFlowService _flowService;
        public FlowController(IFlowService flowService)
        {
            _flowService = flowService;
        }

        /// <summary>
        /// Page actions return their view with no model; the page loads its data afterwards through
        /// the POST endpoints below.
        /// </summary>
        public IActionResult AppFlowTree()
        {
            return View();
        }

        /// <summary>
        /// Only id is explicitly bound from the query string; appid uses default binding. Both
        /// reach the view through ViewBag, so a missing value arrives there as null.
        /// </summary>
        public IActionResult FlowAdd([FromQuery] string id, string appid)
        {
            ViewBag.id = id;
            ViewBag.appid = appid;
            return View();
        }
        public IActionResult FlowList()
        {
            return View();
        }

        /// <summary>
        /// The node editor gets the node id and the parent flow id the same way, through ViewBag.
        /// </summary>
        public IActionResult NodeAdd([FromQuery] string id, string pid)
        {
            ViewBag.id = id;
            ViewBag.pid = pid;
            return View();
        }

        /// <summary>
        /// The node list is scoped to one flow, whose id the page reads from ViewBag.pid.
        /// </summary>
        public IActionResult NodeList([FromQuery] string pid)
        {
            ViewBag.pid = pid;
            return View();
        }
        #region 流程表

        #region 列表
        /// <summary>
        /// Data endpoints read the DTO from the JSON body and never inspect the service result, so
        /// any failure the service reports still goes out with status 200 inside the body.
        /// </summary>
        [HttpPost]
        public IActionResult FetchFlowList([FromBody] FetchFlowListDto dto)
        {
            var result = _flowService.FetchFlowList(dto);

            return Ok(result);
        }
        #endregion
        #region 树
        [HttpPost]
        public IActionResult FetchAppFlowTree()
        {
            var result = _flowService.FetchAppFlowTree();

            return Ok(result);
        }
        #endregion

        #region 添加
        [HttpPost]
        public IActionResult AddFlow([FromBody] AddFlowDto dto)
        {
            var result = _flowService.AddFlow(dto);

            return Ok(result);
        }
        #endregion
        #region 查询单个
        [HttpPost]
        public IActionResult FetchFlow([FromBody] FetchFlowDto dto)
        {
            var result = _flowService.FetchFlow(dto);

            return Ok(result);
        }
        #endregion

        #region 删除
        [HttpPost]
        public IActionResult DelFlow([FromBody] DelFlowDto dto)
        {
            var result = _flowService.DelFlow(dto);

            return Ok(result);
        }
        #endregion
        #endregion

        #region 流程明细表

        #region 列表
        [HttpPost]
        public IActionResult FetchFlowNodeList([FromBody] FetchFlowNodeListDto dto)
        {
            var result = _flowService.FetchFlowNodeList(dto);

            return Ok(result);
        }
        #endregion

        #region 添加
        [HttpPost]
        public IActionResult AddFlowNode([FromBody] AddFlowNodeDto dto)
        {
            var result = _flowService.AddFlowNode(dto);

            return Ok(result);
        }
        #endregion
        #region 查询单个
        [HttpPost]
        public IActionResult FetchFlowNode([FromBody] FetchFlowNodeDto dto)
        {
            var result = _flowService.FetchFlowNode(dto);

            return Ok(result);
        }
        #endregion

        #region 删除
        [HttpPost]
        public IActionResult DelFlowNode([FromBody] DelFlowNodeDto dto)
        {
            var result = _flowService.DelFlowNode(dto);

            return Ok(result);
        }
        #endregion
        #region 流程图数据
        /// <summary>
        /// Supplies the data the page draws as a flow chart; the shape of that data is defined by
        /// the service.
        /// </summary>
        [HttpPost]
        public IActionResult FetchFlowChartDS([FromBody] FetchFlowChartDSDto dto)
        {
            var result = _flowService.FetchFlowChartDS(dto);

            return Ok(result);
        }
        #endregion
        #endregion
        #region 流程操作
        #region 发起流程
        /// <summary>
        /// Submit, Cancel and Handle drive a flow instance through its steps; ordering and state
        /// checks, if any, are the service's responsibility.
        /// </summary>
        [HttpPost]
        public IActionResult Submit([FromBody] FlowSubmitDto dto)
        {
            var result = _flowService.Submit(dto);

            return Ok(result);
        }
        #endregion

        #region 撤销流程
        [HttpPost]
        public IActionResult Cancel([FromBody] FlowCancelDto dto)
        {
            var result = _flowService.Cancel(dto);

            return Ok(result);
        }
        #endregion

        #region 流程处理
        [HttpPost]
        public IActionResult Handle([FromBody] FlowHandleDto dto)
        {
            var result = _flowService.Handle(dto);

            return Ok(result);
        }
        #endregion
        #endregion
    }
}
