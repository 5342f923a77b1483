namespace Model;

/// <summary>
/// 外部系统响应：Status 0成功 -1失败，Sign为Data的MD5
/// </summary>
public class SyncResponseBase
{
    public int Status { get; set; }

    public string Message { get; set; }

    public string Data { get; set; }

    public string Sign { get; set; }
}
