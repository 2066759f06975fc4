/*
 * Loads a set of per-year Excel configuration workbooks into in-memory lists of GenericKV rows,
 * then answers lookups against those lists. The lookups return tooltips and names by table and
 * column, tooltip spans by row and column, comparison rows, and table/column pairings between the
 * current-year and last-year tables. The lists are filled once, in the constructor, when Instance
 * is first read. Column headers and file paths there come from UserContext.Instance.CurrentYear,
 * so the year must be set before that first read. The two getFxbJYInfoList overloads and
 * GetFxbJYInfoList instead read their workbook on every call, filling blank cells from the
 * previous row.
 */
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model._2015;
using Beldevo.Year_2020_Rep.Unity;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Beldevo.Year_2020_Rep.JTableLib
{
    /// <summary>
    /// Holds every configuration list as a field of one shared instance. All public lookups read
    /// these lists linearly, in file row order.
    /// </summary>
    public class JTableSettingHelper
    {
        /// <summary>
        /// Rows from setting.xlsx. Key2 and Key3 hold the last-year and current-year table, Key4
        /// the name, Key6 and Key7 the last-year and current-year column, Key8 the tooltip and Key9
        /// the position. Read by GetTooltip, GetTooltipByName and GetName.
        /// </summary>
        private List<GenericKV<string, string, string, string, string, string, string, string, string>> _settingList;
        /// <summary>
        /// Rows from setting_jbjs.xlsx. Key1 is the table, Key4 the tooltip, Key5 a "row,column"
        /// start position and Key7 the cloumn_num cell. GetTooltip2 and GetTooltipShowColumn read
        /// Key5 and Key7 as integers.
        /// </summary>
        private List<GenericKV<string, string, string, string, string, string, string, string, string>> _settingTipList;

        /// <summary>
        /// Ten-key rows from setting_jblrdb.xlsx. Key7 holds the position carried down from the
        /// last row that had one, Key8 the displayposition and Key10 the textvalue.
        /// </summary>
        private List<GenericKV<string, string, string, string, string, string, string, string, string, string>> _settingDBList;

        /// <summary>
        /// Rows from fxbzbinfo.xlsx that have a tablename. Key5 is the raw xuhao and Key6 the level
        /// depth computed from level_order.
        /// </summary>
        private List<GenericKV<string, string, string, string, string, string, string, string, string>> _settingFXBDBList;

        /// <summary>
        /// Rows from setting_jbncnm_gaoxiao.xlsx. getModelDBInfoList groups them by runs of equal
        /// Key2, so the file's row order decides the grouping.
        /// </summary>
        private List<GenericKV<string, string, string, string, string, string, string, string, string>> _settingJBDBList;

        /// <summary>
        /// Same layout as _settingJBDBList but read from setting_jbncnm_feigaoxiao.xlsx. Consumed
        /// by getModelFGAODBInfoList.
        /// </summary>
        private List<GenericKV<string, string, string, string, string, string, string, string, string>> _settingJBDBFGAOList;

        /// <summary>
        /// Rows from yy_setting.xlsx that have a current-year table. Key4 and Key5 come from the
        /// row and column cells. Returned by getYYColumnList.
        /// </summary>
        private List<GenericKV<string, string, string, string, string, string, string, string, string>> _settingYYList;

        /// <summary>
        /// Rows from fxbzbinfo_zhibiao.xlsx, kept whatever their table name. Key7 holds the isjy
        /// cell. Searched by getZhibiaoName.
        /// </summary>
        private List<GenericKV<string, string, string, string, string, string, string, string, string>> _settingFxbZhibiaoList;

        /// <summary>
        /// Set on the first read of Instance and never reset, so the configuration is loaded only
        /// once per process.
        /// </summary>
        private static JTableSettingHelper _instance;
        /// <summary>
        /// Used to build year-specific column headers. For a year N, the constructor reads "tableN"
        /// and "columnN" here, and "table" and "column" plus (N-1) through LastYear.
        /// </summary>
        private string CurrentYear { get { return UserContext.Instance.CurrentYear.ToString(); } }
        private string LastYear { get { return (UserContext.Instance.CurrentYear - 1).ToString(); } }
        /// <summary>
        /// Lazily creates the single instance. The first read runs the constructor, which loads all
        /// eight workbooks before returning.
        /// </summary>
        public static JTableSettingHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new JTableSettingHelper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Caches region fallback tables by their relative path. getFxbJYInfoList(dqdm) adds an
        /// entry only when it used a fallback file and the path is not yet a key, so a path is
        /// never added twice.
        /// </summary>
        private Dictionary<string, DataTable> basicTableDic = new Dictionary<string, DataTable>();

        /// <summary>
        /// Fills every list in a fixed sequence of workbook reads. Each loop copies named cells
        /// into GenericKV keys and keeps only rows that pass that list's own non-empty test.
        /// </summary>
        public JTableSettingHelper()
        {
            _settingList = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();
            // Formats UserContext.Instance.CurrentYear directly, which yields the same text as the
            // CurrentYear property used for the other paths.
            var dt = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"jtable/{UserContext.Instance.CurrentYear}/setting.xlsx"));
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                var kv = new GenericKV<string, string, string, string, string, string, string, string, string>();
                kv.Key2 = dr.Get<string>("table" + LastYear);
                kv.Key3 = dr.Get<string>("table" + CurrentYear);
                kv.Key4 = dr.Get<string>("name");
                kv.Key6 = dr.Get<string>("column" + LastYear);
                kv.Key7 = dr.Get<string>("column" + CurrentYear);
                kv.Key8 = dr.Get<string>("tooltip");
                kv.Key9 = dr.Get<string>("position");
                // Rows without a name are dropped. This guarantees that Key4 is non-null for
                // GetTooltipByName, which calls Trim on it.
                if (!string.IsNullOrEmpty(kv.Key4))
                {
                    _settingList.Add(kv);
                }
            }

            _settingTipList = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();
            var dt2 = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"jtable/{CurrentYear}/setting_jbjs.xlsx"));
            for (int i = 0; i < dt2.Rows.Count; i++)
            {
                var dr = dt2.Rows[i];
                var kv = new GenericKV<string, string, string, string, string, string, string, string, string>();
                kv.Key1 = dr.Get<string>("table" + CurrentYear);
                kv.Key2 = dr.Get<string>("name");
                kv.Key3 = dr.Get<string>("column" + CurrentYear);
                kv.Key4 = dr.Get<string>("tooltip");
                kv.Key5 = dr.Get<string>("position");
                kv.Key6 = dr.Get<string>("row_num");
                kv.Key7 = dr.Get<string>("cloumn_num");
                // Only rows that have a tooltip text are kept, so every entry can produce a
                // tooltip.
                if (!string.IsNullOrEmpty(kv.Key4))
                {
                    _settingTipList.Add(kv);
                }
            }

            _settingDBList = new List<GenericKV<string, string, string, string, string, string, string, string, string, string>>();
            // Carries the most recent non-empty position down to later rows. For position cells
            // "5,3", "", "", three consecutive rows all get "5,3" in Key7. The carried value also
            // passes through rows that are later dropped for having no current-year table.
            string lastPosition = null;
            var dt3 = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"jtable/{CurrentYear}/setting_jblrdb.xlsx"));
            for (int i = 0; i < dt3.Rows.Count; i++)
            {
                var dr = dt3.Rows[i];
                var kv = new GenericKV<string, string, string, string, string, string, string, string, string, string>();
                kv.Key1 = dr.Get<string>("table" + LastYear);
                kv.Key2 = dr.Get<string>("table" + CurrentYear);
                kv.Key3 = dr.Get<string>("name");
                kv.Key4 = dr.Get<string>("notfen");
                kv.Key5 = dr.Get<string>("column" + LastYear);
                kv.Key6 = dr.Get<string>("column" + CurrentYear);
                // A null or empty position cell leaves lastPosition unchanged rather than clearing
                // it.
                if (dr.Get<string>("position") != null && dr.Get<string>("position") != "")
                {
                    lastPosition = dr.Get<string>("position");
                }
                kv.Key7 = lastPosition;
                kv.Key8 = dr.Get<string>("displayposition");
                kv.Key9 = dr.Get<string>("row_num");
                kv.Key10 = dr.Get<string>("textvalue");
                // Rows are kept only when the current-year table (Key2) is set, because every
                // lookup on this list matches on Key2.
                if (!string.IsNullOrEmpty(kv.Key2))
                {
                    _settingDBList.Add(kv);
                }
            }

            _settingFXBDBList = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();

            var dt4 = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"FileData/{CurrentYear}/fxbjy/fxbzbinfo.xlsx"));
            for (int i = 0; i < dt4.Rows.Count; i++)
            {
                var dr = dt4.Rows[i];
                var kv = new GenericKV<string, string, string, string, string, string, string, string, string>();
                kv.Key1 = dr.Get<string>("tablename");
                kv.Key2 = dr.Get<string>("fxbname");
                kv.Key3 = dr.Get<string>("zhibiao");
                kv.Key4 = dr.Get<string>("level_order");
                kv.Key5 = dr.Get<string>("xuhao");

                // 设置层级
                if (!string.IsNullOrEmpty(kv.Key4))
                {
                    // The level is the number of dot-separated parts, so a level_order of "1.2.3"
                    // gives Key6 "3" and "4" gives "1".
                    var arr = kv.Key4.Split('.');
                    if (arr != null)
                    {
                        kv.Key6 = arr.Length + "";
                    }
                }

                // 剔除无表名的
                if (!string.IsNullOrEmpty(kv.Key1))
                {
                    // Every kept row gets Key7 "1".
                    kv.Key7 = "1";
                    _settingFXBDBList.Add(kv);
                }
            }

            // 基本表间对比配置
            _settingJBDBList = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();
            var dt6 = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"jtable/{CurrentYear}/setting_jbncnm_gaoxiao.xlsx"));

            for (int i = 0; i < dt6.Rows.Count; i++)
            {
                var dr = dt6.Rows[i];
                var kv = new GenericKV<string, string, string, string, string, string, string, string, string>();
                kv.Key1 = dr.Get<string>("table" + LastYear);
                kv.Key2 = dr.Get<string>("table" + CurrentYear);
                kv.Key3 = dr.Get<string>("name");
                kv.Key4 = dr.Get<string>("column" + LastYear);
                kv.Key5 = dr.Get<string>("column" + CurrentYear);
                kv.Key6 = dr.Get<string>("position");
                // This list is filtered on the last-year table (Key1), not the current-year one.
                if (!string.IsNullOrEmpty(kv.Key1))
                {
                    _settingJBDBList.Add(kv);
                }
            }


            // 基本表间对比配置(非高校)
            _settingJBDBFGAOList = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();
            var dt8 = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"jtable/{CurrentYear}/setting_jbncnm_feigaoxiao.xlsx"));

            for (int i = 0; i < dt8.Rows.Count; i++)
            {
                var dr = dt8.Rows[i];
                var kv = new GenericKV<string, string, string, string, string, string, string, string, string>();
                kv.Key1 = dr.Get<string>("table" + LastYear);
                kv.Key2 = dr.Get<string>("table" + CurrentYear);
                kv.Key3 = dr.Get<string>("name");
                kv.Key4 = dr.Get<string>("column" + LastYear);
                kv.Key5 = dr.Get<string>("column" + CurrentYear);
                kv.Key6 = dr.Get<string>("position");
                if (!string.IsNullOrEmpty(kv.Key1))
                {
                    _settingJBDBFGAOList.Add(kv);
                }
            }

            // 语音跳转
            _settingYYList = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();
            // Unlike the other loads, this call passes a second argument of 0 to
            // ExportToDatatable.
            var dt7 = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"jtable/{CurrentYear}/yy_setting.xlsx"), 0);
            for (int i = 0; i < dt7.Rows.Count; i++)
            {
                var dr = dt7.Rows[i];
                var kv = new GenericKV<string, string, string, string, string, string, string, string, string>();
                kv.Key1 = dr.Get<string>("table" + CurrentYear);
                kv.Key2 = dr.Get<string>("name");
                kv.Key3 = dr.Get<string>("column" + CurrentYear);
                kv.Key4 = dr.Get<string>("row");
                kv.Key5 = dr.Get<string>("column");
                if (!string.IsNullOrEmpty(kv.Key1))
                {
                    _settingYYList.Add(kv);
                }
            }

            #region 指标数据
            // Built the same way as _settingFXBDBList, including the level depth in Key6. However,
            // rows are not filtered and Key7 takes the isjy cell instead of a constant.
            _settingFxbZhibiaoList = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();
            var dt5 = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"FileData/{CurrentYear}/fxbjy/fxbzbinfo_zhibiao.xlsx"), 0);
            for (int i = 0; i < dt5.Rows.Count; i++)
            {
                var dr = dt5.Rows[i];
                var kv = new GenericKV<string, string, string, string, string, string, string, string, string>();
                kv.Key1 = dr.Get<string>("tablename");
                kv.Key2 = dr.Get<string>("fxbname");
                kv.Key3 = dr.Get<string>("zhibiao");
                kv.Key4 = dr.Get<string>("level_order");
                kv.Key5 = dr.Get<string>("xuhao");

                // 设置层级
                if (!string.IsNullOrEmpty(kv.Key4))
                {
                    var arr = kv.Key4.Split('.');
                    if (arr != null)
                    {
                        kv.Key6 = arr.Length + "";
                    }
                }

                // No table-name filter applies here, so rows with a null Key1 or Key5 can exist.
                // getZhibiaoName skips them explicitly.
                kv.Key7 = dr.Get<string>("isjy");
                _settingFxbZhibiaoList.Add(kv);
            }
            #endregion
        }

        /// <summary>
        /// Exposes the list itself rather than a copy. Assigning a new list changes what isJY,
        /// getFxbInfoList, getFxbJYInfoXhList and SelectByIsJYTable see afterwards.
        /// </summary>
        public List<GenericKV<string, string, string, string, string, string, string, string, string>> SettingFXBDBList
        {
            get { return _settingFXBDBList; }
            set { _settingFXBDBList = value; }
        }

        /// <summary>
        /// Exposes the list that getZhibiaoName searches. Replacing it takes effect on the next
        /// lookup.
        /// </summary>
        public List<GenericKV<string, string, string, string, string, string, string, string, string>> SettingFXBZHIBIAODBList
        {
            get { return _settingFxbZhibiaoList; }
            set { _settingFxbZhibiaoList = value; }
        }
        /// <summary>
        /// Returns the tooltip of the first row whose current-year table contains tableName as a
        /// substring and whose current-year column equals columnName exactly. A tableName of "A1"
        /// would therefore also match a Key3 of "A10". A null columnName returns null without
        /// searching.
        /// </summary>
        public string GetTooltip(string tableName, string columnName)
        {
            if (columnName != null)
            {
                // string.Contains throws ArgumentNullException on a null argument, so tableName
                // must not be null when any row has a current-year table.
                var kv = _settingList.FirstOrDefault(i => i.Key3 != null && i.Key3.Contains(tableName) && i.Key7 == columnName);
                if (kv != null)
                {
                    return kv.Key8;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches a row by its name instead of its column. Both sides are trimmed, so " Total "
        /// matches "Total". A null name returns null.
        /// </summary>
        public string GetTooltipByName(string tableName, string name)
        {
            if (name != null)
            {
                var kv = _settingList.FirstOrDefault(i => i.Key3 != null && i.Key3.Contains(tableName) && i.Key4.Trim() == name.Trim());
                if (kv != null)
                {
                    return kv.Key8;
                }
            }

            return null;
        }


        /// <summary>
        /// Uses the same matching rule as GetTooltip but returns the row's name (Key4) instead of
        /// its tooltip.
        /// </summary>
        public string GetName(string tableName, string columnName)
        {
            if (columnName != null)
            {
                var kv = _settingList.FirstOrDefault(i => i.Key3 != null && i.Key3.Contains(tableName) && i.Key7 == columnName);
                if (kv != null)
                {
                    return kv.Key4;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a tooltip by grid cell. Key5 is a "row,column" start and Key7 the cloumn_num cell.
        /// With Key5 "4,2" and Key7 "6", row 4 columns 2 to 5 return the tooltip. A Key7 of 0 or
        /// less matches only column 2 itself. Non-numeric cells make Int32.Parse throw
        /// FormatException.
        /// </summary>
        public string GetTooltip2(string tableName, int row, int column)
        {
            if (tableName != null)
            {
                foreach (var item in _settingTipList)
                {
                    if (item.Key1 == tableName)
                    {
                        // The first row of the table that has no position ends the whole search
                        // with "". Callers thus receive "" for a table with an unpositioned entry,
                        // and null only when no entry decided the result.
                        if (string.IsNullOrEmpty(item.Key5))
                        {
                            return "";
                        }
                        if (Int32.Parse(item.Key5.Split(',')[0]) == row)
                        {
                            // A row-matching entry without cloumn_num likewise stops the search
                            // with "", even if a later entry would match this column.
                            if (string.IsNullOrEmpty(item.Key7))
                            {
                                return "";
                            }

                            if (Int32.Parse(item.Key7) <= 0)
                            {
                                if (column == Int32.Parse(item.Key5.Split(',')[1]))
                                {
                                    return item.Key4;
                                }
                            }

                            // Here Key7 acts as an exclusive end column, so the span is start
                            // column through Key7 - 1.
                            if (column <= Int32.Parse(item.Key7) - 1)
                            {
                                if (column >= Int32.Parse(item.Key5.Split(',')[1]))
                                {
                                    return item.Key4;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the column at which a tooltip span ends, or the given column when no span covers
        /// it. With Key5 "4,2" and Key7 "3", row 4 columns 2 to 5 all return 5. Rows with a blank
        /// position are skipped here, not treated as a stop as in GetTooltip2.
        /// </summary>
        public int GetTooltipShowColumn(string tableName, int row, int column)
        {
            if (!string.IsNullOrEmpty(tableName))
            {
                foreach (var item in _settingTipList)
                {
                    if (item.Key1 == tableName && !string.IsNullOrWhiteSpace(item.Key5) && item.Key5 != "")
                    {
                        if (Int32.Parse(item.Key5.Split(',')[0]) == row)
                        {
                            // An entry on the matching row without cloumn_num returns the input
                            // column at once, ending the search.
                            if (string.IsNullOrEmpty(item.Key7))
                            {
                                return column;
                            }
                            // Here Key7 is a width added to the start column, and the bounds are
                            // inclusive on both ends.
                            if (column <= Int32.Parse(item.Key7) + Int32.Parse(item.Key5.Split(',')[1]))
                            {
                                if (column >= Int32.Parse(item.Key5.Split(',')[1]))
                                {
                                    return Int32.Parse(item.Key7) + Int32.Parse(item.Key5.Split(',')[1]);
                                }
                            }
                        }
                    }
                }
            }

            return column;
        }

        /// <summary>
        /// Returns the displayposition cell of the first row for this current-year table that has
        /// one, split on commas, or null if none does.
        /// </summary>
        public string[] getDBPostion(string tableName)
        {
            foreach (var item in _settingDBList)
            {
                if (item.Key2 == tableName && !string.IsNullOrEmpty(item.Key8))
                {
                    return item.Key8.Split(',');
                }
            }

            return null;
        }

        /// <summary>
        /// True if any row of the table has a carried position whose second comma-separated part
        /// equals column. For Key7 "5,3", column 3 matches. Because positions carry down, a row can
        /// inherit its position from a row of another table above it.
        /// </summary>
        public bool isDBColumn(string tableName, int column)
        {
            foreach (var item in _settingDBList)
            {
                if (item.Key2 == tableName && !string.IsNullOrEmpty(item.Key7))
                {
                    if (Int32.Parse(item.Key7.Split(',')[1]) == column)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds one compare entry for each row of the table whose carried position column equals
        /// column, in file order. Each entry's Row is that row's position row plus the number of
        /// entries already added. Three matching rows that all carry "5,3" give Rows 5, 6 and 7 for
        /// column 3.
        /// </summary>
        public List<ModelJTableCompareData> getCompareDataList(string tableName, int row, int column)
        {
            List<ModelJTableCompareData> list = new List<ModelJTableCompareData>();

            // Counts only matched rows, so unmatched rows between matches do not create gaps in
            // the Row sequence.
            int count = 0;
            foreach (var item in _settingDBList)
            {
                if (item.Key2 == tableName)
                {
                    int rownum = 0;
                    if (!string.IsNullOrEmpty(item.Key7))
                    {
                        if (Int32.Parse(item.Key7.Split(',')[1]) == column)
                        {
                            if (rownum == 0)
                                rownum = Int32.Parse(item.Key7.Split(',')[0]);
                            var data = new ModelJTableCompareData();
                            data.Column = column;
                            data.ColumnName = item.Key6;
                            data.LastColumnName = item.Key5;
                            data.Row = rownum + count;
                            data.TextValue = item.Key10;
                            list.Add(data);
                            count++;
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the first row of each run of consecutive rows that share a table name. Grouping
        /// depends on file order: tables A, A, B, A give A, B, A.
        /// </summary>
        public List<GenericKV<string, string, string, string, string, string, string, string, string>> getFxbInfoList()
        {
            string lastTableName = "";
            List<GenericKV<string, string, string, string, string, string, string, string, string>> list = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();
            foreach (var val in _settingFXBDBList)
            {
                if (lastTableName != val.Key1)
                {
                    list.Add(val);
                    lastTableName = val.Key1;
                }
            }
            return list;
        }

        /// <summary>
        /// True if any node's Key1 equals key exactly (case-sensitive). An empty list gives false.
        /// </summary>
        private bool exits(List<GenericKV<string, string, string, string, string, string, string, string, string>> nodes, string key)
        {
            foreach (var item in nodes)
            {
                if (item.Key1 == key)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True if some row has this table and the last '_'-separated segment of its xuhao equals
        /// xuhao. Both comparisons ignore case through ToUpper. A row xuhao of "X_12" matches "12",
        /// and a xuhao with no '_' is compared whole.
        /// </summary>
        public bool isJY(string tablename, string xuhao)
        {
            foreach (var item in _settingFXBDBList)
            {
                // Rows were filtered only on tablename, so every row's Key5 must be non-null here
                // or Split throws NullReferenceException.
                var temps = item.Key5.Split('_');
                var lastXuhao = temps[temps.Length - 1];

                if (item.Key1.ToUpper() == tablename.ToUpper() && lastXuhao.ToUpper() == xuhao.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Groups consecutive rows with the same current-year table into one ModelDBInfo per run.
        /// currentColumns and lastColumns are parallel arrays: index i of each comes from the same
        /// row. lastTable is taken from the run's first row. Rows (T1,c1), (T1,c2), (T2,c3) give
        /// two entries, T1 with two columns and T2 with one. An empty list returns an empty result.
        /// </summary>
        public List<ModelDBInfo> getModelDBInfoList()
        {
            List<ModelDBInfo> list = new List<ModelDBInfo>();
            string currentTablename = "";
            List<string> currentColunms = new List<string>();
            List<string> lastColunms = new List<string>();
            ModelDBInfo info = null;
            foreach (var val in _settingJBDBList)
            {
                if (currentTablename == val.Key2)
                {
                    currentColunms.Add(val.Key5);
                    lastColunms.Add(val.Key4);
                }
                else
                {
                    if (info == null)
                    {
                        info = new ModelDBInfo();
                        info.currentTable = val.Key2;
                        info.lastTable = val.Key1;
                        // The buffers are reused across groups. ToArray copies them, so clearing
                        // does not alter arrays already stored on earlier entries.
                        currentColunms.Clear();
                        lastColunms.Clear();
                        currentColunms.Add(val.Key5);
                        lastColunms.Add(val.Key4);
                        currentTablename = val.Key2;
                        list.Add(info);
                    }
                    else
                    {
                        info.currentColumns = currentColunms.ToArray();
                        info.lastColumns = lastColunms.ToArray();
                        info = new ModelDBInfo { currentTable = val.Key2, lastTable = val.Key1 };
                        currentColunms.Clear();
                        lastColunms.Clear();
                        currentColunms.Add(val.Key5);
                        lastColunms.Add(val.Key4);
                        currentTablename = val.Key2;
                        list.Add(info);
                    }
                }
                // Arrays are rebuilt after every row, so the entry for the final run also receives
                // its columns even though no table change follows it.
                info.currentColumns = currentColunms.ToArray();
                info.lastColumns = lastColunms.ToArray();

            }
            return list;
        }

        /// <summary>
        /// 获取对比表信息（非高校）
        /// </summary>
        /// <returns></returns>
        public List<ModelDBInfo> getModelFGAODBInfoList()
        {
            // Runs the same consecutive-run grouping as getModelDBInfoList over the list loaded
            // from setting_jbncnm_feigaoxiao.xlsx.
            List<ModelDBInfo> list = new List<ModelDBInfo>();
            string currentTablename = "";
            List<string> currentColunms = new List<string>();
            List<string> lastColunms = new List<string>();
            ModelDBInfo info = null;
            foreach (var val in _settingJBDBFGAOList)
            {
                if (currentTablename == val.Key2)
                {
                    currentColunms.Add(val.Key5);
                    lastColunms.Add(val.Key4);
                }
                else
                {
                    if (info == null)
                    {
                        info = new ModelDBInfo();
                        info.currentTable = val.Key2;
                        info.lastTable = val.Key1;
                        currentColunms.Clear();
                        lastColunms.Clear();
                        currentColunms.Add(val.Key5);
                        lastColunms.Add(val.Key4);
                        currentTablename = val.Key2;
                        list.Add(info);
                    }
                    else
                    {
                        info.currentColumns = currentColunms.ToArray();
                        info.lastColumns = lastColunms.ToArray();
                        info = new ModelDBInfo { currentTable = val.Key2, lastTable = val.Key1 };
                        currentColunms.Clear();
                        lastColunms.Clear();
                        currentColunms.Add(val.Key5);
                        lastColunms.Add(val.Key4);
                        currentTablename = val.Key2;
                        list.Add(info);
                    }
                }
                // Refreshing after each row guarantees that the last group gets its column arrays.
                info.currentColumns = currentColunms.ToArray();
                info.lastColumns = lastColunms.ToArray();

            }
            return list;
        }

        // 获取fxbjy_00表
        public List<GenericKV<string, string, string, string, string, string, string, string, string>> getFxbJYInfoList(string dqdm)
        {

            #region 处理省市本地化
            // Rows come back with xuhao reduced to its last '_' segment in Key5, with blanks
            // filled from the previous row and Key9 holding relevant_zhibiao.
            List<GenericKV<string, string, string, string, string, string, string, string, string>> list = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();
            DataTable dt = null;

            // Tries the region-specific workbook for dqdm first. The file-existence check is made
            // against the path under the base directory.
            var basicPath = $"FileData/{CurrentYear}/fxbjy/fxbjy_{dqdm}.xlsx";
            bool isFallbackFile = false;
            // Picks a fallback by the shape of dqdm. Two characters give province. Four
            // characters, or an ending of a nonzero digit followed by 7 or 8 zeros, give city. Six
            // characters, or a nonzero digit followed by exactly 5 or 6 zeros, give county. If
            // none apply, fileName stays empty and the path becomes "fxbjy/.xlsx".
            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, basicPath)))
            {
                isFallbackFile = true;
                var fileName = string.Empty;
                // 省
                if (dqdm.Length == 2)
                {
                    fileName = "fxbjy_province";
                }
                else if (dqdm.Length == 4 || Regex.IsMatch(dqdm, @"[1-9]0{7,8}$"))
                {
                    fileName = "fxbjy_city";
                }
                else if (dqdm.Length == 6 || Regex.IsMatch(dqdm, @"[1-9]0{5}$") || Regex.IsMatch(dqdm, @"[1-9]0{6}$"))
                {
                    fileName = "fxbjy_county";
                }

                basicPath = $"FileData/{CurrentYear}/fxbjy/{fileName}.xlsx";
            }

            dt = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, basicPath));
            // Only fallback tables are stored, and only the first time their path is seen.
            if (!basicTableDic.ContainsKey(basicPath) && dt != null)
            {
                if (isFallbackFile)
                {
                    basicTableDic.Add(basicPath, dt);
                }
            }

            // If the chosen workbook produced no table, the fxbjy_00 workbook is loaded in its
            // place.
            if (dt == null)
            {
                dt = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"FileData/{CurrentYear}/fxbjy/fxbjy_00.xlsx"));
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                var kv = new GenericKV<string, string, string, string, string, string, string, string, string>();

                // The first row is read as is, so it must have a xuhao or Split throws. Later rows
                // can leave cells blank and inherit them.
                if (i == 0)
                {
                    kv.Key1 = dr.Get<string>("tablename");
                    kv.Key2 = dr.Get<string>("fxbname");
                    kv.Key3 = dr.Get<string>("zhibiao");
                    kv.Key4 = dr.Get<string>("level_order");
                    var temps = dr.Get<string>("xuhao").Split('_');
                    kv.Key5 = temps[temps.Length - 1];
                    kv.Key6 = dr.Get<string>("data_range");
                    kv.Key7 = dr.Get<string>("reason_type");
                    kv.Key8 = dr.Get<string>("reason");
                }
                else
                {
                    // A blank tablename inherits tablename, fxbname and zhibiao together from the
                    // previous output row.
                    if (string.IsNullOrEmpty(dr.Get<string>("tablename")))
                    { kv.Key1 = list.Last().Key1; kv.Key2 = list.Last().Key2; kv.Key3 = list.Last().Key3; }
                    else
                    {
                        kv.Key1 = dr.Get<string>("tablename");
                        kv.Key2 = dr.Get<string>("fxbname");
                        kv.Key3 = dr.Get<string>("zhibiao");
                    }
                    if (string.IsNullOrEmpty(dr.Get<string>("level_order"))) { kv.Key4 = list.Last().Key4; }
                    else { kv.Key4 = dr.Get<string>("level_order"); }
                    if (string.IsNullOrEmpty(dr.Get<string>("xuhao"))) { kv.Key5 = list.Last().Key5; }
                    else
                    {
                        // Only the last '_' segment is kept. "A_B_7" gives "7", while "A_" has an
                        // empty last segment and so inherits the previous row's value.
                        var temps = dr.Get<string>("xuhao").Split('_');
                        if (string.IsNullOrEmpty(temps[temps.Length - 1]))
                        {
                            kv.Key5 = list.Last().Key5;
                        }
                        else
                        {
                            kv.Key5 = temps[temps.Length - 1];
                        }
                    }
                    if (string.IsNullOrEmpty(dr.Get<string>("data_range"))) { kv.Key6 = list.Last().Key6; }
                    else { kv.Key6 = dr.Get<string>("data_range"); }
                    if (string.IsNullOrEmpty(dr.Get<string>("reason_type"))) { kv.Key7 = list.Last().Key7; }
                    else { kv.Key7 = dr.Get<string>("reason_type"); }
                    if (string.IsNullOrEmpty(dr.Get<string>("reason"))) { kv.Key8 = list.Last().Key8; }
                    else { kv.Key8 = dr.Get<string>("reason"); }
                }
                // relevant_zhibiao is never carried down, so a blank cell stays blank.
                kv.Key9 = dr.Get<string>("relevant_zhibiao");
                list.Add(kv);
            }
            return list;
            #endregion

        }

        /// <summary>
        /// Lists, in file order, the uppercased last '_' segment of xuhao for every row whose table
        /// equals tableName ignoring case. "x_3a" yields "3A".
        /// </summary>
        public List<string> getFxbJYInfoXhList(string tableName)
        {
            List<string> list = new List<string>();
            foreach (var item in _settingFXBDBList)
            {
                if (item.Key1.ToUpper() == tableName.ToUpper())
                {
                    var temps = item.Key5.ToUpper().Split('_');
                    var lastTemp = temps[temps.Length - 1];
                    list.Add(lastTemp);
                }
            }
            return list;
        }

        /// <summary>
        /// Reads fxbjy_{dqdm}.xlsx directly, with no fallback and no cache, and returns only rows
        /// matching tablename and xuhao.
        /// </summary>
        public List<GenericKV<string, string, string, string, string, string, string, string, string>> getFxbJYInfoList(string dqdm, string tablename, string xuhao)
        {
            List<GenericKV<string, string, string, string, string, string, string, string, string>> datalist = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();
            List<GenericKV<string, string, string, string, string, string, string, string, string>> list = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();
            var dt = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"FileData/{CurrentYear}/fxbjy/fxbjy_{dqdm}.xlsx"));

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                var kv = new GenericKV<string, string, string, string, string, string, string, string, string>();

                if (i == 0)
                {
                    kv.Key1 = dr.Get<string>("tablename");
                    kv.Key2 = dr.Get<string>("fxbname");
                    kv.Key3 = dr.Get<string>("zhibiao");
                    kv.Key4 = dr.Get<string>("level_order");
                    // Unlike the other loaders, Key5 keeps the full xuhao here, so the xuhao
                    // argument must match the whole cell, not only its last segment.
                    kv.Key5 = dr.Get<string>("xuhao");
                    kv.Key6 = dr.Get<string>("data_range");
                    kv.Key7 = dr.Get<string>("reason_type");
                    kv.Key8 = dr.Get<string>("reason");
                }
                else
                {
                    // Carry-down reads datalist, which holds every row, so rows filtered out of
                    // the result still supply values to the rows after them.
                    if (string.IsNullOrEmpty(dr.Get<string>("tablename")))
                    { kv.Key1 = datalist.Last().Key1; kv.Key2 = datalist.Last().Key2; kv.Key3 = datalist.Last().Key3; }
                    else
                    {
                        kv.Key1 = dr.Get<string>("tablename");
                        kv.Key2 = dr.Get<string>("fxbname");
                        kv.Key3 = dr.Get<string>("zhibiao");
                    }
                    if (string.IsNullOrEmpty(dr.Get<string>("level_order"))) { kv.Key4 = datalist.Last().Key4; }
                    else { kv.Key4 = dr.Get<string>("level_order"); }
                    if (string.IsNullOrEmpty(dr.Get<string>("xuhao"))) { kv.Key5 = datalist.Last().Key5; }
                    else { kv.Key5 = dr.Get<string>("xuhao"); }
                    if (string.IsNullOrEmpty(dr.Get<string>("data_range"))) { kv.Key6 = datalist.Last().Key6; }
                    else { kv.Key6 = dr.Get<string>("data_range"); }
                    if (string.IsNullOrEmpty(dr.Get<string>("reason_type"))) { kv.Key7 = datalist.Last().Key7; }
                    else { kv.Key7 = dr.Get<string>("reason_type"); }
                    if (string.IsNullOrEmpty(dr.Get<string>("reason"))) { kv.Key8 = datalist.Last().Key8; }
                    else { kv.Key8 = dr.Get<string>("reason"); }
                }
                kv.Key9 = dr.Get<string>("relevant_zhibiao");
                datalist.Add(kv);

                // Both values are compared ignoring case, and the comparison runs on the values
                // after carry-down.
                if (kv.Key1.ToUpper() == tablename.ToUpper() && kv.Key5.ToUpper() == xuhao.ToUpper())
                {
                    list.Add(kv);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the rows whose current-year table equals tablename ignoring case. The list holds
        /// the same GenericKV objects stored in _settingYYList, so changing them changes later
        /// results.
        /// </summary>
        public List<GenericKV<string, string, string, string, string, string, string, string, string>> getYYColumnList(string tablename)
        {
            List<GenericKV<string, string, string, string, string, string, string, string, string>> list = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();
            foreach (var item in _settingYYList)
            {
                if (item.Key1.ToUpper() == tablename.ToUpper())
                {
                    list.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// Applies the same consecutive-run reduction as getFxbInfoList but maps each run's first
        /// row to a ModelFXBInfo: TableName from Key1 and FXBBH from Key2.
        /// </summary>
        public List<ModelFXBInfo> SelectByIsJYTable()
        {
            string lastTableName = "";
            List<ModelFXBInfo> list = new List<ModelFXBInfo>();

            foreach (var item in _settingFXBDBList)
            {
                if (lastTableName != item.Key1)
                {
                    ModelFXBInfo fxbInfo = new ModelFXBInfo();
                    fxbInfo.TableName = item.Key1;
                    fxbInfo.FXBBH = item.Key2;
                    list.Add(fxbInfo);
                    lastTableName = item.Key1;
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the zhibiao of the first row whose table equals tableName and whose xuhao suffix
        /// equals xuhao, both ignoring case. It returns "" both when nothing matches and when any
        /// exception occurs, such as a null argument.
        /// </summary>
        public string getZhibiaoName(string tableName, string xuhao)
        {
            try
            {

                foreach (var item in _settingFxbZhibiaoList)
                {
                    if (item.Key1 != null && item.Key5 != null && item.Key1.ToUpper() == tableName.ToUpper())
                    {

                        // Takes the text after the last '_'. For "T_3", LastIndexOf gives 1 and
                        // Substring(2, 1) gives "3". With no '_', LastIndexOf gives -1, so the
                        // whole value is used.
                        var tempXuhao = item.Key5.Substring(item.Key5.LastIndexOf("_") + 1, item.Key5.Length - item.Key5.LastIndexOf("_") - 1);
                        if (tempXuhao.ToUpper() == xuhao.ToUpper())
                        {
                            return item.Key3;
                        }

                    }
                }
            }
            catch (Exception)
            {

                return "";
            }

            return "";
        }

        // 获取本地化fxbjy_00表
        public List<GenericKV<string, string, string, string, string, string, string, string, string>> GetFxbJYInfoList(string fxbjyConfigFilePath)
        {

            // Loads a caller-given workbook path, relative to the base directory, instead of
            // deriving one from a region code. It uses the same row decoding and carry-down as
            // getFxbJYInfoList(dqdm).
            List<GenericKV<string, string, string, string, string, string, string, string, string>> list = new List<GenericKV<string, string, string, string, string, string, string, string, string>>();
            var dt = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fxbjyConfigFilePath));
            // If the given workbook yields no table, the fxbjy_00 workbook is used, so a caller
            // always receives rows in the same layout.
            if (dt == null)
            {
                dt = GemBoxExcelHelper.ExportToDatatable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"FileData/{CurrentYear}/fxbjy/fxbjy_00.xlsx"));
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                var kv = new GenericKV<string, string, string, string, string, string, string, string, string>();

                if (i == 0)
                {
                    kv.Key1 = dr.Get<string>("tablename");
                    kv.Key2 = dr.Get<string>("fxbname");
                    kv.Key3 = dr.Get<string>("zhibiao");
                    kv.Key4 = dr.Get<string>("level_order");
                    // As in the region overload, the first row needs a non-null xuhao, and only
                    // its last '_' segment is kept.
                    var temps = dr.Get<string>("xuhao").Split('_');
                    kv.Key5 = temps[temps.Length - 1];
                    kv.Key6 = dr.Get<string>("data_range");
                    kv.Key7 = dr.Get<string>("reason_type");
                    kv.Key8 = dr.Get<string>("reason");
                }
                else
                {
                    // A blank tablename copies tablename, fxbname and zhibiao from the previous
                    // output row as one group.
                    if (string.IsNullOrEmpty(dr.Get<string>("tablename")))
                    { kv.Key1 = list.Last().Key1; kv.Key2 = list.Last().Key2; kv.Key3 = list.Last().Key3; }
                    else
                    {
                        kv.Key1 = dr.Get<string>("tablename");
                        kv.Key2 = dr.Get<string>("fxbname");
                        kv.Key3 = dr.Get<string>("zhibiao");
                    }
                    if (string.IsNullOrEmpty(dr.Get<string>("level_order"))) { kv.Key4 = list.Last().Key4; }
                    else { kv.Key4 = dr.Get<string>("level_order"); }
                    if (string.IsNullOrEmpty(dr.Get<string>("xuhao"))) { kv.Key5 = list.Last().Key5; }
                    else
                    {
                        var temps = dr.Get<string>("xuhao").Split('_');
                        if (string.IsNullOrEmpty(temps[temps.Length - 1]))
                        {
                            kv.Key5 = list.Last().Key5;
                        }
                        else
                        {
                            kv.Key5 = temps[temps.Length - 1];
                        }
                    }
                    if (string.IsNullOrEmpty(dr.Get<string>("data_range"))) { kv.Key6 = list.Last().Key6; }
                    else { kv.Key6 = dr.Get<string>("data_range"); }
                    if (string.IsNullOrEmpty(dr.Get<string>("reason_type"))) { kv.Key7 = list.Last().Key7; }
                    else { kv.Key7 = dr.Get<string>("reason_type"); }
                    if (string.IsNullOrEmpty(dr.Get<string>("reason"))) { kv.Key8 = list.Last().Key8; }
                    else { kv.Key8 = dr.Get<string>("reason"); }
                }
                // relevant_zhibiao is copied only from its own row, never inherited.
                kv.Key9 = dr.Get<string>("relevant_zhibiao");
                list.Add(kv);
            }
            return list;

        }
    }
}
