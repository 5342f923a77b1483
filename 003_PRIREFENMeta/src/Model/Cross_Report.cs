/*
 * Carries the working state of a cross report: the source records, the where clause with its
 * NHashtable, the X and Y roots with their leaf and key lists, the title, sum, calculation and
 * region lists, and the resulting DataTable.
 */
using System.Data;
using Fdb.Model;

namespace Model;

public class Cross_Report
{
    public Rpt_report Rpt_Report { get; set; }

    public Tbl_table Tbl_Table { get; set; }

    public string WhereClause { get; set; }

    public NHashtable WhereHashtable { get; set; }

    public Rpt_reportstructure X_Root { get; set; }

    public Rpt_reportstructure Y_Root { get; set; }

    public List<Rpt_reportstructure> All_Structure_List { get; set; }

    public List<JH_TITLE> Jh_Title_List { get; set; }

    public List<FH_TITLE> Fh_Title_List { get; set; }

    public List<SUM_ELEM> Sum_Elem_List { get; set; }

    public List<CALCU_TITLE> Calcu_Title_List { get; set; }

    public List<Rpt_reportstructure> X_Leaf_Title_List { get; set; }

    public List<Rpt_reportstructure> Y_Leaf_Title_List { get; set; }

    public List<Key> X_Title_List { get; set; }

    public List<Key> Y_Title_List { get; set; }

    public List<Key> TempKeyList { get; set; }

    public List<REGION_DS> Region_Ds_List { get; set; }

    public DataTable DataSource { get; set; }

    /// <summary>
    /// 构造函数
    /// </summary>
    public Cross_Report()
    {
        TempKeyList = new List<Key>();
    }
}
