/*
 * Serializable tree node whose every property reads and writes its private backing field directly,
 * with no checks or side effects.
 */
namespace Model;

[Serializable]
public class fTreeNode
{
    /// <summary>
    /// Ids, Type, ParentType and Sortno default to 0 until set.
    /// </summary>
    private long _ID;

    /// <summary>
    /// Name, Icon and More start as empty strings rather than null, so reading them before
    /// assignment gives text that is safe to concatenate.
    /// </summary>
    private string _Name = string.Empty;
    private string _Icon = string.Empty;

    private int _Type;

    /// <summary>
    /// IsOpen and Checked are strings defaulting to "false", not booleans, so consumers compare
    /// text and any casing other than "false" or "true" is passed on as is.
    /// </summary>
    private string _IsOpen = "false";
    private string _Checked = "false";
    private string _More = string.Empty;
    private int _ParentType;
    private int _Sortno;
    private long _BizID;
    private long _PID;

    public long Id
    {
        get => _ID;
        set => _ID = value;
    }

    public long BizID
    {
        get => _BizID;
        set => _BizID = value;
    }

    public long PID
    {
        get => _PID;
        set => _PID = value;
    }


    public string Name
    {
        get => _Name;
        set => _Name = value;
    }

    public string Icon
    {
        get => _Icon;
        set => _Icon = value;
    }

    public int Type
    {
        get => _Type;
        set => _Type = value;
    }

    public int ParentType
    {
        get => _ParentType;
        set => _ParentType = value;
    }

    public int Sortno
    {
        get => _Sortno;
        set => _Sortno = value;
    }

    public string IsOpen
    {
        get => _IsOpen;
        set => _IsOpen = value;
    }

    public string Checked
    {
        get => _Checked;
        set => _Checked = value;
    }

    public string More
    {
        get => _More;
        set => _More = value;
    }
}
