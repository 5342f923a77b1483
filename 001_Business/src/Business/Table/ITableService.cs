using Microsoft.AspNetCore.Mvc;
using Model;
using System.Collections.Generic;

namespace Business.Table
{
    /// <summary>
    /// Every member except GET_RelationTable_List returns a Result wrapper. The table controller
    /// passes each DTO straight through, so any checks on the inputs belong in the implementation.
    /// </summary>
    public interface ITableService
    {
        #region 数据表相关

        /// <summary>
        /// 获取数据表列表
        /// </summary>
        /// <param name="dto">获取数据表列表参数</param>
        /// <returns>数据表对象扩展类集合、关键字表</returns>
        Result<Tbl_table_Ex> FetchTableList(FetchTableListDto dto);

        /// <summary>
        /// 获取应用数据表树结构
        /// </summary>
        /// <param name="dto">获取应用数据表树结构参数</param>
        /// <returns>树节点</returns>
        Result<fTreeNode> FetchAppTblTree(FetchAppTblTreeDto dto);


        /// <summary>
        /// 添加数据表
        /// </summary>
        /// <param name="dto">添加数据表参数</param>
        /// <returns>添加影响行数</returns>
        Result<int> AddTable(AddTableDto dto);

        /// <summary>
        /// 查看数据表
        /// </summary>
        /// <param name="dto">查看数据表参数</param>
        /// <returns>数据表扩展结果</returns>
        Result<Tbl_table> FetchTable([FromBody] FetchTableDto dto);

        /// <summary>
        /// 删除数据表
        /// </summary>
        /// <param name="dto">删除数据表参数</param>
        /// <returns>删除影响行数</returns>
        Result DelTable(DelTableDto dto);


        /// <summary>
        /// 获取字段列表
        /// </summary>
        /// <param name="dto">获取字段列表参数</param>
        /// <returns>字段扩展类集合、关键字表</returns>
        Result<Tbl_field> FetchFieldList(FetchFieldListDto dto);

        /// <summary>
        /// 添加字段
        /// </summary>
        /// <param name="dto">添加字段参数</param>
        /// <returns>添加影响行数</returns>
        Result<int> AddField(AddFieldDto dto);

        /// <summary>
        /// 查看字段
        /// </summary>
        /// <param name="dto">查看字段参数</param>
        /// <returns>字段扩展对象</returns>
        Result<Tbl_field> FetchField(FetchFieldDto dto);


        /// <summary>
        /// 删除字段
        /// </summary>
        /// <param name="dto">删除字段参数</param>
        /// <returns>删除影响行数</returns>
        Result DelField(DelFieldDto dto);

        /// <summary>
        /// Unlike the other members, this returns a bare list of ints, not a Result. The parents
        /// argument is optional, and the controller never passes it, so it stays null there.
        /// </summary>
        List<int> GET_RelationTable_List(int tblid, List<int> parents = null);

        #endregion 数据表相关
    }
}
