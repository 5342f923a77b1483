namespace Model;

/// <summary>
/// 表单报表结构类型（Rpt_reportstructure.TYPE）
/// </summary>
public enum EstructureType
{
    /// <summary>
    /// These numbers are the stored TYPE values, gaps included; renumbering a member would stop it
    /// matching rows already saved.
    /// </summary>
    FIELD = 6,
    TAB = 7,
    INFORM = 9
}

/// <summary>
/// 表单报表要素编码（Rpt_reportelement.ELEMENTNAME）
/// </summary>
public enum Eelementype
{
    /// <summary>
    /// Unnumbered, so only the member names carry meaning here.
    /// </summary>
    HBDZD,
    HKJBXXS,
    HSZBQY,
    HGSEXP,
    IBQYMC,
    ISORT,
    JCLBXZ,
    JSZBQY
}

/// <summary>
/// 表单控件类型（要素HKJBXXS的值）
/// </summary>
public enum EcontrolType
{
    TXTFILE = 4,
    IMGFILE = 5,
    关系 = 7,
    部门下拉多选 = 9
}

/// <summary>
/// 统计报表要素编码
/// </summary>
public enum E_Rpt_ElementName
{
    CBTMC,
    CJSFS,
    CJSEXP,
    CSORT,
    LBTMC,
    LLYSJB,
    LFZZD,
    LFZZ,
    MLYSJB,
    MFZZD,
    MFZZ,
    MDDDGXB,
    MFZFS,
    OHZFS,
    OHZZD
}

/// <summary>
/// 统计报表结构类型（Rpt_reportstructure.TYPE）
/// </summary>
public enum E_Rpt_StructureType
{
    JSL = 3,
    CJSL = 10,
    FZ = 11,
    HZ = 13
}

/// <summary>
/// 字段类型（Tbl_field.TYPE）
/// </summary>
public enum E_TableFieldType
{
    /// <summary>
    /// Same value 4 on Tbl_field.TYPE as EFormType.DateTime; keep the two in step.
    /// </summary>
    UncommonMonth = 4
}

/// <summary>
/// 资源类型（Org_resource.RESOURCETYPE）：1应用 2目录 3菜单 4按钮
/// </summary>
public enum RESOURCETYPE
{
    APP = 1,
    CATALOGTWO = 2,
    CATEGORYTOTHREE = 3
}

/// <summary>
/// 按钮操作类型（Org_resource.ACTIONTYPE）
/// </summary>
public enum ACTIONTYPE
{
    MODIRY = 2,
    AUDIT = 5
}

/// <summary>
/// 报表类型（Rpt_report.TYPE）：1表单 2列表 4统计
/// </summary>
public enum FWReportType
{
    Form = 1,
    List = 2
}

/// <summary>
/// 表单字段类型（Tbl_field.TYPE）
/// </summary>
public enum EFormType
{
    DateTime = 4
}
