/*
 * Builds the title and result definitions of a cross report from stored report configuration. Each
 * Fetch_ method that takes a structure id loads all element rows of that structure node. It copies
 * selected values into a title object, matching each element by its name against the name of an
 * E_Rpt_ElementName member. The list methods load a report's structure rows of one type and call
 * the single fetch once per row, so each row costs one more element query. The tree walkers read
 * the in-memory All_Structure_List of a Cross_Report, and BuildCalcuTitle appends keys for
 * calculated titles under keys already in that report's X or Y title list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.UtilHelper;
using System.Data;
using Model;
using Fdb;

namespace Business.Report
{
    public partial class ReportService : IReportService
    {
        #region 横纵表头

        /// <summary>
        /// Reads the name, source table, group field and group values of one structure node; a
        /// missing element leaves the default of the new JH_TITLE in place.
        /// </summary>
        public JH_TITLE Fetch_JH_TITLE(int structureid)
        {
            var jh_title = new JH_TITLE();
            jh_title.ID = structureid;

            #region 栏目名称
            // Loaded once and searched in memory for each setting; if several elements share a
            // name, only the first one returned is used.
            var elementlist = _fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement
            {
                STRUCTUREID = structureid
            });
            var l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.LBTMC.ToString());
            // NAME is copied even when the stored value is empty, unlike the settings below, which
            // skip empty values.
            if (l != null) jh_title.NAME = l.ELEMENTVALUE;
            #endregion
            #region 栏目数据源
            l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.LLYSJB.ToString());
            if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
            {
                // Convert.ToInt32 throws FormatException on a non-numeric value, so a bad stored
                // value fails the whole fetch.
                jh_title.FROM_TABLEID = Convert.ToInt32(l.ELEMENTVALUE);
            }
            #endregion
            #region 栏目字段组(有多个)
            l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.LFZZD.ToString());
            if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
            {
                if (!string.IsNullOrEmpty(l.ELEMENTVALUE))
                {
                    jh_title.GROUP_FIELDID = Convert.ToInt32(l.ELEMENTVALUE);
                }
            }
            #endregion
            #region 栏目组值(有多个,字符串逗号分开)
            l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.LFZZ.ToString());
            if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
            {
                // Kept as the raw comma-separated string; it is not split here.
                jh_title.GROUP_VALS = l.ELEMENTVALUE;
            }
            #endregion

            return jh_title;
        }

        /// <summary>
        /// Returns one FH_TITLE per FZ structure row of the report, in the order the query returns
        /// the rows.
        /// </summary>
        public List<FH_TITLE> Fetch_FH_TITLE_List(int rptid)
        {
            var fh_title_list = new List<FH_TITLE>();

            var leaf_list = _fDbContext.Rpt_reportstructure.FetchList(new Rpt_reportstructure
            {
                REPORTID = rptid,
                TYPE = (int)E_Rpt_StructureType.FZ
            });

            foreach (var leaf in leaf_list)
            {
                var fh_title = Fetch_FH_TITLE(leaf.ID.ToInt());

                fh_title_list.Add(fh_title);
            }
            return fh_title_list;
        }

        public FH_TITLE Fetch_FH_TITLE(int structureid)
        {
            var fh_title = new FH_TITLE();
            fh_title.ID = structureid;
            // Starts as an empty Tbl_field rather than null, so the type check near the end still
            // runs when no group field is configured.
            var fh_hztj_field = new Tbl_field();

            var elementlist = _fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement
            {
                STRUCTUREID = structureid
            });

            #region 分组计算字段
            var l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.MFZZD.ToString());
            if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
            {
                if (!string.IsNullOrEmpty(l.ELEMENTVALUE))
                {
                    fh_title.GROUP_FIELDID = l.ELEMENTVALUE.ToInt();
                }
            }
            #endregion
            #region 分组计算值
            l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.MFZZ.ToString());
            if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
            {
                fh_title.GROUP_VALS = l.ELEMENTVALUE;
            }
            // Group values are filled from the field's dictionary only when none were configured,
            // so configured values take precedence.
            if (fh_title.GROUP_FIELDID > 0)
            {
                fh_hztj_field = _fDbContext.Tbl_field.Fetch(fh_title.GROUP_FIELDID);
                if (fh_hztj_field != null)
                {
                    if (string.IsNullOrEmpty(fh_title.GROUP_VALS) && fh_hztj_field.DICTYPEID > 0)
                    {
                        // Codes are taken in ascending code order and joined with commas, e.g.
                        // dictionary codes 01, 02, 03 give GROUP_VALS "01,02,03"; an empty
                        // dictionary leaves GROUP_VALS empty.
                        var dicList = _fDbContext.Sz_dic.FetchList("select * from Sz_dic where typeid=" + fh_hztj_field.DICTYPEID.ToString() + " order by code asc");
                        fh_title.GROUP_VALS = string.Empty;
                        foreach (var dic in dicList)
                        {
                            // A comma is added only once GROUP_VALS already holds text, so the
                            // list has no leading comma.
                            if (!string.IsNullOrEmpty(fh_title.GROUP_VALS))
                            {
                                fh_title.GROUP_VALS += ",";
                            }
                            fh_title.GROUP_VALS += dic.CODE;
                        }
                    }
                }
            }
            #endregion

            #region 分组明细表
            l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.MLYSJB.ToString());
            if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
            {
                fh_title.FROM_TABLEID = l.ELEMENTVALUE.ToInt();
            }
            #endregion
            #region 明细表--样品表 相关联字段
            l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.MDDDGXB.ToString());
            if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
            {
                fh_title.RELATION_TABLEID = l.ELEMENTVALUE.ToInt();
            }
            #endregion
            // The time grouping mode is read only when the group field's type is UncommonMonth;
            // for other fields GROUP_TYPE keeps its default.
            if (fh_hztj_field != null && fh_hztj_field.TYPE == (int)E_TableFieldType.UncommonMonth)
            {
                #region 时间分组方式
                l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.MFZFS.ToString());
                if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
                {
                    fh_title.GROUP_TYPE = l.ELEMENTVALUE.ToInt();
                }
                #endregion
            }
            return fh_title;
        }

        /// <summary>
        /// Returns one SUM_ELEM per HZ structure row, each also carrying that row's PID.
        /// </summary>
        public List<SUM_ELEM> Fetch_SUM_ELEM_List(int rptid)
        {
            var sum_elem_list = new List<SUM_ELEM>();

            var leaf_list = _fDbContext.Rpt_reportstructure.FetchList(new Rpt_reportstructure
            {
                REPORTID = rptid,
                TYPE = (int)E_Rpt_StructureType.HZ
            });

            foreach (var leaf in leaf_list)
            {
                var sum_elem = Fetch_SUM_ELEM(leaf.ID.ToInt(), leaf.PID.ToInt());

                sum_elem_list.Add(sum_elem);
            }
            return sum_elem_list;
        }

        /// <summary>
        /// Reads the result item type and its field; p_structureid is stored as given and is not
        /// checked against the node.
        /// </summary>
        public SUM_ELEM Fetch_SUM_ELEM(int structureid, int p_structureid)
        {
            var sum_elem = new SUM_ELEM();
            sum_elem.ID = structureid;
            sum_elem.PID = p_structureid;

            var elementlist = _fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement
            {
                STRUCTUREID = structureid
            });

            #region 结果项类型
            var l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.OHZFS.ToString());
            if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
            {
                sum_elem.TYPE = l.ELEMENTVALUE.ToInt();
            }
            #endregion
            #region 结果项类型的对应的结果字段
            l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.OHZZD.ToString());
            if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
            {
                sum_elem.FIELDID = l.ELEMENTVALUE.ToInt();
            }
            #endregion

            return sum_elem;
        }

        /// <summary>
        /// Returns one CALCU_TITLE per JSL structure row of the report.
        /// </summary>
        public List<CALCU_TITLE> Fetch_CALCU_TITLE_List(int rptid)
        {
            var calcu_title_list = new List<CALCU_TITLE>();

            var leaf_list = _fDbContext.Rpt_reportstructure.FetchList(new Rpt_reportstructure
            {
                REPORTID = rptid,
                TYPE = (int)E_Rpt_StructureType.JSL
            });

            foreach (var leaf in leaf_list)
            {
                var calcu_title = Fetch_CALCU_TITLE(leaf.ID.ToInt());

                calcu_title_list.Add(calcu_title);
            }
            return calcu_title_list;
        }

        /// <summary>
        /// Reads name, formula type, expression and sort order; as in Fetch_JH_TITLE, the name is
        /// copied even when empty, while the other settings need a non-empty value.
        /// </summary>
        public CALCU_TITLE Fetch_CALCU_TITLE(int structureid)
        {
            var calcu_title = new CALCU_TITLE();
            calcu_title.ID = structureid;

            var elementlist = _fDbContext.Rpt_reportelement.FetchList(new Rpt_reportelement
            {
                STRUCTUREID = structureid
            });

            #region 计算栏目名称
            var l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.CBTMC.ToString());
            if (l != null)
            {
                calcu_title.NAME = l.ELEMENTVALUE;
            }
            #endregion
            #region 计算式类型
            l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.CJSFS.ToString());
            if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
            {
                calcu_title.TYPE = l.ELEMENTVALUE.ToInt();
            }
            #endregion
            #region 计算式表达式
            l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.CJSEXP.ToString());
            if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
            {
                calcu_title.EXP = l.ELEMENTVALUE;
            }
            #endregion
            #region 计算列序号
            l = elementlist.FirstOrDefault(p => p.ELEMENTNAME == E_Rpt_ElementName.CSORT.ToString());
            if (l != null && !string.IsNullOrEmpty(l.ELEMENTVALUE))
            {
                calcu_title.SORT = l.ELEMENTVALUE.ToInt();
            }
            #endregion

            return calcu_title;
        }

        /// <summary>
        /// Collects, depth first, the lowest title nodes under pid among CJSL, JSL and FZ nodes. A
        /// node with no child of those types is added; otherwise the walk descends into it. For
        /// example, if A under pid has children B and C with no title children of their own, the
        /// result is [B, C] and A itself is left out.
        /// </summary>
        public List<Rpt_reportstructure> Fetch_Leaf_Title_List(Cross_Report cross_report, int pid, int x_or_y)
        {
            var cjsl_list = new List<Rpt_reportstructure>();

            foreach (var child_structure in cross_report.All_Structure_List.Where(p => p.PID == pid &&
            (p.TYPE == (int)E_Rpt_StructureType.CJSL ||
            p.TYPE == (int)E_Rpt_StructureType.JSL ||
            p.TYPE == (int)E_Rpt_StructureType.FZ)).ToList())
            {
                // Scans the whole structure list for every child, so the cost grows with nodes
                // times children; a PID chain that loops back to itself would recurse until the
                // stack overflows.
                if (cross_report.All_Structure_List.Count(p => p.PID == child_structure.ID.ToInt() && (p.TYPE == (int)E_Rpt_StructureType.CJSL ||
            p.TYPE == (int)E_Rpt_StructureType.JSL ||
            p.TYPE == (int)E_Rpt_StructureType.FZ)) == 0)//没有下级标题
                {
                    cjsl_list.Add(child_structure);
                }
                else
                {
                    foreach (var item in Fetch_Leaf_Title_List(cross_report, child_structure.ID.ToInt(), x_or_y))
                    {
                        cjsl_list.Add(item);
                    }
                }

            }
            return cjsl_list;
        }


        //获取自动 层叠式结构项
        public List<Rpt_reportstructure> Fetch_Structure_Title_List(Cross_Report cross_report, int pid, int x_or_y)
        {
            // Walks CJSL and FZ nodes under pid in pre-order, adding each node before its
            // descendants. JSL nodes are skipped together with everything below them, e.g. A with
            // child B gives [A, B].
            var structure_list = new List<Rpt_reportstructure>();

            foreach (var child_structure in cross_report.All_Structure_List.Where(p => p.PID == pid && (p.TYPE == (int)E_Rpt_StructureType.CJSL || p.TYPE == (int)E_Rpt_StructureType.FZ)).ToList())
            {
                structure_list.Add(child_structure);

                foreach (var item in Fetch_Structure_Title_List(cross_report, child_structure.ID.ToInt(), x_or_y))
                {
                    structure_list.Add(item);
                }
            }
            return structure_list;
        }



        /// <summary>
        /// Adds keys for calculated titles to the X list when x_or_y is 1, and to the Y list for
        /// any other value. Each calculated title's ID is expected to match a node in
        /// All_Structure_List, because the parent id is read from that node.
        /// </summary>
        public void BuildCalcuTitle(Cross_Report cross_report, int x_or_y)
        {
            var title_list = x_or_y == 1 ? cross_report.X_Title_List : cross_report.Y_Title_List;
            foreach (var calcu_title in cross_report.Calcu_Title_List)
            {
                var rpt_Reportstructure = cross_report.All_Structure_List.FirstOrDefault(p => p.ID == calcu_title.ID.ToInt());//计算项结构节点

                if (x_or_y == 1)
                {

                    // On the X axis the key is added once, and only if some existing key already
                    // has the calculated node's parent id as its PCode.
                    if (title_list.Where(p => p.PCode == rpt_Reportstructure.PID.ToInt().ToString()).ToList().Count > 0)
                    {
                        Key key = new Key();
                        key.Name = calcu_title.NAME;
                        key.Code = calcu_title.ID.ToInt().ToString();//也可以放structureid
                        key.PCode = rpt_Reportstructure.PID.ToInt().ToString();//该结构父ID
                        // Fixed type string for X-axis calculated keys; the Y branch builds the
                        // middle number from the parent key instead.
                        key.Type = "calcu#1#0";
                        key.Reserve1 = calcu_title.ID.ToInt();
                        key.Reserve2 = "";
                        title_list.Add(key);
                    }
                }
                else
                {
                    // On the Y axis one key is added under every existing key whose Code equals
                    // the parent id. ToList takes a snapshot first, so adding to title_list inside
                    // the loop does not break the enumeration.
                    foreach (var parent_Key in title_list.Where(p => p.Code == rpt_Reportstructure.PID.ToInt().ToString()).ToList())
                    {
                        Key key = new Key();
                        key.Name = calcu_title.NAME;
                        // The parent code is prefixed, e.g. parent Code "12" and calculated id 30
                        // give Code "12_30" with PCode "12".
                        key.Code = parent_Key.Code + "_" + calcu_title.ID.ToInt().ToString();//也可以放structureid
                        key.PCode = parent_Key.Code;//该结构父ID
                        // The middle number is one more than the parent's Type converted with
                        // ToInt.
                        key.Type = "calcu#" + ((parent_Key.Type.ToInt() + 1).ToString()) + "#0";
                        key.Reserve1 = calcu_title.ID.ToInt();
                        key.Reserve2 = "";
                        title_list.Add(key);
                    }
                }
            }
        }
        #endregion





    }
}
