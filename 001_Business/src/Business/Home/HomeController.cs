/*
 * Serves the account pages and endpoints: login and registration views, their JSON POST
 * counterparts, two authenticated pages and logout. Login and registration work is delegated to
 * IHomeService, which issues the authentication cookie on a successful login; this controller only
 * removes it again on logout.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Business.Flow;
using Business.Privilege;
using Fdb;
using Fdb.Model;
using IPlugin;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Model;
using MySql.Data.MySqlClient;

namespace Business.Home
{
    /// <summary>
    /// No class-level Authorize, so login, register, about and logout are reachable anonymously;
    /// only Manage and Portal carry the attribute.
    /// </summary>
    public class HomeController : Controller
    {
        private readonly IHomeService _homeService;
        public HomeController(IHomeService homeService)
        {
            _homeService = homeService;
        }

        #region 登录
        /// <summary>
        /// The GET overload; the POST Login below shares the name and is selected by HttpPost.
        /// showRegSuccess is passed through to the view unchanged.
        /// </summary>
        public IActionResult Login([FromQuery] string showRegSuccess)
        {
            ViewBag.ShowRegSuccess = showRegSuccess;
            return View();
        }
        #endregion

        #region 注册
        public IActionResult Register()
        {
            return View();
        }
        #endregion

        #region 关于
        public IActionResult About()
        {
            return View();
        }
        #endregion

        #region 个人中心
        [Authorize]
        public IActionResult Manage()
        {

            return View();
        }
        #endregion

        #region 系统
        [Authorize]
        public IActionResult Portal()
        {
            return View();
        }
        #endregion

        #region 登录接口
        [HttpPost]
        public IActionResult Login([FromBody] LoginDto dto)
        {
            // Blocks until the asynchronous login finishes, so any sign-in cookie has been set on
            // the response before Ok is returned.
            var result = _homeService.LoginAsync(dto).Result;
            return Ok(result);
        }
        #endregion

        #region 注册接口
        [HttpPost]
        public IActionResult Register([FromBody] RegisterDto dto)
        {
            var result = _homeService.Register(dto);
            return Ok(result);
        }
        #endregion

        #region 登出接口
        /// <summary>
        /// Removes the cookie-scheme sign-in, then redirects to the GET Login page.
        /// </summary>
        public async Task<IActionResult> Logout()
        {
            await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            return RedirectToAction("Login", "Home");
        }
        #endregion
    }
}
