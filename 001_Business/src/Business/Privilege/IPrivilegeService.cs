/*
 * The contract for permissions: applications, resources and roles with list, fetch, add and
 * delete, plus portal objects. It includes ResourceIsPermit, which the navigation menu relies on.
 * FetchAppList takes an optional role ID string that defaults to empty. Two methods return strings
 * for data and department scope filters.
 */
using Microsoft.AspNetCore.Mvc;
using Model;

namespace Business.Privilege
{
    public interface IPrivilegeService
    {
        Result<Org_resource> FetchApplicationList(FetchApplicationListDto dto);
        public List<Org_resource> FetchResourceChildNodeList(long pid, List<Org_resource> orgResourceList, List<Org_resource> childList);
        Result<fTreeNode> FetchResourceList(FetchResourceListDto dto);
        Result<int> AddResource(AddResourceDto dto);
        Result<Org_resource> FetchResource(FetchResourceDto dto);
        Result DelResource(DelResourceDto dto);
        Result<Org_role> FetchRoleList(FetchRoleListDto dto);
        Result<int> AddRole(AddRoleDto dto);
        Result<Org_role_ex> FetchRole(FetchRoleDto dto);
        Result DelRole(DelRoleDto dto);
        Result<PORTAL_OBJ> FetchPortalOBJ();
        Result<PORTAL_OBJ> FetchPortalOBJApp(FetchPortalOBJAppDto dto);
        List<Org_resource> FetchAppList(string roleIDS = "");
        Result<Org_resource> ResourceIsPermit(ResourceIsPermitDto dto);
        List<Org_resource> FetchAllResource();
        string GetDataScopeWhere();
        string GetDeptScopeWhere();
    }
}
