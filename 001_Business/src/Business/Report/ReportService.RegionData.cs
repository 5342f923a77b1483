/*
 * Turns a cross-report definition into one table: one SQL query per pair of X and Y leaf titles,
 * reshaped to one row per Y detail key, then stacked and joined, with calculated rows and columns
 * added last. Build_Region_DS(cross_report) checks the titles, builds and runs each query and
 * hands every result to its overload. The overload drops the grouping columns and sums the rows
 * under each detail key, using GETRows when grouping is by organisation. Combin_Region_DS then
 * merges the region tables, which must already be in Region_Ds_List. Fill_Calcu_Region_DS adds the
 * "calcu" totals to DataSource, using ISOrgKEYReport and GET_Detail_NODES.
 */
using System.Data;
using Fdb;
using Business.UtilHelper;
using Model;

namespace Business.Report
{
    public partial class ReportService : IReportService
    {
        /// <summary>
        /// Returns one REGION_DS for each X/Y leaf pair that has Y grouping fields; pairs with no
        /// grouping fields are left out of the list and never queried.
        /// </summary>
        public List<REGION_DS> Build_Region_DS(Cross_Report cross_report)
        {
            List<REGION_DS> regionds = new List<REGION_DS>();
            // The X title is resolved once per X leaf, and the result is reused by every Y leaf in
            // the inner loop.
            foreach (var x_title in cross_report.X_Leaf_Title_List)
            {
                JH_TITLE jhtitle = new JH_TITLE();
                FH_TITLE fhtitle = new FH_TITLE();
                if (x_title.TYPE == (int)E_Rpt_StructureType.CJSL)
                {
                    jhtitle = cross_report.Jh_Title_List.FirstOrDefault(p => p.ID == x_title.ID.ToInt());
                    // An aggregate X title must exist, and if it names a group field it must also
                    // list group values; otherwise the whole build stops with an exception.
                    if (jhtitle == null || (jhtitle.GROUP_FIELDID > 0 && string.IsNullOrEmpty(jhtitle.GROUP_VALS))) { throw new Exception("X聚合标题未配置分组值"); }
                }
                else if (x_title.TYPE == (int)E_Rpt_StructureType.FZ)
                {
                    fhtitle = cross_report.Fh_Title_List.FirstOrDefault(p => p.ID == x_title.ID.ToInt());
                    // A composite X title with no group values is only let through when GROUP_TYPE
                    // is nonzero; the FZ branch of the pivot then falls back to months 1 to 12.
                    if (fhtitle == null || string.IsNullOrEmpty(fhtitle.GROUP_VALS))
                    {
                        if (fhtitle == null || fhtitle.GROUP_TYPE == 0)
                        { throw new Exception("X复合标题未配置分组值"); }

                    }
                }
                // Pairs where either title is of type JSL produce no region; Combin_Region_DS
                // skips the same pairs.
                foreach (var y_title in cross_report.Y_Leaf_Title_List)
                {
                    if (x_title.TYPE != (int)E_Rpt_StructureType.JSL && y_title.TYPE != (int)E_Rpt_StructureType.JSL)
                    {
                        REGION_DS dt = new REGION_DS();
                        dt.X_ID = x_title.ID.ToInt();
                        dt.Y_ID = y_title.ID.ToInt();
                        dt.Y_GROUP_FIELDS = new List<Tbl_field>();
                        // Fills the list in place; whether it ends up empty decides below whether
                        // this pair is queried at all.
                        Fetch_Y_GROUP_FIELDS(cross_report, y_title, dt.Y_GROUP_FIELDS);
                        JH_TITLE jhtitle2 = new JH_TITLE();
                        FH_TITLE fhtitle2 = new FH_TITLE();
                        // The Y title lookups only check that the title exists; jhtitle2 and
                        // fhtitle2 are not read after this.
                        if (y_title.TYPE == (int)E_Rpt_StructureType.CJSL)
                        {
                            jhtitle2 = cross_report.Jh_Title_List.FirstOrDefault(p => p.ID == y_title.ID.ToInt());
                            if (jhtitle2 == null) { throw new Exception("Y聚合标题未配置分组值"); }
                        }
                        else if (y_title.TYPE == (int)E_Rpt_StructureType.FZ)
                        {
                            fhtitle2 = cross_report.Fh_Title_List.FirstOrDefault(p => p.ID == y_title.ID.ToInt());
                            if (fhtitle2 == null)
                            { throw new Exception("Y复合标题未配置分组值"); }
                        }
                        var orgkeycode = "";
                        // Its CODE is the column that the pivot filters on and that the middle
                        // query also groups by; when there is none, orgkeycode stays empty and
                        // that column is left out.
                        var OrgKeyfield = Fetch_GroupField(x_title, cross_report);
                        if (OrgKeyfield != null) { orgkeycode = OrgKeyfield.CODE; }

                        if (dt.Y_GROUP_FIELDS.Count > 0)
                        {
                            var sqltext = "select ";
                            string groupftext = "";
                            string groupftext2 = "";
                            string groupftext3 = "";
                            string groupftext4 = "";
                            // Four forms of each grouping field are built in step: groupftext
                            // references the middle subquery s, groupftext2 uses bare or alias
                            // names, groupftext3 groups the inner rows o, and groupftext4 selects
                            // them with aliases.
                            foreach (var field in dt.Y_GROUP_FIELDS)
                            {
                                if (!string.IsNullOrEmpty(groupftext)) { groupftext += ","; }
                                if (!string.IsNullOrEmpty(groupftext2)) { groupftext2 += ","; }
                                if (!string.IsNullOrEmpty(groupftext3)) { groupftext3 += ","; }
                                if (!string.IsNullOrEmpty(groupftext4)) { groupftext4 += ","; }
                                if (field.TYPE == (int)EFormType.DateTime)
                                {
                                    // A date field is bucketed by month when some composite title
                                    // groups on it with GROUP_TYPE 1, and by year otherwise; the
                                    // overload repeats this test to find the alias column to drop.
                                    if (cross_report.Fh_Title_List.Exists(p => p.GROUP_FIELDID == field.ID && p.GROUP_TYPE == 1))
                                    {
                                        groupftext = groupftext + "month(s." + field.CODE + ")";
                                        groupftext2 = groupftext2 + "month_" + field.CODE;
                                        groupftext3 = groupftext3 + "month(o." + field.CODE + ")";
                                        groupftext4 = groupftext4 + "month(o." + field.CODE + ") as month_" + field.CODE;
                                    }
                                    else
                                    {
                                        groupftext = groupftext + "year(s." + field.CODE + ")";
                                        groupftext2 = groupftext2 + "year_" + field.CODE;
                                        groupftext3 = groupftext3 + "year(o." + field.CODE + ")";
                                        groupftext4 = groupftext4 + "year(o." + field.CODE + ") as year_" + field.CODE;
                                    }
                                }
                                else
                                {
                                    // Example: for fields region (text) and adddate (date, no
                                    // monthly title), groupftext2 becomes "region,year_adddate"
                                    // and groupftext4 becomes "o.region,year(o.adddate) as
                                    // year_adddate".
                                    groupftext = groupftext + "s." + field.CODE;
                                    groupftext2 = groupftext2 + field.CODE;
                                    groupftext3 = groupftext3 + "o." + field.CODE;
                                    groupftext4 = groupftext4 + "o." + field.CODE;
                                }
                            }
                            //有日期分组字段时用别名列
                            bool byDate = dt.Y_GROUP_FIELDS.Exists(p => p.TYPE == (int)EFormType.DateTime);
                            // Once any date field is present the middle query's columns carry
                            // alias names, so the outer select and group by must use groupftext2
                            // rather than the function expressions in groupftext.
                            sqltext += (byDate ? groupftext2 : groupftext);
                            if (x_title.TYPE == (int)E_Rpt_StructureType.CJSL)
                            {
                                // With group values, each value becomes one OR'ed equality on the
                                // org-key column, so a single f_ID column sums only the matching
                                // rows; without them it sums every row.
                                if (jhtitle.GROUP_FIELDID > 0 && !string.IsNullOrEmpty(jhtitle.GROUP_VALS))
                                {
                                    sqltext += ",Sum(case when ";
                                    var whereclause = "";
                                    foreach (var val in jhtitle.GROUP_VALS.Split(','))
                                    {
                                        if (!string.IsNullOrEmpty(whereclause)) { whereclause += " or "; }
                                        whereclause += "s." + OrgKeyfield.CODE + "='" + val.Replace("'", "''") + "'";
                                    }
                                    sqltext += whereclause;
                                    sqltext = sqltext + " then sc_val else 0 end) as f_" + jhtitle.ID.ToInt();
                                }
                                else
                                {
                                    // A CJSL title with no group field gives one column that
                                    // totals sc_val across all rows.
                                    sqltext = sqltext + ",Sum(s.sc_val) as f_" + jhtitle.ID.ToInt();
                                }
                            }
                            else if (x_title.TYPE == (int)E_Rpt_StructureType.FZ)
                            {
                                //按月分组的日期字段未配置分组值时，按12个月分组
                                foreach (var vals in (string.IsNullOrEmpty(fhtitle.GROUP_VALS) ? string.Join(",", Enumerable.Range(1, 12)) : fhtitle.GROUP_VALS).Split(','))
                                {
                                    // Gives one column per value, named f_ID_value with quotes
                                    // removed. For example, a title with ID 7 and no values gives
                                    // f_7_1 through f_7_12, each summing sc_val where
                                    // month(s.CODE) equals that month.
                                    sqltext = sqltext + ",Sum(case when " + (string.IsNullOrEmpty(fhtitle.GROUP_VALS) ? "month(s." + OrgKeyfield.CODE + ")" : "s." + OrgKeyfield.CODE) + "=" + vals + " then sc_val else 0 end) as f_" + fhtitle.ID.ToInt() + "_" + vals.Replace("'", "");
                                }
                            }
                            sqltext += " from ";
                            sqltext += "(";
                            // The summary element is looked up first under the X title's own ID
                            // and then under its parent's ID; if neither has one, the build
                            // throws.
                            var sumelem = cross_report.Sum_Elem_List.FirstOrDefault(p => p.PID == x_title.ID.ToInt());
                            if (sumelem == null)
                            {
                                sumelem = cross_report.Sum_Elem_List.FirstOrDefault(p => p.PID == x_title.PID.ToInt());
                                if (sumelem == null) { throw new Exception("聚合标题未配置汇总要素"); }
                            }
                            // TYPE 1 sums the configured field; any other TYPE counts rows with
                            // COUNT(1).
                            var sumfunc = sumelem.TYPE == 1 ? "SUM" : "COUNT";
                            var sumcode = "1";
                            if (sumelem.TYPE == 1)
                            {
                                var sumfield = _fDbContext.Tbl_field.Fetch(sumelem.FIELDID);
                                if (sumfield == null) { throw new Exception("汇总要素 汇总字段不存在"); }
                                sumcode = "o." + sumfield.CODE;
                            }
                            // Middle query: one sc_val per combination of grouping values and
                            // org-key value, which the outer query then spreads across the f_
                            // columns.
                            sqltext = sqltext + "select "
                                + (byDate ? groupftext4 : groupftext3)
                                + (string.IsNullOrEmpty(orgkeycode) ? "" : ",o." + orgkeycode)
                                + "," + sumfunc + "(" + sumcode + ") as sc_val ";
                            sqltext += "from ";
                            sqltext += "(";
                            // Inner query: rows of the report's table, joined to org_user by
                            // adduserid so that the data-scope condition can refer to the user.
                            sqltext += "select t.* from " + cross_report.Tbl_Table.CODE + " t ";
                            sqltext += "left join org_user u on t.adduserid=u.id ";
                            // The data-scope condition and the report's own WhereClause are joined
                            // with AND, and either may be empty; a WHERE is only written when
                            // something remains.
                            var whereclausur = _privilegeService.GetDataScopeWhere();
                            if (!string.IsNullOrEmpty(cross_report.WhereClause))
                            {
                                if (!string.IsNullOrEmpty(whereclausur)) { whereclausur += " and "; }
                                whereclausur += cross_report.WhereClause;
                            }
                            if (!string.IsNullOrEmpty(whereclausur))
                            {
                                sqltext = sqltext + "where " + whereclausur;
                            }
                            sqltext += ") o ";
                            // The middle GROUP BY repeats groupftext3 and adds the org-key column,
                            // matching the non-aggregated columns in its select.
                            sqltext = sqltext + "group by " + groupftext3 + (string.IsNullOrEmpty(orgkeycode) ? "" : ",o." + orgkeycode);
                            sqltext += ") s ";
                            sqltext = sqltext + "group by " + (byDate ? groupftext2 : groupftext);
                            // WhereHashtable supplies the parameters for WhereClause; the
                            // reshaping overload then replaces dt.DS before the region is added.
                            dt.DS = _fDbContext.FetchBaseDbLogic().FetchDataTable(sqltext, cross_report.WhereHashtable);
                            Build_Region_DS(cross_report, dt);
                            regionds.Add(dt);
                        }
                    }
                }
            }
            return regionds;
        }

        /// <summary>
        /// Replaces region_ds.DS with a table holding a keycode column plus the value columns, with
        /// one row for each detail key of the region's Y title and missing matches giving zeros.
        /// </summary>
        public void Build_Region_DS(Cross_Report cross_report, REGION_DS region_ds)
        {
            List<Key> detailkeys = new List<Key>();
            if (region_ds.Y_GROUP_FIELDS.Exists(p => p.ORGKEY == 1))
            {
                // Organisation-keyed regions take every detail key under this Y title; others also
                // require the third '#' segment of Type to equal "0". A Type with fewer than three
                // segments would throw here.
                detailkeys = cross_report.Y_Title_List.Where(p => p.Type.Split('#')[0].Equals("detail") && p.Reserve1 == region_ds.Y_ID).ToList();
            }
            else
            {
                detailkeys = cross_report.Y_Title_List.Where(p => p.Type.Split('#')[0].Equals("detail") && p.Type.Split('#')[2].Equals("0") && p.Reserve1 == region_ds.Y_ID).ToList();
            }
            // Clone copies only the schema, so rptDs starts with no rows and the grouped rows stay
            // in region_ds.DS for matching.
            var rptDs = region_ds.DS.Clone();
            var removeField = "";
            // Date fields are dropped by the month_ or year_ alias they were given in the query,
            // chosen by the same test as in the query builder.
            foreach (var field in region_ds.Y_GROUP_FIELDS)
            {
                if (field.TYPE == (int)EFormType.DateTime)
                {
                    if (cross_report.Fh_Title_List.Exists(p => p.GROUP_FIELDID == field.ID && p.GROUP_TYPE == 1))
                    {
                        removeField = "month_" + field.CODE;
                    }
                    else
                    {
                        removeField = "year_" + field.CODE;
                    }
                    rptDs.Columns.Remove(removeField);
                }
                else
                {
                    rptDs.Columns.Remove(field.CODE);
                }
            }
            // keycode is placed first; Combin_Region_DS relies on that when it removes column 0
            // from every X block after the first.
            rptDs.Columns.Add("keycode", Type.GetType("System.String"));
            rptDs.Columns["keycode"].SetOrdinal(0);

            foreach (var key in detailkeys)
            {
                DataRow[] rowsdetail = null;
                // Organisation-keyed keys match through the department hierarchy in GETRows; other
                // keys use Reserve2 directly as a DataTable.Select filter expression.
                if (region_ds.Y_GROUP_FIELDS.Exists(p => p.ORGKEY == 1))
                {
                    rowsdetail = GETRows(key, region_ds.DS);
                }
                else
                {
                    var wherefieldstr = key.Reserve2;
                    rowsdetail = region_ds.DS.Select(wherefieldstr);
                }
                var row = rptDs.NewRow();
                foreach (DataColumn _col in rptDs.Columns)
                {
                    if (!_col.ColumnName.Equals("keycode"))
                    {
                        // Every value column starts at zero, so a key with no matching rows still
                        // yields a row of zeros.
                        row[_col.ColumnName] = 0;
                    }
                }
                row["keycode"] = key.Code;
                foreach (var detailrow in rowsdetail)
                {
                    foreach (DataColumn _col in region_ds.DS.Columns)
                    {
                        // Only columns that survive in rptDs are summed; grouping columns, and the
                        // date aliases that were removed, are skipped.
                        if (region_ds.Y_GROUP_FIELDS.Count(p => p.CODE.Equals(_col.ColumnName)) == 0
                            && rptDs.Columns.Contains(_col.ColumnName))
                        {
                            // Int32 values are added as integers and all other values as decimals.
                            if (detailrow[_col.ColumnName].GetType().ToString().Equals("System.Int32"))
                            {
                                row[_col.ColumnName] = row[_col.ColumnName].ToInt() + detailrow[_col.ColumnName].ToInt();
                            }
                            else
                            {
                                row[_col.ColumnName] = row[_col.ColumnName].ToDecimal() + detailrow[_col.ColumnName].ToDecimal();
                            }
                        }
                    }
                }
                rptDs.Rows.Add(row);
            }
            region_ds.DS = rptDs;
        }

        /// <summary>
        /// Reads Reserve2 as "column = value ...", keeps the first token after '=', and returns the
        /// rows of ds whose column holds that department ID or one of the IDs returned by
        /// FETCH_CHILD_DEPIDS for it.
        /// </summary>
        public DataRow[] GETRows(Key key, DataTable ds)
        {
            var fwhereStr = key.Reserve2;
            // Example: "deptid = 5 and x=1" gives fname "deptid" and fvalue "5"; if the function
            // returns "7,8", the IDs matched are 7, 8 and 5. Without an '=' the index below
            // throws.
            var filterlist = fwhereStr.Split('=');
            var fname = filterlist[0].Trim();
            var fvaluelist = filterlist[1].Trim().Split(' ');
            var fvalue = fvaluelist[0].Trim();
            var strsql = "select FETCH_CHILD_DEPIDS(" + fvalue + ")";
            var ret = _fDbContext.FetchBaseDbLogic().FetchDataObject(strsql);
            // A null or empty result from the database function falls back to the single string
            // "-1", so the split below still produces a list.
            if (ret == null || string.IsNullOrEmpty(ret.ToString())) { ret = "-1"; }
            var deptidlist = ret.ToString().Split(',').ToList();
            // The department itself is added when the function's list does not already contain it.
            if (!deptidlist.Exists(p => p.Equals(fvalue))) { deptidlist.Add(fvalue); }
            // Values are compared as strings, so a cell must render exactly as the ID text to
            // match.
            return ds.AsEnumerable().Where(r => deptidlist.Exists(p => p.Equals(r[fname].ToString()))).ToArray();
        }

        /// <summary>
        /// Stacks the region tables of each X leaf vertically across its Y leaves, then joins the X
        /// blocks side by side with Common.UniteDataTable; it reads Region_Ds_List, so the regions
        /// must be built first.
        /// </summary>
        public DataTable Combin_Region_DS(Cross_Report cross_report)
        {
            DataTable report_ds = new DataTable();
            int xtilecol_index = 0;
            foreach (var x_title in cross_report.X_Leaf_Title_List)
            {
                DataTable xreport_ds = new DataTable();
                int ytilecol_index = 0;
                foreach (var y_title in cross_report.Y_Leaf_Title_List)
                {
                    if (x_title.TYPE != (int)E_Rpt_StructureType.JSL && y_title.TYPE != (int)E_Rpt_StructureType.JSL)
                    {
                        var lt_ds = cross_report.Region_Ds_List.FirstOrDefault(p =>
                        p.X_ID == x_title.ID.ToInt()
                        && p.Y_ID == y_title.ID.ToInt()
                        );
                        if (lt_ds != null && lt_ds.DS != null)
                        {
                            if (ytilecol_index == 0)
                            {
                                // The first region found for this X leaf sets the block's schema
                                // by copying its schema and rows.
                                xreport_ds = lt_ds.DS.Copy();
                            }
                            else
                            {
                                // Later regions are added with ImportRow, which fills only the
                                // columns the block already has, by name.
                                var rows = lt_ds.DS.Select();
                                for (int index = 0; index < rows.Length; index++)
                                {
                                    xreport_ds.ImportRow(rows[index]);
                                }
                            }
                            ytilecol_index++;
                        }
                    }
                }

                // The first X leaf's block becomes the result as it is, so if that leaf had no
                // regions the result starts as an empty table.
                if (xtilecol_index == 0)
                {
                    report_ds = xreport_ds.Copy();
                }
                else
                {
                    if (ytilecol_index > 0)
                    {
                        // Later blocks drop their first column, the keycode, before the merge;
                        // blocks with no regions are skipped.
                        xreport_ds.Columns.RemoveAt(0);
                        report_ds = Common.UniteDataTable(report_ds, xreport_ds, "report_ds");
                    }
                }
                xtilecol_index++;
            }
            return report_ds;
        }

        /// <summary>
        /// Adds computed columns and rows to cross_report.DataSource in place and returns that same
        /// table; calculated columns are added before calculated rows, so the new rows carry them
        /// too.
        /// </summary>
        public DataTable Fill_Calcu_Region_DS(Cross_Report cross_report)
        {
            DataTable report_ds = cross_report.DataSource;
            // An X calcu key, marked by Type "calcu" with "0" in its third segment, becomes a
            // column holding the sum of its sibling columns under the same PCode.
            foreach (var xleaf_key in cross_report.X_Title_List.Where(p => p.Type.Split('#')[0].Equals("calcu") && p.Type.Split('#')[2].Equals("0")).ToList())
            {
                // Siblings are every other title with the same PCode; each must already have a
                // matching f_ column, and the first one sets the new column's type.
                var plist = cross_report.X_Title_List.Where(p => p.PCode == xleaf_key.PCode && !p.Code.Equals(xleaf_key.Code)).ToList();
                if (plist.Count > 0)
                {
                    report_ds.Columns.Add("f_" + xleaf_key.Code, report_ds.Columns["f_" + plist[0].Code].DataType);
                    foreach (DataRow row in report_ds.Rows)
                    {
                        row["f_" + xleaf_key.Code] = 0;
                        foreach (var pkey in plist)
                        {
                            // The per-row sum runs in Int32 when a sibling's value is Int32 and in
                            // double otherwise.
                            if (row["f_" + pkey.Code].GetType().ToString().Equals("System.Int32"))
                            {
                                row["f_" + xleaf_key.Code] = Convert.ToInt32(row["f_" + xleaf_key.Code]) + Convert.ToInt32(row["f_" + pkey.Code]);
                            }
                            else
                            {
                                row["f_" + xleaf_key.Code] = Convert.ToDouble(row["f_" + xleaf_key.Code]) + Convert.ToDouble(row["f_" + pkey.Code]);
                            }
                        }
                    }
                }
            }
            // A Y calcu key becomes a new row whose keycode is its own Code and whose value
            // columns total the rows gathered below; it is skipped when its parent title does not
            // exist.
            foreach (var yleaf_key in cross_report.Y_Title_List.Where(p => p.Type.Split('#')[0].Equals("calcu") && p.Type.Split('#')[2].Equals("0")).ToList())
            {
                var pkey = cross_report.Y_Title_List.FirstOrDefault(p => p.Code == yleaf_key.PCode);
                if (pkey != null)
                {
                    //set calcu node
                    var newrow = report_ds.NewRow();
                    newrow["keycode"] = yleaf_key.Code;
                    foreach (DataColumn _col in report_ds.Columns)
                    {
                        if (!_col.ColumnName.Equals("keycode"))
                        {
                            newrow[_col.ColumnName] = 0;
                        }
                    }
                    var drs = new DataRow[] { };
                    //calcu detail
                    List<DataRow> drlist = new List<DataRow>();
                    // In an organisation-keyed report the row for the parent key already covers
                    // its sub-departments, so only that row is summed.
                    if (ISOrgKEYReport(cross_report))
                    {
                        drs = report_ds.Select("keycode='" + pkey.Code + "'");
                    }
                    else
                    {
                        //找出需要计算的明细节点
                        List<Key> detailnodes = new List<Key>();
                        // Otherwise the rows of every detail descendant of the parent, at any
                        // depth, are gathered and summed.
                        GET_Detail_NODES(cross_report.Y_Title_List, pkey.Code, detailnodes);
                        foreach (var _node in detailnodes)
                        {
                            var _drs = report_ds.Select("keycode='" + _node.Code + "'");
                            if (_drs.Length > 0) { drlist.AddRange(_drs.ToList()); }
                        }
                        drs = drlist.ToArray();
                    }

                    foreach (var row in drs)
                    {
                        foreach (DataColumn _col in report_ds.Columns)
                        {
                            if (!_col.ColumnName.Equals("keycode"))
                            {
                                if (row[_col.ColumnName].GetType().ToString().Equals("System.Int32"))
                                {
                                    newrow[_col.ColumnName] = Convert.ToInt32(newrow[_col.ColumnName]) + Convert.ToInt32(row[_col.ColumnName]);
                                }
                                else
                                {
                                    newrow[_col.ColumnName] = Convert.ToDouble(newrow[_col.ColumnName]) + Convert.ToDouble(row[_col.ColumnName]);
                                }
                            }
                        }
                    }
                    // The row is appended after the totals are computed, so it never takes part in
                    // its own sum.
                    report_ds.Rows.Add(newrow);
                }
            }
            return report_ds;
        }

        /// <summary>
        /// True when any built region has a grouping field with ORGKEY 1; the calcu rows use this
        /// to choose how to gather their source rows.
        /// </summary>
        public bool ISOrgKEYReport(Cross_Report cross_report)
        {
            foreach (var ds in cross_report.Region_Ds_List)
            {
                if (ds.Y_GROUP_FIELDS.Exists(p => p.ORGKEY == 1)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Walks the title tree depth-first from pcode, adding each "detail" child whose third
        /// segment is "0" in visit order, and recursing into every child so that deeper details
        /// under other nodes are found too.
        /// </summary>
        public void GET_Detail_NODES(List<Key> titlelist, string pcode, List<Key> detailNODES)
        {
            foreach (var t in titlelist.Where(p => p.PCode == pcode).ToList())
            {
                if (t.Type.Split('#')[0].Equals("detail") && t.Type.Split('#')[2].Equals("0"))
                {
                    detailNODES.Add(t);
                }
                GET_Detail_NODES(titlelist, t.Code, detailNODES);
            }
        }
    }
}
