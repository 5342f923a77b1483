namespace Model;

/// <summary>
/// 分片文件
/// </summary>
public class PieceFile
{
    public int Index { get; set; }

    public string FileName { get; set; }
}
