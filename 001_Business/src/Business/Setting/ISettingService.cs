using Model;
namespace Business.Setting
{
    /// <summary>
    /// Contract for dictionary, current-user, sync-app and access-log settings. Adds return
    /// Result&lt;int&gt;, while deletes and UpdatePWD return a plain Result. Only FetchDic(string
    /// dictype, string diccode) returns Sz_dic directly, without a Result. Business code calling it
    /// gets the object itself, not a Result to check.
    /// </summary>
    public interface ISettingService
    {
        #region 字典相关

        #region 字典分类

        /// <summary>
        /// 获取字典类型列表
        /// </summary>
        /// <param name="dto">获取字典类型标准</param>
        /// <returns>字典类型列表</returns>
        Result<Sz_dictype> FetchDictypeList(FetchDictypeListDto dto);

        /// <summary>
        /// 获取字典列表
        /// </summary>
        /// <param name="dto">获取字典列表标准</param>
        /// <returns>字典列表</returns>
        Result<Sz_dic> FetchDicList(FetchDicListDto dto);

        /// <summary>
        /// 获取字段树列表
        /// </summary>
        /// <returns>字段树列表</returns>
        Result<fTreeNode> FetchDicTreeList();

        /// <summary>
        /// 添加字典分类
        /// </summary>
        /// <param name="dto">添加字典分类标准</param>
        /// <returns>添加影响行数</returns>
        Result<int> AddDictype(AddDictypeDto dto);

        /// <summary>
        /// 根据id获取字典分类
        /// </summary>
        /// <param name="dto">查看字典分类标准</param>
        /// <returns>字典分类对象</returns>
        Result<Sz_dictype> FetchDictype(FetchDictypeDto dto);

        #endregion 字典分类

        #region 字典

        /// <summary>
        /// 添加字典
        /// </summary>
        /// <param name="dto">添加字典标准</param>
        /// <returns>添加影响行数</returns>
        Result<int> AddDic(AddDicDto dto);

        /// <summary>
        /// 根据id获取字典
        /// </summary>
        /// <param name="dto">查看字典标准</param>
        /// <returns>字典对象</returns>
        Result<Sz_dic> FetchDic(FetchDicDto dto);

        #endregion 字典

        #region 删除

        /// <summary>
        /// 删除字典分类
        /// </summary>
        /// <param name="dto">删除字典分类标准</param>
        /// <returns>删除影响行数</returns>
        Result DelDictype(DelDictypeDto dto);

        /// <summary>
        /// 删除字典
        /// </summary>
        /// <param name="dto">删除字典标准</param>
        /// <returns>删除影响行数</returns>
        Result DelDic(DelDicDto dto);

        #endregion 删除

        #region 业务所需

        /// <summary>
        /// 根据类型与编码获取字典对象
        /// </summary>
        /// <param name="dictype">字典类型</param>
        /// <param name="diccode">字典编码</param>
        /// <returns>字典对象</returns>
        Sz_dic FetchDic(string dictype, string diccode);

        #endregion 业务所需

        #endregion 字典相关

        #region 密钥相关

        /// <summary>
        /// 获取通用字典
        /// </summary>
        /// <returns></returns>
        Result<Key> FetchALLDic();

        #endregion 密钥相关

        #region 用户相关

        /// <summary>
        /// 获取当前用户
        /// </summary>
        /// <returns>当前用户对象</returns>
        Result<Org_user> FetchCurrUser();

        /// <summary>
        /// 更新当前用户
        /// </summary>
        /// <param name="dto">更新当前用户标准</param>
        /// <returns>更新影响行数</returns>
        Result<int> UpdateCurrUser(UpdateCurrUserDto dto);

        /// <summary>
        /// 修改当前用户密码
        /// </summary>
        /// <param name="dto">更新密码标准</param>
        /// <returns>更新影响行数与提示信息</returns>
        Result UpdatePWD(UpdatePWDDto dto);

        #endregion 用户相关

        #region 同步接口设置

        /// <summary>
        /// 获取第三方对接列表
        /// </summary>
        /// <param name="dto">获取第三方对接列表标准</param>
        /// <returns>第三方对接列表</returns>
        Result<Sz_syncapp> FetchSyncappList(FetchSyncappListDto dto);

        /// <summary>
        /// 添加第三方对接
        /// </summary>
        /// <param name="dto">添加第三方对接标准</param>
        /// <returns>添加影响行数</returns>
        Result<int> AddSyncApp(AddSyncAppDto dto);

        /// <summary>
        /// 获取第三方对接
        /// </summary>
        /// <param name="dto">获取第三方对接标准</param>
        /// <returns>第三方对接对象</returns>
        Result<Sz_syncapp> FetchSyncApp(FetchSyncAppDto dto);

        /// <summary>
        /// 删除第三方对接
        /// </summary>
        /// <param name="dto">删除第三方对接标准</param>
        /// <returns>删除影响行数</returns>
        Result DelSyncApp(DelSyncAppDto dto);

        #endregion 同步接口设置

        #region 日志相关

        /// <summary>
        /// 获取日志列表
        /// </summary>
        /// <param name="dto">获取日志列表参数</param>
        /// <returns>日志对象扩展类集合</returns>
        Result<Sz_accesslog_EX> FetchLogList(FetchLogListDto dto);

        /// <summary>
        /// 获取日志
        /// </summary>
        /// <param name="dto">获取日志参数</param>
        /// <returns>日志扩展对象</returns>
        Result<Sz_accesslog_EX> FetchLog(FetchLogDto dto);

        #endregion 日志相关
    }
}
