/*
 * Reads the shipped 2020 settings workbooks through JTableSettingHelper and checks its lookups.
 * These cover tooltips and names by column or by sheet cell, comparison columns and their
 * positions, and prior-year table groups. They also cover the analysis-check (fxbjy) lists and
 * their fallback from region code to defaults, and the skipping of rows with blank cells. The last
 * test copies the 2020 settings into a 2099 folder, writes its own setting_jbjs.xlsx there, and
 * deletes both folders afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model._2015;
using Beldevo.Year_2020_Rep.Unity;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Beldevo.Year_2020_Rep.JTableLib.Tests
{
    /// <summary>
    /// JTableSettingHelper 读取随程序发布的 2020 年配置表 (jtable/2020, FileData/2020/fxbjy)
    /// </summary>
    [Collection("Singletons")]
    public class JTableSettingHelperTests
    {
        /// <summary>
        /// The year is set to 2020 before the singleton is used, so lookups resolve against the
        /// 2020 folders even when another test has changed the year.
        /// </summary>
        private static JTableSettingHelper Helper()
        {
            UserContext.Instance.CurrentYear = 2020;
            return JTableSettingHelper.Instance;
        }

        [Fact]
        public void TooltipOnTheMappedDataCell()
        {
            var helper = Helper();
            // j1_1 的机构数: 位置取自表映射
            int[] cell = ReporterConfigratrue.GetMapping(2020, "j1_1").Items.Single(i => i.DataColumnName == "j_sl_jgs").ExcelPosition;
            string tip = "机构数：填报本单位所属独立核算机构的个数。";
            Assert.Equal(tip, helper.GetTooltip("j1_1", "j_sl_jgs"));
            Assert.Equal("非同级财政补助收入", helper.GetName("j2_2", "j_bnsr_fczzxz"));
            Assert.Equal(tip, helper.GetTooltip2("j1_1", cell[0], cell[1]));
            // The cell to the right of the data cell has no tooltip, and the column used to show a
            // tooltip is the data cell's own column.
            Assert.Null(helper.GetTooltip2("j1_1", cell[0], cell[1] + 1));
            Assert.Equal(cell[1], helper.GetTooltipShowColumn("j1_1", cell[0], cell[1]));
        }

        [Fact]
        public void CompareDataListIsTheMappedDataColumn()
        {
            var helper = Helper();
            var mapping = ReporterConfigratrue.GetMapping(2020, "j1_2");
            int[] first = mapping.Items.Single(i => i.DataColumnName == "j_bnsr_zj").ExcelPosition;
            // Only the mapped data column counts as a database column; the column next to it does
            // not.
            Assert.True(helper.isDBColumn("j1_2", first[1]));
            Assert.False(helper.isDBColumn("j1_2", first[1] + 1));
            // 上年、增减两列显示在表头行数据列的右侧
            Assert.Equal(new[] { "2", (first[1] + 1).ToString() }, helper.getDBPostion("j1_2"));

            // The four comparison entries must each sit at the sheet position their mapping gives
            // for their column.
            List<ModelJTableCompareData> list = helper.getCompareDataList("j1_2", first[0], first[1]);
            Assert.Equal(4, list.Count);
            Assert.All(list, d => Assert.Equal(new[] { d.Row, d.Column }, mapping.Items.Single(i => i.DataColumnName == d.ColumnName).ExcelPosition));
            Assert.Equal("j_bnsr_zj", list[0].LastColumnName);
        }

        [Fact]
        public void DBInfoListNamesTablesOfEveryGroup()
        {
            var helper = Helper();
            // Two prior-year groups; the second compares j1_2 with itself, using the same two
            // columns in both years.
            List<ModelDBInfo> list = helper.getModelDBInfoList();
            Assert.Equal(2, list.Count);
            Assert.Equal("j1_2", list[1].currentTable);
            Assert.Equal("j1_2", list[1].lastTable);
            Assert.Equal(new[] { "j_bnsr_zj", "j_bnsr_fczzxz" }, list[1].currentColumns);
            Assert.Equal(new[] { "j_bnsr_zj", "j_bnsr_fczzxz" }, list[1].lastColumns);
            Assert.Equal("j2_2", helper.getModelFGAODBInfoList()[1].currentTable);
        }

        [Fact]
        public void FxbjyListFallsBackToProvinceThenDefault()
        {
            var helper = Helper();
            // Region code "11" has its own four-row list. Code "3" has none, so it falls back to
            // the default list, whose first range is -10~30.
            var province = helper.getFxbJYInfoList("11");
            Assert.Equal(4, province.Count);
            // 空白行沿用上一行
            Assert.Equal(new[] { "fxb1", "1", "-15~35", "2", "学校合并、撤销或新建。" },
                new[] { province[1].Key1, province[1].Key5, province[1].Key6, province[1].Key7, province[1].Key8 });
            Assert.Equal("fxb1_1", province[2].Key9);
            Assert.Equal("-10~30", helper.getFxbJYInfoList("3")[0].Key6);
            // 工作目录不是程序目录时, 单位自己的 fxbjy_00.xlsx 仍按程序目录找到
            string cwd = Directory.GetCurrentDirectory();
            // The working directory is moved to the temp folder and restored in finally, so a
            // failed assertion does not leave other tests running from the wrong directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try
            {
                Assert.Equal("-10~30", helper.getFxbJYInfoList("00")[0].Key6);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void FxbSettingsAnswerQueries()
        {
            var helper = Helper();
            // Table names are matched without regard to case ("FXB1" finds fxb1), and fxb2 is not
            // checked for code "3".
            Assert.True(helper.isJY("FXB1", "3"));
            Assert.False(helper.isJY("fxb2", "3"));
            Assert.Equal(new[] { "1", "2", "3" }, helper.getFxbJYInfoXhList("fxb1"));
            Assert.Equal(new[] { "fxb1", "fxb2" }, helper.SelectByIsJYTable().Select(i => i.TableName));
            Assert.Equal("其中：生均公用经费支出", helper.getZhibiaoName("fxb2", "2"));
            // Filtering by table and indicator narrows the list for "00" to exactly one row.
            Assert.Single(helper.getFxbJYInfoList("00", "fxb1", "fxb1_2"));
            Assert.Equal(new[] { "3", "6" }, helper.getYYColumnList("j1_2").Select(i => i.Key4));
        }

        [Fact]
        public void RowsWithEmptyCellsAreSkipped()
        {
            // 2099 年: 沿用 2020 年的配置表 (其中没有 2099 年的表名列), 基表解释表中一行提示未填列数
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string dir in new[] { "jtable", "FileData" })
            {
                string from = Path.Combine(baseDir, dir, "2020");
                foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                {
                    string to = Path.Combine(baseDir, dir, "2099", Path.GetRelativePath(from, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(file, to, true);
                }
            }
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet();
            string[][] rows = { new[] { "table2099", "name", "column2099", "tooltip", "position", "row_num", "cloumn_num" }, new[] { "j1_1", "机构数", "j_sl_jgs", "提示", "3,2", "", "" } };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                    row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            using (var stream = File.Create(Path.Combine(baseDir, "jtable", "2099", "setting_jbjs.xlsx")))
                book.Write(stream);
            try
            {
                UserContext.Instance.CurrentYear = 2099;
                // A new helper is created instead of the singleton, so it loads the 2099 files.
                var helper = new JTableSettingHelper();
                // The row with empty cells is skipped, so there is no tooltip, and the column to
                // show it in is returned unchanged as 2.
                Assert.Null(helper.GetTooltip("j1_1", "j_sl_jgs"));
                Assert.Equal(2, helper.GetTooltipShowColumn("j1_1", 3, 2));
                // 指标表中无表名、无序号的行在匹配行之前
                helper.SettingFXBZHIBIAODBList.Insert(0, new GenericKV<string, string, string, string, string, string, string, string, string>());
                Assert.Equal("其中：生均公用经费支出", helper.getZhibiaoName("fxb2", "2"));
            }
            finally
            {
                // Runs even when an assertion fails: it restores the year and deletes both 2099
                // folders so later tests see only the 2020 settings.
                UserContext.Instance.CurrentYear = 2020;
                Directory.Delete(Path.Combine(baseDir, "jtable", "2099"), true);
                Directory.Delete(Path.Combine(baseDir, "FileData", "2099"), true);
            }
        }
    }
}
