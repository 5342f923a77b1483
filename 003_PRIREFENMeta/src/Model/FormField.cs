namespace Model;

/// <summary>
/// The CONTROLTYPE codes listed below are not checked here; FTABLEID and DICTYPEID read 0 and KEYS
/// null when unset.
/// </summary>
public class FormField
{
    //编码
    public string FIELDCODE { get; set; }

    //名称
    public string FIELDNAME { get; set; }

    //模板设计器，选中所属表
    public int FTABLEID { get; set; }

    //(1:主键 2:下拉框 3:数据字典,5:复选框,6:复选组合,7:简单的树型,8:复杂的树型,9:单选按钮,10:单选组合,11:多行文本,12:多行富文本,13:日期控件,14:附件,15:文字串,16:引用控件,17:文本框,18:视图,19:组织树,20扩展控件,21:条形码)
    public int CONTROLTYPE { get; set; }

    //扩展控件绑定的 json
    public string EXP { get; set; }

    /// <summary>
    /// 业务数据占位符
    /// </summary>
    public string FIELDVALUE { get; set; }

    //CONTROLTYPE=2下拉框  绑定字典
    public int DICTYPEID { get; set; }

    //CONTROLTYPE=35数据来源为 模型   (1:新增2:修改3:查看4:打印)sql语句包含这4个参数！
    public List<Key> KEYS { get; set; }

    //绑定表单的tabindex
    public int TABPAGEID { get; set; }

    //不为空
    public bool REQUIRED { get; set; }

    //排序号
    public int SORT { get; set; }
}
