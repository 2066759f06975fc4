/*
 * Tests the JTableContext singleton. Assigning ReporterSetting rebuilds the monitored-cell
 * dictionary for each table and the temp entry for each table (mapping, empty DataTable and
 * template bytes). The GJCF id counter only ever moves forward.
 */
using System.IO;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Xunit;

namespace Beldevo.Year_2020_Rep.JTableLib.Tests
{
    /// <summary>
    /// JTableContext: 随报表配置建立单元格监视字典与临时文件; 非同级拆分序号
    /// </summary>
    [Collection("Singletons")]
    public class JTableContextTests
    {
        [Fact]
        public void ReporterSetting_BuildsMonitorDictionaryAndTempFiles()
        {
            UserContext.Instance.CurrentYear = 2020;
            JTableContext context = JTableContext.Instance;
            context.Year = 2020;
            // Reset clears what earlier tests left on the shared singleton before the new report
            // configuration is assigned.
            context.Reset();

            context.ReporterSetting = ReporterConfigratrue.ReadReport(2020, Reporters.区县表1);

            // A cell used by several rules gets one string made of each role's digit, so
            // j_bnsr_fczzxz, which is both calculated and a trigger, reads "23".
            Assert.Equal("1", context.JTableCellMonitorDic["j2_1"]["j_sl_jgs"]);          // 复制
            Assert.Equal("2", context.JTableCellMonitorDic["j1_2"]["j_bnsr_bnsjsqxf"]);   // 计算
            Assert.Equal("23", context.JTableCellMonitorDic["j1_2"]["j_bnsr_fczzxz"]);    // 计算+触发
            Assert.Equal(5, context.JTableCellMonitorDic["j2_2"].Count);

            Assert.Equal(7, context.TempFile.Count);
            var j1_2 = context.TempFile["j1_2"];
            Assert.Equal("j1_2", j1_2.Key1.Sign);
            Assert.True(j1_2.Key2.Columns.Contains("j_bnsr_fczzxz"));
            // Key3 must hold the template workbook bytes exactly as they are on disk.
            Assert.Equal(File.ReadAllBytes(context.JTableSSXMLPath("j1_2.xlsx")), j1_2.Key3);
            Assert.Equal(7, context.GetAllMapping().Count);

            // 换一个报表配置后, 映射随之更换
            var reporter = ReporterConfigratrue.ReadReport(2020, Reporters.市级表1);
            // Cutting the reporter down to j1_1 and assigning it again must replace the mappings,
            // not add to them.
            reporter.Tables.RemoveAll(t => t.Sign != "j1_1");
            context.ReporterSetting = reporter;
            Assert.Equal("j1_1", Assert.Single(context.GetAllMapping()).Sign);
        }

        [Fact]
        public void GJCFId_NeverGoesBack()
        {
            JTableContext context = JTableContext.Instance;
            // SetMaxGJCFID keeps the larger of the current and the given value. Worked example:
            // after raising it to max and incrementing to max + 1, setting 5 still returns max +
            // 1.
            long max = context.SetMaxGJCFID(1000);
            Assert.True(max >= 1000);
            Assert.Equal(max + 1, context.IncreaseMaxGJCFID());
            Assert.Equal(max + 1, context.SetMaxGJCFID(5));
        }
    }
}
