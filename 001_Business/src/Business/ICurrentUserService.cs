/*
 * Supplies the signed-in user's ID, name, role IDs, admin flag and department.
 */
using Model;

namespace Business
{
    public interface ICurrentUserService
    {
        int GetCurrentUserID();
        string GetCurrentUserName();
        string GetCurrentUserRoleIDS();
        bool IsAdmin();
        Org_depart GetCurrentDepart();
    }
}
