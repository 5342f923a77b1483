/*
 * Resolves the signed-in user from the "ID" claim of the current cookie identity and reads that
 * user's row through the shared FDbcontext. The row is read once and cached for the rest of the
 * request. Name, role IDs, admin flag and department are all derived from that cached row.
 */
using Business.UtilHelper;
using Microsoft.AspNetCore.Http;
using Model;

namespace Business
{
    /// <summary>
    /// 当前登录用户：cookie中的ID声明对应的Org_user
    /// </summary>
    public class CurrentUserService : ICurrentUserService
    {
        private readonly FDbcontext _fDbContext;
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Cached user row; stays null until CurrentUser first finds a positive ID.
        /// </summary>
        private Org_user _user;

        public CurrentUserService(FDbcontext fDbContext, IHttpContextAccessor httpContextAccessor)
        {
            _fDbContext = fDbContext;
            _httpContextAccessor = httpContextAccessor;
        }

        private Org_user CurrentUser
        {
            get
            {
                // An absent or non-numeric claim gives -1 through ConvertExt.ToInt, so no database
                // read happens for anonymous requests.
                if (_user == null && GetCurrentUserID() > 0)
                {
                    _user = _fDbContext.Org_user.Fetch(GetCurrentUserID());
                }
                // When nothing was cached, a fresh empty Org_user is returned, so callers never
                // see null; it is not stored, so the check repeats on the next access.
                return _user ?? new Org_user();
            }
        }

        public int GetCurrentUserID()
        {
            return ConvertExt.ToInt(_httpContextAccessor.HttpContext?.User.FindFirst("ID")?.Value);
        }

        public string GetCurrentUserName()
        {
            // Falls back to LOGINNAME when CNNAME is null or empty.
            return string.IsNullOrEmpty(CurrentUser.CNNAME) ? CurrentUser.LOGINNAME : CurrentUser.CNNAME;
        }

        public string GetCurrentUserRoleIDS()
        {
            return CurrentUser.ROLEIDS ?? string.Empty;
        }

        public bool IsAdmin()
        {
            // Only the exact value 1 counts as admin.
            return CurrentUser.ISADMIN == 1;
        }

        public Org_depart GetCurrentDepart()
        {
            // Converts DEPARTID with ToInt, which yields -1 when it is missing or not an integer.
            return _fDbContext.Org_depart.Fetch(CurrentUser.DEPARTID.ToInt());
        }
    }
}
