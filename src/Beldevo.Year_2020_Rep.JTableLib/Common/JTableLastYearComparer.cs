/*
 * Supplies last-year values to the comparison panel and turns a last-year and current pair into a
 * percentage change. Load reads each requested table, restricted to the unit's rows, either from a
 * last-year data package when the configured file exists or from the last-year account's database
 * file. It stores them in _LastYearData by table name. CompareColumn then finds the row matching a
 * table setting's split keys and fills each compare entry, so it relies on Load having run for the
 * same tables. Settings are read from UserContext.Instance.ComparSetting on every call, so a
 * change there takes effect at the next call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.DataTransService;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using Beldevo.Year_2020_Rep.Unity;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    /// <summary>
    /// 与上年数据对比: 对比设置为 UserContext.ComparSetting, 上年数据取自上年数据文件 (有时) 或上年账套的数据库文件
    /// </summary>
    public class JTableLastYearComparer : IJTableDataComparable
    {
        /// <summary>
        /// 上年为零、本年不为零时 (无法计算增减) 的文字
        /// </summary>
        public const string CanNotCompare = "不可比";

        /// <summary>
        /// 单位的上年数据, 每张表一个 DataTable
        /// </summary>
        private DataSet _LastYearData = new DataSet();

        #region IJTableDataComparable

        public bool isHavedSetting()
        {
            ModelComparedSetting setting = GetModelComparedSetting();
            if (setting == null)
                return false;
            // The web edition needs a last-year data file; other editions need a last-year
            // database name that is not the "no last-year account" option text.
            if (ConnectionManager.Instance.DataBaseOption == DataBaseOptions.OutPublishWeb)
                return !string.IsNullOrEmpty(setting.LastDataFile);
            return !string.IsNullOrEmpty(setting.LastDataBase) && setting.LastDataBase != "无上年账套";
        }

        public ModelComparedSetting GetModelComparedSetting()
        {
            return UserContext.Instance.ComparSetting;
        }

        public void Load(JTableSetting setting, string[] tables)
        {
            // The data is reset first, so without a setting the set stays empty and CompareColumn
            // later fills every value with an empty string.
            _LastYearData = new DataSet();
            if (!isHavedSetting())
                return;
            ModelComparedSetting cmp = GetModelComparedSetting();
            // A configured file that no longer exists falls back to reading the last-year
            // database.
            bool fromFile = !string.IsNullOrEmpty(cmp.LastDataFile) && File.Exists(cmp.LastDataFile);
            foreach (string name in tables)
            {
                DataTable table;
                if (fromFile)
                {
                    table = ZipFileModel.ReadTable(cmp.LastDataFile, name);
                    // Select() returns a separate array of the rows, so rows can be removed from
                    // the table while looping over it.
                    foreach (DataRow row in table.Select())
                    {
                        if (row.Get<string>("dwdm") != setting.DWDM)
                            table.Rows.Remove(row);
                    }
                }
                else
                {
                    table = setting_jbdbyy.ReadTable(setting_jbdbyy.LastDataBaseFile(cmp), name, "*", "dwdm=@p0", setting.DWDM);
                }
                // The table is renamed to the requested name so CompareColumn can find it
                // whichever source it came from; a name repeated in tables makes Tables.Add throw.
                table.TableName = name;
                _LastYearData.Tables.Add(table);
            }
        }

        public void CompareColumn(List<ModelJTableCompareData> list, JTableSettingItem setting, ModelJTableMappingItem item, object value, CellEventArgs e)
        {
            DataRow lastRow = null;
            // DataTableName is used first, then Sign; the name indexer gives null for a table that
            // wasn't loaded.
            DataTable table = _LastYearData.Tables[setting.DataTableName ?? setting.Sign];
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    // The first row whose zxxcfxxlb, gjcf and reserved all equal the setting's
                    // values is used; if none matches, lastRow stays null.
                    if (row.Get<int>("zxxcfxxlb") == setting.zxxcfxxlb && row.Get<int>("gjcf") == setting.gjcf && row.Get<int>("reserved") == setting.Reserved)
                    {
                        lastRow = row;
                        break;
                    }
                }
            }
            foreach (ModelJTableCompareData data in list)
            {
                string column = string.IsNullOrEmpty(data.LastColumnName) ? data.ColumnName : data.LastColumnName;
                // The value is empty when no row matched or the column is absent; otherwise the
                // double is formatted, so 12.5 becomes "12.5".
                data.StrLastYearValue = lastRow == null || !lastRow.Table.Columns.Contains(column) ? string.Empty : lastRow.Get<double>(column).ToString();
            }
        }

        public string ComparLastAndCurrent(string last, string current)
        {
            double lastValue, currentValue;
            if (!double.TryParse(last, out lastValue) || !double.TryParse(current, out currentValue))
                return string.Empty;
            if (lastValue == 0)
                return currentValue == 0 ? "0.00" : CanNotCompare;
            // The change is relative to the absolute last-year value. Example: last 200 and
            // current 250 give 50/200*100 = "25.00"; last -200 and current -100 give 100/200*100 =
            // "50.00". If either text isn't a number, the result is empty.
            return ((currentValue - lastValue) / Math.Abs(lastValue) * 100).ToString("0.00");
        }

        #endregion
    }
}
