/*
 * Builds the tree of header keys for a cross report from its report structure rows, then enriches
 * that tree for querying and table layout. Fetch_Title_List walks All_Structure_List depth-first
 * from a root id and turns each CJSL or FZ child into one or more Key entries in
 * cross_report.TempKeyList. In those keys Code and PCode link children to parents, Type holds the
 * level, Reserve1 the structure id and Reserve2 a condition string. The other public methods work
 * on X_Title_List or Y_Title_List: BuildTitleDependency ANDs each title's condition with its
 * parent's, BuildTitleChildCount rewrites Type into "detail#level#leafCount" using GETChildCount,
 * and BuildYBranchNO and GETMaxLevel parse that rewritten Type, so they need it to have run first.
 * Fetch_GroupField and Fetch_FromTable resolve a structure's JH_TITLE or FH_TITLE settings to
 * field and table records, and Fetch_Y_GROUP_FIELDS uses the first of these while climbing toward
 * the root.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Business.Depart;
using Business.Privilege;
using Business.UtilHelper;
using Fdb;
using Model;

namespace Business.Report
{
    public partial class ReportService : IReportService
    {
        /**
         * fetch_Title_List 获取用于交叉报表的 List<Key>
         * @param
         *       root_structure_id 根结构id  
         *       level 层级,1级，2级，3级...
         */
        public void Fetch_Title_List(Cross_Report cross_report, int root_structure_id, int level)
        {
            // Only CJSL and FZ children of the root are turned into keys; structures of any other
            // type are skipped together with their whole subtree, because the recursion at the end
            // only descends from children handled here.
            foreach (var child_structure in cross_report.All_Structure_List.Where(p => p.PID == root_structure_id && (p.TYPE == (int)E_Rpt_StructureType.CJSL || p.TYPE == (int)E_Rpt_StructureType.FZ)).ToList())
            {
                // Keys for this child are collected first and added to TempKeyList only after its
                // branch finishes, just before recursing, so descendants can find them through
                // Reserve1 and PCode.
                List<Key> temp_keyList = new List<Key>();

                //聚合
                if (child_structure.TYPE == (int)E_Rpt_StructureType.CJSL)
                {
                    // Every CJSL structure must have a JH_TITLE with the same id; a missing one
                    // stops the whole build with an exception.
                    JH_TITLE jh_title = cross_report.Jh_Title_List.FirstOrDefault(p => p.ID == child_structure.ID.ToInt());
                    if (jh_title == null)
                    {
                        throw new Exception("未找到聚合标题 " + child_structure.ID.ToInt());
                    }
                    // A CJSL child always yields exactly one key, coded by its structure id and
                    // placed directly under the root. Reserve1 keeps the structure id so FZ
                    // children below can look up their parent's keys.
                    Key key = new Key();
                    key.Name = jh_title.NAME;
                    key.Code = child_structure.ID.ToInt().ToString();
                    key.PCode = root_structure_id.ToString();
                    key.Type = level.ToString();
                    key.Reserve1 = child_structure.ID.ToInt();

                    //按分组
                    Tbl_field refer_field = Fetch_GroupField(child_structure, cross_report);
                    if (refer_field != null)
                    {
                        if (refer_field.DICTYPEID > 0)
                        {
                            // For a dictionary-typed group field, entries of that dictionary type
                            // are loaded in code order, limited to GROUP_VALS when it is set; each
                            // value is wrapped in single quotes with embedded quotes doubled, so
                            // "01,02" becomes code in ('01','02').
                            foreach (Sz_dic dic in _fDbContext.Sz_dic.FetchList("select * from Sz_dic where typeid=" + refer_field.DICTYPEID + (string.IsNullOrEmpty(jh_title.GROUP_VALS) ? "" : " and code in ('" + string.Join("','", jh_title.GROUP_VALS.Split(',').Select(v => v.Replace("'", "''"))) + "')") + " order by code asc"))
                            {
                                // The conditions are OR-joined so the single key covers every
                                // selected code: field AREA with codes 01 and 02 gives AREA='01'
                                // OR AREA='02'.
                                if (!string.IsNullOrEmpty(key.Reserve2))
                                {
                                    key.Reserve2 += " OR ";
                                }
                                key.Reserve2 += refer_field.CODE + "='" + dic.CODE.Replace("'", "''") + "'";
                            }
                        }
                    }

                    temp_keyList.Add(key);
                }
                //复合
                else if (child_structure.TYPE == (int)E_Rpt_StructureType.FZ)
                {
                    // As with CJSL, an FZ structure without a matching FH_TITLE aborts the build.
                    FH_TITLE fh_title = cross_report.Fh_Title_List.FirstOrDefault(p => p.ID == child_structure.ID.ToInt());
                    if (fh_title == null)
                    {
                        throw new Exception("未找到复合标题 " + child_structure.ID.ToInt());
                    }
                    Tbl_table from_table = Fetch_FromTable(child_structure, cross_report);
                    Tbl_field refer_field = Fetch_GroupField(child_structure, cross_report);

                    // Dictionary, organisation-key and DateTime group fields each generate keys
                    // from their own value set; any other case, including no group field, builds
                    // keys from the rows of the source table.
                    if (refer_field != null && (refer_field.DICTYPEID > 0 || refer_field.ORGKEY == 1 || refer_field.TYPE == (int)EFormType.DateTime))
                    {
                        //参与分组字段是数据字典
                        if (refer_field != null && refer_field.DICTYPEID > 0)
                        {
                            // GROUP_VALS is turned into a quoted list and written back onto
                            // fh_title, the object held in cross_report.Fh_Title_List: "01,a'b"
                            // becomes "'01','a''b'", which the next query inserts as is.
                            if (!string.IsNullOrEmpty(fh_title.GROUP_VALS))
                            {
                                string newGroup_vals = string.Empty;
                                var vals = fh_title.GROUP_VALS.Split(',');
                                for (int i = 0; i < vals.Length; i++)
                                {
                                    var val = vals[i];
                                    if (!string.IsNullOrEmpty(newGroup_vals))
                                    {
                                        newGroup_vals += ",";
                                    }
                                    newGroup_vals += "'" + val.Replace("'", "''") + "'";
                                }
                                fh_title.GROUP_VALS = newGroup_vals;
                            }

                            var dics = _fDbContext.Sz_dic.FetchList("select * from Sz_dic where typeid=" + refer_field.DICTYPEID + (string.IsNullOrEmpty(fh_title.GROUP_VALS) ? "" : " and code in (" + fh_title.GROUP_VALS + ")") + " order by code asc");
                            // Parent keys are the ones generated for this child's parent
                            // structure, whose Reserve1 equals the child's PID. When there are
                            // none, a placeholder with the root id as Code makes the new keys hang
                            // directly under the root.
                            var parent_keyList = cross_report.TempKeyList.Where(p => p.Reserve1 == child_structure.PID).ToList();
                            if (parent_keyList.Count == 0)
                            {
                                parent_keyList.Add(new Key() { Code = root_structure_id.ToString() });
                            }
                            // Keys form a cross product: two parent keys and three dictionary
                            // entries give six keys. Each has Code "<structureId>_<dicCode>" and
                            // the parent key's Code as PCode.
                            foreach (Key key in parent_keyList)
                            {
                                foreach (Sz_dic dic in dics)
                                {
                                    Key temp_key = new Key();
                                    temp_key.Name = dic.NAME;
                                    temp_key.Code = child_structure.ID.ToInt().ToString() + "_" + dic.CODE;
                                    temp_key.PCode = key.Code;
                                    temp_key.Type = level.ToString();
                                    temp_key.Reserve1 = child_structure.ID.ToInt();
                                    // Only this level's equality is stored here; conditions of
                                    // parent titles are appended later by BuildTitleDependency.
                                    temp_key.Reserve2 = refer_field.CODE + "='" + dic.CODE.Replace("'", "''") + "'";
                                    temp_keyList.Add(temp_key);
                                }
                            }
                        }
                        //参与分组字段是单位
                        else if (refer_field.ORGKEY == 1)
                        {
                            // Departments with pid >= -1 and status > 0 are loaded in code order.
                            // In this branch GROUP_VALS is used unchanged as a comma-separated id
                            // list.
                            List<Org_depart> depart_list = _fDbContext.Org_depart.FetchList("select * from Org_depart where pid>=-1 and status>0" + (string.IsNullOrEmpty(fh_title.GROUP_VALS) ? "" : " and id in (" + fh_title.GROUP_VALS + ")") + " order by code asc");
                            List<Key> new_temp_keyList = new List<Key>();
                            if (depart_list.Count > 0)
                            {
                                // The smallest PID among the loaded departments is the starting
                                // parent passed, with level - 1 and 0, to FetchDepartListByLevel;
                                // each department it returns becomes one key.
                                int min_depart_pid = depart_list.Min(p => p.PID.ToInt());
                                List<Org_depart> root_depart_list = _departService.FetchDepartListByLevel(depart_list, min_depart_pid, level - 1, 0);
                                foreach (var root_depart in root_depart_list)
                                {
                                    Key key = new Key();
                                    key.Name = root_depart.NAME;
                                    key.Code = child_structure.ID.ToInt().ToString() + "_" + root_depart.ID;
                                    // Top-level departments (PID 0) sit under the bare root id,
                                    // others under "<root>_<PID>": with root 5, child structure 9
                                    // and department 12 whose PID is 3, Code is "9_12" and PCode
                                    // is "5_3".
                                    key.PCode = root_structure_id.ToString() + (root_depart.PID == 0 ? "" : "_" + root_depart.PID);
                                    key.Type = level.ToString();
                                    key.Reserve1 = child_structure.ID.ToInt();
                                    // Department ids are numeric, so this condition has no quotes,
                                    // unlike the dictionary conditions.
                                    key.Reserve2 = refer_field.CODE + "=" + root_depart.ID;
                                    new_temp_keyList.Add(key);
                                }
                            }
                            temp_keyList.AddRange(new_temp_keyList);
                        }
                        //参与分组字段是日期
                        else if (refer_field.TYPE == (int)EFormType.DateTime)
                        {
                            List<Key> new_temp_keyList = new List<Key>();
                            //按月分组
                            if(fh_title.GROUP_TYPE == 1){
                                for (int i = 1; i < 13; i++)
                                {
                                    Key key = new Key();
                                    key.Name = i + "月";
                                    key.Code = child_structure.ID.ToInt().ToString() + "_" + i;
                                    key.PCode = root_structure_id.ToString();
                                    key.Type = level.ToString();
                                    key.Reserve1 = child_structure.ID.ToInt();
                                    key.Reserve2 = "month_" + refer_field.CODE + "=" + i;
                                    new_temp_keyList.Add(key);
                                }
                            }
                            //按年分组
                            else{
                                // Any other GROUP_TYPE groups by year. The range is read from the
                                // report's main table cross_report.Tbl_Table, not from the title's
                                // source table.
                                object minYear = _fDbContext.FetchBaseDbLogic().FetchDataObject("select min(year(" + refer_field.CODE + ")) from " + cross_report.Tbl_Table.CODE);
                                object maxYear = _fDbContext.FetchBaseDbLogic().FetchDataObject("select max(year(" + refer_field.CODE + ")) from " + cross_report.Tbl_Table.CODE);
                                // A null or empty minimum, meaning no dated rows, produces no year
                                // keys. Otherwise one key is made per year, both ends included: a
                                // minimum of Y and a maximum of Y+2 give three keys.
                                if (minYear != null && !string.IsNullOrEmpty(minYear.ToString()))
                                {
                                    int minYear_int = Convert.ToInt32(minYear);
                                    int maxYear_int = Convert.ToInt32(maxYear);
                                    for (int i = minYear_int; i <= maxYear_int; i++)
                                    {
                                        Key key = new Key();
                                        key.Name = i + "年";
                                        key.Code = child_structure.ID.ToInt().ToString() + "_" + i;
                                        key.PCode = root_structure_id.ToString();
                                        key.Type = level.ToString();
                                        key.Reserve1 = child_structure.ID.ToInt();
                                        key.Reserve2 = "year_" + refer_field.CODE + "=" + i;
                                        new_temp_keyList.Add(key);
                                    }
                                }
                            }
                            temp_keyList.AddRange(new_temp_keyList);
                        }
                    }
                    else
                    {
                        string showfieldid = "";
                        // The source table must have at least one defined field. The label column
                        // is the field flagged ISDATANAME, or else the first field returned.
                        List<Tbl_field> from_tbl_field_list = _fDbContext.Tbl_field.FetchList(new Tbl_field() { TABLEID = from_table.ID.ToInt() });
                        if (from_tbl_field_list.Count == 0)
                        {
                            throw new Exception("复合标题对应的来源数据表未定义字段");
                        }
                        Tbl_field showfield = from_tbl_field_list.FirstOrDefault(p => p.ISDATANAME == 1);
                        //显示方式为 数据名称型，显示该字段
                        if (showfield != null)
                        {
                            showfieldid = showfield.CODE;
                        }
                        //否则找第一个字段
                        else
                        {
                            showfieldid = from_tbl_field_list.FirstOrDefault().CODE;
                        }

                        // The root structure is the parent structure of this child. It must exist,
                        // because its source table decides how rows are linked to parent keys.
                        Rpt_reportstructure proot_structure = cross_report.All_Structure_List.FirstOrDefault(p => p.ID == root_structure_id);
                        if (proot_structure == null)
                        {
                            throw new Exception("复合标题对应的父标题");
                        }
                        string parent_refer_fieldid = "";
                        string ly_refer_fieldid = "";
                        int byRelationTable = 0;
                        Tbl_table temp_tbl_table = new Tbl_table();
                        // If the parent structure has a source table, rows are linked through a
                        // field of this table referencing it (FTABLEID). Failing that, they are
                        // linked through the relation table in RELATION_TABLEID, which needs one
                        // field pointing at each table. Without a parent table, keys hang directly
                        // under the root.
                        Tbl_table ptable = Fetch_FromTable(proot_structure, cross_report);
                        if (ptable != null)
                        {
                            Tbl_field parent_refer_field = from_tbl_field_list.FirstOrDefault(p => p.FTABLEID == ptable.ID);
                            if (parent_refer_field == null)
                            {
                                temp_tbl_table = _fDbContext.Tbl_table.Fetch(fh_title.RELATION_TABLEID);
                                if(temp_tbl_table == null){
                                    throw new Exception("复合标题与父级复合标题未建立任何关联关系");
                                }
                                Tbl_field refer_field1 = _fDbContext.Tbl_field.Fetch(new Tbl_field(){TABLEID = temp_tbl_table.ID.ToInt(), FTABLEID = from_table.ID.ToInt()});
                                if(refer_field1 == null){
                                    throw new Exception("复合标题在关系表中未找到对应c字段");
                                }
                                Tbl_field refer_field2 = _fDbContext.Tbl_field.Fetch(new Tbl_field(){TABLEID = temp_tbl_table.ID.ToInt(), FTABLEID = ptable.ID.ToInt()});
                                if (refer_field2 == null)
                                {
                                    throw new Exception("复合标题在关系表中未找到对应p字段");
                                }
                                ly_refer_fieldid = refer_field1.CODE;
                                parent_refer_fieldid = refer_field2.CODE;
                                byRelationTable = 1;
                            }
                            else
                            {
                                parent_refer_fieldid = parent_refer_field.CODE;
                            }
                        }


                        string sql = string.Empty;
                        if (byRelationTable == 0)
                        {
                            // Direct case: ID, label and, when a parent link exists, the
                            // referencing column are read straight from the source table aliased
                            // t.
                            sql = "select t.ID," + "t." + showfieldid + (string.IsNullOrEmpty(parent_refer_fieldid) ? "" : ",t." + parent_refer_fieldid) + " from " + from_table.CODE + " t";
                        }
                        else
                        {
                            // Relation-table case: distinct relation rows m are joined to the
                            // child table t and the parent table p. Columns are aliased t_ID,
                            // t_<label> and p_ID so a child linked to several parents returns one
                            // row per parent.
                            sql = "select distinct t.ID as t_ID," + "t." + showfieldid + " as t_" + showfieldid + ",p.ID as p_ID from " + temp_tbl_table.CODE + "" +
                            " m left join " + from_table.CODE + " t on m." + ly_refer_fieldid + "=t.ID " +
                            " left join " + ptable.CODE + " p on m." + parent_refer_fieldid + "=p.ID";
                        }
                        // Both query forms join org_user on t.adduserid, so the source table needs
                        // that column, and both are restricted by the privilege service's
                        // data-scope condition.
                        sql += " left join org_user u on t.adduserid=u.id";
                        sql += " where " + _privilegeService.GetDataScopeWhere();
                        DataTable table = _fDbContext.FetchBaseDbLogic().FetchDataTable(sql);
                        foreach (DataRow dr in table.Rows)
                        {
                            Key key = new Key();
                            if (byRelationTable == 0)
                            {
                                // Codes match the parent level's format: with child structure 9,
                                // root 5, row ID 12 and parent column value 3, Code is "9_12" and
                                // PCode is "5_3", which is the Code given to row 3 of the parent
                                // structure.
                                key.Name = dr[showfieldid].ToString();
                                key.Code = child_structure.ID.ToInt().ToString() + "_" + dr["ID"]?.ToString();
                                key.PCode = root_structure_id.ToString() + (string.IsNullOrEmpty(parent_refer_fieldid) ? "" : "_" + dr[parent_refer_fieldid]?.ToString());
                                //reserve2 绑定参考字段和对应的值
                                if (refer_field != null)
                                {
                                    // refer_field can only be set here when it is not a
                                    // dictionary, organisation or date field; the condition then
                                    // equates it with the row ID.
                                    key.Reserve2 = refer_field.CODE + "=" + dr["ID"]?.ToString();
                                }
                                key.Type = level.ToString();
                                key.Reserve1 = child_structure.ID.ToInt();
                            }
                            else
                            {
                                key.Name = dr["t_" + showfieldid].ToString();
                                // The parent id is part of the code, so the same child row under
                                // two parents gets two distinct keys, for example "9_3_12" under
                                // PCode "5_3".
                                key.Code = child_structure.ID.ToInt() + "_" + dr["p_ID"]?.ToString() + "_" + dr["t_ID"]?.ToString();
                                key.PCode = root_structure_id.ToString() + "_" + dr["p_ID"]?.ToString();
                                //reserve2 绑定参考字段和对应的值
                                if (refer_field != null)
                                {
                                    key.Reserve2 = refer_field.CODE + "=" + dr["t_ID"]?.ToString();
                                }
                                key.Type = level.ToString();
                                key.Reserve1 = child_structure.ID.ToInt();
                            }
                            temp_keyList.Add(key);
                        }
                    }
                }

                // The keys from whichever branch ran are added to the report-wide list, where
                // later siblings and descendants can look them up.
                foreach (var key in temp_keyList)
                {
                    cross_report.TempKeyList.Add(key);
                }


                // Depth-first recursion with this child as the new root, one level deeper; the
                // loop ends when a structure has no CJSL or FZ children.
                Fetch_Title_List(cross_report, child_structure.ID.ToInt(), level + 1);


            }

        }

        /**
        * BuildTitleDependency 递归 生成每一行标题 内部判断条件 根据上层标题条件
        * @param rootcode 父级标题的编码
        * @param x_or_y 1 表示 行 0 表示 列
        * @return 
        */
        public void BuildTitleDependency(Cross_Report cross_report, string rootcode, int x_or_y)
        {
            List<Key> temp_title_list;
            // Only 1 selects X_Title_List; any other value selects Y_Title_List.
            if (x_or_y == 1)
            {
                temp_title_list = cross_report.X_Title_List;
            }
            else
            {
                temp_title_list = cross_report.Y_Title_List;
            }
            // Titles are handled top-down: a parent's Reserve2 already includes its ancestors'
            // conditions before its children read it. With grandparent A='1', parent B='2' and
            // child C=3, the child ends up with C=3 AND B='2' AND A='1'.
            foreach (var row_title in temp_title_list.Where(p => p.PCode == rootcode).ToList())
            {
                var parent_row_title = temp_title_list.FirstOrDefault(p => p.Code == row_title.PCode);
                //不包含自己本身的几何条件 判断
                if (parent_row_title != null && !string.IsNullOrEmpty(parent_row_title.Reserve2))
                {
                    // A title without its own condition simply inherits the parent's complete
                    // condition.
                    if (!string.IsNullOrEmpty(row_title.Reserve2))
                    {
                        row_title.Reserve2 += " AND ";
                    }
                    row_title.Reserve2 += parent_row_title.Reserve2;
                }
                BuildTitleDependency(cross_report, row_title.Code, x_or_y);
            }
        }

        /**
        * BuildTitleChildCount 递归 为每个标题生成子项统计个数 为了最后生成HTML Table 合并之用
        * @param rootcode 父级标题的编码
        * @param x_or_y 1 表示 行 0 表示 列
        * @return 
        */
        public void BuildTitleChildCount(Cross_Report cross_report, string rootcode, int x_or_y)
        {
            foreach (var row_title in (x_or_y == 1 ? cross_report.X_Title_List : cross_report.Y_Title_List).Where(p => p.PCode == rootcode).ToList())
            {
                // Titles whose Type contains "calcu" keep it. Every other title gets
                // "detail#<level>#<leaf count>", so level "2" above three leaves becomes
                // "detail#2#3" and a leaf gets count 0.
                if (row_title.Type.IndexOf("calcu") == -1)
                {
                    row_title.Type = "detail#" + row_title.Type + "#" + GETChildCount(cross_report, row_title.Code, x_or_y).ToString();
                }

                // Only titles reachable from the starting code through PCode links are rewritten;
                // unreachable titles keep their plain level string.
                BuildTitleChildCount(cross_report, row_title.Code, x_or_y);
            }
        }

        /**
        * GETChildCount 递归 行 列 项目的个数
        * @param rootcode 父级标题的编码
        * @param x_or_y 1 表示 行 0 表示 列
        * @return 返回的子项个数
        */
        public int GETChildCount(Cross_Report cross_report, string rootcode, int x_or_y)
        {
            int totalCount = 0;

            var x_or_y_list = x_or_y == 1 ? cross_report.X_Title_List : cross_report.Y_Title_List;
            // A child with no children of its own counts as one leaf; otherwise its leaf count is
            // added. Root children A (a leaf) and B (with leaves B1 and B2) give 3. A code with no
            // children returns 0.
            foreach (var row_title in x_or_y_list.Where(p => p.PCode == rootcode).ToList())
            {
                //查找是否有子标题 如果有统计子标题个数 +1
                if (x_or_y_list.Count(p => p.PCode == row_title.Code) == 0)
                {
                    totalCount += 1;
                }
                else
                {
                    totalCount += GETChildCount(cross_report, row_title.Code, x_or_y);
                }
            }

            return totalCount;


        }


        /**
        * 为Y轴标题 生成group by 组
        * @param rootcode 父级标题的编码
        * @param 组编号
        * @return 把组编号插入到 Reserve3
        */
        public void BuildYBranchNO(Cross_Report cross_report, string rootcode, ref int branchNO)
        {
            // Y titles are numbered depth-first in list order. Each title takes the current
            // number, and the number only advances after a leaf, so each leaf has its own number
            // and an inner title shares the number of its first leaf.
            foreach (var row_title in cross_report.Y_Title_List.Where(p => p.PCode == rootcode).ToList())
            {
                row_title.Reserve3 = branchNO;
                // Needs BuildTitleChildCount to have run, because the leaf count is read from the
                // third '#' part. Starting at 1, parent P with leaves L1 and L2 gives P=1, L1=1,
                // L2=2, and branchNO ends at 3.
                if (row_title.Type.Split('#')[2].Equals("0"))
                {
                    branchNO = branchNO + 1;
                }

                BuildYBranchNO(cross_report, row_title.Code, ref branchNO);
            }
        }

        //级别 x_or_y 1 表示 行 0 表示 列
        public int GETMaxLevel(Cross_Report cross_report, int x_or_y)
        {
            var temp_title_list = x_or_y == 1 ? cross_report.X_Title_List : cross_report.Y_Title_List;
            int max_level = 0;
            foreach (var title in temp_title_list)
            {
                // A Type with fewer than two '#' parts belongs to a title that
                // BuildTitleChildCount never reached, usually because its PCode chain does not
                // lead to the root, which is why the message points at the parent link.
                if (title.Type.Split('#').Length < 2)
                {
                    throw new Exception("GETMaxLevel-->请检查key：" + title.Name + "父级关联项是否正确选择！");
                }
                // The level is the second '#' part and must be numeric; an empty list returns 0.
                int tmpLevel = Convert.ToInt32(title.Type.Split('#')[1]);
                max_level = tmpLevel > max_level ? tmpLevel : max_level;
            }
            return max_level;
        }


        /*根据标题信息获取参与分组的字段*/
        public Tbl_field Fetch_GroupField(Rpt_reportstructure title, Cross_Report cross_report)
        {
            //聚合
            if (title.TYPE == (int)E_Rpt_StructureType.CJSL)
            {
                JH_TITLE jh_title = cross_report.Jh_Title_List.FirstOrDefault(p => p.ID == title.ID.ToInt());
                // A field is returned only if the title entry exists, GROUP_FIELDID is positive
                // and the record is found; every other case, including structure types other than
                // CJSL and FZ, returns null.
                if (jh_title != null && jh_title.GROUP_FIELDID > 0)
                {
                    Tbl_field group_field = _fDbContext.Tbl_field.Fetch(jh_title.GROUP_FIELDID.ToInt());
                    if (group_field != null)
                    {
                        return group_field;
                    }
                }
            }
            //复合
            else if (title.TYPE == (int)E_Rpt_StructureType.FZ)
            {
                FH_TITLE fh_title = cross_report.Fh_Title_List.FirstOrDefault(p => p.ID == title.ID.ToInt());
                if (fh_title != null && fh_title.GROUP_FIELDID > 0)
                {
                    Tbl_field group_field = _fDbContext.Tbl_field.Fetch(fh_title.GROUP_FIELDID.ToInt());
                    if (group_field != null)
                    {
                        return group_field;
                    }
                }
            }
            return null;

        }


        /*根据聚合或者复合标题获取 数据来源于哪张表*/
        public Tbl_table Fetch_FromTable(Rpt_reportstructure title, Cross_Report cross_report)
        {
            //聚合
            if (title.TYPE == (int)E_Rpt_StructureType.CJSL)
            {
                JH_TITLE jh_title = cross_report.Jh_Title_List.FirstOrDefault(p => p.ID == title.ID.ToInt());
                // Same rules as Fetch_GroupField, using FROM_TABLEID: null unless the title
                // exists, the id is positive and the table record is found.
                if (jh_title != null && jh_title.FROM_TABLEID > 0)
                {
                    Tbl_table table = _fDbContext.Tbl_table.Fetch(jh_title.FROM_TABLEID.ToInt());
                    if (table != null)
                    {
                        return table;
                    }
                }
            }
            //复合
            else if (title.TYPE == (int)E_Rpt_StructureType.FZ)
            {
                FH_TITLE fh_title = cross_report.Fh_Title_List.FirstOrDefault(p => p.ID == title.ID.ToInt());
                if (fh_title != null && fh_title.FROM_TABLEID > 0)
                {
                    Tbl_table table = _fDbContext.Tbl_table.Fetch(fh_title.FROM_TABLEID.ToInt());
                    if (table != null)
                    {
                        return table;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Climbs from y_title through PID parents, collecting each distinct group field (matched
        /// by CODE) nearest-first into the caller's list. The climb stops at a structure of TYPE
        /// 200 or when no parent is found.
        /// </summary>
        public void Fetch_Y_GROUP_FIELDS(Cross_Report cross_report, Rpt_reportstructure y_title, List<Tbl_field> group_fields)
        {
            if (y_title.TYPE == 200)
            {
                return;
            }
            Tbl_field groupfield = Fetch_GroupField(y_title, cross_report);
            //分组字段不是NULL
            if (groupfield != null && !group_fields.Exists(p => p.CODE.Equals(groupfield.CODE)))
            {
                group_fields.Add(groupfield);
            }
            Rpt_reportstructure parentStructure = cross_report.All_Structure_List.FirstOrDefault(p => p.ID == y_title.PID);
            if (parentStructure != null)
            {
                Fetch_Y_GROUP_FIELDS(cross_report, parentStructure, group_fields);
            }
        }
    }
}
