/*
 * The contract for organisation management: departments as a tree and as a list, with add, fetch
 * and delete. It also has helpers that walk a department list by parent ID and level or build a
 * department's full name, and users with add, list, delete, fetch and a combined department-user
 * tree.
 */
using Model;

namespace Business.Depart
{
    public interface IDepartService
    {
        Result<fTreeNode> FetchDepartTree(FetchDepartTreeDto dto);
        Result<Org_depart> FetchDepartList(FetchDepartListDto dto);
        Result<int> AddDepart(AddDepartDto dto);
        string FetchDepartFullName(Org_depart orgDepart);
        List<Org_depart> FetchParentDepartList(List<Org_depart> departList, int pid);
        Result<Org_depart> FetchDepart(FetchDepartDto dto);
        Result DelDepart(DelDepartDto dto);
        List<Org_depart> FetchDepartListByLevel(List<Org_depart> departlist, int pid, int targetLevel, int currentLevel);
        Result<int> AddUser(AddUserDto dto);
        Result<Org_user> FetchUserList(FetchUserListDto dto);
        Result DelUser(DelUserDto dto);
        Result<fTreeNode> FetchDepartUserList(FetchDepartUserListDto dto);
        Result<Org_user> FetchUser(FetchUserDto dto);
    }
}
