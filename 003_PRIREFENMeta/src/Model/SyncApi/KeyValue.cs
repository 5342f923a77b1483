/*
 * One Key/Val string pair; both stay null until set.
 */
namespace Model;

public class KeyValue
{
    public string Key { get; set; }

    public string Val { get; set; }
}
