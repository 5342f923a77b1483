/*
 * Implements account login and registration against the FDbcontext tables. Login hashes the
 * supplied password with Common.Md5, fetches the matching Org_user, rejects inactive users,
 * records login times, and writes a cookie identity through the current HttpContext; for
 * non-admins it also returns the first app code from the privilege service. Registration runs
 * ValidateRegister, inserts a placeholder department, inserts the user linked to it, and then
 * writes the new user id back onto the department. The same Md5 hashing at registration and login
 * is what lets a stored password be matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Business.Privilege;
using Business.UtilHelper;
using Fdb;
using Fdb.Model;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Model;

namespace Business.Home
{
    public class HomeService : IHomeService
    {
        private readonly FDbcontext _fDbContext;
        private readonly IPrivilegeService _privilegeService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IConfiguration _config;

        public HomeService(FDbcontext fDbContext, IPrivilegeService privilegeService, IHttpContextAccessor httpContextAccessor, IConfiguration config)
        {
            _fDbContext = fDbContext;
            _privilegeService = privilegeService;
            _httpContextAccessor = httpContextAccessor;
            _config = config;
        }

        #region 登录
        /// <summary>
        /// Returns a Result with Success, ErrorString, Obj set to the user id, and optionally Obj2
        /// set to an app code. Any exception is caught and turned into a failed Result.
        /// </summary>
        public async Task<Result> LoginAsync(LoginDto dto)
        {
            var user = new Org_user
            {
                LOGINNAME = dto.YHM,
                PASSWORD = dto.PWD
            };
            var result = new Result();
            try
            {
                // The password is hashed before the lookup because Register stores only the Md5
                // hash; the entity passed to Fetch carries just the login name and the hashed
                // password.
                user.PASSWORD = Common.Md5(user.PASSWORD);
                user = _fDbContext.Org_user.Fetch(user);
                if (user == null)
                {
                    result.Success = false;
                    result.ErrorString = "用户名或密码错误，请重新输入。";
                    return result;
                }
                // A STATUS of 0 blocks login; Register always sets STATUS to 1.
                if (user.STATUS == 0)
                {
                    result.Success = false;
                    result.ErrorString = "该用户名暂未激活";
                    return result;
                }
                result.Reserve = "";
                // The previous login time is moved into BEFORELOGINTIME before LASTLOGINTIME is
                // overwritten, so swapping these two lines would lose it.
                user.BEFORELOGINTIME = user.LASTLOGINTIME;
                user.LASTLOGINTIME = DateTime.Now;
                user.TOKEN = "";
                var r = _fDbContext.Org_user.Update(user);
                if (!r.Success)
                {
                    result.Success = false;
                    result.ErrorString = "更新用户状态失败！" + r.ResultString;
                    return result;
                }
                result.Success = true;
                // The id is converted with ToInt, and the ID claim below is built from this value,
                // so the claim and Obj always agree.
                result.Obj = user.ID.ToInt();

                #region 信息写入cookie
                var claims = new List<Claim>();
                //存储用户id，用户名
                claims.Add(new Claim("ID", result.Obj.ToString()));
                claims.Add(new Claim("name", dto.YHM));
                claims.Add(new Claim("password", user.PASSWORD));
                // SignInAsync needs a live HttpContext from the accessor, so this method only
                // works inside a request.
                var claimsIdentity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
                //登陆 添加进cookie
                await _httpContextAccessor.HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme,
                    new ClaimsPrincipal(claimsIdentity));
                #endregion

                // Admins get no Obj2. Every account created by Register has ISADMIN 1, so only
                // users whose flag is set another way reach the app lookup.
                if (user.ISADMIN != 1) //管理员不给指向项目
                {
                    var resources = _privilegeService.FetchAppList(user.ROLEIDS);
                    // If the role list yields no apps, Obj2 stays unset and login still succeeds.
                    if (resources.Count > 0)
                    {
                        result.Obj2 = resources.FirstOrDefault().CODE;
                    }
                }
            }
            catch (Exception e)
            {
                // The full exception text, stack trace included, is returned in ErrorString.
                result.Success = false;
                result.ErrorString = "发生错误：" + e.ToString();
                return result;
            }

            return result;
        }
        #endregion

        #region 注册
        /// <summary>
        /// The steps are ordered so that each insert can reuse the id generated by the one before
        /// it; a validation failure returns before anything is written.
        /// </summary>
        public Result Register(RegisterDto registerDto)
        {
            var user = new Org_user
            {
                LOGINNAME = registerDto.YHM,
                CNNAME = registerDto.NC,
                PASSWORD = registerDto.PWD,
                EMAIL = registerDto.EMAIL,
            };
            var pwd2 = registerDto.PWD2;
            var result = ValidateRegister(user, pwd2);
            if (!result.Success)
            {
                return result;
            }

            // Each registration gets its own department, named as a placeholder, with PID 0.
            var depart = new Org_depart
            {
                NAME = "未命名",
                PID = 0,
                GUID = Guid.NewGuid().ToString(),
                EDITTIME = DateTime.Now,
                ADDTIME = DateTime.Now,
            };
            var r = _fDbContext.Org_depart.Insert(depart);
            if (!r.Success)
            {
                result.Success = r.Success;
                result.ErrorString = r.ResultString;
                return result;
            }
            // Keeping the generated id on the department object lets the later Update target the
            // row just inserted.
            depart.ID = r.ID;
            user.DEPARTID = r.ID;
            user.GUID = Guid.NewGuid().ToString();
            user.PASSWORD = Common.Md5(user.PASSWORD);
            user.STATUS = 1;
            // Every self-registered user is created active and as an admin.
            user.ISADMIN = 1;
            user.ADDTIME = DateTime.Now;
            user.EDITTIME = DateTime.Now;
            r = _fDbContext.Org_user.Insert(user);
            if (r.Success)
            {
                depart.USERID = r.ID;
                r = _fDbContext.Org_depart.Update(depart);
            }
            // The returned status comes from the last operation that ran: the user insert if it
            // failed, otherwise the department update.
            result.Success = r.Success;
            result.ErrorString = r.ResultString;
            return result;
        }

        /// <summary>
        /// 测试注册字段
        /// </summary>
        /// <param name="user"></param>
        /// <param name="pwd2"></param>
        /// <returns></returns>
        private Result ValidateRegister(Org_user user, string pwd2)
        {
            // Checks run in a fixed order and stop at the first failure: login name, nickname,
            // password, email. Each field is checked for presence, then length, then format, and
            // the two uniqueness checks query the database.
            var result = new Result();

            #region 用户名
            if (string.IsNullOrEmpty(user.LOGINNAME))
            {
                result.ErrorString = "请输入用户名！";
                result.Success = false;
                return result;
            }
            if (user.LOGINNAME.Length > 20)
            {
                result.ErrorString = "用户名不得超过20个字符！";
                result.Success = false;
                return result;
            }
            // Allows only ASCII letters, digits and underscore; the same pattern is reused for the
            // password at 496.
            Regex re = new Regex(@"^[A-Za-z0-9_]+$");
            if (!re.IsMatch(user.LOGINNAME))
            {
                result.ErrorString = "用户名必须是字母，数字和下划线！";
                result.Success = false;
                return result;
            }
            var model = _fDbContext.Org_user.Fetch(new Org_user { LOGINNAME = user.LOGINNAME });
            if (model != null)
            {
                result.ErrorString = "用户名已存在！";
                result.Success = false;
                return result;
            }
            #endregion

            #region 昵称
            if (string.IsNullOrEmpty(user.CNNAME))
            {
                result.ErrorString = "请输入昵称！";
                result.Success = false;
                return result;
            }
            if (user.CNNAME.Length > 20)
            {
                result.ErrorString = "昵称不得超过20个字符！";
                result.Success = false;
                return result;
            }
            #endregion

            #region 密码
            if (string.IsNullOrEmpty(user.PASSWORD))
            {
                result.ErrorString = "请输入密码！";
                result.Success = false;
                return result;
            }
            // Length must be 6 to 10 inclusive, so "abc12" (5) fails while "abc_123" (7) passes.
            if (user.PASSWORD.Length < 6 || user.PASSWORD.Length > 10)
            {
                result.ErrorString = "密码必须在6到10个字符之间！";
                result.Success = false;
                return result;
            }
            if (!re.IsMatch(user.PASSWORD))
            {
                result.ErrorString = "密码必须是字母，数字和下划线！";
                result.Success = false;
                return result;
            }
            // Equals is an ordinal, case-sensitive comparison, and the check runs before hashing.
            if (!user.PASSWORD.Equals(pwd2))
            {
                result.ErrorString = "两次密码输入不一致！";
                result.Success = false;
                return result;
            }
            #endregion

            #region 邮箱
            if (string.IsNullOrEmpty(user.EMAIL))
            {
                result.ErrorString = "请输入邮箱！";
                result.Success = false;
                return result;
            }
            if (user.EMAIL.Length > 50)
            {
                result.ErrorString = "邮箱不得超过50个字符！";
                result.Success = false;
                return result;
            }
            re = new Regex(@"\w{1,}@\w{1,}\.\w{1,}");
            if (!re.IsMatch(user.EMAIL))
            {
                result.ErrorString = "邮箱格式不正确！";
                result.Success = false;
                return result;
            }
            // Email uniqueness is checked only after all format checks have passed, so invalid
            // input never queries the database for it.
            model = _fDbContext.Org_user.Fetch(new Org_user { EMAIL = user.EMAIL });
            if (model != null)
            {
                result.ErrorString = "邮箱已存在！";
                result.Success = false;
                return result;
            }
            #endregion
            result.Success = true;
            return result;
        }
        #endregion
    }
}
