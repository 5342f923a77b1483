/*
 * Plain data holder: an integer ID and five string properties, with no logic or validation.
 */
namespace Model;

/// <summary>
/// 挂载按钮
/// </summary>
public class MountButton
{
    public int ID { get; set; }

    public string RGZANMC { get; set; }

    public string RMBYSXH { get; set; }

    public string RMBWJMC { get; set; }

    public string RMBID { get; set; }

    public string RFUNNAME { get; set; }
}
