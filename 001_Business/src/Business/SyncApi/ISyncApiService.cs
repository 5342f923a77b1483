using Model;

namespace Business.SyncApi
{
    /// <summary>
    /// 提示: 这个服务负责对接外部系统接口
    /// </summary>
    public interface ISyncApiService
    {
        /// <summary>
        /// 请求调度
        /// </summary>
        /// <param name="dto">请求基类</param>
        /// <returns>响应基类</returns>
        SyncResponseBase Dispatch(SyncRequestBase dto);
    }
}
