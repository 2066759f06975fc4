/*
 * Picks the report for a unit and builds its per-table setting items; Get and GetJBPrinter both go
 * through CreateItems and differ only in forcing read-only. Spliter reads the split mode from the
 * data state and the stage category codes from JTableZXXCFHelper.xxlbdmcf. In proportional mode it
 * derives stage ratios from j2_1 student counts and spreads each whole-school row over stage rows,
 * adding missing ones. In manual mode it overwrites each whole-school row with the sum of its
 * stage rows. Rows are paired by the gjcf and reserved values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Unity;

namespace Beldevo.Year_2020_Rep.JTableLibCollection
{
    /// <summary>
    /// 单位基表集合: 报表选择, 表设置列表, 中小学拆分
    /// 拆分表的数据行以 (zxxcfxxlb, gjcf, reserved) 区分, 全校行的 zxxcfxxlb 为单位的学校类别代码
    /// </summary>
    public class JTableCollection : IJTableCollection
    {
        /// <summary>
        /// Written to only when the proportional split finds no students.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(JTableCollection));

        /// <summary>
        /// 学段名称, 与 JTableZXXCFHelper.xxlbdmcf 中的位置对应
        /// </summary>
        private static readonly string[] XDMC = new string[] { "小学", "初中", "高中" };

        /// <summary>
        /// j2_1 中各学段学生数列名的后缀 (j_sl_nc年初 / j_sl_nm年末 + 后缀), 与 xxlbdmcf 中的位置对应
        /// </summary>
        private static readonly string[] XDLM = new string[] { "xx", "cz", "gz" };

        #region 报表与表设置

        /// <summary>
        /// 单位应填报的报表: 地区代码以 00 结尾的(市级及以上)为市级表1, 其余为区县表1; 没有单位或地区代码时为 None
        /// </summary>
        public Reporters CheckReporter(JTableSetting setting)
        {
            if (setting == null || string.IsNullOrEmpty(setting.DWDM) || string.IsNullOrEmpty(setting.DQDM))
            {
                return Reporters.None;
            }
            // The region code is trimmed first; for example 120100 yields 市级表1 and 120101 yields
            // 区县表1.
            return setting.DQDM.Trim().EndsWith("00") ? Reporters.市级表1 : Reporters.区县表1;
        }

        /// <summary>
        /// 单位各表的设置: 先全校各表, 拆分时再按学段(小学/初中/高中)各表; 非同级拆分表为拆分父表
        /// </summary>
        public ObservableCollection<JTableSettingItem> Get(ModelReporter reporter, JTableSetting setting, ModelJTableDataState dataState)
        {
            return CreateItems(reporter, setting, dataState, false);
        }

        /// <summary>
        /// 打印/预览用的各表设置, 全部只读
        /// </summary>
        public ObservableCollection<JTableSettingItem> GetJBPrinter(ModelReporter reporter, JTableSetting setting, ModelJTableDataState dataState)
        {
            return CreateItems(reporter, setting, dataState, true);
        }

        private ObservableCollection<JTableSettingItem> CreateItems(ModelReporter reporter, JTableSetting setting, ModelJTableDataState dataState, bool readOnly)
        {
            var items = new ObservableCollection<JTableSettingItem>();
            // A missing data state is treated as no split.
            sbyte mode = dataState == null ? (sbyte)ZXXCFMODEEnum.NOT : dataState.ZXXCFMode;
            // Index 0 is always the whole-school entry, built from the unit's own category code
            // and name; stage entries follow it.
            var xxlbs = new List<GenericKV<short, string>>() { new GenericKV<short, string>(setting.XXLBDM, setting.XXLB) };
            int[] parts;
            // For example, category 414 maps to {61, 413, 0}, which adds 小学 and 初中 entries, skips
            // high school and leaves three entries. XDMC is indexed by the same position, so the
            // two arrays must stay aligned.
            if (mode > 0 && JTableZXXCFHelper.xxlbdmcf.TryGetValue(setting.XXLBDM, out parts))
            {
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i] > 0) { xxlbs.Add(new GenericKV<short, string>((short)parts[i], XDMC[i])); }
                }
            }
            // Category is the outer loop, so every table for the whole school comes first, then
            // every table for each stage, each block in reporter.Tables order.
            for (int k = 0; k < xxlbs.Count; k++)
            {
                bool whole = k == 0;
                foreach (ModelReporterItem table in reporter.Tables)
                {
                    JTableSettingItem item = NewItem(setting);
                    item.Sign = table.Sign;
                    item.DataTableName = table.DataTableName;
                    // Stage items get the stage name appended, while Name2 keeps the plain table
                    // name.
                    item.Name = whole ? table.Name : string.Format("{0}({1})", table.Name, xxlbs[k].Key2);
                    item.Name2 = table.Name;
                    item.XXLB = xxlbs[k].Key2;
                    item.zxxcfxxlb = xxlbs[k].Key1;
                    //按比例拆分时学段表由拆分得出, 按报表拆分时全校表由各学段汇总得出
                    item.ReadOnly = readOnly || (mode == (sbyte)ZXXCFMODEEnum.XX && !whole) || (mode == (sbyte)ZXXCFMODEEnum.ZXX && whole && xxlbs.Count > 1);
                    if (table.IsGJCF)
                    {
                        // The clone is taken before IsGJCFParent is set on the parent.
                        item.Child = item.Clone() as JTableSettingItem;
                        item.IsGJCFParent = true;
                    }
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Copies only unit-level fields; CreateItems then fills the per-table and per-stage
        /// fields.
        /// </summary>
        private static JTableSettingItem NewItem(JTableSetting setting)
        {
            JTableSettingItem item = new JTableSettingItem();
            item.DWDM = setting.DWDM;
            item.DWMC = setting.DWMC;
            item.DQDM = setting.DQDM;
            item.DQMC = setting.DQMC;
            item.LSGXDM = setting.LSGXDM;
            item.LSGX = setting.LSGX;
            item.XXLBDM = setting.XXLBDM;
            item.CXFLDM = setting.CXFLDM;
            item.JGS = setting.JGS;
            item.ZXXLB = setting.ZXXLB;
            item.DWOption = setting.DWOption;
            return item;
        }

        #endregion

        #region 中小学拆分

        /// <summary>
        /// 把各表的全校行拆到各学段行 (中小学拆分)。
        /// 拆分方式 1: 按 j2_1 全校行中各学段年初、年末学生数之和的比例拆分, 末个学段取余数, 各学段之和等于全校; 学生数全为零返回 false。
        /// 拆分方式 2: 保留报表中填写的各学段行, 全校行为各学段之和。
        /// 缺少的学段行加在全校行所在的表中。
        /// </summary>
        public bool Spliter(ModelReporter reporter, JTableSetting setting, ModelJTableDataState dataState, List<ModelJTableMapping> mappings, DataTable[] datas)
        {
            int[] parts;
            // Returning true here means nothing needed doing, not that a split happened.
            if (dataState == null || dataState.ZXXCFMode <= 0 || !JTableZXXCFHelper.xxlbdmcf.TryGetValue(setting.XXLBDM, out parts))
            {
                return true;
            }
            short xxlbdm = setting.XXLBDM;
            // Parallel to parts. In manual mode it stays all zeros and is never used, because only
            // Distribute reads it.
            double[] ratios = new double[parts.Length];
            if (dataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.XX)
            {
                // Takes the first j2_1 whole-school row with gjcf 0 and reserved 0. If none
                // exists, students stays null, the total stays 0 and the method returns false.
                DataRow students = FindRow(datas, "j2_1", row => IsWhole(row, xxlbdm) && row.Get<short>("gjcf") == 0 && row.Get<int>("reserved") == 0);
                double total = 0;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i] > 0 && students != null)
                    {
                        // For example, with 414, j_sl_ncxx+j_sl_nmxx = 300+320 and
                        // j_sl_nccz+j_sl_nmcz = 180+200 give a total of 1000 and ratios 0.62,
                        // 0.38, 0. Missing or empty cells read as 0.
                        ratios[i] = students.Get<double>("j_sl_nc" + XDLM[i]) + students.Get<double>("j_sl_nm" + XDLM[i]);
                        total += ratios[i];
                    }
                }
                // Returns false before any table is touched, so no data is half split.
                if (total <= 0)
                {
                    log.InfoFormat("单位{0}年初年末学生数为零, 不能按比例拆分", setting.DWDM);
                    return false;
                }
                for (int i = 0; i < parts.Length; i++)
                {
                    ratios[i] = ratios[i] / total;
                    // Each ratio is stored under its stage category code as text, for example "61"
                    // → 0.62.
                    if (parts[i] > 0) { setting.SettingValues[parts[i].ToString()] = ratios[i]; }
                }
            }

            foreach (DataTable table in datas)
            {
                ModelReporterItem reporterItem = reporter.Tables.Find(itor => string.Compare(itor.DataTableName, table.TableName, true) == 0);
                ModelJTableMapping mapping = reporterItem == null ? null : mappings.Find(itor => itor.Sign == reporterItem.Sign);
                // Tables with no mapping, or with no zxxcfxxlb column, are left unchanged.
                if (mapping == null || !table.Columns.Contains("zxxcfxxlb")) { continue; }
                // Only mapped numeric data-cell columns are split or summed. Other columns keep
                // whatever values AddPartRow copied from the whole row.
                List<string> columns = mapping.Items.Where(itor => itor.IsDataCell && !string.IsNullOrEmpty(itor.DataColumnName)
                    && table.Columns.Contains(itor.DataColumnName) && IsNumber(table.Columns[itor.DataColumnName].DataType))
                    .Select(itor => itor.DataColumnName).Distinct().ToList();
                // Iterates a fixed list because AddPartRow adds rows to this same table inside the
                // loop.
                foreach (DataRow whole in table.Rows.Cast<DataRow>().ToList())
                {
                    // A row whose zxxcfxxlb is 0 also counts as whole.
                    if (!IsWhole(whole, xxlbdm)) { continue; }
                    short gjcf = whole.Get<short>("gjcf");
                    int reserved = whole.Get<int>("reserved");
                    DataRow[] partRows = new DataRow[parts.Length];
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (parts[i] <= 0) { continue; }
                        short code = (short)parts[i];
                        // A stage row belongs to a whole row only when gjcf and reserved both
                        // match, so each whole row gets its own set of stage rows.
                        partRows[i] = FindRow(datas, table.TableName, row => row.Get<short>("zxxcfxxlb") == code && row.Get<short>("gjcf") == gjcf && row.Get<int>("reserved") == reserved);
                        // Only proportional mode creates missing stage rows. In manual mode an
                        // absent stage simply adds nothing to the sum.
                        if (partRows[i] == null && dataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.XX)
                        {
                            partRows[i] = AddPartRow(whole, code);
                        }
                    }
                    if (dataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.XX)
                    {
                        Distribute(whole, partRows, ratios, columns);
                    }
                    else if (partRows.Any(itor => itor != null))
                    {
                        Summarize(whole, partRows, columns);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 按比例把全校行的值分到各学段行, 末个有学生的学段取余数
        /// </summary>
        private static void Distribute(DataRow whole, DataRow[] partRows, double[] ratios, List<string> columns)
        {
            // The last stage that has both a row and a positive ratio takes the remainder, so
            // after rounding the stage values still add up to the whole value.
            int last = -1;
            for (int i = 0; i < partRows.Length; i++)
            {
                // Rows with a zero ratio receive 0 and never take the remainder.
                if (partRows[i] != null && ratios[i] > 0) { last = i; }
            }
            foreach (string column in columns)
            {
                Type type = whole.Table.Columns[column].DataType;
                double value = whole.Get<double>(column);
                double rest = value;
                for (int i = 0; i < partRows.Length; i++)
                {
                    if (partRows[i] == null) { continue; }
                    // For example, a value of 3 with ratios 0.5 and 0.5 works out as follows: the
                    // first stage gets Round(1.5) = 2, the rest becomes 1, and the last stage gets
                    // 1 rather than 2, so the total stays 3.
                    double part = Round(i == last ? rest : value * ratios[i], type);
                    rest -= part;
                    // Values are rounded to the column's precision first, so integer columns
                    // receive whole numbers.
                    partRows[i][column] = Convert.ChangeType(part, type);
                }
            }
        }

        /// <summary>
        /// 全校行为各学段行之和
        /// </summary>
        private static void Summarize(DataRow whole, DataRow[] partRows, List<string> columns)
        {
            foreach (string column in columns)
            {
                Type type = whole.Table.Columns[column].DataType;
                // Absent stage rows are skipped, and empty cells count as 0.
                double sum = partRows.Where(itor => itor != null).Sum(itor => itor.Get<double>(column));
                whole[column] = Convert.ChangeType(Round(sum, type), type);
            }
        }

        private static DataRow AddPartRow(DataRow whole, short code)
        {
            DataTable table = whole.Table;
            DataRow row = table.NewRow();
            // Copying the whole row carries over gjcf and reserved, so FindRow matches this row to
            // the same whole row later.
            row.ItemArray = whole.ItemArray;
            row["zxxcfxxlb"] = Convert.ChangeType(code, table.Columns["zxxcfxxlb"].DataType);
            if (table.Columns.Contains("RecordID"))
            {
                // The RecordID is reset to the column type's empty default, so the new row does
                // not carry the whole row's RecordID.
                row["RecordID"] = table.Columns["RecordID"].DataType.Converter();
            }
            table.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// Searches every table with this name, ignoring case, and returns the first matching row
        /// or null.
        /// </summary>
        private static DataRow FindRow(DataTable[] datas, string tableName, Func<DataRow, bool> match)
        {
            foreach (DataTable table in datas)
            {
                if (string.Compare(table.TableName, tableName, true) != 0) { continue; }
                foreach (DataRow row in table.Rows)
                {
                    if (match(row)) { return row; }
                }
            }
            return null;
        }

        /// <summary>
        /// 全校行: zxxcfxxlb 为单位的学校类别代码(或未填)
        /// </summary>
        private static bool IsWhole(DataRow row, short xxlbdm)
        {
            short zxxcfxxlb = row.Get<short>("zxxcfxxlb");
            // If the zxxcfxxlb column is missing, Get returns 0, so every row counts as whole.
            return zxxcfxxlb == xxlbdm || zxxcfxxlb == 0;
        }

        private static bool IsNumber(Type type)
        {
            TypeCode code = Type.GetTypeCode(type);
            // SByte through Decimal covers the integer, float and decimal type codes, but not
            // Boolean or Char.
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        private static double Round(double value, Type type)
        {
            TypeCode code = Type.GetTypeCode(type);
            // Float, double and decimal columns are rounded to 2 places; other types are rounded
            // to an integer, away from zero, so 62.5 becomes 63.
            return code == TypeCode.Single || code == TypeCode.Double || code == TypeCode.Decimal
                ? Math.Round(value, 2, MidpointRounding.AwayFromZero)
                : Math.Round(value, MidpointRounding.AwayFromZero);
        }

        #endregion
    }
}
