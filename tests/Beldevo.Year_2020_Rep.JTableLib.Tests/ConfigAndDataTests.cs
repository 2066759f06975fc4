/*
 * Tests the data layer against a temporary SQLite database: DataState writes to the appvar table,
 * the shipped 2020 report configuration and its mappings, and DataAchieve saving, reading and
 * deleting a unit's rows. It also checks that a failed save leaves nothing behind, and the
 * prior-year check that moves between two database files. Every test starts on D1_2020.db3 through
 * the constructor. The Singletons collection keeps these tests from running in parallel with other
 * tests that change the same singletons (UserContext, DataState, DALResolver).
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.DataAccess.Code;
using Beldevo.Year_2020_Rep.DataAccess.Fxbjy;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Beldevo.Year_2020_Rep.JTableLib.Tests
{
    /// <summary>
    /// 报表配置、DataState、SQLite 数据层, 每个测试一个临时数据库文件
    /// </summary>
    [Collection("Singletons")]
    public class ConfigAndDataTests : TempDatabaseTest
    {
        /// <summary>
        /// xUnit builds the class once for each test, so this runs before every Fact and points the
        /// data layer at D1_2020.db3.
        /// </summary>
        public ConfigAndDataTests()
        {
            UseDatabase("D1_2020.db3");
        }

        [Fact]
        public void DataState_WritesSubmitEnable_NotWhenReadOnly()
        {
            IDALCode dal = DALResolver.Instance.Resolve<IDALCode>();
            // Each state call is expected to rewrite submit_enable: jbEdit gives "1" and
            // fxbProduce gives "2". fxbJYProduce is what turns isFxbjyEnabled from false to true.
            DataState.Instance.jbEdit();
            Assert.Equal("1", dal.GetAppVar("submit_enable", "").Value);
            DataState.Instance.fxbProduce();
            Assert.Equal("2", dal.GetAppVar("submit_enable", "").Value);
            Assert.False(DataState.Instance.isFxbjyEnabled());
            DataState.Instance.fxbJYProduce();
            Assert.True(DataState.Instance.isFxbjyEnabled());

            // With a read-only database option, jbEdit is expected to record "3" instead of "1".
            // The single row left in appvar shows that every state call updated the same
            // submit_enable entry and added no new rows.
            UserContext.Instance.DataBaseOption = DataBaseOptions.ReadOnly;
            DataState.Instance.jbEdit();
            Assert.Equal("3", dal.GetAppVar("submit_enable", "").Value);
            Assert.Equal(1L, DataBaseHelper.ExecuteScalar("SELECT COUNT(*) FROM appvar"));
        }

        [Fact]
        public void ReporterConfig_ReadsShipped2020Configuration()
        {
            // These assertions are tied to the shipped XML and mapping files, so changing those
            // files will break this test even when the code is unchanged.
            ModelReporter reporter = ReporterConfigratrue.ReadReport(2020, Reporters.gjcf);
            Assert.True(reporter.Tables.Single(t => t.Sign == "j1_2f").IsGJCF);
            Assert.Equal("j_sl_jgs", reporter.Copys[0].FromCell);
            Assert.Equal(new[] { "j1_2", "j2_2" }, reporter.Calculates.Select(c => c.ValueToTable));
            Assert.Equal("gjcf", reporter.Triggers[0].Action);
            Assert.Equal("j_bnsr_fczzxz", reporter.Triggers[0].Rule.Parameters[0].Cell);

            // 每个报表中的表都有映射和模板
            string folder2020 = ReporterConfigratrue.GetReprotXMLFolder(2020);
            // The whole 2020 configuration holds three reporters. Every table in them must have a
            // mapping whose template file exists in the year folder, and there are seven mappings
            // in total.
            ModelReporterConfig config = ReporterConfigratrue.ReadReport(ReporterConfigratrue.GetReprotXMLPath(2020));
            Assert.Equal(3, config.Reporters.Count);
            foreach (ModelReporterItem item in config.Reporters.SelectMany(r => r.Tables))
                Assert.True(File.Exists(Path.Combine(folder2020, ReporterConfigratrue.GetMapping(2020, item.Sign).TemplatePath)));
            Assert.Equal(7, ReporterConfigratrue.ReadAllMapping(folder2020).Count);

            ModelJTableMapping j2_1 = ReporterConfigratrue.GetMapping(2020, "j2_1");
            Assert.Equal("j_sl_jgs", j2_1.JGSCell);
            // The mapping item is found by its original sheet position [8, 1], not by its name.
            Assert.Equal("j_sl_ncxss", j2_1.Items.Find(i => i.OrgPosition != null && i.OrgPosition[0] == 8 && i.OrgPosition[1] == 1).DataColumnName);
            Assert.Equal(new[] { 22, 2 }, j2_1.Items.Find(i => i.Sign == "j_sl_nmxss").ExcelPosition);
            Assert.True(FenColumnConfigHelper.IsFenColumn("j_sl_nmwfmj", "j2_1"));
            Assert.False(FenColumnConfigHelper.IsFenColumn("j_sl_nmxss", "j2_1"));

            // MappingToDatatable builds an empty schema. Data columns are long and tbrq is a
            // string. RecordID is added, dwmc is left out, and the expected count is written as
            // the sum 1 + 15 + 31 = 47.
            DataTable table = ReporterConfigratrue.MappingToDatatable(j2_1);
            Assert.Equal("j2_1", table.TableName);
            Assert.Equal(0, table.Rows.Count);
            Assert.Equal(typeof(long), table.Columns["j_sl_ncxss"].DataType);
            Assert.Equal(typeof(long), table.Columns["zxxcfxxlb"].DataType);
            Assert.Equal(typeof(string), table.Columns["tbrq"].DataType);
            Assert.True(table.Columns.Contains("RecordID"));
            Assert.False(table.Columns.Contains("dwmc"));
            Assert.Equal(1 + 15 + 31, table.Columns.Count);
        }

        [Fact]
        public void DataAchieve_SavesReadsAndDeletesUnitData()
        {
            DataAchieve achieve = new DataAchieve();
            string[] tables = { "j1_1", "j1_2" };
            // A unit with no saved data still gets every requested table, each with zero rows, so
            // the caller can add rows to it straight away.
            DataSet ds = achieve.Achieve(tables, "D1");
            Assert.Equal(0, ds.Tables["j1_1"].Rows.Count);
            ds.Tables["j1_1"].Rows.Add(ds.Tables["j1_1"].NewRow());
            ds.Tables["j1_1"].Rows[0]["dwdm"] = "D1";
            ds.Tables["j1_1"].Rows[0].SetField<long>("j_sl_jgs", 3);
            ModelJTableDataState state = new ModelJTableDataState() { DWDM = "D1", DQDM = "110101", State = 2, DataValid = 1, TBR = "张三", UpdateTime = new DateTime(2021, 3, 1, 8, 30, 0) };
            Assert.True(achieve.Save(state, tables, ds));
            // Saving the same data twice must still leave one j1_1 row when read back, so Save
            // replaces the unit's rows instead of appending to them.
            Assert.True(achieve.Save(state, tables, ds));

            DataSet back = achieve.Achieve(tables, "D1");
            Assert.Equal(1, back.Tables["j1_1"].Rows.Count);
            Assert.Equal(3L, back.Tables["j1_1"].Rows[0]["j_sl_jgs"]);
            Assert.Equal(typeof(long), back.Tables["j1_2"].Columns["j_bnsr_fczzxz"].DataType);
            ModelJTableDataState read = achieve.AchieveDataState("D1");
            Assert.Equal(2, read.State);
            Assert.Equal("张三", read.TBR);
            // UpdateTime is expected to survive the round trip to the minute and second, and a
            // unit that was never saved reads back as null.
            Assert.Equal(state.UpdateTime, read.UpdateTime);
            Assert.Null(achieve.AchieveDataState("D2"));

            // Three tip rows, two of them for D1. Deleting by unit and table removes one row and
            // leaves 2. Deleting by unit alone then removes D1's last row, so only D2's row
            // remains.
            DataBaseHelper.ExecuteNonQuery("INSERT INTO validtip (dwdm, jbdm, message) VALUES ('D1', 'j1_1', 'a'), ('D1', 'j1_2', 'b'), ('D2', 'j1_2', 'c');");
            achieve.DeleteValidtip("D1", "j1_2");
            Assert.Equal(2L, DataBaseHelper.ExecuteScalar("SELECT COUNT(*) FROM validtip"));
            achieve.DeleteValidtip("D1");
            Assert.Equal("D2", DataBaseHelper.ExecuteScalar("SELECT dwdm FROM validtip"));

            // One call clears the state row, the tips and the rows of every listed table for the
            // unit.
            achieve.DeleteDataStateVaildTipWithJTable(tables, "D1");
            Assert.Null(achieve.AchieveDataState("D1"));
            Assert.Equal(0, achieve.Achieve(tables, "D1").Tables["j1_1"].Rows.Count);
        }

        [Fact]
        public void Save_FailsWithoutPartialWrite()
        {
            DataAchieve achieve = new DataAchieve();
            DataSet ds = achieve.Achieve(new[] { "j1_1" }, "D1");
            // This column has no counterpart in the database table, so the row insert fails. Save
            // must return false, and the state row from the same call must not exist either,
            // because both writes succeed or fail together.
            ds.Tables["j1_1"].Columns.Add("nosuchcolumn");
            ds.Tables["j1_1"].Rows.Add(ds.Tables["j1_1"].NewRow());
            Assert.False(achieve.Save(new ModelJTableDataState() { DWDM = "D1" }, new[] { "j1_1" }, ds));
            Assert.Null(achieve.AchieveDataState("D1"));
        }

        [Fact]
        public void LastYearHasData_OnlyWhenLastYearMadeAnalysisTables()
        {
            // The DAL instance is resolved once and kept while the database file changes. The 2019
            // file's submit_enable of "1" does not count as prior-year data; only "2" does. Each
            // check runs after switching back to the 2020 file.
            IDALFxbjy dal = DALResolver.Instance.Resolve<IDALFxbjy>();
            Assert.False(dal.lastYearHasData(2020));
            UseDatabase("D1_2019.db3");
            DALResolver.Instance.Resolve<IDALCode>().AppVarAddOrUpdate(new ModelAPPVar() { KeyName = "submit_enable", Value = "1" }, null, "");
            UseDatabase("D1_2020.db3");
            Assert.False(dal.lastYearHasData(2020));
            UseDatabase("D1_2019.db3");
            DALResolver.Instance.Resolve<IDALCode>().AppVarAddOrUpdate(new ModelAPPVar() { KeyName = "submit_enable", Value = "2" }, null, "");
            UseDatabase("D1_2020.db3");
            Assert.True(dal.lastYearHasData(2020));
        }
    }
}
